/*
 * Checks the game's initial data through the engine host. One test loads the last remote user's
 * data and the hangar's first team, then compares the flown ship's name, its sorted module names
 * and the crew's database keys and tutorial ids. The other walks the main story mission's chain of
 * scenes, answers each question with its first answer, and records the kind of every scene it
 * passes.
 */
using System;
using System.IO;
using System.Linq;
using BellaRo;
using UnityEngine;
using Xunit;

public class GameDataTests : EngineTest
{
	[Fact]
	public void NewGameLoadsTheStarterTeamFromTheInitialData()
	{
		// A Game left by an earlier test is reused; otherwise one is added to a new object, so the
		// loads below always have a Game.Current to work on.
		if (Game.Current == null) new GameObject("Game").AddComponent<Game>();
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();

		Assert.True(Hangar.Current.LoadTeam(Game.Current.Team, Hangar.Current.GetTeamGuids(0)));
		Ship ship = Game.Current.Team.Ship;
		Assert.Equal("Starcat", ship.ShipName);
		Assert.Equal(new[] { "Bridge Mk1", "Engine Mk1", "Infirmary Mk1", "Laser Mk1", "Shield Mk1", "Unnamed", "Unnamed" }, ship.GetComponentsInChildren<Module>().Select(m => m.ItemName).OrderBy(n => n, StringComparer.Ordinal));
		Assert.Equal(new[] { "CommonF01", "CommonM01" }, Game.Current.Team.CrewsOnBoard.ConvertAll(c => c.Data.DatabaseKey).OrderBy(k => k, StringComparer.Ordinal));
		// The first tutorial's crew 1 and 2.
		Assert.Equal(new[] { 1, 2 }, Game.Current.Team.CrewsOnBoard.ConvertAll(c => (int)c.TutorialReferID).OrderBy(id => id));
	}

	[Fact]
	public void MainStoryFirstMissionPlaysItsScenesToTheBattle()
	{
		Mission mission = Mission.CreateFromResource("Mission/Quest/MainStory");
		Assert.Equal(Settings.BOOTSTRAP_MISSION_NAME, mission.Name);
		string played = "";
		for (MissionScene scene = mission.OpeningScene; scene != null; scene = scene.Next)
		{
			// Each scene adds a token: a command scene adds " C" and its command number, a text
			// scene " T", and any other scene " Q". The expected string therefore names seven
			// scenes in order.
			played += scene is CommandScene ? " C" + ((CommandScene)scene).Command : scene is TextScene ? " T" : " Q";
			// A question scene gets its first answer and a zero-time update before the loop reads
			// its Next.
			if (scene is QuestionScene)
			{
				((QuestionScene)scene).SelectAnswer(0);
				scene.Update(0);
			}
		}
		Assert.Equal(" C310 C8 T Q C1 C9 C4", played);
		// Following Next three times from the opening reaches the fourth scene, the Q in that
		// string. Its first answer must lead to a command scene with this text.
		Assert.Equal("RD-RS-103", ((CommandScene)((QuestionScene)mission.OpeningScene.Next.Next.Next).Answers[0].Scene).Text);
		Assert.NotNull(mission.EnemyDestoryedScene);
		Assert.NotNull(Mission.CreateFromResource("Mission/MainStory/Mission1-2"));
	}
}
