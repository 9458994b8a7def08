using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BellaRo;
using BellaRo.Entity.AdventureBook;

namespace BellaRo
{
	/// <summary>
	///	Weapon module.<br />
	///	This class is the functioning adaptor of Weapon module in gameplay environment.<br /><br />
	///	<b>Created in alpha 3 v2, Feb 10, 2014</b>
	/// </summary>
	public class WeaponModule : Module
	{
		/// <summary>
		///	Default charge time for beam. This variable will override by Beam's prefab and module's data.
		/// </summary>
		public const float DEFAULT_BEAM_CHARGE_TIME = 5.0f;	

		/// <summary>
		///	Inherit from <b>RoomOptionPreIginterBit</b>.
		/// </summary>
		public const byte PRE_IGNITER = 1;

		/// <summary>
		///	Inherit from <b>RoomOptionAutoOperateBit</b>.
		/// </summary>
		public const byte AUTO_OPERATE = 2;

		/// <summary>
		///	Effect when crew is manned work in this weapon module.
		///	By set this reference in Unity (Set in prefabs), you can alter what effect is displayed when crew is manning.
		/// </summary>
		public GameObject MannedEffect;

		/// <summary>
		///	Element type of this weapon affects how weapon does damage to shield.
		/// </summary>
		public byte ElementType;

		/// <summary>
		/// Bullet type of weapon. Generics ares Gun and Beam.
		/// </summary>
		public byte BulletType;

		/// <summary>
		/// Selects the prefab variant together with BulletType; it forms the low byte of the bullet
		/// prefab cache key.
		/// </summary>
		public byte BulletStyle;

		/// <summary>
		///	The weapon's level determine which style (prefab) of weapon will be load.
		/// </summary>
		public byte WeaponLevel;

		/// <summary>
		///	The chance to generate breach when hit to enemy ship.
		///		[0(0)..100(1)]
		/// </summary>
		public byte BreachChance;

		/// <summary>
		///	The chance to generate fire when hit to enemy ship.
		///		[0(0)..100(1)]
		/// </summary>
		public byte FireChance;

		/// <summary>
		///	How accurate is this weapon. Accuracy ranges from 0 to 100 where 0 is worst accuracy and 100 is pinpoint accuracy.
		/// </summary>
		public byte BaseAccuracy;

		/// <summary>
		///	Only beam have this varaible. The chargetime (in frames) determines how long beam charging before release a beam shot.
		///	
		///	if the value of 'BeamChargeTime' is zero, the beam will use default charge time specified in beam prefabs.
		///	@see DEFAULT_BEAM_CHARGE_TIME
		/// </summary>
		public float BeamChargeTime;

		/// <summary>
		///	The initial heat strength will added to a room that bullet hit.
		/// </summary>
		public int InitialHeatStrength;

		/// <summary>
		///	Turn it to true if the weapon variable 'RechargeTimer' has fully recharged.
		/// </summary>
		internal bool IsReady = false;

		/// <summary>
		///	Private variable to store the target block for weapon to aim.
		/// </summary>
		private Block mTargetBlock;
		/// <summary>
		/// Last block fired on; auto fire reuses it while the ship is in battle, until
		/// ClearAutoTarget sets it to null.
		/// </summary>
		private Block mPreviousTargetBlock;
		private Vector3 mRandomPositionOnTargetBlock;

		/// <summary>
		///	The target block only valid if variable 'mHasSelectedTarget' is true.
		/// </summary>
		private bool mHasSelectedTarget = false;

		/// <summary>
		/// State 0 means charging, 1 means firing; the named constants cover ready, aiming and
		/// broken.
		/// </summary>
		private byte mState;
		private float mBurstTimer = 0.0f;
		/// <summary>
		/// Seconds of charge gathered so far, capped at the recharge rate after crew bonus; it is
		/// saved and restored with the module data.
		/// </summary>
		private float RechargeTimer;

		/// <summary>
		/// Values are kept apart from 0 and 1 so that the plain numeric states set in OnShipUpdate
		/// and Fire never clash with them.
		/// </summary>
		private const byte STATE_READY = 100;
		private const byte STATE_AIM = 101;
		private const byte STATE_BROKEN = 200;

		public const int MSG_FIRE_WEAPON = 11;
		private const int MSG_FIRE_SHOT = 12;
		private const int MSG_SET_READY = 13;

		private const int MSG_ADD_CROSSHAIR = 21;

		/// <summary>
		///	The 2D controller for weapon.
		/// </summary>
		private WeaponController mWeapon;

		public GameObject CrosshairPrefab;

		/// <summary>
		///	The crosshair prefab instance.
		/// </summary>
		private Crosshair mCrosshair;

		/// <summary>
		///	The texture of weapon in [Scenario].
		/// </summary>
		private Transform mBody;

		/// <summary>
		///	Loaded game object will caching into Table. If the same kind of resource is loaded next time, simple use GetXXXX method to get it.
		/// </summary>
		private static Dictionary<int, GameObject> s_mCacheBulletPrefab;
		/// <summary>
		/// Key of the most recently added prefab; only this one is evicted when the cache is full.
		/// </summary>
		private static int s_mLastCacheBulletPrefabKey;

		/// <summary>
		///	The temp variable to store the number of shots of a weapon.
		///	In this game, not every weapon will generate continuously shots when pressed from player.
		/// </summary>
		private int mNumberOfShot = 0;

		/// <summary>
		///	This is a temp variable.
		///	Each weapon has its own rate to release shot, based on this variable, weapon will fire next shot every fixed period [n] frame.
		/// </summary>
		public float BurstRate = 0.3f;	

		/// <summary>
		///	Determine how fast this bullet will move. Higher value means lower speed. The value is the time that bullet will spend to move across space.
		///	If the value is 2.0, it means the bullet will spend 2 second to move from (0,0) to (18,0).
		/// </summary>
		public float BulletSpeed = 6.0f;

		/// <summary>
		///	Constantly shot for one charge. This variable will reset when FireShot message received.
		/// </summary>
		public int ShotPerCharge = 1;
		/// <summary>
		/// Seconds of charge needed before the weapon becomes ready, before the manned crew bonus
		/// is applied.
		/// </summary>
		public float RechargeRate = 1.0f;

		/// <summary>
		///	The damage given to enemy ship.
		/// </summary>
		public byte RoomDamagesPerShot = 1;
		public byte HullDamagesPerShot = 1;
		public byte CrewDamagesPerShot = 5;
		public byte ShieldDamagesPerShot = 1;

		public byte GasDamageDurationPerShot = 1;
		public byte IceDamageDurationPerShot = 1;
		public byte ElectricDamageDurationPerShot = 1;

		private bool mOnFire = false;

		/// <summary>
		/// Stays true outside battle so OnShipUpdate does not switch the weapon's look on; set
		/// false in OnBattleStart and true in OnBattleEnd.
		/// </summary>
		private bool isVisuallyDeActive = true;			//A mark for looks if deactive, because the weapon will stll actived even it's deactive

		#region Properties

		public String BulletTypeLongName
		{
			get
			{
				switch (this.BulletType)
				{
					case 0 :
						return "None";

					case 1 :
						return "Gun";

					case 2 :
						return "Missile";

					case 3 :
						return "Beam";

					case 4 :
						return "Bomb";

					case 5 :
						return "ClusterMissile";

					default :
						return "None";
				}
			}
		}

		public String BulletTypeShortName
		{
			get
			{
				switch (this.BulletType)
				{
					case 0 :
						return "None";

					case 1 :
						return "Gun";

					case 2 :
						return "Msl";

					case 3 :
						return "Bem";

					case 4 :
						return "Bom";

					case 5 :
						return "Cls";

					default :
						return "None";
				}
			}
		}

		public byte Accuracy
		{
			get
			{
				// Ship bonus is added as an int and capped at 100 before the byte cast, so the sum
				// cannot wrap round; with base 90 and bonus 20 the result is 100.
				byte calculatedAccuracy = (byte) Mathf.Min(100, this.BaseAccuracy + this.Ship.GetActiveAccuracy());
				if (this.IsManned && this.mMannedCrew != null)
					calculatedAccuracy = (byte) Mathf.Min(100.0f, calculatedAccuracy + this.mMannedCrew.WeaponMannedAccuracyBonus);

				return calculatedAccuracy;
			}
		}

		/// <summary>
		///	Getter - Returns the reference to WeaponController;
		/// </summary>
		public WeaponController WeaponController
		{
			get
			{
				return this.mWeapon;
			}
		}

		/// <summary>
		///	Getter - Determine whether the gun is deployed (Load graphics from resource and display in game scene).
		/// </summary>
		public bool HasDeployedWeapon
		{
			get
			{
				return (null != this.mWeapon);
			}
		}

		public override byte RoomType
		{
			get { return 3; }
		}

		/// <summary>
		///	Getter - Is state is STATE_AIM.
		/// </summary>
		public bool IsAiming
		{
			get
			{
				return (this.mState == STATE_AIM);
			}
		}

		#endregion

		#region RectgargeMethods

		/// <summary>
		///	Process all crew bonus traits to calculate the final recharge rate.
		/// </summary>
		/// <returns> The recharge rate after apply each bonus.</returns>
		private float GetRechargeRateAfterApplyEachBonus()
		{
			float calRR = this.RechargeRate;

			// Crew in state 9 give no bonus; the same state also keeps them from operating the
			// room in UpdateIsOperatingStatus.
			if (this.mMannedCrew != null && this.mMannedCrew.State != CrewState.Sleep)
			{
				// A lower rate means a shorter charge: with RechargeRate 10 and a bonus of 0.2 the
				// charge takes 8.
				calRR *= (1.0f - this.mMannedCrew.WeaponMannedRechargeBonus);						//Each weapon has certain percentage of recharge speed bonus.
			}

			return calRR;
		}

		#endregion

		/// <summary>
		///	Return a game object that contains the prefabs of loaded weapon.
		/// </summary>
		/// <returns>The bullet prefab.</returns>
		/// <param name="bulletType">Bullet type.</param>
		/// <param name="bulletStyle">Bullet style.</param>
		private GameObject GetBulletPrefab(byte bulletType, byte bulletStyle)
		{
			/***** Load a prefab from resource folder *****/
			GameObject resPrefab = null;
			// Type in the high byte and style in the low byte, so type 2 with style 1 gives key
			// 0x0201; styles above 255 cannot occur because both are bytes.
			int cacheKey = (bulletType << 8) | bulletStyle;

			if (null == s_mCacheBulletPrefab)
				s_mCacheBulletPrefab = new Dictionary<int, GameObject>();
				
			if (!s_mCacheBulletPrefab.TryGetValue (cacheKey, out resPrefab)) 
			{
				string path = string.Empty;
				
				// Here the branches test the field BulletStyle rather than the parameter; both
				// branches of each pair load the same path.
				if (bulletType == WeaponModuleData.BULLET_TYPE_GUN) {
					if (this.BulletStyle == 0)
						path = "Prefab/Entity/Bullet/Gun 1";
					else
						path = "Prefab/Entity/Bullet/Gun 1";
                } else if (bulletType == WeaponModuleData.BULLET_TYPE_MISSILE) {
					if (this.BulletStyle == 0)
						path = "Prefab/Entity/Bullet/Missile 1";
					else
						path = "Prefab/Entity/Bullet/Missile 1";
				} else if (bulletType == WeaponModuleData.BULLET_TYPE_BEAM) {
					if (this.BulletStyle == 0)
						path = "Prefab/Entity/Bullet/Beam 1";
					else
						path = "Prefab/Entity/Bullet/Beam 1";
				} else if (bulletType == WeaponModuleData.BULLET_TYPE_BOMB) {
					if (this.BulletStyle == 0)
						path = "Prefab/Entity/Bullet/Bomb 1";
					else
						path = "Prefab/Entity/Bullet/Bomb 1";
                } else if (bulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE) {
					if (this.BulletStyle == 0)
						path = "Prefab/Entity/Bullet/ClusterMissile 1";
					else
						path = "Prefab/Entity/Bullet/ClusterMissile 1";
				}

				// An unknown type leaves path empty, and that result is still cached under its
				// key.
				resPrefab = Resources.Load (path) as GameObject;
				
				// The cache holds at most 5 entries by dropping the newest key before adding
				// another, so older entries remain.
				if (s_mCacheBulletPrefab.Count >= 5) 
				{
					s_mCacheBulletPrefab.Remove (s_mLastCacheBulletPrefabKey);
				}
				
				s_mCacheBulletPrefab.Add(cacheKey, resPrefab);
				s_mLastCacheBulletPrefabKey = cacheKey;
			}						
			/******************************************************/
			return resPrefab;
		}



		protected override void AfterRestoreData()
		{
			base.AfterRestoreData();
			// Restored weapons always start charging again; the saved RechargeTimer decides how
			// soon they become ready.
			this.mState = 0;
			this.mBurstTimer = 0.0f;

			this.ReloadWeaponController();

		}



		public override void UpdateModuleAppearance()
		{
			base.UpdateModuleAppearance();
			this.ReloadWeaponController();
		}

		/// <summary>
		///	Re-create the weapon work environment if weapon controller has been destroyed.
		/// </summary>
		public void ReloadWeaponController()
		{
			if (null != this.mWeapon)
			{
				// DestroyImmediate is used so the old controller is gone before the new one is
				// created and handed to the drawer.
				UnityEngine.Object.DestroyImmediate(this.mWeapon.gameObject);
				this.mWeapon = null; // restart creating weapon controller
				// Also unset the weapon to that module drawer
				(this.Drawer as WeaponModuleDrawer).UnsetWeapon();
			}

			/***** Restore the gun graph *****/
			if (null == mBody)
			{
				this.mBody = this.transform;
			}
			String resPath = null;

			// clamp weapon level ranging from 1 to 255
			byte weaponLevel = (byte)Mathf.Clamp(WeaponLevel, 1, byte.MaxValue);
			resPath = ResourcePathBuilder.WeaponPrefabPath(this.BulletType, weaponLevel);

			if (!String.IsNullOrEmpty(resPath))
			{
				GameObject resPrefab = Resources.Load(resPath) as GameObject;
				
				/***** Set weapon *****/
				GameObject weaponController = GameObject.Instantiate(resPrefab, this.mBody.position, this.mBody.rotation);
				this.mWeapon = weaponController.GetComponent<WeaponController>();
				this.mWeapon.gameObject.transform.parent = this.Chassis;
				// Fixed mounting offset on the chassis; FlipMannedEffect sets its own offset
				// because mirroring does not rebuild the appearance.
				this.mWeapon.gameObject.transform.localPosition = new Vector3(0.610f, 0.000f, 0.125f);
				this.mWeapon.gameObject.transform.localRotation = Quaternion.identity;
				this.mWeapon.gameObject.transform.localScale = Vector3.one;
				this.mWeapon.SetActivateImmediately(false);
				this.mWeapon.WeaponModule = this;

				// Set weapon to the module drawer
				WeaponModuleDrawer mDrawer = this.Drawer as WeaponModuleDrawer;
				if (null != mDrawer)
				{
					mDrawer.SetWeapon(mWeapon, ElementType);
				}
				/**********************/
			}
			/***********************************/
		}

		protected override void CreateIFNotExistData()
		{
			if (null == this.Data)
				this.Data = new WeaponModuleData();
		}

		public override void CopyFromModuleData (ModuleData data)
		{
			base.CopyFromModuleData (data);

			// Assumes data is a WeaponModuleData; any other type gives null and the first field
			// read throws.
			WeaponModuleData b = data as WeaponModuleData;
			this.ElementType = b.ElementType;
			this.BulletType = b.BulletType;
			this.BulletStyle = b.BulletStyle;
			this.WeaponLevel = b.WeaponLevel;

			this.BurstRate = b.BurstRate;
			this.BulletSpeed = b.BulletSpeed;

			this.ShotPerCharge = b.ShotPerCharge;
			this.RechargeRate = b.RechargeRate;
			this.RechargeTimer = b.RechargeTimer;

			this.RoomDamagesPerShot = b.RoomDamagesPerShot;
			this.HullDamagesPerShot = b.HullDamagesPerShot;
			this.CrewDamagesPerShot = b.CrewDamagesPerShot;
			this.GasDamageDurationPerShot = b.GasDamageDurationPerShot;
			this.IceDamageDurationPerShot = b.IceDamageDurationPerShot;
			this.ElectricDamageDurationPerShot = b.ElectricDamageDurationPerShot;
			this.ShieldDamagesPerShot = b.ShieldDamagesPerShot;
			this.BreachChance = b.BreachChance;
			this.FireChance = b.FireChance;
			this.BaseAccuracy = b.BaseAccuracy;
			this.BeamChargeTime = b.BeamChargeTime;
			this.InitialHeatStrength= b.InitialHeatStrength;
		}

		public override void UpdateToModuleData (ModuleData data)
		{
			base.UpdateToModuleData (data);

			WeaponModuleData b = data as WeaponModuleData;
			b.ElementType = this.ElementType;
			b.BulletType = this.BulletType;
			b.BulletStyle = this.BulletStyle;
			b.WeaponLevel = this.WeaponLevel;

			b.BurstRate = this.BurstRate;
			b.BulletSpeed = this.BulletSpeed;

			b.ShotPerCharge = this.ShotPerCharge;
			b.RechargeRate = this.RechargeRate;
			b.RechargeTimer = this.RechargeTimer;

			b.RoomDamagesPerShot = this.RoomDamagesPerShot;
			b.HullDamagesPerShot = this.HullDamagesPerShot;
			b.CrewDamagesPerShot = this.CrewDamagesPerShot;
			b.GasDamageDurationPerShot = this.GasDamageDurationPerShot;
			b.IceDamageDurationPerShot = this.IceDamageDurationPerShot;
			b.ElectricDamageDurationPerShot = this.ElectricDamageDurationPerShot;
			b.ShieldDamagesPerShot = this.ShieldDamagesPerShot;
			b.BreachChance = this.BreachChance;
			b.FireChance = this.FireChance;
			b.BaseAccuracy = this.BaseAccuracy;
			b.BeamChargeTime = this.BeamChargeTime;
			b.InitialHeatStrength = this.InitialHeatStrength;
		}

		protected override void Awake()
		{
			base.Awake();
			this.mBody = this.transform;
			this.mWeapon = this.GetComponentInChildren<WeaponController>();
		}

		public override void OnShipUpdate(float deltaTime)
		{
			base.OnShipUpdate(deltaTime);

			// Zero or negative capability breaks the weapon, drops the crosshair and the chosen
			// target, and the next positive value returns it to charging.
			float calculatedCapability = this.Capability;
			if (calculatedCapability <= 0.0f)
			{
				// Change the state to BROKEN 
				this.mState = STATE_BROKEN;
				this.RemoveAllCrosshairs();
				this.mHasSelectedTarget = false;
			}

			if (this.mState == STATE_BROKEN && calculatedCapability > 0.0f)
			{
				// Change the state back to normal
				this.mState = 0;
			}

			float reachargeRateAfterApplyEachBonus = GetRechargeRateAfterApplyEachBonus();

			if (this.mState == 0)
            {
                // Outside battle the weapon is made ready at once, whatever the charge.
                if (this.RechargeTimer >= reachargeRateAfterApplyEachBonus || !Battle.Current.IsInBattle())
                {
                    //Only STATE_READ and recharge timer full will trigger change to Ready
                    this.mState = STATE_READY;
                    this.IsReady = true;
                }
            } else if (this.mState == STATE_READY)
            {
                if (this.mHasSelectedTarget)
                {
                    this.mState = STATE_AIM;
                } else if (Battle.Current.IsAutoFireOn() && this.Team == Game.Current.Team && this.mPreviousTargetBlock != null && this.RechargeTimer >= reachargeRateAfterApplyEachBonus && Battle.Current.IsInBattle()) {
                    this.Fire(this.mPreviousTargetBlock);
                }
            } else if (this.mState == STATE_AIM)
			{
				if (this.mHasSelectedTarget && this.RechargeTimer >= reachargeRateAfterApplyEachBonus)
				{
					this.Fire(this.mTargetBlock); 
				}
			}

			// Fire sets up the burst and this block releases it: one shot every BurstRate seconds,
			// the first at once because Fire zeroes the timer.
			if (this.mOnFire && this.mNumberOfShot != 0 && this.mTargetBlock != null && this.mTargetBlock.Ship != null)
			{
				// If number of shot is great than 0 and set target block is assigned 
					// and if target block in valid ship

				// This block ensure weapon will perform enough shot of a fire
				this.mBurstTimer -= deltaTime;
				if (this.mBurstTimer < 0.0f) 
				{

					// The count passed is the shots left, so the final shot gets 1, which is when
					// FireShot restarts the charge.
					this.FireShot(this.mNumberOfShot);
					this.mBurstTimer = this.BurstRate;
					this.mNumberOfShot--;
				}

				if (this.mNumberOfShot == 0)
				{
					// Enough fire, reset
					this.mHasSelectedTarget = false;
					this.mOnFire = false;
					this.mState = 0;
                    if (!this.IsManned)
                    {
                        // An unmanned weapon is visually switched off after its burst ends.
                        this.mWeapon.SetActivate(false, true);
                    }
				}
			}

			if (null != this.mWeapon && Battle.Current.IsInBattle() && !this.isVisuallyDeActive) //Activate looks only when in Battle
            {
				this.mWeapon.SetActivate(this.IsOperating);
			} 

			if (this.RechargeTimer < reachargeRateAfterApplyEachBonus)
			{				
				// If charge timer is still not full, accumulate it.
				if (!IsShortCircuit)
				{
					float calculatedSpeed = 0.0f;

					if (IsOperating)
						calculatedSpeed = 1.0f;

					// Charge grows only while operating and is scaled by capability: at capability
					// 0.5 a 4 second charge takes 8 seconds.
					this.RechargeTimer += (deltaTime * this.Capability * calculatedSpeed);
				}

				// Ensure maximum timer restricts to RechargeRate
				this.RechargeTimer = Mathf.Min(this.RechargeTimer, reachargeRateAfterApplyEachBonus);
			}
		}

		/// <summary>
		///	Method to handle when FIRE action send from player.
		/// 	NOTE: This should not be called by direct.
		/// 	@see WeaponModule.MSG_FIRE_WEAPON
		/// </summary>
		public void Fire(Block targetBlock)
		{
			// Validate target enemy ship blocks to fire on.
			if (targetBlock.Ship.HealthDamages >= targetBlock.Ship.Health)
				return;


			if (Battle.Current.Team.Ship == this.Ship)
				AdventureBookManager.Instance.DailyTask_ReportAttackEnemy();
			if (Battle.Current.Team.Ship == this.Ship && Battle.Current.OnPlayerDidFireWeapon != null)
				Battle.Current.OnPlayerDidFireWeapon(this, targetBlock);

			this.mTargetBlock = targetBlock;
			this.mPreviousTargetBlock = this.mTargetBlock;
			this.mBurstTimer = 0.0f;
			this.mState = 1;
			this.mOnFire = true;

			// A burst already under way keeps its remaining count, so firing again does not reload
			// the shots.
			if (0 == this.mNumberOfShot)
			{
				// Recharge only trigggered when the last shot was released.
				this.mNumberOfShot = this.ShotPerCharge;

				if (WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE == this.BulletType)
				{
					this.mNumberOfShot = 1;	// cluster missile only fire one time each charge.
				}
			}

			if (this.BulletType == WeaponModuleData.BULLET_TYPE_GUN || this.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE || this.BulletType == WeaponModuleData.BULLET_TYPE_BOMB ||
				this.BulletType == WeaponModuleData.BULLET_TYPE_BEAM || this.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE)
			{
				this.CreateCrosshairIfNotExist();
			}

            // Missiles, bombs and cluster missiles use one missile per Fire call, not per shot,
            // after the burst is already set up; with no missiles left nothing is used but the
            // burst still fires.
            if (this.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE || this.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE || this.BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
            {
                if (this.Ship.Team.Missiles <= 0)
                {
                    return;
                }

                if (!this.Ship.Team.IsUnlimitMissile)
                {
                    this.Ship.Team.Missiles--;
                    this.Ship.Team.NotifyWhenMissileWasUsed(1);
                }
            }
		}
		/// <summary>
		///	Method to handle message when player want to release a shot from weapon.
		///		This should be not call by direct.
		///		@see WeaponModule.MSG_FIRE_SHOT
		/// </summary>
		/// <param name="shotCount">Weapon will keep in mind how many shot left before it turn to STATE_PREPARE.</param>
		private void FireShot(int shotCount)
		{
			if (shotCount == 1)
			{
				// The charge starts only after the last shot, so the full cycle lasts BurstRate
				// times (ShotPerCharge - 1) plus the recharge.
				this.RechargeTimer = 0;		// Start recharge only at the last shot, because rate can be determined from shot rate and shot count.
			}
			
			this.IsReady = false;

			if (null == this.mWeapon)
			{
				// Some animation issue, weapon can be deployed but not deploying now.
				return;
			}

			Bullet bul = null;

			// Each type loads its own prefab and component; any other value, 1 included, loads the
			// gun prefab with style 0.
			if (this.BulletType == WeaponModuleData.BULLET_TYPE_BEAM)
			{
				// Beam should have the judgement, this allow designers to modify it without change code.
				GameObject obj = UnityEngine.Object.Instantiate(GetBulletPrefab(BulletType, this.BulletStyle), this.mWeapon.MouthPoint.position, Quaternion.identity);
				obj.transform.parent = Battle.Current.transform;
				Beam beam = obj.GetComponent<Beam>();
				beam.Owner = this;
				if (BeamChargeTime > 0.0f)
				{
					// if override the charge time in module data.
					beam.ChargeTime = BeamChargeTime;
				} 
				else 
				{
					// BEAM charge time will delay a few frame before release the beam, otherwise, beam will fire fast soon when
						// player release the beam when CHARGING is finished.
					beam.ChargeTime = DEFAULT_BEAM_CHARGE_TIME;
				}

				bul = beam;
			}
			else if (this.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE)
			{
				GameObject obj = UnityEngine.Object.Instantiate(GetBulletPrefab(BulletType, this.BulletStyle), this.mWeapon.MouthPoint.position, Quaternion.identity);
				obj.transform.parent = Battle.Current.transform;
				bul = obj.GetComponent<Missile>();
			}
			else if (this.BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
			{
				GameObject obj = UnityEngine.Object.Instantiate(GetBulletPrefab(BulletType, this.BulletStyle), this.mWeapon.MouthPoint.position, Quaternion.identity);
				obj.transform.parent = Battle.Current.transform;
				bul = obj.GetComponent<Bomb>();
			}
			else if (this.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE)
			{
				GameObject obj = UnityEngine.Object.Instantiate(GetBulletPrefab(BulletType, this.BulletStyle), this.mWeapon.MouthPoint.position, Quaternion.identity);
				obj.transform.parent = Battle.Current.transform;
				bul = obj.GetComponent<ClusterMissile>();
			}
			else
			{
				GameObject obj = UnityEngine.Object.Instantiate(GetBulletPrefab(WeaponModuleData.BULLET_TYPE_GUN, 0), this.mWeapon.MouthPoint.position, Quaternion.identity);
				obj.transform.parent = Battle.Current.transform;
				bul = obj.GetComponent<Bullet>();
			}

			bul.Id = Game.Current.GetUniqueId(Settings.FAMILY_BULLET);
			bul.transform.position = this.mWeapon.MouthPoint.position;
			bul.BulletType = this.BulletType;
			bul.ElementType = this.ElementType;
			bul.Speed = this.BulletSpeed;
			bul.CrewDamage = this.CrewDamagesPerShot;
			bul.RoomDamage = this.RoomDamagesPerShot;
			bul.HullDamage = this.HullDamagesPerShot;
			bul.ShieldDamage = this.ShieldDamagesPerShot;
			bul.Orientation = this.Ship.Direction;
			bul.Accuracy = this.Accuracy;
			bul.BreachChance = this.BreachChance;
			bul.FireChance = this.FireChance;
			bul.InitialHeatStrength = this.InitialHeatStrength;
			bul.GasDamageDuration = this.GasDamageDurationPerShot;
			bul.IceDamageDuration = this.IceDamageDurationPerShot;
			bul.ElectricDamageDuration = this.ElectricDamageDurationPerShot;

			if (null != this.mCrosshair)
			{
				if (this.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE)
				{
					bul.TargetBlock = mTargetBlock;
					(bul as ClusterMissile).SubMissileAmount = this.ShotPerCharge;

					// Aim point is moved about 0.1 to 0.5 across, 0.18 to 0.58 up and 2.5 toward
					// the camera from the block, so shots scatter inside the block; the same
					// offset is used in OnBlockAimmed.
					Vector3 randomPosition = new Vector3(0.099999994f, 0.17999998f, -2.5f);
					randomPosition.x += (UnityEngine.Random.value * 0.4f);
					randomPosition.y += (UnityEngine.Random.value * 0.4f);

					bul.Target = this.mTargetBlock.Position + randomPosition;
					this.mCrosshair.ShowAtPosition(bul.Target);

					this.mCrosshair.WatchBullet(bul, CrosshairFinishWatchCallback);
				}
				else 
				{
					Vector3 randomPosition = new Vector3(0.099999994f, 0.17999998f, -2.5f);
					randomPosition.x += (UnityEngine.Random.value * 0.4f);
					randomPosition.y += (UnityEngine.Random.value * 0.4f);
					Vector3 targetPosition = this.mTargetBlock.Position + randomPosition;

					bul.TargetBlock = mTargetBlock;
					bul.Target = targetPosition;

					if (shotCount >= 1)
					{
						this.mCrosshair.ShowAtPosition(bul.Target);
						this.mCrosshair.WatchBullet(bul, CrosshairFinishWatchCallback);		// Start to watch bullet for the BULLET_HIT_TARGET event
					}
				}
			} else  {
				// Special case, dont have to use crosshare
				bul.TargetBlock = mTargetBlock;
				// Without a crosshair the scatter is wider, up to 1.0 across and 1.16 up, with no
				// depth offset.
				bul.Target = this.mTargetBlock.Position + new Vector3(UnityEngine.Random.value * 1.0f, UnityEngine.Random.value * 1.16f, 0.0f);

				if (this.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE)
				{
					(bul as ClusterMissile).SubMissileAmount = this.ShotPerCharge;
				}
			}

			// The bullet is created now but joins the game only after the short delay in
			// StartFireShot.
			StartCoroutine(StartFireShot(bul));
		} // FireShot()

		IEnumerator StartFireShot(Bullet b)
		{
			/***** Play weapon wind up animation (disable hierarchy a litle bit to delay the fire) *****/
			b.gameObject.SetActive(false);
			// The bullet stays hidden for 0.2 seconds while the weapon plays its wind up, then is
			// registered as an agent.
			yield return new WaitForSeconds(0.2f);
			/********************************/
			b.gameObject.SetActive(true);

			Game.Current.AddAgent(b);
			this.mWeapon.Fire();
		}

		/// <summary>
		///	Set recharge timer to full.
		/// </summary>
		public void SetFullyRechargeImmediately()
		{
			// Set just under full, so the next OnShipUpdate makes the weapon ready instead of
			// setting it here.
			this.RechargeTimer = this.RechargeRate - 0.01f;
		}

		/// <summary>
		///	Set the weapon recharge percentage.
		/// </summary>
		/// <param name="percentage"> Percentage value ranges from 0 to 100.</param>
		public void SetRechargeTimeTo(float percentage)
		{
			// Percentage 50 with RechargeRate 4 gives 2; values at or above full are held 0.01
			// below the plain rate.
			this.RechargeTimer = percentage * 0.01f * this.RechargeRate;
			if (this.RechargeTimer > this.RechargeRate - 0.01f)
			{
				// if preset value is fully charged, make it a little be not full.
				this.RechargeTimer = this.RechargeRate - 0.01f;
			}
		}

		#region Tasking Interface Methods

		public override bool HasTask()
		{
			return true;
		}

		public override string GetTaskName ()
		{
			if (Capability <= 0f)
				return "Broken";
			return string.Empty;
		}

		public override float GetTaskCooldown()
		{
			if (this.IsBroken)
			{
				return 0;
			}
			
			// A ready weapon shows no cooldown even if the charge has dropped.
			if (this.IsReady)
				return 0;

			float reachargeRateAfterApplyEachBonus = GetRechargeRateAfterApplyEachBonus();
			
			return Mathf.Max(0.0f, (reachargeRateAfterApplyEachBonus - this.RechargeTimer));

		}

		/// <summary>
		///	Total cool down, the recharge rate after apply each bonus.
		/// </summary>
		/// <returns>The task cool down.</returns>
		public override float GetTaskCoolDownTotal()
		{
			float reachargeRateAfterApplyEachBonus = GetRechargeRateAfterApplyEachBonus();

			return reachargeRateAfterApplyEachBonus;
		}

		public override void ExecuteTask()
		{
			if (!Battle.Current.IsInBattle())
				return;

			// When the room cannot operate, the message says why: no crew, or for missile weapons
			// no missiles left.
			if (!this.IsOperating)
			{
				if (!IsManned)
				{
                    SystemAudio.Instance.UICancel();
                    TutorialUI.Current.ShowMessage("Weapon module [FF0000]cannot[-] be operated now. Please send crew to Weapon room.", 2f, false, 0.1875f);
                }
                else if (this.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE || this.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE || this.BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
                {
                    if (this.Team.Missiles <= 0)
                    {
                        SystemAudio.Instance.UICancel();
                        TutorialUI.Current.ShowMessage("[FF0000]Not[-] enough missiles.", 2f, false, 0.1875f);
                    }
                }

				return;
			}

			if (null != this.EnemyShip)
			{
				this.mHasSelectedTarget = false;
				// Aiming starts at once; OnBlockAimmed sets the target and OnCancel drops back to
				// ready.
				Game.Current.SelectShipBlock(EnemyShip, OnBlockAimmed, OnCancel);
                this.mState = STATE_AIM;
			}
		}

		public void OnCancel()
		{
			if (this.mState == STATE_AIM)
			{
				this.mState = STATE_READY;
			}
		}

		public void OnBlockAimmed(Block block)
		{
			this.mTargetBlock = block;
			this.mHasSelectedTarget = true;
			this.mPreviousTargetBlock = block;

			this.CreateCrosshairIfNotExist();

			Vector3 targetPos = this.mTargetBlock.Position;

			Vector3 randomPosition = new Vector3(0.099999994f, 0.17999998f, -2.5f);
			randomPosition.x += (UnityEngine.Random.value * 0.4f);
			randomPosition.y += (UnityEngine.Random.value * 0.4f);
			Vector3 targetPosition = targetPos + randomPosition;

			if (null != this.mCrosshair)
				this.mCrosshair.ShowAtPosition(targetPosition);
		}

		public override string GetTaskSpriteName ()
		{
			string displayImageName = string.Empty;

			if (this.IsBroken)
			{
				if (BulletType == WeaponModuleData.BULLET_TYPE_GUN)
					displayImageName = "weapon_1_broken";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_MISSILE)
					displayImageName = "weapon_2_broken";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_BEAM)
					displayImageName = "weapon_3_broken";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
					displayImageName = "weapon_4_broken";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE)
					displayImageName = "weapon_5_broken";
				else
					displayImageName = "weapon_1_broken";

				return displayImageName;
			} else if (this.IsOperating && Battle.Current.IsInBattle())
			{
				if (BulletType == WeaponModuleData.BULLET_TYPE_GUN)
					displayImageName = "weapon_1";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_MISSILE)
					displayImageName = "weapon_2";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_BEAM)
					displayImageName = "weapon_3";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
					displayImageName = "weapon_4";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE)
					displayImageName = "weapon_5";
				else
					displayImageName = "weapon_1";
			}
			else 
			{
				if (BulletType == WeaponModuleData.BULLET_TYPE_GUN)
					displayImageName = "weapon_1_down";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_MISSILE)
					displayImageName = "weapon_2_down";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_BEAM)
					displayImageName = "weapon_3_down";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
					displayImageName = "weapon_4_down";
				else if (BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE)
					displayImageName = "weapon_5_down";
				else
					displayImageName = "weapon_1_down";

				return displayImageName;
			}
			
			return displayImageName;
		}

		#endregion

		#region Room Option Methods

		protected override void UpdateIsOperatingStatus()
		{
			bool calculatedIsOperating = false;
			if ((this.Option & AUTO_OPERATE) > 0)
				calculatedIsOperating = true;
			else if (this.Room.Blocks[0].HasConsole && this.mMannedCrew != null && this.mMannedCrew.State != CrewState.Sleep)
				calculatedIsOperating = true;

            // A missile weapon without missiles cannot operate
            if (this.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE || this.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE || this.BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
            {
                if (this.Team.Missiles <= 0)
                {
                    calculatedIsOperating = false;
                }
            }

			this.IsOperating = calculatedIsOperating;
		}

		protected override void OnOperated()
		{
			this.MannedEffect.SetActive(true);
			base.OnOperated();
		}

		protected override void OnInOperated()
		{
			this.MannedEffect.SetActive(false);
			base.OnInOperated();
		}

		/// <summary>
		///	Event listener - OnBreak
		/// </summary>
		protected override void OnBecomeBroken()
		{
			if (this.Ship == Battle.Current.EnemyTeam.Ship)
				AdventureBookManager.Instance.DailyTask_ReportDestroyEnemyWeapon();
		}

		#endregion

		/// <summary>
		///	If crosshair exist, unspawn the object for freeing memory.
		/// </summary>
		public void RemoveAllCrosshairs()
		{
			if (null == this.CrosshairPrefab)
				return;		// no crosshair attached

			if (null != this.mCrosshair)
				GameObject.Destroy(this.mCrosshair.gameObject);

			this.mCrosshair = null;
		}

		public void ClearAutoTarget()
		{
			this.mPreviousTargetBlock = null;
		}

		/// <summary>
		/// Create a crosshair if not exists and store a reference.
		/// </summary>
		public void CreateCrosshairIfNotExist()
		{
			if (null == this.CrosshairPrefab || !Game.Current.IsAllowDisplayEffect)
			{
				// No associate prefab for this weapon
				return;
			}

			if (null == this.mCrosshair)
			{
				GameObject crosshairObject = GameObject.Instantiate(this.CrosshairPrefab, Vector3.zero, Quaternion.identity);
				crosshairObject.transform.parent = this.Ship.transform;
				this.mCrosshair = crosshairObject.GetComponent<Crosshair>();
				this.mCrosshair.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Method to listen crosshair hit target to bullet.
		/// </summary>
		/// <param name="crosshair">Crosshair.</param>
		private void CrosshairFinishWatchCallback(Crosshair crosshair)
		{
            // For the player's team with auto fire on, the crosshair stays shown in battle so the
            // next automatic shot can reuse it.
            if (this.Team == Game.Current.Team)
            {
                if (Battle.Current.IsAutoFireOn())
                {
                    if (!Battle.Current.IsInBattle())
                        this.mCrosshair.gameObject.SetActive(false);
                }
                else if (Battle.Current.IsInBattle())
                {
                    this.mCrosshair.gameObject.SetActive(false);
                }
            }
            else
                this.mCrosshair.gameObject.SetActive(false);
		}

		#region STATIC EVENT LISTENER METHODS

		public override void OnBattleStart()
		{
			base.OnBattleStart();

			this.mHasSelectedTarget = false;

			this.isVisuallyDeActive = false;
	
			// With the pre igniter option the weapon starts the battle fully charged and ready.
			if ((this.Option & PRE_IGNITER) > 0)
			{
				this.mState = STATE_READY;
				this.IsReady = true;
				this.RechargeTimer = this.RechargeRate;
			}
			else
			{
				this.RechargeTimer = 0;
                this.IsReady = false;
				this.mState = 0;
			}
		}

		public override void OnBattleEnd()
		{
			base.OnBattleEnd();
			Debug.Log("OnBattleEnd");
			this.RemoveAllCrosshairs();
			this.mState = STATE_READY;
			this.RechargeTimer = this.RechargeRate;
			this.IsReady = true;
			this.mHasSelectedTarget = false;
			
			this.isVisuallyDeActive = true;
			// Assumes a controller exists; ReloadWeaponController only creates one when a prefab
			// path is found.
			this.mWeapon.SetActivate(false, false);
		}


		#endregion

		#region Mirrorable Room Methods

		public override void FlipMannedEffect()
		{
			base.FlipMannedEffect();

			Transform mannedEffectTransform = MannedEffect.transform;

			// Flip
			Vector3 mannedEffectLocalScale = mannedEffectTransform.localScale;
			mannedEffectLocalScale.x *= -1.0f;
			mannedEffectTransform.localScale = mannedEffectLocalScale;

			// Since we will not update module appearance for fliping, we have to manually set an offset
			Vector3 mannedEffectLocalPosition = mannedEffectTransform.localPosition;
			// A fixed x is set rather than mirrored, so flipping twice does not bring back the
			// first position.
			mannedEffectLocalPosition.x = 0.475f;
			mannedEffectTransform.localPosition = mannedEffectLocalPosition;
		}


		#endregion

	} // WeaponModule
} // BellaRo
