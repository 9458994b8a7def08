/*
 * Base projectile agent. On registration it joins the game's bullet table under a unique id, aims
 * at Target, and works out its flight time from distance and Speed. Each update moves it along
 * that direction until the time runs out, then resolves the hit once: as a miss, a shield hit or a
 * hull hit. Beam and Bomb derive from it and replace parts of this flow.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo
{
	public class Bullet : Agent
	{
		public float Speed;
		public Vector3 Target;
		public bool MissedTarget;
		public bool IsDead;
		public byte HullDamage;
		public byte ShieldDamage;
		public byte RoomDamage;
		public byte CrewDamage;
		public byte GasDamageDuration;
		public byte IceDamageDuration;
		public byte ElectricDamageDuration;
		
		public byte ElementType;
		public byte BulletType;
		public byte BulletStyle;
		public byte BreachChance;
		public byte FireChance;
		public int InitialHeatStrength;
		public byte Orientation;
		public Block TargetBlock;
		internal bool HasReachedTarget;
		protected Vector3 mDirection;
		protected Transform mBody;
		public float Accuracy;
		public GameObject HitShieldExplosion;
		public GameObject HitShipExplosion;
		public GameObject GasEffect;
		private byte mState;
		private float mTimeout;
		protected float mTimeToReachTarget;
		
		private SFXPlayer sfxPlayer;
		[SerializeField]
		protected SFX travelLoop;
		
		public float TimeToReachTarget
		{
			get
			{
				return mTimeToReachTarget;
			}
		}
		
		public SFXPlayer SfxPlayer
		{
			get
			{
				if (sfxPlayer == null)
				{
					sfxPlayer = GetComponent<SFXPlayer>();
				}
				return sfxPlayer;
			}
		}
		
		public void Awake()
		{
			MissedTarget = false;
			HasReachedTarget = false;
			IsDead = false;
			mBody = transform;
			mTimeToReachTarget = 0f;
		}
		
		public void Start()
		{
			SfxPlayer.Play(travelLoop);
		}

		public override void OnUpdate(float deltaTime)
		{
			Ship ship = TargetBlock.Ship;
			mTimeout += deltaTime;
			
			// A bullet is removed once 10 seconds of updates have passed, or as soon as its target
			// ship is gone.
			if (mTimeout > 10f)
			{
				global::Game.Current.RemoveAgent(this);
				return;
			}
			if (ship == null)
			{
				global::Game.Current.RemoveAgent(this);
				return;
			}
			
			if (mState == 0 && mTimeToReachTarget <= 0f)
			{
				HasReachedTarget = true;
				mState = 1;
				// A dodge, or a block with no room, counts as a miss. The state moves to 1, so
				// from the next update the bullet keeps flying through the else branch until the
				// timeout removes it.
				if (ship.CanDodgeBullet(this) || TargetBlock.RoomType == Room.TYPE_NONE)
				{
					MissedTarget = true;
					mState = 1;
					Battle.Current.ShowBulletMissedObject(mBody.position, 1f);
					SystemAudio.Instance.BulletMiss();

				}
				else
				{
					bool HasHit = false;
					float remainShield = ship.GetRemainShield();
					// A remaining shield that can stop this bullet absorbs it whole. Only
					// ShieldDamage is applied, and no hull damage follows.
					if (remainShield > 0f && ship.CanShieldAgaintsBullet(this))
					{
						ship.ReceiveShieldDamage(ShieldDamage);
						OnHitShield();
						HasHit = true;
					}
					if (!HasHit)
					{
						if (TargetBlock != null)
						{
							ship.OnBulletHit(this, TargetBlock);
							OnHitTarget();
							ship.ReceiveDamage(HullDamage);
							
							if (BattleUI.Current != null)
							{
								Camera selectedCamera = null;
								if (TargetBlock.Ship == global::Game.Current.Team.Ship)
								{
									selectedCamera = CameraSplit.Current.LeftCamera;
								}
								else if (TargetBlock.Ship == global::Game.Current.EnemyTeam.Ship)
								{
									selectedCamera = CameraSplit.Current.RightCamera;
								}
		
								if (selectedCamera != null)
								{
									// The last argument picks the damage number style: 1 for guns,
									// 2 for missiles. Other bullet types show no number.
									if (BulletType == Settings.BULLET_TYPE_GUN)
									{
										BattleUI.Current.ShowDamageDisplay(selectedCamera, Target, HullDamage, 1);
									}
									else if (BulletType == Settings.BULLET_TYPE_MISSILE)
									{
										BattleUI.Current.ShowDamageDisplay(selectedCamera, Target, HullDamage, 2);
									}
								}
							}
							
							if (TargetBlock.Ship.Team == global::Game.Current.Team)
							{
								Battle.Current.ShakePlayerCamera();
							}
							else
							{
								Battle.Current.ShakeEnemyCamera();
							}
						}
						else
						{
							OnHitTarget();
						}
						
					}
				}
			}
			else
			{
				float deltaChange = deltaTime;
				mBody.position = mBody.position + mDirection * Speed * deltaChange;
				mTimeToReachTarget -= deltaTime;
				Vector3 diff = mDirection;
				diff.z = 0f;
				// Converts the atan2 result from radians to degrees so the body faces along its
				// travel direction in the screen plane.
				float angle = 57.2957801818848f * Mathf.Atan2(diff.y, diff.x);
				mBody.rotation = Quaternion.Euler(0f, 0f, angle);
			}
		}

		private void OnHitShield()
		{
			if (HitShieldExplosion != null)
			{
				if (global::Game.Current.IsAllowDisplayEffect)
				{
					GameObject.Instantiate(HitShieldExplosion, mBody.position + new Vector3(0f, 0, -2.0f), Quaternion.identity);
				}
			}
			IsDead = true;
			global::Game.Current.RemoveAgent(this);
		}

		private void OnHitTarget()
		{
			if (HitShipExplosion != null)
			{
				if (global::Game.Current.IsAllowDisplayEffect)
				{
					GameObject.Instantiate(HitShipExplosion, mBody.position + new Vector3(0f, 0, -2.0f), Quaternion.identity);
				}
			}
			
			SfxPlayer.Stop(travelLoop);
			IsDead = true;
			global::Game.Current.RemoveAgent(this);
		}

		public override void OnRegister()
		{
			// Id 0 means no id yet, so one is drawn from the game before the bullet is added to
			// Game.Current.Bullets. OnUnregister removes it by the same key.
			if (Id == 0)
			{
				Id = global::Game.Current.GetUniqueId(4);
			}
			global::Game.Current.Bullets.Add(Id, this);
			mDirection = (Target - mBody.position).normalized;
			// Example: a target 10 units away at Speed 5 is reached after 2 seconds.
			mTimeToReachTarget = (Target - mBody.position).magnitude / Speed;
		}

		public override void OnUnregister()
		{
			global::Game.Current.Bullets.Remove(Id);
		}
	}
}
