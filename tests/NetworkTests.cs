using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using BellaRo;
using BellaRo.AI;
using BellaRo.Utilities;
using UnityEngine;
using Xunit;

/// <summary>
/// The legacy LAN battle over loopback, with the player program as the guest, and the in-game terminal typed with the player's keys.
/// </summary>
public class NetworkTests : EngineTest
{
	static void EnterBattle()
	{
		LoadNewGame();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Battle");
		Host.Wait(2);
	}

	static void Run(string command) { Program.Run(command.Split(' ')); }

	// In battle, the player types each command into the terminal: the ship saved, loaded as the enemy, another ship loaded as the player's, the lines cleared.
	[Fact]
	public void TerminalCommandsSaveAndLoadShipsAndClear()
	{
		EnterBattle();
		Run("key Slash S A V E S H I P Space M I N E Return");
		Team saved = new Team();
		Utility.LoadTeam(saved, Path.Combine(FileManager.GetGameDataShipDataFolder(), "mine.team"));
		Assert.Equal("Starcat", saved.Ship.ShipName);
		Assert.Equal(2, saved.CrewsOnBoard.Count);

		Run("key Slash L O A D E N E M Y S H I P Space M I N E Return");
		Assert.Equal("Starcat", Battle.Current.EnemyTeam.Ship.ShipName);

		Team contest = new Team();
		Utility.LoadTeam(contest, Path.Combine(FileManager.GetGameDataShipDataFolder(), "playercontest06.team"));
		Run("key Slash L O A D S H I P Space P L A Y E R C O N T E S T Alpha0 Alpha6 Return");
		Assert.Equal(contest.Ship.ShipName, Battle.Current.Team.Ship.ShipName);

		var lines = (System.Collections.IList)typeof(Terminal).GetField("mMessages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<Terminal>());
		Assert.NotEmpty(lines);
		Run("key Slash C L E A R Return");
		Assert.Empty(lines);
	}

	// This game hosts from the battle scene's LAN buttons; the player program joins as the guest, each past the first tutorial, whose
	// hint pointer hands the battle's taps back to the game layer, the one layer the LAN battle keeps. The guest's ship becomes the
	// host's enemy under a remote captain; the guest player's crew order moves that enemy's crew, and the host's its own on the guest.
	[Fact]
	public void LanBattleLoadsTheGuestShipAsTheEnemyAndTakesItsCaptainOrders()
	{
		EnterBattle();
		PlayTheFirstTutorial();
		Tap(640, 360);
		Host.Wait(1);
		Program.Click(Program.Find("Choices0"));
		Host.Wait(8);
		// The server's port is the code's own (BattleNet.cs:33); while another run on this machine holds it, Start server is pressed again.
		Stopwatch clock = Stopwatch.StartNew();
		for (Tap(150, 595); !Network.isServer && clock.Elapsed.TotalMinutes < 5; Tap(150, 595)) System.Threading.Thread.Sleep(1000);
		Assert.True(Network.isServer);
		var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = Path.Combine(SaveFolder, "guest");
		using Process guest = Process.Start(info);
		var output = new BlockingCollection<string>();
		guest.OutputDataReceived += (sender, e) => { if (e.Data != null) output.Add(e.Data); };
		guest.BeginOutputReadLine();
		try
		{
			// A new game, its first tutorial, the first mission's question answered, then the LAN buttons (refresh, then the host).
			guest.StandardInput.Write("wait 12\nclick BttnClose\nwait 2\nclick BttnTouchToStart\nwait 5\ntype InputDisplayName Captain\nclick BttnOk\nwait 5\n"
				+ "click bttnScreenInteruptButton\nwait 0.5\nclick bttnSkipIntro\nwait 10\ntap 640 360\nwait 1\ntap 640 360\nwait 1\ntap 640 360\nwait 1\n"
				+ "tap 892 355\nwait 1\ntap 604 355\nwait 8\ntap 640 360\nwait 1\ntap 640 360\nwait 1\ntap 964 355\nwait 2\ntap 640 360\nwait 1\ntap 640 360\n"
				+ "wait 1\ntap 640 360\nwait 1\ntap 604 355\ntap 532 355\ntap 964 355\ntap 460 355\nwait 15\ntap 640 360\nwait 2\n"
				+ "tap 640 360\nwait 1\nclick Choices0\nwait 8\ntap 150 545\nwait 0.5\ntap 450 595\nwait 6\nscreen\n");
			guest.StandardInput.Flush();
			WaitForLine(output, "Scene: Battle");
			clock.Restart();
			while (!(Battle.Current.EnemyTeam.Captain is RemoteCaptain) && clock.Elapsed.TotalSeconds < 60) Host.Step();
			Assert.Equal("Guest", Battle.Current.EnemyTeam.Ship.ShipName);
			Assert.Equal(2, Battle.Current.EnemyTeam.CrewsOnBoard.Count);
			Host.Wait(5);

			// The guest taps where this game shows its own first crew member, then its bridge: an order to move there.
			Camera camera = CameraSplit.Current.LeftCamera;
			BellaRo.Module bridge = Battle.Current.Team.Ship.FindModule(Settings.ROOM_BRIDGE);
			Vector3 crew = camera.WorldToScreenPoint(Battle.Current.Team.CrewsOnBoard[0].Block.Position + new Vector3(0.5f, 0.3f, 0));
			Vector3 room = camera.WorldToScreenPoint(bridge.transform.position + new Vector3(0.5f, 0.3f, 0));
			Crew enemyCrew = Battle.Current.EnemyTeam.CrewsOnBoard[0];
			Block before = enemyCrew.Block;
			guest.StandardInput.Write($"wait 5\ntap {crew.x} {crew.y}\ntap {room.x} {room.y}\nwait 1\n");
			guest.StandardInput.Flush();
			WaitForLine(output, "Send message:");
			clock.Restart();
			while (enemyCrew.Block == before && clock.Elapsed.TotalSeconds < 30) Host.Step();
			Assert.NotEqual(before, enemyCrew.Block);

			// This game's player sends the same crew member to its bridge: the guest's view shows the enemy's bridge manned.
			SendCrew(Battle.Current.Team.CrewsOnBoard[0], bridge);
			guest.StandardInput.Write("wait 8\nscreen\n");
			guest.StandardInput.Flush();
			Assert.Equal("BattleUI/EnemyEvasionLabel: 3", WaitForLine(output, "BattleUI/EnemyEvasionLabel:"));
		}
		finally
		{
			guest.StandardInput.WriteLine("quit");
			guest.WaitForExit(10000);
			Network.Disconnect();
		}
	}

	static string WaitForLine(BlockingCollection<string> output, string start)
	{
		string line;
		while (output.TryTake(out line, TimeSpan.FromSeconds(60)))
			if (line.StartsWith(start)) return line;
		Assert.Fail("The guest never printed " + start);
		return null;
	}
}
