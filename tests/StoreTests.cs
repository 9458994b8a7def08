using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BellaRo;
using BellaRo.Entity;
using UnityEngine;
using Xunit;

public class StoreTests : EngineTest
{
	public StoreTests()
	{
		// XConfiguration keeps the first host of a process: each test is a fresh launch.
		typeof(XSystem.XConfiguration).GetField("mWasInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	// The title scene brings the persistent singletons; the save is loaded as Preparation does.
	void LoadGame()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
		Host.Step();
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();
	}

	static void Click(GameObject button)
	{
		Host.Wait(0.4f);
		button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Host.Step();
		button.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		Host.Step();
	}

	// Runs frames until the condition holds (a request to a server takes real time).
	static void StepUntil(Func<bool> condition)
	{
		for (int i = 0; i < 300 && !condition(); i++) Host.Step();
	}

	[Fact]
	public void RedeemCodeAddsGemsOnceFromTheServer()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string codes = Path.Combine(SaveFolder, "codes.txt");
		Directory.CreateDirectory(SaveFolder);
		File.WriteAllText(codes, "GIFT30 30\n");
		using Process server = Process.Start(new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, "XAppServer.dll")} {port} {codes}") { RedirectStandardOutput = true });
		server.StandardOutput.ReadLine();
		try
		{
			Environment.SetEnvironmentVariable("XAPP_SERVER_HOST", $"http://127.0.0.1:{port}/api/v1");
			LoadGame();
			int gems = Game.Current.CurrentPlayerProfile.Gem;
			RedeemDialog dialog = RedeemDialog.CreateNew();
			// The prefab puts the dialog's buttons on the dialog layer, which Show leaves enabled.
			foreach (NGUIButtonEvent button in dialog.GetComponentsInChildren<NGUIButtonEvent>(true)) button.InputLayer = Settings.INPUT_LAYER_DIALOG;
			dialog.Show();
			Host.Step();
			Func<string, GameObject> redeem = code =>
			{
				dialog.inputRedeemCode.value = code;
				Click(dialog.bttnRedeem.gameObject);
				StepUntil(() => !dialog.uiGroupWaitForProgress.activeSelf);
				return dialog.uiGroupRedeemSuccess.activeSelf ? dialog.uiGroupRedeemSuccess : dialog.uiGroupRedeemFail;
			};
			Assert.Equal(dialog.uiGroupRedeemSuccess, redeem("GIFT30"));
			Assert.Equal("30", dialog.lblGemAmount.text);
			Click(dialog.bttnRedeemSuccessDone.gameObject);
			Assert.False(dialog.gameObject.activeSelf);
			dialog.Show();
			Host.Step();
			Assert.Equal(dialog.uiGroupRedeemFail, redeem("GIFT30"));
			Assert.StartsWith("Redeem code already used", dialog.redeemFailMessage.text);
			Click(dialog.bttnRedeemFailRetry.gameObject);
			Assert.Equal(dialog.uiGroupRedeemFail, redeem("NOSUCH"));
			Assert.StartsWith("Redeem code not found", dialog.redeemFailMessage.text);
			Assert.Equal(gems + 30, Game.Current.CurrentPlayerProfile.Gem);
		}
		finally
		{
			Environment.SetEnvironmentVariable("XAPP_SERVER_HOST", null);
			server.Kill();
		}
	}

	[Fact]
	public void ArenaRoundPaysPerStageAndALossClosesItUntilTheReset()
	{
		LoadGame();
		ArenaManager arena = ArenaManager.Instance;
		var rewards = new System.Collections.Generic.List<string>();
		for (int stage = 1; stage <= 3; stage++)
		{
			// What Battle.ShowArenaDialog does before it offers the round.
			arena.EvaluateSelf();
			Assert.True(arena.IsArenaRoundAvailableNow());
			ArenaManager.ArenaRound round = arena.GetCurrentRound();
			Assert.StartsWith(round.RemoteTeamUsername.StartsWith("botteam:") ? "botteam:" : "enemyteam:RD-", round.RemoteTeamUsername);
			rewards.Add(round.RewardGoldAmount + "/" + round.RewardGemAmount);
			arena.ReportCurrentStageWin();
		}
		Assert.Equal(new[] { "300/1", "400/1", "500/1" }, rewards);
		arena.ReportCurrentStageLose();
		arena.EvaluateSelf();
		Assert.False(arena.IsArenaRoundAvailableNow());
		// "Watch ad" opens the next round at once, from stage 1.
		arena.MakeAvailableNow();
		arena.EvaluateSelf();
		Assert.True(arena.IsArenaRoundAvailableNow());
		Assert.Equal(1, arena.GetArenaBattleStage());
		Assert.Equal(300, arena.GetCurrentRound().RewardGoldAmount);
		Assert.Equal(DateTime.Today.AddDays(1), arena.GetNextRoundAvailableTime());
	}

	[Fact]
	public void GachaDrawsFollowTheTierWeights()
	{
		var crew = BellaRo.Entity.Gajapong.Data.GajapongScriptableObject.LoadFromResouresFolder(Settings.GAJAPONG_TYPE_CREW);
		UnityEngine.Random.InitState(7);
		int epic = 0;
		string tier;
		for (int i = 0; i < 1000; i++) if (crew.RandomItemKey(out tier) == "Leo01") epic++;
		Assert.InRange(epic, 160, 240);
	}
}
