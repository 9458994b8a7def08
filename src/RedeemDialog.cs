/*
 * Modal dialog for entering a redeem code and claiming gems, built from four UI groups switched by
 * ChangeUIState. Show saves InputWrapper's mask and calls SetEnableOnly(4), and Hide restores the
 * saved mask. The redeem button starts a coroutine through XCore.S that rejects an empty code,
 * calls RedeemAPI.RedeemGem, and moves to the fail or success group. Each coroutine handle doubles
 * as a busy flag: while it is set, the matching start call returns at once, so each exit path of a
 * routine clears it.
 */
using System;
using System.Collections;
using UnityEngine;

using GarreVik.XAppServer;
using XSystem;

public class RedeemDialog : MonoBehaviour
{
    #region Inspector variables

    [Header("Redeem input")]
    public GameObject uiGroupEnterRedeemCodeUIs;
    public NGUIButtonEvent bttnRedeem;
    public NGUIButtonEvent bttnCancel;
    public UIInput inputRedeemCode;

    [Header("Redeem progressing")]
    public GameObject uiGroupWaitForProgress;
    public GameObject progressUI;
    public NGUIButtonEvent bttnCancelWhileProgress;

    [Header("Redeem success")]
    public GameObject uiGroupRedeemSuccess;
    public UISprite gemIcon;
    public UILabel lblGemAmount;
    public NGUIButtonEvent bttnRedeemSuccessDone;

    [Header("Redeem fail")]
    public GameObject uiGroupRedeemFail;
    public UILabel redeemFailMessage;
    public NGUIButtonEvent bttnRedeemFailRetry;
    public NGUIButtonEvent bttnRedeemFailClose;

    #endregion

    #region Private variables

    private byte mSavedInputMask;

    private Coroutine mCoroutineShow;

    private Coroutine mCoroutineHide;

    private Coroutine mCoroutineValidateAndSubmitRedeemCode;

    #endregion

    #region Static members

    /// <summary>
    /// Cached after the first Resources.Load, so later CreateNew calls only instantiate.
    /// </summary>
    private static GameObject s_prefab;

    /// <summary>
    /// Create new instance and not to add to lobby scene hierarchy
    /// </summary>
    /// <returns></returns>
    public static RedeemDialog CreateNew()
    {
        if (s_prefab ==  null)
        {
            s_prefab = Resources.Load("Prefab/UI/InGameMenu/RedeemDialog") as GameObject;
        }

        // The instance gets no parent; the caller places it in the hierarchy.
        GameObject gameObj = GameObject.Instantiate<GameObject>(s_prefab);

        return gameObj.GetComponent<RedeemDialog>();
    }

    #endregion

    #region Unity events

    void Awake()
    {
        mCoroutineShow = null;
        mCoroutineHide = null;
        mCoroutineValidateAndSubmitRedeemCode = null;

        // register callback
        bttnRedeem.OnClicked += BttnRedeem_OnClicked;
        bttnCancel.OnClicked += BttnCancel_OnClicked;
        bttnCancelWhileProgress.OnClicked += BttnCancelWhileProgress_OnClicked;
        bttnRedeemSuccessDone.OnClicked += BttnRedeemSuccessDone_OnClicked;
        bttnRedeemFailRetry.OnClicked += BttnRedeemFailRetry_OnClicked;
        bttnRedeemFailClose.OnClicked += BttnRedeemFailClose_OnClicked;

        // start activce state: input
        ChangeUIState(UIState.Input);
    }

    #endregion

    #region Private methods

    // internal state
    private enum UIState
    {
       Input,
       Progress,
       RedeemSuccess,
       RedeemFail
    }

    #endregion

    #region Redeem fail

    private void BttnRedeemFailClose_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UICancel();
        Hide();
    }

    private void BttnRedeemFailRetry_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        // Clearing the field before returning to Input gives the retry an empty code box.
        inputRedeemCode.value = string.Empty;
        ChangeUIState(UIState.Input);
    }

    #endregion

    #region Redeem success
    /// <summary>
    /// On redeem success
    /// </summary>
    /// <param name="obj"></param>
    private void BttnRedeemSuccessDone_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        Hide();
    }
    #endregion

    #region Redeem progressing

    /// <summary>
    /// On user cancel while processing
    /// </summary>
    /// <param name="obj"></param>
    private void BttnCancelWhileProgress_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UICancel();

        // Clearing the handle after stopping lets the next Redeem click start a new request.
        if (mCoroutineValidateAndSubmitRedeemCode != null)
        {
            XUnityDispatcher.CurrentDispatcher().StopCoroutine(mCoroutineValidateAndSubmitRedeemCode);
            mCoroutineValidateAndSubmitRedeemCode = null;
        }

        ChangeUIState(UIState.Input);
    }

    #endregion

    #region Redeem Inputs

    /// <summary>
    /// On redeem button clicked
    /// </summary>
    /// <param name="obj"></param>
    private void BttnRedeem_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();

        string redeemCode = inputRedeemCode.value;

        // The code is sent as typed; the routine rejects only a null or empty value.
        ValidateAndSubmitRedeemCode(redeemCode);
    }

    /// <summary>
    /// on user cancel proceeding redeem gem
    /// </summary>
    /// <param name="obj"></param>
    private void BttnCancel_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UICancel();

        Hide();
    }


    private void ValidateAndSubmitRedeemCode(string redeemCode)
    {
        // A Redeem click while a request is still running is ignored.
        if (mCoroutineValidateAndSubmitRedeemCode != null)
        {
            return;
        }

        // The routine runs on the dispatcher of XCore.S, so a cancel stops it there.
        mCoroutineValidateAndSubmitRedeemCode = XCore.S(ValidateAndSubmitRedeemCodeRoutine(redeemCode));
    }

    private IEnumerator ValidateAndSubmitRedeemCodeRoutine(string redeemCode)
    {
        // show progressing UI
        ChangeUIState(UIState.Progress);

        #region validate code

        if (string.IsNullOrEmpty(redeemCode))
        {
            SystemAudio.Instance.UIDisabled();

            // Yielding the result of the dialog's Show holds the routine there before it returns
            // to the input group.
            yield return ConfirmDialogUI.Instance.Show(
                "Redeem code could not be empty, please try again.",
                ConfirmDialogUI.ConfirmTemplate.Regular,
                null,
                ConfirmDialogUI.ButtonOptions.Ok
            );

            ChangeUIState(UIState.Input);
            
            // Clearing the handle on this exit, as on the others, is what lets a later click
            // submit again.
            this.mCoroutineValidateAndSubmitRedeemCode = null;

            yield break;
        }

        #endregion

        #region Request to server and check
        IWSResult redeemResultRawData = null;

        // The callback stores the result, which is read once this yield ends.
        yield return RedeemAPI.RedeemGem(redeemCode,
            delegate(IWSResult r) {
                redeemResultRawData = r;
            }
        );

        // The failure text goes both to the log and to the fail group's label.
        if (!redeemResultRawData.Success())
        {
            SystemAudio.Instance.UIDisabled();

            Debug.LogErrorFormat(
                "[RedeemDialog::ValidateAndSubmitRedeemCode] error: {0}",
                redeemResultRawData.Error().FullErrorMessage()
            );

            redeemFailMessage.text = redeemResultRawData.Error().FullErrorMessage();

            ChangeUIState(UIState.RedeemFail);

            this.mCoroutineValidateAndSubmitRedeemCode = null;

            yield break;
        }
        #endregion

        // success

        RedeemResult redeemResult = redeemResultRawData as RedeemResult;

        // Only the Gem kind is handled here; its amount comes from the item's "amount" entry.
        if (redeemResult.redeem.itemKind == Redeem.RedeemItemKind.Gem)
        {
            int amount = redeemResult.redeem.item["amount"].AsInt;

            // Gems are added to the profile before SaveData, so the saved data includes them.
            Game.Current.CurrentPlayerProfile.EarnGem(amount);
            Game.Current.SaveData();

            lblGemAmount.text = amount.ToString();

            SystemAudio.Instance.UIReward();

            ChangeUIState(UIState.RedeemSuccess);
        }

        this.mCoroutineValidateAndSubmitRedeemCode = null;
    }

    #endregion

    #region Show/Hide UI

    /// <summary>
    /// Show the UI
    /// </summary>
    public void Show()
    {
        // A show that is still pending is not started twice.
        if (mCoroutineShow != null)
        {
            return;
        }

        mCoroutineShow = XCore.S(ShowRoutine());
    }

    /// <summary>
    /// Show the UI
    /// </summary>
    /// <returns></returns>
    public IEnumerator ShowRoutine()
    {
        this.gameObject.SetActive(true);

        // disable input
        mSavedInputMask = InputWrapper.InputMask;
        // Saving first lets HideRoutine restore the mask that was active when the dialog opened.
        InputWrapper.SetEnableOnly(4);

        // set UI state
        inputRedeemCode.value = string.Empty;
        ChangeUIState(UIState.Input);

        yield return null;

        // Clearing the handle after one frame lets Show run again.
        mCoroutineShow = null;
    }

    /// <summary>
    /// Hide the UI
    /// </summary>
    public void Hide()
    {
        if (mCoroutineHide != null)
        {
            return;
        }

        mCoroutineHide = XCore.S(HideRoutine());
    }

    private IEnumerator HideRoutine()
    {
        this.gameObject.SetActive(false);

        // Uses the mask stored by ShowRoutine, so Show must have run before Hide for the earlier
        // input layers to come back.
        InputWrapper.SetEnableOnly(mSavedInputMask);

        yield return null;

        mCoroutineHide = null;
    }

    #endregion

    #region UI states

    private void ChangeUIState(UIState state)
    {
        // Each group is active only for its own state, so exactly one of the four shows at a time.
        uiGroupEnterRedeemCodeUIs.SetActive(state == UIState.Input);
        uiGroupWaitForProgress.SetActive(state == UIState.Progress);
        uiGroupRedeemSuccess.SetActive(state == UIState.RedeemSuccess);
        uiGroupRedeemFail.SetActive(state == UIState.RedeemFail);
    }

    #endregion
}
