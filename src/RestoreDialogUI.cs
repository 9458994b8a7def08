/*
 * Runs a three-step modal dialog that restores a player account from a restoration ID typed into
 * five input boxes. Show stores the caller's callback and runs _show, which limits input to the
 * overlay layer, resets the steps and inputs and fades the panel in before handing over to
 * Process. Process moves from a notice step to ID entry, looks the ID up as a Parse username until
 * one is found, then shows a final warning. Each step waits in WaitForUserConfirmGoingToNextStep,
 * which any confirm button ends through a shared flag; cancel at any step hides the dialog and
 * reports false with no user.
 */
using BellaRo;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using Parse;
using Utility = BellaRo.Utilities.Utility;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;
using BellaRo.Entity.Online;
using BellaRo.Entity;
using System.Collections.Generic;

public class RestoreDialogUI : MonoBehaviour {

    public UIPanel panel;
    public Transform background;

    #region Characters that are allowed in Restoration ID
    /// <summary>
    /// Letters and digits, filled in Awake and handed to Utility.CleanInputText when an input
    /// changes.
    /// </summary>
    private char[] mSupportCharacters;
    #endregion

    #region Step1
    [Header("Step01")]
    public GameObject Step01Container;
    public NGUIButtonEvent BttnStep01Confirm;
    public NGUIButtonEvent BttnStep01Cancel;
    #endregion

    #region Step2
    [Header("Step02")]
    public GameObject Step02Container;
    public UIInput InputRestorationIDPart01;
    public UIInput InputRestorationIDPart02;
    public UIInput InputRestorationIDPart03;
    public UIInput InputRestorationIDPart04;
    public UIInput InputRestorationIDPart05;
    public NGUIButtonEvent BttnStep02Confirm;
    public NGUIButtonEvent BttnStep02Cancel;
    #endregion

    #region Step3
    [Header("Step03")]
    public GameObject Step03Container;
    public UILabel RestorationInfo;
    public NGUIButtonEvent BttnStep03Confirm;
    public NGUIButtonEvent BttnStep03Cancel;
    #endregion

    /// <summary>
    /// Receives (true, user) once the last step is confirmed, or (false, null) when any cancel
    /// button is pressed.
    /// </summary>
    private Action<bool, RemoteUser> mCallback;
    private bool mIsWaitForUserToConfirm = false;
    private bool animating;
    private NGUIButtonEvent[] allButtons;
    private UIInput[] mInputRestorationIDParts;

    /// <summary>
    /// Loads the dialog prefab from Resources and returns the RestoreDialogUI component of a fresh
    /// instance.
    /// </summary>
    public static RestoreDialogUI CreateNew()
    {
        GameObject asset = Resources.Load("Prefab/UI/InGameMenu/RestoreDialogUI") as GameObject;
        GameObject instantiatedInstance = GameObject.Instantiate(asset);
        return instantiatedInstance.GetComponent<RestoreDialogUI>();
    }

    private void Awake()
    {
        // All three confirm buttons share one handler and all three cancel buttons share another,
        // so the handlers do not know which step they came from; Process tracks the step instead.
        this.BttnStep01Confirm.OnClicked += this.HandleOnConfirmClicked;
        this.BttnStep02Confirm.OnClicked += this.HandleOnConfirmClicked;
        this.BttnStep03Confirm.OnClicked += this.HandleOnConfirmClicked;

        this.BttnStep01Cancel.OnClicked += this.HandleOnCancelClicked;
        this.BttnStep02Cancel.OnClicked += this.HandleOnCancelClicked;
        this.BttnStep03Cancel.OnClicked += this.HandleOnCancelClicked;

        // Kept together so Process can move every button's input layer at once while the lookup
        // runs.
        allButtons = new NGUIButtonEvent[6];
        allButtons[0] = BttnStep01Confirm;
        allButtons[1] = BttnStep02Confirm;
        allButtons[2] = BttnStep03Confirm;

        allButtons[3] = BttnStep01Cancel;
        allButtons[4] = BttnStep02Cancel;
        allButtons[5] = BttnStep03Cancel;

        mInputRestorationIDParts = new UIInput[5];
        mInputRestorationIDParts[0] = InputRestorationIDPart01;
        mInputRestorationIDParts[1] = InputRestorationIDPart02;
        mInputRestorationIDParts[2] = InputRestorationIDPart03;
        mInputRestorationIDParts[3] = InputRestorationIDPart04;
        mInputRestorationIDParts[4] = InputRestorationIDPart05;

        for (int idx = 0; idx < mInputRestorationIDParts.Length; idx++)
        {
            mInputRestorationIDParts[idx].onDidSelected += this.RestoreDialogUI_onDidSelected;
        }

        this.mSupportCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".ToCharArray();
    }

    void RestoreDialogUI_onDidSelected()
    {
        SystemAudio.Instance.UISelect();
    }

    /// <param name="callback">(1st Param)True if this dialog is closed by confirm button. (2nd Param) RemoteUser instance if the restoration is success.</param>
    public IEnumerator Show(Action<bool, RemoteUser> callback)
    {
        mCallback = callback;
        // The caller's yield on Show lasts through the fade-in and the whole of Process, including
        // its closing fade-out.
        yield return StartCoroutine(_show());
    }

    private IEnumerator _show()
    {
        InputWrapper.SetEnableOnly((byte)InputMask.ReservedForOverlay);
        yield return null;
        Step01Container.SetActive(true);
        Step02Container.SetActive(false);
        Step03Container.SetActive(false);

        // Step one buttons stay disabled during the fade-in, so no click lands before Process
        // starts waiting for one.
        BttnStep01Confirm.enabled = false;
        BttnStep01Cancel.enabled = false;

        foreach (var input in mInputRestorationIDParts)
        {
            input.value = string.Empty;
        }

        panel.alpha = 0f;
        this.background.localPosition = new Vector3(0, -60);
        float t = 0f;
        while (t < 1f)
        {
            // Speed 4 makes the fade-in take about a quarter of a second; Mathf.Lerp clamps t, so
            // the background ends at 0 even when t passes 1 on the last frame.
            t += Time.deltaTime * 4f;
            panel.alpha = t;
            this.background.localPosition = new Vector3(0, Mathf.Lerp(-60, 0, t));
            yield return null;
        }
        BttnStep01Confirm.enabled = true;
        BttnStep01Cancel.enabled = true;
        yield return StartCoroutine(Process());
    }

    private IEnumerator _hide()
    {
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime * 4f;
            panel.alpha = 1 - t;
            this.background.localPosition = new Vector3(0, Mathf.Lerp(0, -60, t));
            yield return null;
        }

        // Input is left at NoTouch, not at any mask that was in force before the dialog opened.
        InputWrapper.SetEnableOnly((byte)InputMask.NoTouch);
    }

    private void HandleOnConfirmClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UISelect();
        mIsWaitForUserToConfirm = false;
    }

    private void HandleOnCancelClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UISelect();
        // The fade-out starts and the callback runs in the same frame, before the fade has
        // finished.
        StartCoroutine(_hide());

        if(mCallback != null)
            mCallback(false, null);
    }

    private IEnumerator WaitForUserConfirmGoingToNextStep()
    {
        // Raised here and cleared by HandleOnConfirmClicked; a confirm click that arrives while no
        // wait is running is overwritten by this assignment and has no effect.
        mIsWaitForUserToConfirm = true;

        while (mIsWaitForUserToConfirm) yield return null;

        mIsWaitForUserToConfirm = true;
    }

    private IEnumerator Process()
    {
        Step01Container.SetActive(true);
        Step02Container.SetActive(false);
        Step03Container.SetActive(false);

        yield return StartCoroutine(WaitForUserConfirmGoingToNextStep());

        Step01Container.SetActive(false);
        Step02Container.SetActive(true);
        Step03Container.SetActive(false);

        RemoteUser userToBeRestored = null;
        // Repeats the ID entry step until a lookup returns a user; an invalid ID shows an error
        // and then waits for another confirm.
        while (true)
        {
            yield return StartCoroutine(WaitForUserConfirmGoingToNextStep());

            // Moves every button to input layer 0, off the ReservedForOverlay layer that _show
            // left as the only enabled input, while the query and activity indicator are up.
            foreach (var button in allButtons)
            {
                button.InputLayer = 0;
            }
            ActivityIndicatorUI.Current.Show();
            string restorationID = GetRestorationID();
            // The ID is looked up as the username of a Parse user; the task is polled once per
            // frame below rather than awaited, so the coroutine does not block the frame.
            ParseQuery<ParseUser> query = ParseUser.Query.WhereEqualTo("username", restorationID);
            Task<ParseUser> queryUserTask = query.FirstAsync();

            string message = string.Empty;
            while (!queryUserTask.IsCompleted)
            {
                yield return null;
            }

            ActivityIndicatorUI.Current.Hide();

            foreach (var button in allButtons)
            {
                button.InputLayer = (int)InputMask.ReservedForOverlay;
            }

            bool hasValidRestorationID = true;
            // A failed or cancelled query and an empty result are both treated as an invalid ID.
            if(queryUserTask.IsCanceled || queryUserTask.IsFaulted)
            {
                message = string.Format("Cannot find any user associated to this Restoration ID: {0} with reason: {1}", restorationID.ToString(), Utility.ExtractParseExceptionMessage(queryUserTask.Exception));
                Debug.LogWarning(message);
                hasValidRestorationID = false;
            }
            else if(queryUserTask == null || queryUserTask.Result == null)
            {
                hasValidRestorationID = false;
            }

            if(hasValidRestorationID == false)
            {
                // Buttons move to layer 0 while the error dialog is open and back to the overlay
                // layer once it closes; the loop then waits for another confirm.
                foreach (var button in allButtons)
                {
                    button.InputLayer = 0;
                }
                yield return ConfirmDialogUI.Instance.Show("The restoration ID is invalid. Please check your ID, and try again.", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
                foreach (var button in allButtons)
                {
                    button.InputLayer = (int)InputMask.ReservedForOverlay;
                }
                continue;
            }

            userToBeRestored = queryUserTask.Result as RemoteUser;
            break;
        }

        Step01Container.SetActive(false);
        Step02Container.SetActive(false);
        Step03Container.SetActive(true);
        this.RestorationInfo.text = "Restoration will overwrite all of your current progress.Please note that you cannot undo this action.";

        yield return StartCoroutine(WaitForUserConfirmGoingToNextStep());

        // The callback runs before the fade-out, so the caller gets the user while the dialog is
        // still on screen.
        if (this.mCallback != null) this.mCallback(true, userToBeRestored);

        yield return StartCoroutine(_hide());
    }

    /// <summary>
    /// Joins the five inputs in order, lowercased, with a hyphen between each: inputs AB12, CD34,
    /// EF56, GH78 and IJ90 give ab12-cd34-ef56-gh78-ij90, and five empty inputs give four hyphens.
    /// </summary>
    private string GetRestorationID()
    {
        string id = string.Empty;
        for (int idx = 0; idx < this.mInputRestorationIDParts.Length; idx++)
        {
            id += this.mInputRestorationIDParts[idx].value.ToLower();
            if (idx < mInputRestorationIDParts.Length - 1)
            {
                id += "-";
            }
        }
        return id;
    }

    /// <summary>
    /// Handles a change in whichever input UIInput.current names: the text is passed through
    /// Utility.CleanInputText with the allowed character set and shown in upper case, which
    /// GetRestorationID lowercases again before the query.
    /// </summary>
    public void OnInputRestoreIDSubmitChanged()
    {
        var playerInput = UIInput.current;
        string inputText = playerInput.value;

        bool hasInvalidInput = false;
        inputText = Utility.CleanInputText(inputText, this.mSupportCharacters, out hasInvalidInput);

        var onChange = playerInput.onChange;
        var onSubmit = playerInput.onSubmit;

        // The change and submit handlers are detached while the cleaned value is written back, so
        // that writing it does not run them, and are then restored.
        playerInput.onChange = null;
        playerInput.onSubmit = null;
        playerInput.value = inputText.ToUpper();

        playerInput.onChange = onChange;
        playerInput.onSubmit = onSubmit;

        SystemAudio.Instance.UISelect();
    }

}
