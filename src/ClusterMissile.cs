/*
 * Makes a bullet that splits into sub-missiles aimed around its target block. On registration it
 * picks target cells from the 3x3 area centred on the target. On update it moves through three
 * states: a wait, a single frame that spawns and registers one sub-missile per slot, and a final
 * wait. After that wait, once the fastest sub-missile's travel time has passed, it removes itself.
 */
using UnityEngine;
using System.Collections.Generic;
using BellaRo;
using BellaRo.Utilities;

public class ClusterMissile : Bullet {

	//Desired State
	internal List<Block> mTargetBlocks;
	public int SubMissileAmount;
	public float mSteadyStateDuration;
	float mSteadyStateCountDownTimer;
	public GameObject SubMissilePrefab;
	public GameObject CrosshairPrefab;

	//Runtime State
   	float mStateTimer;
	/// <summary>
	/// 0 means waiting, 1 means spawning sub-missiles, and 2 means waiting for them to arrive.
	/// </summary>
	byte mClusterState;
	Crosshair mCrosshair;

	public ClusterMissile () : base () {

	}

	public override void OnRegister () {
		base.OnRegister ();

		Ship targetShip = TargetBlock.Ship;

		//Cache Block
		mTargetBlocks = new List<Block> (SubMissileAmount);		
		// All nine cells are added first, null ones included. A SubMissileAmount of 12 gives nine
		// fixed cells plus three random ones. A smaller amount still keeps nine cells, and only
		// the first entries after shuffling are used.
		int subMissileAmountAddedToBlock = 0;
		int r = TargetBlock.Row;
		int c = TargetBlock.Column;
		int rowLowerBound = r - 1;
		int columnLowerBound = c - 1;
		int rowUpperBound = r + 1;
		int columnUpperBound = c + 1;
		for (r = rowLowerBound; r <= rowUpperBound; r++) {
			for (c = columnLowerBound; c <= columnUpperBound; c++) {
				Block block = targetShip.BlockAt (r, c);
				if (block != null)
					Debug.LogFormat ("Add Block [{0},{1}] : Room: {2}", r, c, Room.GetRoomTypeAsString (block.RoomType));
				mTargetBlocks.Add (block);
				subMissileAmountAddedToBlock++;
			}
		}
		for (; subMissileAmountAddedToBlock < SubMissileAmount; subMissileAmountAddedToBlock++) {
			r = Random.Range (rowLowerBound, rowUpperBound + 1);
			c = Random.Range (columnLowerBound, columnUpperBound + 1);
			Block block = targetShip.BlockAt (r, c);
			mTargetBlocks.Add (block);
		}
		Utility.ShuffleList (mTargetBlocks);

		mDirection = (TargetBlock.Position - transform.position);
		mStateTimer = 0;
		mClusterState = 0;
		// Forced to zero, so state 0 ends on the first update.
		mSteadyStateDuration = 0;
		HasReachedTarget = false;
		// Stays at the maximum until state 1 lowers it to the shortest sub-missile travel time.
		mTimeToReachTarget = float.MaxValue;
	}

	public override void OnUpdate (float deltaTime) {
		if (mClusterState == 0) {
			mStateTimer += deltaTime;
			if (mStateTimer >= mSteadyStateDuration) {
				mClusterState = 1;
				mStateTimer = 0;
			}
		} else if (mClusterState == 1) {

			//Check if block is no longer there.. then find a new block
			for (int i = 0; i < SubMissileAmount; i++) {
				Block block = mTargetBlocks [i];
				bool targetBlockIsNull = false;

				//Only target one block. Do not expand without a strategy
				if (block == null) {
					targetBlockIsNull = true;
					//Shuffle block
					List<Block> shuffleBlocks = new List<Block> (mTargetBlocks);
					Utility.ShuffleList (shuffleBlocks);
					foreach (Block shuffleBlock in shuffleBlocks) {
						if (shuffleBlock == null)
							continue;

						block = shuffleBlock;
					}
				} 

				//Set direction
				Ship targetShip = TargetBlock.Ship;
				// The start point lies on the line from the ship centre through the block, outside
				// the bounding sphere by 20 to 29 units, since integer Random.Range excludes its
				// maximum. A zero direction falls back to up.
				Vector3 direction = block.Position - targetShip.Center;
				direction.Normalize ();
				if (direction.magnitude == 0)
					direction = Vector3.up;
				Vector3 subMissileStartPosition = block.Position + (direction * (targetShip.mBoundingSphereRadius + Random.Range (20, 30)));

				//Spawn SubMissiles
				GameObject subMissileGameObject = GameObject.Instantiate (SubMissilePrefab, Vector3.zero, Quaternion.identity);

				//Set Correct Layer
				int correctLayerMask = -1;
				// NameToLayer returns -1 for unknown names, and a block on neither ship leaves -1,
				// so the layer is only applied on a match.
				if(block.Ship == Battle.Current.EnemyTeam.Ship)
				{
					correctLayerMask = LayerMask.NameToLayer("EnemyCam");
				} else if(block.Ship == Battle.Current.Team.Ship)
				{
					correctLayerMask = LayerMask.NameToLayer("PlayerCam");
				}
				if(correctLayerMask > 0)
				{
					subMissileGameObject.layer = correctLayerMask;
					Transform[] transformArrayComponents = subMissileGameObject.GetComponentsInChildren<Transform>();
					foreach(Transform transform in transformArrayComponents)
					{
						transform.gameObject.layer = correctLayerMask;
					}
				}

				//Initialize SubMissile
				Bullet subMissile = subMissileGameObject.GetComponent<Bullet> ();
				subMissile.Id = Game.Current.GetUniqueId (4);
				subMissile.transform.position = subMissileStartPosition;
				subMissile.BulletType = 2;
				subMissile.ElementType = ElementType;
				subMissile.Speed = Speed;
				subMissile.CrewDamage = CrewDamage;
				subMissile.RoomDamage = RoomDamage;
				subMissile.HullDamage = HullDamage;
				subMissile.ShieldDamage = ShieldDamage;
				subMissile.Orientation = targetShip.Direction;
				subMissile.TargetBlock = block;
				subMissile.Target = block.Position + new Vector3 (0.5f, 0.58f, 0);
				subMissile.Accuracy = targetBlockIsNull ? 0 : Accuracy;
				subMissile.FireChance = FireChance;
				subMissile.InitialHeatStrength = InitialHeatStrength;
				subMissile.GasDamageDuration = GasDamageDuration;
				subMissile.IceDamageDuration = IceDamageDuration;
				subMissile.ElectricDamageDuration = ElectricDamageDuration;

				//Register SubMissile
				Game.Current.AddAgent (subMissile);
				// Keeps the shortest sub-missile travel time as the state 2 wait.
				if (mTimeToReachTarget > subMissile.TimeToReachTarget)
					mTimeToReachTarget = subMissile.TimeToReachTarget;
			}
			mStateTimer = 0;
			mClusterState = 2;

			//This will ensure only this Agent being deleted, not sub-missile. 
			IsDead = true;
		} else if (mClusterState == 2) {
			mStateTimer += deltaTime;
			// After that wait the cluster marks its target reached and removes itself from the
			// game.
			if (mStateTimer > mTimeToReachTarget) {
				HasReachedTarget = true;
				IsDead = true;
				Game.Current.RemoveAgent (this);
			}
		}
	}

	void CrosshairWatchBulletFinished(Crosshair crosshair) {
		GameObject.Destroy (crosshair.gameObject);
		//Whether part of Missile hit its target will solely depend on Bullet
	}

	void OnDrawGizmos() {
		Gizmos.color = Color.red;
		if(mTargetBlocks != null)
		{
			for (int i = 0; i < mTargetBlocks.Count; i++) {
				if (mTargetBlocks[i] == null)
					continue;
				// Uses the same block offset as the sub-missile targets.
				Gizmos.DrawSphere(mTargetBlocks[i].Position + new Vector3 (0.5f, 0.58f, 0), 0.5f);
			}
		}
	}

}
