/*
 * Single progress dialog kept across scene loads and driven through static methods. Show fills in
 * the header, message and progress and activates the object. Hide deactivates it and resets the
 * stored progress. Progress is only stored, and DeferUpdate hides the dialog once it reaches 1 if
 * auto-hide was requested.
 */
using UnityEngine;

public class ProgressDialogUI : BellaRoBaseMonoBehavior
{
    public string Header;
    public string Message;
    public UILabel LblHeader;
    public UILabel LblMessage;
    public UITexture SpriteBackground;

    public const string DEFAULT_HEADER = "PROGRESS";

    private float mLastScreenWidth;
    private float mLastScreenHeight;
    private UIRoot mRoot;

    private float mProgress;
    private bool mIsAutoHideWhenProgressCompleted;

    void Awake()
    {
        // A second instance destroys itself, so the static methods keep acting on the first.
        if (mInstance != null)
        {
            Debug.Log("Duplicate ProgressDialogUI instance");
            Destroy(this.gameObject);
            return;
        }

        this.mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        this.mIsAutoHideWhenProgressCompleted = false;

        this.mProgress = 0;
        this.Header = string.Empty;
        this.Message = string.Empty;

        mInstance = this;

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // The dialog starts hidden until Show is called.
        Hide();
    }

    private static ProgressDialogUI mInstance;

    public static ProgressDialogUI Current { get { return mInstance; } }

    public static void Show(float initialProgress, string header, string message, bool isAutoHideWhenProgressCompleted = false)
    {
        // A null or empty header falls back to DEFAULT_HEADER.
        if (!string.IsNullOrEmpty(header))
        {
            mInstance.SetHeader(header);
        }
        else
        {
            mInstance.SetHeader(DEFAULT_HEADER);
        }
        
        mInstance.SetMessage(message);
        mInstance.SetProgress(initialProgress);
        mInstance.mIsAutoHideWhenProgressCompleted = isAutoHideWhenProgressCompleted;
        mInstance.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        mInstance.gameObject.SetActive(false);
        // Resetting to 0 keeps an old completed value from meeting a later auto-hide check.
        mInstance.mProgress = 0;
        UnityEngine.Debug.Log("Progress dialog hide: " + Time.frameCount);
    }

    public void SetProgress(float progress)
    {
        this.mProgress = progress;
    }

    public void SetMessage(string message)
    {
        Message = message;
        LblMessage.text = message;
    }

    public void SetHeader(string header)
    {
        Header= header;
        LblHeader.text = header;
    }

    #region Updates
    public override void DeferUpdate(float deltaTime)
    {
        base.DeferUpdate(deltaTime);

        // Example: Show(0, null, msg, true) followed by SetProgress(1f) hides the dialog on the
        // next DeferUpdate.
        if (this.mIsAutoHideWhenProgressCompleted && this.mProgress >= 1f)
        {
            Hide();
        }
    }
    #endregion
}
