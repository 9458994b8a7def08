/*
 * Simulates fire on one ship block. Each update it damages the block's module, the hull when heat
 * is at maximum, and one crew member standing on the block, each on its own timer. Heat grows
 * unless something extinguished the fire during the frame, and at maximum heat the fire tries
 * every five seconds to spread to a neighbouring block. When heat falls to zero the ship is asked
 * to remove it.
 */
using UnityEngine;
using BellaRo;

public class FireDamage : Agent {

	public float mTimeToSpreadCountdownTimer;

	public float HeatStrength;
	public float CrewDamageRate;
	public float RoomDamageRate;
	public float HullDamageRate;

	public float mHullDamageTimer; 
	public float mRoomDamageTimer;
	public float mCrewDamageTimer;
	public float mHeatIncreaseTimer;

	public Block Block;

	Crew mCacheCrew;
	/// <summary>
	/// The extinguishing code must set this every frame; OnUpdate clears it after use, so otherwise
	/// heat resumes rising the next frame.
	/// </summary>
	public bool IsBeingExtinguished;

	public float updateTime = 0;

	SFXPlayer sfxPlayer;
	[SerializeField]
	private SFX burningSound;

	public SFXPlayer SfxPlayer
	{
		get  
		{
			if(sfxPlayer == null)
			{
				sfxPlayer = GetComponent<SFXPlayer>();
			}
			return sfxPlayer;
		}
	}

	// Use this for initialization
	void Start () {
		CrewDamageRate = 0.5f;
		RoomDamageRate = 0.5f;
		HullDamageRate = 3;

		SfxPlayer.Play(burningSound);
	}
	
	// Update is called once per frame
	public override void OnUpdate (float deltaTime) {
		base.OnUpdate(deltaTime);
		updateTime += deltaTime;

		//Check last update
		//If ended, unregister
		if (HeatStrength <= 0) {
			Block.Ship.RemoveFireDamage(Block);
			SfxPlayer.FadeToStop(burningSound);
			return;
		}

		//Damage Module
		if (Block.Module.Capability > 0) {
			mRoomDamageTimer += deltaTime;
			if (mRoomDamageTimer >= RoomDamageRate) {
				Block.Module.OnReceiveDamage(1);
				mRoomDamageTimer = 0;
			}
		}

		//If declared unfeasible, breach, breach means death --> because of heat
		if (HeatStrength >= 10){
			mHullDamageTimer += deltaTime;
			if (mHullDamageTimer >= HullDamageRate) {
				Block.Ship.ReceiveDamage(1);
				mHullDamageTimer = 0;
			}
		}

		//Damage Unit on Board
		mCrewDamageTimer += deltaTime;
		if (mCrewDamageTimer >= CrewDamageRate) {
			//Correct cached Crew
			if (mCacheCrew == null || mCacheCrew.Block != Block) {
				mCacheCrew = null;
				for (int i = Block.Ship.Team.CrewsOnBoard.Count - 1; i >= 0; i--) {
					Crew crew = Block.Ship.Team.CrewsOnBoard [i];
					if (crew.Block == Block) {
						mCacheCrew = crew;
						break;
					}
				}
			}
			if (mCacheCrew != null) {
				mCacheCrew.OnReceiveDamage (1, 2);
			}
			mCrewDamageTimer = 0;
		}

		//Propagate to nearby module and dangerous to crew
		if (!IsBeingExtinguished){
			// Heat climbs 0.2 per second and caps at 10; for example, from 5 it takes 25 seconds
			// to reach the cap.
			HeatStrength += deltaTime * 0.2f;
			if (HeatStrength > 10) {
				HeatStrength = 10;
			}
		}
		IsBeingExtinguished = false;

		//Propaged: Be as Temperature and 
		if (HeatStrength >= 10) {
			mTimeToSpreadCountdownTimer -= deltaTime;
			if (mTimeToSpreadCountdownTimer <= 0) {
				//Spread chance
				int maxSpreadCheck = 1;
				int maxPossibility = 4;
				int spreadTo = 0;
				bool spreadSuccesfully = false;

				//Get random direction to spread
				spreadTo = Random.Range (0, maxPossibility - 1);
				while (!spreadSuccesfully && maxSpreadCheck < maxPossibility) {
					if (spreadTo == 0) {
						spreadSuccesfully = Spread (0);
					} else if (spreadTo == 1) {
						spreadSuccesfully = Spread (1);
					} else if (spreadTo == 2) {
						if (Block.HasLadder)
							spreadSuccesfully = Spread (3);
					} else if (spreadTo == 3) {
						Block b = Block.Neighbour (2);
						if (b != null && b.HasLadder)
							spreadSuccesfully = Spread (2);
					}
					maxSpreadCheck++;
					spreadTo = (spreadTo + 1) % maxPossibility;
				}

				//Reset time
				mTimeToSpreadCountdownTimer = 5;
			}
		} else {
			mTimeToSpreadCountdownTimer = 5;
		}
	}

	/// <summary>
	/// A neighbour catches fire only if it exists, has a room, and is neither burning nor frozen.
	/// </summary>
	bool Spread(byte direction) {
		Block nextBlock = Block.Neighbour (direction);
		if (nextBlock != null && nextBlock.RoomType != Settings.ROOM_NONE && !nextBlock.IsOnFire && !nextBlock.IsFreezed){
			Block.Ship.AddFireDamage (nextBlock, 1);
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Above heat 5 each point counts double, so heat 8 with 1 point drops to 6.
	/// </summary>
	public void OnExtinguish(float extinguishPoint) {
		if (HeatStrength > 5) {
			extinguishPoint *= 2;
		}
		HeatStrength -= extinguishPoint;
	}

	//Agent
	public override void OnRegister () {
		base.OnRegister ();
		if (Id == 0) {
			Id = Game.Current.GetUniqueId (100);
		}

		mRoomDamageTimer = 0;
		mTimeToSpreadCountdownTimer = 5;
	}

	public override void OnUnregister () {
		base.OnUnregister ();
	}
}
