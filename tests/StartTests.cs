using BellaRo;
using UnityEngine;
using Xunit;
using Scenes = UnityEngine.SceneManagement.SceneManager;

/// <summary>
/// The start as a new player goes through it, from scene 0 of the player's scene list.
/// </summary>
public class StartTests : EngineTest
{
	// Splash and title, to the end of its opening animation.
	static void Launch()
	{
		Host.LoadFirstScene();
		Host.Wait(12);
		Assert.Equal("TitleScene", Scenes.GetActiveScene().name);
	}

	[Fact]
	public void NewGameReachesTheFirstMissionAndLaterStartsResumeTheSave()
	{
		PlayerPrefsWrapper.HasShownPatchUpdateInfoDialog = false;
		Launch();
		// The first start shows this build's patch notes.
		Click("BttnClose");
		Host.Wait(1);
		Click("BttnTouchToStart");
		Host.Wait(5);
		UIInput input = Program.Find("InputDisplayName").GetComponent<UIInput>();
		input.value = "Captain";
		input.Submit();
		Click("BttnOk");
		Host.Wait(5);
		Assert.Equal("IntroScene", Scenes.GetActiveScene().name);
		Click("bttnScreenInteruptButton");
		Host.Wait(0.5f);
		Click("bttnSkipIntro");
		Host.Wait(10);

		Assert.Equal("Battle", Scenes.GetActiveScene().name);
		Assert.Equal("Starcat", Game.Current.Team.Ship.ShipName);
		Assert.Equal(2, Game.Current.Team.CrewsOnBoard.Count);
		Assert.Equal(Settings.BOOTSTRAP_MISSION_NAME, MissionManager.Current.Mission.Name);
		// The new game begins with the first tutorial (script command 310), on the starter ship's rooms, its medbay included;
		// played through, it gives the menu back and the first mission's text follows.
		Assert.Equal("This is your spaceship, Commander.", TutorialUI.Current.LabelMessage.text);
		Assert.NotNull(Game.Current.Team.Ship.FindRoom(Settings.ROOM_INFIRMARY));
		PlayTheFirstTutorial();
		Assert.True(TutorialController.Current.IsTutorialFinish);
		Assert.True(BattleUI.Current.MenuSprite.GetComponent<NGUIButtonEvent>().enabled);
		Assert.Equal("Captain, an unknown ship is closing in on us. It does not answer our calls.", Program.Find("DialogUI/LblText").GetComponent<UILabel>().text);

		// A second start: the name and the intro were once only; the same user.
		Restart();
		Launch();
		Click("BttnTouchToStart");
		Host.Wait(8);
		Assert.Equal("Battle", Scenes.GetActiveScene().name);
		Assert.Equal("Captain", Game.Current.CurrentRemoteUser.DisplayName);

		// The third start (no fan page followed, none opened for 14 days) shows the patch notes, then the tech info with the
		// fan-page button; a tap outside closes each.
		Restart();
		Launch();
		Tap(5, 5);
		Host.Wait(1);
		Assert.NotNull(Program.Find("TechnicalInfoDialog"));
		Tap(5, 5);
		Host.Wait(1);
		Click("BttnTouchToStart");
		Host.Wait(8);
		Assert.Equal("Battle", Scenes.GetActiveScene().name);
	}

	// More Games leaves the game for the store's page; back from it, the title takes input again: Settings opens.
	[Fact]
	public void TitleTakesInputAgainAfterMoreGames()
	{
		Launch();
		Click("BttnMoreGames");
		Host.Wait(1);
		Click("BttnSettings");
		Assert.True(Object.FindObjectOfType<TitleScene>().SettingsDialog.activeSelf);
	}
}
