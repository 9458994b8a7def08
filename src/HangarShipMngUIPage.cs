/*
 * Presents the player's hangar as a row of pages: one page per stored team, then one page per
 * unused ship slot, then a final page offering a new slot. ChangePage drives every page switch as
 * a coroutine. It loads the target team into a spare preview Team, places it beside the shown one,
 * moves the camera to it, swaps the two previews, and then rebuilds which buttons, labels and stat
 * bars are visible. The button and maintenance widget handlers either hand the previewed team to
 * another menu page through InGameMenuController, or change Hangar, MaintenanceManager and player
 * gems and then rerun ChangePage on the same index to refresh. Hangar index 0 holds the active
 * team: OnOpen saves Game.Current.Team into it and OnClose loads it back, so choosing a ship works
 * by moving its team to index 0.
 */
using UnityEngine;
using System.Collections;
using BellaRo;
using System;

/// <summary>
/// This UI is shown after player tap HANGAR button on OutGameHeader
/// </summary>
public class HangarShipMngUIPage : UIPage
{
    /// <summary>
    /// Index of the page on screen: 0 to mTotalTeams-1 are stored ships, mTotalTeams to
    /// mShipSlots-1 are empty slots, and mShipSlots itself is the new-slot offer page. It is -1
    /// between OnOpen and the first ChangePage, so the NextPage call in OnOpen lands on page 0.
    /// </summary>
    private int mCurrentPage;

    /// <summary>
    /// Copy of Hangar.ShipSlots, read in OnOpen and after buying a slot; NextPage uses it as the
    /// highest reachable page.
    /// </summary>
    private int mShipSlots;

    /// <summary>
    /// Copy of Hangar.NumberOfTotalTeams, refreshed in OnOpen, after a sale and after returning
    /// from the ship store with a true argument.
    /// </summary>
    private int mTotalTeams;

    /// <summary>
    /// Two reusable preview teams: mPreviewTeam1 is the one on screen and mPreviewTeam2 is the
    /// buffer the next page is loaded into; ChangePage swaps the references after each load.
    /// </summary>
    private Team mPreviewTeam1 = null, mPreviewTeam2 = null;

    public Transform ShipContainer;

    /// <summary>
    /// ChangePage moves this camera in x and y to centre on the previewed ship and always writes
    /// back its own z.
    /// </summary>
    public Camera ShipCamera;

    public UILabel LblPageHeader;

    /// <summary>
    /// Shown only on empty-slot pages.
    /// </summary>
    public GameObject EmptySlotShipOutlineSprite;

    /// <summary>
    /// OnOpen reparents this sprite to the menu background panel, so it is hidden before each
    /// navigation away and shown again on return.
    /// </summary>
    public GameObject EmptySlotSprite;

    /// <summary>
    /// Shown only on the new-slot offer page.
    /// </summary>
    public GameObject NewSlotOffer;

    public NGUIButtonEvent BttnMoveLeft;

    public NGUIButtonEvent BttnMoveRight;

    public NGUIButtonEvent BttnUseThisShip;

    public NGUIButtonEvent BttnSell;

    public NGUIButtonEvent BttnBuyShip;

    public NGUIButtonEvent BttnBuySlot;

    public NGUIButtonEvent BttnModuleInstall;

    public NGUIButtonEvent BttnCrewTransfer;

    public NGUIButtonEvent BttnHangarCargo;

    public NGUIButtonEvent BttnCustomizeShip;

    public NGUIButtonEvent BttnMaintenance;


    /// <summary>
    /// The four argument objects are created once in Awake and refilled before each navigation, so
    /// the same instance is passed every time.
    /// </summary>
    private MaintenanceUIPage.MaintenanceUIPageArgument mMaintenanceUIPageArg;

    private ShipStoreUIPage.ShipStoreUIPageArgument mShipStoreUIPageArg;

    private HangarCargoMngUIPage.HangarCargoMngUIPageArgument mHangarCargoMngUIPageArgument;

    private CrewTransferUIPage.CrewTransferUIPageArgument mHangarCrewTransferUIPageArgument;

    //Please call ChangePage() to change page next/prev/undefined
    private bool mIsChangePageCoRoutineLock = false;

    /// <summary>
    /// Shown over a ship page whose team has a maintenance job; its five events are handled in the
    /// button events region.
    /// </summary>
    public MaintenanceInProgressWidgetController MaintenanceInProgressWidgetController;

    public ShipAttributeBarController HullBar;

    public ShipAttributeBarController ShieldBar;

    public ShipAttributeBarController FuelBar;

    public ShipAttributeBarController MissilesBar;

    public ShipAttributeBarController AccuracyBar;

    public ShipAttributeBarController EvasionBar;

    public ShipAttributeBarController MaxCrewsBar;


    public Transform ShipDetailContainer;

    public UILabel LblAddShipHelpText;

    public UILabel LblBuySlotHelpText;

    public UILabel LblShipSlotText;

    /// <summary>
    /// Inspector flag polled by FrameUpdate; setting it to true reruns OnOpen once.
    /// </summary>
    public bool DebugOnOpen = false;

    /// <summary>
    /// Returns whichever preview team ChangePage last swapped into view; on empty-slot and offer
    /// pages this is still the last ship shown.
    /// </summary>
    public Team CurrentSelectedTeam
    {
        get
        {
            return mPreviewTeam1;
        }
    }

	#region MonoBehaviour functions

	/// <summary>
	/// Both preview teams are created before any page is shown, so ChangePage always has a buffer
	/// to load into. Every button and widget event is subscribed here once for the life of the
	/// page.
	/// </summary>
	void Awake()
	{
		mPageType = MenuPageType.HangarShipMng;
        mPreviewTeam1 = new Team();
        mPreviewTeam1.ResetData();
        mPreviewTeam2 = new Team();
        mPreviewTeam2.ResetData();
        BttnMoveLeft.OnClicked += BttnMoveLeft_OnClicked;
        BttnMoveRight.OnClicked += BttnMoveRight_OnClicked;
        BttnUseThisShip.OnClicked += BttnUseThisShip_OnClicked;
        BttnSell.OnClicked += BttnSell_OnClicked;
        BttnBuySlot.OnClicked += BttnBuySlot_OnClicked;
        BttnBuyShip.OnClicked += BttnBuyShip_OnClicked;
        BttnModuleInstall.OnClicked += BttnModuleInstall_OnClicked;
        BttnHangarCargo.OnClicked += BttnHangarCargo_OnClicked;
        BttnCrewTransfer.OnClicked += BttnCrewTransfer_OnClicked;
        BttnCustomizeShip.OnClicked += BttnCustomizeShip_OnClicked;
        BttnMaintenance.OnClicked += BttnMaintenance_OnClicked;
        mMaintenanceUIPageArg = new MaintenanceUIPage.MaintenanceUIPageArgument();
        mShipStoreUIPageArg = new ShipStoreUIPage.ShipStoreUIPageArgument();
        mHangarCargoMngUIPageArgument = new HangarCargoMngUIPage.HangarCargoMngUIPageArgument();
        mHangarCrewTransferUIPageArgument = new CrewTransferUIPage.CrewTransferUIPageArgument();

        MaintenanceInProgressWidgetController.OnCancel += MaintenanceInProgressWidgetController_OnCancel;
        MaintenanceInProgressWidgetController.OnPurchase += MaintenanceInProgressWidgetController_OnPurchase;
        MaintenanceInProgressWidgetController.OnWatchAdsFinished += MaintenanceInProgressWidgetController_OnWatchAdsFinished;
        MaintenanceInProgressWidgetController.OnFinishProgress += MaintenanceInProgressWidgetController_OnFinishProgress;
        MaintenanceInProgressWidgetController.OnGoToCashStore += MaintenanceInProgressWidgetController_OnGoToCashStore;
    }
		
    #endregion


    #region -- button events --

    /// <summary>
    /// Opens the cash store on its gem tab when requested from the maintenance widget.
    /// </summary>
    private void MaintenanceInProgressWidgetController_OnGoToCashStore(MaintenanceInProgressWidgetController obj)
    {
        CashStoreUIPage.CashStoreUIPageArgument arg = new CashStoreUIPage.CashStoreUIPageArgument();
        arg.OpenTab = CashStoreUIPage.TabType.Gem;
        InGameMenuController.Current.Next(MenuPageType.CashStore, arg);
    }

    /// <summary>
    /// Only plays a sound and shows a message; ChangePage keeps this button hidden and disabled on
    /// every page.
    /// </summary>
    private void BttnCustomizeShip_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        TutorialUI.Current.ShowMessage("[00FFFF]Ship customization[-] is not available in this version.", 3f, false);
    }

    /// <summary>
    /// Passes the on-screen team by reference to the crew transfer page. It then hides the
    /// empty-slot sprite, which lives on the shared menu background panel rather than on this page;
    /// OnNavigateBackTo shows it again.
    /// </summary>
    private void BttnCrewTransfer_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        mHangarCrewTransferUIPageArgument.Team = mPreviewTeam1;
        InGameMenuController.Current.Next(MenuPageType.HangarCrewTransfer, mHangarCrewTransferUIPageArgument);
        this.EmptySlotSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same pattern as crew transfer, but only the ship of the previewed team is handed to the
    /// cargo page.
    /// </summary>
    private void BttnHangarCargo_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        mHangarCargoMngUIPageArgument.Ship = mPreviewTeam1.Ship;
        InGameMenuController.Current.Next(MenuPageType.HangarCargoMng, mHangarCargoMngUIPageArgument);
        this.EmptySlotSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds a fresh argument each time and names this page as the caller; on return,
    /// OnNavigateBackTo refreshes only the stat bars instead of reloading the team.
    /// </summary>
    private void BttnModuleInstall_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        ModuleInstallUIPage.ModuleInstallUIPageArgument arg = new ModuleInstallUIPage.ModuleInstallUIPageArgument();
        arg.Ship = this.mPreviewTeam1.Ship;
        arg.CallerPageType = MenuPageType.HangarShipMng;
        InGameMenuController.Current.Next(MenuPageType.ModuleInstall, arg);
    }

    /// <summary>
    /// Hides the widget and reloads the current page only when it is a ship page, because jobs
    /// belong to stored teams. Rerunning ChangePage on the same index redraws the buttons without
    /// the maintenance restrictions.
    /// </summary>
    private void MaintenanceInProgressWidgetController_OnFinishProgress(MaintenanceInProgressWidgetController obj)
    {
        obj.gameObject.SetActive(false);
        if (mCurrentPage >= 0 && mCurrentPage < mTotalTeams)
        {
            StartCoroutine(ChangePage(mCurrentPage));
        }
    }

    /// <summary>
    /// The job is looked up from the Hangar team at mCurrentPage, which is the team ChangePage set
    /// the widget up for. The gem price is only displayed here; payment happens in
    /// OnConfirmRepairPurchasing.
    /// </summary>
    private void MaintenanceInProgressWidgetController_OnPurchase(MaintenanceInProgressWidgetController obj)
    {
        Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);
        TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(teamGuid);
        ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", "To REPAIR now\nAre you sure?", job.GetNumberOfGemToPayForInstantMaintenance(), 2, OnConfirmRepairPurchasing);
    }

    /// <summary>
    /// Looks the job up again from the current page, then pays its gem amount, finishes the job,
    /// saves the maintenance state and reloads the page so the repaired stats and buttons appear.
    /// </summary>
    private void OnConfirmRepairPurchasing(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer )
        {
            Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);
            TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(teamGuid);
            Game.Current.CurrentPlayerProfile.PayGem(job.GetNumberOfGemToPayForInstantMaintenance());
            MaintenanceManager.Current.FinishAndDequeueJob(job, true);
            MaintenanceManager.Current.Save();
            StartCoroutine(ChangePage(mCurrentPage));
        }
    }

    /// <summary>
    /// The option checks run from the combined case down, so a job with both the hull and missile
    /// flags reports only the combined event. After tracking, the job is finished without payment,
    /// all game data is saved and the page is reloaded.
    /// </summary>
    private void MaintenanceInProgressWidgetController_OnWatchAdsFinished(MaintenanceInProgressWidgetController obj)
    {
        Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);

        TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(teamGuid);

        if ((job.Options & TeamMaintenanceJob.OPTION_HULL) > 0 && (job.Options & TeamMaintenanceJob.OPTION_MISSILE) > 0)
        {
            JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_MISSILE_WITH_AD_VIEW();
        }
        else if ((job.Options & TeamMaintenanceJob.OPTION_MISSILE) > 0)
        {
            JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_MISSILE_WITH_AD_VIEW();
        }
        else if ((job.Options & TeamMaintenanceJob.OPTION_HULL) > 0)
        {
            JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_HULL_WITH_AD_VIEW();
        }

        MaintenanceManager.Current.FinishAndDequeueJob(job, true);
        Game.Current.SaveData();
        SystemAudio.Instance.RepairNow();
        StartCoroutine(ChangePage(mCurrentPage));
    }

    /// <summary>
    /// Only asks for confirmation; the job is removed in OnConfirmRepairCanceling when the answer
    /// is yes.
    /// </summary>
    private void MaintenanceInProgressWidgetController_OnCancel(MaintenanceInProgressWidgetController obj)
    {
        ConfirmDialogUI.Instance.Show("Are you sure to cancel REPAIR process>\nThe REPAIR process will be lost.", ConfirmDialogUI.ConfirmTemplate.Regular, OnConfirmRepairCanceling, ConfirmDialogUI.ButtonOptions.YesNo);
    }

    /// <summary>
    /// Removes the job for the team on the current page and reloads it; ChangePage then finds no
    /// job, hides the widget and restores the ship's buttons.
    /// </summary>
    private void OnConfirmRepairCanceling(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer == true)
        {
            Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);
            MaintenanceManager.Current.DequeueMaintenanceJobByTeamGuid(teamGuid);
            MaintenanceManager.Current.Save();
            StartCoroutine(ChangePage(mCurrentPage));
        }
    }

    /// <summary>
    /// The 500-gem price is checked here and also in ChangePage, which enables or disables this
    /// button at the same threshold. With too few gems, only the disabled sound plays.
    /// </summary>
    private void BttnBuySlot_OnClicked(NGUIButtonEvent obj)
    {
        if (Game.Current.CurrentPlayerProfile.Gem < 500)
        {
            SystemAudio.Instance.UIDisabled();
            return;
        }
        SystemAudio.Instance.UIOk();
        ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", "To buy a new ship slot\nAre you sure?", 500, 2, OnConfirmBuySlot);
    }

    /// <summary>
    /// On yes, the slot count is raised in Hangar and copied into mShipSlots before ChangePage
    /// reruns on the same index, so the offer page moves up by one. Example: with 3 ships and 3
    /// slots the offer is page 3; after buying, page 3 becomes "Empty Slot 1" and the offer moves
    /// to page 4.
    /// </summary>
    private void OnConfirmBuySlot(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer == true)
        {
            JALRATOAdjustHelper.TRACK_EVENT_SHIP_SLOT_BOUGHT();
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.EventCategory.Hangar.ToString(), GoogleAnalyticManager.EventAction.Unlock.ToString(), GoogleAnalyticManager.EventGoogleCategory.ShipSlot.ToString(), 1);
            GoogleAnalyticManager.current.TrackGemSpend(500, GoogleAnalyticManager.EventGoogleCategory.ShipSlot.ToString());
            SystemAudio.Instance.RepairNow();
            BellaRo.Hangar.Current.IncreaseShipSlots (1);
            mShipSlots = BellaRo.Hangar.Current.ShipSlots;
            Game.Current.CurrentPlayerProfile.PayGem(500);
            StartCoroutine(ChangePage (mCurrentPage));
        }
    }

    /// <summary>
    /// /*SELL, please Start coroutine*/
    /// </summary>
    /// <param name="obj"></param>
    private void BttnSell_OnClicked(NGUIButtonEvent obj)
    {
        StartCoroutine(_BttnSellOnClicked());
    }

    /// <summary>
    /// Asks twice, then checks crew space in the Hangar before anything is changed; any "no", or a
    /// crew-slot shortage, ends the coroutine with nothing sold. No callback is passed to
    /// ConfirmDialogUI.Show, so each answer is read from Instance.Result after yielding on the
    /// dialog.
    /// </summary>
    private IEnumerator _BttnSellOnClicked()
    {
        SystemAudio.Instance.UIOk();

        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.EventCategory.Hangar.ToString(), GoogleAnalyticManager.EventAction.Sold_Ship.ToString(), mPreviewTeam1.Ship.ShipName, 1);
        GoogleAnalyticManager.current.TrackEvent(
            GoogleAnalyticManager.EventCategory.Ship.ToString(),
            GoogleAnalyticManager.EventCategory.Ship.ToString(),
            mPreviewTeam1.Ship.ShipName,
            -1
        );

        // This is the price quoted in the first dialog; the actual gold credit comes later from
        // Game.Current.SellTeam, not from this value.
        int sellPriceIncludedInstalledModules = mPreviewTeam1.Ship.GetSellingPriceInGoldUnit(true, true);
        
        yield return ConfirmDialogUI.Instance.Show(
            string.Format("Are you sure you want to sell [00FFFF]{0}[-] for {1} Gold ?", mPreviewTeam1.Ship.ShipName, sellPriceIncludedInstalledModules),
            ConfirmDialogUI.ConfirmTemplate.Regular,
            null,
            ConfirmDialogUI.ButtonOptions.YesNo
        );

        if (!ConfirmDialogUI.Instance.Result.Answer)
            yield break;

        yield return ConfirmDialogUI.Instance.Show(
    string.Format("All modules and items in Cargo will be sold. All Crew memmber will be moved to Hangar. Would you like to continue?"),
    ConfirmDialogUI.ConfirmTemplate.Warning,
    null,
    ConfirmDialogUI.ButtonOptions.YesNo
        );
        if (!ConfirmDialogUI.Instance.Result.Answer)
            yield break;


        // Every crew member aboard must fit into the Hangar's crew slots. Example: 8 crews already
        // in the Hangar, 3 aboard and 10 slots gives 11 > 10, so the sale stops.
        bool isCrewSlotEnough = true;
        int numberOfTotalCrewsToMoved = mPreviewTeam1.CrewsOnBoard.Count;
        if ( (Hangar.Current.NumberOfTotalCrews + numberOfTotalCrewsToMoved) > Hangar.Current.CrewSlots)
        {
            isCrewSlotEnough = false;
        }

        if (isCrewSlotEnough==false  )
        {
            // On a shortage the player may open crew transfer with a null argument; either answer
            // ends the sale.
            yield return ConfirmDialogUI.Instance.Show(
                string.Format("Sorry, we cannot continue the process. Your Hangar has not enough crew slots. Would you like to manage your Hangar's crew slots?"),
                ConfirmDialogUI.ConfirmTemplate.Error,
                null,
                ConfirmDialogUI.ButtonOptions.YesNo
            );
            if (ConfirmDialogUI.Instance.Result.Answer)
            {
                InGameMenuController.Current.Next(MenuPageType.HangarCrewTransfer, null);
            }
            yield break;
        }
        SystemAudio.Instance.Sell();

        // Each crew member's data is copied into a new CrewData and added to the Hangar before the
        // team is sold and removed.
        if (mPreviewTeam1.CrewsOnBoard.Count > 0)
        {
            for (int i = 0; i < mPreviewTeam1.CrewsOnBoard.Count; i++)
            {
                Crew c = mPreviewTeam1.CrewsOnBoard[i];
                CrewData cd = new CrewData();
                cd.CopyFrom(c.Data);
                Hangar.Current.AddCrewData(cd);
            }
        }
        

        //Increase PLAYER gold
        Game.Current.SellTeam(mPreviewTeam1);

        // The guid is read before removal. After saving, mTotalTeams is refreshed so PreviousPage
        // and ChangePage see the shorter list. Selling is offered only on pages above 0, so
        // PreviousPage always has a page to move to.
        Guid toBeRemovedTeamGuid = mPreviewTeam1.ReferenceGuid;
        Hangar.Current.RemoveTeam(toBeRemovedTeamGuid);
        Hangar.Current.Save();
        mTotalTeams = Hangar.Current.NumberOfTotalTeams;
        PreviousPage();

    }

    /// <summary>
    /// Opens the ship store in buy mode with no blueprint; if the store returns true as its
    /// argument, OnNavigateBackTo jumps to the last team in the Hangar.
    /// </summary>
    private void BttnBuyShip_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        mShipStoreUIPageArg.OpeningPurpose = ShipStoreUIPage.Purpose.Buy;
        mShipStoreUIPageArg.BluePrint = null;
        InGameMenuController.Current.Next(MenuPageType.ShipStore,mShipStoreUIPageArg);
    }

    /// <summary>
    /// Hands the previewed team to the maintenance page with its waiting page turned off; returning
    /// from that page reloads the current page.
    /// </summary>
    private void BttnMaintenance_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();
        mMaintenanceUIPageArg.Team = mPreviewTeam1;
        mMaintenanceUIPageArg.IsShowWaitingPageAfterStart = false;
        InGameMenuController.Current.Next(MenuPageType.Maintenance, mMaintenanceUIPageArg);
        this.EmptySlotSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Swaps the launch handler for the variant that stays on this page instead of going back; the
    /// normal handler is removed first, so only one handler runs per click.
    /// </summary>
    public void ReplaceBttnUseThisShip_OnClicked_withTutorialEvent()
    {
        BttnUseThisShip.OnClicked -= BttnUseThisShip_OnClicked;
        BttnUseThisShip.OnClicked += BttnUseThisShip_OnClicked_Tutorial;
    }

    /// <summary>
    /// Passes the live game team, the previewed team and the guid of the stored team on the current
    /// page to Hangar.TransferToNewTeam.
    /// </summary>
    public void TransferAllCrewToNewTeam()
    {
        Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);
        BellaRo.Hangar.Current.TransferToNewTeam(Game.Current.Team,mPreviewTeam1, teamGuid);
    }

    /// <summary>
    /// Refuses teams under maintenance. Otherwise it loads the chosen stored team into
    /// Game.Current.Team and moves it to Hangar index 0, which OnOpen and OnClose treat as the
    /// active team. It then hides the game team's ship object, flags Battle that the player team
    /// changed, saves, and goes back.
    /// </summary>
    private void BttnUseThisShip_OnClicked(NGUIButtonEvent obj)
    {
        Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);

        if (MaintenanceManager.Current.IsTeamInMaintenance(teamGuid))
        {
            SystemAudio.Instance.UIDisabled();
            TutorialUI.Current.ShowMessage("Cannot use the ship while it is still in Maintenance",3,false);
            return;
        }
        else
        {

            SystemAudio.Instance.UIOk();
            BellaRo.Hangar.Current.LoadTeam(Game.Current.Team, teamGuid);
            BellaRo.Hangar.Current.MoveTeamToFirstIndex(teamGuid);
            Game.Current.Team.Ship.gameObject.SetActive(false);
            Battle.Current.IsPlayerTeamHasBeenChanged = true;
            Hangar.Current.Save();
            InGameMenuController.Current.Back(null);
            PlayerPrefsWrapper.RemoveAllNewCrewBadge();
        }


    }

    /// <summary>
    /// Same checks and Hangar changes as BttnUseThisShip_OnClicked, but without
    /// InGameMenuController.Back, so the page stays open.
    /// </summary>
    private void BttnUseThisShip_OnClicked_Tutorial(NGUIButtonEvent obj)
    {
        Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);

        if (MaintenanceManager.Current.IsTeamInMaintenance(teamGuid))
        {
            SystemAudio.Instance.UIDisabled();
            TutorialUI.Current.ShowMessage("Cannot use the ship while it is still in Maintenance",3,false);
            return;

        }
        else
        {

            SystemAudio.Instance.UIOk();
            BellaRo.Hangar.Current.LoadTeam(Game.Current.Team, teamGuid);
            BellaRo.Hangar.Current.MoveTeamToFirstIndex(teamGuid);
            Game.Current.Team.Ship.gameObject.SetActive(false);
            Battle.Current.IsPlayerTeamHasBeenChanged = true;
            Hangar.Current.Save();
            PlayerPrefsWrapper.RemoveAllNewCrewBadge();

        }


    }

    /// <summary>
    /// NextPage ignores the request beyond the offer page.
    /// </summary>
    private void BttnMoveRight_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UISelect();
        NextPage();
    }

    /// <summary>
    /// PreviousPage ignores the request on page 0.
    /// </summary>
    private void BttnMoveLeft_OnClicked(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UISelect();
        PreviousPage();
    }
    #endregion

    #region implement UIPage interface

    /// <summary>
    /// Writes the live game team into Hangar index 0 first, so the list shows its current state.
    /// The lock is cleared and mCurrentPage is set to -1 so the final NextPage call goes to page 0.
    /// </summary>
    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);
        mShipSlots = BellaRo.Hangar.Current.ShipSlots;
        mTotalTeams = BellaRo.Hangar.Current.NumberOfTotalTeams;
        BellaRo.Hangar.Current.SaveTeam(Game.Current.Team, BellaRo.Hangar.Current.GetTeamGuids(0));
        MaintenanceInProgressWidgetController.gameObject.SetActive(false);
        NewSlotOffer.SetActive(false);
        EmptySlotSprite.gameObject.SetActive(true);
        mIsChangePageCoRoutineLock = false;
        mCurrentPage = -1;

        if (InGameMenuController.Current.MenuBackgroundUIPanel == null)
        {
            Debug.Log("InGameMenuController is null");
        }

        // The sprite is moved under the menu background panel once. Its local position is read
        // first and set again afterwards, so it keeps the same local offset under the new parent.
        if (EmptySlotSprite.transform.parent != InGameMenuController.Current.MenuBackgroundUIPanel.transform)
        {
            Vector3 vec = EmptySlotSprite.transform.localPosition;
            EmptySlotSprite.transform.parent = InGameMenuController.Current.MenuBackgroundUIPanel.transform;
            EmptySlotSprite.transform.localPosition = vec;
        }
        EmptySlotSprite.gameObject.SetActive(true);
        NextPage();
    }

    /// <summary>
    /// Hides the empty-slot sprite before every navigation away, since it lives under the shared
    /// background panel.
    /// </summary>
    public override void OnBeforeNavigate(MenuPageType toPage)
    {
        base.OnBeforeNavigate(toPage);
        EmptySlotSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reloads Hangar index 0 into the game team, which after a launch is the chosen ship, and
    /// flags Battle that the player team changed.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();
        EmptySlotSprite.gameObject.SetActive(false);
        //Load current Team
        BellaRo.Hangar.Current.LoadTeam(Game.Current.Team, BellaRo.Hangar.Current.GetTeamGuids(0));
        Battle.Current.IsPlayerTeamHasBeenChanged = true;
        Game.Current.Team.Ship.gameObject.AddComponent<FloatingAnimator>();
    }

    /// <summary>
    /// Shows the empty-slot sprite again, then refreshes according to the page returned from: a
    /// full ChangePage reload for maintenance, crew and cargo; only the stat bars after module
    /// install; and, for the ship store, a jump to the last team when the argument is true. A null
    /// argument skips all refreshing.
    /// </summary>
    public override void OnNavigateBackTo(UIPageNavigateBackArgument arg)
    {
        base.OnNavigateBackTo(arg);

        EmptySlotSprite.gameObject.SetActive(true);
        if (arg == null)
            return;
        
        if (arg.BackFromPageType == MenuPageType.Maintenance)
        {
            StartCoroutine(ChangePage(mCurrentPage));
        }
        else if (arg.BackFromPageType == MenuPageType.ModuleInstall)
        {
            UpdateShipDetail(mPreviewTeam1);
        }
        else if (arg.BackFromPageType == MenuPageType.HangarCrewTransfer || arg.BackFromPageType == MenuPageType.HangarCargoMng)
        {
            StartCoroutine(ChangePage(mCurrentPage));
        }
        else if (arg.BackFromPageType == MenuPageType.ShipStore)
        {
            bool isBuyShipBluePrint = false;
            if (arg != null && arg.Argument != null)
            {
                isBuyShipBluePrint = (bool)arg.Argument;
            }

            if (isBuyShipBluePrint == true)
            {
                mTotalTeams = BellaRo.Hangar.Current.NumberOfTotalTeams;
                // mCurrentPage is set one past the target, so ChangePage sees a move to a lower
                // index and places the new ship 7500 units to the left. Example: with 4 teams,
                // mCurrentPage becomes 4 and page 3 is loaded.
                this.mCurrentPage = mTotalTeams;
                StartCoroutine(ChangePage(mTotalTeams - 1));
            }
        }
    }


   #endregion


    /// <summary>
    /// Allows moving up to mShipSlots, one beyond the last slot, which is the offer page. Example:
    /// with 5 slots the pages run 0 to 5.
    /// </summary>
    public void NextPage()
    {
        if (this.mCurrentPage + 1 <= mShipSlots)
        {
            StartCoroutine(ChangePage(mCurrentPage + 1));
        }
    }

    /// <summary>
    /// Page 0 is the lowest page; a request to go below it does nothing.
    /// </summary>
    public void PreviousPage()
    {
        if (this.mCurrentPage - 1 >= 0)
        {
            StartCoroutine(ChangePage(mCurrentPage - 1));
        }
    }

    /// <summary>
    /// The work is split by a one-frame wait. First, the target team is loaded into the spare
    /// preview and placed beside the current one. Next, the camera, the preview swap and the
    /// maintenance widget are updated. Last, all buttons and labels are rebuilt from the new
    /// mCurrentPage. The lock rejects calls that arrive while a change is in progress, including
    /// during that one-frame wait, so a rejected click is simply dropped.
    /// </summary>
    private IEnumerator ChangePage(int changedToPage)
    {
        if (mIsChangePageCoRoutineLock == true)
        {
            Debug.Log("ChangePage coroutine was locked");
            yield break;
        }
        mIsChangePageCoRoutineLock = true;

        // Target is a stored ship. Example: moving from page 1 to page 2 loads team 2 into
        // mPreviewTeam2 and places it 7500 units right of team 1's ship; moving from page 2 to
        // page 1 places it 7500 units to the left.
        if (changedToPage < mTotalTeams)
        {
            //load new ship from Hangar
            Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(changedToPage);
            if (changedToPage >= 0)
            {

                BellaRo.Hangar.Current.LoadTeam(this.mPreviewTeam2, teamGuid);

                //Trick	: http://answers.unity3d.com/questions/384556/microstuttering-leap-motion-controller-leap-combin.html
                mPreviewTeam2.Ship.transform.parent = null;
                // With no parent the 0.9 scale is applied in world space; reparenting then keeps
                // that world size under ShipContainer.
                mPreviewTeam2.Ship.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
                mPreviewTeam2.Ship.transform.parent = this.ShipContainer;
                // When no ship is shown yet, as on the first open, the offset is counted from the
                // container origin.
                Vector3 vec = (mPreviewTeam1.Ship != null) ? mPreviewTeam1.Ship.transform.localPosition : Vector3.zero;
                vec.x += (changedToPage > mCurrentPage) ? (7500) : (-7500);
                mPreviewTeam2.Ship.transform.localPosition = vec;
                mPreviewTeam2.Ship.gameObject.SetActive(true);
            }
            // Waits one frame before the new ship's Center is read for the camera.
            yield return null;
            //Trick	: http://answers.unity3d.com/questions/384556/microstuttering-leap-motion-controller-leap-combin.html

            ShowOnlyShipBody(mPreviewTeam2);
            // The camera is set on the old ship and then straight onto the new one in the same
            // frame, so the view jumps to the new ship; both times z keeps the camera's own depth.
            Vector3 pos = (mPreviewTeam1.Ship != null) ? mPreviewTeam1.Ship.Center : this.ShipContainer.position;
            pos.z = this.ShipCamera.transform.position.z;
            this.ShipCamera.transform.position = pos;

            Vector3 targetPos = mPreviewTeam2.Ship.Center;
            targetPos.z = this.ShipCamera.transform.position.z;
            this.ShipCamera.transform.position = targetPos;

            //swap pointer between m_Team1 and m_Team2
            Team temp = mPreviewTeam1;
            this.mPreviewTeam1 = this.mPreviewTeam2;
            this.mPreviewTeam2 = temp;

            // The old preview, now held in mPreviewTeam2, is hidden and becomes the buffer for the
            // next change.
            if (mPreviewTeam2 != null && mPreviewTeam2.Ship != null)
            {
                mPreviewTeam2.Ship.gameObject.SetActive(false);
            }

            //Has maintenanceJob or not
            if (MaintenanceManager.Current.IsTeamInMaintenance(teamGuid) == true)
            {
                // The widget is driven by the job of the team just loaded; pages without a job
                // hide it.
                MaintenanceInProgressWidgetController.gameObject.SetActive(true);
                TeamMaintenanceJob job = MaintenanceManager.Current.GetMaintenanceJobByTeamGuid(teamGuid);
                this.MaintenanceInProgressWidgetController.SetMaintenanceJob(job);
            }
            else
            {
                this.MaintenanceInProgressWidgetController.gameObject.SetActive(false);
            }
            
        }
        else if (changedToPage >= mTotalTeams && changedToPage < mShipSlots)
        {
            // Leaving a ship for an empty slot: the camera moves to a point 7500 units right of
            // the ship, taken in the ship's parent space, and the ship is hidden. Moving between
            // empty slots, or back from the offer page, skips this because the ship is already
            // hidden.
            if (this.mCurrentPage < mTotalTeams)
            {
                this.MaintenanceInProgressWidgetController.gameObject.SetActive(false);
                Vector3 pos = mPreviewTeam1.Ship.Center;
                pos.z = this.ShipCamera.transform.position.z;
                this.ShipCamera.transform.position = pos;
                Vector3 newPos = mPreviewTeam1.Ship.transform.localPosition + new Vector3(7500, 0, 0);
                newPos = mPreviewTeam1.Ship.transform.parent.TransformPoint(newPos);
                newPos.z = this.ShipCamera.transform.position.z;
                this.ShipCamera.transform.position = newPos;
                mPreviewTeam1.Ship.gameObject.SetActive(false);
            }
        }
        else if (changedToPage == mTotalTeams)
        {
            // Reached only when every slot is filled, so the page just after the last ship is the
            // offer page; the ship and the widget are hidden there.
            mPreviewTeam1.Ship.gameObject.SetActive(false);
            this.MaintenanceInProgressWidgetController.gameObject.SetActive(false);
        }

        // Recorded before the controls are rebuilt, because the branches below read mCurrentPage
        // rather than changedToPage.
        this.mCurrentPage = changedToPage;






        // Every control starts hidden and disabled, so each branch below only has to switch on its
        // own set.
        this.BttnCrewTransfer.gameObject.SetActive(false);
        this.BttnHangarCargo.gameObject.SetActive(false);
        this.BttnUseThisShip.gameObject.SetActive(false);
        this.BttnCustomizeShip.gameObject.SetActive(false);
        this.BttnCrewTransfer.GetComponent<UIButton>().isEnabled = false;
        this.BttnHangarCargo.GetComponent<UIButton>().isEnabled = false;
        this.BttnUseThisShip.GetComponent<UIButton>().isEnabled = false;
        this.BttnCustomizeShip.GetComponent<UIButton>().isEnabled = false;

        this.BttnMoveLeft.GetComponent<UIButton>().isEnabled = true;
        this.BttnMoveRight.GetComponent<UIButton>().isEnabled = true;
        this.BttnSell.gameObject.SetActive(false);
        this.BttnBuyShip.gameObject.SetActive(false);
        this.BttnBuySlot.gameObject.SetActive(false);
        this.BttnModuleInstall.gameObject.SetActive(false);

        this.ShipDetailContainer.gameObject.SetActive(false);
        this.LblAddShipHelpText.gameObject.SetActive(false);
        this.LblBuySlotHelpText.gameObject.SetActive(false);

        this.NewSlotOffer.SetActive(false);
        this.EmptySlotShipOutlineSprite.SetActive(false);
        // Ship page. Page 0, the active team, shows module install centred and no sell button;
        // other pages show sell at x -110 and module install at x 110.
        if (this.mCurrentPage >= 0 && this.mCurrentPage < mTotalTeams)
        {
            BttnCrewTransfer.gameObject.SetActive(true);
            BttnHangarCargo.gameObject.SetActive(true);
            BttnUseThisShip.gameObject.SetActive(true);
            BttnCrewTransfer.GetComponent<UIButton>().isEnabled = true;
            BttnHangarCargo.GetComponent<UIButton>().isEnabled = true;
            BttnUseThisShip.GetComponent<UIButton>().isEnabled = true;
            BttnMoveLeft.GetComponent<UIButton>().isEnabled = (this.mCurrentPage == 0) ? false : true;
            BttnMoveRight.GetComponent<UIButton>().isEnabled = true;

            if (this.mCurrentPage == 0)
            {
                this.BttnModuleInstall.gameObject.SetActive(true);
                this.BttnSell.gameObject.SetActive(false);
                this.BttnModuleInstall.transform.localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                this.BttnSell.gameObject.SetActive(true);
                this.BttnModuleInstall.gameObject.SetActive(true);
                this.BttnSell.transform.localPosition = new Vector3(-110, 0, 0);
                this.BttnModuleInstall.transform.localPosition = new Vector3(110, 0, 0);
            }

            Guid teamGuid = BellaRo.Hangar.Current.GetTeamGuids(mCurrentPage);
            // A team in maintenance loses every action button, leaving only the move buttons
            // enabled.
            if (MaintenanceManager.Current.IsTeamInMaintenance(teamGuid) == true)
            {
                this.BttnCrewTransfer.gameObject.SetActive(false);
                this.BttnHangarCargo.gameObject.SetActive(false);
                this.BttnUseThisShip.gameObject.SetActive(false);
                this.BttnCustomizeShip.gameObject.SetActive(false);
                this.BttnCrewTransfer.GetComponent<UIButton>().isEnabled = false;
                this.BttnHangarCargo.GetComponent<UIButton>().isEnabled = false;
                this.BttnUseThisShip.GetComponent<UIButton>().isEnabled = false;
                this.BttnCustomizeShip.GetComponent<UIButton>().isEnabled = false;
                this.BttnSell.gameObject.SetActive(false);
                this.BttnModuleInstall.gameObject.SetActive(false);

            }
            this.BttnBuyShip.gameObject.SetActive(false);
            this.BttnBuySlot.gameObject.SetActive(false);
            this.NewSlotOffer.SetActive(false);

            // The slot text counts from 1; for example, page 2 with 5 slots reads "3/5".
            this.LblPageHeader.text = mPreviewTeam1.Ship.ShipName;
            LblShipSlotText.text = (this.mCurrentPage + 1) + "/" + mShipSlots;
            this.ShipDetailContainer.gameObject.SetActive(true);
            UpdateShipDetail(mPreviewTeam1);
        }
        else if (this.mCurrentPage >= mTotalTeams && this.mCurrentPage < mShipSlots)
        {
            // Empty-slot page: only Buy Ship is offered. The header numbers empty slots from 1;
            // for example, with 3 ships, page 4 reads "Empty Slot 2".
            BttnCrewTransfer.gameObject.SetActive(false);
            BttnHangarCargo.gameObject.SetActive(false);
            BttnUseThisShip.gameObject.SetActive(false);
            BttnCustomizeShip.gameObject.SetActive(false);
            BttnCrewTransfer.GetComponent<UIButton>().isEnabled = false;
            BttnHangarCargo.GetComponent<UIButton>().isEnabled = false;
            BttnUseThisShip.GetComponent<UIButton>().isEnabled = false;
            BttnCustomizeShip.GetComponent<UIButton>().isEnabled = false;
            BttnMoveLeft.GetComponent<UIButton>().isEnabled = true;
            BttnMoveRight.GetComponent<UIButton>().isEnabled = true;
            this.BttnSell.gameObject.SetActive(false);
            this.BttnBuyShip.gameObject.SetActive(true);
            this.BttnBuySlot.gameObject.SetActive(false);
            this.EmptySlotShipOutlineSprite.SetActive(true);
            this.NewSlotOffer.SetActive(false);
            this.LblPageHeader.text = "Empty Slot " + (mCurrentPage - mTotalTeams + 1);
            LblShipSlotText.text = (this.mCurrentPage + 1) + "/" + mShipSlots;
            this.LblAddShipHelpText.gameObject.SetActive(true);
        }
        else
        {
            // Offer page at index mShipSlots: moving right is disabled, and Buy Slot is enabled
            // only with at least 500 gems, the same amount BttnBuySlot_OnClicked checks.
            BttnCrewTransfer.gameObject.SetActive(false);
            BttnHangarCargo.gameObject.SetActive(false);
            BttnUseThisShip.gameObject.SetActive(false);
            BttnCustomizeShip.gameObject.SetActive(false);
            BttnCrewTransfer.GetComponent<UIButton>().isEnabled = false;
            BttnHangarCargo.GetComponent<UIButton>().isEnabled = false;
            BttnUseThisShip.GetComponent<UIButton>().isEnabled = false;
            BttnCustomizeShip.GetComponent<UIButton>().isEnabled = false;
            BttnMoveLeft.GetComponent<UIButton>().isEnabled = true;
            BttnMoveRight.GetComponent<UIButton>().isEnabled = false;
            this.BttnSell.gameObject.SetActive(false);
            this.BttnBuyShip.gameObject.SetActive(false);
            this.BttnBuySlot.gameObject.SetActive(true);
            if (Game.Current.CurrentPlayerProfile.Gem >= 500)
            {
                this.BttnBuySlot.GetComponent<SPCUIButton>().Enable();
            }
            else
            {
                this.BttnBuySlot.GetComponent<SPCUIButton>().Disable();
            }
            this.NewSlotOffer.SetActive(true);
            this.LblBuySlotHelpText.gameObject.SetActive(true);
            this.LblPageHeader.text = "New Slot";
            LblShipSlotText.text = string.Empty;
        }


        //Change the nextpage variable to alllow the next page change
        mIsChangePageCoRoutineLock = false;

    }

    /// <summary>
    /// A null team fills the bars with fixed defaults. Otherwise bonus, evasion and accuracy are
    /// reloaded so the values read below are recomputed first. Hull passes Health and Health minus
    /// HealthDamages (for example, 80 and 30 damage give 80 and 50); missiles pass magazine size
    /// and the team's missile count; crews pass crew slots and crew count.
    /// </summary>
    private void UpdateShipDetail(Team team)
    {
        if (team == null)
        {
            this.HullBar.Set(20f, 100f, 1.00f, 1.00f);
            this.ShieldBar.Set(20f, 100f, 1.00f, 1.00f);
            this.MissilesBar.Set(20f, 200f, 1.00f, 1.00f);
            this.EvasionBar.Set(20f, 100f, 1.00f, 1.00f);
            this.MaxCrewsBar.Set(2f, 6f, 1f, 1f);
        }
        else
        {

            Ship s = team.Ship;

            s.ReloadBonus();
            s.ReloadEvasion();
            s.ReloadAccuracy();

            this.HullBar.Set(20f, 100f, s.Health, s.Health - s.HealthDamages);
            this.ShieldBar.Set(20f, 100f, s.Shield, s.Shield);
            this.MissilesBar.Set(20f, 200f, s.MagazineSize, s.Team.Missiles);
            int evasion = s.GetPossibleMaxEvasion();
            this.EvasionBar.Set(20f, 100f, evasion, evasion);
            this.MaxCrewsBar.Set(2f, 6f, s.CrewSlot, s.Team.CrewsOnBoard.Count);

        }
    }

    /// <summary>
    /// Hides every crew member on board and the ship's interior, so the preview shows the ship body
    /// alone.
    /// </summary>
    private void ShowOnlyShipBody(Team team)
    {

        for (int i = 0; i < team.CrewsOnBoard.Count; i++)
        {
            team.CrewsOnBoard[i].gameObject.SetActive(false);
        }

        team.Ship.Drawer.SetInteriorVisible(false);
    }


    #region -- debug functions --

    /// <summary>
    /// Clears DebugOnOpen before calling OnOpen, so the debug open runs once; shared module
    /// materials are loaded first and OnOpen receives null.
    /// </summary>
    public override void FrameUpdate(float deltaTime)
    {
        base.FrameUpdate(deltaTime);
        if (this.DebugOnOpen == true)
        {
            DebugOnOpen = false;
            ModuleDrawer.LoadSharedMaterials();
            this.OnOpen(null);
        }
    }

    /// <summary>
    /// Returns the width over the height of the ship's bounding rectangle, with 2 added to the
    /// width; top-left y lies above bottom-right y. Example: top-left (0,10) and bottom-right
    /// (18,0) give (18+2)/10 = 2.
    /// </summary>
    private float FindShipAspectRatio(Ship ship)
    {
        Vector3 topLeft = Vector3.zero, botRight = Vector3.zero;
        ship.GetShipBoundingRectangle(out topLeft, out botRight);

        return (botRight.x - topLeft.x + 2) / (topLeft.y - botRight.y);

    }

    #endregion


    /// <summary>
    /// Sets the enabled flag of the NGUIButtonEvent component, which is separate from the
    /// UIButton.isEnabled state that ChangePage manages.
    /// </summary>
    public void DisableLaunchButton()
    {
		this.BttnUseThisShip.enabled = false;
    }

    public void EnableLaunchButton()
    {
		this.BttnUseThisShip.enabled = true;
    }

    /// <summary>
    /// Returns the same reference as CurrentSelectedTeam.
    /// </summary>
    public Team GetPreviewTeam()
    {
        return this.mPreviewTeam1;
    }

    /// <summary>
    /// Toggles six NGUIButtonEvent components; sell, buy ship, buy slot, maintenance and customize
    /// are not included.
    /// </summary>
    public void DisableAllButton()
    {

        this.BttnCrewTransfer.enabled = false;
        this.BttnHangarCargo.enabled = false;
        this.BttnModuleInstall.enabled = false;
        this.BttnMoveLeft.enabled = false;
        this.BttnMoveRight.enabled = false;
        this.BttnUseThisShip.enabled = false;

    }

    /// <summary>
    /// Re-enables the same six components that DisableAllButton turns off.
    /// </summary>
    public void EnableAllButton()
    {
        this.BttnCrewTransfer.enabled = true;
        this.BttnHangarCargo.enabled = true;
        this.BttnModuleInstall.enabled = true;
        this.BttnMoveLeft.enabled = true;
        this.BttnMoveRight.enabled = true;
        this.BttnUseThisShip.enabled = true;
    }

}
