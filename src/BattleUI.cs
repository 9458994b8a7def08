/*
 * Runs the battle screen's heads-up display. Awake builds four weapon cards plus cloak and jump
 * cards from prefabs at proxy positions, wires the buttons to handlers, publishes the instance
 * through Current and then deactivates itself, so Start runs only when something later enables the
 * object. Other code writes health, shield and resource numbers into the public fields.
 * FrameUpdate turns them into smoothed bar fills, labels and one shared blink cycle, while
 * DeferLateUpdate polls the team's ship and rewrites labels only when a cached value changes. Card
 * and panel clicks go out through the ExecuteTask delegate or to Battle.Current, and a coroutine
 * shows the notification balloon, deferred by a flag while the object is inactive or a battle
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BellaRo;
using BellaRo.Entity;
using BellaRo.Entity.AdventureBook;

public class BattleUI : BellaRoBaseMonoBehavior
{
	/// <summary>
	/// Assigned at the end of Awake, so it refers to the most recently awakened instance even while
	/// that object is inactive.
	/// </summary>
	public static BattleUI Current;
	
	public UIRoot UIRoot;
	public Camera UICamera;
	public UIPanel RootUIPanel;
	
	public NGUIButtonEvent PlayerSelectButton;
	public UISprite PlayerPanelSprite;
	public UISprite PlayerHilightSprite;
	public UISprite PlayerDebuffSprite;
	public UISprite PlayerCloakSprite;
	public UISprite PlayerHullSprite;
	public UISprite PlayerShieldSprite;
	public UILabel PlayerShieldTextLabel;
	public UISprite PlayerShieldMannedSprite;
	public UILabel PlayerHullLabel;
	public UILabel PlayerShieldLabel;
	public UILabel PlayerEvadeLabel;
	public UILabel PlayerNameLabel;
	private TweenAlpha mPlayerHilightAlpha;
	private TweenSize mPlayerHilightScale;
	/// <summary>
	/// Two-slot cache filled in Awake: index 0 holds the cloak tween whose target alpha is not zero
	/// (fade in), index 1 the one that fades to zero (fade out).
	/// </summary>
	private TweenAlpha[] mPlayerCloakAlpha;
	private TweenAlpha mPlayerPanelAlpha;
	
	/// <summary>
	/// Guards SetPlayerOnFire so the fire warning sound starts once per fire, not on every call.
	/// </summary>
	private bool mPlayerOnFire;
	/// <summary>
	/// Set by SetSelectPlayerReady; while false, clicks on the player panel do nothing.
	/// </summary>
	private bool mPlayerSelectReady;
	
	public CrewInfoCardController CrewInfoCard;
	public GameObject CrewCardPrefab;
	public Transform CrewCardProxy;
	public UISprite CrewCapSprite;
	public UISprite CrewHilightSprite;
	private CrewCardController[] mCrewCards;
	private int mCrewBoarded;
	
	
	public GameObject SkillCardPrefab;
	public Transform CloakCardProxy;
	public Transform JumpCardProxy;
	public Transform SkillTransfrom;
	public UISprite SkillPanelSprite;
	private TaskCardController mCloakCard;
	private TaskCardController mJumpCard;
	
	public NGUIButtonEvent AutoFire_Button;
	
	public GameObject AutoFire_Off_Sprite;
	public GameObject AutoFire_On_Sprite;
	
	private bool mIsAutoFireOn;
	public bool IsAutoFireOn 
	{
    	get { return mIsAutoFireOn; }
    }
	
	public GameObject WeaponCardPrefab;
	public Transform WeaponCardProxy;
	public UISprite WeaponBarSprite;
	public UISprite WeaponCapSprite;
	public UILabel WeaponMissileLabel;
	public UILabel WeaponMissileMaxLabel;
	/// <summary>
	/// Always four cards after Awake; only the first mWeaponInstalled of them are bound to a module
	/// by RefreshWeaponSkillCards.
	/// </summary>
	private TaskCardController[] mWeaponCards;
	/// <summary>
	/// Number of weapon cards currently bound. The click handlers and the next refresh use it as
	/// the loop bound.
	/// </summary>
	private int mWeaponInstalled;
	
	public GameObject EnemyGroup;
	public NGUIButtonEvent EnemySelectButton;
	public UISprite EnemyPanelSprite;
	public UISprite EnemyHilightSprite;
	public UISprite EnemyDebuffSprite;
	public UISprite EnemyCloakSprite;
	public UISprite EnemyHullSprite;
	public UISprite EnemyShieldSprite;
	public UILabel EnemyHullLabel;
	public UILabel EnemyShieldLabel;
	public UILabel EnemyNameLabel;
	public UILabel EnemyEvasionLabelText;
	public UILabel EnemyEvasionLabel;
	private TweenAlpha mEnemyHilightAlpha;
	private TweenSize mEnemyHilightScale;
	private TweenAlpha[] mEnemyCloakAlpha;
	private TweenAlpha mEnemyPanelAlpha;
	private bool mEnemyOnFire;
	private bool mEnemySelectReady;
	
	public NGUIButtonEvent BttnCheat1;
	public UISprite MenuSprite;
	public NGUIButtonEvent CrewMarkPositionButton;
	public NGUIButtonEvent CrewResetPositionButton;
	public NGUIButtonEvent BttnShopOrHangar;
	public UILabel ShopOrHangerText;
	public GameObject ShareFacebookElementsGroup;
	public NGUIButtonEvent BttnShare;
	public GameObject AdventureBookNotificationBalloon;
	public JALRATOBadgeWidget AdventureBookNotificationNumber;
	/// <summary>
	/// Records that a notification arrived while the balloon could not be shown; OnEnable consumes
	/// it.
	/// </summary>
	private bool mShowNotificationWhenEnabled;
	/// <summary>
	/// Set while ShowNotificationBalloon runs so a second start exits at once instead of restarting
	/// the animation.
	/// </summary>
	private bool mIsNotificationBalloonShowing;
	
	public GameObject BattleStartUI;
	public GameObject BattleStartLineCover;
	public GameObject BattleStartLineCut;
	
	const float NOTIFY_ADVENTUREBOOK_DELAY = 1f;
	/// <summary>
	/// Seconds the balloon stays fully shown before its animation is played in reverse.
	/// </summary>
	const float DEFAULT_NOTIFY_ADVENTUREBOOK_TIME = 5f;
	
	/// <summary>
	/// Seconds left before FrameUpdate hides BattleStartUI; StartBattle sets it to 3.5.
	/// </summary>
	private float mBattleStartCountdownTimer;
	
	/// <summary>
	/// Written by other code; FrameUpdate reads these every frame to compute bar ratios, so a total
	/// of zero or less yields an empty bar instead of a division.
	/// </summary>
	public int PlayerRemainHealth;
	public int PlayerTotalHealth;
	public float PlayerRemainShield;
	public int PlayerTotalShield;
	private float mPlayerRemainHealthRatio;
	private float mPlayerRemainShieldRatio;
	
	public int EnemyRemainHealth;
	public int EnemyTotalHealth;
	public float EnemyRemainShield;
	public int EnemyTotalShield;
	private float mEnemyRemainHealthRatio;
	private float mEnemyRemainShieldRatio;
	
	/// <summary>
	/// Length of one fade, in seconds, up or down. FrameUpdate divides the blink timer by it, so it
	/// needs to be above zero.
	/// </summary>
	public float BlinkInterval;
	public float BlinkMinAlpha;
	/// <summary>
	/// Sprites that currently pulse. Changes are staged in the two lists below and merged only when
	/// a fade-down reaches zero, so every sprite pulses in phase.
	/// </summary>
	private List<UISprite> mBlinkingObject;
	private List<UISprite> mBlinkObjectToAdd;
	private List<UISprite> mBlinkObjectToRemove;
	private float mBlinkTimer;
	private bool mBlinkUp;
	
	public CountdownClockUI CountDownClock;
	
	/// <summary>
	/// Awake sets these to -1 as a "never synced" value, so the first comparison with the team's
	/// real values always differs and the labels get written.
	/// </summary>
	public int Fuel;
	public int MaxFuel;
	public int Gems;
	public int Golds;
	public int Missiles;
	public int MaxMissiles;
	
	private bool mIsInBattle;
	
	/// <summary>
	/// Invoked with the card's module when a weapon, cloak or jump card is clicked; a null delegate
	/// makes the clicks do nothing.
	/// </summary>
	public Action<Module> ExecuteTask;
	public Action<Crew> SelectCrew;
	
	public UIAnchorOffsetTweener TopDock;
	public UIAnchorOffsetTweener TopLeftDock;
	public UIAnchorOffsetTweener TopRightDock;
	public UIAnchorOffsetTweener TopRightDock2;
	public UIAnchorOffsetTweener LeftDock;
	public UIAnchorOffsetTweener LeftDock2;
	public UIAnchorOffsetTweener BottomLeftDock;
	public UIAnchorOffsetTweener BottomRightDock;
	
	public MaintenanceInProgressWidgetController MaintenanceInProgressWidget;
	
	public DamageDisplayController[] DamageDisplayControllers;
	/// <summary>
	/// Next slot of the DamageDisplayControllers ring used by ShowDamageDisplay.
	/// </summary>
	private int mCurrentDamageDisplayControllerIndex;
	
	/// <summary>
	/// Last team whose ship name went into PlayerNameLabel; starts as Guid.Empty so the first poll
	/// writes the name.
	/// </summary>
	private Guid mCurrentTeamReferenceGuid;
	
	/// <summary>
	/// Last evasion values shown. -1 forces a relabel, and StartBattle resets them to -1 for that
	/// reason.
	/// </summary>
	int mShipActiveEvasion;
	int mEnemyShipActiveEvasion;
	float mCachePlayerTeamLevel;
		
	/// <summary>
	/// Cached shield states. DeferLateUpdate touches the sprite and label only when the live value
	/// differs from these.
	/// </summary>
	bool mIsShieldIsManned;
	bool mIsShieldOperated;
	
	public SFX fireWarningSound;
	private SFXPlayer sfx;
	
	/// <summary>
	/// Fetches the SFXPlayer on first use and reuses it afterwards.
	/// </summary>
	private SFXPlayer Sfx
	{
		get
		{
			if (sfx == null)
			{
				sfx = GetComponent<SFXPlayer>();
			}
			return sfx;
		}
	}
	
	/// <summary>
	/// Runs on the first enable after Awake deactivated the object, so the weapon cards built in
	/// Awake already exist here.
	/// </summary>
	void Start()
	{
		if (!CrewInfoCard.IsShowCrewInfoCard)
		{
		    // Sets the tween time to 0.01 for one play so the left dock snaps out almost
		    // instantly, then restores the configured time for later plays.
		    var delay = LeftDock.TweenTime;
		    LeftDock.TweenTime = .01f;
		    LeftDock.Play(true);
		    LeftDock.TweenTime = delay;
		}
		
		var isAutoFireOn = PlayerPrefs.GetInt("IsAutoFireOn", 0);
		
		// The saved auto-fire choice is honoured only at or above the same progress value that
		// unlocks the Arena button; below it auto fire starts off.
		if (isAutoFireOn > 0 && Game.Current.CurrentPlayerProfile.OverallProgress >= 5.25f)
		{
        	mIsAutoFireOn = true;
        }
        else
        {
        	mIsAutoFireOn = false;
        }
		AutoFire_Off_Sprite.SetActive(!mIsAutoFireOn);
        AutoFire_On_Sprite.SetActive(mIsAutoFireOn);
        
        
        // While auto fire is on, the cooldown counters are switched off on all four cards, bound
        // or not.
        if (Battle.Current.IsInBattle())
        {
        	for (int i = 0; i < mWeaponCards.Length; i++)
        	{
        		mWeaponCards[i].SetCoolDownCounter(!mIsAutoFireOn);
        	}
        }
		
		// Counts the notifications first so that ShowNotificationNumber reads a fresh total.
		SycnNotificationNumber();
		ShowNotificationNumber();
	}
	
	/// <summary>
	/// The balloon always starts hidden; a notification deferred while inactive is replayed here
	/// only if any remain, otherwise the deferral is dropped.
	/// </summary>
	void OnEnable()
	{
		AdventureBookNotificationBalloon.SetActive(false);
		
		if (mShowNotificationWhenEnabled)
		{
			if (AdventureBookManager.Instance.TotalNotifications > 0)
			{
				StartCoroutine(ShowNotificationBalloon());
			}
			else
			{
				mShowNotificationWhenEnabled = false;
			}
		}
	}
	
	/// <summary>
	/// Clears the running flag so a later ShowNotificationBalloon is not turned away by a run that
	/// disabling cut short.
	/// </summary>
	void OnDisable()
	{
		mIsNotificationBalloonShowing = false;
		StopCoroutine(ShowNotificationBalloon());
		AdventureBookNotificationBalloon.gameObject.SetActive(false);
	}
	
	void Awake()
	{
		// The root panel starts fully transparent; other code is expected to fade it in.
		RootUIPanel.alpha = 0f;
		mPlayerHilightAlpha = PlayerHilightSprite.cachedGameObject.GetComponent<TweenAlpha>();
		mPlayerHilightScale = PlayerHilightSprite.cachedGameObject.GetComponent<TweenSize>();
		mPlayerPanelAlpha = PlayerPanelSprite.cachedGameObject.GetComponent<TweenAlpha>();
		mPlayerCloakAlpha = new TweenAlpha[2];
		// Sorts the cloak sprite's tweens by target alpha: a tween ending at 0 becomes the
		// fade-out at index 1, any other the fade-in at index 0.
		TweenAlpha[] t = PlayerCloakSprite.cachedGameObject.GetComponents<TweenAlpha>();
		for (int i = 0; i < t.Length; i++)
		{
			if (t[i].to == 0f)
			{
				mPlayerCloakAlpha[1] = t[i];
			}
			else
			{
				mPlayerCloakAlpha[0] = t[i];
			}
		}
		
		mEnemyHilightAlpha = EnemyHilightSprite.cachedGameObject.GetComponent<TweenAlpha>();
		mEnemyHilightScale = EnemyHilightSprite.cachedGameObject.GetComponent<TweenSize>();
		mEnemyPanelAlpha = EnemyPanelSprite.cachedGameObject.GetComponent<TweenAlpha>();
		mEnemyCloakAlpha = new TweenAlpha[2];
		t = EnemyCloakSprite.cachedGameObject.GetComponents<TweenAlpha>();
		for (int i = 0; i < t.Length; i++)
		{
			if (t[i].to == 0f)
			{
				mEnemyCloakAlpha[1] = t[i];
			}
			else
			{
				mEnemyCloakAlpha[0] = t[i];
			}
		}
		
		mBlinkingObject = new List<UISprite>();
		mBlinkObjectToAdd = new List<UISprite>();
		mBlinkObjectToRemove = new List<UISprite>();
		
		BttnShopOrHangar.OnClicked += BttnShopOrHangar_OnClicked;
		if (BttnShare != null)
		{
			BttnShare.OnClicked += BttnShare_OnClicked;
		}
		
		// Builds four weapon cards stacked upwards from the proxy, 114 units apart; with the proxy
		// at y = 0 they sit at 0, 114, 228 and 342.
		mWeaponCards = new TaskCardController[4];
		GameObject weaponCard;
		Vector3 weaponCardPosition = WeaponCardProxy.localPosition;
		for (int i = 0; i < 4; i++)
		{
			weaponCard = Instantiate(WeaponCardPrefab, Vector3.zero, Quaternion.identity);
			weaponCard.transform.parent = WeaponCardProxy.parent;
			weaponCard.transform.localPosition = weaponCardPosition;
			weaponCard.transform.localScale = new Vector3(1f, 1f, 1f);
			weaponCard.SetActive(false);
			weaponCardPosition.y += 114f;
			mWeaponCards[i] = weaponCard.GetComponent<TaskCardController>();
			mWeaponCards[i].UnsetModule();

		}
		// The proxy only supplied a parent and position; it is destroyed once the cards are
		// placed.
		Destroy(WeaponCardProxy.gameObject);
		
		// The cloak and jump cards reuse the weapon-card variable and are both built from
		// SkillCardPrefab at their own proxies.
		weaponCard = Instantiate(SkillCardPrefab, Vector3.zero, Quaternion.identity);
		weaponCard.transform.parent = CloakCardProxy.parent;
		weaponCard.transform.localPosition = CloakCardProxy.localPosition;
		weaponCard.transform.localScale = new Vector3(1f, 1f, 1f);
		weaponCard.SetActive(false);
		mCloakCard = weaponCard.GetComponent<TaskCardController>();
		mCloakCard.UnsetModule();
		Destroy(CloakCardProxy.gameObject);
		
		weaponCard = Instantiate(SkillCardPrefab, Vector3.zero, Quaternion.identity);
		weaponCard.transform.parent = JumpCardProxy.parent;
		weaponCard.transform.localPosition = JumpCardProxy.localPosition;
		weaponCard.transform.localScale = new Vector3(1f, 1f, 1f);
		weaponCard.SetActive(false);
		mJumpCard = weaponCard.GetComponent<TaskCardController>();
		mJumpCard.UnsetModule();
		Destroy(JumpCardProxy.gameObject);

		
		
		for (int i = 0; i < 4; i++)
		{		
			mWeaponCards[i].TaskButton.OnClicked += new Action<NGUIButtonEvent>(BttnWeapon_OnClicked);
			mWeaponCards[i].TaskButton.OnPressed += new Action<NGUIButtonEvent>(BttnWeapon_OnPress);
		}
		mCloakCard.TaskButton.OnClicked += new Action<NGUIButtonEvent>(BttnCloak_OnClicked);
		mJumpCard.TaskButton.OnClicked += new Action<NGUIButtonEvent>(BttnJump_OnClicked);
		
		MenuSprite.gameObject.GetComponent<NGUIButtonEvent>().OnClicked += BttnMenu_OnClicked;
		
		CrewMarkPositionButton.OnClicked += BttnMarkCrewPosition_OnClicked;
		CrewResetPositionButton.OnClicked += BttnResetCrewPosition_OnClicked;

		mJumpCard.TaskButton.OnClicked += new Action<NGUIButtonEvent>(BttnJump_OnClicked);
		
		PlayerSelectButton.OnClicked += new Action<NGUIButtonEvent>(SelectPlayerShip_OnClicked);
		PlayerSelectButton.OnPressed += new Action<NGUIButtonEvent>(SelectPlayerShip_OnPress);
		
		EnemySelectButton.OnClicked += new Action<NGUIButtonEvent>(SelectEnemyShip_OnClicked);
		EnemySelectButton.OnPressed += new Action<NGUIButtonEvent>(SelectEnemyShip_OnPress);
		
		
		AutoFire_Button.OnClicked += new Action<NGUIButtonEvent>(AutoFire_OnClicked);
		AutoFire_Button.OnPressed += new Action<NGUIButtonEvent>(AutoFire_OnPressed);
		
		
		// Sentinel values so that DeferLateUpdate's change checks fire on the first poll.
		Fuel = -1;
		Golds = -1;
		Gems = -1;
		Missiles = -1;
		mIsInBattle = false;
		mIsAutoFireOn = false;
		
		mCurrentTeamReferenceGuid = System.Guid.Empty;
		mShipActiveEvasion = -1;
		mEnemyShipActiveEvasion = -1;
		mCachePlayerTeamLevel = -1;
		
		mCurrentDamageDisplayControllerIndex = 0;
		// Every damage popup starts hidden; ShowDamageDisplay activates them through their own
		// Show call.
		for (int i = 0; i < DamageDisplayControllers.Length; i++)
		{
			DamageDisplayControllers[i].gameObject.SetActive(false);
		}
		
		mIsShieldIsManned = false;
		mIsShieldOperated = false;

		if (MaintenanceInProgressWidget != null)
		{
			MaintenanceInProgressWidget.OnCancel += MaintenanceInProgressWidgetController_OnCancel;
			MaintenanceInProgressWidget.OnPurchase += MaintenanceInProgressWidgetController_OnPurchase;
			MaintenanceInProgressWidget.OnWatchAdsFinished += MaintenanceInProgressWidgetController_OnWatchAdsFinished;
			MaintenanceInProgressWidget.OnFinishProgress += MaintenanceInProgressWidgetController_OnFinishProgress;
			MaintenanceInProgressWidget.OnGoToCashStore += MaintenanceInProgressWidgetController_OnGoToCashStore;
		}

		// In battle, or without a balloon, a new notification is only remembered for the next
		// enable; otherwise the balloon plays now if it is active in the hierarchy. The badge
		// count is re-synced either way.
		AdventureBookManager.Instance.OnNotificationChanged += () => {
				if (AdventureBookNotificationBalloon == null || Battle.Current.IsInBattle()) {
					if (AdventureBookManager.Instance.TotalNotifications > 0) {
						mShowNotificationWhenEnabled = true;
					}
				} else if (AdventureBookNotificationBalloon.gameObject.activeInHierarchy) {
					StartCoroutine(ShowNotificationBalloon());
				}
				
				SycnNotificationNumber();
				return;
			};
        
        Current = this;
        
        
        // The object stays inactive until battle code enables it, which is when Start and OnEnable
        // run.
        gameObject.SetActive(false);//UI start enable = false
	}
	
	/// <summary>
	/// Queues the gem tab of the cash store as the menu's first page, then switches the scene to
	/// menu mode so that page opens.
	/// </summary>
	void MaintenanceInProgressWidgetController_OnGoToCashStore(MaintenanceInProgressWidgetController obj)
	{
		var arg = new CashStoreUIPage.CashStoreUIPageArgument();
		arg.OpenTab = CashStoreUIPage.TabType.Gem;
		
		Battle.Current.SetBeginUIPage(UIPage.MenuPageType.CashStore, arg);
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
	}
	
	
	void BttnShare_OnClicked(NGUIButtonEvent obj)
	{
		// While the adventure book is locked, the click only plays the disabled sound and shows a
		// message.
		if (!Game.Current.IsAdventureBookAvailable())
		{
			SystemAudio.Instance.UIDisabled();
			ConfirmDialogUI.Instance.Show("AdventureBook is still locked.", ConfirmDialogUI.ConfirmTemplate.Regular, null, ConfirmDialogUI.ButtonOptions.Ok);
			return;
		}
		
		SystemAudio.Instance.UISelect();
		Battle.Current.ShowAdventureBookUI();
		StopCoroutine("ShowNotificationBalloon");
		SystemAudio.Instance.UIOk();
	}
	
	IEnumerator __TakeScreenshotAndPostToFacebook()
	{
		TutorialUI.Current.ShowMessage(string.Format("I've encountered [00ffff]{0}[-] events and [ff0000]{1}[-] enemies so far.", Game.Current.CurrentPlayerProfile.NumberOfEventEncounter, Game.Current.CurrentPlayerProfile.NumberOfEnemiesDefeated), 1);
		yield return new WaitForSeconds(0.6f);
		Game.Current.TakeScreenshotAsync(FinishSaveScreenshotCallback);
	}
	
	void FinishSaveScreenshotCallback(string imageFilename)
	{
		WP8StaticInterop.SharePhotoAndMessageToFacebook(imageFilename, string.Format("{0} {1}", "#PantheraFrontier", Game.Current.CurrentPlayerProfile.DefaultFacebookPostMessage));
	}
	
	/// <summary>
	/// Chooses the planet button from the current beacon's planet type. Market, GoodsStore and
	/// StarGate always show it with their own caption and hide the share group. Arena shows it only
	/// outside battle. Any other type hides the button, and the share group appears only outside
	/// battle with the adventure book unlocked.
	/// </summary>
	public void RefreshSpecialPlanetButton()
	{
		if (Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == (int)Planet.TypeEnum.Market)
		{
			ShareFacebookElementsGroup.SetActive(false);
			BttnShopOrHangar.gameObject.SetActive(true);
			ShopOrHangerText.text = "HANGAR";
		}
		else if (Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == (int)Planet.TypeEnum.GoodsStore)
		{
			ShareFacebookElementsGroup.SetActive(false);
			BttnShopOrHangar.gameObject.SetActive(true);
			ShopOrHangerText.text = "SHOP";
		}
		else if (Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == (int)Planet.TypeEnum.StarGate)
		{
			ShareFacebookElementsGroup.SetActive(false);
			BttnShopOrHangar.gameObject.SetActive(true);
			ShopOrHangerText.text = "STAR GATE";
		}
		else if (Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == (int)Planet.TypeEnum.Arena)
		{
			// In battle at an Arena only the button is hidden; the share group keeps whatever
			// state it had.
			if (mIsInBattle)
			{
				BttnShopOrHangar.gameObject.SetActive(false);
			}
			else
			{
				ShareFacebookElementsGroup.SetActive(false);
				BttnShopOrHangar.gameObject.SetActive(true);
				ShopOrHangerText.text = "ARENA";
			}
		}
		else
		{
			if (mIsInBattle)
			{
				ShareFacebookElementsGroup.SetActive(false);
			}
			else if (Game.Current.IsAdventureBookAvailable())
			{
				ShareFacebookElementsGroup.SetActive(true);
			}
			else
			{
				ShareFacebookElementsGroup.SetActive(false);
			}
			
			BttnShopOrHangar.gameObject.SetActive(false);
		}
	}
	
	void BttnShopOrHangar_OnClicked(NGUIButtonEvent obj)
	{
		// The planet type is read at click time, so the action follows the current beacon even if
		// the caption is stale.
		var type = Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType();
		if (type == (int)Planet.TypeEnum.GoodsStore)
		{
			SystemAudio.Instance.UIOk();
			Battle.Current.ShowShopUI(Game.Current.PlayerToken.Beacon, Game.Current.Team.Ship);
		}
		else if (type == (int)Planet.TypeEnum.Market)
		{
			SystemAudio.Instance.UIOk();
			Battle.Current.ShowHangarUI();
		}
		else if (type == (int)Planet.TypeEnum.StarGate)
		{
			SystemAudio.Instance.UIOk();
			Battle.Current.ShowStarGateUI();
		}
		else if (type == (int)Planet.TypeEnum.Arena)
		{
			// Same progress threshold that Start uses for restoring auto fire.
			if (Game.Current.CurrentPlayerProfile.OverallProgress < 5.25f)
		    {
		        SystemAudio.Instance.UIDisabled();
		        ConfirmDialogUI.Instance.Show("Arena is still locked.", ConfirmDialogUI.ConfirmTemplate.Regular, null, ConfirmDialogUI.ButtonOptions.Ok);
		        return;
		    }
		    
		    SystemAudio.Instance.UIOk();
		    
			Battle.Current.ShowArenaDialog();
		}
	}

	/// <summary>
	/// Shows the maintenance widget bound to the team's running job, or hides it. Nothing happens
	/// while Game.Current or its team is null.
	/// </summary>
	public void SyncTeamMaintenanceUI()
	{
		if (Game.Current != null && Game.Current.Team != null)
		{
			if (MaintenanceManager.Current.IsTeamInMaintenance(Game.Current.Team.ReferenceGuid))
			{
				MaintenanceInProgressWidget.gameObject.SetActive(true);
				
				var maintainJob = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(Game.Current.Team.ReferenceGuid);
				MaintenanceInProgressWidget.SetMaintenanceJob(maintainJob);
			}
			else
			{
				MaintenanceInProgressWidget.gameObject.SetActive(false);
			}
		}
	}
	

	void MaintenanceInProgressWidgetController_OnFinishProgress (MaintenanceInProgressWidgetController obj)
	{
		Debug.Log("Maintenance finish ...");
		// The widget reports its own end of progress; this only hides it.
		obj.gameObject.SetActive(false);		
	}
	
	void MaintenanceInProgressWidgetController_OnWatchAdsFinished (MaintenanceInProgressWidgetController obj)
	{
		var maintainJob = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(Game.Current.Team.ReferenceGuid);
		// Options is read as bit flags: a value of 3 picks the combined tracking event, 2 alone
		// the second event and 1 alone the first. With neither bit set no event fires, but the job
		// still finishes below.
		if ((maintainJob.Options & 1) > 0 && (maintainJob.Options & 2) > 0)
		{
			JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_MISSILE_WITH_AD_VIEW();
		}
		else if ((maintainJob.Options & 2) > 0)
		{
			JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_MISSILE_WITH_AD_VIEW();
		}
		else if ((maintainJob.Options & 1) > 0)
		{
			JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_WITH_AD_VIEW();
		}
		
		// The job is completed and dequeued first so the save that follows stores the finished
		// state.
		MaintenanceManager.Current.FinishAndDequeueJob(maintainJob, true);
		
		Game.Current.SaveData();
		
		MaintenanceInProgressWidget.gameObject.SetActive(false);
		
		SystemAudio.Instance.RepairNow();
	}
	
	void MaintenanceInProgressWidgetController_OnPurchase (MaintenanceInProgressWidgetController obj)
	{
		var maintainJob = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(Game.Current.Team.ReferenceGuid);
		// The price is read here only for the dialog; the confirm callback reads it again from the
		// job before paying.
		var price = maintainJob.GetNumberOfGemToPayForInstantMaintenance();		
		
		ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", "To REPAIR now\nAre you sure?", price, 2, OnConfirmRepairPurchasing); 
	}
	
	void OnConfirmRepairPurchasing(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if (result.Answer)
		{
			// The job is fetched again at confirm time rather than captured, so payment uses the
			// job that exists when the player answers.
			var maintainJob = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(Game.Current.Team.ReferenceGuid);
			Game.Current.CurrentPlayerProfile.PayGem(maintainJob.GetNumberOfGemToPayForInstantMaintenance());
			
			MaintenanceManager.Current.FinishAndDequeueJob(maintainJob, true);
			
			Game.Current.SaveData();
			
			MaintenanceInProgressWidget.gameObject.SetActive(false);
			
			SystemAudio.Instance.RepairNow();
		}
	}
	
	void MaintenanceInProgressWidgetController_OnCancel (MaintenanceInProgressWidgetController obj)
	{
		ConfirmDialogUI.Instance.Show("Are you sure to cancel REPAIR process>\nThe REPAIR process will be lost.", ConfirmDialogUI.ConfirmTemplate.Regular, OnConfirmRepairCanceling, ConfirmDialogUI.ButtonOptions.YesNo);
	}

	void OnConfirmRepairCanceling(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if (result.Answer)
		{
			// The job is dropped without finishing and the maintenance data is saved at once.
			MaintenanceManager.Current.DequeueMaintenanceJobByTeamGuid(Game.Current.Team.ReferenceGuid);
			MaintenanceManager.Current.Save();
			MaintenanceInProgressWidget.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Rebinds the cards to the ship's modules and lays out the weapon bar. It returns early with
	/// no game or no ship; when Game.Current exists, Team must not be null.
	/// </summary>
	public void RefreshWeaponSkillCards()
	{
		if (Game.Current == null)
		{
			return;
		}
		
		if (Game.Current.Team.Ship == null)
		{
			return;
		}
		
		mCloakCard.gameObject.SetActive(false);
		mCloakCard.UnsetModule();
		
		// Clears only the cards bound by the previous refresh; the others are already unbound.
		for (int i = 0; i < mWeaponInstalled; i++)
		{
			mWeaponCards[i].gameObject.SetActive(false);
			mWeaponCards[i].UnsetModule();
		}
		
		// Layout defaults for a ship without a usable cloak: half-filled skill panel and the skill
		// group at x = 659.6.
		Vector3 skillTransfromPosition = new Vector3(659.6f, 48.5f, 0);
		Vector3 weaponCardPosition = new Vector3(-73.5f, 130f, 0f);
		Vector3 weaponBarScalePosition = new Vector3(134, 10, 1f);
		SkillPanelSprite.fillAmount = 0.5f;
		
		int weaponInstalledCount = 0;
		for (int i = 0; i < Game.Current.Team.Ship.Modules.Count; i++)
		{
			Module m = Game.Current.Team.Ship.Modules[i];
			if (m.RoomType == Settings.ROOM_WEAPON)
			{
				// A weapon room counts only with a deployed weapon and a console block. Each count
				// moves the cap up by 114 and sets the bar height to count × 91.25: three weapons
				// put the cap at y = 472 and the bar at 273.75, floored to 273.
				if ((m as WeaponModule).HasDeployedWeapon && (m as WeaponModule).Room.GetConsoleBlock() != null)
				{
					mWeaponCards[weaponInstalledCount].SetModule(m);
					mWeaponCards[weaponInstalledCount].gameObject.SetActive(true);
					weaponInstalledCount++;
					weaponCardPosition.y += 114f;
					weaponBarScalePosition.y = weaponInstalledCount * 91.25f;
				}
			}
			else if (m.RoomType == Settings.ROOM_CLOAK)
			{
				// A cloak without a console block leaves the card hidden and keeps the half-panel
				// layout.
				if (m.Room.GetConsoleBlock() != null)
				{
					mCloakCard.SetModule(m);
					mCloakCard.gameObject.SetActive(true);
					skillTransfromPosition.x = 768f;
					SkillPanelSprite.fillAmount = 1f;
				}
			}
			else if (m.RoomType == Settings.ROOM_BRIDGE)
			{
				mJumpCard.SetModule(m);
				mJumpCard.gameObject.SetActive(true);
			}
		}
		SkillTransfrom.localPosition = skillTransfromPosition;
		WeaponCapSprite.cachedTransform.localPosition = weaponCardPosition;
		WeaponBarSprite.width = Mathf.FloorToInt(weaponBarScalePosition.x);
		WeaponBarSprite.height = Mathf.FloorToInt(weaponBarScalePosition.y);
		mWeaponInstalled = weaponInstalledCount;
	}
	
	/// <summary>
	/// Per-frame display update: the start banner timer, hull and shield bars, enemy bars in
	/// battle, and the shared blink fade.
	/// </summary>
	public override void FrameUpdate(float deltaTime) 
	{	
		if (BattleStartUI != null && BattleStartUI.activeSelf)
		{
			mBattleStartCountdownTimer -= deltaTime;
			// Counts down only while the banner is visible and hides it when the 3.5 seconds from
			// StartBattle run out.
			if (mBattleStartCountdownTimer <= 0f) 
			{
				BattleStartUI.SetActive(false);
				mBattleStartCountdownTimer = 0;
			}
		}
		
		if (PlayerTotalHealth <= 0)
		{
			mPlayerRemainHealthRatio = 0f;
		}
		else
		{
			var ratio = (float)PlayerRemainHealth / (float)PlayerTotalHealth;
			if (mPlayerRemainHealthRatio != ratio)
			{
				mPlayerRemainHealthRatio = ratio;
			}
		}
		
		// Below 30% hull the bar turns red and its alpha oscillates between 0.4 and 1.0; at 30% or
		// above it is solid green.
		if (mPlayerRemainHealthRatio < .3f)
		{
			var c = new Color(1f, 0f, 0f);
			c.a = 0.4f + Mathf.PingPong(Time.time * 1.5f, 0.6f);
			PlayerHullSprite.color = c;
		}
		else
		{
			var c = new Color(0f, 1f, 0f, 1f);
			PlayerHullSprite.color = c;
		}
		
		if (PlayerTotalShield <= 0)
		{
			mPlayerRemainShieldRatio = 0f;
		}
		else
		{
			mPlayerRemainShieldRatio = PlayerRemainShield / PlayerTotalShield;
		}
		
		// Each frame the fill moves 5 × deltaTime of the way to its target: at 60 fps that is
		// about 8% of the gap per frame. The enemy bars below use 2 × deltaTime and move slower.
		PlayerHullSprite.fillAmount = Mathf.Lerp(PlayerHullSprite.fillAmount, mPlayerRemainHealthRatio, 5*deltaTime);
		PlayerShieldSprite.fillAmount = Mathf.Lerp(PlayerShieldSprite.fillAmount, mPlayerRemainShieldRatio, 5*deltaTime);
		
		PlayerHullLabel.text = string.Format("{0}/{1}", PlayerRemainHealth, PlayerTotalHealth);
		
		// Tracks the shield module's IsOperating as cached by DeferLateUpdate; a shield that is
		// not operating shows its numbers in red.
		if (mIsShieldOperated)
		{
			PlayerShieldLabel.text = string.Format("{0}/{1}", PlayerRemainShield, PlayerTotalShield);
		}
		else
		{
			PlayerShieldLabel.text = string.Format("[FF0000]{0}/{1}[-]", PlayerRemainShield, PlayerTotalShield);
		}
		
		if (mIsInBattle)
		{
			if (EnemyTotalHealth <= 0)
			{
				mEnemyRemainHealthRatio = 0;
			}
			else
			{
				mEnemyRemainHealthRatio = (float)EnemyRemainHealth / (float)EnemyTotalHealth;
			}
			
			if (EnemyTotalShield <= 0)
			{
				mEnemyRemainShieldRatio = 0;
			}
			else
			{
				mEnemyRemainShieldRatio = EnemyRemainShield / EnemyTotalShield;
			}
			
			EnemyHullSprite.fillAmount = Mathf.Lerp(EnemyHullSprite.fillAmount, mEnemyRemainHealthRatio, 2*deltaTime);
			EnemyShieldSprite.fillAmount = Mathf.Lerp(EnemyShieldSprite.fillAmount, mEnemyRemainShieldRatio, 2*deltaTime);
			
			EnemyHullLabel.text = string.Format("{0}/{1}", EnemyRemainHealth, EnemyTotalHealth);
			
			EnemyShieldLabel.text = string.Format("{0}/{1}", EnemyRemainShield, EnemyTotalShield);
		}
		
		// The blink timer rises from 0 to BlinkInterval and falls back, one triangle wave for all
		// pulsing sprites.
		if (mBlinkUp)
		{
			mBlinkTimer += Time.deltaTime;
			if (mBlinkTimer >= BlinkInterval)
			{
				//time is up, Start count down
				mBlinkUp = false;
				mBlinkTimer = BlinkInterval;
			}
		}
		else
		{
			
			mBlinkTimer -= Time.deltaTime;
			if (mBlinkTimer <= 0f)
			{
				//time is up, Start count up
				mBlinkUp = true;
				mBlinkTimer = 0f;
				
				// Staged sprites merge only at the bottom of a cycle: added ones are switched on
				// and start fading up from BlinkMinAlpha, removed ones are switched off.
				for (int i = mBlinkObjectToAdd.Count - 1; i >= 0; i--)
				{
					mBlinkObjectToAdd[i].cachedGameObject.SetActive(true);
					mBlinkingObject.Add(mBlinkObjectToAdd[i]);
				}
				
				for (int i = mBlinkObjectToRemove.Count - 1; i >= 0; i--)
				{
					mBlinkObjectToRemove[i].cachedGameObject.SetActive(false);
					mBlinkingObject.Remove(mBlinkObjectToRemove[i]);
				}
				
				mBlinkObjectToAdd.Clear();
				mBlinkObjectToRemove.Clear();
			}
		}
		
		// Alpha follows the timer linearly: with BlinkMinAlpha 0.2 and the timer at half the
		// interval, alpha is 0.6.
		for (int i = mBlinkingObject.Count - 1; i >= 0; i--)
		{
			mBlinkingObject[i].alpha = Mathf.Lerp(BlinkMinAlpha, 1, mBlinkTimer / BlinkInterval);
		}
	}
	
	/// <summary>
	/// Polls team and ship state once per frame and touches labels only where the polled value
	/// differs from its cache, so text is not rebuilt every frame.
	/// </summary>
	public override void DeferLateUpdate (float deltaTime)
	{
		if (Game.Current != null && Game.Current.Team != null)
		{
			if (Missiles != Game.Current.Team.Missiles)
			{
				Missiles = Game.Current.Team.Missiles;
				if (Missiles == 0)
				{
					// Zero gets its own red text because the "#,#" format turns 0 into an empty
					// string; 1234 formats as "1,234".
					WeaponMissileLabel.text = "[FF0000]0[-]";
				}
				else
				{
					WeaponMissileLabel.text = Missiles.ToString("#,#");
				}
			}
			
			if (Game.Current.Team.Ship != null)
			{
				// The ship name is rewritten only when a different team becomes current.
				if (mCurrentTeamReferenceGuid != Game.Current.Team.ReferenceGuid)
				{
					mCurrentTeamReferenceGuid = Game.Current.Team.ReferenceGuid;
					PlayerNameLabel.text = Game.Current.Team.Ship.ShipName;
				}
				
				var activeEvasion = Game.Current.Team.Ship.GetActiveEvasion();
				var isCloakActive = Game.Current.Team.Ship.IsCloakBonusActive();
				
				if (mShipActiveEvasion != activeEvasion)
				{
					mShipActiveEvasion = activeEvasion;
					// Positive evasion is green while the cloak bonus is active and plain
					// otherwise; zero or negative is red. The colour is recomputed only when the
					// number changes, not when only the cloak state does.
					if (mShipActiveEvasion > 0)
					{
						if (isCloakActive)
						{
							PlayerEvadeLabel.text = string.Format("[76F500]{0}[-]", mShipActiveEvasion);
						}
						else
						{
							PlayerEvadeLabel.text = string.Format("{0}", mShipActiveEvasion);
						}
					}
					else
					{
						PlayerEvadeLabel.text = string.Format("[FF0000]{0}[-]", mShipActiveEvasion);
					}
				}
				
				if (MaxMissiles != Game.Current.Team.Ship.MagazineSize)
				{
					MaxMissiles = Game.Current.Team.Ship.MagazineSize;
					if (MaxMissiles == 0)
					{
						WeaponMissileMaxLabel.text = "[FF0000]0[-]";
					}
					else
					{
						WeaponMissileMaxLabel.text = MaxMissiles.ToString("#,#");
					}
				}
			}
			
			// Unlike the player branch, this reads EnemyTeam.Ship without a null check on
			// EnemyTeam itself.
			if (Game.Current.EnemyTeam.Ship != null)
			{
				var activeEvasion = Game.Current.EnemyTeam.Ship.GetActiveEvasion();
				var isCloakActive = Game.Current.EnemyTeam.Ship.IsCloakBonusActive();
				
				if (mEnemyShipActiveEvasion != activeEvasion)
				{
					mEnemyShipActiveEvasion = activeEvasion;
					if (mEnemyShipActiveEvasion > 0)
					{
						if (isCloakActive)
						{
							EnemyEvasionLabel.text = string.Format("[76F500]{0}[-]", mEnemyShipActiveEvasion);
						}
						else
						{
							EnemyEvasionLabel.text = string.Format("{0}", mEnemyShipActiveEvasion);
						}
					}
					else
					{
						EnemyEvasionLabel.text = string.Format("[FF0000]{0}[-]", mEnemyShipActiveEvasion);
					}
				}
			}
			
			if (Game.Current.Team.Ship != null)
			{
				var shield = Game.Current.Team.Ship.FindModule(Settings.ROOM_SHIELD);
				if (shield != null)
				{
					// The manned icon counts only a manned shield that is not broken. When it
					// turns on, its alpha tween is reset to its start.
					if (mIsShieldIsManned != (shield.IsManned && !shield.IsBroken))
					{
						mIsShieldIsManned = shield.IsManned && !shield.IsBroken;
						PlayerShieldMannedSprite.gameObject.SetActive(mIsShieldIsManned);
						//animation
						if (mIsShieldIsManned)
						{
							PlayerShieldMannedSprite.cachedGameObject.SetActive(true);
							PlayerShieldMannedSprite.gameObject.GetComponent<TweenAlpha>().ResetToBeginning();
						}
						else
						{
							PlayerShieldMannedSprite.cachedGameObject.SetActive(false);
						}
						
							
					}

					if (mIsShieldOperated != shield.IsOperating)
					{
						mIsShieldOperated = shield.IsOperating;
						if (mIsShieldOperated)
						{
							PlayerShieldTextLabel.color = new Color(1f, 1f, 1);
						}
						else
						{
							PlayerShieldTextLabel.color = new Color(1f, 0f, 0);
						}
					}
				}
				else 
				{
					// Without a shield module, the cached operating flag is cleared so FrameUpdate
					// shows the shield numbers in red.
					mIsShieldOperated = false;
					if (PlayerShieldMannedSprite.cachedGameObject.activeSelf)
					{
						PlayerShieldMannedSprite.cachedGameObject.SetActive(false);
					}
				}
			}
		}
	}
	
	private void BttnWeapon_OnClicked(NGUIButtonEvent obj)
	{
		// The click is matched to a card by sprite object, searching only bound cards; a click on
		// no bound card is ignored.
		for (int i = 0; i < mWeaponInstalled; i++)
		{
			if (mWeaponCards[i].Sprite.gameObject == obj.gameObject)
			{
				if (ExecuteTask != null)
				{
					ExecuteTask(mWeaponCards[i].Module);
				}
				break;
			}
		}
		
	}
	
	/// <summary>
	/// A press fires the same task as a click, so one touch can call ExecuteTask twice.
	/// </summary>
	private void BttnWeapon_OnPress(NGUIButtonEvent obj)
	{
		for (int i = 0; i < mWeaponInstalled; i++)
		{
			if (mWeaponCards[i].Sprite.gameObject == obj.gameObject)
			{
				if (ExecuteTask != null)
				{
					ExecuteTask(mWeaponCards[i].Module);
				}
				break;
			}
		}
	}
	
	void BttnMarkCrewPosition_OnClicked(NGUIButtonEvent obj)
	{
		StartCoroutine(__MarkCrewPosition());
	}
	
	void BttnResetCrewPosition_OnClicked(NGUIButtonEvent obj)
	{
		// The running flag is set and cleared by the coroutine itself.
		if (___isCoroutineResetAllCrewPositionsRuning)
		{
			StopCoroutine(__ResetAllCrewPositions());
		}
		
		SystemAudio.Instance.UIOk();
		StartCoroutine(__ResetAllCrewPositions());
	}
	
	/// <summary>
	/// Greys the save-position button and changes the highlight sprite the button uses.
	/// </summary>
	public void DisableMarkCrewPositionButton()
	{
		CrewMarkPositionButton.enabled = false;
		CrewMarkPositionButton.GetComponent<UISprite>().color = Color.gray;
		var button = CrewMarkPositionButton.GetComponent<SPCUIButton>();
		button.HighlightSpriteName = "ico_save_position";
	}
	
	public void EnableMarkCrewPositionButton()
	{
		CrewMarkPositionButton.enabled = true;
		CrewMarkPositionButton.GetComponent<UISprite>().color = Color.white;
		var button = CrewMarkPositionButton.GetComponent<SPCUIButton>();
		button.HighlightSpriteName = "ico_save_position_press";
	}
	
	/// <summary>
	/// Saves the team to the hangar and marks every crew position, then keeps the button disabled
	/// for 2.5 seconds before enabling it again.
	/// </summary>
	IEnumerator __MarkCrewPosition()
	{
		Hangar.Current.SaveTeam(Game.Current.Team, Game.Current.Team.ReferenceGuid);
		Battle.Current.Team.MarkAllCrewPositions();
		
		DisableMarkCrewPositionButton();
		
		SystemAudio.Instance.UIOk();
		
		TutorialUI.Current.ShowMessage("[ [00FFFF]Crew[-]'s positions saved ]", 1.3f, false, 0.1875f);
		yield return new WaitForSeconds(2.5f);
		EnableMarkCrewPositionButton();
	}
	
	bool ___isCoroutineResetAllCrewPositionsRuning = false;
	
	/// <summary>
	/// Calls ResetCrewPositionsAt for every boarded crew member once per frame until all of them
	/// report success or about three seconds of frame time have passed.
	/// </summary>
	IEnumerator __ResetAllCrewPositions()
	{
		___isCoroutineResetAllCrewPositionsRuning = true;
		
		var checkResetPosition = true;
		
		float time = 0;
		
		while (checkResetPosition && time < 3)
		{
			time += Time.deltaTime;
			checkResetPosition = false;
			for (int i = 0; i < Battle.Current.Team.CrewsOnBoard.Count; i++)
			{
				if (!Battle.Current.Team.ResetCrewPositionsAt(i))
				{
					checkResetPosition = true;
				}
			}
			yield return null;
		}
		
		___isCoroutineResetAllCrewPositionsRuning = false;
	}
	
	
	private void BttnCloak_OnClicked(NGUIButtonEvent obj)
	{
		if (ExecuteTask != null)
		{
			ExecuteTask(mCloakCard.Module);
		}
	}
	
	private void BttnJump_OnClicked(NGUIButtonEvent obj)
	{
		if (ExecuteTask != null)
		{
			ExecuteTask(mJumpCard.Module);
		}
	}
	
	/// <summary>
	/// Ignored until SetSelectPlayerReady has run; replays the highlight tweens from the start and
	/// focuses the camera on the player ship.
	/// </summary>
	private void SelectPlayerShip_OnClicked(NGUIButtonEvent obj)
	{
		if (mPlayerSelectReady)
		{
			mPlayerHilightAlpha.ResetToBeginning();
			mPlayerHilightAlpha.PlayForward();
			mPlayerHilightScale.ResetToBeginning();
			mPlayerHilightScale.PlayForward();
			Battle.Current.FocusPlayerShip();
		}
	}
	
	private void SelectPlayerShip_OnPress(NGUIButtonEvent obj)
	{
		
	}
	
	/// <summary>
	/// Same pattern for the enemy panel, gated by mEnemySelectReady.
	/// </summary>
	private void SelectEnemyShip_OnClicked(NGUIButtonEvent obj)
	{
		if (mEnemySelectReady)
		{
			mEnemyHilightAlpha.ResetToBeginning();
			mEnemyHilightAlpha.PlayForward();
			mEnemyHilightScale.ResetToBeginning();
			mEnemyHilightScale.PlayForward();
			Battle.Current.FocusEnemyShip();
		}
	}
	
	private void SelectEnemyShip_OnPress(NGUIButtonEvent obj)
	{
		
	}
	
	private void BttnMenu_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Menu);
	}
	
	void BttnMenu_OnPressed(NGUIButtonEvent obj)
	{
		MenuSprite.spriteName = "menu_button_hilight";
	}
	
	void BttnMenu_OnReleased(NGUIButtonEvent obj)
	{
		MenuSprite.spriteName = "menu_button";
	}

	void AutoFire_OnClicked(NGUIButtonEvent obj)
	{
		// Nothing happens unless both auto-fire sprites are assigned.
		if (AutoFire_Off_Sprite != null && AutoFire_On_Sprite != null)
		{
			Toggle_Auto_Fire();
			if (mIsAutoFireOn)
			{
				SystemAudio.Instance.UIOk();
			}
			else
			{
				SystemAudio.Instance.UICancel();
			}
		}
	}
	
	void AutoFire_OnPressed(NGUIButtonEvent obj)
	{
		
	}
	
	/// <summary>
	/// Flips auto fire, clears the ship's auto target when turning it off, swaps the on and off
	/// sprites and stores the choice in PlayerPrefs for Start to restore.
	/// </summary>
	void Toggle_Auto_Fire()
    {
        mIsAutoFireOn = !mIsAutoFireOn;
        if (!mIsAutoFireOn)
        {
        	Battle.Current.Team.Ship.ClearAutoTarget();
        }
        AutoFire_Off_Sprite.SetActive(!mIsAutoFireOn);
        AutoFire_On_Sprite.SetActive(mIsAutoFireOn);
        
        if (Battle.Current.IsInBattle())
        {
        	// During battle every card shows its cooldown again, and its counter is on only while
        	// auto fire is off.
        	for (int i = 0; i < mWeaponCards.Length; i++)
        	{
        		mWeaponCards[i].ShowCoolDown();
        		mWeaponCards[i].SetCoolDownCounter(!mIsAutoFireOn);
        	}
        }
        if (mIsAutoFireOn)
        {
        	PlayerPrefs.SetInt("IsAutoFireOn", 1);
        }
        else
        {
        	PlayerPrefs.SetInt("IsAutoFireOn", 0);
        }
    }
	
	/// <summary>
	/// Restarts the fade-in from the beginning with the fade-out disabled, makes sure the cloak
	/// sprite is active, and plays the panel's alpha tween forward.
	/// </summary>
	public void SetPlayerCloak()
	{
		mPlayerCloakAlpha[0].ResetToBeginning();
		mPlayerCloakAlpha[1].ResetToBeginning();
		mPlayerCloakAlpha[0].enabled = true;
		mPlayerCloakAlpha[1].enabled = false;
		if (!PlayerCloakSprite.cachedGameObject.activeSelf)
		{
			PlayerCloakSprite.cachedGameObject.SetActive(true);
		}
		mPlayerPanelAlpha.enabled = true;
		mPlayerPanelAlpha.ResetToBeginning();
		mPlayerPanelAlpha.Play(true);
	}
	
	/// <summary>
	/// Hands over to the fade-out tween and plays the panel alpha tween in reverse, without
	/// resetting either.
	/// </summary>
	public void SetPlayerUnCloak()
	{
		mPlayerCloakAlpha[0].enabled = false;
		mPlayerCloakAlpha[1].enabled = true;
		mPlayerPanelAlpha.enabled = true;
		mPlayerPanelAlpha.Play(false);
	}
	
	public void SetPlayerOnFire()
	{
		// Repeat calls while already on fire neither re-stage the blink nor restart the warning
		// sound.
		if (!mPlayerOnFire)
		{
			AddBlinkSprite(PlayerDebuffSprite);
			mPlayerOnFire = true;
			Sfx.Play(fireWarningSound);
		}
	}
	
	/// <summary>
	/// Always stages removal and stops the sound, even when the player was not on fire.
	/// </summary>
	public void SetPlayerOffFire()
	{
		RemoveBlinkSprite(PlayerDebuffSprite);
		mPlayerOnFire = false;
		Sfx.Stop(fireWarningSound);
	}
	
	public void SetEnemyCloak()
	{
		mEnemyCloakAlpha[0].ResetToBeginning();
		mEnemyCloakAlpha[1].ResetToBeginning();
		mEnemyCloakAlpha[0].enabled = true;
		mEnemyCloakAlpha[1].enabled = false;
		if (!EnemyCloakSprite.cachedGameObject.activeSelf)
		{
			EnemyCloakSprite.cachedGameObject.SetActive(true);
		}
		mEnemyPanelAlpha.enabled = true;
		mEnemyPanelAlpha.ResetToBeginning();
		mEnemyPanelAlpha.Play(true);
	}
	
	public void SetEnemyUnCloak()
	{
		mEnemyCloakAlpha[0].enabled = false;
		mEnemyCloakAlpha[1].enabled = true;
		mEnemyPanelAlpha.enabled = true;
		mEnemyPanelAlpha.Play(false);
	}
	
	public void SetEnemyOnFire()
	{
		if (!mEnemyOnFire)
		{
			AddBlinkSprite(EnemyDebuffSprite);
			mEnemyOnFire = true;
		}
	}
	
	public void SetEnemyOffFire()
	{
		RemoveBlinkSprite(EnemyDebuffSprite);
		mEnemyOnFire = false;
	}
	
	public void SetEnemyNeutral()
	{
	}
	
	public void SetEnemyHostile()
	{
	}
	
	public void SetCrewCardInfo(Crew selectedCrew)
	{
		// Brings the left dock in only if the card was hidden before the new crew is set.
		if (!CrewInfoCard.IsShowCrewInfoCard)
		{
		    LeftDock.Play(false);
		}
		CrewInfoCard.SetCrew(selectedCrew);
	}
	
	public void UnSetCrewCardInfo()
	{
		if (CrewInfoCard.IsShowCrewInfoCard)
		{
		    LeftDock.Play(true);
		}
		CrewInfoCard.UnSetCrew();
	}
	
	/// <summary>
	/// Adding a sprite whose removal is still pending cancels the removal instead, so it keeps
	/// blinking without a gap.
	/// </summary>
	public void AddBlinkSprite(UISprite sprite)
	{
		if (mBlinkObjectToRemove.Contains(sprite))
		{
			mBlinkObjectToRemove.Remove(sprite);
		}
		else
		{
			mBlinkObjectToAdd.Add(sprite);
		}
	}
	
	/// <summary>
	/// Mirror of AddBlinkSprite: cancels a pending add, otherwise stages the removal.
	/// </summary>
	public void RemoveBlinkSprite(UISprite sprite)
	{
		if (mBlinkObjectToAdd.Contains(sprite))
		{
			mBlinkObjectToAdd.Remove(sprite);
		}
		else
		{
			mBlinkObjectToRemove.Add(sprite);
		}
	}
	
	/// <summary>
	/// Plays the balloon's show animation forward, holds it for DEFAULT_NOTIFY_ADVENTUREBOOK_TIME
	/// seconds, plays it backwards for its full length, then hides it and clears both notification
	/// flags.
	/// </summary>
	IEnumerator ShowNotificationBalloon()
	{
		if (!Game.Current.IsAdventureBookAvailable()) yield break;
		// Only one run at a time; a start while showing exits at once.
		if (mIsNotificationBalloonShowing) yield break;
		SystemAudio.Instance.Transmission();
		
		mIsNotificationBalloonShowing = true;
		
		AdventureBookNotificationBalloon.gameObject.SetActive(true);
		
		AdventureBookNotificationBalloon.GetComponent<BellaRoNGUIAnimatedAlpha>().enabled = true;
		AdventureBookNotificationBalloon.GetComponent<Animation>()["NotificationBallooon_Show"].normalizedTime = 0;
		AdventureBookNotificationBalloon.GetComponent<Animation>()["NotificationBallooon_Show"].speed = 1;
		AdventureBookNotificationBalloon.GetComponent<Animation>().Play("NotificationBallooon_Show");
		
		// Waits one frame so Play has started before the timed wait begins.
		yield return null;
		yield return new WaitForSeconds(DEFAULT_NOTIFY_ADVENTUREBOOK_TIME);
		
		AdventureBookNotificationBalloon.GetComponent<Animation>()["NotificationBallooon_Show"].normalizedTime = 1;
		AdventureBookNotificationBalloon.GetComponent<Animation>()["NotificationBallooon_Show"].speed = -1;
		AdventureBookNotificationBalloon.GetComponent<Animation>().Play("NotificationBallooon_Show");
		
		yield return null;
		yield return new WaitForSeconds(
			AdventureBookNotificationBalloon.GetComponent<Animation>()["NotificationBallooon_Show"].length
		);
		
		AdventureBookNotificationBalloon.gameObject.SetActive(false);
		
		mIsNotificationBalloonShowing = false;
		mShowNotificationWhenEnabled = false;
	}
	
	int mTotalNotifications;
	/// <summary>
	/// Asks the manager to recount, then either shows the total on the badge or hides it.
	/// </summary>
	public void SycnNotificationNumber()
	{
		AdventureBookManager.Instance.CountAllNotificationNumber();
		mTotalNotifications = 0;
		mTotalNotifications = AdventureBookManager.Instance.TotalNotifications;
	
		if (mTotalNotifications > 0)
		{
			AdventureBookNotificationNumber.SetBadgeNumber(mTotalNotifications);
		}
		else
		{
			AdventureBookNotificationNumber.Hide (false);
		}					
	}
	
	/// <summary>
	/// Reads the cached count, so SycnNotificationNumber must run first for a current result.
	/// </summary>
	public void ShowNotificationNumber()
	{
		if (mTotalNotifications > 0) 
		{
			AdventureBookNotificationNumber.Show (false);
		}
		else {
			AdventureBookNotificationNumber.Hide (false);
		}
	}
	
	List<UITweener> mCachedBattleStartUITweeners;
	/// <summary>
	/// Enters battle mode: uncloaks both panels, plays the start banner if it is not already
	/// showing, resets the blink lists and evasion caches, shows the enemy group and hides the
	/// planet and share buttons.
	/// </summary>
	public void StartBattle()
	{
		mIsInBattle = true;
		SetEnemyUnCloak();
		SetPlayerUnCloak();
		
		if (!BattleStartUI.activeSelf)
		{
			// The banner's tweeners are collected once, including inactive children, and reused by
			// later battles.
			if (mCachedBattleStartUITweeners == null)
			{
				mCachedBattleStartUITweeners = new List<UITweener>();
				var t = BattleStartUI.GetComponentsInChildren<UITweener>(true);
				UITweener temp = null;
				if (t.Length > 2)
				{
					for (int i = 0; i < t.Length - 1; i++)
					{
						if (t[i].delay < t[i+1].delay)
						{
							temp = t[i];
							t[i] = t[i+1];
							t[i+1] = temp;
						}
					}
				}
				
				for (int i = 0; i < t.Length; i++)
				{
					mCachedBattleStartUITweeners.Add(t[i]);
				}
			}

			foreach (var tweener in mCachedBattleStartUITweeners)
			{
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}

			BattleStartUI.SetActive(true);
			// FrameUpdate hides the banner once this time has counted down.
			mBattleStartCountdownTimer = 3.5f;
		}
		
		// Blink state is cleared outright so no pulse from the previous battle carries over.
		mBlinkingObject.Clear();
		mBlinkObjectToAdd.Clear();
		mBlinkObjectToRemove.Clear();
		mBlinkTimer = 0;
		mBlinkUp = false;
		EnemyGroup.SetActive(true);
		EnemyNameLabel.text = Game.Current.EnemyTeam.Ship.ShipName;
		mShipActiveEvasion = -1;
		mEnemyShipActiveEvasion = -1;
		BttnShopOrHangar.gameObject.SetActive(false);
		ShareFacebookElementsGroup.SetActive(false);
		
		SystemAudio.Instance.BattleStart();
		
		// The clock widget appears only if the battle countdown is already running.
		if (Battle.Current.CountdownClock().GetState() == BattleCountdownClockController.StateEnum.Running) 
		{
			CountDownClock.Show();
		}
	}
	
	/// <summary>
	/// Leaves battle mode, hides the enemy group, re-enables the player highlight tweens, refocuses
	/// on the player ship, restores the planet button and hides the clock.
	/// </summary>
	public void EndBattle()
	{
		mIsInBattle = false;
		EnemyGroup.SetActive(false);
		mPlayerHilightAlpha.enabled = true;
		mPlayerHilightScale.enabled = true;
		Battle.Current.FocusPlayerShip();
		RefreshSpecialPlanetButton();
		CountDownClock.Hide();
	}
	
	/// <summary>
	/// Shows the highlight with its tweens reset to the start but disabled, and arms clicks on the
	/// player panel.
	/// </summary>
	public void SetSelectPlayerReady()
	{
		PlayerHilightSprite.gameObject.SetActive(true);
		mPlayerHilightAlpha.ResetToBeginning();
		mPlayerHilightScale.ResetToBeginning();
		mPlayerSelectReady = true;
		mPlayerHilightAlpha.enabled = false;
		mPlayerHilightScale.enabled = false;
	}
	
	public void SetSelectPlayerFalse()
	{
		// Runs the ready step first so the tweens are reset, then hides the highlight and disarms.
		// The enemy panel becomes selectable only when an enemy ship exists.
		SetSelectPlayerReady();
		PlayerHilightSprite.gameObject.SetActive(false);
		mPlayerSelectReady = false;
		if (Game.Current.EnemyTeam.Ship != null)
		{
			SetSelectEnemyReady();
		}
		else
		{
			EnemyHilightSprite.gameObject.SetActive(false);
			EnemySelectButton.gameObject.SetActive(false);
		}
	}
	
	public void SetSelectEnemyReady()
	{
		EnemyHilightSprite.gameObject.SetActive(true);
		mEnemyHilightAlpha.ResetToBeginning();
		mEnemyHilightScale.ResetToBeginning();
		mEnemySelectReady = true;
		mEnemyHilightAlpha.enabled = false;
		mEnemyHilightScale.enabled = false;
	}
	
	public void SetSelectEnemyFalse()
	{
		SetSelectPlayerReady();
		EnemyHilightSprite.gameObject.SetActive(false);
		mEnemySelectReady = false;
	}
	
	

	void HandleMissionResultUIOnHide(MissionResultUI obj)
	{
		// Plays the MissionResult_Show animation backwards.
		GetComponent<Animation>()["MissionResult_Show"].speed = -1;
		GetComponent<Animation>().Play("MissionResult_Show");
	}
	
	/// <summary>
	/// Jumps every dock to the end of its tween; only TopDock may be unassigned.
	/// </summary>
	public void SetAllDocksOut()
	{
		if (TopDock != null)
		{
			TopDock.ForceToEnd();
		}
		TopLeftDock.ForceToEnd();
		TopRightDock.ForceToEnd();
		TopRightDock2.ForceToEnd();
		LeftDock.ForceToEnd();
		LeftDock2.ForceToEnd();
		BottomLeftDock.ForceToEnd();
		BottomRightDock.ForceToEnd();
	}
	
	public void MoveAllDocksOut()
	{
		if (TopDock != null)
		{
			TopDock.Play(true);
		}
		TopLeftDock.Play(true);
		TopRightDock.Play(true);
		TopRightDock2.Play(true);
		// The left dock is moved only while the crew card is showing; otherwise it is already out.
		if (CrewInfoCard.IsShowCrewInfoCard)
		{
			LeftDock.Play(true);
		}
		LeftDock2.Play(true);
		BottomLeftDock.Play(true);
		BottomRightDock.Play(true);
	}
	
	public void MoveAllDocksIn()
	{
		if (TopDock != null)
		{
			TopDock.Play(false);
		}
		TopLeftDock.Play(false);
		TopRightDock.Play(false);
		TopRightDock2.Play(false);
		if (CrewInfoCard.IsShowCrewInfoCard)
		{
			LeftDock.Play(false);
		}
		LeftDock2.Play(false);
		BottomLeftDock.Play(false);
		BottomRightDock.Play(false);
		// Bringing the docks back in also refreshes the notification badge and re-enables the
		// save-position button.
		SycnNotificationNumber();
		ShowNotificationNumber();
		EnableMarkCrewPositionButton();
	}
	
	/// <summary>
	/// Returns null for an index outside the four cards; a card in range may still be unbound.
	/// </summary>
	public TaskCardController GetWeaponTaskCard(int index)
	{
		if (index < 0 || index >= mWeaponCards.Length)
		{
			return null;
		}
		else
		{
			return mWeaponCards[index];
		}
	}
	
	/// <summary>
	/// Compares against every card, bound or not; null is returned if no card holds the module.
	/// </summary>
	public TaskCardController GetWeaponTaskCard(WeaponModule module)
	{	
		for (int i = 0; i < mWeaponCards.Length; i++)
		{
			if (mWeaponCards[i].Module == module)
			{
				return mWeaponCards[i];
			}
		}
		
		return null;
	}
	
	public TaskCardController GetCloakTaskCard()
	{
		return mCloakCard;
	}
	
	public TaskCardController GetBridgeTaskCard()
	{
		return mJumpCard;
	}
	
	public CrewCardController GetCrewCard(int index)
	{
		if (index < mCrewBoarded)
		{
			return mCrewCards[index];
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Shows a damage popup at a world position converted into UI space. It is skipped when effects
	/// are disabled or the damage is negative; zero is shown.
	/// </summary>
	public void ShowDamageDisplay(Camera worldCamera, Vector3 worldPosition, int damagePoint, int style)
	{
		if (!Game.Current.IsAllowDisplayEffect)
		{
			return;
		}
		
		if (damagePoint < 0)
		{
			return;
		}
		
		Vector3 targetPositionInUISpace = BellaRo.Utilities.Utility.ConvertPositionFromWorldToUISpace(worldPosition, worldCamera, this.UICamera, this.UIRoot);
		
		DamageDisplayControllers[mCurrentDamageDisplayControllerIndex].Show(targetPositionInUISpace, damagePoint, style);
		
		// Round-robin over the popups: with five controllers, index 4 wraps to 0, so the sixth hit
		// reuses the oldest popup.
		mCurrentDamageDisplayControllerIndex++;
		mCurrentDamageDisplayControllerIndex = mCurrentDamageDisplayControllerIndex % DamageDisplayControllers.Length;
	}
	
	/// <summary>
	/// When the object is inactive the balloon is deferred to OnEnable; otherwise it starts now.
	/// </summary>
	public void NotifyAdventureBookWasUpdated()
	{
		if (!Game.Current.IsAdventureBookAvailable()) {
	        return;
	    }
		
		if (!gameObject.activeSelf)
		{
			mShowNotificationWhenEnabled = true;
			return;
		}
		
		StartCoroutine(ShowNotificationBalloon());
		mShowNotificationWhenEnabled = false;
	}
	
	public void DisableAutoFire()
    {
        AutoFire_Button.enabled = false;
    }

    public void EnableAutoFire()
    {
        AutoFire_Button.enabled = true;
    }
    
    /// <summary>
    /// Exposes the menu's button component for callers that need to act on it directly.
    /// </summary>
    public SPCUIButton MenuButton()
    {
        return MenuSprite.gameObject.GetComponent<SPCUIButton>();
    }
    
    public void DisableMenuButton()
    {
        MenuSprite.gameObject.GetComponent<SPCUIButton>().Disable();
    }
    
    public void EnableMenuButton()
    {
        MenuSprite.gameObject.GetComponent<SPCUIButton>().Enable();
    }
    
    /// <summary>
    /// Forwards to the jump card's own blinking, separate from the shared blink cycle.
    /// </summary>
    public void StartJumpBlink()
    {
    	mJumpCard.StartBlinking();
    }
    
    public void StopJumpBlink()
    {
    	mJumpCard.StopBlinking();
    }
}
