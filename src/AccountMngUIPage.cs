/*
 * Runs the account management menu page. On open it fills a display-name input, a last-backup
 * label, the backup and restore button states and a panel of player statistics. Button handlers
 * registered in Awake play UI sounds and do one of three things: open a redeem dialog, open a
 * link, or start a two-step confirmation that wipes progress and reloads the first scene.
 * Submitting the name input filters it against an allowed character set and stores it on the
 * current remote user. FrameUpdate watches the input's focus to play a sound.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BellaRo;
using BellaRo.Utilities;
using BellaRo.Entity.Online;

public class AccountMngUIPage : UIPage
{

	public UIInput    InputDisplayName;

	public SPCUIButton BttnBackup;
	public SPCUIButton BttnRestore;
	public SPCUIButton BttnResetProgress;
	public SPCUIButton BttnTerms;
	public SPCUIButton BttnRedeem;

	public UILabel    LblLastBackup;

	[Header("PlayerStat")]
	public UILabel lblTotalPlayTime;
	public UILabel lblPlanetDiscovered;
	public UILabel lblTotalJump;
	public UILabel lblShipDestroyed;
	public UILabel lblGoldEarned;
	public UILabel lblGameOver;

	private RestoreDialogUI mRestoreDialogUI;
	private RedeemDialog mRedeemDialog;

	/// <summary>
	/// Characters allowed in a display name, filled in Awake and passed to Utility.CleanInputText
	/// on submit.
	/// </summary>
	private char[] mSupportCharacters;
	
	private bool mLastInputDisplayNameIsSelected;
	
	void Awake()
	{
		mSupportCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.-_[]{}()<>#$%&*".ToCharArray();
		mPageType = UIPage.MenuPageType.AccountMng;
		// The submit handler goes into NGUI's EventDelegate list so that OnInputDisplayNameSubmit
		// can detach and restore that list.
		EventDelegate.Add(InputDisplayName.onSubmit, OnInputDisplayNameSubmit);
		BttnBackup.GetNGUIButtonEvent().OnClicked += BttnBackup_OnClicked;
		BttnRestore.GetNGUIButtonEvent().OnClicked += BttnRestore_OnClicked;
		BttnTerms.GetNGUIButtonEvent().OnClicked += BttnTerms_OnClicked;
		BttnResetProgress.GetNGUIButtonEvent().OnClicked += BttnResetProgress_OnClicked;
		BttnRedeem.GetNGUIButtonEvent().OnClicked += BttnRedeem_OnClicked;
	}

	void BttnRedeem_OnClicked (NGUIButtonEvent obj)
	{
		if(mRedeemDialog == null)
		{
			mRedeemDialog = RedeemDialog.CreateNew();
		}
		
		SystemAudio.Instance.UISelect();
		mRedeemDialog.Show();
	}

	void BttnResetProgress_OnClicked (NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UISelect();
		// First of two confirmations; only a Yes answer leads to ClickResetProgress, which shows
		// the second one.
		ConfirmDialogUI.Instance.Show(string.Format("[FF0000]Delete everything and restart the game from the beginning?[-]"), ConfirmDialogUI.ConfirmTemplate.Warning, ClickResetProgress, ConfirmDialogUI.ButtonOptions.YesNo);
	}

	void ClickResetProgress(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if(result.Answer)
		{
			SystemAudio.Instance.UISelect();
			ConfirmDialogUI.Instance.Show(string.Format("[FF0000]This action cannot be undone.\nAre you sure you want to continue?[-]"), ConfirmDialogUI.ConfirmTemplate.Warning, ConfirmResetProgress, ConfirmDialogUI.ButtonOptions.YesNo);
		}
	}
	
	void ConfirmResetProgress(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if(result.Answer)
		{
			// The in-game menu closes first. Then the gem count and the three audio and vibration
			// settings are read while they still exist, because DeleteAll and ResetAllProgress
			// wipe them.
			InGameMenuController.Current.Close();
			int gem = Game.Current.CurrentPlayerProfile.Gem;
			bool isEnableBGM = PlayerPrefsWrapper.MuteBMG;
			bool isEnableSFX = PlayerPrefsWrapper.MuteSFX;
			bool isEnableVibration = PlayerPrefsWrapper.EnableVibration;
			PlayerPrefsWrapper.DeleteAll();
			BellaRo.FileManager.ResetAllProgress();
			// The kept values are written only after Initialize and LoadData have built the fresh
			// profile. SaveData then persists them before scene 0 is loaded again.
			Game.Current.Initialize();
			Game.Current.LoadData();
			Game.Current.CurrentPlayerProfile.Gem = gem;
			Game.Current.CurrentPlayerProfile.IsMuteBGM = isEnableBGM;
			Game.Current.CurrentPlayerProfile.IsMuteSoundEffect = isEnableSFX;
			Game.Current.CurrentPlayerProfile.IsEnablePhoneVibrate = isEnableVibration;
			Game.Current.SaveData();
			GC.Collect();
			UnityEngine.SceneManagement.SceneManager.LoadScene(0);
		}
	}

	void BttnTerms_OnClicked (NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		Debug.Log("Terms of service clicked");
		Application.OpenURL("http://weltedor.example/terms.html");
	}

	void BttnRestore_OnClicked (NGUIButtonEvent obj)
	{
		// Only logs the warning constant from Settings; no restore runs.
		Debug.LogWarning(Settings.OBSOLETE_FEATURE_SINCE_V_1_6);
	}

	/// <summary>
	/// Builds the restore dialog once and leaves it inactive for one frame before activating it.
	/// The callback records the user only on a true answer, and DoRestore runs after the dialog
	/// coroutine has finished.
	/// </summary>
	IEnumerator _ShowRestoreDialog()
	{
		if(mRestoreDialogUI == null)
		{
			mRestoreDialogUI = RestoreDialogUI.CreateNew();
			mRestoreDialogUI.gameObject.SetActive(false);
		}

		yield return null;
		mRestoreDialogUI.gameObject.SetActive(true);

		bool confirmRestore = false;
		RemoteUser userToBeRestored = null;
		yield return StartCoroutine(mRestoreDialogUI.Show(delegate(bool r, RemoteUser user)
		                                      {
			if(r)
			{
				Debug.Log("Do restore");
				confirmRestore = r;
				userToBeRestored = user;
			}
		}));

		if(confirmRestore)
		{
			yield return StartCoroutine(DoRestore(userToBeRestored));
		}
	}

	void BttnBackup_OnClicked (NGUIButtonEvent obj)
	{
		// Only logs the warning constant from Settings; no backup runs.
		Debug.LogWarning(Settings.OBSOLETE_FEATURE_SINCE_V_1_6);
	}

	IEnumerator DoRestore(RemoteUser user)
	{
		Debug.LogWarning(Settings.OBSOLETE_FEATURE_SINCE_V_1_6);
		yield break;
	}

	IEnumerator DoBackup(RemoteUser user)
	{
		Debug.LogWarning(Settings.OBSOLETE_FEATURE_SINCE_V_1_6);
		yield break;
	}
	
	public override void OnOpen (UIPageArgument arg)
	{
		base.OnOpen (arg);

		string displayName = Game.Current.CurrentRemoteUser.DisplayName;
		InputDisplayName.value = displayName;

		if(Game.Current.CurrentPlayerProfile.HasAlreadyBackup)
		{
			LblLastBackup.text = string.Format("[ffffff]Last backup: {0}[-]", Game.Current.CurrentPlayerProfile.LastBackupTime.ToString("yyyy MMM d HH:mm"));
		}
		else
		{
			LblLastBackup.text = "[ffffff]Last backup: Not available[-]";
		}
		
		// Anonymous users cannot back up, but restore is enabled in both branches.
		if(Game.Current.CurrentRemoteUser.IsAnonymous())
		{
			BttnBackup.Disable();
			BttnRestore.Enable();
		}
		else
		{
			BttnBackup.Enable();
			BttnRestore.Enable();
		}

		RefreshPlayerStat();
	}

	public override void OnClose ()
	{
		base.OnClose ();
		// The dialog object exists only if _ShowRestoreDialog created it, so it is destroyed only
		// when the field is set.
		if(mRestoreDialogUI != null)
		{
			GameObject.Destroy(mRestoreDialogUI.gameObject);
		}
	}
	
	public override void OnNavigateBackTo (UIPageNavigateBackArgument arg)
	{
		base.OnNavigateBackTo (arg);
	}
	
	public void OnInputDisplayNameSubmit()
	{
		string displayName = InputDisplayName.value;
		bool isCleared;
		// CleanInputText filters the text against mSupportCharacters and sets isCleared, which
		// decides whether the cleaned text is written back into the input.
		displayName = Utility.CleanInputText(displayName, mSupportCharacters, out isCleared);
		if(isCleared)
		{
			// Both delegate lists are detached while the cleaned text is written back, so that
			// assignment does not run the input's change or submit handlers. The same lists are
			// reattached afterwards.
			var onChangeEventDelegates = InputDisplayName.onChange;
			var onSubmitEventDelegates = InputDisplayName.onSubmit;
			InputDisplayName.onChange = null;
			InputDisplayName.onSubmit = null;
			InputDisplayName.value = displayName;
			InputDisplayName.onChange = onChangeEventDelegates;
			InputDisplayName.onSubmit = onSubmitEventDelegates;
		}
		else
		{
			// The sound plays only when the text needed no cleaning; the name is stored on the
			// remote user in either case.
			SystemAudio.Instance.UISelect();
		}
		
		Game.Current.CurrentRemoteUser.DisplayName = displayName;
	}

	/// <summary>
	/// Play time shows only its largest whole unit. For example, 90,000 seconds is 1 day 1 hour and
	/// shows 1 Day, 7,200 seconds shows 2 Hours, and 150 seconds shows 2 Minutes; the minute text
	/// stays plural even for 0 or 1.
	/// </summary>
	void RefreshPlayerStat()
	{
		string textPlayTime = string.Empty;
		double totalPlayTime = UserStatRecorder.Instance.GetPlayTime();
		TimeSpan timeSpan = TimeSpan.FromSeconds(totalPlayTime);
		if(timeSpan.Days > 0)
		{
			textPlayTime = string.Format("{0} Day{1}", timeSpan.Days, (timeSpan.Days > 1 ? "s" : string.Empty));
		}
		else if(timeSpan.Hours > 0)
		{
			textPlayTime = string.Format("{0} Hour{1}", timeSpan.Hours, (timeSpan.Hours > 1 ? "s" : string.Empty));
		}
		else
		{
			textPlayTime = string.Format("{0} Minutes", timeSpan.Minutes);
		}
		lblTotalPlayTime.text = textPlayTime;
		// Counts use the N0 format: no decimals, with group separators from the current culture.
		lblPlanetDiscovered.text = UserStatRecorder.Instance.GetNumberOfDiscoveredPlanets().ToString("N0");
		lblTotalJump.text = UserStatRecorder.Instance.GetNumberOfTotalJumps().ToString("N0");
		lblShipDestroyed.text = UserStatRecorder.Instance.GetNumberOfDestroyedShips().ToString("N0");
		lblGoldEarned.text = UserStatRecorder.Instance.GetNumberOfEarnedGold().ToString("N0");
		lblGameOver.text = UserStatRecorder.Instance.GetNumberOfGameOver().ToString("N0");
	}

	public override void FrameUpdate (float deltaTime)
	{
		base.FrameUpdate (deltaTime);
		
		// Compares against the previous frame's focus, so the sound plays on every change, both
		// when the input gains selection and when it loses it.
		if(mLastInputDisplayNameIsSelected != InputDisplayName.isSelected)
		{
			Debug.Log("Play sound");
			SystemAudio.Instance.UISelect();
			mLastInputDisplayNameIsSelected = InputDisplayName.isSelected;
		}
	}
}
