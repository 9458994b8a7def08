using System.IO;
using System.Reflection;
using BellaRo;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of Game a player reaches: a new game's profile from the initial data, saved back; buying
/// from a beacon shop and selling; enemy tokens on the star map.
/// </summary>
public class GameTests : EngineTest
{
	public GameTests()
	{
		// The game unpacks its initial data once a process; each test has its own save folder.
		typeof(FileManager).GetField("mHasInitialAllData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	// The Game object of the title scene, then the preparation scene, which loads the last user's save.
	static Game StartGame()
	{
		new GameObject("Game").AddComponent<Game>();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Preparation");
		Host.Step(2);
		return Game.Current;
	}

	[Fact]
	public void NewGameProfileIsLoadedFromTheInitialDataAndSavedBack()
	{
		Game game = StartGame();
		Assert.Equal(1, Hangar.Current.NumberOfTotalTeams);
		Assert.Equal(0f, game.CurrentPlayerProfile.OverallProgress);

		game.CurrentPlayerProfile.Gold = 2600;
		game.CurrentPlayerProfile.OverallProgress = 1;
		game.SaveData();
		game.Initialize();
		Assert.Equal(0, game.CurrentPlayerProfile.Gold);
		game.LoadData();
		Assert.Equal(2600, game.CurrentPlayerProfile.Gold);
		Assert.Equal(1f, game.CurrentPlayerProfile.OverallProgress);
		Assert.Equal(1, Hangar.Current.NumberOfTotalTeams);
	}

	[Fact]
	public void BuyingFromABeaconShopMovesTheItemToTheCargoAndPaysForIt()
	{
		Game game = StartGame();
		Ship ship = game.CreateShip(Vector3.zero, Quaternion.identity);
		BeaconShop shop = BeaconShop.GetOrCreateShop(1, 1, new Beacon(3, 4, 1, 0, 0));
		shop.CheckRestockingItemOfTheDay();
		Item item = shop.Items[0];
		game.CurrentPlayerProfile.Gold = 5000;

		game.BuyItemFromBeaconShop(ship, shop, item);

		Assert.Equal(5000 - item.Price, game.CurrentPlayerProfile.Gold);
		Assert.Same(item, ship.Cargo.GetItemAt(0));
		Assert.DoesNotContain(item, shop.Items);
	}

	[Fact]
	public void SellingAnItemFromTheCargoEarnsItsRedemptionPrice()
	{
		Game game = StartGame();
		Ship ship = game.CreateShip(Vector3.zero, Quaternion.identity);
		BeaconShop shop = BeaconShop.GetOrCreateShop(1, 1, new Beacon(3, 4, 1, 0, 0));
		shop.CheckRestockingItemOfTheDay();
		Item item = shop.Items[0];
		ship.Cargo.AddItem(item);

		game.SellItem(ship, item);

		Assert.Equal(item.RedemptionPrice, game.CurrentPlayerProfile.Gold);
		Assert.Equal(0, ship.Cargo.GetNumberOfTotalItems());
	}

	[Fact]
	public void EnemyTokenIsAddedOnABeaconAndSetsOutWhenThePlayerArrives()
	{
		Game game = StartGame();
		Object.Instantiate(Resources.Load<GameObject>("GalaxyController"));
		GalaxyController.Current.SetGalaxy(Galaxy.CreateGalaxy(1, 1));
		StaticBeaconManager.Current.LoadCurrentGalaxyStaticBeacons(1, 1);
		Galaxy galaxy = GalaxyController.Current.Galaxy;
		Beacon beacon = galaxy.FindNearestBeacon(galaxy.Grids[0].GetCellBeacon(0, 10), 100f).Value;

		GalaxyEnemyTokenController controller = game.AddEnemyToken("PirateAttack", 1, 1, beacon);
		Assert.True(game.IsEnemyTokenStayOnBeacon(beacon));
		game.PlayerToken.MoveTo(beacon);
		game.SetOutAllEnemyTokens();

		Assert.False(game.IsEnemyTokenStayOnBeacon(beacon));
		Assert.Single(game.Tokens);
		Assert.NotEqual(beacon, game.Tokens[0].Beacon);
	}
}
