/*
 * Makes a held button fire OnClicked again and again: after Delay seconds of holding it waits
 * MaxInterval, then fires at intervals that shrink toward MinInterval. Releasing fires OnClicked
 * once more, so a quick tap gives one click.
 */
using System;
using UnityEngine;

public class NGUIRepeatButtonEvent : MonoBehaviour
{
    public event Action<NGUIRepeatButtonEvent> OnClicked = null;

    public float Delay = .5f;
    public float MaxInterval = .1f;
    public float MinInterval = .05f;
    public byte InputLayer = 1;

    private bool mHasPressed;
    private float mTimer;
    private int mTriggerCount;

    private const int STATE_DELAY = 0;
    private const int STATE_INTERVAL = 1;
    

    private int mState;

    void Awake()
    {
        mHasPressed = false;
    }

    void Update()
    {
        if (mHasPressed)
        {
            // Input switched off while the button is held ends the repeats from the next frame on.
            if (!InputWrapper.IsEnable(InputLayer))
            {
                mHasPressed = false;
            }

            if (mState == STATE_DELAY)
            {
                mTimer -= Time.deltaTime;
                if (mTimer <= 0)
                {
                    mTimer = MaxInterval;
                    mState = STATE_INTERVAL;
                    mTriggerCount = 0;
                }
            }
            else if(mState == STATE_INTERVAL)
            {
                mTimer -= Time.deltaTime;
                if (mTimer <= 0)
                {
                    mTriggerCount++;

                    // Lerp clamps at 1: with the defaults the gap after the 1st trigger is 0.095,
                    // after the 5th 0.075, and from the 10th on 0.05 seconds.
                    mTimer = Mathf.Lerp(MaxInterval, MinInterval, mTriggerCount / 10f);

                    if (OnClicked != null)
                    {
                        OnClicked(this);
                    }
                }
            }
        }
    }

    void OnPress(bool isDown)
    {
        if (!InputWrapper.IsEnable(InputLayer))
        {
            mHasPressed = false;
            return;
        }

        if (isDown)
        {
            mHasPressed = true;
            mState = STATE_DELAY;
            mTimer = Delay;
        }
        else
        {
            mHasPressed = false;
            if (OnClicked != null)
            {
                OnClicked(this);
            }
        }
    }
}
