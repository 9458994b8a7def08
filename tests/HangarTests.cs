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
		Scenes.LoadScene("TitleScene");
		Host.Step();
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();
		Scenes.LoadScene("Battle");
		Host.Wait(3);
		ConfirmDialogUI.GetConfirmButton().InputLayer = ConfirmDialogUI.GetCancelButton().InputLayer = Settings.INPUT_LAYER_DIALOG;
		Profile.IsUnlockHangar = Profile.IsUnlockStarGate = true;
	}

	static PlayerProfile Profile { get { return Game.Current.CurrentPlayerProfile; } }

	static void Click(Component button)
	{
		Program.Click(button.gameObject);
		Host.Wait(0.6f);
	}

	// Travels to the galaxy's planet of that type and presses its button (HANGAR, STAR GATE).
	static T ArriveAndOpen<T>(int planetType) where T : UIPage
	{
		Beacon beacon = GalaxyController.Current.Galaxy.Grids[0].GetAllPlanetTypeBeacons().First(b => b.GetPlanetType() == planetType);
		Battle.Current.ChangeToBattleSceneAndDoWarpingPlayerShip(Profile.Sector, Profile.Galaxy, beacon);
		Host.Wait(10);
		Click(BattleUI.Current.BttnShopOrHangar);
		Host.Wait(1);
		return Assert.IsType<T>(InGameMenuController.Current.CurrentPage);
	}

	// A second ship in the hangar, one of the store's.
	static Team AddStoreShip(int index)
	{
		ShipStore.Current.Load();
		Team team = new Team();
		ShipStore.Current.LoadTeam(team, ShipStore.Current.GetTeamGuidAt(index));
		Hangar.Current.IncreaseShipSlots(1);
		Hangar.Current.AddNewTeam(team);
		Hangar.Current.Save();
		return team;
	}

	[Fact]
	public void UseThisShipFliesTheChosenShip()
	{
		Team bought = AddStoreShip(0);
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnUseThisShip);
		Assert.Equal(bought.ReferenceGuid, Hangar.Current.GetTeamGuids(0));
		Assert.Equal(bought.Ship.ShipName, Game.Current.Team.Ship.ShipName);
	}

	[Fact]
	public void SellingAShipPaysForItAndMovesItsCrewToTheHangar()
	{
		Team bought = AddStoreShip(0);
		int gold = Profile.Gold, crews = Hangar.Current.NumberOfTotalCrews;
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnSell);
		Click(ConfirmDialogUI.GetConfirmButton());
		Click(ConfirmDialogUI.GetConfirmButton());
		Assert.Equal(1, Hangar.Current.NumberOfTotalTeams);
		Assert.Equal(gold + bought.Ship.GetSellingPriceInGoldUnit(true, true), Profile.Gold);
		Assert.Equal(crews + bought.CrewsOnBoard.Count, Hangar.Current.NumberOfTotalCrews);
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
		Assert.Equal(100, Profile.Gem);
	}

	[Fact]
	public void ShipStoreSellsAnUnlockedShipIntoTheHangar()
	{
		ShipStore.Current.UnLockStoreShipByName("Swift");
		Hangar.Current.IncreaseShipSlots(1);
		Profile.EarnGold(5000 - Profile.Gold);
		HangarShipMngUIPage page = ArriveAndOpen<HangarShipMngUIPage>(Settings.PLANET_HANGAR);
		Click(page.BttnMoveRight);
		Click(page.BttnBuyShip);
		ShipStoreUIPage store = Assert.IsType<ShipStoreUIPage>(InGameMenuController.Current.CurrentPage);
		Click(store.BttnBuyShip);
		Click(ConfirmDialogUI.GetConfirmButton());
		Host.Wait(1);
		Assert.Same(page, InGameMenuController.Current.CurrentPage);
		Assert.Equal(2, Hangar.Current.NumberOfTotalTeams);
		Assert.Equal(2000, Profile.Gold);
	}

	[Fact]
	public void StarGateJumpsToTheChosenSectorsStarGate()
	{
		StarGateUIPage page = ArriveAndOpen<StarGateUIPage>(Settings.PLANET_STARGATE);
		Click(page.BttnSectors[1]);
		Click(page.BttnGo);
		Host.Wait(10);
		Assert.Equal(2, Profile.Sector);
		Assert.Equal(1, Profile.Galaxy);
		Assert.Equal(Settings.PLANET_STARGATE, Profile.CurrentBeacon.GetPlanetType());
	}
}
