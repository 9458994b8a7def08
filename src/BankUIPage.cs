/*
 * Lets the player pick an amount of gold in steps of 200 and exchange it for gems at 200 gold per
 * gem. The plus and minus buttons move the selected gold amount within what the profile holds, and
 * UpdateUIState refreshes the labels and enables or disables buttons after every change. When the
 * profile has under 200 gold, the page shows a fixed 200-to-1 preview, a warning, and disables all
 * three buttons.
 */
using UnityEngine;
using System.Collections;

public class BankUIPage : UIPage {

    public NGUIRepeatButtonEvent BttnIncreaseGem;
    public NGUIRepeatButtonEvent BttnDecreaseGem;
    public NGUIButtonEvent       BttnExchange;

    public UILabel LblGold;
    public UILabel LblGem;
    public UILabel LblWarningText;

    private float mIncreaseDecreaseGemTimer;
    private int mHoldForIncreaseOrDecreaseGem;

    /// <summary>
    /// Integer division of the selected gold, so 600 gold gives 3 gems.
    /// </summary>
    private int mNumberOfGem {
        get {
            return (mNumberOfGold / 200);
        }
    }
    private int mNumberOfGold;

	private void Awake() {
        this.mPageType = MenuPageType.Bank;

        this.BttnIncreaseGem.OnClicked += BttnIncreaseGem_OnClicked;
        this.BttnDecreaseGem.OnClicked += BttnDecreaseGem_OnClicked;
        this.BttnExchange.OnClicked    += BttnExchange_OnClicked;

        mNumberOfGold = 200;
	}

    public override void OnOpen(UIPageArgument arg) {
        base.OnOpen(arg);

        mNumberOfGold = 200;
        // A profile with under 200 gold selects its whole balance; UpdateUIState then switches to
        // the disabled state.
        if (Game.Current.CurrentPlayerProfile.Gold < mNumberOfGold) {
            mNumberOfGold = Game.Current.CurrentPlayerProfile.Gold;
        }

        StartCoroutine(__SkipOneFrameAndUpdateGemAndGoldLabelText__());
    }

    /// <summary>
    /// The labels and buttons are refreshed one frame after OnOpen rather than inside it.
    /// </summary>
    private IEnumerator __SkipOneFrameAndUpdateGemAndGoldLabelText__() {
        yield return null;
        this.UpdateUIState();
    }

    private void BttnExchange_OnClicked(NGUIButtonEvent obj) {
        SystemAudio.Instance.UIOk();
        SystemAudio.Instance.Buy();

        // Gems are credited before the gold is paid, and both amounts come from the current
        // selection.
        Game.Current.CurrentPlayerProfile.EarnGem(mNumberOfGem);
        Game.Current.CurrentPlayerProfile.PayGold(mNumberOfGold);
        BellaRo.JALRATOAdjustHelper.TRACK_EVENT_GEM_EXCHANGED(null);

        GoogleAnalyticManager.current.TrackEvent("Bank", "Exchange", "GemToGold", 1);
        GoogleAnalyticManager.current.TrackGemSpend(mNumberOfGem, "ExchangeToGold");

        // The selection resets to 200, or to the remaining gold if that is lower.
        mNumberOfGold = Game.Current.CurrentPlayerProfile.Gold > 200 ? 200 : Game.Current.CurrentPlayerProfile.Gold;

        this.UpdateUIState();
    }

    private void BttnDecreaseGem_OnClicked(NGUIRepeatButtonEvent obj) {
        mIncreaseDecreaseGemTimer = 0f;
        mHoldForIncreaseOrDecreaseGem = 0;

        if (this.DecreaseGem()) {
            SystemAudio.Instance.UISelect();
        } else {
            SystemAudio.Instance.UIDisabled();
        }
    }

    private void BttnIncreaseGem_OnClicked(NGUIRepeatButtonEvent obj) {
        mIncreaseDecreaseGemTimer = 0f;
        mHoldForIncreaseOrDecreaseGem = 0;

        if (this.IncreaseGem()) {
            SystemAudio.Instance.UISelect();
        } else {
            SystemAudio.Instance.UIDisabled();
        }
        Debug.Log("BttnIncreaseGem_OnClicked");
    }

    private bool IncreaseGem() {
        // Increasing is refused when another 200 would exceed the profile's gold; the caller then
        // plays the disabled sound.
        if ((mNumberOfGold + 200) > Game.Current.CurrentPlayerProfile.Gold) {
            return false;
        }

        mNumberOfGold += 200;
        this.UpdateUIState();

        return true;
    }

    private bool DecreaseGem() {
        // The selection never drops below 200.
        if (mNumberOfGold <= 200) {
            return false;
        }

        mNumberOfGold -= 200;
        this.UpdateUIState();

        return true;
    }

    private void UpdateUIState() {
        //It is kind hacky for BUG#1070
        if (Game.Current.CurrentPlayerProfile.Gold < 200) {
            this.LblGold.text = 200.ToString();
            this.LblGem.text = (1).ToString();

            this.BttnDecreaseGem.enabled = false;
            this.BttnDecreaseGem.GetComponent<UIButton>().isEnabled = false;
            this.BttnIncreaseGem.enabled = false;
            this.BttnIncreaseGem.GetComponent<UIButton>().isEnabled = false;

            this.BttnExchange.GetComponent<SPCUIButton>().Disable();

            this.LblWarningText.gameObject.SetActive(true);
        } else {
            this.LblGold.text = mNumberOfGold.ToString();
            this.LblGem.text = mNumberOfGem.ToString();
            this.BttnExchange.GetComponent<SPCUIButton>().Enable();

            this.LblWarningText.gameObject.SetActive(false);

            // At the minimum, only increase is enabled, even if the balance cannot cover a further
            // 200; IncreaseGem then refuses the click.
            if (mNumberOfGold == 200) {
                this.BttnDecreaseGem.enabled = false;
                this.BttnDecreaseGem.GetComponent<UIButton>().isEnabled = false;

                this.BttnIncreaseGem.enabled = true;
                this.BttnIncreaseGem.GetComponent<UIButton>().isEnabled = true;
            } else if (mNumberOfGold > 200 && (mNumberOfGold + 200) <= Game.Current.CurrentPlayerProfile.Gold) {
                this.BttnDecreaseGem.enabled = true;
                this.BttnDecreaseGem.GetComponent<UIButton>().isEnabled = true;

                this.BttnIncreaseGem.enabled = true;
                this.BttnIncreaseGem.GetComponent<UIButton>().isEnabled = true;
            } else if ((mNumberOfGold + 200) > Game.Current.CurrentPlayerProfile.Gold) {
                this.BttnDecreaseGem.enabled = true;
                this.BttnDecreaseGem.GetComponent<UIButton>().isEnabled = true;

                this.BttnIncreaseGem.enabled = false;
                this.BttnIncreaseGem.GetComponent<UIButton>().isEnabled = false;
            }
        }
    }
}
