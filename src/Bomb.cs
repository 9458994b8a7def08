/*
 * A bomb projectile that flies to the centre of its target block. Unless dodged, it sticks there,
 * counts down CountdownTime, then rolls for a breach that damages the hull and blows up every
 * block of the target room. It runs its own three-state update in place of Bullet's, so Bullet's
 * timeout and hit logic never run. Both a dodge and a finished countdown end in the dud state,
 * which drifts along the old direction until its timer expires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Bomb : BellaRo.Bullet
{
	public float CountdownTime;
	public GameObject Body;
	private float mCountdownTimer;
	private List<BellaRo.Block> mTargetBlocks;
	private BombRenderer mBombRenderer;
	private int mBombState;
	private const int STATE_FLYING = 0;
	private const int STATE_BOMBING = 1;
	private const int STATE_DUD = 2;

	public GameObject BombDudParticlePrefab;
	[SerializeField]
	private SFX bombAttach;
	[SerializeField]
	private SFX bombCountdown;
	[SerializeField]
	private SFX bombExplode;
	
	public override void OnRegister()
	{
		base.OnRegister();
		
		mBombRenderer = GetComponent<BombRenderer>();
		BellaRo.Room room = TargetBlock.Room;
		mTargetBlocks = new List<BellaRo.Block>(4);
		// The room's blocks are copied so the explosions cover the whole room.
		mTargetBlocks.AddRange(room.Blocks);
		// Flight time is taken from the vector before it is normalised. For example, 6 units at
		// Speed 3 gives 2 seconds.
		mDirection = TargetBlock.Position + new Vector3(0.5f, 0.58f, 0f) - transform.position;
		mTimeToReachTarget = mDirection.magnitude / Speed;
		mDirection.Normalize();
		mCountdownTimer = CountdownTime;
		mBombState = STATE_FLYING;
	}

	public override void OnUpdate(float deltaTime)
	{
		if (mBombState == STATE_FLYING)
		{
			mTimeToReachTarget -= deltaTime;
			if (mTimeToReachTarget > 0f)
			{
				transform.position += Speed * mDirection * deltaTime;
				Body.transform.Rotate(0f, 0f, deltaTime * 360f);
			}
			else
			{
				HasReachedTarget = true;
				if (TargetBlock.Ship.CanDodgeBullet(this))
				{
					Battle.Current.ShowBulletMissedObject(Target, 1);
					SystemAudio.Instance.BulletMiss();
					// A dodged bomb keeps flying for 10 seconds in the dud state before removal.
					mBombState = STATE_DUD;
					mCountdownTimer = 10f;
				}
				else
				{
					Vector3 pos = TargetBlock.Position;
					pos.x += 0.5f;
					pos.y += 0.58f;
					pos.z = -5f;
					transform.position = pos;
					SfxPlayer.Stop(travelLoop);
					SfxPlayer.Play(bombAttach);
					SfxPlayer.Play(bombCountdown);
					mBombRenderer.ActivateBomb(CountdownTime);
					mBombState = STATE_BOMBING;
					mCountdownTimer = CountdownTime;
				}
			}
		}
		else if (mBombState == STATE_BOMBING)
		{
			if (mCountdownTimer > 0f)
			{
				mCountdownTimer -= deltaTime;
				if (mCountdownTimer <= 0f)
				{
					BellaRo.Ship ship = TargetBlock.Ship;
					// Integer Random.Range excludes 100, so dice is 0–99, and BreachChance 30
					// breaches on 30 of those 100 values.
					int dice = UnityEngine.Random.Range(0, 100);
					if (BreachChance > dice)
					{
						ship.ReceiveDamage(HullDamage);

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
							BattleUI.Current.ShowDamageDisplay(selectedCamera, TargetBlock.Position, HullDamage, 2);
						}
						
						ship.OnBulletHit(this, TargetBlock);
						for (int i = 0; i < mTargetBlocks.Count; i++)
						{
							Vector3 worldPos = mTargetBlocks[i].Position;
							worldPos.x += 0.5f;
							worldPos.y += 0.58f;
							if (HitShipExplosion != null && Game.Current.IsAllowDisplayEffect)
							{
								GameObject go = GameObject.Instantiate(HitShipExplosion, worldPos, Quaternion.identity);
								// The explode sound plays once for each explosion spawned.
								SfxPlayer.Play(bombExplode);
							}
						}
					}
					else if (BombDudParticlePrefab != null && Game.Current.IsAllowDisplayEffect)
					{
						GameObject.Instantiate(BombDudParticlePrefab, transform.position, Quaternion.identity);
					}
					// After the blast, the dud state runs 0.1 seconds more, then the bomb is
					// removed.
					mCountdownTimer = 0.1f;
					mBombState = STATE_DUD;
				}
			}
		}
		else if (mBombState == STATE_DUD && mCountdownTimer > 0f)
		{
			mCountdownTimer -= deltaTime;
			transform.position += Speed * mDirection * deltaTime;
			Body.transform.Rotate(0f, 0f, deltaTime * 360f);
			if (mCountdownTimer <= 0f)
			{
				IsDead = true;
				Game.Current.RemoveAgent(this);
			}
		}
	}
}
