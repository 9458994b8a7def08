/*
 * Header bar for in-game screens that holds the back and settings buttons and the title and footer
 * labels. Each FrameUpdate mirrors the current page's IsAllowBack onto the back button and, while
 * enabled, turns a WP8 back key press into a simulated back click.
 */
using UnityEngine;

public class NavigationPanelUI : BellaRoBaseMonoBehavior
{
    public NGUIButtonEvent BttnBack;
    public NGUIButtonEvent BttnSettings;

    public UILabel LblScreenTitle;

    public UILabel LblFooterText;

    private bool mIsReceiveEventFromWP8BackKey;

    public TweenPosition scanUp;
    public TweenPosition scanDown;

    /// <summary>
    /// Starts true, so the first write to the button happens only once a page reports false.
    /// </summary>
    private bool mIsAllowBack = true;

    void Awake()
    {
        this.mIsReceiveEventFromWP8BackKey = true;
    }

    public override void FrameUpdate(float deltaTime)
    {
        base.FrameUpdate(deltaTime);

        // Disable/Enable BttnBack only when change value
        if (InGameMenuController.Current != null &&
            InGameMenuController.Current.CurrentPage != null &&
            mIsAllowBack != InGameMenuController.Current.CurrentPage.IsAllowBack)
        {
            mIsAllowBack = InGameMenuController.Current.CurrentPage.IsAllowBack;
            if (mIsAllowBack)
            {
                BttnBack.GetComponent<UIButton>().isEnabled = true;
            }
            else
            {
                BttnBack.GetComponent<UIButton>().isEnabled = false;
            }
        }

        if (this.mIsReceiveEventFromWP8BackKey && InputWrapper.IsWP8BackButtonPress(1))
        {
            // Passing false keeps the input-layer and 0.3-second debounce checks of a real click.
            this.BttnBack.SimulateClickEvent(false);
        }
    }

    public void DisallowReceiveEventFromWP8BackKey()
    {
        this.mIsReceiveEventFromWP8BackKey = false;
    }

    public void AllowReceiveEventFromWP8BackKey()
    {
        this.mIsReceiveEventFromWP8BackKey = true;
    }

    public void SetFooterMessage(string message)
    {
        // Unlike SetDisplayScreenName, this expects LblFooterText to be assigned.
        this.LblFooterText.text = message;
    }

    public void SetDisplayScreenName(string screenName)
    {
        if (this.LblScreenTitle != null)
        {
            this.LblScreenTitle.text = screenName;
        }
    }
}
