/*
 * Runs a ship cloak as a three-state machine driven by OnShipUpdate: ready, recharging and broken.
 * ExecuteTask starts a timed cloak from the ready state and at once restarts recharging, so cloak
 * time and recharge run together. The cloak ends when its countdown runs out, on a short circuit,
 * or through Reset. Recharge speed scales with Capability, and the full-charge threshold is
 * lowered by the manning crew's recharge bonus, which the cooldown and tooltip methods apply the
 * same way. Battle start and end reset the timers, and cloak changes are pushed to BattleUI and to
 * the ship body.
 */
using UnityEngine;
using System;

namespace BellaRo
{
	public class CloakModule : Module
	{
		/// <summary>
		/// Base evasion before the manning crew's bonus; copied to and from CloakModuleData with
		/// CloakDuration and RechargeRate.
		/// </summary>
		public byte Evasion = 1;

		public GameObject MannedEffect;
		public GameObject ActivedEffect;
		/// <summary>
		/// Seconds a cloak lasts; loaded into the countdown when a cloak begins.
		/// </summary>
		public float CloakDuration;
		public float RechargeRate; //number of seconds to charge the cloak
		
		/// <summary>
		/// Counts down from CloakDuration while cloaking; the cloak is forced off in the update
		/// where it reaches zero.
		/// </summary>
		private float mCloakCountdownTimer;
		/// <summary>
		/// Charge built up so far; grows by deltaTime times Capability each update and is full at
		/// RechargeRate minus the crew recharge bonus.
		/// </summary>
		private float mRechargeTimer;
		/// <summary>
		/// Holds one of the STATE_ constants; changed only in OnShipUpdate, ExecuteTask and the
		/// battle start and end handlers.
		/// </summary>
		private byte mState;
		/// <summary>
		/// Set when charging completes or a battle ends, cleared when a cloak is fired or a battle
		/// starts.
		/// </summary>
		private bool mIsReady;

		/// <summary>
		/// Cached in Start; Reset and the forced stop call StopCloak on it, so they rely on Start
		/// having run.
		/// </summary>
		private ShipBodyController mCachedShipBody;

		public Action<CloakModule> OnCloaked;
		public Action<CloakModule> OnUnCloaked;

		public const byte STATE_READY = 0;
		public const byte STATE_RECHARGING = 1;
		public const byte STATE_BROKEN = 100;

		private bool mIsReceiveDamageWhenCloaking;
		private bool mHasConsole;

		public CloakModule() : base()
		{
		}

		protected override void Awake ()
		{
			base.Awake ();

			// Charge starts empty until battle start or end sets it.
			mRechargeTimer = 0f;
		}

		void Start()
		{
			mCachedShipBody = this.Ship.Drawer.ShipBody.gameObject.GetComponent<ShipBodyController>();

			// On the enemy ship the active effect is moved to x 1.33, keeping its y and z.
			if (Game.Current.EnemyTeam == this.Ship.Team)
			{
				ActivedEffect.transform.localPosition = new Vector3(1.33f, ActivedEffect.transform.localPosition.y, ActivedEffect.transform.localPosition.z);
			}
		}

		public byte ActiveEvasion
		{
			get 
			{ 
				byte evasion = Evasion;
				if (IsManned && mMannedCrew != null)
				{
					// The sum is capped at byte.MaxValue before the cast, so 250 plus a bonus of
					// 10 gives 255 instead of wrapping.
					evasion = (byte)Mathf.Min(evasion + mMannedCrew.CloakMannedEvasionBonus, byte.MaxValue);
				}

				return evasion;
			}
		}

		/// <summary>
		/// Set only by ExecuteTask and cleared by the forced stop in OnShipUpdate or by Reset.
		/// </summary>
		public bool IsCloaking
		{
			get;
			private set;
		}

		public override byte RoomType
		{
			get
			{
				return 10;
			}
		}

		public bool IsReady
		{
			get
			{
				return mIsReady;
			}
		}

		/// <summary>
		/// This value is the value being shown in Module Tooltip UI. This value is not static, this value will get updated when
		/// Cloak is either charging up or when the cloak is being charged down. When the rechargerate remaining is 0,
		/// it will show Cloak is charged and ready to be used.
		/// </summary>
		/// <returns>The remaining recharge time in percent of a total recharge rate.</returns>
		public float GetRemainRechargeInPercent()
		{
			float c = 0.0f;
			if (IsManned && mMannedCrew != null)
			{
				c = mMannedCrew.CloakMannedRechargeBonus;
			}
			float v = (RechargeRate - c);
			// Percent of charge still missing, measured against the crew-lowered threshold:
			// RechargeRate 10, bonus 2 and a charge of 2 give (8 - 2) / 8 * 100 = 75.
			float percent = ((v - mRechargeTimer) / v);
			percent *= 100f;

			return percent;
		}

		/// <summary>
		/// Be used to restore remain recharge time data, so when loading back, it shows correct information on Cloak Module.
		/// </summary>
		/// <param name="percentCharge">Restore Percentage of the remain recharge time. Value between 0-100.</param>
		public void SetRemainRechargeInPercent(float percentCharge)
		{
			// Scales the raw RechargeRate, not the crew-lowered threshold: 50 with RechargeRate 10
			// sets the charge to 5.
			mRechargeTimer = (RechargeRate * (percentCharge / 100f));
		}

		public override void OnShipUpdate(float deltaTime)
		{
			base.OnShipUpdate(deltaTime);
				
			switch (mState)
			{
			case STATE_READY:
				// Breaking stops an active cloak but keeps the timers, so charging resumes where
				// it left off after repair.
				if (IsBroken)
				{
					mState = STATE_BROKEN;
					this.Reset(false);
					
					return;
				}
				
				// A ready state without the ready flag falls back to recharging with the active
				// effect hidden.
				if (!mIsReady)
				{
					ActivedEffect.SetActive(false);
					mState = STATE_RECHARGING;
					
					return;
				}

				break;
			case STATE_RECHARGING:
				if (IsBroken)
				{
					mState = STATE_BROKEN;
					this.Reset(false);

					return;
				}
				
				if (IsCloaking)
				{
					bool forceStop = false;
					// The countdown only runs while positive, so with a CloakDuration of zero or
					// less only a short circuit or Reset ends the cloak.
					if (mCloakCountdownTimer > 0f)
					{
						mCloakCountdownTimer -= deltaTime;
						
						if (mCloakCountdownTimer <= 0f)
						{
							forceStop = true;
						}
					}
					
					// A short circuit ends the cloak at once and, below, also pauses charging for
					// as long as it lasts.
					if (IsShortCircuit)
					{
						forceStop = true;
					}

					if (forceStop)
					{
						IsCloaking = false;
	                    
	                    // Only the player's and the enemy's ship update the battle UI; any other
	                    // team only stops the ship body effect.
	                    if (Ship.Team == Game.Current.Team)
	                    {
	                        BattleUI.Current.SetPlayerUnCloak();
	                    }
	                    else if (Ship.Team == Game.Current.EnemyTeam)
	                    {
	                        BattleUI.Current.SetEnemyUnCloak();
	                    }
	                    
						mCachedShipBody.StopCloak();
					}
				}
				
				if (!IsShortCircuit)
				{
					// Example: Capability 0.5 over a 0.1 second frame adds 0.05 to the charge.
					float rechargeWeight = deltaTime * Capability;
					float rechargeRateSubstrator = 0f;
					if (IsManned && mMannedCrew != null)
					{
						rechargeRateSubstrator = mMannedCrew.CloakMannedRechargeBonus;
					}
					mRechargeTimer += rechargeWeight;
					
					float v = RechargeRate - rechargeRateSubstrator - mRechargeTimer;
					// In the last three charge units before full, the effect is on for 0.8 of each
					// unit and off between, so it blinks three times before the charge completes.
					if ((v > 2.2 && v < 3) || (v > 1.2 && v < 2) || (v > 0.2 && v < 1))
					{
						ActivedEffect.SetActive(true);
					}
					else
					{
						ActivedEffect.SetActive(false);
					}
					
					// Reaching the threshold shows the effect steadily and makes the cloak usable
					// again.
					if (mRechargeTimer >= RechargeRate - rechargeRateSubstrator)
					{
						ActivedEffect.SetActive(true);
						mState = STATE_READY;
						mIsReady = true;
						
						return;
					}
				}
				
				break;
			case STATE_BROKEN:
				// While broken the effect is hidden every update; repair returns to recharging,
				// not straight to ready.
				ActivedEffect.SetActive(false);
				if (!IsBroken)
				{
					mState = STATE_RECHARGING;
				}
				
				break;
			}
		}

		public override void OnBattleStart()
		{
			base.OnBattleStart();
			
			// Battles start with an empty charge and no cloak, so the cloak must fully recharge
			// before its first use.
			this.Reset(true);

			mState = STATE_RECHARGING;
			mIsReady = false;
			ActivedEffect.SetActive(false);
		}

		public override void OnBattleEnd()
		{
			base.OnBattleEnd();

			this.Reset(true);

			// Outside battle the cloak is shown fully charged and ready.
			mRechargeTimer = RechargeRate;
			mState = STATE_READY;
			ActivedEffect.SetActive(true);

			mIsReady = true;
		}

		private void Reset(bool resetTimer = true)
		{
			// Breaking calls this with false, so the stored charge and countdown survive.
			if (resetTimer)
			{
				mCloakCountdownTimer = 0.0f;
				mRechargeTimer = 0.0f;
			}
			
			if (IsCloaking)
			{
				IsCloaking = false;
				
	            if (Ship.Team == Game.Current.Team)
	            {
	                BattleUI.Current.SetPlayerUnCloak();
	            }
	            else if (Ship.Team == Game.Current.EnemyTeam)
	            {
	                BattleUI.Current.SetEnemyUnCloak();
	            }

	            mCachedShipBody.StopCloak();
			}
		}

		protected override void UpdateIsOperatingStatus()
		{
			bool operating = false;
			for (int i = 0; i < this.Ship.Team.CrewsOnBoard.Count; ++i)
			{
				// Counts crew standing in this module who are not asleep. Unlike the bridge,
				// there is no autopilot.
				if (this.Ship.Team.CrewsOnBoard[i].Block.Module != this) continue;
				if (this.Ship.Team.CrewsOnBoard[i].State == CrewState.Sleep)
					continue;
				operating = true;
				break;
			}
			IsOperating = operating;
		}

		protected override void OnOperated()
		{
			MannedEffect.SetActive(true);
			
			base.OnOperated();
		}
		
		protected override void OnInOperated()
		{
			MannedEffect.SetActive(false);
			
			base.OnInOperated();
		}

		/// <summary>
		/// Flip the manned effect of the module
		/// </summary>
		public override void FlipMannedEffect()
		{
			base.FlipMannedEffect();

			Transform mannedEffectTransform = MannedEffect.transform;
			Vector3 scale = mannedEffectTransform.localScale;
			scale.x *= -1;
			mannedEffectTransform.localScale = scale;
			Vector3 position = mannedEffectTransform.localPosition;
			// Mirrors the manned effect horizontally and places it at x 1.32.
			position.x = 1.32f;
			mannedEffectTransform.localPosition = position;
		}

		public override bool HasTask()
		{
			return true;
		}

		public override string GetTaskSpriteName()
		{
			if (IsBroken)
				return "skill_cloak_broken";
	        else if (IsOperating)
				return "skill_cloak";
	        else
	            return "skill_cloak_down";
		}
	    
		public override string GetTaskName()
		{
			if (IsBroken)
				return "Broken";
			else
				return "Cloak";
		}

		public override float GetTaskCooldown()
		{
			// Broken and ready states report 0; while recharging the result is seconds left, the
			// remaining charge divided by Capability: threshold 8, charge 5, Capability 0.5 give 6
			// seconds.
			if (mState == STATE_BROKEN)
				return 0f;
			if (mState == STATE_RECHARGING)
			{
				float rechargeWeight = Capability;
				float rechargeRateSubtraction = 0f;
				if (IsManned && mMannedCrew != null)
				{
					rechargeRateSubtraction = mMannedCrew.CloakMannedRechargeBonus;
				}
				return Mathf.Max(0f, (RechargeRate - rechargeRateSubtraction - mRechargeTimer) / rechargeWeight);
			}
			
			return 0f;
		}
		
		public override float GetTaskCoolDownTotal()
		{
			float rechargeRateSubstrator = 0f;
			if (IsManned && mMannedCrew != null)
			{
				rechargeRateSubstrator = mMannedCrew.CloakMannedRechargeBonus;
			}

			// Same crew-lowered threshold that OnShipUpdate charges toward.
			return RechargeRate - rechargeRateSubstrator;
		}
	    
		public override void ExecuteTask()
		{
			// Fires only when not broken, not already cloaking, fully charged and operating; any
			// failing check returns without feedback.
			if (IsBroken)
				return;
	        
			if (IsCloaking)
				return;
	        
			if (mState != STATE_READY)
				return;
	        
			if (!IsOperating)
				return;

			IsCloaking = true;
			
			mCloakCountdownTimer = this.CloakDuration;

			mIsReady = false;
			// Charging restarts from zero at once, so recharge time runs during the cloak.
			mRechargeTimer = 0f;
			mState = STATE_RECHARGING;

	        if (Ship.Team == Game.Current.Team)
	        {
	            BattleUI.Current.SetPlayerCloak();
	        }
	        else if (Ship.Team == Game.Current.EnemyTeam)
	        {
	            BattleUI.Current.SetEnemyCloak();
	        }

			// The ship body gets BeginCloak with the duration by SendMessage; DontRequireReceiver
			// avoids an error when no component handles it.
			this.Ship.Drawer.ShipBody.SendMessage("BeginCloak", this.CloakDuration, SendMessageOptions.DontRequireReceiver);
		}

		public override float GetTaskDurationTime()
		{
			return CloakDuration;
		}

		public override float GetTaskDurationLeftTime()
		{
			// Clamped to zero because the countdown can end slightly below zero in its last
			// update.
			return IsCloaking ? Mathf.Max(0f, mCloakCountdownTimer) : 0f;
		}

		protected override void CreateIFNotExistData()
		{
			if (Data == null)
				Data = new CloakModuleData();
		}
		
		public override void CopyFromModuleData(ModuleData data)
		{
			base.CopyFromModuleData(data);
			
			// data must be a CloakModuleData, or the as-cast yields null and the field reads
			// throw.
			CloakModuleData c = data as CloakModuleData;
			CloakDuration = c.CloakDuration;
			RechargeRate = c.RechargeRate;
			Evasion = c.Evasion;
		}
		
		public override void UpdateToModuleData(ModuleData data)
		{
			base.UpdateToModuleData(data);
			
			CloakModuleData c = data as CloakModuleData;
			c.CloakDuration = CloakDuration;
			c.RechargeRate = RechargeRate;
			c.Evasion = Evasion;
		}

		protected override void AfterRestoreData()
		{
			base.AfterRestoreData();

			// Records whether the module's room has a console block.
			mHasConsole = this.Room.GetConsoleBlock() != null;
		}

	}
}
