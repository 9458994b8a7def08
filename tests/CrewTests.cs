using System.IO;
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;
using Xunit;

/// <summary>
/// Crew on a ship built as the game builds one: modules and a ladder under the ship, ReloadModules,
/// crew placed by Game.CreateAndAddCrewFromCrewData, hit by Ship.OnBulletHit and run by Game's frame
/// loop. The team is one of its own, not the player's, whose fires only the battle scene's UI shows. Row 0: bridge (columns 0-1, a ladder up from column 0) and engine (2); row 1: shield (0-1)
/// and, cut off from the rest, a second engine (5).
/// </summary>
public class CrewTests : EngineTest
{
	private readonly Game mGame;
	private readonly Ship mShip;
	private readonly Team mTeam = new Team();

	public CrewTests()
	{
		mGame = new GameObject("Game").AddComponent<Game>();
		mShip = mGame.CreateShip(Vector3.zero, Quaternion.identity);
		Place(Room<BridgeModule>("Bridge"), 0, 0);
		Place(Room<EngineModule>("Engine"), 0, 2);
		Place(Room<ShieldModule>("Shield"), 1, 0);
		Place(Room<EngineModule>("Engine"), 1, 5);
		Place(new GameObject("Ladder").AddComponent<LadderController>(), 0, 0);
		mShip.ReloadModules();
		mShip.ReloadCachedModules();
		mTeam.Ship = mShip;
		mShip.Team = mTeam;
		mGame.AddAgent(mShip);
	}

	/// <summary>
	/// The room prefab as ShipDrawer.GetRoomPrefab loads it.
	/// </summary>
	private static T Room<T>(string name) where T : Module
	{
		return ((GameObject)Object.Instantiate(Resources.Load("Prefab/Room/" + name))).GetComponent<T>();
	}

	private void Place(Component part, int row, int column)
	{
		part.transform.parent = mShip.transform;
		part.transform.position = mShip.ShipToWorldPosition(new Vector3(column * Block.WIDTH, row * Block.HEIGHT, 0f));
	}

	/// <summary>
	/// On the first free block; the rooms are listed last module first, so the first crew stands in
	/// the second engine, the next in the shield room.
	/// </summary>
	private Crew AddCrew(string name)
	{
		var data = new CrewData();
		data.CrewName = name;
		return mGame.CreateAndAddCrewFromCrewData(data, mTeam);
	}

	private void Hit(Block block, byte element, byte crewDamage, byte gasDuration)
	{
		var shot = new GameObject("Bullet");
		shot.SetActive(false);
		Bullet bullet = shot.AddComponent<Bullet>();
		bullet.ElementType = element;
		bullet.CrewDamage = crewDamage;
		bullet.GasDamageDuration = gasDuration;
		mShip.OnBulletHit(bullet, block);
	}

	[Fact]
	public void OrderedCrewWalksDownTheLadderAndMansTheRoom()
	{
		AddCrew("Felix");
		Crew crew = AddCrew("Luna");
		Assert.Equal(1, crew.Block.Row);
		Block engine = mShip.BlockAt(0, 2);
		Assert.True(crew.CanMoveTo(engine));
		crew.MoveTo(engine);
		Host.Wait(5f);
		Assert.Same(engine, crew.Block);
		Assert.True(engine.Position + new Vector3(0.5f, 0f, 0f) == crew.transform.position);
		Assert.True(engine.Module.IsManned);
		Assert.False(mShip.BlockAt(1, 0).Module.IsManned);
	}

	[Fact]
	public void DamagePastHealthKillsOnceAndFiresOnDie()
	{
		Crew crew = AddCrew("Oscar");
		int deaths = 0;
		crew.OnDie += c => deaths++;
		Hit(crew.Block, 0, 60, 0);
		Assert.Equal(0, deaths);
		Hit(crew.Block, 0, 60, 0);
		Assert.Equal(1, deaths);
		Assert.True(crew.IsUnconcious());
		Assert.Empty(mTeam.CrewsOnBoard);
		Assert.Equal(1, mTeam.GetNumberOfUnConciousCrews());
	}

	[Fact]
	public void SavedTeamReadsBackWithTheSameCrew()
	{
		AddCrew("Milo");
		Crew crew = AddCrew("Cleo");
		crew.WeaponSkillLevel = 3;
		crew.HealthDamages = 12f;
		crew.MoveTo(mShip.BlockAt(0, 2));
		Host.Wait(5f);
		string path = Path.Combine(SaveFolder, "team");
		Directory.CreateDirectory(SaveFolder);
		Utility.SaveTeam(mTeam, path);

		var team = new Team();
		Utility.LoadTeam(team, path);
		Assert.Equal(new[] { "Milo", "Cleo" }, team.CrewsOnBoard.ConvertAll(c => c.CrewName));
		Crew loaded = team.CrewsOnBoard[1];
		Assert.Equal(3, loaded.WeaponSkillLevel);
		Assert.Equal(12f, loaded.HealthDamages);
		Assert.Same(team.Ship.BlockAt(0, 2), loaded.Block);
		Assert.Equal(Settings.ROOM_ENGINE, loaded.Block.Module.RoomType);
	}

	// A crew knocked out before the save is read back knocked out, and a revive brings it back on board, able to walk.
	[Fact]
	public void SavedTeamReadsBackAKnockedOutCrewKnockedOut()
	{
		AddCrew("Milo");
		Crew crew = AddCrew("Cleo");
		crew.HealthDamages = crew.Health;
		string path = Path.Combine(SaveFolder, "team");
		Directory.CreateDirectory(SaveFolder);
		Utility.SaveTeam(mTeam, path);

		var team = new Team();
		Utility.LoadTeam(team, path);
		Assert.Equal(new[] { "Milo" }, team.CrewsOnBoard.ConvertAll(c => c.CrewName));
		Assert.Equal(1, team.GetNumberOfUnConciousCrews());
		team.ReviveAllUnconciousCrews();
		Crew revived = team.CrewsOnBoard[1];
		Assert.Equal("Cleo", revived.CrewName);
		revived.MoveTo(team.Ship.BlockAt(0, 2));
		Host.Wait(5f);
		Assert.Same(team.Ship.BlockAt(0, 2), revived.Block);
	}

	[Fact]
	public void WayRunsOverLaddersOnlyAndAvoidsBlocksOfOtherCrew()
	{
		AddCrew("Felix");
		Crew crew = AddCrew("Luna");
		Crew other = AddCrew("Simba");
		Assert.Equal(3, other.DistanceToBlock(mShip.BlockAt(0, 1)));
		Assert.False(crew.CanMoveTo(mShip.BlockAt(1, 5)));
		Assert.False(crew.CanMoveTo(other.Block));
		other.MoveTo(mShip.BlockAt(0, 2));
		Assert.False(crew.CanMoveTo(mShip.BlockAt(0, 2)));
		Assert.True(crew.CanMoveTo(mShip.BlockAt(0, 1)));
	}

	[Fact]
	public void GasPutsTheRoomToSleepUntilTheCountdownEnds()
	{
		AddCrew("Felix");
		Crew crew = AddCrew("Luna");
		Hit(crew.Block, 3, 0, 2);
		Host.Wait(1f);
		Assert.True(crew.IsSleep());
		Assert.False(crew.Block.Module.IsManned);
		Host.Wait(1.5f);
		Assert.False(crew.IsSleep());
		Assert.True(crew.Block.Module.IsManned);
	}

	[Fact]
	public void InfirmaryHealsDamageDownToNone()
	{
		Place(Room<InfirmaryModule>("Infirmary"), 0, 3);
		mShip.ReloadModules();
		Crew crew = AddCrew("Luna");
		Assert.Equal(Settings.ROOM_INFIRMARY, crew.Block.Module.RoomType);
		crew.HealthDamages = 10f;
		Host.Wait(2f);
		Assert.InRange(crew.HealthDamages, 5.5f, 6.5f);
		Assert.True(crew.IsHealing);
		Host.Wait(4f);
		Assert.Equal(0f, crew.HealthDamages);
		Assert.False(crew.IsHealing);
	}

	[Fact]
	public void BattleExperienceStopsAtTheCapAndRaisesTheLevel()
	{
		Crew crew = AddCrew("Felix");
		crew.PilotSkillExperience = 400;
		mTeam.OnBattleStart();
		Host.Wait(5f);
		Assert.Equal(550, crew.PilotSkillExperience);
		Assert.Equal(1, crew.PilotSkillLevel);
		Assert.False(crew.IsGainingExpForSkill(CrewSkillType.Piloting));
		mTeam.OnBattleEnd();
		mTeam.OnBattleStart();
		Host.Wait(1f);
		Assert.Equal(600, crew.PilotSkillExperience);
		Assert.True(crew.IsGainingExpForSkill(CrewSkillType.Piloting));
	}

	[Fact]
	public void CrewPutsOutTheFireOnItsBlock()
	{
		Crew crew = AddCrew("Felix");
		mShip.AddFireDamage(crew.Block, 1);
		Host.Wait(5f);
		Assert.False(crew.Block.IsOnFire);
	}

	[Fact]
	public void MarkedPositionsAreWalkedBackTo()
	{
		AddCrew("Felix");
		Crew crew = AddCrew("Luna");
		Block marked = crew.Block;
		mTeam.MarkAllCrewPositions();
		Assert.True(mTeam.ResetCrewPositionsAt(0));
		crew.MoveTo(mShip.BlockAt(0, 2));
		Host.Wait(4f);
		Assert.True(mTeam.ResetCrewPositionsAt(1));
		Host.Wait(4f);
		Assert.Same(marked, crew.Block);
		Assert.True(mTeam.ResetCrewPositionsAt(1));
	}
}
