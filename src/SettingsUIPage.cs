/*
 * Settings menu page that wires paired on/off buttons for background music, sound effects and
 * vibration, plus buttons for the account page, achievements and a support email. Each on/off pair
 * shares one handler, which moves a highlight sprite onto the pressed button and passes the choice
 * to Game.Current. OnOpen reuses those handlers to place the highlights from the current audio
 * state, and sets the vibration highlight straight from InputWrapper. Actions that leave the game
 * or wipe data go through ConfirmDialogUI and act only on a yes answer.
 */
using UnityEngine;
using Parse;
using System;
using System.Net.Mail;
using ICSharpCode.SharpZipLib.Zip;

public class SettingsUIPage : UIPage {
	public NGUIButtonEvent BttnBGMOptionOn;
	public NGUIButtonEvent BttnBGMOptionOff;
	public UISprite BGMOptionOverSprite;

	public NGUIButtonEvent BttnSoundEffectOptionOn;
	public NGUIButtonEvent BttnSoundEffectOptionOff;
	public UISprite SoundEffectOverSprite;

	public NGUIButtonEvent BttnVibrationOptionOn;
	public NGUIButtonEvent BttnVibrationOptionOff;
	public UISprite VibrationOverSprite;
	public GameObject VibrationOptionGroup;

	public NGUIButtonEvent BttnAccount;
	public NGUIButtonEvent BttnAchievement;
	public NGUIButtonEvent BttnContactSupport;

	public NGUIButtonEvent BttnResetProgress;

	private void Awake() {
		mPageType = MenuPageType.Settings;
		// Both buttons of a pair go to one handler, which tells them apart by comparing the sender
		// against each field.
		BttnBGMOptionOn.OnClicked += HandleBttnBGMOptionOnClicked;
		BttnBGMOptionOff.OnClicked += HandleBttnBGMOptionOnClicked;

		BttnSoundEffectOptionOn.OnClicked += HandleBttnSoundEffectOptionOnClicked;
		BttnSoundEffectOptionOff.OnClicked += HandleBttnSoundEffectOptionOnClicked;

		BttnVibrationOptionOn.OnClicked += HandleBttnVibrationOptionOnClicked;
		BttnVibrationOptionOff.OnClicked += HandleBttnVibrationOptionOnClicked;
		// The reset button is hidden; the other three are forced visible and then laid out below.
		BttnResetProgress.gameObject.SetActive (false);
		BttnAccount.gameObject.SetActive(true);
		BttnAchievement.gameObject.SetActive (true);
		BttnContactSupport.gameObject.SetActive (true);

		if (BttnAccount != null) {
			// Only local x is overwritten on each button, so y and z keep their scene layout
			// values.
			var pos = BttnContactSupport.transform.localPosition;
			pos.x = -200;
			BttnContactSupport.transform.localPosition = pos;

			pos = BttnAccount.transform.localPosition;
			pos.x = 400.0f;
			BttnAccount.transform.localPosition = pos;

			pos = BttnAchievement.transform.localPosition;
			pos.x = 100.0f;
			BttnAchievement.transform.localPosition = pos;


			BttnContactSupport.OnClicked += BttnContactSupport_OnClicked;
			BttnAccount.OnClicked += BttnAccount_OnClicked;
			BttnAchievement.OnClicked += BttnAchievement_OnClicked;

		}
	}

	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus == false) {
		}
	}

	private void BttnAchievement_OnClicked(NGUIButtonEvent obj) {
		SystemAudio.Instance.UISelect();
		BellaRo.AchievementManager.Instance.ShowAchievementUIGameCenter();
	}

	private void BttnAccount_OnClicked(NGUIButtonEvent obj) {
		SystemAudio.Instance.UISelect();
		InGameMenuController.Current.Next(MenuPageType.AccountMng, null);
	}

	private void BttnContactSupport_OnClicked(NGUIButtonEvent obj) {
		SystemAudio.Instance.UISelect();
		ConfirmDialogUI.Instance.Show(
			"This will switch to your email.\nThe game will be moved to background\nand might be terminated. Continue?",
			ConfirmDialogUI.ConfirmTemplate.Warning, ConfirmContactSupport, ConfirmDialogUI.ButtonOptions.YesNo);
	}

	private void ConfirmContactSupport(ConfirmDialogUI.ConfirmDialogResult result) {
		if (result.Answer == false)
			return;
		// Opens a mailto link whose subject carries a version string and whose body carries the
		// current remote user's username; spaces and the newline are already percent-encoded as
		// %20 and %0A.
		Application.OpenURL(String.Format("mailto:support@studio.example?subject=Panthera%20Frontier%20version%20{0}%20feedback%20&body=From%20AccountID:%20{1}%0A", "1.6.0", Game.Current.CurrentRemoteUser.Username));
	}

	private void HandleBttnResetProgressOnClicked(NGUIButtonEvent obj) {
		SystemAudio.Instance.UISelect();
		ConfirmDialogUI.Instance.Show(
			"Your progress will be lost.\nAre you sure you want to continue?",
			ConfirmDialogUI.ConfirmTemplate.Warning, ConfirmResetProgress, ConfirmDialogUI.ButtonOptions.YesNo);
	}

	private void ConfirmResetProgress(ConfirmDialogUI.ConfirmDialogResult result) {
		if (result.Answer == true) {
			// Reset all user progress
			InGameMenuController.Current.Close();
			// The gem count and the three sound and vibration preferences are read before
			// DeleteAll and ResetAllProgress wipe them. They are then written back into the
			// freshly loaded profile and saved, so a reset keeps gems and these settings.
			int gem = Game.Current.CurrentPlayerProfile.Gem;
			bool isMuteBGM = BellaRo.PlayerPrefsWrapper.MuteBMG;
			bool isMuteSFX = BellaRo.PlayerPrefsWrapper.MuteSFX;
			bool isEnableVibration = BellaRo.PlayerPrefsWrapper.EnableVibration;
			BellaRo.PlayerPrefsWrapper.DeleteAll();
			BellaRo.FileManager.ResetAllProgress();
			Game.Current.Initialize();
			Game.Current.LoadData();
			Game.Current.CurrentPlayerProfile.Gem = gem;
			Game.Current.CurrentPlayerProfile.IsMuteBGM = isMuteBGM;
			Game.Current.CurrentPlayerProfile.IsMuteSoundEffect = isMuteSFX;
			Game.Current.CurrentPlayerProfile.IsEnablePhoneVibrate = isEnableVibration;
			Game.Current.SaveData();
			// After saving, loading scene index 0 restarts from the first scene in the build list
			// with the reset data.
			GC.Collect();
			UnityEngine.SceneManagement.SceneManager.LoadScene(0);

		}
	}

	public override void OnOpen(UIPageArgument arg) {
		base.OnOpen(arg);
		Vector3 overSpritePoint = Vector3.zero;
		//Vibration option
		if (InputWrapper.IsVibrateEnabled) {
			overSpritePoint = BttnVibrationOptionOn.transform.position;
		} else {
			overSpritePoint = BttnVibrationOptionOff.transform.position;
		}
		// x and y come from the chosen button, while z stays the highlight sprite's own.
		overSpritePoint.z = VibrationOverSprite.transform.position.z;
		VibrationOverSprite.transform.position = overSpritePoint;

		VibrationOptionGroup.SetActive(true);

		// Passing the button that matches the current mute state moves the highlight to it. The
		// BGM handler's check then skips the select sound, and the sound-effect handler plays it
		// only if MuteSfx differs after its call.
		if (AudioController.Instance.MuteBgm) {
			HandleBttnBGMOptionOnClicked(BttnBGMOptionOff);
		} else {
			HandleBttnBGMOptionOnClicked(BttnBGMOptionOn);
		}
		if (AudioController.Instance.MuteSfx) {
			HandleBttnSoundEffectOptionOnClicked(BttnSoundEffectOptionOff);
		} else {
			HandleBttnSoundEffectOptionOnClicked(BttnSoundEffectOptionOn);
		}
    }
	private void HandleBttnBGMOptionOnClicked(NGUIButtonEvent sender) {
		// Same placement rule as OnOpen: the highlight takes the sender's x and y and keeps its
		// own z.
		Vector3 overSpritePoint = sender.transform.position;
		overSpritePoint.z = BGMOptionOverSprite.transform.position.z;
		BGMOptionOverSprite.transform.position = overSpritePoint;
		// The select sound plays only when the press changes the mute state, for example pressing
		// On while MuteBgm is true; pressing the button that is already active stays silent.
		if (sender == BttnBGMOptionOn) {
			if (AudioController.Instance.MuteBgm) {
				SystemAudio.Instance.UISelect();
			}
			Game.Current.SetBGMOption(true);
		} else if (sender == BttnBGMOptionOff) {
			if (!AudioController.Instance.MuteBgm) {
				SystemAudio.Instance.UISelect();
			}
			Game.Current.SetBGMOption(false);
		}
	}

	private void HandleBttnSoundEffectOptionOnClicked(NGUIButtonEvent sender) {
		Vector3 overSpritePoint = sender.transform.position;
		overSpritePoint.z = SoundEffectOverSprite.transform.position.z;
		SoundEffectOverSprite.transform.position = overSpritePoint;
		// Unlike the BGM handler, mute state is sampled before the option call and compared after
		// it. The sound therefore depends on what SetSoundEffectOption actually changed.
		bool isMute = AudioController.Instance.MuteSfx;
		if (sender == BttnSoundEffectOptionOn) {
			Game.Current.SetSoundEffectOption(true);
			if (isMute != AudioController.Instance.MuteSfx) {
				SystemAudio.Instance.UISelect();
			}
		} else if (sender == BttnSoundEffectOptionOff) {
			Game.Current.SetSoundEffectOption(false);
			if (isMute != AudioController.Instance.MuteSfx) {
				SystemAudio.Instance.UISelect();
			}
		}
	}

	private void HandleBttnVibrationOptionOnClicked(NGUIButtonEvent sender) {
		Vector3 overSpritePoint = sender.transform.position;
		overSpritePoint.z = VibrationOverSprite.transform.position.z;
		VibrationOverSprite.transform.position = overSpritePoint;
		if (sender == BttnVibrationOptionOn) {
			// Vibration state is read from InputWrapper rather than AudioController; the sound
			// plays only when the press flips it.
			if (!InputWrapper.IsVibrateEnabled) {
				SystemAudio.Instance.UISelect();
			}
			Game.Current.SetVibrationOption(true);
		} else if (sender == BttnVibrationOptionOff) {
			if (InputWrapper.IsVibrateEnabled) {
				SystemAudio.Instance.UISelect();
			}
			Game.Current.SetVibrationOption(false);
		}
	}
}
