using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;
using Xunit;

/// <summary>
/// The developer tools: the quest debugger, the captain debugger, the ship builder helper, the adventure-book backup tester, the server purge,
/// the galaxy creator, the nearest-beacon tester, the ship debugger, the table-view tester, the hangar tester and the ship testers of a battle scene.
/// </summary>
public class DevToolsTests : EngineTest
{
	// A player's command line.
	static void Command(string line)
	{
		Program.Run(line.Split(' ', 3));
	}

	// The tool's scene started from the player, as a developer presses play in it; on a save past the story's start
	// (saved, as a debug run loads the save again), no battle scene starts the first tutorial to take the tool's taps.
	static T StartTool<T>(string scene = null, bool pastTheStart = false) where T : MonoBehaviour
	{
		Program.StartScene(scene ?? typeof(T).Name);
		if (pastTheStart)
		{
			Game.Current.CurrentPlayerProfile.SetOverallProgress(1);
			Game.Current.SaveData();
		}
		Host.Step();
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	// The debugger's main scene, then a debug run of the quest through the player's command.
	static QuestDebugger BeginDebug(string quest)
	{
		StartTool<QuestDebugger>("QuestDebuggerMainScene");
		Command("debug " + quest);
		Host.Wait(6);
		return QuestDebugger.Instance;
	}

	[Fact]
	public void QuestDebuggerBeginsAQuestInThePlaySceneWithSavingOffAndStartsOver()
	{
		QuestDebugger debugger = BeginDebug("peaceful");
		Assert.Equal("QuestDebuggerPlayScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(debugger.HasBeenStarted);
		Assert.False(Game.Current.IsAllowSaveData);
		Assert.Equal(Settings.BOOTSTRAP_MISSION_NAME, debugger.CurrentMissionName);
		Assert.NotEmpty(debugger.CachedCurrentMissionScenesAsArray);

		Command("debug over");
		Host.Step();
		Assert.Equal("QuestDebuggerMainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Same(debugger, QuestDebugger.Instance);
		Assert.False(debugger.HasBeenStarted);
		Assert.True(Game.Current.IsAllowSaveData);
	}

	// The main story's first tutorial played and its text tapped away, then its first answer chosen.
	static void AnswerTheFirstQuestion()
	{
		PlayTheFirstTutorial();
		Host.SetMousePosition(640, 360);
		Host.SetMouseButton(0, true);
		Host.Step();
		Host.SetMouseButton(0, false);
		Host.Wait(1);
		Program.Click(Program.Find("Choices0"));
	}

	// A breakpoint on the main story's question holds the mission there, the player's answer waiting, until the
	// developer steps on; the debugger then steps scene by scene until set to play.
	[Fact]
	public void QuestDebuggerHoldsTheMissionAtABreakpointUntilStepped()
	{
		QuestDebugger debugger = BeginDebug("MainStory");
		int index = Array.FindIndex(debugger.CachedCurrentMissionScenesAsArray, scene => scene is QuestionScene);
		MissionScene question = debugger.CachedCurrentMissionScenesAsArray[index];
		Command("debug " + index);
		Assert.True(debugger.HasSetBreakpointAt(question));
		AnswerTheFirstQuestion();
		Host.Wait(1);
		Assert.Same(question, MissionManager.Current.Scene);

		Command("debug step");
		Host.Wait(1);
		Assert.IsType<CommandScene>(MissionManager.Current.Scene);
		Assert.Equal(QuestDebugger.PlayingState.Step, debugger.CurrentPlayingState);
		Assert.False(Battle.Current.IsInBattle());

		Command("debug play");
		Host.Wait(2);
		Assert.True(Battle.Current.IsInBattle());
	}

	// In a debug run of the pirates' attack (they turn hostile), the captain debugger lists what each of the enemy captain's tasks is doing.
	[Fact]
	public void CaptainDebuggerListsTheEnemyCaptainsTasksInBattle()
	{
		StartTool<CaptainDebugger>(pastTheStart: true);
		Command("debug PirateAttack");
		Host.Wait(6);
		Tap(640, 360);
		Host.Wait(1);

		Assert.Contains(CaptainDebugger.Instance.Debugger.Lines, line => line.StartsWith("(Weapon)"));
	}

	[Fact]
	public void ShipBuilderHelperSavesEachShipOfTheSceneAsATeamFileThatLoadsBack()
	{
		StartTool<ShipBuilderHelper>();
		Host.Wait(2);
		AnswerTheFirstQuestion();
		Host.Wait(2);
		Game.Current.Team.Ship.GetComponent<ShipDrawer>().FileName = "Built";
		Command("inspect ShipBuilderHelper.SaveAllShipsInScene true");
		Host.Wait(2);

		Team back = new Team();
		Utility.LoadTeam(back, Path.Combine(FileManager.GetGameDataShipDataFolder(), "Built.team"));
		Assert.Equal("Starcat", back.Ship.ShipName);
		Assert.Equal(7, back.Ship.GetComponentsInChildren<BellaRo.Module>().Length);
		Assert.Equal(2, back.CrewsOnBoard.Count);
	}

	// The ships come back after a save, so the next request finds and saves them again.
	[Fact]
	public void ShipBuilderHelperSavesTheShipsAgainOnTheNextRequest()
	{
		StartTool<ShipBuilderHelper>();
		Host.Wait(2);
		Game.Current.Team.Ship.GetComponent<ShipDrawer>().FileName = "Built";
		Command("inspect ShipBuilderHelper.SaveAllShipsInScene true");
		Host.Wait(2);
		string teamFile = Path.Combine(FileManager.GetGameDataShipDataFolder(), "Built.team");
		File.Delete(teamFile);
		Command("inspect ShipBuilderHelper.SaveAllShipsInScene true");
		Host.Wait(2);

		Assert.True(Game.Current.Team.Ship.gameObject.activeSelf);
		Assert.True(File.Exists(teamFile));
	}

	// The adventure-book tester's keys: B backs the book up on the server, R restores it over the local book.
	[Fact]
	public void AdventureBookBackupTesterRestoresTheBookItBackedUp()
	{
		StartTool<TestAdventureBookBackup>();
		BellaRo.Entity.AdventureBook.AdventureBookManager book = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance;
		string bounty = book.GetBountyHunterList()[0].Key;
		book.SetBountyMission(bounty, AdventureBookBackupManager.MissionProgress.Finished, 0);
		Host.PressKey(KeyCode.B);
		Host.Wait(2);
		book.SetBountyMission(bounty, AdventureBookBackupManager.MissionProgress.Not_finish, 0);
		Host.PressKey(KeyCode.R);
		Host.Wait(2);

		Assert.True(book.GetBountyHunterList()[0].IsCompleted());
	}

	[Fact]
	public void PurgeDatabaseMakesTheServerForgetTheRedeemedCodes()
	{
		using Process server = StartServer("GIFT30 30\n", "GIFT30\n");
		try
		{
			typeof(XSystem.XConfiguration).GetField("mWasInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			new GameObject("XSystemInitializer").AddComponent<XSystem.XSystemInitializer>();
			XSystem.IWSResult purged = null, redeemed = null;
			XSystem.XCore.S(XAdmin.PurgeDatabase(r => purged = r));
			for (int i = 0; i < 300 && purged == null; i++) Host.Step();
			XSystem.XCore.S(GarreVik.XAppServer.RedeemAPI.RedeemGem("GIFT30", r => redeemed = r));
			for (int i = 0; i < 300 && redeemed == null; i++) Host.Step();

			Assert.True(purged.Success());
			Assert.True(redeemed.Success());
		}
		finally
		{
			Environment.SetEnvironmentVariable("XAPP_SERVER_HOST", null);
			server.Kill();
		}
	}

	[Fact]
	public void GalaxyCreatorPutsThePlayerTokenOnTheStoryStartBeacon()
	{
		StartTool<GalaxyCreatorBootStrap>();
		Host.Wait(2);
		Beacon start;
		Assert.True(StaticBeaconManager.Current.TryGetStaticBeacon("Quest1-1", out start));
		Assert.Equal(start, Game.Current.PlayerToken.Beacon);
	}

	[Fact]
	public void NearestBeaconTesterFindsABeaconBeyondTheMinimumRange()
	{
		GalaxyTestFindNearestBeaconController tester = StartTool<GalaxyTestFindNearestBeaconController>();
		tester.currentBeaconController.Beacon = new Beacon(700, 700, 500, 250, 15);
		tester.findingNearestBeaconMinimumRange = 100;
		tester.iSshowNearestBeacon = true;
		Host.Wait(2.1f);

		Beacon? nearest = (Beacon?)typeof(GalaxyTestFindNearestBeaconController).GetField("mNearestBeacon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tester);
		Assert.True(nearest.HasValue);
		Assert.InRange(Vector2.Distance(new Vector2(700, 700), new Vector2(nearest.Value.x, nearest.Value.y)), 100f, 400f);
	}

	// The ship debugger, added to the battle's ship as the inspector's Add Component does, lists the ship's weapon rooms and,
	// ticked, damages as many of its crew as asked once a second.
	[Fact]
	public void ShipDebuggerOnTheBattleShipListsItsWeaponsAndDamagesItsCrew()
	{
		StartTool<ShipDebugger>();
		Host.Wait(2);
		Crew jack = Game.Current.Team.CrewsOnBoard[0];
		float damages = jack.HealthDamages;
		Command("inspect ShipDebugger Ship(Clone)");
		Command("inspect ShipDebugger.TestDamageTotalCrewsAtOnce 1");
		Command("inspect ShipDebugger.TestDamageCrewsDamageValue 10");
		Command("inspect ShipDebugger.TestDamageCrews true");
		Host.Wait(1.5f);

		ShipDebugger debugger = Game.Current.Team.Ship.GetComponent<ShipDebugger>();
		Assert.Equal(new[] { Game.Current.Team.Ship.FindModule(Settings.ROOM_WEAPON) }, debugger.WeaponModules);
		Assert.Equal(2, debugger.TotalCrews);
		Assert.Equal(damages + 10, jack.HealthDamages);
	}

	// The table-view tester's two tables list ten random module items, as a mission's "module" reward makes them, each on an item card.
	[Fact]
	public void TableViewTesterShowsTenRandomModuleItemsOnCards()
	{
		StartTool<TestJALRATOTableView>();
		Host.Step();

		ItemCardController[] cards = Array.FindAll(UnityEngine.Object.FindObjectsOfType<ItemCardController>(), card => card.Item != null);
		Assert.Equal(10, cards.Select(card => card.Item).Distinct().Count());
		Assert.All(cards, card => Assert.Equal(card.Item.GetThumbnailSpriteName(), card.ItemThumbnail.spriteName));
	}

	// The hangar tester loads the next contest ship at each K press and shows it bare: crew hidden, empty rooms faded out.
	[Fact]
	public void HangarTesterShowsTheNextContestShipBareAtEachKeyPress()
	{
		StartTool<TestHangar>();
		Host.Step();
		Host.PressKey(KeyCode.K);
		Host.Step(3);

		BellaRo.Ship ship = UnityEngine.Object.FindObjectOfType<BellaRo.Ship>();
		Assert.Equal("playercontest06", ship.ShipName);
		Assert.All(ship.Team.CrewsOnBoard, crew => Assert.False(crew.gameObject.activeSelf));
		EmptyModuleDrawer[] emptyRooms = ship.GetComponentsInChildren<EmptyModuleDrawer>();
		Assert.NotEmpty(emptyRooms);
		Assert.All(emptyRooms, room => Assert.Equal(0f, room.RoomBackground.GetComponent<Renderer>().material.color.a));
	}

	// The ship-drawer tester loads a saved ship and, toggled on, fades each room on a material of its own.
	[Fact]
	public void ShipDrawerTesterFadesTheRoomsOfTheShipItLoaded()
	{
		StartTool<TestShipDrawer>();
		Host.Wait(2);
		Command("inspect TestShipDrawer.TestAdjustingAlpha true");
		Host.Step(4);

		Ship ship = Array.Find(UnityEngine.Object.FindObjectsOfType<Ship>(), shown => shown.ShipName == "playercontest06");
		Assert.All(ship.GetComponentsInChildren<BellaRo.Module>(), module => Assert.True(module.Drawer.IsUsingIndividualMaterial));
		Assert.All(ship.GetComponentsInChildren<BellaRo.Module>().Select(module => module.Drawer).OfType<GenericModuleDrawer>(), room => Assert.InRange(room.RoomBackground.GetComponent<Renderer>().material.color.a, 0.01f, 0.99f));
	}

	// The performance tester puts the same saved ship on both sides; each click hides one more set of the player ship's parts.
	[Fact]
	public void PerformanceTesterLoadsOneShipOnBothSidesAndClicksThroughItsViews()
	{
		WP620PerfTester tester = StartTool<WP620PerfTester>(pastTheStart: true);
		Host.Wait(2);
		Assert.Equal("playercontest10", Battle.Current.Team.Ship.ShipName);
		Assert.Equal("playercontest10", Battle.Current.EnemyTeam.Ship.ShipName);
		Assert.Same(tester.ContainerEnemy, Battle.Current.EnemyTeam.Ship.transform.parent);

		for (int view = 0; view <= 4; view++) Tap(640, 360);
		Assert.All(Battle.Current.Team.Ship.GetComponentsInChildren<BellaRo.Module>().Select(module => module.Drawer).OfType<GenericModuleDrawer>(), room => Assert.False(room.RoomBackground.activeSelf));
	}
}
