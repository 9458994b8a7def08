/*
 * Every test gets its own fixture from the constructor: a new game, the battle scene, the first
 * tutorial played, and the hangar and star gate unlocked in the profile. Tests drive the UI as a
 * player would. ArriveAndOpen warps the ship to a planet of a given type and presses its button,
 * and Click and Drag wait after each action before the test reads state. Results are read from
 * static singletons (the profile through Game.Current, Hangar.Current, ShipStore.Current and the
 * in-game menu's current page). Saved results are checked by loading a team from the hangar by its
 * guid into a new Team.
 */
using System;
using System.Linq;
using BellaRo;
using UnityEngine;
using Scenes = UnityEngine.SceneManagement.SceneManager;
using Xunit;

/// <summary>
/// The hangar's and the star gate's pages, opened with the planet's button as the player arrives there.
/// </summary>
public class HangarTests : EngineTest
{
	// The new game's battle scene, with the hangar and the star gate the story opens (script commands 502, 505).
	public HangarTests()
	{
		LoadNewGame();
		Scenes.LoadScene("Battle");
		Host.Wait(3);
		PlayTheFirstTutorial();
		// Both dialog buttons are put on the dialog input layer before any test clicks them.
		ConfirmDialogUI.GetConfirmButton().InputLayer = ConfirmDialogUI.GetCancelButton().InputLayer = Settings.INPUT_LAYER_DIALOG;
		Profile.IsUnlockHangar = Profile.IsUnlockStarGate = true;
	}

	static PlayerProfile Profile { get { return Game.Current.CurrentPlayerProfile; } }

	static void Click(Component button)
	{
		Program.Click(button.gameObject);
		// Each click is followed by 0.6 seconds of host time, so the page has reacted before the
		// next step or assertion.
		Host.Wait(0.6f);
	}

	// The player's drag of a cell onto a table.
	static void Drag(Component item, Component table)
	{
		Program.Drag(item.gameObject, table.gameObject);
		Host.Wait(1);
	}

	// The filled cells of a drag-and-drop table.
	static DragDropItemController[] Cells(DragDropTableViewController table)
	{
		// A cell counts only if it belongs to the table, holds data and is active in the
		// hierarchy, so empty or hidden cells are skipped. The order of the result is whatever
		// FindObjectsOfType returns.
		return UnityEngine.Object.FindObjectsOfType<DragDropItemController>().Where(cell => cell.table == table && cell.data != null && cell.gameObject.activeInHierarchy).ToArray();
	}

	// Travels to the galaxy's planet of that type and presses its button (HANGAR, STAR GATE).
	static T ArriveAndOpen<T>(int planetType) where T : UIPage
	{
		// First throws if the first grid has no planet of that type. The ten-second wait covers
		// the warp before the button is pressed.
		Beacon beacon = GalaxyController.Current.Galaxy.Grids[0].GetAllPlanetTypeBeacons().First(b => b.GetPlanetType() == planetType);
		Battle.Current.ChangeToBattleSceneAndDoWarpingPlayerShip(Profile.Sector, Profile.Galaxy, beacon);
		Host.Wait(10);
		Click(BattleUI.Current.BttnShopOrHangar);
		Host.Wait(1);
		// IsType fails the test unless the open page has the requested type, and then returns it
		// cast to that type.
		return Assert.IsType<T>(InGameMenuController.Current.CurrentPage);
	}

	// The ship store from the hangar's free ship slot, the blueprint unlocked and 5000 gold to spend.
	static ShipStoreUIPage OpenShipStore(string blueprint)
	{
		ShipStore.Current.UnLockStoreShipByName(blueprint);
		Hangar.Current.IncreaseShipSlots(1);
		// EarnGold tops the gold up to exactly 5000; with 1200 gold it earns 3800.
		Profile.EarnGold(5000 - Profile.Gold);
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		// Moving right from the flown ship reaches the free slot that the extra ship slot made,
		// where the buy-ship button leads to the store.
		Click(page.BttnMoveRight);
		Click(page.BttnBuyShip);
		return Assert.IsType<ShipStoreUIPage>(InGameMenuController.Current.CurrentPage);
	}

	// The page that a button of the hangar's ship page opens, the flown ship shown.
	static T OpenFromHangar<T>(Func<HangarShipMngUIPage, Component> button) where T : UIPage
	{
		Click(button(ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR)));
		return Assert.IsType<T>(InGameMenuController.Current.CurrentPage);
	}

	// A second ship in the hangar, one of the store's.
	static Team AddStoreShip(bool damaged = false)
	{
		ShipStore.Current.Load();
		Team team = new Team();
		ShipStore.Current.LoadTeam(team, ShipStore.Current.GetTeamGuidAt(0));
		// A damaged ship gets 5 points of hull damage. The extra slot is added before the team,
		// and the hangar is saved so that later LoadTeam calls by guid find it.
		team.Ship.HealthDamages = (byte)(damaged ? 5 : 0);
		Hangar.Current.IncreaseShipSlots(1);
		Hangar.Current.AddNewTeam(team);
		Hangar.Current.Save();
		return team;
	}

	[Fact]
	public void UseThisShipFliesTheChosenShip()
	{
		Team bought = AddStoreShip();
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnUseThisShip);
		// Index 0 of the hangar's team guids is the flown team, so after "use this ship" it must
		// be the bought one.
		Assert.Equal(bought.ReferenceGuid, Hangar.Current.GetTeamGuids(0));
		Assert.Equal(bought.Ship.ShipName, Game.Current.Team.Ship.ShipName);
	}

	// The tutorial's move of every crew member to the chosen ship, the hangar's crew slots full.
	[Fact]
	public void TransferringAllCrewKeepsThoseNoSlotTakesAboard()
	{
		Team team = Game.Current.Team, bought = AddStoreShip();
		CrewData lynx = CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey("Lynx01");
		while (team.CrewsOnBoard.Count < team.Ship.CrewSlot) Game.Current.CreateAndAddCrewFromCrewData(lynx, team);
		// Every crew member must be somewhere after the transfer. With 4 on the old ship and 2 on
		// the bought one, the old ship's saved crew, the flown crew and the hangar's crew must add
		// up to 6.
		int crews = team.CrewsOnBoard.Count + bought.CrewsOnBoard.Count;
		Guid old = Hangar.Current.GetTeamGuids(0);
		// Setting the hangar's crew slots to its current crew count leaves it no free slot.
		Hangar.Current.CrewSlots = Hangar.Current.NumberOfTotalCrews;
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		page.TransferAllCrewToNewTeam();
		Team saved = new Team();
		Hangar.Current.LoadTeam(saved, old);
		Assert.Equal(crews, saved.CrewsOnBoard.Count + Game.Current.Team.CrewsOnBoard.Count + Hangar.Current.NumberOfTotalCrews);
		Assert.Equal(Hangar.Current.CrewSlots, Hangar.Current.NumberOfTotalCrews);
	}

	[Fact]
	public void SellingAShipPaysForItAndMovesItsCrewToTheHangar()
	{
		Team bought = AddStoreShip();
		int gold = Profile.Gold, crews = Hangar.Current.NumberOfTotalCrews;
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnSell);
		// Selling takes two confirmations.
		Click(ConfirmDialogUI.GetConfirmButton());
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(1, Hangar.Current.NumberOfTotalTeams);
		// The ship is paid at its selling price in gold with both flags set, and its crew must all
		// go to the hangar.
		Assert.Equal(gold + bought.Ship.GetSellingPriceInGoldUnit(true, true), Profile.Gold);
		Assert.Equal(crews + bought.CrewsOnBoard.Count, Hangar.Current.NumberOfTotalCrews);
	}

	[Fact]
	public void MaintenanceRepairsTheChosenShip()
	{
		Profile.EarnGold(1000 - Profile.Gold);
		Team bought = AddStoreShip(damaged: true);
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnMaintenance);
		MaintenanceUIPage maintenance = Assert.IsType<MaintenanceUIPage>(InGameMenuController.Current.CurrentPage);
		Click(maintenance.BttnMaintenanceHull);
		Click(ConfirmDialogUI.GetConfirmButton());
		// 1000 gold before the hull repair and 400 after means this repair costs 600.
		Assert.Equal(400, Profile.Gold);
		Team saved = new Team();
		Hangar.Current.LoadTeam(saved, bought.ReferenceGuid);
		Assert.Equal(0, saved.Ship.HealthDamages);
	}

	[Fact]
	public void ShipSlotIsBoughtForGems()
	{
		Profile.EarnGem(600 - Profile.Gem);
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnBuySlot);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(2, Hangar.Current.ShipSlots);
		// 600 gems before and 100 after means a ship slot costs 500 gems; the shortage test
		// further down relies on this.
		Assert.Equal(100, Profile.Gem);
	}

	[Fact]
	public void ShipStoreSellsAnUnlockedShipIntoTheHangar()
	{
		Click(OpenShipStore("Swift").BttnBuyShip);
		Click(ConfirmDialogUI.GetConfirmButton());
		Host.Wait(1);
		Assert.IsType<HangarShipMngUIPage>(InGameMenuController.Current.CurrentPage);
		Assert.Equal(2, Hangar.Current.NumberOfTotalTeams);
		// 5000 gold before and 2000 after means the Swift costs 3000. After the purchase the menu
		// must return to the hangar's ship page.
		Assert.Equal(2000, Profile.Gold);
	}

	[Fact]
	public void CrewTransferMovesCrewToTheHangar()
	{
		int crews = Game.Current.Team.CrewsOnBoard.Count;
		CrewTransferUIPage page = OpenFromHangar<CrewTransferUIPage>(ship => ship.BttnCrewTransfer);
		Drag(Cells(page.shipTable)[0], page.hangarTable);
		// The hangar crew count changes at once when the cell is dragged. The flown team's saved
		// crew is checked only after the page has been left.
		Assert.Equal(1, Hangar.Current.NumberOfTotalCrews);
		InGameMenuController.Current.Back(null);
		Host.Wait(1);
		Team saved = new Team();
		Hangar.Current.LoadTeam(saved, Hangar.Current.GetTeamGuids(0));
		Assert.Equal(crews - 1, saved.CrewsOnBoard.Count);
	}

	[Fact]
	public void CrewTransferKeepsAMoveToTheHangarWhenItsSlotsAreBought()
	{
		int crews = Game.Current.Team.CrewsOnBoard.Count;
		CrewTransferUIPage page = OpenFromHangar<CrewTransferUIPage>(ship => ship.BttnCrewTransfer);
		Drag(Cells(page.shipTable)[0], page.hangarTable);
		// What the cash store does once a hangar crew slot is bought.
		Hangar.Current.IncreaseCrewSlot(1);
		// Buying a crew slot while the page is open, then refreshing it, must not bring the moved
		// crew member back to the ship.
		page.Refresh();
		Assert.Equal(crews - 1, Cells(page.shipTable).Length);
		InGameMenuController.Current.Back(null);
		Host.Wait(1);
		Team saved = new Team();
		Hangar.Current.LoadTeam(saved, Hangar.Current.GetTeamGuids(0));
		Assert.Equal(crews - 1, saved.CrewsOnBoard.Count);
		Assert.Equal(1, Hangar.Current.NumberOfTotalCrews);
	}

	[Fact]
	public void CrewTransferSellsTheSelectedCrew()
	{
		int crews = Game.Current.Team.CrewsOnBoard.Count, gold = Profile.Gold;
		CrewTransferUIPage page = OpenFromHangar<CrewTransferUIPage>(ship => ship.BttnCrewTransfer);
		DragDropItemController crew = Cells(page.shipTable)[0];
		Click(crew);
		Click(page.dismissButton);
		Click(ConfirmDialogUI.GetConfirmButton());
		// The crew data is read from the cell clicked before the dismissal. The gold must rise by
		// that crew member's redemption price.
		Assert.Equal(gold + ((CrewData)crew.data).RedemptionPrice, Profile.Gold);
		InGameMenuController.Current.Back(null);
		Host.Wait(1);
		// Two Backs leave the transfer page and then the hangar page, and only then is the flown
		// team's crew count checked.
		InGameMenuController.Current.Back(null);
		Host.Wait(1);
		Assert.Equal(crews - 1, Game.Current.Team.CrewsOnBoard.Count);
	}

	[Fact]
	public void CrewTransferKeepsCrewWithinTheSlots()
	{
		Team team = Game.Current.Team;
		CrewData lynx = CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey("Lynx01");
		while (team.CrewsOnBoard.Count < team.Ship.CrewSlot) Game.Current.CreateAndAddCrewFromCrewData(lynx, team);
		// The ship is filled to its crew slots and the hangar holds one crew member in its single
		// slot. Both drags must therefore leave each side at its limit.
		Hangar.Current.AddCrewData(lynx);
		Hangar.Current.CrewSlots = 1;
		CrewTransferUIPage page = OpenFromHangar<CrewTransferUIPage>(ship => ship.BttnCrewTransfer);
		Drag(Cells(page.hangarTable)[0], page.shipTable);
		Drag(Cells(page.shipTable)[0], page.hangarTable);
		Assert.Equal(1, Hangar.Current.NumberOfTotalCrews);
		Assert.Equal(team.Ship.CrewSlot, Cells(page.shipTable).Length);
	}

	[Fact]
	public void HangarCargoMovesAModuleToTheHangarAndSellsIt()
	{
		ModuleItem module = ModuleItemDB.CachedAllModuleItemsDB.GetModuleItemAtIndex(0);
		Game.Current.Team.Ship.Cargo.AddItem(module);
		int gold = Profile.Gold;
		HangarCargoMngUIPage page = OpenFromHangar<HangarCargoMngUIPage>(ship => ship.BttnHangarCargo);
		// Single fails unless the ship's cargo shows exactly one filled cell, the module just
		// added.
		Drag(Cells(page.shipTable).Single(), page.hangarTable);
		Assert.Equal(1, Hangar.Current.Cargo.GetNumberOfTotalItems());
		Click(page.sellButton);
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(0, Hangar.Current.Cargo.GetNumberOfTotalItems());
		// After the move and the sale, the hangar cargo is empty and the gold has risen by the
		// module's redemption price.
		Assert.Equal(gold + module.RedemptionPrice, Profile.Gold);
	}

	[Fact]
	public void StarGateJumpsToTheChosenSectorsStarGate()
	{
		StarGateUIPage page = ArriveAndOpen<StarGateUIPage>(Settings.PLANET_STARGATE);
		// The button at index 1 is the second sector. The jump must land in sector 2, galaxy 1, on
		// a star gate planet.
		Click(page.BttnSectors[1]);
		Click(page.BttnGo);
		Host.Wait(10);
		Assert.Equal(2, Profile.Sector);
		Assert.Equal(1, Profile.Galaxy);
		Assert.Equal(Settings.PLANET_STARGATE, Profile.CurrentBeacon.GetPlanetType());
	}

	[Fact]
	public void ShipSlotIsRefusedBelowItsPriceInGems()
	{
		// Paying all gems and earning 499 leaves one short of the 500 a slot costs. No confirm
		// dialog may open, and neither the slots nor the gems may change.
		Profile.PayGem(Profile.Gem);
		Profile.EarnGem(499);
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnBuySlot);
		Assert.False(ConfirmDialogUI.Instance.gameObject.activeSelf);
		Assert.Equal(1, Hangar.Current.ShipSlots);
		Assert.Equal(499, Profile.Gem);
	}

	// The ship store's pages are the unlocked blueprints only; each ship is paid in its own currency, and refused short of it.
	[Fact]
	public void ShipStoreShowsUnlockedBlueprintsAndChargesEachInItsCurrency()
	{
		// With 99 gems the Comet, the only unlocked blueprint (shown as "1/1"), cannot be bought
		// and no dialog opens. After one more gem the purchase leaves 0 gems and the 5000 gold
		// untouched, so the Comet costs 100 gems.
		Profile.PayGem(Profile.Gem);
		Profile.EarnGem(99);
		ShipStoreUIPage store = OpenShipStore("Comet");
		Assert.Equal("Comet", store.LblShipName.text);
		Assert.Equal("1/1", store.LblShipNumber.text);
		Click(store.BttnBuyShip);
		Assert.False(ConfirmDialogUI.Instance.gameObject.activeSelf);

		InGameMenuController.Current.Back(null);
		Host.Wait(1);
		Profile.EarnGem(1);
		Click(((HangarShipMngUIPage)InGameMenuController.Current.CurrentPage).BttnBuyShip);
		// The store object from the first opening is clicked again, so this step relies on the
		// menu showing that same page when it is reopened.
		Click(store.BttnBuyShip);
		Click(ConfirmDialogUI.GetConfirmButton());
		Host.Wait(1);
		Assert.Equal(2, Hangar.Current.NumberOfTotalTeams);
		Assert.Equal(0, Profile.Gem);
		Assert.Equal(5000, Profile.Gold);
	}

	[Fact]
	public void SellingAShipIsRefusedWhenTheHangarCannotTakeItsCrew()
	{
		Team bought = AddStoreShip();
		int gold = Profile.Gold;
		// The hangar gets one crew slot fewer than the bought ship's crew needs; a crew of 0 would
		// make this -1.
		Hangar.Current.CrewSlots = bought.CrewsOnBoard.Count - 1;
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnSell);
		Click(ConfirmDialogUI.GetConfirmButton());
		Click(ConfirmDialogUI.GetConfirmButton());
		// After the two confirmations, the cancel button closes the dialog that follows. The ship,
		// the hangar's crew and the gold must all stay as they were.
		Click(ConfirmDialogUI.GetCancelButton());
		Assert.Equal(2, Hangar.Current.NumberOfTotalTeams);
		Assert.Equal(0, Hangar.Current.NumberOfTotalCrews);
		Assert.Equal(gold, Profile.Gold);
	}

	[Fact]
	public void StarGateKeepsALockedSectorShut()
	{
		StarGateUIPage page = ArriveAndOpen<StarGateUIPage>(Settings.PLANET_STARGATE);
		// The button at index 2 is the third sector, which is locked, so the jump must leave the
		// player in sector 1.
		Click(page.BttnSectors[2]);
		Click(page.BttnGo);
		Host.Wait(10);
		Assert.Equal(1, Profile.Sector);
	}
}
