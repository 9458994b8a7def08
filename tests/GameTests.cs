/*
 * Drives Game's own methods directly instead of through menu clicks: each test first calls
 * StartGame, which lets the preparation scene load the last user's save, then trades, moves enemy
 * tokens, recruits crew, repairs or buys ships, and checks the profile, cargo, tokens and hangar
 * afterwards. ItemOfTheDay supplies a shop item, LoadGalaxy gives the token tests real beacons,
 * and FlyStarterTeam must run before any test touches game.Team's ship. Each test begins from the
 * base class's fresh launch and its own save folder.
 */
using System.IO;
using BellaRo;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of Game a player reaches: a new game's profile from the initial data, saved back; buying
/// from a beacon shop and selling; enemy tokens on the star map; crew recruiting, the hangar's repair
/// and the ship store.
/// </summary>
public class GameTests : EngineTest
{
	// The Game object of the title scene, then the preparation scene, which loads the last user's save.
	static Game StartGame()
	{
		// The Game component exists before the scene load, and the two steps give the preparation
		// scene frames to load the save before Game.Current is returned.
		new GameObject("Game").AddComponent<Game>();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Preparation");
		Host.Step(2);
		return Game.Current;
	}

	// A shop as the shop page opens it, with its item of the day.
	static Item ItemOfTheDay(out BeaconShop shop)
	{
		// The shop is keyed by galaxy 1, 1 and this beacon; restocking fills its item of the day,
		// which the tests take as Items[0].
		shop = BeaconShop.GetOrCreateShop(1, 1, new Beacon(3, 4, 1, 0, 0));
		shop.CheckRestockingItemOfTheDay();
		return shop.Items[0];
	}

	// The star map's first galaxy, as StarMapController.ReloadGalaxy loads it; a beacon near its entry.
	static Beacon LoadGalaxy()
	{
		Object.Instantiate(Resources.Load<GameObject>("GalaxyController"));
		// The controller must be instantiated before SetGalaxy, and the static beacons loaded for
		// that same galaxy, or FindNearestBeacon has nothing to search.
		GalaxyController.Current.SetGalaxy(Galaxy.CreateGalaxy(1, 1));
		StaticBeaconManager.Current.LoadCurrentGalaxyStaticBeacons(1, 1);
		// Searches within radius 100 of grid 0's cell (0, 10); Value assumes a beacon was found.
		return GalaxyController.Current.Galaxy.FindNearestBeacon(GalaxyController.Current.Galaxy.Grids[0].GetCellBeacon(0, 10), 100f).Value;
	}

	[Fact]
	public void NewGameProfileIsLoadedFromTheInitialDataAndSavedBack()
	{
		Game game = StartGame();
		Assert.Equal(1, Hangar.Current.NumberOfTotalTeams);
		Assert.Equal(0f, game.CurrentPlayerProfile.OverallProgress);

		game.CurrentPlayerProfile.Gold = 2600;
		game.CurrentPlayerProfile.OverallProgress = 1;
		Hangar.Current.Cargo.AddItem(ItemOfTheDay(out _));
		game.SaveData();
		// Initialize resets the in-memory profile (gold back to 0), so the values read after
		// LoadData can only come from the file SaveData wrote.
		game.Initialize();
		Assert.Equal(0, game.CurrentPlayerProfile.Gold);
		game.LoadData();
		Assert.Equal(2600, game.CurrentPlayerProfile.Gold);
		Assert.Equal(1f, game.CurrentPlayerProfile.OverallProgress);
		Assert.Equal(1, Hangar.Current.NumberOfTotalTeams);
		Assert.Equal(1, Hangar.Current.Cargo.GetNumberOfTotalItems());
	}

	[Fact]
	public void SavingIsSkippedWhenNotAllowedAndABrokenSaveFailsToLoad()
	{
		Game game = StartGame();
		string profile = Path.Combine(FileManager.GetUserDataFolder(game.CurrentRemoteUser), Game.PLAYER_PREFS_NAME);
		// With saving disallowed, SaveData must leave no profile file behind.
		game.IsAllowSaveData = false;
		game.SaveData();
		Assert.False(File.Exists(profile));

		// A two-byte file stands in for a broken profile; any exception type passes.
		File.WriteAllBytes(profile, new byte[] { 74, 0 });
		Assert.ThrowsAny<System.Exception>(() => game.LoadData());
	}

	[Fact]
	public void BuyingFromABeaconShopMovesTheItemToTheCargoAndPaysForIt()
	{
		Game game = StartGame();
		Ship ship = game.CreateShip(Vector3.zero, Quaternion.identity);
		Item item = ItemOfTheDay(out BeaconShop shop);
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
		Item item = ItemOfTheDay(out _);
		ship.Cargo.AddItem(item);

		game.SellItem(ship, item);

		Assert.Equal(item.RedemptionPrice, game.CurrentPlayerProfile.Gold);
		Assert.Equal(0, ship.Cargo.GetNumberOfTotalItems());
	}

	[Fact]
	public void TradesPayInTheItemsCurrencyAndOnlyForItemsOnOffer()
	{
		Game game = StartGame();
		Ship ship = game.CreateShip(Vector3.zero, Quaternion.identity);
		Item item = ItemOfTheDay(out BeaconShop shop);
		// Switching the item to gems makes the purchase charge Gem and leave Gold at 0.
		item.Currency = Settings.PRICE_UNIT_GEM;
		game.CurrentPlayerProfile.Gem = 100;
		game.BuyItemFromBeaconShop(ship, shop, item);
		Assert.Equal(100 - item.Price, game.CurrentPlayerProfile.Gem);
		Assert.Equal(0, game.CurrentPlayerProfile.Gold);

		// A second purchase of the item, now gone from the shop, and the sale of an Item never in
		// the cargo must both change nothing: gems stay at 100 minus one price and the cargo keeps
		// one item.
		game.BuyItemFromBeaconShop(ship, shop, item);
		game.SellItem(ship, new Item());
		Assert.Equal(100 - item.Price, game.CurrentPlayerProfile.Gem);
		Assert.Equal(0, game.CurrentPlayerProfile.Gold);
		Assert.Equal(1, ship.Cargo.GetNumberOfTotalItems());
	}

	[Fact]
	public void EnemyTokenIsAddedOnABeaconAndSetsOutWhenThePlayerArrives()
	{
		Game game = StartGame();
		Beacon beacon = LoadGalaxy();

		game.AddEnemyToken("PirateAttack", 1, 1, beacon);
		Assert.True(game.IsEnemyTokenStayOnBeacon(beacon));
		game.PlayerToken.MoveTo(beacon);
		// Only once the player stands on the beacon does SetOutAllEnemyTokens move the token away;
		// Single shows it was moved, not copied or removed.
		game.SetOutAllEnemyTokens();

		Assert.False(game.IsEnemyTokenStayOnBeacon(beacon));
		Assert.Single(game.Tokens);
		Assert.True(game.Tokens[0].Beacon != beacon);
	}

	[Fact]
	public void OnlyMovableEnemyTokensOnThePlayersBeaconSetOut()
	{
		Game game = StartGame();
		Beacon first = LoadGalaxy();
		game.AddEnemyToken("PirateAttack", 1, 1, first);
		// The second token sits on a free beacon near the first, where the player is not.
		Beacon second = GalaxyController.Current.Galaxy.FindNearestFreeBeacon(first, 100f).Value;
		game.AddEnemyToken("PirateAttack", 1, 1, second);
		game.PlayerToken.MoveTo(first);
		((GalaxyEnemyToken)game.Tokens[0]).IsAllowToMove = false;

		// Token 0 shares the player's beacon but may not move, and token 1 is not on the player's
		// beacon, so neither sets out.
		game.SetOutAllEnemyTokens();

		Assert.True(game.Tokens[0].Beacon == first && game.Tokens[1].Beacon == second);
	}

	[Fact]
	public void EnemyTokensAreKeptPerGalaxyAndSavedWithTheGame()
	{
		Game game = StartGame();
		Beacon beacon = LoadGalaxy();
		game.AddEnemyToken("PirateAttack", 1, 1, beacon);

		// Loading galaxy 1, 2 swaps in its empty token list; reloading 1, 1 brings the token back,
		// so tokens are kept per galaxy even before any save.
		game.LoadGalaxyEnemyTokens(1, 2);
		Assert.Empty(game.Tokens);
		game.LoadGalaxyEnemyTokens(1, 1);
		Assert.True(game.IsEnemyTokenStayOnBeacon(beacon));

		game.SaveData();
		game.Initialize();
		game.LoadData();
		GalaxyEnemyToken token = (GalaxyEnemyToken)Assert.Single(game.Tokens);
		Assert.Equal("PirateAttack", token.QuestName);
		Assert.True(token.Beacon == beacon);
	}

	// The hangar's first team becomes the flown one, as the battle scene starts.
	static Team FlyStarterTeam(Game game)
	{
		// The guids of the hangar's team at index 0 fill game.Team, which then owns the ship and
		// crew the tests use.
		Hangar.Current.LoadTeam(game.Team, Hangar.Current.GetTeamGuids(0));
		return game.Team;
	}

	[Fact]
	public void RecruitedCrewBoardsTheShipOnAFreeBlock()
	{
		Game game = StartGame();
		Team team = FlyStarterTeam(game);
		int crews = team.CrewsOnBoard.Count;

		Crew crew = game.CreateAndAddCrewFromCrewData(CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey("Lynx01"), team);

		Assert.Equal(crews + 1, team.CrewsOnBoard.Count);
		Assert.True(game.Crews.ContainsValue(crew) && game.Agents.ContainsValue(crew));
		Assert.NotNull(crew.Block);
		// No other crew member may share the new crew's block.
		Assert.DoesNotContain(team.CrewsOnBoard, other => other != crew && other.Block == crew.Block);
	}

	[Fact]
	public void HangarVisitRepairsTheHullAndRefillsMissilesOfTheFlownShip()
	{
		Game game = StartGame();
		Team team = FlyStarterTeam(game);
		team.Ship.HealthDamages = 5;
		team.Missiles = 0;

		// Both flags ask for the hull repair and the missile refill.
		game.RepairCurrentShip(true, true);

		Assert.Equal(0, team.Ship.HealthDamages);
		Assert.Equal(team.Ship.MagazineSize, team.Missiles);
		// Reloading the team from the hangar shows the refill was saved, not only set in memory.
		Team saved = new Team();
		Hangar.Current.LoadTeam(saved, team.ReferenceGuid);
		Assert.Equal(team.Ship.MagazineSize, saved.Missiles);
	}

	[Fact]
	public void BuyingAShipFromTheStorePaysItsPriceAndKeepsItInTheHangar()
	{
		Game game = StartGame();
		ShipStore.Current.Load();
		Team team = new Team();
		ShipStore.Current.LoadTeam(team, ShipStore.Current.GetTeamGuidAt(0));
		// Both currencies are topped up so the test holds whichever unit the first store ship is
		// priced in; the asserts then check that only that unit was paid.
		game.CurrentPlayerProfile.Gold = game.CurrentPlayerProfile.Gem = 100000;
		bool inGems = team.Ship.PriceUnit == Settings.PRICE_UNIT_GEM;

		game.BuyNewTeam(team);

		Assert.Equal(100000 - team.Ship.Price, inGems ? game.CurrentPlayerProfile.Gem : game.CurrentPlayerProfile.Gold);
		Assert.Equal(100000, inGems ? game.CurrentPlayerProfile.Gold : game.CurrentPlayerProfile.Gem);
		// After a reload from disk, the bought team sits beside the starter one, giving 2.
		Hangar.Current.Load();
		Assert.Equal(2, Hangar.Current.NumberOfTotalTeams);
	}

	// The store's lookups load its ship list first, also after a blueprint unlock and beside an added unsaved ship,
	// and a blueprint unlocked again in a later launch keeps one page.
	[Fact]
	public void ShipStoreLooksUpItsShipsAndUnlocksEachBlueprintOnce()
	{
		StartGame();
		// Clearing the store singleton stands for a new launch: the next ShipStore.Current is
		// built again from saved data.
		System.Action relaunch = () => typeof(ShipStore).GetField("mInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		Assert.Equal("Comet", ShipStore.Current.GetBluePrintNameAt(1));
		relaunch();
		ShipStore.Current.UnLockStoreShipByName("Comet");
		Assert.Equal(1, BluePrintItem.CreateFromBluePrintName("Comet").GetShipIndex);
		relaunch();
		// Unlocking Comet again in a later launch must not add a second unlocked entry.
		ShipStore.Current.UnLockStoreShipByName("Comet");
		ShipStore.Current.LoadBluePrint();
		Assert.Single(ShipStore.Current.GetBluePrintUnLockedList);

		ShipStore.Current.Load();
		// The new team is copied from the first store ship's saved file under the name Nova and
		// takes index 2, after the existing ships.
		ShipStore.Current.AddNewTeamFromFile(ShipStore.Current.GetFullPathSavedTeamFileName(ShipStore.Current.GetTeamGuidAt(0)), "Nova", "Nova");
		Assert.Equal(2, ShipStore.Current.GetShipIndexByShipName("Nova"));
	}
}
