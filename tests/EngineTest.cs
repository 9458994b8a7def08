using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BellaRo;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test runs on a fresh engine with the player's scene list and its own save folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "crew-tests", Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveFolder);
		Host.Reset();
		Program.RegisterScenes();
		FreshLaunch();
		// A player who has closed this build's patch notes (StartTests shows them).
		PlayerPrefsWrapper.HasShownPatchUpdateInfoDialog = true;
	}

	// A new game's save, loaded as the preparation scene does once the title has brought the persistent objects.
	protected static void LoadNewGame()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
		Host.Step();
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();
	}

	// The game closed and started again on the same save: a fresh engine with the player's scene list.
	protected static void Restart()
	{
		Host.Reset();
		Program.RegisterScenes();
	}

	// Mouse button 0 at screen pixels for a frame, as the player's tap command.
	protected static void Tap(float x, float y)
	{
		Host.SetMousePosition(x, y);
		Host.SetMouseButton(0, true);
		Host.Step();
		Host.SetMouseButton(0, false);
		Host.Step();
	}

	// The player's click on the active object of that name, which must be there.
	protected static void Click(string name)
	{
		GameObject target = Program.Find(name);
		Xunit.Assert.NotNull(target);
		Program.Click(target);
	}

	// The player taps a block of the ship's view (a crew member's, a room's), or of a menu page's view of the ship through its camera.
	protected static void TapInShip(Vector3 position, Camera camera = null)
	{
		Vector3 point = (camera ?? CameraSplit.Current.LeftCamera).WorldToScreenPoint(position + new Vector3(0.5f, 0.3f, 0));
		Tap(point.x, point.y);
	}

	// The player taps a crew member, then a room: the crew walks there.
	protected static void SendCrew(Crew crew, Module room)
	{
		TapInShip(crew.Block.Position);
		TapInShip(room.transform.position);
	}

	// The player taps the screen's middle past that many messages, a second each.
	static void TapThrough(int messages)
	{
		for (int i = 0; i < messages; i++)
		{
			Tap(640, 360);
			Host.Wait(1);
		}
	}

	// The first tutorial, which a new game starts before the first mission's text, played as the player does: its messages
	// tapped through, Jack sent to the shield room, Anna (standing in the medbay) tapped, then the two rooms it points at
	// manned, Jack in the weapon room and Anna mending the damaged engine.
	protected static void PlayTheFirstTutorial()
	{
		Ship ship = Game.Current.Team.Ship;
		TapThrough(3);
		SendCrew(Game.Current.Team.CrewsOnBoard[0], ship.FindModule(Settings.ROOM_SHIELD));
		Host.Wait(8);
		TapThrough(2);
		TapInShip(Game.Current.Team.CrewsOnBoard[1].Block.Position);
		Host.Wait(2);
		TapThrough(3);
		SendCrew(Game.Current.Team.CrewsOnBoard[0], ship.FindModule(Settings.ROOM_WEAPON));
		SendCrew(Game.Current.Team.CrewsOnBoard[1], ship.FindModule(Settings.ROOM_ENGINE));
		Host.Wait(15);
		Tap(640, 360);
		Host.Wait(2);
	}

	// The first question's answer for a captain with 3000 gold: the pirates leave and the story goes on without a battle.
	protected static void PayThePiratesOff()
	{
		PlayerProfile profile = Game.Current.CurrentPlayerProfile;
		profile.EarnGold(5000 - profile.Gold);
		Tap(640, 360);
		Host.Wait(1);
		Xunit.Assert.Equal(3, Xunit.Assert.IsType<QuestionScene>(MissionManager.Current.Scene).Answers.Length);
		Click("Choices2");
		Host.Wait(2);
		Tap(640, 360);
		Host.Wait(3);
		// The mission's end commits its result (the reward panel, empty) and saves it.
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
	}

	// The station's mission as the player plays it: its text, its tutorial, its end (the reward panel, empty), then the maintenance
	// tutorial for the hull the new ship lost half of: the menu, maintenance, the hull's repair, confirmed, and its messages.
	protected static void PlayTheStationMission()
	{
		Tap(640, 360);
		Host.Wait(7);
		Tap(640, 360);
		Host.Wait(2);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(3);
		foreach (string button in new[] { "MenuSprite", "BttnMaintenance", "BttnMaintenanceHull", "confirmButton" })
		{
			Click(button);
			Host.Wait(3);
		}
		TapThrough(2);
		Host.Wait(2);
	}

	// Warps to a beacon of the first galaxy, also out of the jump radius, as the travel dialog's confirmation does.
	protected static void WarpTo(Beacon beacon)
	{
		Battle.Current.ChangeToBattleSceneAndDoWarpingPlayerShip(1, 1, beacon);
		Host.Wait(9);
	}

	// The game unpacks its initial data, caches its room prefabs and keeps its input, mission, ship-store, maintenance, stat, adventure-book and distress state once a process;
	// each test (and the next test class) is a fresh launch.
	static void FreshLaunch()
	{
		const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
		InputWrapper.SetEnableOnly(Settings.INPUT_LAYER_ALL);
		InputWrapper.EnableMainInputWarpper();
		InputWrapper.UnsetLimitedClickableArea();
		typeof(FileManager).GetField("mHasInitialAllData", Static).SetValue(null, false);
		typeof(ShipDrawer).GetField("mRoomPrefabs", Static).SetValue(null, null);
		typeof(BellaRo.MissionManager).GetField("mInstance", Static).SetValue(null, null);
		typeof(ShipStore).GetField("mInstance", Static).SetValue(null, null);
		typeof(MaintenanceManager).GetField("mInstance", Static).SetValue(null, null);
		typeof(UserStatRecorder).GetField("mInstance", Static).SetValue(null, null);
		typeof(BellaRo.Entity.AdventureBook.AdventureBookManager).GetField("mInstance", Static).SetValue(null, null);
		typeof(DistressMissionManager).GetField("mInstance", Static).SetValue(null, null);
	}

	/// <summary>
	/// The game's web server stand-in on a free port with the given redeem codes ("CODE GEMS" lines) and used codes;
	/// the game's server host setting points at it.
	/// </summary>
	protected Process StartServer(string codes, string usedCodes = null)
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string file = Path.Combine(SaveFolder, "codes.txt");
		Directory.CreateDirectory(SaveFolder);
		File.WriteAllText(file, codes);
		if (usedCodes != null) File.WriteAllText(file + ".used", usedCodes);
		Process server = Process.Start(new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "XAppServer.dll")} {port} {file}") { RedirectStandardOutput = true });
		server.StandardOutput.ReadLine();
		Environment.SetEnvironmentVariable("XAPP_SERVER_HOST", $"http://127.0.0.1:{port}/api/v1");
		return server;
	}

	public void Dispose()
	{
		Host.Reset();
		FreshLaunch();
		if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
	}
}
