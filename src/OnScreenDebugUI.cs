/*
 * Debug overlay with three parts: a frames-per-second readout averaged over half-second windows, a
 * rolling list of recent messages with one per label in LblMessages, and a static message copied
 * to its label every 0.1 seconds. Awake sizes the message queue to the label count, and Start
 * publishes the instance through Current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class OnScreenDebugUI : MonoBehaviour
{
    private const float UPDATE_INTERVAL = 0.5f;

    #region FPS

    private int mFrameCount;
    private float mTimer;
    private float mAccum;

    public UILabel LblFPS;

    #endregion

    #region Messages

    private Queue<string> mMessages;
    public UILabel[] LblMessages;
    private int mMaxMessage;

    #endregion

    #region StaticMessage
    public UILabel LblStaticMessage;
    private string mStaticMessage;
    #endregion

    public static OnScreenDebugUI Current;

    public void ShowStaticMessage(string format, params object[] args)
    {
        ShowStaticMessage(string.Format(format, args));
    }

    public void ShowStaticMessage(string message)
    {
        mStaticMessage = message;
    }

    public void ShowMessage(string format, params object[] args)
    {
        ShowMessage(string.Format(format, args));
    }

    public void ShowMessage(string message)
    {
        // Once the queue holds as many messages as there are labels, the oldest is dropped so the
        // newest has a label.
        if (mMessages.Count >= mMaxMessage)
        {
            mMessages.Dequeue();
        }

        mMessages.Enqueue(message);

        int count = 0;
  
        foreach (string m in mMessages)
        {
            // Labels are rewritten oldest first; the prefix is the clock's millisecond part (0 to
            // 999) at this call, so every line gets a fresh stamp.
            LblMessages[count].text = string.Format("[{0}] {1}", DateTime.Now.Millisecond, m);
            count++;
        }
    }

    void Start()
    {
        Current = this;
    }

    private const float STATIC_MESSAGE_UPDATE_INTERVAL = .1f; 

    void Awake()
    {
        mMaxMessage = LblMessages.Length;
        mMessages = new Queue<string>(mMaxMessage);
        mUpdateStaticMessageTimer = STATIC_MESSAGE_UPDATE_INTERVAL;
    }

    private float mUpdateStaticMessageTimer;

    void Update()
    {
        mTimer -= Time.deltaTime;
        mAccum += Time.deltaTime;
        mFrameCount++;

        if (mTimer <= 0)
        {
            // mTimer starts at 0, so the first frame shows 1/deltaTime; after that, 30 frames over
            // 0.5 seconds show 60.00.
            LblFPS.text = (mFrameCount / mAccum).ToString("f2");
            mTimer = UPDATE_INTERVAL;
            mFrameCount = 0;
            mAccum = 0;
        }

        if (mUpdateStaticMessageTimer > 0)
        {
            mUpdateStaticMessageTimer -= Time.deltaTime;
            if (mUpdateStaticMessageTimer <= 0)
            {
                // ShowStaticMessage only stores the text; the label is refreshed here at most
                // every 0.1 seconds.
                LblStaticMessage.text = mStaticMessage;
                mUpdateStaticMessageTimer = STATIC_MESSAGE_UPDATE_INTERVAL;
            }
        }
    }
}
