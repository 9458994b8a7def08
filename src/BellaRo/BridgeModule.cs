using UnityEngine;
using BellaRo.Entity.AdventureBook;

namespace BellaRo
{
	/// <summary>
	/// Bridge, room type 2. It adds health and magazine bonuses, sets evasion and drives the jump
	/// skill button.
	/// </summary>
	public class BridgeModule : Module
	{			
		public const byte OPTION_AUTO_PILOT = 1;

		public GameObject MannedEffect;
		
		/// <summary>
		/// Ship magazine size bonus
		/// </summary>
		public int MagazineSizeBonus;

		/// <summary>
		/// Ship default passive healtg bonus
		/// </summary>
		public byte ShipHealthBonus;

		/// <summary>
		/// Ship general evasion when manned
		/// </summary>
		public byte MannedShipEvasion;

		/// <summary>
		/// Ship general evasion when unmanned
		/// </summary>
		public byte UnmannedShipEvasion;

		public const int JUMP_FAIL_REASON_BRIDGE_IS_DISABLE = 1;
		public const int JUMP_FAIL_REASON_BRIDGE_IS_NOT_OPERATE = 2;
		public const int JUMP_FAIL_REASON_ENGINE_IS_NOT_OPERATE = 3;
		public const int JUMP_FAIL_REASON_SHIP_IS_STILL_MAINTENANCE = 4;
		public const int JUMP_FAIL_REASON_IN_BATTLE_ARENA = 5;

		private string normal_sprite_name = "skill_jump";
		private string broken_sprite_name = "skill_jump_broken";
		private string down_sprite_name = "skill_jump_down";
		
		public BridgeModule() : base()
		{
		}
		
		public override byte RoomType
		{
			get{ return 2; }
		}
		
		/// <summary>
		/// Get ship general evasion bonus when manned adjusted by the manned crew ship evasion bonus.
		/// </summary>
		/// <value>The active manned ship evasion.</value>
		public byte ActiveMannedShipEvasion
		{
			get 
			{ 
				byte evasion = MannedShipEvasion;
				if (IsManned && mMannedCrew != null)
				{
					// A crew bonus that pushes the sum past 255 wraps around in the byte cast,
					// unlike CloakModule, which clamps.
					evasion = (byte)Mathf.RoundToInt(MannedShipEvasion + mMannedCrew.BridgeMannedEvasionBonus);
				}

				return evasion;
			}
		}

		public bool IsAutoPilot()
		{
			// Option is a bit field, and bit 1 means autopilot.
			return (Option & OPTION_AUTO_PILOT) > 0;
		}
		
		protected override void CreateIFNotExistData()
		{
			if (Data == null)
				Data = new BridgeModuleData();
		}
		
		public override void CopyFromModuleData(ModuleData data)
		{
			base.CopyFromModuleData(data);
			
			BridgeModuleData b = data as BridgeModuleData;
			MagazineSizeBonus = b.MagazineSizeBonus;
			ShipHealthBonus = b.ShipHealthBonus;
			MannedShipEvasion = b.MannedShipEvasion;
			UnmannedShipEvasion = b.UnmannedShipEvasion;
		}
		
		public override void UpdateToModuleData(ModuleData data)
		{
			base.UpdateToModuleData(data);
			
			BridgeModuleData b = data as BridgeModuleData;
			b.MagazineSizeBonus = MagazineSizeBonus;
			b.ShipHealthBonus = ShipHealthBonus;
			b.MannedShipEvasion = MannedShipEvasion;
			b.UnmannedShipEvasion = UnmannedShipEvasion;
		}

		public override void OnReloadBonus(int iteration)
		{
			base.OnReloadBonus(iteration);
			
			// These are additive, so the ship totals must be reset before each reload pass.
			this.Ship.Health += ShipHealthBonus;
			this.Ship.MagazineSize += MagazineSizeBonus;
		}

		protected override void UpdateIsOperatingStatus()
		{
			bool operating = false;
			for (int i = 0; i < this.Ship.Team.CrewsOnBoard.Count; ++i)
			{
				// The bridge operates when any crew member standing in it is not asleep, or
				// when autopilot is on. Autopilot is only checked inside the loop, so it has no
				// effect when nobody is on board.
				if ((this.Ship.Team.CrewsOnBoard[i].Block.Module == this && this.Ship.Team.CrewsOnBoard[i].State != CrewState.Sleep) || IsAutoPilot())
				{
	                operating = true;
	                break;
				}
			}
	        IsOperating = operating;
		}

		protected override void OnOperated()
		{
			if (MannedEffect != null)
				MannedEffect.SetActive(true);

			base.OnOperated();
		}

		protected override void OnInOperated()
		{
			if (MannedEffect != null)
				MannedEffect.SetActive(false);

			base.OnInOperated();
		}

	    /// <summary>
	    /// This does not call the base method. It reports a daily task only when the broken bridge
	    /// belongs to the enemy ship.
	    /// </summary>
	    protected override void OnBecomeBroken()
	    {
	        if (this.Ship == Battle.Current.EnemyTeam.Ship)
	        {
	            AdventureBookManager.Instance.DailyTask_ReportDestroyEnemyBridge();
	        }
	    }

		/// <summary>
		/// Battles use their own set of sprite names, and OnBattleEnd restores the normal set.
		/// </summary>
		public override void OnBattleStart()
		{
			normal_sprite_name = "skill_jump_battle";
			broken_sprite_name = "skill_jump_broken_battle";
			down_sprite_name = "skill_jump_down_battle";
		}

		public override void OnBattleEnd()
		{
			normal_sprite_name = "skill_jump";
			broken_sprite_name = "skill_jump_broken";
			down_sprite_name = "skill_jump_down";
		}

		public string GetCooldownSpriteName()
		{
			return normal_sprite_name;
		}
		
		/// <summary>
		/// Flip the manned effect of the module
		/// </summary>
		public override void FlipMannedEffect()
		{
			base.FlipMannedEffect();

			// MannedEffect must be assigned here, because unlike OnOperated this does no null
			// check.
			Transform mannedEffectTransform = MannedEffect.transform;
			Vector3 scale = mannedEffectTransform.localScale;
			scale.x *= -1;
			mannedEffectTransform.localScale = scale;
			Vector3 position = mannedEffectTransform.localPosition;
			position.x = 1.4f;
			mannedEffectTransform.localPosition = position;
		}
		
		public override bool HasTask()
		{
			return true;
		}
		
		public override int GetTaskPictureID()
		{
			return base.GetTaskPictureID();
		}
		
		public override string GetTaskSpriteName()
		{
	        if (IsBroken)
	        {
	            return broken_sprite_name;
	        }
	        else if (IsOperating)
	        {
	            // In an arena the button always shows the down sprite, since jumping is not
	            // allowed there.
	            return Battle.Current.IsInArenaBattle() ? down_sprite_name : normal_sprite_name;
	        }
	        else
	        {
	            return down_sprite_name;
	        }
		}
		
		public override float GetTaskCooldown()
		{
			return this.Ship.GetChargingEngineTimeLeft();
		}

		public override float GetTaskCoolDownTotal()
		{
			return this.Ship.GetChargingEngineTimeTotal();
		}
		
		/// <summary>
		/// A failed jump gives feedback only for reasons 1 to 4. An arena failure, reason 5,
		/// returns silently.
		/// </summary>
		public override void ExecuteTask()
		{
			bool canDoJumping = false;
			int reason = 0;
			canDoJumping = CanDoJumping(out reason, true);
			
			if (!canDoJumping)
			{
				if (reason == JUMP_FAIL_REASON_BRIDGE_IS_DISABLE)
				{
					SystemAudio.Instance.UICancel();
					TutorialUI.Current.ShowMessage("Bridge module is [FF0000]disable[-].", 1f, false);
				}
				else if (reason == JUMP_FAIL_REASON_BRIDGE_IS_NOT_OPERATE)
				{
					SystemAudio.Instance.UICancel();
					TutorialUI.Current.ShowMessage("Bridge module [FF0000]cannot[-] be operated now. Please send crew to Bridge room.", 2f, false);
				}
				else if (reason == JUMP_FAIL_REASON_ENGINE_IS_NOT_OPERATE)
				{
					SystemAudio.Instance.UICancel();
					TutorialUI.Current.ShowMessage("All Engine modules are [FF0000]inoperable[-]. Bridge module cannot be operated.", 2f, false);
				}
				else if (reason == JUMP_FAIL_REASON_SHIP_IS_STILL_MAINTENANCE)
				{
					SystemAudio.Instance.UICancel();
					TutorialUI.Current.ShowMessage("Bridge module [FF0000]cannot[-] be operated while Maintenance process is running.", 2f, false);
				}
			}
			else
			{
				base.ExecuteTask();

				Battle.Current.OpenStarMap();
			}
		}

	    /// <summary>
	    /// Do jumping checks. Can be used to check whether Bridge module can jump, or just to simply check what the bridge module doesn't allow jumping
	    /// </summary>
	    /// <param name="considerIsInMaintenance">Whether or not to take in account whether team is in maintenance. Setting this to false will still check for other conditions that prevents jumping</param>
	    public bool CanDoJumping(out int reason, bool considerIsInMaintenance)
	    {
	        // Modules with the engine room type are treated as EngineModule. Such a module of another
	        // class makes m null and throws.
	        bool atLeastOneEngineIsOperating = false;
	        for (int i = 0; i < this.Ship.Modules.Count; ++i)
	        {
	            if (this.Ship.Modules[i].RoomType != Room.TYPE_ENGINE)
	                continue;

	            EngineModule m = this.Ship.Modules[i] as EngineModule;
	            if (m.IsOperating == true)
	            {
	                atLeastOneEngineIsOperating = true;
	                break;
	            }
	        }

	        // Do bridge checks
	        if (IsDisable)
	        {
	            reason = BridgeModule.JUMP_FAIL_REASON_BRIDGE_IS_DISABLE;
	            return false;
	        }
	        else if (!IsOperating)
	        {
	            reason = BridgeModule.JUMP_FAIL_REASON_BRIDGE_IS_NOT_OPERATE;
	            return false;
	        }
	        else if (!atLeastOneEngineIsOperating)
	        {
	            reason = BridgeModule.JUMP_FAIL_REASON_ENGINE_IS_NOT_OPERATE;
	            return false;
	        }
	        else if (considerIsInMaintenance && MaintenanceManager.Current.IsTeamInMaintenance(this.Ship.Team.ReferenceGuid))
	        {
	            reason = BridgeModule.JUMP_FAIL_REASON_SHIP_IS_STILL_MAINTENANCE;
	            return false;
	        }
	        else if (Battle.Current.IsInArenaBattle())
	        {
	            reason = BridgeModule.JUMP_FAIL_REASON_IN_BATTLE_ARENA;
	            return false;
	        }
	        else
	        {
	            reason = 0;
	            return true;
	        }
	    }
	}
}
