/*
 * Runs a charged beam shot as a per-update state machine. It charges for ChargeTime, fires once,
 * and then either shows a miss or deals one round of damage before removing itself from the game.
 * In that round, shield and hull damage hit the ship once, while crew and room damage are passed
 * to the ship once for each room block in the target's row. OnRegister must run first, because it
 * builds that block list, picks the beam direction and resets the damage fields OnUpdate reads.
 * All visuals go through the BeamRenderer on the same object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Beam : BellaRo.Bullet
{
	public GameObject HitShieldShortExplosion;
	
	public float BeamDuration = 1.5f;
	public float ChargeTime = 2f;
	public BellaRo.WeaponModule Owner;
	/// <summary>
	/// Room blocks of the target's row, filled once in OnRegister. Index 0 is used for the
	/// destroyed-ship check and for the damage number's position.
	/// </summary>
	public List<BellaRo.Block> mTargetBlocks;
	private List<Vector3> mDebugDamagePoints;
	private BeamRenderer mBeamRenderer;
	private float mChargeTimer;
	[SerializeField]
	private SFX laserCharge;
	[SerializeField]
	private SFX laserShoot;
	private byte mBeamDirection;
	private float mBeamTimer;
	private int mBeamState;
	private int mBeamSubState;
	private const int STATE_CHARGING = 0;
	private const int STATE_FIRE = 1;
	private const int STATE_MISSING_SHOT = 2;
	private const int STATE_BEAMING = 3;
	private const int STATE_REMOVE_BEAM = 100;
	private float mEffectiveBeamShieldDamage;
	private float mEffectiveBeamRoomDamage;
	private float mEffectiveBeamCrewDamage;
	private float mEffectiveBeamHullDamage;

	public override void OnRegister()
	{
		base.OnRegister();
		
		// Adds the target block if it is a room, then walks left (Neighbour 0) and right
		// (Neighbour 1) until Neighbour returns null at the row's edge. Blocks with no room type
		// are skipped but do not stop the walk, and Contains keeps each block once.
		mTargetBlocks = new List<BellaRo.Block>(5);
		if (TargetBlock != null)
		{
			BellaRo.Block block = TargetBlock;
			if (block.RoomType != BellaRo.Room.TYPE_NONE)
			{
				if (!mTargetBlocks.Contains(block))
				{
					mTargetBlocks.Add(block);
				}
			}
			block = TargetBlock.Neighbour(0);
			while (block != null)
			{
				if (block.RoomType != BellaRo.Room.TYPE_NONE)
				{
					if (!mTargetBlocks.Contains(block))
					{
						mTargetBlocks.Add(block);
					}
				}
				block = block.Neighbour(0);
			}
			block = TargetBlock.Neighbour(1);
			while (block != null)
			{
				if (block.RoomType != BellaRo.Room.TYPE_NONE)
				{
					if (!mTargetBlocks.Contains(block))
					{
						mTargetBlocks.Add(block);
					}
				}
				block = block.Neighbour(1);
			}
		}

		mBeamRenderer = gameObject.GetComponent<BeamRenderer>();
		mDebugDamagePoints = new List<Vector3>(8);
		// Part1 and Part2 get opposite render layers, swapped depending on whether the firing
		// ship's team is the current game team.
		if (Owner.Ship.Team == Game.Current.Team)
		{
			mBeamRenderer.Part1.layer = 9;
			mBeamRenderer.Part2.layer = 8;
		}
		else
		{
			mBeamRenderer.Part1.layer = 8;
			mBeamRenderer.Part2.layer = 9;
		}
		
		mDirection = TargetBlock.Position - transform.position;
		mBeamDirection = ((mDirection.x >= 0f) ? (byte)1 : (byte)0);
		mChargeTimer = 0f;
		mBeamRenderer.DoCharge(((mDirection.x >= 0f) ? (byte)1 : (byte)0));
		SfxPlayer.Play(laserCharge);
		mBeamRenderer.DoCharge(mBeamDirection);
		mBeamTimer = 0f;
		mBeamState = STATE_CHARGING;
		mEffectiveBeamCrewDamage = 0f;
		mEffectiveBeamHullDamage = 0f;
		mEffectiveBeamRoomDamage = 0f;
		mEffectiveBeamShieldDamage = 0f;
	}

	public override void OnUpdate(float deltaTime)
	{
		// A target ship that no longer exists sends any state straight to removal on this same
		// update.
		if (mTargetBlocks[0].Ship == null)
		{
			mBeamState = STATE_REMOVE_BEAM;
		}
		if (mBeamState == STATE_CHARGING)
		{
			// The timer advances only while below ChargeTime. The update that crosses it switches
			// to STATE_FIRE and swaps the charge sound for the shot sound.
			if (mChargeTimer < ChargeTime)
			{
				mChargeTimer += deltaTime;
				if (Owner == null || Owner.IsBroken)
				{
					mBeamState = STATE_REMOVE_BEAM;
					return;
				}
				if (mChargeTimer >= ChargeTime)
				{
					//change to fire state
					mBeamState = STATE_FIRE;
					mBeamSubState = STATE_CHARGING;
					SfxPlayer.FadeToStop(laserCharge);
					SfxPlayer.Play(laserShoot);
				}
			}
		}
		else if (mBeamState == STATE_FIRE)
		{
			// Runs for a single update. It starts the renderer's fire sequence, places the second
			// beam part at a fixed x chosen by direction and at the target block's height, then
			// resolves the dodge roll once.
			mBeamRenderer.Fire();
			
			HasReachedTarget = true;
			Vector3 part2Pos = Vector3.zero;
			if (mBeamDirection == 1)
			{
				part2Pos.x = 7f;
			}
			else if (mBeamDirection == 0)
			{
				part2Pos.x = 14f;
			}
			
			part2Pos.y = TargetBlock.Position.y + 0.58f;
			part2Pos.z -= 5f;
			mBeamRenderer.SetPart2(part2Pos, mBeamDirection);
			if (Owner == null)
			{
				mBeamState = STATE_REMOVE_BEAM;
			}
			else if (TargetBlock.Ship.CanDodgeBullet(this))
			{
				MissedTarget = true;
				mBeamState = STATE_MISSING_SHOT;
				mBeamSubState = 0;
			}
			else
			{
				mBeamState = STATE_BEAMING;
				mBeamTimer = 0f;
				mBeamSubState = 0;
			}
		}
		else if (mBeamState == STATE_MISSING_SHOT)
		{
			// Substate 0 shows the miss marker beside the target block once; substate 1 waits
			// BeamDuration seconds before removal.
			if (mBeamSubState == 0)
			{
				Vector3 pos = TargetBlock.Position + new Vector3(0.5f, 0.58f, 0f);
				pos.x += 0.5f;
				pos.y += 0.29f;
				pos.z -= 6f;
				Battle.Current.ShowBulletMissedObject(pos, 2f);
				SystemAudio.Instance.BulletMiss();
				mBeamSubState++;
				mBeamTimer = 0f;
			}
			else if (mBeamSubState == 1)
			{
				mBeamTimer += deltaTime;
				if (mBeamTimer >= BeamDuration)
				{
					mBeamTimer = 0f;
					mBeamState = STATE_REMOVE_BEAM;
					mBeamSubState = 0;
				}
			}
		}
		else if (mBeamState == STATE_BEAMING)
		{
			if (Owner == null)
			{
				mBeamState = STATE_REMOVE_BEAM;
			}
			else if (mBeamSubState == 0)
			{
				mBeamTimer += deltaTime;
				// Damage lands exactly once, 0.3 seconds into the beaming state.
				if (mBeamTimer >= 0.3f)
				{
					float remainShield = TargetBlock.Ship.GetRemainShield();
					float effectiveness = 1f;
					bool isShielded = TargetBlock.Ship.CanShieldAgaintsBullet(this);
					// effectiveness is the share of shield damage left after the remaining shield
					// absorbs it, floored at 0. With ShieldDamage 4 and 3 shield left it is (4 -
					// 3) / 4 = 0.25, so CrewDamage 8 becomes 2. With 6 shield left it clamps to 0,
					// leaving only shield damage. No shield, or zero ShieldDamage, keeps full
					// damage.
					if (isShielded && remainShield > 0f)
					{
						mEffectiveBeamShieldDamage = ShieldDamage;
						if (mEffectiveBeamShieldDamage > 0f)
						{
							effectiveness = (mEffectiveBeamShieldDamage - remainShield) / mEffectiveBeamShieldDamage;
							effectiveness = Mathf.Max(0f, effectiveness);
						}
						else
						{
							mEffectiveBeamShieldDamage = 0f;
							effectiveness = 1f;
						}
					}
					else
					{
						mEffectiveBeamShieldDamage = 0f;
						effectiveness = 1f;
					}
					
					mEffectiveBeamCrewDamage = (float)CrewDamage * effectiveness;
					mEffectiveBeamRoomDamage = (float)RoomDamage * effectiveness;
					mEffectiveBeamHullDamage = (float)HullDamage * effectiveness;
					
					Debug.Log(string.Format("Beam\nEffective shield dmg: {0}\nDamage dealt ratio: {4}\nEffective crew dmg: {1}\nEffective room dmg: {2}\nEffective hull dmg: {3}", mEffectiveBeamShieldDamage, mEffectiveBeamCrewDamage, mEffectiveBeamRoomDamage, mEffectiveBeamHullDamage, effectiveness));
					
					// A shot that damages both shield and hull uses the short shield explosion,
					// and one fully stopped by the shield uses the full shield explosion. An
					// unshielded shot uses the ship explosion. Only the first block's explosion
					// plays its sound.
					GameObject explosionPrefab = null;
					if (mEffectiveBeamShieldDamage > 0f)
					{
						if (mEffectiveBeamHullDamage > 0f)
						{
							explosionPrefab = HitShieldShortExplosion;
						}
						else
						{
							explosionPrefab = HitShieldExplosion;
						}
					}
					else
					{
						explosionPrefab = HitShipExplosion;
					}
					
					for (int i = 0; i < mTargetBlocks.Count; i++)
					{
						Vector3 explosionPos = mTargetBlocks[i].Position;
						explosionPos.x += 0.5f;
						explosionPos.y += 0.58f;
						explosionPos.z -= 6f;
						if (explosionPrefab != null)
						{
							GameObject visualDamageGO = GameObject.Instantiate(explosionPrefab, explosionPos, Quaternion.identity);
							if (i == 0)
							{
								visualDamageGO.GetComponent<PlayOnDemand>().PlaySound();
							}
						}
					}
					
					if (mEffectiveBeamShieldDamage > 0f)
					{
						TargetBlock.Ship.ReceiveShieldDamage(mEffectiveBeamShieldDamage);
						Debug.Log(string.Format("[Beam] Shield damage: {0}", mEffectiveBeamShieldDamage));
					}
					
					// The bullet's own CrewDamage and RoomDamage bytes are overwritten with the
					// scaled, rounded values before the bullet is passed to OnBulletHit once per
					// row block. This test uses the unrounded hull value.
					if (mEffectiveBeamHullDamage > 0f)
					{
						CrewDamage = (byte)Mathf.Clamp(Mathf.RoundToInt(mEffectiveBeamCrewDamage), 0, 255);
						RoomDamage = (byte)Mathf.Clamp(Mathf.RoundToInt(mEffectiveBeamRoomDamage), 0, 255);
						for(int i2 = 0; i2 < mTargetBlocks.Count; i2++)
						{
							TargetBlock.Ship.OnBulletHit(this, mTargetBlocks[i2]);
						}
						Debug.Log(string.Format("[Beam] Crew damage: {0} Room damage: {1}", CrewDamage, RoomDamage));
					}
					
					// Values under 1 round up and larger ones round down: 0.25 becomes 1, 2.75
					// becomes 2, and 0 stays 0. The result is then clamped to a byte.
					mEffectiveBeamHullDamage = ((mEffectiveBeamHullDamage < 1f) ? Mathf.CeilToInt(mEffectiveBeamHullDamage) : Mathf.FloorToInt(mEffectiveBeamHullDamage));
					mEffectiveBeamHullDamage = Mathf.Clamp(mEffectiveBeamHullDamage, 0f, 255f);
					byte tempHullDamage = (byte)mEffectiveBeamHullDamage;
					BellaRo.Ship ship = TargetBlock.Ship;
					ship.ReceiveDamage(tempHullDamage);
					Debug.Log(string.Format("[Beam] Hull damage: {0}", tempHullDamage));
					mBeamSubState++;
					mBeamTimer = 0f;
				}
			}
			else if (mBeamSubState == 1)
			{
				mBeamTimer += deltaTime;
				// 0.9 seconds after the damage, the rounded hull damage is shown on the camera
				// viewing the target ship. Substate 2 then ends the beam on the next update.
				if (mBeamTimer >= 0.9f)
				{
					if (mEffectiveBeamHullDamage > 0f)
					{
						byte byteHullDamage = (byte)mEffectiveBeamHullDamage;
						Camera selectedCamera = null;
						if (TargetBlock.Ship == Game.Current.Team.Ship)
						{
							selectedCamera = CameraSplit.Current.LeftCamera;
						}
						else if (TargetBlock.Ship == Game.Current.EnemyTeam.Ship)
						{
							selectedCamera = CameraSplit.Current.RightCamera;
						}
						
						if (selectedCamera != null)
						{
							BattleUI.Current.ShowDamageDisplay(selectedCamera, mTargetBlocks[0].Position, byteHullDamage, 1);
						}
					}
					mBeamSubState++;
					mBeamTimer = 0f;
				}
			}
			else if (mBeamSubState == 2)
			{
				mBeamState = STATE_REMOVE_BEAM;
				mBeamTimer = 0f;
				mBeamSubState = 0;
			}
		}
		else if (mBeamState == STATE_REMOVE_BEAM)
		{
			Game.Current.RemoveAgent(this);
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		if (mDebugDamagePoints != null)
		{
			for(int i = 0; i < mDebugDamagePoints.Count; i++)
			{
				Vector3 pos = mDebugDamagePoints[i];
				Gizmos.DrawSphere(pos, 0.5f);
			}
		}
	}
}
