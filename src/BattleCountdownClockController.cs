/*
 * A countdown timer driven by a caller that passes elapsed seconds to Update each frame.
 * StartCountdown, Pause, Resume and Stop only record a requested state in mNextState. The next
 * Update applies that state, fires the matching event and returns without counting down on that
 * frame. Time runs down only while Running and while InputWrapper.IsEnable(1) is true. A warning
 * event fires on the tick where the time left crosses the warning threshold, and a timeout event
 * fires when the time reaches zero.
 */
using UnityEngine;

[System.Serializable]
public class BattleCountdownClockController  {
    [System.Serializable]
    public enum StateEnum {
        Initialized,
        Running,
        Paused,
        Stopped,
        Timeout
    }

    [SerializeField]
    private StateEnum mState;

    [SerializeField]
    private StateEnum mNextState;

    [SerializeField]
    private float mCountdownTime;

    [SerializeField]
    private float mTimeLeft;

    /// <summary>
    /// Any value at or below zero disables the warning, because Update requires it to be greater
    /// than 0.
    /// </summary>
    [SerializeField]
    private float mWarningTimeLeft; //Set -1 if you don't need to use warning

    [SerializeField]
    private string mLabel;

    public System.Action OnStarted;

    public System.Action OnPaused;

    public System.Action OnResumed;

    public System.Action OnStopped;

    public System.Action OnWarnTimeout;

    public System.Action OnTimeout;

    public System.Action<string> OnLabelChanged;

    public float GetCountdownTime() {
        return mCountdownTime;
    }

    public float GetTimeLeft() {
        return mTimeLeft;
    }

    public StateEnum GetState() {
        return mState;
    }

    public void Initialize() {
        // The zeroed fields and the warning disabled at -1 mean a fresh clock does nothing until
        // StartCountdown is called and Update runs.
        mCountdownTime = 0.0f;
        mTimeLeft = 0.0f;
        mWarningTimeLeft = -1.0f;
        mState = StateEnum.Initialized;
        mNextState = StateEnum.Initialized;
    }

    public void StartCountdown(float countdown) {
        // A negative request counts down its magnitude, so -30 gives 30 seconds.
        mCountdownTime = Mathf.Abs(countdown);
        mTimeLeft = mCountdownTime;
        // No state guard here, so a countdown can be restarted from any state; if the clock is
        // already Running, no transition happens and OnStarted does not fire again.
        mNextState = StateEnum.Running;
    }

    public void Pause() {
        if( mState != StateEnum.Running)
            return; //We just support Pause in Running state
        
        mNextState = StateEnum.Paused;
    }

    public void Resume() {
        if( mState != StateEnum.Paused )
            return; //We just support Resume in Pause state
        
        mNextState = StateEnum.Running;
    }

    public void Stop() {
        if( (mState != StateEnum.Paused) && (mState != StateEnum.Running) )
            return; //We just support Stop in Pause or Running state

        mNextState = StateEnum.Stopped;
    }

    public void SetWarningTimeLeft(float warningTimeLeft) {
        mWarningTimeLeft = warningTimeLeft;
    }

    // Setter
    public void SetTimeLeft(float timeLeft) {
        // The value is clamped to the last countdown length: with a 60-second countdown,
        // SetTimeLeft(-90) becomes 90 and then 60.
        mTimeLeft = Mathf.Min( Mathf.Abs(timeLeft), mCountdownTime );
    }

    public void SetLabel(string label) {
        mLabel = label;
        if( OnLabelChanged != null )
            OnLabelChanged.Invoke(mLabel);
    }

    public void Update(float deltaTime) //deltaTime in second
    {
        // The transition frame consumes its deltaTime, so no time is deducted on the frame a
        // start, pause or resume takes effect.
        if( mState != mNextState )
        {
            if( (mState == StateEnum.Running) && (mNextState == StateEnum.Paused) )
            {
                if( OnPaused != null )
                    OnPaused.Invoke();
            }

            // Because of the else-if, leaving Paused fires only OnResumed; entering Running from
            // Initialized, Stopped or Timeout fires OnStarted.
            if( (mState == StateEnum.Paused) && (mNextState == StateEnum.Running) )
            {
                if( OnResumed != null)
                    OnResumed.Invoke();
            }
            else if( (mNextState == StateEnum.Running) && (OnStarted != null) )
            {
                OnStarted.Invoke();
            }

            if( mNextState == StateEnum.Stopped )
            {
                if( OnStopped != null )
                    OnStopped.Invoke();
            }
            
            mState = mNextState;
            return; //just change state. Nothing else to do.
        }

        if( mState != StateEnum.Running)
            return;

        if( !InputWrapper.IsEnable(1) )
            return;

        float lastTimeLeft = mTimeLeft;

        mTimeLeft -= deltaTime;

        // The warning fires once, on the tick that crosses the threshold: with warning 10, a tick
        // from 10.2 down to 9.9 fires it. Because of the else-if, a tick that jumps from above the
        // warning straight to zero or below fires only the warning, and the timeout follows on the
        // next running tick.
        if( (mWarningTimeLeft > 0.0f) && (mTimeLeft < mWarningTimeLeft ) && 
            (mWarningTimeLeft < lastTimeLeft) )
        {
            //Warning timeout event
            if( OnWarnTimeout != null )
                OnWarnTimeout.Invoke();
        }
        else if( mTimeLeft <= 0.0f )
        {
            //Timeout event
            mTimeLeft = 0.0f;
            // OnTimeout fires now, but the state becomes Timeout on the next Update, which applies
            // it silently and stops any further ticking.
            mNextState = StateEnum.Timeout;
            if( OnTimeout != null )
                OnTimeout.Invoke();
        }
    }
}
