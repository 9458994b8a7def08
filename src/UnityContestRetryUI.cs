/*
 * A modal yes/no dialog. ShowDialog shows it, saves the current input mask, allows only modal GUI
 * input and stores the callback. Either button restores that mask, passes true or false to the
 * callback, clears the callback and hides the dialog.
 */
using UnityEngine;
using System;
using BellaRo;

public class UnityContestRetryUI : MonoBehaviour
{
    public static UnityContestRetryUI Instance;

    byte mSaveInputMask;

    public NGUIButtonEvent YesButton;
    public NGUIButtonEvent NoButton;

    private void Awake()
    {
        // Instance refers to whichever instance awoke last.
        Instance = this;

        YesButton.OnClicked += YesButton_OnClicked;
        NoButton.OnClicked += NoButton_OnClicked;

        // The dialog starts hidden and appears only through ShowDialog.
        gameObject.SetActive(false);
    }

    private void NoButton_OnClicked(NGUIButtonEvent obj)
    {
        InputWrapper.SetEnableOnly(mSaveInputMask);

        if (mCallback != null)
        {
            mCallback.Invoke(false);
        }
        // Clearing the callback keeps a later click from invoking it again.
        mCallback = null;

        InputWrapper.SetEnableOnly(mSaveInputMask);
        gameObject.SetActive(false);
    }

    private void YesButton_OnClicked(NGUIButtonEvent obj)
    {
        InputWrapper.SetEnableOnly(mSaveInputMask);
        if (mCallback != null)
        {
            mCallback.Invoke(true);
        }
        mCallback = null;

        InputWrapper.SetEnableOnly(mSaveInputMask);
        gameObject.SetActive(false);
    }

    System.Action<bool> mCallback;

    public void ShowDialog(Action<bool> callback)
    {
        this.gameObject.SetActive(true);

        mSaveInputMask = InputWrapper.InputMask;
        InputWrapper.SetEnableOnly((byte)eInputMaskBit.MODAL_GUI);

        mCallback = callback;
    }
}
