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
		Scenes.LoadScene("TitleScene");
		Host.Step();
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();
		Scenes.LoadScene("Battle");
		Host.Wait(3);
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

	// A new game: the first mission (the captain pays the pirates off) unlocks the menus, and once it ends the HUD menu button opens them all.
	[Fact]
	public void FirstMissionUnlocksTheMenusThatTheHudMenuOpens()
	{
		Profile.IsUnlockBankMenu = Profile.IsUnlockCargoMenu = Profile.IsUnlockCrewManagementMenu = false;
		Profile.IsUnlockMaintenanceMenu = Profile.IsUnlockModuleInstallMenu = Profile.IsUnlockCashStoreMenu = false;
		Profile.EarnGold(5000 - Profile.Gold);
		TapScreen();
		Click(Program.Find("Choices2").transform);
		Host.Wait(1);
		TapScreen();
		Host.Wait(1);
		Click(BattleUI.Current.MenuSprite);
		Host.Wait(1);
		MainMenuUIPage menu = Assert.IsType<MainMenuUIPage>(InGameMenuController.Current.CurrentPage);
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
		Click(OpenMainMenu().BttnCrew);
		CrewManagementUIPage page = Assert.IsType<CrewManagementUIPage>(InGameMenuController.Current.CurrentPage);
		Click(page.BttnDismiss);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(crews - 1, team.CrewsOnBoard.Count);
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
}
