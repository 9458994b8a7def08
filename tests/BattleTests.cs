using System;
using BellaRo;
using UnityEngine;
using Xunit;

public class BattleTests : EngineTest
{
	static void EnterBattle()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
		Host.Step();
		Game.Current.LoadLastPlayedRemoteUser();
		Game.Current.LoadData();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Battle");
		Host.Step();
	}

	static void Tap(float x, float y)
	{
		Host.SetMousePosition(x, y);
		Host.SetMouseButton(0, true);
		Host.Step();
		Host.SetMouseButton(0, false);
		Host.Step();
	}

	static void Click(string name)
	{
		GameObject target = Program.Find(name);
		Assert.NotNull(target);
		Program.Click(target);
	}

	// A new game starts the main story at the start beacon: its text, its question, then the enemy and the battle.
	[Fact]
	public void FirstMainStoryMissionPlaysToItsBattle()
	{
		EnterBattle();
		Host.Wait(2);
		Assert.Equal(Battle.SceneMode.Dialog, Battle.Current.Mode);
		Assert.NotEqual("", DialogUI.Current.LblText.text);
		Assert.Equal(2600, Game.Current.CurrentPlayerProfile.Gold);
		Tap(640, 360);
		Host.Wait(1);
		Assert.IsType<QuestionScene>(MissionManager.Current.Scene);
		Click("Choices0");
		Host.Wait(2);
		Assert.True(Battle.Current.IsInBattle());
		Assert.Equal(Battle.SceneMode.Battle, Battle.Current.Mode);
		Assert.NotNull(Game.Current.EnemyTeam.Ship);
	}

	// In the first battle, the player taps a crew member, then the weapon room: the crew walks there and mans it.
	[Fact]
	public void CrewSentToTheWeaponRoomMansIt()
	{
		EnterBattle();
		Host.Wait(2);
		Tap(640, 360);
		Host.Wait(1);
		Click("Choices0");
		Host.Wait(6);
		Camera camera = CameraSplit.Current.LeftCamera;
		Crew crew = Game.Current.Team.CrewsOnBoard[0];
		WeaponModule weapon = Game.Current.Team.Ship.GetComponentsInChildren<WeaponModule>()[0];
		Assert.False(weapon.IsManned);
		Vector3 point = camera.WorldToScreenPoint(crew.Block.Position + new Vector3(0.5f, 0.3f, 0));
		Tap(point.x, point.y);
		point = camera.WorldToScreenPoint(weapon.transform.position + new Vector3(0.5f, 0.3f, 0));
		Tap(point.x, point.y);
		Host.Wait(5);
		Assert.True(weapon.IsManned);
	}
}
