using System;
using System.Linq;
using BellaRo;
using UnityEngine;
using Scenes = UnityEngine.SceneManagement.SceneManager;
using Xunit;

/// <summary>
/// The in-game menu pages, opened in the battle scene as the player opens them and worked by their own buttons.
/// </summary>
public class MenuTests : EngineTest
{
	// The new game's battle scene: the title brings the persistent objects, the save is loaded as the preparation scene does.
	public MenuTests()
	{
		LoadNewGame();
		Scenes.LoadScene("Battle");
		Host.Wait(3);
		PlayTheFirstTutorial();
		// The confirmation dialog's buttons are on the dialog layer in its prefab, the one layer Show leaves on.
		ConfirmDialogUI.GetConfirmButton().InputLayer = ConfirmDialogUI.GetCancelButton().InputLayer = Settings.INPUT_LAYER_DIALOG;
		// The menus the story unlocks (script commands 511-516).
		Profile.IsUnlockBankMenu = Profile.IsUnlockCargoMenu = Profile.IsUnlockCrewManagementMenu = true;
		Profile.IsUnlockMaintenanceMenu = Profile.IsUnlockModuleInstallMenu = Profile.IsUnlockCashStoreMenu = true;
	}

	static PlayerProfile Profile { get { return Game.Current.CurrentPlayerProfile; } }

	static T Open<T>(UIPage.MenuPageType type, UIPageArgument arg) where T : UIPage
	{
		InGameMenuController.Current.Open(type, arg);
		Host.Wait(1);
		return (T)InGameMenuController.Current.CurrentPage;
	}

	// The main menu as the battle scene opens it outside battle.
	static MainMenuUIPage OpenMainMenu()
	{
		return Open<MainMenuUIPage>(UIPage.MenuPageType.MainMenu, new MainMenuUIPage.MainMenuUIPageArgument { OpeningPurpose = MainMenuUIPage.Purpose.ShowAllOptions });
	}

	// What the player's click does: press, release, click on the button's object, a frame each.
	static void Click(Component button)
	{
		Program.Click(button.gameObject);
		Host.Wait(0.6f);
	}

	// The cargo page's item slots that hold an item.
	static DragDropItemController[] CargoItems()
	{
		return UnityEngine.Object.FindObjectsOfType<DragDropItemController>().Where(item => item.data != null).ToArray();
	}

	static ModuleItem AnyModule()
	{
		return ModuleItemDB.CachedAllModuleItemsDB.QueryAllWeaponItems()[0];
	}

	// A tap on the screen, as to go on past a dialog's text.
	static void TapScreen()
	{
		Host.SetMousePosition(640, 360);
		Host.SetMouseButton(0, true);
		Host.Step();
		Host.SetMouseButton(0, false);
		Host.Wait(1);
	}

	// The new game's first mission ended as a captain with 5000 gold may end it (paying the pirates off), then the HUD menu button.
	static MainMenuUIPage OpenMenuAfterTheFirstMission()
	{
		PayThePiratesOff();
		Click(BattleUI.Current.MenuSprite);
		Host.Wait(1);
		return Assert.IsType<MainMenuUIPage>(InGameMenuController.Current.CurrentPage);
	}

	// A new game: the first mission (the captain pays the pirates off) unlocks the menus, and once it ends the HUD menu button opens them all.
	[Fact]
	public void FirstMissionUnlocksTheMenusThatTheHudMenuOpens()
	{
		Profile.IsUnlockBankMenu = Profile.IsUnlockCargoMenu = Profile.IsUnlockCrewManagementMenu = false;
		Profile.IsUnlockMaintenanceMenu = Profile.IsUnlockModuleInstallMenu = Profile.IsUnlockCashStoreMenu = false;
		MainMenuUIPage menu = OpenMenuAfterTheFirstMission();
		Assert.True(menu.BttnMaintenance.enabled && menu.BttnCargo.enabled && menu.BttnCrew.enabled && menu.BttnCustomiseModule.enabled && menu.BttnCashStore.enabled);
		Click(menu.BttnBank);
		Assert.IsType<BankUIPage>(InGameMenuController.Current.CurrentPage);
	}

	// The HUD menu button in the first mission's battle: the main menu with settings and exit only, settings from its header.
	[Fact]
	public void HudMenuInTheFirstBattleOpensSettings()
	{
		TapScreen();
		Click(Program.Find("Choices0").transform);
		Host.Wait(6);
		Click(BattleUI.Current.MenuSprite);
		Host.Wait(1);
		MainMenuUIPage menu = Assert.IsType<MainMenuUIPage>(InGameMenuController.Current.CurrentPage);
		Assert.False(menu.BttnBank.enabled);
		Click(InGameMenuController.Current.NavigationPanel.BttnSettings);
		SettingsUIPage settings = Assert.IsType<SettingsUIPage>(InGameMenuController.Current.CurrentPage);
		Click(settings.BttnBGMOptionOff);
		Click(settings.BttnSoundEffectOptionOff);
		Click(settings.BttnVibrationOptionOn);
		Assert.True(AudioController.Instance.MuteBgm && AudioController.Instance.MuteSfx && InputWrapper.IsVibrateEnabled);
		Click(settings.BttnAccount);
		Assert.IsType<AccountMngUIPage>(InGameMenuController.Current.CurrentPage);
	}

	[Fact]
	public void ShopRowOpensTheItemDetailThatBuysIt()
	{
		Profile.EarnGold(5000 - Profile.Gold);
		Ship ship = Game.Current.Team.Ship;
		ShopUIPage shop = Open<ShopUIPage>(UIPage.MenuPageType.Shop, new ShopUIPage.ShopUIPageArgument { Beacon = Game.Current.PlayerToken.Beacon, Ship = ship });
		Click(shop.GetItemCellAt(0, 1));
		ItemDetailUIPage detail = Assert.IsType<ItemDetailUIPage>(InGameMenuController.Current.CurrentPage);
		Click(detail.BttnBuyItem);
		Click(ConfirmDialogUI.GetConfirmButton());
		// A module the ship already holds (the starter ship's infirmary) is first asked about: buy another?
		if (InGameMenuController.Current.CurrentPage == detail) Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Same(shop, InGameMenuController.Current.CurrentPage);
		Assert.Equal(1, ship.Cargo.GetNumberOfTotalItems());
		Assert.Equal(5000 - ship.Cargo.GetItemAt(0).Price, Profile.Gold);
	}

	[Fact]
	public void CargoDiscardsTheTouchedItem()
	{
		Ship ship = Game.Current.Team.Ship;
		ship.Cargo.AddItem(AnyModule());
		Click(OpenMainMenu().BttnCargo);
		CargoUIPage page = Assert.IsType<CargoUIPage>(InGameMenuController.Current.CurrentPage);
		Click(CargoItems()[0]);
		Click(page.discardButton);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(0, ship.Cargo.GetNumberOfTotalItems());
	}

	// A reward past the cargo's size, as Battle.CommitReward adds it: closing the reward panel opens the cargo page,
	// which keeps the player until the cargo fits again.
	[Fact]
	public void RewardOverTheCargoForcesTheCargoPage()
	{
		Ship ship = Game.Current.Team.Ship;
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
		Host.Wait(2);
		ship.Cargo.IsAllowExceedItems = true;
		for (int i = 0; i <= ship.Cargo.GetSize(); i++) ship.Cargo.AddItem(AnyModule());
		ship.Cargo.IsAllowExceedItems = false;
		Battle.Current.AddRewardAsModuleItem(AnyModule());
		Battle.Current.FinishReward();
		Host.Wait(3);
		CargoUIPage page = Assert.IsType<CargoUIPage>(InGameMenuController.Current.CurrentPage);
		Assert.False(page.IsAllowBack);
		Click(CargoItems()[0]);
		Click(page.discardButton);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.True(page.IsAllowBack);
		Assert.Equal(ship.Cargo.GetSize(), ship.Cargo.GetNumberOfTotalItems());
		Click(InGameMenuController.Current.NavigationPanel.BttnBack);
		Host.Wait(2);
		Assert.Equal(Battle.SceneMode.Battle, Battle.Current.Mode);
	}

	// New crew past the ship's crew slots, as a mission adds them: the crew page opens to dismiss and keeps the player until they fit.
	[Fact]
	public void CrewOverTheSlotsForcesTheDismissPage()
	{
		Team team = Game.Current.Team;
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
		Host.Wait(2);
		for (int i = team.CrewsOnBoard.Count; i <= team.Ship.CrewSlot; i++)
		{
			CrewData data = new CrewData();
			data.CopyFrom(team.CrewsOnBoard[0].Data);
			Battle.Current.AddNewCrewDataToBeAdded(data);
		}
		Battle.Current.CommitAddingCrew();
		Host.Wait(3);
		CrewManagementUIPage page = Assert.IsType<CrewManagementUIPage>(InGameMenuController.Current.CurrentPage);
		Assert.False(page.IsAllowBack);
		Click(page.BttnDismiss);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.True(page.IsAllowBack);
		Assert.Equal(team.Ship.CrewSlot, team.CrewsOnBoard.Count);
		Click(InGameMenuController.Current.NavigationPanel.BttnBack);
		Host.Wait(2);
		Assert.False(Battle.Current.IsAddingCrewInProgress);
	}

	// A tap at a world point as the given camera shows it.
	static void TapAt(Camera camera, Vector3 world)
	{
		Vector3 point = camera.WorldToScreenPoint(world);
		Host.SetMousePosition(point.x, point.y);
		Host.SetMouseButton(0, true);
		Host.Step();
		Host.SetMouseButton(0, false);
		Host.Wait(1);
	}

	// The install page's module carousel dragged by the player's finger from its middle to a slot's place (170 pixels a slot).
	static void DragCarouselTo(ModuleInstallingUIPage page, int slot)
	{
		Host.SetMousePosition(640 + page.scrollerTransform.localPosition.x, 40);
		Program.Drag(page.scroller.gameObject, 640 - 170 * slot, 40);
		Host.Wait(1);
	}

	// Module install from the HUD menu: a tap on the weapon room, its carousel dragged to the cargo's laser, a tap off the room fits it;
	// the laser it held goes to the cargo, and back on the main menu the team is saved with the new one.
	[Fact]
	public void ModuleInstallFitsACargoModuleIntoARoom()
	{
		Ship ship = Game.Current.Team.Ship;
		WeaponModule weapon = ship.GetComponentsInChildren<WeaponModule>(true)[0];
		string fitted = weapon.ItemName;
		ModuleItem laser = ModuleItemDB.CachedAllModuleItemsDB.QueryAllWeaponItems().First(item => item.Name != fitted);
		ship.Cargo.AddItem(laser);
		MainMenuUIPage menu = OpenMenuAfterTheFirstMission();
		Click(menu.BttnCustomiseModule);
		ModuleInstallingUIPage page = Assert.IsType<ModuleInstallingUIPage>(InGameMenuController.Current.CurrentPage);
		// The room looked at once and left; reopened after it took damage, it offers its fitted laser as it is now.
		TapAt(page.shipCamera, weapon.transform.position + new Vector3(0.5f, 0.3f, 0));
		Click(InGameMenuController.Current.NavigationPanel.BttnBack);
		weapon.HealthDamages = 1;
		Click(menu.BttnCustomiseModule);
		TapAt(page.shipCamera, weapon.transform.position + new Vector3(0.5f, 0.3f, 0));
		// The weapon room's slots: empty, the fitted laser, the cargo's laser.
		DragCarouselTo(page, 2);
		TapAt(page.shipCamera, weapon.transform.position + new Vector3(0.5f, 3f, 0));
		Assert.Equal(fitted, ship.Cargo.GetItemAt(0).Name);
		Assert.Equal(1, ((ModuleItem)ship.Cargo.GetItemAt(0)).Data.HealthDamages);
		Click(InGameMenuController.Current.NavigationPanel.BttnBack);
		Assert.IsType<MainMenuUIPage>(InGameMenuController.Current.CurrentPage);
		Team saved = new Team();
		Hangar.Current.LoadTeam(saved, Game.Current.Team.ReferenceGuid);
		Assert.Equal(laser.Name, saved.Ship.GetComponentsInChildren<WeaponModule>(true)[0].ItemName);
	}

	// A room emptied in the install page takes its module back, each room the page lets the player empty (all but the bridge and the
	// engine): the empty room stands for the room type it was (its empty-room prefab's Style).
	[Fact]
	public void ModuleInstallPutsAModuleBackIntoAnEmptiedRoom()
	{
		Ship ship = Game.Current.Team.Ship;
		Click(OpenMenuAfterTheFirstMission().BttnCustomiseModule);
		ModuleInstallingUIPage page = Assert.IsType<ModuleInstallingUIPage>(InGameMenuController.Current.CurrentPage);
		Func<Vector3, Module> moduleAt = room => ship.GetComponentsInChildren<Module>(true).Single(m => m.transform.position == room);
		foreach (Module module in ship.GetComponentsInChildren<Module>(true).Where(m => m.RoomType != Room.ROOMTYPE_EMPTY && m.RoomType != Settings.ROOM_BRIDGE && m.RoomType != Room.ROOMTYPE_ENGINE))
		{
			string fitted = module.ItemName;
			Vector3 room = module.transform.position;
			TapAt(page.shipCamera, room + new Vector3(0.5f, 0.3f, 0));
			DragCarouselTo(page, 0);
			TapAt(page.shipCamera, room + new Vector3(0.5f, 3f, 0));
			Assert.Equal(Room.ROOMTYPE_EMPTY, moduleAt(room).RoomType);
			// The emptied room's slots: empty, its module now in the cargo.
			TapAt(page.shipCamera, room + new Vector3(0.5f, 0.3f, 0));
			DragCarouselTo(page, 1);
			TapAt(page.shipCamera, room + new Vector3(0.5f, 3f, 0));
			Assert.Equal(fitted, moduleAt(room).ItemName);
			Assert.Equal(0, ship.Cargo.GetNumberOfTotalItems());
		}
	}

	// A room emptied while the cargo is full could not take its module back: the page says so and keeps the player, back included.
	[Fact]
	public void ModuleInstallRefusesToEmptyARoomIntoAFullCargo()
	{
		Ship ship = Game.Current.Team.Ship;
		MainMenuUIPage menu = OpenMenuAfterTheFirstMission();
		while (ship.Cargo.GetNumberOfAvailableSlots() > 0) ship.Cargo.AddItem(AnyModule());
		Click(menu.BttnCustomiseModule);
		ModuleInstallingUIPage page = Assert.IsType<ModuleInstallingUIPage>(InGameMenuController.Current.CurrentPage);
		Vector3 weapon = ship.GetComponentsInChildren<WeaponModule>(true)[0].transform.position;
		TapAt(page.shipCamera, weapon + new Vector3(0.5f, 0.3f, 0));
		DragCarouselTo(page, 0);
		TapAt(page.shipCamera, weapon + new Vector3(0.5f, 3f, 0));
		Assert.Contains("cargo is full", ConfirmDialogUI.Instance.regularMessage.text);
		Click(ConfirmDialogUI.GetConfirmButton());
		Click(InGameMenuController.Current.NavigationPanel.BttnBack);
		Assert.Same(page, InGameMenuController.Current.CurrentPage);
	}

	// A hull and missile job queued for the flown, damaged ship, due after the given time, as earlier builds saved timed jobs;
	// the battle scene then shows it on the HUD.
	static MaintenanceInProgressWidgetController QueueMaintenance(double seconds)
	{
		Team team = Game.Current.Team;
		team.Ship.HealthDamages = 5;
		team.Missiles = 0;
		Hangar.Current.SaveTeam(team, team.ReferenceGuid);
		TeamMaintenanceJob job = MaintenanceManager.Current.CreateNewTeamMaintenanceJob(team.ReferenceGuid, false, true, true, 0, 0);
		job.AppointmentDate = DateTime.Now.AddSeconds(seconds);
		MaintenanceManager.Current.EnqueueMaintenanceJob(job);
		Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
		Host.Wait(2);
		return BattleUI.Current.MaintenanceInProgressWidget;
	}

	static bool Repaired(Team team)
	{
		return team.Ship.HealthDamages == 0 && team.Missiles == team.Ship.MagazineSize && !MaintenanceManager.Current.IsTeamInMaintenance(team.ReferenceGuid);
	}

	[Fact]
	public void QueuedMaintenanceShowsOnTheHudAndFinishesAtItsTime()
	{
		MaintenanceInProgressWidgetController widget = QueueMaintenance(1);
		Assert.True(widget.gameObject.activeInHierarchy);
		Assert.False(Repaired(Game.Current.Team));
		System.Threading.Thread.Sleep(1000);
		Host.Wait(1);
		Assert.True(Repaired(Game.Current.Team));
		Assert.False(widget.gameObject.activeInHierarchy);
	}

	// The HUD widget finishes the job at once: refused without the gems it asks (3 for the hull, 3 for the missiles), else for them,
	// or for watching an advert (no ad service: it counts as watched).
	[Fact]
	public void MaintenanceWidgetFinishesTheJobForGemsOrAnAdvert()
	{
		Team team = Game.Current.Team;
		MaintenanceInProgressWidgetController widget = QueueMaintenance(3600);
		Assert.Equal("6", widget.LblNumberOfGems.text);
		Profile.EarnGem(5 - Profile.Gem);
		Click(widget.BttnPurchaseNow);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.False(Repaired(team));
		Profile.EarnGem(1);
		Click(widget.BttnPurchaseNow);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.True(Repaired(team));
		Assert.Equal(0, Profile.Gem);

		QueueMaintenance(3600);
		Click(widget.BttnWatchAds);
		Assert.True(Repaired(team));
		Assert.False(widget.gameObject.activeInHierarchy);
	}

	// While the flown ship is in maintenance the main menu keeps its cargo, crew and modules shut, and the maintenance page shows the job.
	[Fact]
	public void MaintenanceUnderWayLocksTheShipMenus()
	{
		QueueMaintenance(3600);
		MainMenuUIPage menu = OpenMainMenu();
		Assert.False(menu.BttnCargo.enabled || menu.BttnCrew.enabled || menu.BttnCustomiseModule.enabled);
		Click(menu.BttnMaintenance);
		MaintenanceUIPage page = Assert.IsType<MaintenanceUIPage>(InGameMenuController.Current.CurrentPage);
		Assert.True(page.InProgressMode.activeSelf);
		Click(page.MaintenanceInProgressWidgetController.BttnWatchAds);
		Assert.True(page.OrderingMode.activeSelf);
		Assert.True(Repaired(Game.Current.Team));
	}

	[Fact]
	public void ShopBuysIntoTheCargoAndSellsFromIt()
	{
		Profile.EarnGold(5000 - Profile.Gold);
		Ship ship = Game.Current.Team.Ship;
		int cargo = ship.Cargo.GetNumberOfTotalItems();
		ShopUIPage shop = Open<ShopUIPage>(UIPage.MenuPageType.Shop, new ShopUIPage.ShopUIPageArgument { Beacon = Game.Current.PlayerToken.Beacon, Ship = ship });
		Click(shop.GetItemCellAt(0, 0).button);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(cargo + 1, ship.Cargo.GetNumberOfTotalItems());
		Item item = ship.Cargo.GetItemAt(cargo);
		Assert.Equal(5000 - item.Price, Profile.Gold);

		Click(shop.cargoButton);
		Click(shop.GetItemCellAt(0, cargo).button);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(cargo, ship.Cargo.GetNumberOfTotalItems());
		Assert.Equal(5000 - item.Price + item.RedemptionPrice, Profile.Gold);
	}

	[Fact]
	public void ShopRefusesAnItemThePlayerCannotPay()
	{
		Profile.PayGold(Profile.Gold);
		Ship ship = Game.Current.Team.Ship;
		int cargo = ship.Cargo.GetNumberOfTotalItems();
		ShopUIPage shop = Open<ShopUIPage>(UIPage.MenuPageType.Shop, new ShopUIPage.ShopUIPageArgument { Beacon = Game.Current.PlayerToken.Beacon, Ship = ship });
		Click(shop.GetItemCellAt(0, 0).button);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(cargo, ship.Cargo.GetNumberOfTotalItems());
		Assert.Equal(0, Profile.Gold);
	}

	[Fact]
	public void MainMenuKeepsALockedMenuShut()
	{
		Profile.IsUnlockBankMenu = false;
		MainMenuUIPage menu = OpenMainMenu();
		Click(menu.BttnBank);
		Assert.Same(menu, InGameMenuController.Current.CurrentPage);
	}

	[Fact]
	public void MaintenanceRepairsTheHullForItsPrice()
	{
		Profile.EarnGold(1000 - Profile.Gold);
		Ship ship = Game.Current.Team.Ship;
		ship.HealthDamages = 5;
		Click(OpenMainMenu().BttnMaintenance);
		MaintenanceUIPage maintenance = Assert.IsType<MaintenanceUIPage>(InGameMenuController.Current.CurrentPage);
		Click(maintenance.BttnMaintenanceHull);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(0, ship.HealthDamages);
		Assert.Equal(400, Profile.Gold);
	}

	[Fact]
	public void CrewManagementDismissesTheSelectedCrew()
	{
		Team team = Game.Current.Team;
		int crews = team.CrewsOnBoard.Count;
		Crew second = team.CrewsOnBoard[1];
		Click(OpenMainMenu().BttnCrew);
		CrewManagementUIPage page = Assert.IsType<CrewManagementUIPage>(InGameMenuController.Current.CurrentPage);
		// The second crew's cell, whose first child is its thumbnail, selects that crew.
		Click(page.crewTable.GetComponentsInChildren<DragDropItemController>()[1]);
		Assert.Equal(second.CrewName, page.LblCrewName.text);
		Click(page.BttnDismiss);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(crews - 1, team.CrewsOnBoard.Count);
		Assert.DoesNotContain(second, team.CrewsOnBoard);
	}

	[Fact]
	public void BankExchangesGoldForGems()
	{
		Profile.EarnGold(1000 - Profile.Gold);
		int gems = Profile.Gem;
		MainMenuUIPage menu = OpenMainMenu();
		Click(menu.BttnBank);
		BankUIPage bank = Assert.IsType<BankUIPage>(InGameMenuController.Current.CurrentPage);
		Click(bank.BttnIncreaseGem);
		Click(bank.BttnExchange);
		Assert.Equal(gems + 2, Profile.Gem);
		Assert.Equal(600, Profile.Gold);
	}

	// The star map has a navigation panel of its own: the menu's back button over it closes the menu, not the star map.
	// Closed so, the menu gives the input back: the star map under it closes by its own back button.
	[Fact]
	public void MenuBackOverTheStarMapClosesOnlyTheMenu()
	{
		Battle.Current.OpenStarMap();
		Host.Wait(2);
		OpenMainMenu();
		Click(InGameMenuController.Current.NavigationPanel.BttnBack);
		Host.Wait(2);
		Assert.False(InGameMenuController.Current.NavigationPanel.gameObject.activeSelf);
		Assert.Equal(Battle.SceneMode.StarMap, Battle.Current.Mode);
		Click(StarMapUI.Current.NavigationPanel.BttnBack);
		Host.Wait(2);
		Assert.Equal(Battle.SceneMode.Battle, Battle.Current.Mode);
	}
}
