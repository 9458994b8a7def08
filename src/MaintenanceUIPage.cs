/*
 * Shows the repair screen for one team's ship: the player either orders a gold-paid hull repair or
 * missile refill, or watches a queued maintenance job in progress. OnOpen takes the team from the
 * page argument, looks up its job in MaintenanceManager and picks the mode. It also moves the ship
 * into ShipContainer for preview, pausing engine jets and hiding crew, and OnClose puts all of
 * that back. Gold orders are enqueued and finished at once inside the confirm dialog callback. An
 * in-progress job ends through the widget's events: a confirmed gem purchase, a finished ad, the
 * widget's own completion or a confirmed cancel, each returning to Ordering through ChangeMode.
 */
using BellaRo;
using System;
using UnityEngine;

public class MaintenanceUIPage : UIPage {
	/// <summary>
	/// Sprite names for the order circles; ResetMaintenanceOrder puts both circles back to the
	/// normal one.
	/// </summary>
	public const string CIRCLE_NORMAL_SPRITENAME = "circle_normal";
	public const string CIRCLE_HIGHLIGHT_SPRITENAME = "circle_highlight";

	/// <summary>
	/// Page argument read by OnOpen; Team must be set, since a null team makes OnOpen log an error
	/// and return before any setup.
	/// </summary>
	public class MaintenanceUIPageArgument : UIPageArgument {
		public Team Team;
		public bool IsShowWaitingPageAfterStart;

		public MaintenanceUIPageArgument() {
			this.Team = null;
			// Defaults to true; OnOpen copies it into mIsShowWaitingPageAfterStart.
			this.IsShowWaitingPageAfterStart = true;
		}
	}

	[Header("Ordering Mode")]
	public GameObject InProgressMode;
	public GameObject OrderingMode;

	[Header("Ship Maintenance")]
	public Transform ShipContainer;
	/// <summary>
	/// Enabled only in Inprogress mode, by ChangeMode.
	/// </summary>
	public Camera ShipCamera;

	/// <summary>
	/// The mSaved fields record the ship's parent, local position, scale, active flag and interior
	/// visibility in OnOpen, before the ship is moved into ShipContainer, so that OnClose can put
	/// it back.
	/// </summary>
	private Transform mSavedShipParent;
	private Vector3 mSavedShipLocalPosition;
	private Vector3 mSavedShipLocalScale;
	private bool mSavedShipIsActive;
	private bool mSavedShipIsInteriorVisible;
	/// <summary>
	/// Parallel to mTeam.CrewsOnBoard as it was in OnOpen: entry i is whether crew member i was
	/// active before being hidden.
	/// </summary>
	private bool[] mSavedCrewIsActive;

	private bool mIsShowWaitingPageAfterStart;

	/// <summary>
	/// Set when OnOpen finds an existing job, and cleared whenever ChangeMode switches to Ordering.
	/// </summary>
	private TeamMaintenanceJob mCurrentTeamMaintenanceJob;


	[Header("Orderring mode")]
	public NGUIButtonEvent BttnMaintenanceHull;
	public NGUIButtonEvent BttnMaintenanceMissiles;
	public UITexture MaintenanceHullPanelBorder;
	public UITexture MaintenanceMissilePanelBorder;
	public ShipAttributeBarController HullBar, MissileBar;
	/// <summary>
	/// Circle sprites that ResetMaintenanceOrder sets back to the normal sprite at 197 by 197.
	/// </summary>
	public UISprite mCacheMaintenanceHullCircleSprite;
	public UISprite mCacheMaintenanceMissileCircleSprite;

	[Header("Inprogress mode")]
	public MaintenanceInProgressWidgetController MaintenanceInProgressWidgetController;

	private bool mIsMaintenanceHull;
	private bool mIsMaintenanceMissiles;

	private Team mTeam;
	private Ship mShip;

	private int mTotalMaintenanceRequireTimeInMinutes;

	private Mode mMode;

	/// <summary>
	/// When true, DeferLateUpdate refreshes the bars on every late update; otherwise they refresh
	/// only on entering Ordering mode and after a gold order.
	/// </summary>
	public bool AlwaysUpdateShipAttributesDisplay;

	public enum Mode {
		Ordering,
		Inprogress,
	}

	/// <summary>
	/// Subscribes the handlers once for the component's life; both order buttons share one handler,
	/// which tells them apart by their game object.
	/// </summary>
	private void Awake() {
		this.mPageType = MenuPageType.Maintenance;

		this.mIsMaintenanceHull = false;
		this.mIsMaintenanceMissiles = false;

		this.BttnMaintenanceHull.OnClicked += this.BttnMaintenance_OnClicked;
		this.BttnMaintenanceMissiles.OnClicked += this.BttnMaintenance_OnClicked;

		this.mTotalMaintenanceRequireTimeInMinutes = 0;

		this.MaintenanceInProgressWidgetController.OnCancel += this.MaintenanceInProgressWidgetController_OnCancel;
		this.MaintenanceInProgressWidgetController.OnPurchase += this.MaintenanceInProgressWidgetController_OnPurchase;
		this.MaintenanceInProgressWidgetController.OnWatchAdsFinished += this.MaintenanceInProgressWidgetController_OnWatchAdsFinished;
		this.MaintenanceInProgressWidgetController.OnFinishProgress += this.MaintenanceInProgressWidgetController_OnFinishProgress;
		this.MaintenanceInProgressWidgetController.OnGoToCashStore += this.MaintenanceInProgressWidgetController_OnGoToCashStore;
	}



	/// <summary>
	/// Opens the cash store on its gem tab.
	/// </summary>
	private void MaintenanceInProgressWidgetController_OnGoToCashStore(MaintenanceInProgressWidgetController obj) {
		CashStoreUIPage.CashStoreUIPageArgument args = new CashStoreUIPage.CashStoreUIPageArgument();
		args.OpenTab = CashStoreUIPage.TabType.Gem;
		InGameMenuController.Current.Next(MenuPageType.CashStore, args);
	}

	/// <summary>
	/// The widget reports that the job has completed by itself; this handler only switches the view
	/// and does not touch MaintenanceManager.
	/// </summary>
	private void MaintenanceInProgressWidgetController_OnFinishProgress(MaintenanceInProgressWidgetController obj) {
		Debug.Log("Maintenance finish ...");
		this.ChangeMode(Mode.Ordering);
	}

	/// <summary>
	/// Only asks the player to confirm paying the job's instant-maintenance gem cost; the payment
	/// itself happens in OnConfirmRepairPurchasing.
	/// </summary>
	private void MaintenanceInProgressWidgetController_OnPurchase(MaintenanceInProgressWidgetController obj) {
		TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(this.mTeam.ReferenceGuid);
		ConfirmDialogUI.Instance.ShowConfirmPayment(
			"CONFIRM?",
			"To REPAIR now\nAre you sure?",
			job.GetNumberOfGemToPayForInstantMaintenance(),
			2,
			this.OnConfirmRepairPurchasing);
	}

	/// <summary>
	/// On a yes answer, reads the gem price from the job again, pays it, sends analytics, finishes
	/// and dequeues the job, saves the game, then resets the page to an empty order.
	/// </summary>
	private void OnConfirmRepairPurchasing(ConfirmDialogUI.ConfirmDialogResult result) {
		if (result.Answer) {
			Debug.Log("Start Maintanance");

			TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(this.mTeam.ReferenceGuid);
			Game.Current.CurrentPlayerProfile.PayGem(job.GetNumberOfGemToPayForInstantMaintenance());

			// Options is tested as bit flags, with bit 1 tracked as hull and bit 2 as missile; the
			// combined check must come first, or a job with both bits would be tracked under only
			// one.
			if ((job.Options & 1) > 0 &&
				(job.Options & 2) > 0) {
				JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_MISSILE_BOUGHT_WITH_GEM();
				GoogleAnalyticManager.current.TrackEvent("Maintenance", "Maintenance", "Hull", 1);
				GoogleAnalyticManager.current.TrackEvent("Maintenance", "Maintenance", "Missile", 1);

			}
			else if ((job.Options & 2) > 0) {
				JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_MISSILE_BOUGHT_WITH_GEM();
				GoogleAnalyticManager.current.TrackEvent("Maintenance", "Maintenance", "Missile", 1);
			}
			else if ((job.Options & 1) > 0) {
				JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_BOUGHT_WITH_GEM();
				GoogleAnalyticManager.current.TrackEvent("Maintenance", "Maintenance", "Hull", 1);
			}

			MaintenanceManager.Current.FinishAndDequeueJob(job, isNormalJob: true);

			Game.Current.SaveData();

			// ChangeMode clears mCurrentTeamMaintenanceJob and refreshes the bars from the
			// repaired ship; ResetMaintenanceOrder then restores the order visuals.
			this.ChangeMode(Mode.Ordering);
			this.ResetMaintenanceOrder();

			SystemAudio.Instance.RepairNow();
		}
	}

	/// <summary>
	/// Same completion path as a gem purchase, but with no confirmation dialog, no payment and no
	/// Google Analytics events.
	/// </summary>
	private void MaintenanceInProgressWidgetController_OnWatchAdsFinished(MaintenanceInProgressWidgetController obj) {
		TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(this.mTeam.ReferenceGuid);
		if ((job.Options & 1) > 0 &&
			(job.Options & 2) > 0) {
			JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_MISSILE_WITH_AD_VIEW();
		}
		else if ((job.Options & 2) > 0) {
			JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_MISSILE_WITH_AD_VIEW();
		}
		else if ((job.Options & 1) > 0) {
			JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_WITH_AD_VIEW();
		}

		MaintenanceManager.Current.FinishAndDequeueJob(job, isNormalJob: true);
		Game.Current.SaveData();

		this.ChangeMode(Mode.Ordering);
		this.ResetMaintenanceOrder();
		SystemAudio.Instance.RepairNow();
	}

	/// <summary>
	/// Only shows the dialog; nothing changes unless the player confirms.
	/// </summary>
	private void MaintenanceInProgressWidgetController_OnCancel(MaintenanceInProgressWidgetController obj) {
		ConfirmDialogUI.Instance.Show(
			"Are you sure to cancel REPAIR process>\n" +
			"The REPAIR process will be lost.",
			ConfirmDialogUI.ConfirmTemplate.Regular,
			this.OnConfirmRepairCanceling,
			ConfirmDialogUI.ButtonOptions.YesNo);
	}

	/// <summary>
	/// Dequeues the job without finishing it, so its progress is dropped; only MaintenanceManager
	/// is saved here, not the full game data.
	/// </summary>
	private void OnConfirmRepairCanceling(ConfirmDialogUI.ConfirmDialogResult result) {
		if (result.Answer) {
			MaintenanceManager.Current.DequeueMaintenanceJobByTeamGuid(this.mTeam.ReferenceGuid);
			MaintenanceManager.Current.Save();
			this.ChangeMode(Mode.Ordering);
		}
	}

	/// <summary>
	/// Returns the widget's TweenAlpha, adding one only when createIfNotExisted is true; with false
	/// it can return null.
	/// </summary>
	private TweenAlpha GetTweenAlphaComponentFor(UIWidget widget, bool createIfNotExisted) {
		TweenAlpha tweenAlpha = widget.gameObject.GetComponent<TweenAlpha>();
		if (createIfNotExisted && tweenAlpha == null) {
			tweenAlpha = widget.gameObject.AddComponent<TweenAlpha>();
		}

		return tweenAlpha;
	}

	/// <summary>
	/// Refuses to order while the team already has a job. Otherwise it builds a job for the clicked
	/// button and asks the player to confirm a 600 gold price. On yes, the job is enqueued, 600
	/// gold is paid and the job is finished and dequeued immediately, so a gold order repairs at
	/// once without entering Inprogress mode.
	/// </summary>
	private void BttnMaintenance_OnClicked(NGUIButtonEvent obj) {
		Guid teamGuid = this.mTeam.ReferenceGuid;
		TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(teamGuid);
		if (job != null) {
			Debug.LogError("Try to assign new Job when there is an exiting one.");
			SystemAudio.Instance.UIDisabled();
			return;
		}

		SystemAudio.Instance.Maintenance();
		job = null;
		string mEssage = string.Empty;
		string operationName = string.Empty;
		if (obj.gameObject == this.BttnMaintenanceHull.gameObject) {
			mEssage = "To repair Hull.\nConfirm?";
			operationName = "repair Hull";
			// Only the second and third boolean arguments differ between the hull job and the
			// missile job.
			job = MaintenanceManager.Current.CreateNewTeamMaintenanceJob(teamGuid, false, true, false, int.MaxValue, 0);
		}
		else if (obj.gameObject == this.BttnMaintenanceMissiles.gameObject) {
			mEssage = "To refill Missile.\nConfirm?";
			operationName = "refill Missile";
			job = MaintenanceManager.Current.CreateNewTeamMaintenanceJob(teamGuid, false, false, true, int.MaxValue, 0);
		}

		ConfirmDialogUI.Instance.ShowConfirmPayment(
			"CONFIRM",
			mEssage,
			600,
			1,
			(ConfirmDialogUI.ConfirmDialogResult result) => {
				if (result.Answer) {
					// If enqueueing fails, nothing is paid and the buttons keep their state.
					if (MaintenanceManager.Current.EnqueueMaintenanceJob(job)) {
						Debug.Log("Enqueue Job success !!");
					}
					else {
						Debug.LogError("Enqueue Job failed !!");
						SystemAudio.Instance.UIDisabled();
						return;
					}

					Game.Current.CurrentPlayerProfile.PayGold(600);
					MaintenanceManager.Current.FinishAndDequeueJob(job, isNormalJob: true);
					MaintenanceManager.Current.Save();

					SystemAudio.Instance.RepairNow();

					// After the repair, the bars are refreshed and each button is checked with the
					// same rule as in OnOpen. Example: with 1000 gold, paying 600 leaves 400,
					// which is below 600, so both buttons become disabled.
					this.UpdateShipAttributesDisplay();

					if (this.mTeam.Ship.HealthDamages > 0
						&& Game.Current.CurrentPlayerProfile.Gold >= 600) {
						this.BttnMaintenanceHull.gameObject.GetComponent<SPCUIButton>().Enable();
					}
					else {
						this.BttnMaintenanceHull.gameObject.GetComponent<SPCUIButton>().Disable();
					}

					if (this.mTeam.Missiles < this.mTeam.Ship.MagazineSize
						&& Game.Current.CurrentPlayerProfile.Gold >= 600) {
						this.BttnMaintenanceMissiles.gameObject.GetComponent<SPCUIButton>().Enable();
					}
					else {
						this.BttnMaintenanceMissiles.gameObject.GetComponent<SPCUIButton>().Disable();
					}

					Game.Current.SaveData();
				}
			}
		);
	}

	/// <summary>
	/// Opens the gem tab of the cash store when the answer is yes.
	/// </summary>
	private void OnNotEnoughGem(ConfirmDialogUI.ConfirmDialogResult result) {
		if (result.Answer) {
			CashStoreUIPage.CashStoreUIPageArgument args = new CashStoreUIPage.CashStoreUIPageArgument();
			args.OpenTab = CashStoreUIPage.TabType.Gem;
			InGameMenuController.Current.Next(MenuPageType.CashStore, args);
		}
	}

	/// <summary>
	/// Clears the order: both circles go back to the normal 197 by 197 sprite,
	/// BellaRoNGUIAnimatedAlpha is disabled on both current-value bars with their alpha set to 1,
	/// both panel borders drop to 0.25 alpha, and the total time returns to 0.
	/// </summary>
	private void ResetMaintenanceOrder() {
		this.mIsMaintenanceMissiles = false;
		this.mIsMaintenanceHull = false;
		this.mCacheMaintenanceMissileCircleSprite.spriteName = CIRCLE_NORMAL_SPRITENAME;
		this.mCacheMaintenanceMissileCircleSprite.width = 197;
		this.mCacheMaintenanceMissileCircleSprite.height = 197;
		this.MissileBar.SpriteAttributeCurrentValueBar.GetComponent<BellaRoNGUIAnimatedAlpha>().enabled = false;
		this.MissileBar.SpriteAttributeCurrentValueBar.alpha = 1.0f;
		this.mCacheMaintenanceHullCircleSprite.spriteName = CIRCLE_NORMAL_SPRITENAME;
		this.mCacheMaintenanceHullCircleSprite.width = 197;
		this.mCacheMaintenanceHullCircleSprite.height = 197;
		this.HullBar.SpriteAttributeCurrentValueBar.GetComponent<BellaRoNGUIAnimatedAlpha>().enabled = false;
		this.HullBar.SpriteAttributeCurrentValueBar.alpha = 1.0f;
		this.MaintenanceMissilePanelBorder.alpha = 0.25f;
		this.MaintenanceHullPanelBorder.alpha = 0.25f;
		this.mTotalMaintenanceRequireTimeInMinutes = 0;
	}

	#region public override void OnOpen(UIPageArgument arg)
	/// <summary>
	/// Requires arg to be a MaintenanceUIPageArgument with a Team. Picks the mode from whether
	/// MaintenanceManager holds a job for the team, then stages the ship for preview and sets the
	/// order buttons' enabled state.
	/// </summary>
	public override void OnOpen(UIPageArgument arg) {
		base.OnOpen(arg);

		MaintenanceUIPageArgument args = arg as MaintenanceUIPageArgument;
		this.mTeam = args.Team;
		this.mIsShowWaitingPageAfterStart = args.IsShowWaitingPageAfterStart;

		if (this.mTeam != null) {
			this.mShip = this.mTeam.Ship;

			Guid teamGuid = this.mTeam.ReferenceGuid;
			Debug.Log(string.Format("Open MaintenanceUIPage for team: {0}", teamGuid.ToString()));

			TeamMaintenanceJob existingTeamMaintenanceJob = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(teamGuid);
			if (existingTeamMaintenanceJob != null) {
				this.MaintenanceInProgressWidgetController.SetMaintenanceJob(existingTeamMaintenanceJob);

				this.mCurrentTeamMaintenanceJob = existingTeamMaintenanceJob;
				this.ChangeMode(Mode.Inprogress);

			}
			else {

				// Reset before ChangeMode so the ordering panel appears with an empty order.
				this.ResetMaintenanceOrder();
				this.ChangeMode(Mode.Ordering);
			}

			// Captured before any change below, since OnClose restores exactly these values.
			this.mSavedShipParent = this.mShip.transform.parent;
			this.mSavedShipLocalPosition = this.mShip.transform.localPosition;
			this.mSavedShipLocalScale = this.mShip.transform.localScale;
			this.mSavedShipIsActive = this.mShip.gameObject.activeSelf;
			this.mSavedShipIsInteriorVisible = this.mShip.Drawer.IsInteriorVisible;

			// Local scale is saved but not changed, so the ship keeps its own scale under
			// ShipContainer.
			this.mShip.transform.parent = this.ShipContainer;
			this.mShip.transform.localPosition = Vector3.zero;
			this.mShip.gameObject.SetActive(true);

			for (int i = 0; i < this.mShip.Modules.Count; i++) {
				Module module = this.mShip.Modules[i];
				// Engine room modules are cast to EngineModule and their jet particles are paused
				// while the ship sits in the preview.
				if (module.RoomType == Room.ROOMTYPE_ENGINE) {
					EngineModule engine = module as EngineModule;
					engine.TemporaryStopJetParticle();
				}
			}

			// Crew objects are hidden and their active state is restored in OnClose.
			this.mSavedCrewIsActive = new bool[this.mTeam.CrewsOnBoard.Count];
			for (int i = 0; i < this.mTeam.CrewsOnBoard.Count; i++) {
				this.mSavedCrewIsActive[i] = this.mTeam.CrewsOnBoard[i].gameObject.activeSelf;
				this.mTeam.CrewsOnBoard[i].gameObject.SetActive(false);
			}

			this.mShip.Drawer.SetInteriorVisible(false, force: true);

			// A button is enabled only when there is something to do and the player has at least
			// 600 gold; for example, HealthDamages of 0 disables hull whatever the gold.
			if (this.mTeam.Ship.HealthDamages > 0
				&& Game.Current.CurrentPlayerProfile.Gold >= 600) {
				this.BttnMaintenanceHull.gameObject.GetComponent<SPCUIButton>().Enable();
			}
			else {
				this.BttnMaintenanceHull.gameObject.GetComponent<SPCUIButton>().Disable();
			}

			if (this.mTeam.Missiles < this.mTeam.Ship.MagazineSize
				&& Game.Current.CurrentPlayerProfile.Gold >= 600) {
				this.BttnMaintenanceMissiles.gameObject.GetComponent<SPCUIButton>().Enable();
			}
			else {
				this.BttnMaintenanceMissiles.gameObject.GetComponent<SPCUIButton>().Disable();
			}
		}
		else {
			Debug.LogError("Attemp to open MaintenanceUI but the given team is null");
			return;
		}
	}
	#endregion

	public override void DeferLateUpdate(float deltaTime) {
		base.DeferLateUpdate(deltaTime);

		if (this.AlwaysUpdateShipAttributesDisplay) {
			this.UpdateShipAttributesDisplay();
		}
	}

	/// <summary>
	/// The hull bar shows remaining health out of the maximum: Health 100 with HealthDamages 30
	/// gives 70 of 100. Missiles come from the ship's Team, out of MagazineSize. This needs mShip,
	/// so it only works between OnOpen and OnClose.
	/// </summary>
	private void UpdateShipAttributesDisplay() {
		this.HullBar.SetActual(this.mShip.Health - this.mShip.HealthDamages, this.mShip.Health);
		this.MissileBar.SetActual(this.mShip.Team.Missiles, this.mShip.MagazineSize);
	}

	#region public override void OnClose()
	/// <summary>
	/// Reverses OnOpen: returns the ship to its saved parent, position, scale, active flag and
	/// interior visibility, restarts the engine jets and restores each crew member's active flag.
	/// It dereferences mShip and mTeam, so it must only run after OnOpen has set them.
	/// </summary>
	public override void OnClose() {
		base.OnClose();

		this.mShip.transform.parent = this.mSavedShipParent;
		this.mShip.transform.localPosition = this.mSavedShipLocalPosition;
		this.mShip.transform.localScale = this.mSavedShipLocalScale;
		this.mShip.gameObject.SetActive(this.mSavedShipIsActive);
		this.mShip.Drawer.SetInteriorVisible(this.mSavedShipIsInteriorVisible, force: true);

		for (int i = 0; i < this.mShip.Modules.Count; i++) {
			Module module = this.mShip.Modules[i];
			if (module.RoomType == Room.ROOMTYPE_ENGINE) {
				EngineModule engine = module as EngineModule;
				engine.RestoreFromTemporaryStopJetParticle();
			}
		}

		// Stops at the shorter of the current crew list and the saved array, so a crew list that
		// changed size while the page was open is never indexed past either end.
		for (int i = 0; i < this.mTeam.CrewsOnBoard.Count && i < this.mSavedCrewIsActive.Length; i++) {
			this.mTeam.CrewsOnBoard[i].gameObject.SetActive(this.mSavedCrewIsActive[i]);
		}

		this.mTeam = null;
		this.mShip = null;
	}
	#endregion

	/// <summary>
	/// Inprogress shows the job widget and enables ShipCamera; Ordering does the reverse, drops
	/// mCurrentTeamMaintenanceJob and refreshes the bars from the ship.
	/// </summary>
	private void ChangeMode(Mode newMode) {
		this.mMode = newMode;
		if (this.mMode == Mode.Inprogress) {
			this.OrderingMode.SetActive(false);
			this.InProgressMode.SetActive(true);
			this.ShipCamera.enabled = true;
		}
		else {
			this.OrderingMode.SetActive(true);
			this.InProgressMode.SetActive(false);
			this.ShipCamera.enabled = false;

			this.mCurrentTeamMaintenanceJob = null;

			this.UpdateShipAttributesDisplay();
		}
	}
}
