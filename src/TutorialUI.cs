using UnityEngine;

/// <summary>
/// Hint banner with a small state machine: open (widen, then fade text in), show (optional timeout
/// and task countdown), close (fade text, then shrink).
/// </summary>
public class TutorialUI : BellaRoBaseMonoBehavior {
    private const int STATE_NONE = 0;
    private const int STATE_OPENING_MESSAGE_TAB = 1;
    private const int STATE_SHOWING_MESSAGE_TAB = 2;
    private const int STATE_CLOSING_MESSAGE_TAB = 3;
    public const float NORMAL_MESSAGE_SIZE = 0.1875f;

    public static TutorialUI Current;
    public GameObject MessageTab;
    public UILabel LabelMessage;
    public UISprite SpriteMessageBackground;
    public GameObject SpriteBlinkingDot;

    private bool mIsMessageShowing;
    private float mMessageTimeoutCountdown;
    private float mTaskTimerCountdown;
    private string hintMessage;
    private string hintDoneMessage;
    private float mTimer;

    private float mStartAlpha;
    private float mStartWidth;

    private int mState;
    private float mMaxSpriteBackgroundWidth;
    private Camera mUICamera;
    private UIRoot mUIRoot;

    private bool mIsTaskStillCountdown;
    public bool TaskStillCountingDown {
        get { return this.mIsTaskStillCountdown; }
    }

    public bool DebugShowMessage;


    void Awake() {
        // Singleton reference; the most recently awoken instance wins.
        Current = this;
        mTimer = 0;
        mMessageTimeoutCountdown = 0;
    }

    void Start() {
        mUICamera = GetComponentInChildren<Camera>();
        mUIRoot = GetComponentInChildren<UIRoot>();

        // Converts screen pixels to UI units, so the maximum width covers the screen plus a
        // 200-unit margin.
        float multiplier = (float)mUIRoot.activeHeight / mUICamera.pixelHeight;
        mMaxSpriteBackgroundWidth = mUIRoot.manualWidth * multiplier;
        mMaxSpriteBackgroundWidth += 200; // I add this because the tween is action needs precision
    }

    public override void FrameUpdate(float deltaTime) {
        base.FrameUpdate(deltaTime);

        if (mState == STATE_NONE) {
            // do nothing
        } else if (mState == STATE_OPENING_MESSAGE_TAB) {
            mTimer += deltaTime;

            // Animate the width first for open in 0.3f sec
            float width = SpriteMessageBackground.width;
            // The width grows over 0.3 s, then the text fades in over 0.2 s; the state changes at
            // 0.6 s, a little after the fade ends.
            width = Mathf.Lerp(mStartWidth, mMaxSpriteBackgroundWidth, mTimer / 0.3f);
            SpriteMessageBackground.width = Mathf.FloorToInt(width);

            // now show the text for another 0.2f sec
            if (mTimer > 0.3f) {
                LabelMessage.alpha = Mathf.Lerp(mStartAlpha, 1, (mTimer - 0.3f) / 0.2f);
            }

            // finished. Change to SHOWING state
            if (mTimer >= 0.6f) {
                mState = STATE_SHOWING_MESSAGE_TAB;
            }
        } else if (mState == STATE_SHOWING_MESSAGE_TAB) {
            // If there is no timeout (mMessageTimeoutCountdown <= 0), then simply stay in the message until closed
            // If there is timeout, the message will be closed after countdown

            if (mMessageTimeoutCountdown > 0) {
                mMessageTimeoutCountdown -= deltaTime;
                if (mMessageTimeoutCountdown <= 0) {
                    mMessageTimeoutCountdown = 0;
                    HideMessage();
                }
            }

            // Display countdown if any
            if(mTaskTimerCountdown > 0) {
				mTaskTimerCountdown -= deltaTime;
				// When the task timer ends, the done message replaces the countdown and the
				// blinking dot appears.
				if(mTaskTimerCountdown <= 0) {
					mTaskTimerCountdown = 0;	
                    LabelMessage.text = hintDoneMessage;
                    mIsTaskStillCountdown = false;
                    SpriteBlinkingDot.SetActive(true);
				} else {
					// The remaining seconds are appended in cyan, rounded to the nearest whole
					// second.
					LabelMessage.text = hintMessage + "[00ffff]" + Mathf.RoundToInt(mTaskTimerCountdown) + "[-]";	
				}
			}
            
        } else if (mState == STATE_CLOSING_MESSAGE_TAB) {
            // Animate the alpha first for close in 0.25f sec
            mTimer += deltaTime;
            // Text fades over 0.25 s, but the shrink only starts at 0.3 s; the tab is hidden after
            // 0.5 s.
            if (mTimer <= 0.3f) {
                LabelMessage.alpha = Mathf.Lerp(0, mStartAlpha, 1.0f - (mTimer / 0.25f));
            } else {
                // After alpha = 0, now shrink the width for another 0.2f sec
                float width = SpriteMessageBackground.width;
                // The width shrinks toward 10, the same collapsed width that ShowMessage starts
                // from.
                width = Mathf.Lerp(10, mStartWidth, 1.0f - ((mTimer - 0.3f) / 0.2f));
                SpriteMessageBackground.width = Mathf.FloorToInt(width);
            }

            // If everything finish, reset the state
            if (mTimer > 0.5f) {
                MessageTab.SetActive(false);
                mState = STATE_NONE;
            }
        }

        UpdateDebug();
    }

    public void ShowMessage(string message, float timeout, bool showBilnkingDot = false, float yOffsetRatio = NORMAL_MESSAGE_SIZE) {
        mMessageTimeoutCountdown = timeout;
        mTaskTimerCountdown = 0;
        mIsTaskStillCountdown = false;
        LabelMessage.text = message;

        Vector3 pos = MessageTab.transform.localPosition;
        // The vertical position is a fraction of the UI root height; the default 0.1875 of 720
        // gives 135.
        pos.y = yOffsetRatio * mUIRoot.manualHeight;
        MessageTab.transform.localPosition = pos;

        // Set initial condition (for the first time show)
        if (!MessageTab.activeSelf) {
            // When the tab is first shown it starts collapsed and transparent, so the opening
            // animation starts from there.
            SpriteMessageBackground.width = 10;
            LabelMessage.alpha = 0;
            MessageTab.SetActive(true);
        }

        // Only change state if the current state is not showing
        // ie: don't do expand animation if it is already shown
        if (mState != STATE_SHOWING_MESSAGE_TAB) {
            mState = STATE_OPENING_MESSAGE_TAB;
            mStartAlpha = LabelMessage.alpha;
            mStartWidth = SpriteMessageBackground.width;
            mTimer = 0;
        }

        SpriteBlinkingDot.SetActive(showBilnkingDot);
    }
    
    public void ShowMessageWithTimer(string message, string doneMessage, float timeout,
                                 bool showBilnkingDot, float yOffsetRatio = 0.1875f, float taskTimer = 0f) {
		mTaskTimerCountdown = taskTimer;
        hintMessage = message;
        hintDoneMessage = doneMessage;

		mMessageTimeoutCountdown = timeout;
		mIsTaskStillCountdown = true;
		// The first frame shows the seconds without colour; FrameUpdate then rewrites the text
		// with the coloured countdown.
		LabelMessage.text = message + Mathf.RoundToInt(mTaskTimerCountdown);

		Vector3 pos = MessageTab.transform.localPosition;
		pos.y = yOffsetRatio * mUIRoot.manualHeight;
		MessageTab.transform.localPosition = pos;

		// Set initial condition (for the first time show)
		if (!MessageTab.activeSelf) {
			SpriteMessageBackground.width = 10;
			LabelMessage.alpha = 0;
			MessageTab.SetActive(true);
		}

		// Only change state if the current state is not showing
		// ie: don't do expand animation if it is already shown
		if (mState != STATE_SHOWING_MESSAGE_TAB) {
			mState = STATE_OPENING_MESSAGE_TAB;
			mStartAlpha = LabelMessage.alpha;
			mStartWidth = SpriteMessageBackground.width;
			mTimer = 0;
		}

		SpriteBlinkingDot.SetActive(false); 
	}

	public void HideMessage() {
        // Starts closing from the current alpha and width, so a message hidden while still opening
        // shrinks from where it is.
        mState = STATE_CLOSING_MESSAGE_TAB;
        mStartAlpha = LabelMessage.alpha;
        mStartWidth = SpriteMessageBackground.width;
        mTimer = 0;

	    SpriteBlinkingDot.SetActive(false);
    }

    private void UpdateDebug() {
        // Inspector flag that shows one test message and then clears itself.
        if (DebugShowMessage) {
            this.ShowMessage("Hello world 1234567889 Hello world", 2.0f, false);
            DebugShowMessage = false;   
        }
    }
}
