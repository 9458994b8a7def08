/*
 * Asks for a display name on first use, starting from the current remote user's name. When the
 * input is submitted, the text is filtered to an allowed character set and written back silently.
 * Pressing OK reads the field and raises OnFinishEnterDisplayName with it. A select sound plays
 * whenever the field's focus state changes.
 */
using System;
using System.Collections.Generic;
using BellaRo;
using UnityEngine;

public class FirstTimeAskDisplayNameDialog : BellaRoBaseMonoBehavior
{
    // Variable Collections. -----------------------------------------------
    public UIInput InputDisplayName;
    public NGUIButtonEvent BttnOk;


    // Variable Collections. -----------------------------------------------
    private string mDisplayName;
    private char[] mSupportCharacters;
    private bool mLastInputDisplayNameIsSelected;

    void Awake()
    {
		// Allowed characters for a display name; CleanInputText checks the input against this set.
		mSupportCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.-_[]{}()<>#$%&*".ToCharArray();
        mDisplayName = Game.Current.CurrentRemoteUser.DisplayName;
        BttnOk.OnClicked += BttnOk_OnClicked;
        EventDelegate.Add(InputDisplayName.onSubmit, OnInputDisplayNameSubmitChanged);
		mLastInputDisplayNameIsSelected = false;
    }

    void BttnOk_OnClicked(NGUIButtonEvent obj)
    {
		SystemAudio.Instance.UIOk();
        // Reads the field's current value, so the passed name is only filtered if a submit ran on
        // this text first.
        this.mDisplayName = this.InputDisplayName.value;
        if (OnFinishEnterDisplayName != null)
        {
            this.OnFinishEnterDisplayName(this.mDisplayName);
        }
    }

    public void OnInputDisplayNameSubmitChanged()
    {
        string inputText = this.InputDisplayName.value;
        bool replaceText = false;

        // replaceText reports whether the cleaner changed anything; only then is the field
        // rewritten.
        inputText = BellaRo.Utilities.Utility.CleanInputText(inputText, mSupportCharacters, out replaceText);
        if (replaceText)
        {
            // The change and submit delegates are detached while the cleaned value is assigned, so
            // the assignment does not trigger them again, and are then restored.
            List<EventDelegate> onChange = this.InputDisplayName.onChange;
            List<EventDelegate> onSubmit = this.InputDisplayName.onSubmit;
            this.InputDisplayName.onChange = null;
            this.InputDisplayName.onSubmit = null;
            this.InputDisplayName.value = inputText;
            this.InputDisplayName.onChange = onChange;
            this.InputDisplayName.onSubmit = onSubmit;
        }
        else
        {
			SystemAudio.Instance.UISelect();
		}
        mDisplayName = inputText;
    }
	
	public override void FrameUpdate(float deltaTime)
    {
        base.FrameUpdate(deltaTime);
		
		// Compares against the last seen state, so the sound plays once when the field gains focus
		// and once when it loses it.
		if(mLastInputDisplayNameIsSelected != InputDisplayName.isSelected)
		{
			Debug.Log("Play sound");
			SystemAudio.Instance.UISelect();
			mLastInputDisplayNameIsSelected = InputDisplayName.isSelected;
		}
	}
    
    public event Action<string> OnFinishEnterDisplayName;
}
