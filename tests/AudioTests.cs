using System.Collections.Generic;
using BellaRo;
using UnityEngine;
using Xunit;

public class AudioTests : EngineTest
{
	// A looping engine hum, as a ship plays it.
	readonly SFX mHum = new SFX { Clip = AudioClip.Create("Hum", 44100, 1, 44100, false), Loop = true };

	AudioSource PlayHum()
	{
		SFXPlayer player = SFXPlayer.AddSFXPlayerToGameObject(new GameObject("Ship"), AudioPriority.High, AudioCurve.Linear, false);
		player.Play(mHum);
		return player.GetComponent<AudioSource>();
	}

	// The title scene once its opening animation has run and its buttons are set up.
	static void StartTitle()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
		Host.Wait(6);
	}

	[Fact]
	public void MutingSoundEffectsStopsThemAndLastsAcrossRestart()
	{
		StartTitle();
		AudioSource hum = PlayHum();
		Host.Step();
		Assert.True(hum.isPlaying);

		// The player opens the title's settings and turns sound effects off.
		Click("BttnSettings");
		Click("BttnSoundEffectOptionOff");
		Assert.False(hum.isPlaying);

		// After a restart the setting still holds: playing takes no source at all.
		Restart();
		StartTitle();
		Assert.Null(PlayHum());
	}

	// Reset progress keeps the music option: turned off on the title before a reset, it is off after it and after a restart.
	[Fact]
	public void MusicTurnedOffStaysOffAcrossAResetAndARestart()
	{
		StartTitle();
		Click("BttnSettings");
		Click("BttnBGMOptionOff");
		Click("BttnResetProgress");
		Host.Wait(1);
		Click("confirmButton");
		Host.Wait(1);
		Click("confirmButton");
		Host.Wait(1);
		Assert.Equal("SplashScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.True(AudioController.Instance.MuteBgm);

		Restart();
		StartTitle();
		Assert.True(AudioController.Instance.MuteBgm);

		// Turned on again on the title (past the patch notes, which the reset shows again), before the save is loaded: the
		// game's next save keeps it on.
		Click("BttnClose");
		Host.Wait(1);
		Click("BttnSettings");
		Click("BttnBGMOptionOn");
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();
		Game.Current.SaveData();
		Assert.False(AudioController.Instance.MuteBgm);
	}

	static List<string> RecordAchievementReports()
	{
		var reports = new List<string>();
		Application.logMessageReceived += (message, stack, type) => { if (message.StartsWith("AchievementManager - report")) reports.Add(message); };
		UserStatRecorder.Instance.OnlyUnityEditor__ClearAll();
		return reports;
	}

	[Fact]
	public void WinPassingThresholdReportsItsAchievementOnce()
	{
		List<string> reports = RecordAchievementReports();
		for (int i = 0; i < 6; i++) UserStatRecorder.Instance.ReportPlayerWinTheBattle();
		Assert.Equal(new[] { "AchievementManager - report " + GPGSIds.achievement_beginners_luck + ": 100%" }, reports);
	}

	// Each of the recorder's fifteen keys must reach a platform id of its own.
	[Fact]
	public void EveryThresholdReportsItsOwnPlatformAchievement()
	{
		List<string> reports = RecordAchievementReports();
		UserStatRecorder stats = UserStatRecorder.Instance;
		for (int i = 0; i < 5000; i++) stats.ReportPlanetIsExplored(Settings.PLANET_SHOP, true);
		for (int i = 0; i < 500; i++) stats.ReportPlayerWinTheBattle();
		foreach (int gold in new[] { 1000, 99000, 900000 }) stats.ReportPlayerGainGold(gold);
		foreach (int gold in new[] { 1000, 9000, 90000 }) stats.ReportPlayerSpendGold(gold);
		stats.StartRecordPlayTime();
		foreach (float seconds in new[] { 3600f, 32400f, 324000f }) stats.Update(seconds);
		Assert.Equal(15, new HashSet<string>(reports).Count);
		Assert.All(reports, r => Assert.EndsWith("_ID: 100%", r));
	}
}
