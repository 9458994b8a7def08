using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BellaRo
{
	/// <summary>
	/// A crew member on board a ship. Wraps its saved CrewData, stands on a Block, walks between
	/// blocks (side by side within the row, up and down where the lower block has a ladder), mans
	/// and repairs the room it stands in, heals in an infirmary, takes damage, sleeps, dies and
	/// gains skill experience during battles.
	/// </summary>
	public class Crew : Agent
	{
		#region Consts
		/// <summary>
		/// Walking speed in world units per second before the MoveSpeed bonus; MoveSpeed is stored
		/// 0 to 100 and adds up to that many percent.
		/// </summary>
		private const float BASE_WALK_SPEED = 2f;
		#endregion

		#region Inspector Variables
		public FrameAnimator clip;
		#endregion

		#region Variables
		private CrewData mData = new CrewData();
		private Block mBlock;
		private List<Block> mPath = new List<Block>();
		private bool mIsInBattle;
		private byte mGainingExpSkill;
		private float[] mExpGainedInBattle = new float[5];
		private float mExpRemainder;

		public byte State = CrewState.Idle;
		public float SleepCountdownTimer;
		public bool IsHealing;
		public event Action<Crew> OnDie;
		#endregion

		#region Properties
		public CrewData Data { get { return mData; } }
		public Team Team { get; set; }
		public Task AssignedTask { get; set; }
		public Type AssignedTaskType { get; set; }
		public Block AssignedTaskBlock { get; set; }

		public Block Block
		{
			get { return mBlock; }
			set { mBlock = value; }
		}

		public byte Style
		{
			get { return mData.Style; }
			set
			{
				mData.Style = value;
				if (clip != null)
				{
					clip.ColorPalette = colorPalette;
				}
			}
		}

		public CharacterType characterType { get { return CrewData.GetCharacterTypeFromCrewStyle(mData.Style); } }
		public int colorPalette { get { return CrewData.GetColorPaletteFromCrewStyle(mData.Style); } }

		public string CrewName { get { return mData.CrewName; } set { mData.CrewName = value; } }
		public byte Health { get { return mData.Health; } set { mData.Health = value; } }
		public byte BaseHealth { get { return mData.BaseHealth; } set { mData.BaseHealth = value; } }
		/// <summary>
		/// Reaching the health knocks the crew out once, however the damages are set (a hit, or a crew doomed at a game over).
		/// </summary>
		public float HealthDamages
		{
			get { return mData.HealthDamages; }
			set
			{
				bool wasUnconcious = IsUnconcious();
				mData.HealthDamages = value;
				if (!wasUnconcious && IsUnconcious())
				{
					mPath.Clear();
					IsHealing = false;
					PlayAnimation(AnimationType.Down);
					if (OnDie != null)
					{
						OnDie(this);
					}
				}
			}
		}
		public byte PilotSkillLevel { get { return mData.PilotSkillLevel; } set { mData.PilotSkillLevel = value; } }
		public byte WeaponSkillLevel { get { return mData.WeaponSkillLevel; } set { mData.WeaponSkillLevel = value; } }
		public byte EngineeringSkillLevel { get { return mData.EngineeringSkillLevel; } set { mData.EngineeringSkillLevel = value; } }
		public byte ScienceSkillLevel { get { return mData.ScienceSkillLevel; } set { mData.ScienceSkillLevel = value; } }
		public int PilotSkillExperience { get { return mData.PilotSkillExperience; } set { mData.PilotSkillExperience = value; } }
		public int WeaponSkillExperience { get { return mData.WeaponSkillExperience; } set { mData.WeaponSkillExperience = value; } }
		public int EngineeringSkillExperience { get { return mData.EngineeringSkillExperience; } set { mData.EngineeringSkillExperience = value; } }
		public int ScienceSkillExperience { get { return mData.ScienceSkillExperience; } set { mData.ScienceSkillExperience = value; } }
		public float BaseRepairRate { get { return mData.BaseRepairRate; } set { mData.BaseRepairRate = value; } }
		public float BaseExtinguishRate { get { return mData.BaseExtinguishRate; } set { mData.BaseExtinguishRate = value; } }
		public float MoveSpeed { get { return mData.MoveSpeed; } set { mData.MoveSpeed = value; } }
		public float FireResistance { get { return mData.FireResistance; } set { mData.FireResistance = value; } }
		public float GasResistance { get { return mData.GasResistance; } set { mData.GasResistance = value; } }
		public float SurviveRate { get { return mData.SurviveRate; } set { mData.SurviveRate = value; } }
		public float ExtraWeaponSkillBonus { get { return mData.ExtraWeaponSkillBonus; } set { mData.ExtraWeaponSkillBonus = value; } }
		public float ExtraScienceSkillBonus { get { return mData.ExtraScienceSkillBonus; } set { mData.ExtraScienceSkillBonus = value; } }
		public float BonusHealingRate { get { return mData.BonusHealRate; } set { mData.BonusHealRate = value; } }
		public string LongBriefText { get { return mData.LongBriefText; } set { mData.LongBriefText = value; } }
		public string ShortBriefText { get { return mData.ShortBriefText; } set { mData.ShortBriefText = value; } }
		public byte TutorialReferID { get { return mData.TutorialReferID; } set { mData.TutorialReferID = value; } }

		// Manned bonuses: the crew's own bonus plus its skill level times the per-level bonus.
		public float BridgeMannedEvasionBonus { get { return mData.BridgeMannedEvasionBonus + PilotSkillLevel * Settings.BRIDGE_EVASION_BONUS_PER_PILOT_SKILL_LEVEL; } }
		public float CloakMannedEvasionBonus { get { return mData.CloakMannedEvasionBonus + PilotSkillLevel * Settings.BRIDGE_EVASION_BONUS_PER_PILOT_SKILL_LEVEL; } }
		public float CloakMannedRechargeBonus { get { return mData.CloakMannedRechargeBonus + ScienceSkillLevel * Settings.CLOAK_RECHARGE_BONUS_PER_SCIENCE_SKILL_LEVEL; } }
		public float ShieldMannedRechargeBonus { get { return mData.ShieldMannedRechargeBonus + ScienceSkillLevel * Settings.SHIELD_RECHARGE_BONUS_PER_SCIENCE_SKILL_LEVEL; } }
		public float WeaponMannedAccuracyBonus { get { return mData.WeaponMannedAccuracyBonus + WeaponSkillLevel * Settings.WEAPON_ACCURACY_BONUS_PER_WEAPON_SKILL_LEVEL; } }
		public float WeaponMannedRechargeBonus { get { return mData.WeaponMannedRechargeBonus + WeaponSkillLevel * Settings.WEAPON_RECHARGE_BONUS_PER_WEAPON_SKILL_LEVEL; } }
		#endregion

		#region Statics
		private static readonly string[] CREW_NAMES = { "Mittens", "Whiskers", "Tigra", "Felix", "Luna", "Simba", "Nala", "Oscar", "Milo", "Cleo", "Jasper", "Misty" };
		private static readonly string[] OUTLAW_NAMES = { "Fang", "Scar", "Grim", "Rex", "Hunter", "Shadow" };

		public static string GetRandomCrewName(CharacterType characterType)
		{
			switch (CrewData.GetCrewRaceFromCharacterType(characterType))
			{
			case CrewRaceEnum.Pirate:
			case CrewRaceEnum.Rebel:
			case CrewRaceEnum.Wolf:
				return OUTLAW_NAMES[UnityEngine.Random.Range(0, OUTLAW_NAMES.Length)];
			}
			return CREW_NAMES[UnityEngine.Random.Range(0, CREW_NAMES.Length)];
		}

		public static string GetCrewPortraitSpriteName(CharacterType characterType, string palette)
		{
			switch (characterType)
			{
			case CharacterType.CommonM: return "common_m_" + palette;
			case CharacterType.CommonF: return "common_f_" + palette;
			case CharacterType.Leo: return "leo_" + palette;
			case CharacterType.Lynx: return "lynx_" + palette;
			case CharacterType.Siamese: return "siamese_" + palette;
			case CharacterType.Panther: return "panther_" + palette;
			case CharacterType.CommonFCyborg: return "common_f_c";
			case CharacterType.CommonMCyborg: return "common_m_c";
			case CharacterType.LeoCyborg: return "leo_c";
			case CharacterType.LynxCyborg: return "lynx_c";
			case CharacterType.PantherCyborg: return "panther_c";
			case CharacterType.SiameseCyborg: return "siamese_c";
			case CharacterType.Foxy: return "foxy";
			case CharacterType.WolfLady: return "wolflady";
			}
			return "empty";
		}
		#endregion

		#region Saving
		public void RestoreData(BinaryReader reader, int version)
		{
			mData.RestoreData(reader, version);
			transform.localPosition = new Vector3(mData.PosX, mData.PosY, transform.localPosition.z);
			if (clip != null)
			{
				clip.ColorPalette = colorPalette;
			}
		}

		public void WriteData(BinaryWriter writer)
		{
			UpdateToCrewData(mData);
			mData.WriteData(writer);
		}

		/// <summary>
		/// Copies the live state into the given data; the position is kept relative to the ship.
		/// </summary>
		public void UpdateToCrewData(CrewData data)
		{
			if (data != mData)
			{
				data.CopyFrom(mData);
			}
			Vector3 position = transform.localPosition;
			data.PosX = position.x;
			data.PosY = position.y;
		}
		#endregion

		#region Movement
		/// <summary>
		/// Blocks reachable in one step: the side neighbours of any room, and the block above or
		/// below through a ladder standing on the lower block.
		/// </summary>
		private static IEnumerable<Block> Steps(Block block)
		{
			Block left = block.LeftBlock;
			if (left != null && left.Room != null) yield return left;
			Block right = block.RightBlock;
			if (right != null && right.Room != null) yield return right;
			Block up = block.UpBlock;
			if (up != null && up.Room != null && block.HasLadder) yield return up;
			Block down = block.DownBlock;
			if (down != null && down.Room != null && down.HasLadder) yield return down;
		}

		/// <summary>
		/// Shortest walk from the crew's block to the goal, first step first; null when there is
		/// no way.
		/// </summary>
		private List<Block> FindPath(Block goal)
		{
			// While walking the crew stands on the block it last reached.
			Block start = mBlock;
			if (start == null || goal == null || goal.Ship != start.Ship)
			{
				return null;
			}
			var previous = new Dictionary<Block, Block>();
			var queue = new Queue<Block>();
			previous[start] = null;
			queue.Enqueue(start);
			while (queue.Count > 0)
			{
				Block block = queue.Dequeue();
				if (block == goal)
				{
					var path = new List<Block>();
					for (Block b = goal; b != start; b = previous[b])
					{
						path.Insert(0, b);
					}
					return path;
				}
				foreach (Block next in Steps(block))
				{
					if (!previous.ContainsKey(next))
					{
						previous[next] = block;
						queue.Enqueue(next);
					}
				}
			}
			return null;
		}

		private Block GoalBlock
		{
			get { return mPath.Count > 0 ? mPath[mPath.Count - 1] : mBlock; }
		}

		/// <summary>
		/// True when a way leads there and no other crew of the team stands on or walks to it.
		/// </summary>
		public bool CanMoveTo(Block block)
		{
			if (block == null || block.Room == null)
			{
				return false;
			}
			if (Team != null)
			{
				for (int i = 0; i < Team.CrewsOnBoard.Count; i++)
				{
					Crew other = Team.CrewsOnBoard[i];
					if (other != this && (other.Block == block || other.GoalBlock == block))
					{
						return false;
					}
				}
			}
			return FindPath(block) != null;
		}

		public bool MoveTo(Block block)
		{
			List<Block> path = FindPath(block);
			if (path == null)
			{
				return false;
			}
			mPath = path;
			if (mPath.Count > 0)
			{
				PlayAnimation(AnimationType.Move);
			}
			return true;
		}

		public void MoveToGoalBlockImmediately()
		{
			if (mPath.Count > 0)
			{
				mBlock = GoalBlock;
				mPath.Clear();
			}
			if (mBlock != null)
			{
				transform.position = StandingPosition(mBlock);
			}
			PlayAnimation(AnimationType.Idle);
		}

		/// <summary>
		/// Number of steps to the block, or int.MaxValue when it cannot be reached.
		/// </summary>
		public int DistanceToBlock(Block block)
		{
			List<Block> path = FindPath(block);
			return path == null ? int.MaxValue : path.Count;
		}

		public bool IsSameRoom(Block block)
		{
			return block != null && mBlock != null && block.Room == mBlock.Room;
		}

		public void SaveCurrentPositionToBlockMarker()
		{
			Block block = GoalBlock;
			if (block == null)
			{
				return;
			}
			Vector3 position = StandingPosition(block) - block.Ship.transform.position;
			mData.MarkPosX = position.x;
			mData.MarkPosY = position.y;
		}

		/// <summary>
		/// Walks back to the block saved by SaveCurrentPositionToBlockMarker; true once on the way
		/// there or already there, false while it cannot go yet.
		/// </summary>
		public bool MoveToBlockMarker()
		{
			if (mBlock == null)
			{
				return false;
			}
			Ship ship = mBlock.Ship;
			Vector3 local = ship.transform.position + new Vector3(mData.MarkPosX, mData.MarkPosY + 0.29f, 0f);
			Block marker = ship.FindBlock(ship.WorldToShipPosition(local) - new Vector3(0.5f, 0f, 0f));
			if (marker == GoalBlock)
			{
				return true;
			}
			if (marker == null || !CanMoveTo(marker))
			{
				return false;
			}
			return MoveTo(marker);
		}

		public bool IsCrewBlockHasOccupied()
		{
			if (Team == null)
			{
				return false;
			}
			for (int i = 0; i < Team.CrewsOnBoard.Count; i++)
			{
				if (Team.CrewsOnBoard[i] != this && Team.CrewsOnBoard[i].Block == mBlock)
				{
					return true;
				}
			}
			return false;
		}

		private static Vector3 StandingPosition(Block block)
		{
			return block.Position + new Vector3(0.5f, 0f, 0f);
		}

		private void Walk(float deltaTime)
		{
			Block next = mPath[0];
			Vector3 target = StandingPosition(next);
			Vector3 position = transform.position;
			target.z = position.z;
			if (clip != null && !Mathf.Approximately(target.x, position.x))
			{
				clip.Facing = target.x < position.x ? Facing.Left : Facing.Right;
			}
			float speed = BASE_WALK_SPEED * (1f + MoveSpeed / 100f);
			transform.position = Vector3.MoveTowards(position, target, speed * deltaTime);
			if (transform.position == target)
			{
				mBlock = next;
				mPath.RemoveAt(0);
				if (mPath.Count == 0)
				{
					PlayAnimation(AnimationType.Idle);
				}
			}
		}
		#endregion

		#region Life
		public bool IsUnconcious()
		{
			return HealthDamages >= Health;
		}

		public bool IsSleep()
		{
			return State == CrewState.Sleep;
		}

		/// <summary>
		/// Gas puts the crew to sleep for the duration, shortened by its gas resistance.
		/// </summary>
		public void Sleep(float duration)
		{
			State = CrewState.Sleep;
			SleepCountdownTimer = duration * (1f - Mathf.Clamp01(GasResistance));
			mPath.Clear();
			PlayAnimation(AnimationType.Down);
		}

		public void WakeUp()
		{
			SleepCountdownTimer = 0f;
			State = CrewState.Idle;
			PlayAnimation(AnimationType.Idle);
		}

		/// <summary>
		/// Fire damage is reduced by the fire resistance.
		/// </summary>
		public void OnReceiveDamage(byte damage, int damageType)
		{
			if (IsUnconcious())
			{
				return;
			}
			float amount = damage;
			if (damageType == Settings.DAMAGE_TYPE_FIRE)
			{
				amount *= 1f - Mathf.Clamp01(FireResistance);
				State = CrewState.Infected;
			}
			HealthDamages = Mathf.Min(Health, HealthDamages + amount);
		}

		public void ReviveCrewOnCurrentPosition()
		{
			mPath.Clear();
			if (mBlock != null)
			{
				transform.position = StandingPosition(mBlock);
			}
			State = CrewState.Idle;
			PlayAnimation(AnimationType.Idle);
		}

		/// <summary>
		/// The crew carries no bubbles of its own, like Team.RemoveAllBubble.
		/// </summary>
		public void RemoveAllBubble()
		{
		}

		public CrewRaceEnum GetCrewRace()
		{
			return CrewData.GetCrewRaceFromCharacterType(characterType);
		}

		public float GetSurviveRateInPercent()
		{
			return SurviveRate;
		}

		/// <summary>
		/// Health is the base health plus the ship's crew health bonus, at most 255.
		/// </summary>
		public void OnReloadBonus()
		{
			int bonus = (Team != null && Team.Ship != null) ? Team.Ship.CrewHealthBonus : 0;
			Health = (byte)Mathf.Clamp(BaseHealth + bonus, 1, 255);
		}

		public void OnBattleStart()
		{
			mIsInBattle = true;
			Array.Clear(mExpGainedInBattle, 0, mExpGainedInBattle.Length);
		}

		public void OnBattleEnd()
		{
			mIsInBattle = false;
			mGainingExpSkill = 0;
		}
		#endregion

		#region Experience
		public bool IsGainingExpForSkill(CrewSkillType skill)
		{
			return mGainingExpSkill != 0 && mGainingExpSkill == (byte)skill;
		}

		public void ResetAllSkillExpToTheMinimumExpOfCurrentLevel()
		{
			PilotSkillExperience = CrewData.CalculateRequiredExperienceForLevel(PilotSkillLevel);
			EngineeringSkillExperience = CrewData.CalculateRequiredExperienceForLevel(EngineeringSkillLevel);
			WeaponSkillExperience = CrewData.CalculateRequiredExperienceForLevel(WeaponSkillLevel);
			ScienceSkillExperience = CrewData.CalculateRequiredExperienceForLevel(ScienceSkillLevel);
		}

		/// <summary>
		/// Takes PENALTY_REDUCE_EACH_CREW_EXP_IN_PERCENT off each skill, never below the minimum of
		/// the skill's level; experience already under it is kept.
		/// </summary>
		public void ApplyPenaltySkillExpWhenDie()
		{
			PilotSkillExperience = PenalisedExperience(PilotSkillLevel, PilotSkillExperience);
			EngineeringSkillExperience = PenalisedExperience(EngineeringSkillLevel, EngineeringSkillExperience);
			WeaponSkillExperience = PenalisedExperience(WeaponSkillLevel, WeaponSkillExperience);
			ScienceSkillExperience = PenalisedExperience(ScienceSkillLevel, ScienceSkillExperience);
		}

		private static int PenalisedExperience(byte level, int experience)
		{
			float keep = 1f - Settings.PENALTY_REDUCE_EACH_CREW_EXP_IN_PERCENT / 100f;
			return Mathf.Max(Mathf.Min(CrewData.CalculateRequiredExperienceForLevel(level), experience), Mathf.FloorToInt(experience * keep));
		}

		/// <summary>
		/// Which skill working in the module trains: bridge and engine pilot, weapons weapon,
		/// shield and cloak science, and repairing engineering.
		/// </summary>
		private static byte SkillForModule(Module module, bool isRepairing)
		{
			if (isRepairing)
			{
				return Settings.CREW_SKILL_TYPE_ENGINEERING;
			}
			switch (module.RoomType)
			{
			case Settings.ROOM_BRIDGE:
			case Settings.ROOM_ENGINE:
				return Settings.CREW_SKILL_TYPE_PILOT;
			case Settings.ROOM_WEAPON:
			case Settings.ROOM_ARTILLERY:
				return Settings.CREW_SKILL_TYPE_WEAPON;
			case Settings.ROOM_SHIELD:
			case Settings.ROOM_CLOAK:
				return Settings.CREW_SKILL_TYPE_SCIENCE;
			}
			return 0;
		}

		/// <summary>
		/// Every skill gains at ENGINEER_EXP_GAIN_PER_SECOND, raised by the ship's experience bonus
		/// in percent, up to the skill's MAX_EXP_GAIN_PER_BATTLE; a passed level threshold raises
		/// the level, up to MAX_ALL_SKILL_LEVEL.
		/// </summary>
		private void GainExperience(byte skill, float deltaTime)
		{
			float bonus = (Team != null && Team.Ship != null) ? Team.Ship.CrewExperienceBonus : 0;
			float gain = Mathf.Min(deltaTime * Settings.ENGINEER_EXP_GAIN_PER_SECOND * (1f + bonus / 100f),
				MaxExpGainPerBattle(skill) - mExpGainedInBattle[skill]);
			if (gain <= 0f)
			{
				mGainingExpSkill = 0;
				return;
			}
			mGainingExpSkill = skill;
			mExpGainedInBattle[skill] += gain;
			mExpRemainder += gain;
			int points = Mathf.FloorToInt(mExpRemainder);
			mExpRemainder -= points;
			switch (skill)
			{
			case Settings.CREW_SKILL_TYPE_PILOT:
				PilotSkillExperience += points;
				PilotSkillLevel = LevelFor(PilotSkillLevel, PilotSkillExperience);
				break;
			case Settings.CREW_SKILL_TYPE_ENGINEERING:
				EngineeringSkillExperience += points;
				EngineeringSkillLevel = LevelFor(EngineeringSkillLevel, EngineeringSkillExperience);
				break;
			case Settings.CREW_SKILL_TYPE_WEAPON:
				WeaponSkillExperience += points;
				WeaponSkillLevel = LevelFor(WeaponSkillLevel, WeaponSkillExperience);
				break;
			case Settings.CREW_SKILL_TYPE_SCIENCE:
				ScienceSkillExperience += points;
				ScienceSkillLevel = LevelFor(ScienceSkillLevel, ScienceSkillExperience);
				break;
			}
		}

		private static float MaxExpGainPerBattle(byte skill)
		{
			switch (skill)
			{
			case Settings.CREW_SKILL_TYPE_PILOT: return Settings.MAX_EXP_GAIN_PER_BATTLE_FOR_PILOT_SKILL;
			case Settings.CREW_SKILL_TYPE_ENGINEERING: return Settings.MAX_EXP_GAIN_PER_BATTLE_FOR_ENGINEERING_SKILL;
			case Settings.CREW_SKILL_TYPE_WEAPON: return Settings.MAX_EXP_GAIN_PER_BATTLE_FOR_WEAPON_SKILL;
			}
			return Settings.MAX_EXP_GAIN_PER_BATTLE_FOR_SCIENCE_SKILL;
		}

		private static byte LevelFor(byte level, int experience)
		{
			byte reached = CrewData.FindNearestMinimumLevel(experience);
			return (byte)Mathf.Min(Settings.MAX_ALL_SKILL_LEVEL, Mathf.Max(level, reached));
		}
		#endregion

		#region Agent
		/// <summary>
		/// Walks, or works in the room it stands in: mans the module, repairs it when damaged,
		/// puts out a fire on its block and heals in an operating infirmary.
		/// </summary>
		public override void OnUpdate(float deltaTime)
		{
			IsHealing = false;
			mGainingExpSkill = 0;
			if (IsUnconcious() || mBlock == null)
			{
				return;
			}
			if (State == CrewState.Sleep)
			{
				SleepCountdownTimer -= deltaTime;
				if (SleepCountdownTimer <= 0f)
				{
					WakeUp();
				}
				return;
			}
			if (mPath.Count > 0)
			{
				Walk(deltaTime);
				return;
			}
			if (State == CrewState.Infected && !mBlock.IsOnFire)
			{
				State = CrewState.Idle;
			}

			Module module = mBlock.Module;
			bool isRepairing = false;
			if (mBlock.IsOnFire && mBlock.FireDamage != null)
			{
				mBlock.FireDamage.OnExtinguish(deltaTime * BaseExtinguishRate);
				mBlock.FireDamage.IsBeingExtinguished = true;
				isRepairing = true;
			}
			if (module != null)
			{
				module.Manned(this);
				if (module.HealthDamages > 0)
				{
					module.Repaired();
					module.OnReceiveRepair(deltaTime * (BaseRepairRate + EngineeringSkillLevel * Settings.REPAIR_BONUS_PER_ENGINEERING_SKILL_LEVEL) * module.Health);
					isRepairing = true;
				}
				InfirmaryModule infirmary = module as InfirmaryModule;
				if (infirmary != null && infirmary.IsOperating && HealthDamages > 0f)
				{
					IsHealing = true;
					HealthDamages = Mathf.Max(0f, HealthDamages - deltaTime * (infirmary.HealRate * infirmary.Capability + BonusHealingRate));
				}
				if (mIsInBattle)
				{
					byte skill = SkillForModule(module, isRepairing);
					if (skill != 0)
					{
						GainExperience(skill, deltaTime);
					}
				}
			}
		}

		public override void OnRegister()
		{
			if (Id == 0)
			{
				Id = Game.Current.GetUniqueId(Settings.FAMILY_CREW);
			}
			Game.Current.Crews.Add(Id, this);
		}

		public override void OnUnregister()
		{
			Game.Current.Crews.Remove(Id);
		}
		#endregion

		private void PlayAnimation(AnimationType animation)
		{
			// Without a sprite sheet (no art on this machine) the animator has no animations.
			if (clip != null && clip.animations != null && (int)animation < clip.animations.Length)
			{
				clip.Play((int)animation);
			}
		}
	}
}
