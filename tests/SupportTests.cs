using System;
using System.Linq;
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;
using Xunit;

public class SupportTests : EngineTest, IDisposable
{
	readonly Camera mCamera;

	public SupportTests()
	{
		OpenAllInput();
		// An orthographic UI camera at the origin: 72 pixels a unit, the screen centre (640, 360) on (0, 0).
		mCamera = new GameObject("UICamera").AddComponent<Camera>();
		mCamera.orthographic = true;
		mCamera.transform.position = new Vector3(0f, 0f, -10f);
		mCamera.gameObject.AddComponent<UICamera>();
	}

	// Input layers are static, as in the game: each test starts and ends with all of them open.
	static void OpenAllInput()
	{
		InputWrapper.SetEnableOnly(Settings.INPUT_LAYER_ALL);
		InputWrapper.UnsetLimitedClickableArea();
		InputWrapper.EnableMainInputWarpper();
	}

	void IDisposable.Dispose()
	{
		OpenAllInput();
		Dispose();
	}

	static NGUIButtonEvent MakeButton(float x, byte layer)
	{
		GameObject go = new GameObject("Button");
		go.transform.position = new Vector3(x, 0f, 0f);
		go.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0f);
		UISprite sprite = go.AddComponent<UISprite>();
		sprite.width = sprite.height = 2;
		NGUIButtonEvent button = go.AddComponent<NGUIButtonEvent>();
		button.InputLayer = layer;
		return button;
	}

	[Fact]
	public void ButtonOnDisabledLayerIgnoresClick()
	{
		NGUIButtonEvent dialogButton = MakeButton(-3f, Settings.INPUT_LAYER_DIALOG);
		NGUIButtonEvent hudButton = MakeButton(3f, Settings.INPUT_LAYER_DEFAULT);
		int dialogClicks = 0, hudClicks = 0;
		dialogButton.OnClicked += b => dialogClicks++;
		hudButton.OnClicked += b => hudClicks++;
		Host.Step();

		// A dialog opens as ConfirmDialogUI does: only its layer takes input.
		InputWrapper.SetEnableOnly(Settings.INPUT_LAYER_DIALOG);
		Tap(640f - 3f * 72f, 360f);
		Tap(640f + 3f * 72f, 360f);
		Assert.Equal(1, dialogClicks);
		Assert.Equal(0, hudClicks);
	}

	// The tutorial pointer limits presses to a widget's screen rectangle; the main gate shuts all input.
	[Fact]
	public void PressesOutsideLimitedAreaOrWhileGateShutAreIgnored()
	{
		NGUIButtonEvent button = MakeButton(0f, Settings.INPUT_LAYER_DEFAULT);
		Bounds area = Utility.GetUIWidgetBoundaryInScreenSpace(mCamera, button.transform);
		InputWrapper.SetLimitedClickableArea(area.min, area.size.x, area.size.y);

		Assert.Equal(new[] { true, false, false }, new[] { PressAt(640f, 360f), PressAt(640f + 100f, 360f), PressAt(640f, 360f - 100f) });
		InputWrapper.DisableMainInputWarpper();
		Assert.False(PressAt(640f, 360f));
		InputWrapper.EnableMainInputWarpper();
		InputWrapper.SetDisable(Settings.INPUT_LAYER_DEFAULT);
		Assert.False(PressAt(640f, 360f));
	}

	static bool PressAt(float x, float y)
	{
		Host.SetMousePosition(x, y);
		Host.SetMouseButton(0, true);
		Host.Step();
		bool down = InputWrapper.GetMouseButtonDown(0, Settings.INPUT_LAYER_DEFAULT);
		Host.SetMouseButton(0, false);
		Host.Step();
		return down;
	}

	// A launch as far as the player: the title brings the persistent objects, then the last user is loaded.
	static void StartTitleWithUser()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
		Host.Step();
		Game.Current.LoadLastPlayedRemoteUser();
	}

	static string Describe(Team team)
	{
		return team.Ship.ShipName + " fuel " + team.Fuel
			+ string.Concat(team.Ship.GetComponentsInChildren<Module>().Select(m => ", " + m.ItemName + " damaged " + m.HealthDamages))
			+ string.Concat(team.CrewsOnBoard.Select(c => ", " + c.CrewName + " at " + c.transform.localPosition + " level " + c.PilotSkillLevel));
	}

	// The hangar keeps each ship in a team file written by Utility.SaveTeam; the module catalogue is applied on load.
	[Fact]
	public void SavedTeamLoadsBackSameShipAndCrew()
	{
		StartTitleWithUser();
		Game.Current.LoadData();
		Guid guid = Hangar.Current.GetTeamGuids(0);
		Team team = new Team();
		Hangar.Current.LoadTeam(team, guid);
		team.Fuel = 3;
		team.Ship.GetComponentsInChildren<ShieldModule>()[0].HealthDamages = 1;
		team.CrewsOnBoard[1].CrewName = "Ada";
		team.CrewsOnBoard[1].PilotSkillLevel = 2;
		Hangar.Current.SaveTeam(team, guid);

		Team loaded = new Team();
		Hangar.Current.LoadTeam(loaded, guid);
		Assert.Equal(Describe(team), Describe(loaded));
	}

	// The player's "type" and "click" commands on the name dialog of a new game's preparation scene.
	[Fact]
	public void DisplayNameDialogDropsCharactersItDoesNotAllow()
	{
		StartTitleWithUser();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Preparation");
		Host.Wait(1);
		FirstTimeAskDisplayNameDialog dialog = UnityEngine.Object.FindObjectOfType<FirstTimeAskDisplayNameDialog>();
		dialog.InputDisplayName.value = "Cap'n Jack #1!";
		dialog.InputDisplayName.Submit();
		Host.Step();
		dialog.BttnOk.SendMessage("OnClick");
		Assert.Equal("CapnJack#1", Game.Current.CurrentRemoteUser.DisplayName);
	}
}
