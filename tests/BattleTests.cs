using System;
using System.Linq;
using BellaRo;
using UnityEngine;
using Xunit;

public class BattleTests : EngineTest
{
	// A new game's battle scene, its first tutorial played.
	static void EnterBattle()
	{
		LoadNewGame();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Battle");
		Host.Wait(3);
		PlayTheFirstTutorial();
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

	// The first battle as a new player reaches it: the mission's text, the first answer, then the split view settles.
	// A module item, when given, is fitted first.
	static void StartFirstBattle(string item = null)
	{
		EnterBattle();
		Host.Wait(2);
		if (item != null) Fit(item);
		Tap(640, 360);
		Host.Wait(1);
		Click("Choices0");
		Host.Wait(8);
	}

	// A module item fitted as the module install page fits one: over the room of its type, or into the empty slot that
	// stands for it; a cloak, which has no slot on the starter ship (the store's ships have one), over the shield room of its size.
	static void Fit(string name)
	{
		ModuleItem item = ModuleItemDB.CachedAllModuleItemsDB.QueryByName(name);
		Ship ship = Game.Current.Team.Ship;
		Module room = ship.GetComponentsInChildren<Module>(true).OrderBy(m => m is EmptySpaceModule).First(m => m.RoomType == item.GetModuleType()
			|| (m as EmptySpaceModule)?.SubtitueRoomType == item.GetModuleType() || item.GetModuleType() == Settings.ROOM_CLOAK && m.RoomType == Settings.ROOM_SHIELD);
		Module module = room.RoomType != item.GetModuleType() ? UnityEngine.Object.Instantiate(ShipDrawer.GetRoomPrefab(item.GetModuleType(), 1), room.transform.position, Quaternion.identity).GetComponent<Module>() : room;
		module.CopyFromModuleData(item.Data);
		module.UpdateToSelfModuleData();
		module.UpdateModuleAppearance();
		if (module == room) return;
		Assert.True(ship.ReplaceModule(room, module));
		UnityEngine.Object.Destroy(room.gameObject);
		BattleUI.Current.RefreshWeaponSkillCards();
	}

	// In the first battle, the player taps a crew member, then the shield room: the crew walks there and mans it.
	[Fact]
	public void CrewSentToTheShieldRoomMansIt()
	{
		StartFirstBattle();
		ShieldModule shield = Game.Current.Team.Ship.GetComponentsInChildren<ShieldModule>()[0];
		Assert.False(shield.IsManned);
		SendCrew(Game.Current.Team.CrewsOnBoard[1], shield);
		Host.Wait(5);
		Assert.True(shield.IsManned);
	}

	// A hint pointer moved on to a new target while still attached to another first lets the last one go, then takes the
	// new one: the crew it points at reaches its callback, a label or a room keeps it beside
	// its target, a swipe hint keeps its panel.
	[Fact]
	public void HintPointerMovedOnWhileAttachedTakesItsNewTarget()
	{
		EnterBattle();
		HintPointerController pointer = UnityEngine.Object.Instantiate(TutorialController.Current.HintPointerPrefab).GetComponent<HintPointerController>();
		Crew crew = Game.Current.Team.CrewsOnBoard[0];
		Room room = Game.Current.Team.Ship.FindRoom(Settings.ROOM_SHIELD);
		object clicked = null;
		pointer.AttachTo(room, null, 3);
		pointer.AttachTo(crew, (hint, attached) => clicked = attached, 3);
		TapInShip(crew.Block.Position);
		Assert.Same(crew, clicked);
		pointer.PointAt(BattleUI.Current.PlayerEvadeLabel, 1);
		Assert.Same(BattleUI.Current.PlayerEvadeLabel.transform.parent, pointer.transform.parent);
		pointer.ShowUISwipeGestureHintBetween(BattleUI.Current.PlayerHullLabel.transform, BattleUI.Current.PlayerEvadeLabel.transform, Vector3.zero);
		Host.Step();
		Assert.NotNull(pointer.transform.parent?.GetComponent<UIPanel>());
		pointer.PointAt(room, 3);
		Assert.Same(room.Module.transform, pointer.transform.parent);
		pointer.Detach();
	}

	// The player mans the weapon and drags the weapon card onto the enemy's weapon room (on screen once the enemy
	// side is in focus) each time it has charged. The enemy explodes, its reaction scene and the reward panel show,
	// and the collected reward is saved.
	[Fact]
	public void FirstBattleIsWonAndItsRewardCollectedAndSaved()
	{
		StartFirstBattle();
		Team team = Game.Current.Team;
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		Host.Wait(3);
		GameObject card = Program.Find("WeaponCardPrefab(Clone)/Sprite");
		Ship enemy = Game.Current.EnemyTeam.Ship;
		for (int i = 0; i < 12 && enemy.HealthDamages < enemy.Health; i++)
		{
			Program.Drag(card, 911, 288);
			Host.Wait(0.5f);
		}
		Host.Wait(15);
		Assert.False(Battle.Current.IsInBattle());
		Assert.Contains("done for", DialogUI.Current.LblText.text);
		Tap(640, 360);
		Host.Wait(3);
		Assert.EndsWith("Gold", Program.Find("CellControllerPrefab(Clone)/Content/LblItemNameLine1").GetComponent<UILabel>().text);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(3);
		int gold = Game.Current.CurrentPlayerProfile.Gold;
		Assert.True(gold > 2600);
		Game.Current.LoadData();
		Assert.Equal(gold, Game.Current.CurrentPlayerProfile.Gold);
		Assert.Equal(1f, Game.Current.CurrentPlayerProfile.OverallProgress);
	}

	// A hostile enemy captain (script command 251) puts its crew on its tasks and fires at the player's ship.
	[Fact]
	public void HostileEnemyCaptainMansItsWeaponAndFires()
	{
		StartFirstBattle();
		Team enemy = Game.Current.EnemyTeam;
		int damage = Game.Current.Team.Ship.HealthDamages;
		Assert.IsType<WolfCaptain>(enemy.Captain);
		enemy.Captain.MakeHostile();
		Host.Wait(12);
		Assert.True(enemy.Ship.GetComponentsInChildren<WeaponModule>()[0].IsManned);
		Assert.True(Game.Current.Team.Ship.HealthDamages > damage);
	}

	// The player's ship, one hit from its end past story progress 5.25, destroyed by the hostile enemy: the game-over scene.
	static void LoseTheShipPastProgress5_25()
	{
		Game.Current.CurrentPlayerProfile.SetOverallProgress(5.5f);
		Ship ship = Game.Current.Team.Ship;
		ship.HealthDamages = (byte)(ship.Health - 1);
		Game.Current.EnemyTeam.Captain.MakeHostile();
		Host.Wait(25);
		Assert.Equal("GameOver", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Host.Wait(2);
	}

	// The player's ship destroyed past story progress 5.25: the game-over scene takes its 10 % gold penalty and some of
	// each crew member's experience, which its page tells, and the player starts again in the battle scene.
	[Fact]
	public void ShipLostGoesToGameOverWithItsPenaltyAndBackToBattle()
	{
		StartFirstBattle();
		int experience = Game.Current.Team.CrewsOnBoard[0].PilotSkillExperience += 400;
		Game.Current.Team.CrewsOnBoard[1].PilotSkillExperience = 100;
		LoseTheShipPastProgress5_25();
		Assert.Equal(260, GameOverUIPage.CURRENT_PENALTY_GOLD);
		Assert.Contains("1% of each skill's experience", Program.Find("PenaltyDialog/LblCrewExpLostDescription").GetComponent<UILabel>().text);
		Click("BttnGameOverDialogOk");
		Assert.InRange(Game.Current.Team.CrewsOnBoard[0].PilotSkillExperience, experience - 400, experience - 1);
		Assert.Equal(100, Game.Current.Team.CrewsOnBoard[1].PilotSkillExperience);
		Host.Wait(5);
		Assert.Equal("Battle", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(2340, Game.Current.CurrentPlayerProfile.Gold);
	}

	// A game over past progress 5.25 whose roll dooms a crew member (kept in the revive list, as for a restart during the dialog):
	// back in battle the revive dialog asks; RIP (confirmed) takes the crew member off the team, Revive (2,000 gold paid) keeps
	// them; either closes it, the ship is restored and the battle goes on.
	[Theory]
	[InlineData("BttnRIP")]
	[InlineData("BttnRevive")]
	public void GameOverReviveDialogTakesItsAnswer(string button)
	{
		StartFirstBattle();
		LoseTheShipPastProgress5_25();
		string doomed = Game.Current.Team.CrewsOnBoard[1].CrewName;
		PlayerPrefsWrapper.AddReviveCrew(doomed);
		Click("BttnGameOverDialogOk");
		Host.Wait(5);
		Click(button);
		Host.Wait(1);
		Click("confirmButton");
		Host.Wait(2);
		Assert.Null(Program.Find(button));
		Assert.Equal(button == "BttnRevive" ? 340 : 2340, Game.Current.CurrentPlayerProfile.Gold);
		Assert.Equal(0, Game.Current.Team.Ship.HealthDamages);
		Assert.False(PlayerPrefsWrapper.GameWasOver);
		Assert.Equal(button == "BttnRevive", Game.Current.Team.CrewsOnBoard.Exists(crew => crew.CrewName == doomed));
	}

	// The main story's third mission, at the beacon the station's mission bookmarks (the pirates of the first paid off), its
	// text tapped away: its pirate's battle begins.
	static void StartTheThirdMission()
	{
		EnterBattle();
		Host.Wait(2);
		PayThePiratesOff();
		Beacon beacon;
		StaticBeaconManager.Current.TryGetStaticBeacon("Quest1-2", out beacon);
		WarpTo(beacon);
		PlayTheStationMission();
		StaticBeaconManager.Current.TryGetStaticBeacon("Quest1-3", out beacon);
		WarpTo(beacon);
		Tap(640, 360);
		Host.Wait(2);
	}

	// The third mission's pirate is made hostile by its script (command 251): it mans its weapon and fires at the player's ship.
	[Fact]
	public void ThirdMissionsPirateFiresAtThePlayer()
	{
		StartTheThirdMission();
		Assert.Equal(BattleState.HOSTILE, Game.Current.EnemyTeam.Captain.State);
		int damage = Game.Current.Team.Ship.HealthDamages;
		Host.Wait(12);
		Assert.True(Game.Current.Team.Ship.HealthDamages > damage);
	}

	// The third mission's surrender threshold (command 253, three quarters of the hull): the player's first hit takes the pirate
	// to it, it surrenders, the battle ends and the mission's reaction plays once, paying its reward.
	[Fact]
	public void EnemySurrendersAtItsHullThreshold()
	{
		StartTheThirdMission();
		Assert.Equal(75f, Game.Current.EnemyTeam.Captain.SurrenderHullPercent);
		Team team = Game.Current.Team;
		team.SetInvincible(true);
		Host.Wait(6);
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		Host.Wait(3);
		int gold = Game.Current.CurrentPlayerProfile.Gold;
		Program.Drag(Program.Find("WeaponCardPrefab(Clone)/Sprite"), 911, 288);
		Host.Wait(15);
		Assert.Equal(1, Game.Current.EnemyTeam.Ship.HealthDamages);
		Assert.False(Battle.Current.IsInBattle());
		Assert.Contains("leader is beaten", DialogUI.Current.LblText.text);
		Tap(640, 360);
		Host.Wait(3);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(3);
		Assert.InRange(Game.Current.CurrentPlayerProfile.Gold - gold, 200, 350);
		Assert.Equal(3f, Game.Current.CurrentPlayerProfile.OverallProgress);
	}

	// The hit roll (Ship.CanDodgeBullet, 0.01 × (accuracy + 50 − evasion) against a roll; evasion counts once the enemy
	// mans its bridge): a ship evading far past any accuracy dodges every shot. A shot that lands on a room
	// (Ship.OnBulletHit) damages the hull, the room's module and the crew standing in it.
	[Fact]
	public void ShotAtAnEvasiveShipMissesAndOneThatLandsDamagesTheRoomAndItsCrew()
	{
		StartFirstBattle();
		Team team = Game.Current.Team;
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		team.SetInvincible(true);
		Team enemy = Game.Current.EnemyTeam;
		enemy.Captain.MakeHostile();
		Host.Wait(12);
		UnityEngine.Random.InitState(1);
		GameObject card = Program.Find("WeaponCardPrefab(Clone)/Sprite");
		enemy.Ship.Evasion = 255;
		for (int i = 0; i < 3; i++)
		{
			Program.Drag(card, 911, 288);
			Host.Wait(3);
		}
		Assert.Equal(0, enemy.Ship.HealthDamages);
		enemy.Ship.Evasion = 0;
		WeaponModule room = enemy.Ship.GetComponentsInChildren<WeaponModule>()[0];
		Crew gunner = enemy.CrewsOnBoard.Find(crew => crew.Block.Module == room);
		Program.Drag(card, 911, 288);
		for (int i = 0; i < 90 && enemy.Ship.HealthDamages == 0; i++) Host.Step();
		Assert.True(enemy.Ship.HealthDamages > 0);
		Assert.True(room.HealthDamages > 0);
		Assert.True(gunner.HealthDamages > 0);
	}

	// A script's `gold high` reward scales with the player's sector: sector 3 gives 800 to 950 gold.
	[Fact]
	public void ScriptGoldRewardScalesWithTheSector()
	{
		EnterBattle();
		Host.Wait(2);
		PlayerProfile profile = Game.Current.CurrentPlayerProfile;
		profile.Sector = 3;
		int gold = profile.Gold;
		Battle.Current.ClearAllReward();
#pragma warning disable CS0618
		CommandScene reward = new CommandScene(CommandScene.COMMAND_REWARD) { Text = "gold high" };
#pragma warning restore CS0618
		reward.Initial();
		reward.Update(0);
		Battle.Current.CommitReward();
		Assert.InRange(profile.Gold - gold, 800, 950);
	}

	// In the first battle with that weapon fitted, against an enemy that cannot be destroyed, the player mans the weapon and
	// drags its card onto the enemy's weapon room once; the shot flies, strikes and its effects run their course.
	static Ship FireFittedWeaponOnce(string weapon, float seconds)
	{
		StartFirstBattle(weapon);
		Team team = Game.Current.Team;
		Game.Current.EnemyTeam.SetInvincible(true);
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		Host.Wait(3);
		Assert.Equal(8, team.Missiles);
		Program.Drag(Program.Find("WeaponCardPrefab(Clone)/Sprite"), 911, 288);
		Host.Wait(seconds);
		return Game.Current.EnemyTeam.Ship;
	}

	// A missile hits the room aimed at and spends one of the team's missiles.
	[Fact]
	public void MissileHitsTheRoomAndSpendsAMissile()
	{
		Ship enemy = FireFittedWeaponOnce("Missile Mk1", 8);
		Assert.Equal(1, enemy.HealthDamages);
		Assert.Equal(1, enemy.GetComponentsInChildren<WeaponModule>()[0].HealthDamages);
		Assert.Equal(7, Game.Current.Team.Missiles);
	}

	// A beam charges, then sweeps the whole row of the room aimed at: each room on that row is damaged, the hull once,
	// and no missile is spent.
	[Fact]
	public void BeamSweepsTheRowOfItsTarget()
	{
		Ship enemy = FireFittedWeaponOnce("Beam Mk1", 8);
		Assert.Equal(1, enemy.HealthDamages);
		Assert.True(enemy.GetComponentsInChildren<Module>().Count(module => module.HealthDamages > 0) > 1);
		Assert.Equal(8, Game.Current.Team.Missiles);
	}

	// A bomb sticks to the room it hits and goes off after its countdown (prefab Bomb 1: 3 seconds).
	[Fact]
	public void BombGoesOffAfterItsCountdown()
	{
		Ship enemy = FireFittedWeaponOnce("Bomb Mk1", 0.5f);
		Host.Wait(Game.Current.Bullets.ElementAt(0).TimeToReachTarget + 1);
		Assert.Equal(0, enemy.HealthDamages);
		Assert.Equal(7, Game.Current.Team.Missiles);
		Host.Wait(2.5f);
		Assert.Equal(1, enemy.HealthDamages);
		Assert.Equal(1, enemy.GetComponentsInChildren<WeaponModule>()[0].HealthDamages);
	}

	// A cluster missile spends one missile and splits into its three sub-missiles over the cells around its target.
	[Fact]
	public void ClusterMissileSplitsIntoSubMissiles()
	{
		FireFittedWeaponOnce("Cluster Missile Mk1", 0.5f);
		Assert.Equal(7, Game.Current.Team.Missiles);
		// The cluster and its sub-missiles, until it leaves.
		Assert.Equal(4, Game.Current.Bullets.Count);
	}

	// Elemental shots at the hostile enemy's manned weapon room (Ship.OnBulletHit), each weapon fitted in turn: fire sets the
	// room burning, ice freezes it and puts the fire out, gas puts its gunner to sleep, an ion shot short-circuits its module.
	[Fact]
	public void ElementalShotsBurnFreezeGasAndShortCircuitTheRoomTheyHit()
	{
		StartFirstBattle();
		Team team = Game.Current.Team, enemy = Game.Current.EnemyTeam;
		team.SetInvincible(true);
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		enemy.Captain.MakeHostile();
		Host.Wait(12);
		UnityEngine.Random.InitState(1);
		WeaponModule room = enemy.Ship.GetComponentsInChildren<WeaponModule>()[0];
		Crew gunner = enemy.CrewsOnBoard.Find(crew => crew.Block.Module == room);
		Block block = gunner.Block;
		Func<bool>[] effects = { () => block.IsOnFire, () => block.IsFreezed && !block.IsOnFire, () => gunner.State == CrewState.Sleep, () => room.IsShortCircuit };
		string[] weapons = { "Fire Laser", "Ice Laser", "Gas Laser", "Ion Laser" };
		for (int i = 0; i < weapons.Length; i++)
		{
			Fit(weapons[i]);
			Host.Wait(1.5f);
			Program.Drag(Program.Find("WeaponCardPrefab(Clone)/Sprite"), 911, 288);
			for (int step = 0; step < 300 && enemy.Ship.HealthDamages == i; step++) Host.Step();
			Assert.True(effects[i](), weapons[i]);
		}
	}

	// The player mans a fitted cloak and the bridge and taps the cloak card once it has charged (10 s from the battle start):
	// the ship cloaks, and its evasion, which the enemy's hit roll counts against, rises by the cloak's 50 for 5 seconds.
	[Fact]
	public void CloakRaisesTheShipsEvasionForItsDuration()
	{
		StartFirstBattle("Cloak Mk1");
		Team team = Game.Current.Team;
		CloakModule cloak = team.Ship.GetComponentsInChildren<CloakModule>()[0];
		SendCrew(team.CrewsOnBoard[0], cloak);
		SendCrew(team.CrewsOnBoard[1], team.Ship.GetComponentsInChildren<BridgeModule>()[0]);
		Host.Wait(4);
		int evasion = team.Ship.GetActiveEvasion();
		Program.Click(BattleUI.Current.GetCloakTaskCard().TaskButton.gameObject);
		Host.Step();
		Assert.True(cloak.IsCloaking);
		Assert.Equal(evasion + 50, team.Ship.GetActiveEvasion());
		Host.Wait(5);
		Assert.False(cloak.IsCloaking);
		Assert.Equal(evasion, team.Ship.GetActiveEvasion());
	}

	// Auto-fire (the battle's auto-fire button, turned on first): the player drags the weapon card onto the enemy's weapon room
	// once, and the weapon fires at that room again each time it has charged.
	[Fact]
	public void AutoFireFiresTheChargedWeaponAgainAtItsLastTarget()
	{
		StartFirstBattle();
		Click("AutoFire_Button");
		Team team = Game.Current.Team;
		Ship enemy = Game.Current.EnemyTeam.Ship;
		Game.Current.EnemyTeam.SetInvincible(true);
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		Host.Wait(3);
		Program.Drag(Program.Find("WeaponCardPrefab(Clone)/Sprite"), 911, 288);
		Host.Wait(12);
		Assert.True(enemy.HealthDamages > 1);
	}
}
