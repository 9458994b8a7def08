/*
 * Moves an NGUI UIAnchor's relativeOffset in a straight line between two Vector2 values over
 * TweenTime seconds. Play fixes the direction and a constant speed per second, and Update adds
 * speed times frame time until the timer reaches TweenTime, then snaps to the end. Ticking
 * DebugTweening in the inspector plays it forward once.
 */
using UnityEngine;

[RequireComponent(typeof(UIAnchor))]
public class UIAnchorOffsetTweener : MonoBehaviour
{
    public Vector2 OffsetStart;
    public Vector2 OffsetEnd;
    public float TweenTime = 0.5f;

    public bool DebugTweening;
    
    private UIAnchor mUIAnchor;
    private float mTimer;
    private Vector2 mSpeed;
    private bool mIsPlaying;
    private Vector2 mStart;
    private Vector2 mEnd;

    void Awake()
    {
        mIsPlaying = false;
        if (mUIAnchor == null)
        {
            mUIAnchor = GetComponent<UIAnchor>();
        }
    }
    
    void Update()
    {
        if (mIsPlaying)
        {
            var delta = Time.deltaTime;
            mUIAnchor.relativeOffset += mSpeed * delta;

            mTimer += delta;

            if (mTimer >= TweenTime)
            {
                // This snaps to the exact end value, because the last frame's step usually
                // overshoots or falls short of it.
                mUIAnchor.relativeOffset = mEnd;
                mIsPlaying = false;
            }
        }

        if (DebugTweening)
        {
            Play(true);
            DebugTweening = false;
        }
    }

    public void Play(bool forward)
    {
        if (forward)
        {
            mStart = OffsetStart;
            mEnd = OffsetEnd;
        }
        else
        {
            mStart = OffsetEnd;
            mEnd = OffsetStart;
        }

        mUIAnchor.relativeOffset = mStart;
        Vector2 offset = mEnd - mStart;
        // For example, going from (0,0) to (1,0) over 0.5 seconds gives a speed of (2,0) per
        // second.
        mSpeed = offset / TweenTime;
        mTimer = 0;
        mIsPlaying = true;
    }

    public void ForceToEnd()
    {
        // This lookup covers calls made before Awake has run. ForceToEnd always uses OffsetEnd,
        // whichever direction was last played.
        if (mUIAnchor == null)
        {
            mUIAnchor = GetComponent<UIAnchor>();
        }
        mUIAnchor.relativeOffset = OffsetEnd;
    }
}
