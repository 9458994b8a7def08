using System;
using System.IO;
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
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Host.Step();
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		Host.Step();
	}

	[Fact]
	public void Explore()
	{
		var log = new StreamWriter("/tmp/battle-log.txt") { AutoFlush = true };
		Console.SetOut(log);
		EnterBattle();
		for (int i = 0; i < 14; i++)
		{
			Host.Wait(1);
			if (i == 2 || i == 6) Tap(640, 360);
			if (i == 4) Click("Choices0");
			var m = MissionManager.Current;
			Console.WriteLine("=== t" + i + " state " + m.State + " scene " + (m.Scene == null ? "null" : m.Scene.GetType().Name + (m.Scene is CommandScene ? " " + ((CommandScene)m.Scene).Command : "")) + " mode " + Battle.Current.Mode + " inbattle " + Battle.Current.IsInBattle() + " enemy " + (Game.Current.EnemyTeam.Ship != null));
			foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
				if (label.gameObject.activeInHierarchy && label.text != "") Console.WriteLine("LABEL " + label.name + ": " + label.text);
		}
		log.Flush();
	}
}
