/*
 * Drives the dialog box for mission scenes: a portrait background, a text line and up to
 * Choices.Length answer buttons. A caller picks a picture, sets the display mode, then either sets
 * text (text mode) or sets answers (question mode). In text mode a click during a text scene fires
 * EndScene once. In question mode a click flashes an overlay on the chosen frame, fades out all
 * answers and then fires SelectAnswer once with the choice index. Both callbacks clear themselves
 * after firing, so each must be assigned again for the next line of dialog.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class DialogUI : BellaRoBaseMonoBehavior 
{
	public bool IsVisible
	{
		get
		{
			return gameObject.activeSelf;
		}
		
	}
	
	public const byte DISPLAY_MODE_TEXT = 1;
	public const byte DISPLAY_MODE_QUESTION = 2;
	
	public const byte PICTURE_ID_PILOT = 1;
	public const byte PICTURE_ID_GOVERNMENT = 2;
	public const byte PICTURE_ID_KIDNAPPER = 3;
	public const byte PICTURE_ID_OPERATOR = 4;
	public const byte PICTURE_ID_REBEL = 5;
	public const byte PICTURE_ID_WOLF = 6;
	public const byte PICTURE_ID_PIRATE = 7;
	public const byte PICTURE_ID_CIVILIAN = 8;
	public const byte PICTURE_ID_FEDERAL = 9;
	public const byte PICTURE_ID_MALECAT = 10;
	public const byte PICTURE_ID_FEMALECAT = 11;
	public const byte PICTURE_ID_LEO = 12;
	public const byte PICTURE_ID_LYNX = 13;
	public const byte PICTURE_ID_PANTHER = 14;
	public const byte PICTURE_ID_SIAMESE = 15;
	public const byte PICTURE_ID_WOLFCREW = 16;
	public const byte PICTURE_ID_CATHERINE = 17;
	public const byte PICTURE_ID_TIGERHOOD = 18;
	public const byte PICTURE_ID_CHEETAHBONNY = 19;
	public const byte PICTURE_ID_BLACKWHISKER = 20;
	public const byte PICTURE_ID_WOLFMIDBOSS = 21;
	public const byte PICTURE_ID_GENERALNOXX = 22;
	public const byte PICTURE_ID_FOXYNURSE = 23;
	public const byte PICTURE_ID_WOLFLADY = 24;
	public const byte PICTURE_ID_VIP = 25;
	public const byte PICTURE_ID_BUNNY = 26;	
	public const byte PICTURE_ID_NONE = 0;
	
	public bool IsDisableOnFirstAwake = false;
	/// <summary>
	/// Static handle to the most recently awoken instance.
	/// </summary>
	public static DialogUI Current;
	public UITexture AvatarBackground;
	public GameObject Affirmative;
	public UILabel LblText;
	
	public GameObject Question;
	public GameObject[] Choices;
	public UITexture[] ChoiceFrames;
	public GameObject ChoiceOverlay;
	
	public UIPanel RootPanel;
	
	public UILabel LblGold;
	public UILabel LblGem;
	public UILabel LblFuel;
	
	public GameObject TextDot;
	public CameraShake CamShake;
	
	private byte mDisplayMode = 0;
	private Texture2D mBGTexture = null;
	private byte mCurrentBackgroundPictureID = 0;
	
    public Action<int>                                  SelectAnswer;
    public Action                                       EndScene;
	
	public UIPanel 			        UIPanelRoot;
    public DialogSceneTweenController                   UIChatBoxTweenController;
	private int mGold = 0;
	private int mGem = 0;
	private int mFuel = 0;

	/// <summary>
	/// Each Choices entry needs a child UILabel and a child NGUIButtonEvent carrying a UITexture;
	/// ChoiceFrames is rebuilt from those button objects, replacing anything set in the Inspector.
	/// </summary>
	void Awake()
	{
		Current = this;
		ChoiceFrames = new UITexture[Choices.Length];
        for (int i = 0; i < Choices.Length; i++)
        {
            Choices[i].gameObject.GetComponentInChildren<UILabel>().text = string.Empty;
            NGUIButtonEvent evt = Choices[i].gameObject.GetComponentInChildren<NGUIButtonEvent>();
            evt.OnClicked += FrameAnswer_OnClicked;
            ChoiceFrames[i] = evt.gameObject.GetComponent<UITexture>();
        }
        Question.gameObject.SetActive(false);
        LblText.text = string.Empty;
		
		// Deactivation comes after the click handlers are wired, so they stay in place for the
		// next Show.
		if(IsDisableOnFirstAwake == true)
		{
			gameObject.SetActive(false);
		}
		
		mCurrentBackgroundPictureID = 0;
		mGold = -1;
		mFuel = -1;
		mGem = -1;
	}

	void Start ()
	{
	}

	/// <summary>
	/// The clicked button is matched to its choice by comparing transforms with ChoiceFrames, so
	/// the index passed on is the position in Choices.
	/// </summary>
	void FrameAnswer_OnClicked(NGUIButtonEvent obj)
	{
        for (int i = 0; i < Choices.Length; i++)
        {
            if (obj.transform == ChoiceFrames[i].transform)
            {
				SystemAudio.Instance.UIOk();
                Debug.Log("Choice index: " + i);
                StartCoroutine(ShowChoiceOverlay(i));
                break;
            }
        }
	}

	/// <summary>
	/// Reacts only when the mode is text, InputWrapper reports mouse button 0 pressed, and the
	/// current mission scene is a text scene. The sound plays on every such click, but EndScene
	/// runs only the first time, because it is nulled right after.
	/// </summary>
	public override void FrameUpdate(float deltaTime)
	{
		if(mDisplayMode == DISPLAY_MODE_TEXT
			&& InputWrapper.GetMouseButtonDown(0, 1)
			&& BellaRo.MissionManager.Current.Scene.SceneType == BellaRo.GameConstant.SceneType.TextScene)
		{
            if (EndScene != null)
            {
				Debug.Log(string.Format("DialogUI - Text scene [{0}]: EndScene()", LblText.text));
                EndScene();
                EndScene = null;
            }
			SystemAudio.Instance.UISelect();
		}
	}
	
	/// <summary>
	/// Activates the box, hides the resource bar, the question panel, the affirmative marker and
	/// the text, then replays the chat-box tweens from their start.
	/// </summary>
	public void Show()
	{
		gameObject.SetActive(true);
        InputWrapper.SetEnableOnly(1);
        ChoiceOverlay.SetActive(false);

        HideResourceBar();
        Question.gameObject.SetActive(false);
        Affirmative.gameObject.SetActive(false);
		
		HideText();
		UIChatBoxTweenController.PlayAllTweenForward();
	}

	/// <summary>
	/// Restores the resource bar that Show hid.
	/// </summary>
	public void Hide()
	{
		gameObject.SetActive(false);
		
		ShowResourceBar();
	}
	
	public void ShowTextDot()
	{
		TextDot.SetActive(true);
	}
	
	public void HideTextDot()
	{
		TextDot.SetActive(false);
	}
	
	/// <summary>
	/// Returns at once when the id matches the current one, so a repeated call neither reloads the
	/// texture nor replays the tweens. The field starts at 0, so an initial call with
	/// PICTURE_ID_NONE is skipped.
	/// </summary>
	public void SetPicture(byte pictureId)
	{
		if(mCurrentBackgroundPictureID == pictureId)
			return;
		
		// The previous texture is unloaded before the new one is loaded.
		if(mBGTexture != null)
		{
			Resources.UnloadAsset(mBGTexture);
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		
		mBGTexture = null;
		
		string imageName = "quest_bg_pilot";
		
		switch(pictureId)
		{
		case PICTURE_ID_PILOT: imageName = "quest_bg_pilot"; break;
		case PICTURE_ID_CIVILIAN: imageName = "quest_bg_civilian"; break;
		case PICTURE_ID_GOVERNMENT: imageName = "quest_bg_government"; break;
		case PICTURE_ID_KIDNAPPER: imageName = "quest_bg_kidnapper"; break;
		case PICTURE_ID_OPERATOR: imageName = "quest_bg_operator"; break;
		case PICTURE_ID_PIRATE: imageName = "quest_bg_pirate"; break;
		case PICTURE_ID_REBEL: imageName = "quest_bg_rebel"; break;
		case PICTURE_ID_WOLF: imageName = "quest_bg_wolf"; break;
		case PICTURE_ID_FEDERAL: imageName = "quest_bg_federal"; break;
		
		case PICTURE_ID_MALECAT: imageName = "quest_crew_male"; break;
		case PICTURE_ID_FEMALECAT: imageName = "quest_crew_female"; break;
		case PICTURE_ID_LEO: imageName = "quest_crew_leo"; break;
		case PICTURE_ID_LYNX: imageName = "quest_crew_lynx"; break;
		case PICTURE_ID_PANTHER: imageName = "quest_crew_panther"; break;
		case PICTURE_ID_SIAMESE: imageName = "quest_crew_siam"; break;
		case PICTURE_ID_WOLFCREW: imageName = "quest_crew_wolf"; break;
		case PICTURE_ID_CATHERINE: imageName = "quest_Catherine"; break;
		case PICTURE_ID_TIGERHOOD: imageName = "quest_tigerhood"; break;
		case PICTURE_ID_CHEETAHBONNY: imageName = "quest_cheetahBonny"; break;
		case PICTURE_ID_BLACKWHISKER: imageName = "quest_BlackWhisker"; break;
		case PICTURE_ID_WOLFMIDBOSS: imageName = "quest_WolfMidBoss"; break;
		case PICTURE_ID_GENERALNOXX: imageName = "quest_GeneralNoxx"; break;
		case PICTURE_ID_FOXYNURSE: imageName = "quest_FoxyNurse"; break;
		case PICTURE_ID_WOLFLADY: imageName = "quest_WolfLady"; break;
		case PICTURE_ID_VIP: imageName = "quest_vip"; break;
		case PICTURE_ID_BUNNY: imageName = "quest_bunny"; break;
			
		// Any id not listed, including PICTURE_ID_NONE once another picture is showing, falls back
		// to the pilot image.
		default: imageName = "quest_bg_pilot"; break;
		}
		
		// Resources.Load looks under a Resources folder, e.g. id 12 loads
		// "Textures/UI/quest_crew_leo"; a missing asset leaves mBGTexture null.
		mBGTexture = Resources.Load("Textures/UI/" + imageName) as Texture2D;
		
		HideText();
		UIChatBoxTweenController.PlayAllTweenForward();
		
		mCurrentBackgroundPictureID = pictureId;
		AvatarBackground.mainTexture = mBGTexture;
		AvatarBackground.alpha = 1;
		
		// For example, 1920x1080 gives about 1.78, which sizes by width; 1024x768 gives about
		// 1.33, which sizes by height.
		float aspect = (float)Screen.width / Screen.height;
		if(aspect > 1.5f)
		{
			AvatarBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
		}
		else
		{
			AvatarBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		}
		
	}
	
	/// <summary>
	/// Question mode shows the container but deactivates every choice; SetAnswers then activates
	/// the ones needed. Any other value only records the mode, which FrameUpdate reads.
	/// </summary>
	public void SetDisplayMode(byte displayMode)
	{
		if(displayMode == DISPLAY_MODE_TEXT)
		{
			Question.gameObject.SetActive(false);
			Affirmative.gameObject.SetActive(true);
		}
		else if(displayMode == DISPLAY_MODE_QUESTION)
		{	
			HideText();
			Question.gameObject.SetActive(true);
			
			for(int i = 0 ; i < Choices.Length ; ++i)
			{
				Choices[i].gameObject.SetActive(false);
			}
			
			Affirmative.gameObject.SetActive(false);
		}
		
		mDisplayMode = displayMode;
	}

	/// <summary>
	/// Replaces every occurrence of each ship placeholder with a live value from Game.Current. For
	/// example, Health 100 and HealthDamages 30 turn {ship.Hull} into "70". The text must not be
	/// null.
	/// </summary>
	private string ReplaceParamsInText (string text)
	{
		if(text.Contains("{ship.Hull}"))
		{
			text = text.Replace("{ship.Hull}", (Game.Current.Team.Ship.Health - Game.Current.Team.Ship.HealthDamages).ToString()); 
		}
		
		if(text.Contains("{ship.MaxHull}"))
		{
			text = text.Replace("{ship.MaxHull}", Game.Current.Team.Ship.Health.ToString()); 
		}
		
		if(text.Contains("{ship.Fuel}"))
		{
			text = text.Replace("{ship.Fuel}", Game.Current.Team.Fuel.ToString()); 
		}
		
		if(text.Contains("{ship.MaxFuel}"))
		{
			text = text.Replace("{ship.MaxFuel}", Game.Current.Team.Ship.FuelTank.ToString()); 
		}
		
		if(text.Contains("{ship.Missile}"))
		{
			text = text.Replace("{ship.Missile}", Game.Current.Team.Missiles.ToString()); 
		}
		
		if(text.Contains("{ship.MaxMissile}"))
		{
			text = text.Replace("{ship.MaxMissile}", Game.Current.Team.Ship.MagazineSize.ToString()); 
		}
		
		return text;
	}
	
	/// <summary>
	/// Only the dot is turned on here; if HideText disabled the label, ShowText is still needed to
	/// make it visible.
	/// </summary>
	public void SetText(string text)
	{
		ShowTextDot();
		LblText.text = ReplaceParamsInText(text);
	}
	
	public void ShowText()
	{
		LblText.enabled = true;
		ShowTextDot();
	}
	public void HideText()
	{
		LblText.enabled = false;
		HideTextDot();
	}
	
	/// <summary>
	/// The answers array must be no longer than Choices. Active choices stack upward at 100-unit
	/// steps: with three answers, indexes 0, 1 and 2 sit at y 300, 200 and 100. Any remaining
	/// choices are hidden.
	/// </summary>
	public void SetAnswers(string[] answers)
	{
		int count = answers.Length;
		Vector3 startLocalPos = new Vector3(0, 0, 0);
		
		for(int i = 0 ; i < count ; ++i)
		{	
			Choices[i].gameObject.SetActive(true);
			Choices[i].transform.localPosition = startLocalPos + (count-i) * Vector3.up * 100;
			UILabel lbl = Choices [i].gameObject.GetComponentInChildren<UILabel> ();
			if (lbl != null)
                lbl.text = ReplaceParamsInText("[i]" + answers[i] + "[/i]");
        }
			
		for(int i = count ; i < Choices.Length ; ++i)
		{
			Choices[i].gameObject.SetActive(false);
		}
	
	}

	/// <summary>
	/// Collects the widgets of the active choices and fades them out together over half a second.
	/// For example, with time 0.5 and a 0.1 s frame, alpha drops to 0.8. Alphas are then reset to 1
	/// and every choice is deactivated, so the next SetAnswers shows them fully opaque.
	/// </summary>
	IEnumerator HideAllAnswers()
	{
		List<UIWidget> widgets = new List<UIWidget>();
		for(int i = 0 ; i < Choices.Length ; ++i)
		{
			if(Choices[i].activeSelf == false)
				continue;
			widgets.AddRange(Choices[i].GetComponentsInChildren<UIWidget>());
		}
		
		float time = 0.5f;
		float endTime = time;
		while(time > 0)
		{
			time -= Time.deltaTime;
			float delta = time / endTime;
			for(int i = 0 ; i < widgets.Count ; ++i)
			{
				widgets[i].alpha = delta;
			}
			yield return null;
		}
		for(int i = 0 ; i < widgets.Count ; ++i)
		{
			widgets[i].alpha = 1;
		}
		
		for(int i = 0 ; i < Choices.Length ; ++i)
		{
			Choices[i].gameObject.SetActive(false);
		}
		
		widgets = null;
	}
	
	/// <summary>
	/// Parents the overlay to the chosen choice, anchors it 20 units beyond the frame on every
	/// side, and waits one frame. It then fades the overlay from opaque to clear over 0.2 s and
	/// detaches it. The coroutine waits for HideAllAnswers to finish before calling SelectAnswer,
	/// which is cleared so it fires at most once.
	/// </summary>
	public IEnumerator ShowChoiceOverlay(int index)
	{
		GameObject choice = Choices[index];
		ChoiceOverlay.transform.parent = choice.transform;
		ChoiceOverlay.transform.localPosition = new Vector3(0, 0, 0);
		
		ChoiceOverlay.SetActive(true);
		UITexture texture = ChoiceOverlay.GetComponent<UITexture>();
		texture.SetAnchor(ChoiceFrames[index].gameObject, -20, -20, 20, 20);
		yield return null;
		
		Color color = texture.color;
		color.a = 1;
		texture.color = color;
		float time = 0.2f;
        float timer = 0;
        while(timer < time)
        {
			color.a = Mathf.Lerp(1.0f, 0.0f, timer / time);
			texture.color = color;
			timer += Time.deltaTime;
			yield return null;
        }
		color.a = 0;
		texture.color = color;
		ChoiceOverlay.transform.parent = null;
		
		yield return StartCoroutine(HideAllAnswers());
		if (this.SelectAnswer != null)
        {
            this.SelectAnswer(index);
            this.SelectAnswer = null;
        }
		
	}

    /// <summary>
    /// Drops both callbacks so that no pending answer or scene end fires.
    /// </summary>
    public void ResetProtocols()
    {
        this.SelectAnswer = null;
        this.EndScene = null;
    }
	
	public void FadeOut()
	{
		StartCoroutine(
			_FadeOut()
		);
	}
	
	public void FadeIn()
	{
		StartCoroutine(
			_FadeIn()
		);
	}

	/// <summary>
	/// Alpha falls by deltaTime/0.275 per frame, so the fade takes about 0.275 s; the panel is then
	/// set to exactly 0, since the loop can end with a small leftover value.
	/// </summary>
	public IEnumerator _FadeOut()
	{
		float alpha = 1;
		while(alpha > 0)
		{
			RootPanel.alpha = alpha;
			alpha -= (Time.deltaTime / 0.275f);
			yield return null;
		}
		RootPanel.alpha = 0;
	}
		
	/// <summary>
	/// Mirror of _FadeOut, ending at exactly 1.
	/// </summary>
	public IEnumerator _FadeIn()
	{
		float alpha = 0;
		while(alpha < 1)
		{
			RootPanel.alpha = alpha;
			alpha += (Time.deltaTime / 0.275f);
			yield return null;
		}
		RootPanel.alpha = 1;
	}

	public void ShowResourceBar()
	{
		GameResourceUIWidget.Instance.Show(true);
	}
	
	public void HideResourceBar()
	{
		GameResourceUIWidget.Instance.Hide(true);
	}

	/// <summary>
	/// CamShake is optional; without it the call does nothing.
	/// </summary>
	public void ShakeCamera()
	{
		if (CamShake != null)
		{
			CamShake.Shake();
		}
	}
}
