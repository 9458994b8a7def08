/*
 * Title-screen settings dialog with toggles for music, sound effects and vibration, plus a
 * two-step progress reset. Each toggle pair shares one handler that moves a highlight sprite onto
 * the pressed button and applies the setting through Game.Current. OnEnable reuses the music and
 * effect handlers to line the highlights up with the current audio state. The back button or a tap
 * outside the DialogCollider closes it, raising OnClosed first. Confirming the reset twice wipes
 * saved data, restores a few kept values, saves and reloads the first scene.
 */
using System;
using BellaRo;
using UnityEngine;

public class TitleSceneSettingsDialog : MonoBehaviour
{
    public NGUIButtonEvent BttnBGMOptionOn;
    public NGUIButtonEvent BttnBGMOptionOff;
    public UISprite BGMOptionOverSprite;

    public NGUIButtonEvent BttnSoundEffectOptionOn;
    public NGUIButtonEvent BttnSoundEffectOptionOff;
    public NGUIButtonEvent BttnResetProgress;
    public UISprite SoundEffectOverSprite;

    public NGUIButtonEvent BttnVibrationOptionOn;
    public NGUIButtonEvent BttnVibrationOptionOff;
    public UISprite VibrationOverSprite;
    public GameObject VibrationOptionGroup;

    public Camera DialogUICamera;

    public event Action OnClosed;

    void Awake()
    {
        // On and Off share one handler, which tells them apart by comparing the sender.
        BttnBGMOptionOn.OnClicked += HandleBttnBGMOptionOnClicked;
        BttnBGMOptionOff.OnClicked += HandleBttnBGMOptionOnClicked;

        BttnSoundEffectOptionOn.OnClicked += HandleBttnSoundEffectOptionOnClicked;
        BttnSoundEffectOptionOff.OnClicked += HandleBttnSoundEffectOptionOnClicked;

        BttnVibrationOptionOn.OnClicked += HandleBttnVibrationOptionOnClicked;
        BttnVibrationOptionOff.OnClicked += HandleBttnVibrationOptionOnClicked;

        BttnResetProgress.OnClicked += HandleBttnResetProgressOnClicked;   
    }

    void Update()
    {
        // Back button and taps are read on the popup dialog input layer, the same layer OnEnable
        // assigns to the buttons.
        if (InputWrapper.IsWP8BackButtonPress((int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER))
        {
            this.Close();
        }
        else if (InputWrapper.GetMouseButtonDown(0, (int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER))
        {
            var mousePos = InputWrapper.MousePosition;
            var ray = this.DialogUICamera.ScreenPointToRay(mousePos);
            // A tap is inside when any hit within 1000 units carries the DialogCollider tag;
            // otherwise the dialog closes.
            var hits = Physics.RaycastAll(ray, 1000f);
			var isTouchedInBox = false;
			for (var i = 0; i < hits.Length; i++ )
			{
                if (hits[i].collider.tag == "DialogCollider")
				{
					isTouchedInBox = true;
				    break;
				}
			}

			if (!isTouchedInBox)
			{
                this.Close();
			}
        }
    }

    private void Close()
    {
        if (this.OnClosed != null)
        {
            this.OnClosed();
        }
        this.gameObject.SetActive(false);
    }

    public void OnEnable()
    {

        // show vibration option overlay
        Vector3 vibrationButtonPos = Vector3.zero; ;
        // The vibration highlight is placed directly rather than through its handler, so opening
        // writes no vibration setting and plays no sound.
        if (InputWrapper.IsVibrateEnabled)
        {
            vibrationButtonPos = BttnVibrationOptionOn.transform.position;
        }
        else
        {
            vibrationButtonPos = BttnVibrationOptionOff.transform.position;
        }
        vibrationButtonPos.z = VibrationOverSprite.transform.position.z;
        VibrationOverSprite.transform.position = vibrationButtonPos;
        VibrationOptionGroup.SetActive(true);

        // show mute bgm options
        if (AudioController.Instance.MuteBgm)
        {
            // Calling the click handlers moves the highlights and re-applies the current setting;
            // the chosen button matches the current state, so the music handler's check skips the
            // select sound.
            HandleBttnBGMOptionOnClicked(BttnBGMOptionOff);
        }
        else
        {
            HandleBttnBGMOptionOnClicked(BttnBGMOptionOn);
        }

        // show mute sound effect options
        if (AudioController.Instance.MuteSfx)
        {
            HandleBttnSoundEffectOptionOnClicked(BttnSoundEffectOptionOff);
        }
        else
        {
            HandleBttnSoundEffectOptionOnClicked(BttnSoundEffectOptionOn);
        }

        // Reassigned on every enable so the buttons answer on the same layer Update reads.
        BttnBGMOptionOn.InputLayer = (int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER;
        BttnBGMOptionOff.InputLayer = (int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER;

        BttnSoundEffectOptionOn.InputLayer = (int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER;
        BttnSoundEffectOptionOff.InputLayer = (int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER;

        BttnVibrationOptionOn.InputLayer = (int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER;
        BttnVibrationOptionOff.InputLayer = (int)INPUT_LAYER.POPUP_DIALOG_INPUT_LAYER;
    }

    void HandleBttnBGMOptionOnClicked(NGUIButtonEvent sender)
    {
        // reposition the over sprite
        var newPos = sender.transform.position;
        // Takes the button's x and y but keeps the highlight's own z, so its draw depth stays the
        // same.
        newPos.z = BGMOptionOverSprite.transform.position.z;
        BGMOptionOverSprite.transform.position = newPos;

        if (sender == BttnBGMOptionOn)
        {
            // The sound plays only when the click changes the state, checked before the setting is
            // written.
            if (AudioController.Instance.MuteBgm)
            {
                SystemAudio.Instance.UISelect();
            }

            Game.Current.SetBGMOption(true);
        }
        else if (sender == BttnBGMOptionOff)
        {
            if (!AudioController.Instance.MuteBgm)
            {
                SystemAudio.Instance.UISelect();
            }

            Game.Current.SetBGMOption(false);
        }
    }

    void HandleBttnSoundEffectOptionOnClicked(NGUIButtonEvent sender)
    {
        // reposition the over sprite
        var newPos = sender.transform.position;
        newPos.z = SoundEffectOverSprite.transform.position.z;
        SoundEffectOverSprite.transform.position = newPos;

        // Read before the change and compared after it, so the select sound plays only if the
        // setting actually changed.
        bool muteSfx = AudioController.Instance.MuteSfx;
        if (sender == BttnSoundEffectOptionOn)
        {

            Game.Current.SetSoundEffectOption(true);

            // SystemAudio.Instance.UISelect if the previous state was different
            if (muteSfx != AudioController.Instance.MuteSfx)
                SystemAudio.Instance.UISelect();
        }
        else if (sender == BttnSoundEffectOptionOff)
        {
            Game.Current.SetSoundEffectOption(false);
            if (muteSfx != AudioController.Instance.MuteSfx)
                SystemAudio.Instance.UISelect();
        }
    }

    void HandleBttnVibrationOptionOnClicked(NGUIButtonEvent sender)
    {
        // reposition the over sprite
        var newPos = sender.transform.position;
        newPos.z = VibrationOverSprite.transform.position.z;
        VibrationOverSprite.transform.position = newPos;

        // SystemAudio.Instance.UISelect if the previous state is OFF
        if (sender == BttnVibrationOptionOn)
        {
            // As with music, the state is checked before the setting is written, so a click on the
            // active button stays silent.
            if (!InputWrapper.IsVibrateEnabled)
            {
                SystemAudio.Instance.UISelect();
            }
            Game.Current.SetVibrationOption(true);
        }
        else if (sender == BttnVibrationOptionOff)
        {
            if (InputWrapper.IsVibrateEnabled)
            {
                SystemAudio.Instance.UISelect();
            }
            Game.Current.SetVibrationOption(false);
        }
    }   

    void HandleBttnResetProgressOnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UISelect();
        // The first confirmation; ClickResetProgress asks a second time, and only a second yes
        // resets anything.
        ConfirmDialogUI.Instance.Show("[FF0000]Delete everything and restart the game from the beginning?[-]", ConfirmDialogUI.ConfirmTemplate.Warning, ClickResetProgress, ConfirmDialogUI.ButtonOptions.YesNo);
    }

    void ClickResetProgress(ConfirmDialogUI.ConfirmDialogResult result)
    {
        // A no answer closes the flow without resetting.
        if (result.Answer)
        {
            SystemAudio.Instance.UISelect();
            ConfirmDialogUI.Instance.Show("[FF0000]This action cannot be undone.\nAre you sure you want to continue?[-]", ConfirmDialogUI.ConfirmTemplate.Warning, ConfirmResetProgress, ConfirmDialogUI.ButtonOptions.YesNo);
        }
    }

    void ConfirmResetProgress(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer)
        {
            // Keep the most important info
            Game.Current.LoadLastPlayedRemoteUser();
            
            // Gems come from the profile loaded just above, and the audio and vibration flags from
            // the preferences; all are read before DeleteAll wipes them.
            int gem = Game.Current.CurrentPlayerProfile.Gem;
            bool muteBgm = PlayerPrefsWrapper.MuteBMG;
            bool muteSFX = PlayerPrefsWrapper.MuteSFX;
            bool vibrate = PlayerPrefsWrapper.EnableVibration;

            // Order matters: preferences and files are cleared and defaults reloaded before the
            // kept values are written back, and SaveData then persists them.
            PlayerPrefsWrapper.DeleteAll();
            FileManager.ResetAllProgress();
            Game.Current.Initialize();
            Game.Current.LoadData();

            Game.Current.CurrentPlayerProfile.Gem = gem;
            Game.Current.CurrentPlayerProfile.IsMuteBGM = muteBgm;
            Game.Current.CurrentPlayerProfile.IsMuteSoundEffect = muteSFX;
            Game.Current.CurrentPlayerProfile.IsEnablePhoneVibrate = vibrate;

            Game.Current.SaveData();

            // Reload the whole app
            System.GC.Collect();
            // Loads scene index 0, restarting from the first scene.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        }
    }
}
