/*
 * Drives the in-game main menu page. Every navigation button's click goes through one handler,
 * which plays a UI sound, fills a reused argument object where needed and asks
 * InGameMenuController to move to the target page. OnOpen and OnNavigateBackTo set which buttons
 * are enabled in three steps: first from the opening purpose, then from the profile's unlock
 * flags, then from whether the current team is in maintenance. _RefreshBadges_ runs after those
 * steps because it shows each badge only while its button's enabled flag is true. OnOpen
 * subscribes to adventure book notification changes and OnClose unsubscribes, so the adventure
 * book badge count stays current while the page is open.
 */
using UnityEngine;

using BellaRo;
using BellaRo.Entity;
using BellaRo.Entity.AdventureBook;

public class MainMenuUIPage : UIPage 
{
    /// <summary>
    /// Chooses what OnOpen enables. ShowJustSettingsAndExit disables all eight buttons handled
    /// here. The choice is kept in mOpeningPurpose so that OnNavigateBackTo does not turn the
    /// cargo, crew and module buttons back on.
    /// </summary>
    public enum Purpose
    {
        ShowAllOptions = 0,
        ShowJustSettingsAndExit
    }

	/// <summary>
	/// Public names for the button fields, used by the EnableButton and DisableButton overloads.
	/// Reinforcement maps to BttnReinforcement and ModuleInstall maps to BttnCustomiseModule.
	/// </summary>
	public enum MainMenuButton
	{
		CashStore = 0,
		Maintenance,
		Cargo,
		Crew,
		ModuleInstall,
		Bank,
		Reinforcement,
        AdventureBook
	}

	public NGUIButtonEvent BttnCashStore;
	public NGUIButtonEvent BttnMaintenance;
	public NGUIButtonEvent BttnCargo;
	public NGUIButtonEvent BttnCrew;
	public NGUIButtonEvent BttnCustomiseModule;
	public NGUIButtonEvent BttnBank;
    public NGUIButtonEvent BttnReinforcement;
    public NGUIButtonEvent BttnAdventureBook;

    public JALRATOBadgeWidget BadgeAdventureBook;

    public GameObject NewCrewBadge;
    public GameObject NewGachaponBadge;
    public GameObject NewShopBadge;

	/// <summary>
	/// Created on the first cargo click, while the other argument objects are created in Awake. All
	/// of them are reused across clicks, so each click overwrites their fields before navigating.
	/// </summary>
	CargoUIPage.CargoUIPageArg mCargoArg;
	CrewManagementUIPage.CrewManagementUIPageArgument mCrewMngPageArg;
	ModuleInstallUIPage.ModuleInstallUIPageArgument mModuleInstallPageArg;
	MaintenanceUIPage.MaintenanceUIPageArgument mMaintenancePageArg;
    GajapongUIPage.GajapongUIPageArgument mGajapongPageArg;
    /// <summary>
    /// Starts as ShowAllOptions in Awake. OnOpen replaces it only when the argument is a
    /// MainMenuUIPageArgument.
    /// </summary>
    Purpose mOpeningPurpose;

    public class MainMenuUIPageArgument : UIPageArgument 
    {
        public Purpose OpeningPurpose;
    }

	void Awake()
	{
		mPageType = MenuPageType.MainMenu;

		mOpeningPurpose = Purpose.ShowAllOptions;

		// All eight buttons share one handler, which tells them apart by comparing sender with
		// each field. A new button must be wired here and also added to that comparison chain,
		// otherwise it only logs "Unknown button".
		BttnCashStore.OnClicked 			+= HandleMainMenuButtonOnClicked;
		BttnMaintenance.OnClicked 			+= HandleMainMenuButtonOnClicked;
		BttnCargo.OnClicked 				+= HandleMainMenuButtonOnClicked;
		BttnCrew.OnClicked 					+= HandleMainMenuButtonOnClicked;
		BttnCustomiseModule.OnClicked 		+= HandleMainMenuButtonOnClicked;
		BttnBank.OnClicked 					+= HandleMainMenuButtonOnClicked;
        BttnReinforcement.OnClicked         += HandleMainMenuButtonOnClicked;
        BttnAdventureBook.OnClicked         += HandleMainMenuButtonOnClicked;

		mCrewMngPageArg = new CrewManagementUIPage.CrewManagementUIPageArgument();
		mModuleInstallPageArg = new ModuleInstallUIPage.ModuleInstallUIPageArgument();
		mMaintenancePageArg = new MaintenanceUIPage.MaintenanceUIPageArgument();
        mGajapongPageArg = new GajapongUIPage.GajapongUIPageArgument();
	}

	void HandleMainMenuButtonOnClicked (NGUIButtonEvent sender)
	{
        SystemAudio.Instance.UIOk();
        if (sender == BttnCashStore) {
            Debug.Log("[MainMenuUI] Open Cash store");
            InGameMenuController.Current.Next (MenuPageType.CashStore, null);
            Game.Current.CurrentPlayerProfile.SetGeneralFlag (4UL);
            // The persisted "new" flag is cleared on the first store visit, and the badge is
            // hidden at once instead of waiting for the next _RefreshBadges_.
            if(PlayerPrefsWrapper.ShowNewShopBadge) {
                PlayerPrefsWrapper.ShowNewShopBadge = false;
                NewShopBadge.SetActive(false);
            }
        } else if (sender == BttnMaintenance) {
            Debug.Log("[MainMenuUI] Open Maintenance");
            mMaintenancePageArg.Team = Game.Current.Team;
            InGameMenuController.Current.Next (MenuPageType.Maintenance, mMaintenancePageArg);
        } else if (sender == BttnCargo) {
            Debug.Log("[MainMenuUI] Open Cargo");
            if (mCargoArg == null) {
                mCargoArg = new CargoUIPage.CargoUIPageArg ();
            }
            mCargoArg.Ship = Game.Current.Team.Ship;
            
            InGameMenuController.Current.Next (MenuPageType.Cargo, mCargoArg);
        } else if (sender == BttnCrew) {
            Debug.Log("[MainMenuUI] Open Crew");
            mCrewMngPageArg.OpeningPurpose = CrewManagementUIPage.Purpose.Regular;
            mCrewMngPageArg.Ship = Game.Current.Team.Ship;
            mCrewMngPageArg.RefreshCrewBadgesCallback += OnRefreshCrewManamentBadge;
            InGameMenuController.Current.Next (MenuPageType.CrewManagement, mCrewMngPageArg);
        } else if (sender == BttnCustomiseModule) {
            Debug.Log("[MainMenuUI] Open Inatalling Module");
            // While the current team is in maintenance the module page is not opened. The click
            // then only plays the OK sound, which happened above, and logs a warning.
            if( BellaRo.MaintenanceManager.Current.IsTeamInMaintenance( Game.Current.Team.ReferenceGuid) )
            {
                Debug.LogWarning( "Can't install module while team is maintaining" );
                return;
            }

            mModuleInstallPageArg.Ship = Game.Current.Team.Ship;
            // Tells the module install page that the main menu opened it.
            mModuleInstallPageArg.CallerPageType = MenuPageType.MainMenu;
            InGameMenuController.Current.Next (MenuPageType.ModuleInstall, mModuleInstallPageArg);
        } else if (sender == BttnBank) {
            Debug.Log("[MainMenuUI] Open Bank");
            InGameMenuController.Current.Next (MenuPageType.Bank, null);
        } else if (sender == BttnReinforcement) {
            Debug.Log("[MainMenuUI] Open Gajapong");
            mGajapongPageArg.RefreshCrewBadgesCallback += OnRefreshCrewManamentBadge;
            InGameMenuController.Current.Next (MenuPageType.Gajapong, mGajapongPageArg);
            if(PlayerPrefsWrapper.ShowNewGachaponBadge) {
                PlayerPrefsWrapper.ShowNewGachaponBadge = false;
                NewGachaponBadge.SetActive(false);
            }
        } else if (sender == BttnAdventureBook) {
            Debug.Log("[MainMenuUI] Open AdventureBook");
            InGameMenuController.Current.Next(MenuPageType.AdventureBook, null);
        } else {
			Debug.Log("[MainMenuUI] Unknown button");
		}
	}

    public override void OnOpen( UIPageArgument arg )
    {
        base.OnOpen(arg);
        // The `as` cast gives null both for a null argument and for any other argument type. Both
        // cases take the else branch, which enables every button just like ShowAllOptions.
        MainMenuUIPageArgument args = arg as MainMenuUIPageArgument;
        if (args != null) {
            mOpeningPurpose = args.OpeningPurpose;
            switch (mOpeningPurpose) {
                case Purpose.ShowAllOptions:
                    EnableButton (BttnCashStore);
                    EnableButton (BttnMaintenance);
                    EnableButton (BttnCargo);
                    EnableButton (BttnCrew);
                    EnableButton (BttnCustomiseModule);
                    EnableButton (BttnBank);
                    EnableButton (BttnReinforcement);
                    EnableButton (BttnAdventureBook);
                    break;
                case Purpose.ShowJustSettingsAndExit:
                    DisableButton (BttnCashStore);
                    DisableButton (BttnMaintenance);
                    DisableButton (BttnCargo);
                    DisableButton (BttnCrew);
                    DisableButton (BttnCustomiseModule);
                    DisableButton (BttnBank);
                    DisableButton (BttnReinforcement);
                    DisableButton (BttnAdventureBook);
                    break;
            }
        } else {
            EnableButton (BttnCashStore);
            EnableButton (BttnMaintenance);
            EnableButton (BttnCargo);
            EnableButton (BttnCrew);
            EnableButton (BttnCustomiseModule);
            EnableButton (BttnBank);
            EnableButton (BttnReinforcement);
            EnableButton (BttnAdventureBook);
        }

        // The order matters because each later step can only disable buttons. Purpose-based
        // enabling comes first, then the unlock checks, then the maintenance check.
        // BttnReinforcement has no unlock check, so it keeps the state the purpose gave it.
        ValidateEachButtons();

        // The null check on Team must come before reading ReferenceGuid. With no team, the
        // maintenance rule is skipped.
        if (Game.Current.Team != null && BellaRo.MaintenanceManager.Current.IsTeamInMaintenance (Game.Current.Team.ReferenceGuid)) 
        {
            DisableButton (BttnCargo);
            DisableButton (BttnCrew);
            DisableButton (BttnCustomiseModule);
        }

        // The shop "new" flag is cleared when the cash store is opened, so a pending notice is
        // shown by the refresh below.
        // Subscribed on every open and removed in OnClose; each open needs a matching close or the
        // handler runs more than once per notification.
        AdventureBookManager.Instance.OnNotificationChanged += OnAdventureBookNotificationChanged;

        // Runs last because it reads the final enabled flags of the buttons.
        _RefreshBadges_();
    }

    public override void OnClose ()
    {
        base.OnClose ();
        // Balances the += in OnOpen, so a closed page no longer refreshes its badges on adventure
        // book notifications.
        AdventureBookManager.Instance.OnNotificationChanged -= OnAdventureBookNotificationChanged;
    }

    void OnAdventureBookNotificationChanged()
    {
        _RefreshBadges_();
    }

    /// <summary>
    /// Passed as RefreshCrewBadgesCallback to the crew management and Gajapong page arguments.
    /// Unlike _RefreshBadges_, it follows the persisted flag without checking whether BttnCrew is
    /// enabled.
    /// </summary>
    void OnRefreshCrewManamentBadge()
    {
        if(PlayerPrefsWrapper.ShowNewCrewBadge) {
            NewCrewBadge.SetActive(true);
        } else {
            NewCrewBadge.SetActive(false);
        }
    }

    /// <summary>
    /// Adds up the notification counts of all keys. For example, keys holding 2 and 3 give a badge
    /// number of 5. The number is set even when the badge ends up hidden, which happens when the
    /// total is 0 or the adventure book button is disabled.
    /// </summary>
    void _RefreshBadges_()
    {
        int totalNoti = 0;
        string[] notiKeys = AdventureBookManager.Instance.GetAllNotificationKeys();
        foreach (string key in notiKeys) {
            totalNoti += AdventureBookManager.Instance.GetNotificationNumberByKey(key);
        }

        BadgeAdventureBook.SetBadgeNumber(totalNoti);
        if (totalNoti > 0 && BttnAdventureBook.enabled) {
            BadgeAdventureBook.Show(true);
        } else {
            BadgeAdventureBook.Hide(false);
        }

        // Each "new" badge follows its persisted flag but stays hidden while its button is
        // disabled.
        if(PlayerPrefsWrapper.ShowNewCrewBadge && BttnCrew.enabled) {
            NewCrewBadge.SetActive(true);
        } else {
            NewCrewBadge.SetActive(false);
        }

        if(PlayerPrefsWrapper.ShowNewGachaponBadge && BttnReinforcement.enabled) {
            NewGachaponBadge.SetActive(true);
        } else {
            NewGachaponBadge.SetActive(false);
        }

        if(PlayerPrefsWrapper.ShowNewShopBadge && BttnCashStore.enabled) {
            NewShopBadge.SetActive(true);
        } else {
            NewShopBadge.SetActive(false);
        }
    }

    public override void OnBeforeNavigate( MenuPageType toPage )
    {
        base.OnBeforeNavigate(toPage);
        // Re-allows back-key events on the navigation panel before this page is left.
        InGameMenuController.Current.NavigationPanel.AllowReceiveEventFromWP8BackKey();
    }

    /// <summary>
    /// Only disables buttons, never enables them, so callers must enable buttons before calling it.
    /// Each profile menu without its unlock flag is disabled, and the adventure book is disabled
    /// when the game reports it unavailable.
    /// </summary>
    void ValidateEachButtons()
    {
        if (!Game.Current.CurrentPlayerProfile.IsUnlockBankMenu) {
            DisableButton(BttnBank);
        }

        if (!Game.Current.CurrentPlayerProfile.IsUnlockCargoMenu) {
            DisableButton(BttnCargo);
        }

        if (!Game.Current.CurrentPlayerProfile.IsUnlockCashStoreMenu) {
            DisableButton(BttnCashStore);
        }

        if (!Game.Current.CurrentPlayerProfile.IsUnlockCrewManagementMenu) {
            DisableButton(BttnCrew);
        }

        if (!Game.Current.CurrentPlayerProfile.IsUnlockModuleInstallMenu) {
            DisableButton(BttnCustomiseModule);
        }

        if (!Game.Current.CurrentPlayerProfile.IsUnlockMaintenanceMenu) {
            DisableButton(BttnMaintenance);
        }

        if (!Game.Current.IsAdventureBookAvailable()) {
            DisableButton(BttnAdventureBook);
        }
    }

    public override void OnNavigateBackTo(UIPageNavigateBackArgument arg)
    {
        base.OnNavigateBackTo (arg);
        // When returning to this page, a team in maintenance gets cargo, crew and module disabled.
        // Otherwise those three are re-enabled, but only when the page was opened with
        // ShowAllOptions. With no team, these three keep their current state. The other buttons
        // are left as they were before the unlock checks run again.
        if (Game.Current.Team != null)
        {
            if (BellaRo.MaintenanceManager.Current.IsTeamInMaintenance (Game.Current.Team.ReferenceGuid)) 
            {
                DisableButton (BttnCargo);
                DisableButton (BttnCrew);
                DisableButton (BttnCustomiseModule);
            } 
            else if (mOpeningPurpose == Purpose.ShowAllOptions)
            {
                EnableButton (BttnCargo);
                EnableButton (BttnCrew);
                EnableButton (BttnCustomiseModule);
            }
        }

        ValidateEachButtons();

        _RefreshBadges_();
    }

	/// <summary>
	/// Public access to the button fields through the enum. Each listed value maps to exactly one
	/// field.
	/// </summary>
	public void EnableButton( MainMenuButton button )
	{
		switch(button)
		{
        case MainMenuButton.AdventureBook:
            EnableButton(BttnAdventureBook);
            break;
		case MainMenuButton.CashStore:
			EnableButton(BttnCashStore);
			break;
		case MainMenuButton.Maintenance:
			EnableButton(BttnMaintenance );
			break;
		case MainMenuButton.Cargo:
			EnableButton(BttnCargo);
			break;
		case MainMenuButton.Crew:
			EnableButton(BttnCrew);
			break;
		case MainMenuButton.ModuleInstall:
			EnableButton(BttnCustomiseModule);
			break;
		case MainMenuButton.Bank:
			EnableButton(BttnBank);
			break;
		case MainMenuButton.Reinforcement:
            EnableButton(BttnReinforcement);
			break;
		}
	}

	public void DisableButton( MainMenuButton button )
	{
		switch(button)
		{
        case MainMenuButton.AdventureBook:
            DisableButton(BttnAdventureBook);
            break;
		case MainMenuButton.CashStore:
			DisableButton(BttnCashStore);
			break;
		case MainMenuButton.Maintenance:
			DisableButton(BttnMaintenance );
			break;
		case MainMenuButton.Cargo:
			DisableButton(BttnCargo);
			break;
		case MainMenuButton.Crew:
			DisableButton(BttnCrew);
			break;
		case MainMenuButton.ModuleInstall:
			DisableButton(BttnCustomiseModule);
			break;
		case MainMenuButton.Bank:
			DisableButton(BttnBank);
			break;
		case MainMenuButton.Reinforcement:
            DisableButton(BttnReinforcement);
			break;
		}
	}

	/// <summary>
	/// Sets two flags. The component's enabled flag is the one _RefreshBadges_ reads, and
	/// UIButton.isEnabled is NGUI's interactive state. A UIButton must sit on the same GameObject,
	/// because GetComponent returns null otherwise.
	/// </summary>
	void EnableButton( NGUIButtonEvent button )
	{
		button.enabled = true;
		button.GetComponent<UIButton>().isEnabled = true;
	}

	void DisableButton( NGUIButtonEvent button )
	{
		button.enabled = false;
		button.GetComponent<UIButton>().isEnabled = false;
	}

	/// <summary>
	/// Enables the maintenance button directly, skipping the unlock check in ValidateEachButtons.
	/// </summary>
	public void ForceEnableMaintenanceButton()
	{
        Debug.Log("Force Enable MaintenanceButton");	
		EnableButton(BttnMaintenance);
	}
    
    void OnConfirmExitGame( ConfirmDialogUI.ConfirmDialogResult result )
    {
        // The application quits only when the dialog answer is true.
        if (result.Answer) {
            Application.Quit();
        }
    }

    public override void FrameUpdate (float deltaTime)
    {
        base.FrameUpdate (deltaTime);
        // A back-key press while no confirm dialog is showing is turned into a simulated click on
        // the adventure book button. That click goes through HandleMainMenuButtonOnClicked like a
        // real one.
        if(InputWrapper.IsWP8BackButtonPress(1)) {
            if(!ConfirmDialogUI.IsShowing()) {
                BttnAdventureBook.SimulateClickEvent(false);
            }
        }
    }
}
