using UnityEngine;
using BellaRo;

/// <summary>
/// Freezes every block of a module's room for a set time, with one ice body per block.
/// </summary>
public class IceDamage : Agent {

	public bool DebugDeactivate;

	public Module TargetModule {
		get;
		private set;
	}

	//For Ice
	private float mFreezeCountdownTimer;
	public GameObject Body;

	SFXPlayer sfxPlayer;
	[SerializeField]
	private SFX freeze;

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
	public void Awake () {
		//Do not deactivate always, because may have switch script state between Unity scene and demo scenes
	}

	public void Activate(Module module, float freezeTime) {
		// A non-positive time becomes 0.1 so the countdown still starts and later unfreezes the
		// room.
		if(freezeTime <= 0) {
			freezeTime = 0.1f;
		}

		SfxPlayer.Play(freeze);
		
		mFreezeCountdownTimer = freezeTime;
		TargetModule = module;
		Vector3 start = TargetModule.GetWorldCenter();
		start.z -= 2.5f;
		transform.position = start;

		//Add more ice 
		int numberOfBlocks = TargetModule.Room.Blocks.Count;
		// Assumes the room has at least one block, since index 0 is filled with the existing body.
		GameObject[] bodies = new GameObject[numberOfBlocks];
		bodies [0] = Body;   //Reuse existing body as 1 of the items
		ParticleSystem[] particleSystemsInIceDamagePrefab;
		particleSystemsInIceDamagePrefab = Body.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < particleSystemsInIceDamagePrefab.Length; i++) {
			particleSystemsInIceDamagePrefab [i].startLifetime = freezeTime;
		}
		//Create new ice for other blocks
		for (int i = 1; i < numberOfBlocks; i++) {
			bodies [i] = GameObject.Instantiate (Body, Vector3.zero, Quaternion.identity);
			bodies [i].transform.parent = Body.transform.parent;
		}

		//Freeze all block
		for (int i = TargetModule.Room.Blocks.Count - 1; i >= 0; i--) {
			TargetModule.Room.Blocks [i].IsFreezed = true;
			start.x = TargetModule.Room.Blocks [i].Position.x + 0.5f;
			start.y = TargetModule.Room.Blocks [i].Position.y + 0.58f;
			bodies [i].transform.position = start;
		}
	}

	/// <summary>
	/// Only clears the freeze flags; the ice bodies stay in place.
	/// </summary>
	public void Deactivate() {
		for (int i = TargetModule.Room.Blocks.Count - 1; i >= 0; i--) {
			TargetModule.Room.Blocks [i].IsFreezed = false;
		}
		TargetModule = null;
		mFreezeCountdownTimer = 0;
	}
	
	// Update is called once per frame
	public override void OnUpdate (float deltaTime) {
		base.OnUpdate (deltaTime);

		//Mostly used for debug purposes
		if (DebugDeactivate) {
			// Only an active freeze is removed; otherwise the flag is just cleared.
			if (mFreezeCountdownTimer > 0) {
				TargetModule.Ship.RemoveIceDamage (this);
			}
			DebugDeactivate = false;
		}

		//Agent
		if (mFreezeCountdownTimer > 0) {
			mFreezeCountdownTimer -= deltaTime;
			// Clamped to zero so removal runs once and the timer does not run into negative
			// values.
			if (mFreezeCountdownTimer <= 0) {
				mFreezeCountdownTimer = 0;
				TargetModule.Ship.RemoveIceDamage (this);
			}
		}
	}

	void OnDrawGizmos() {
		Gizmos.color = Color.blue;
		if (TargetModule != null) {
			for (int i = TargetModule.Room.Blocks.Count - 1; i >= 0; i--) {
				Block block = TargetModule.Room.Blocks [i];
				Vector3 center = block.Position + new Vector3 (0.5f, 0.58f, 0);
				Gizmos.DrawWireCube (center, new Vector3 (1, 1.16f, 1));
			}
		}
	}

	//Called when hit by 2nd Ice damage
	public void ForceSetFreezeTimeIfGreater(float newFreezeTime) {
		//Only update if it will be longer
		//Reset Freeze Damage
		if (mFreezeCountdownTimer < newFreezeTime) {
			// Only extends the freeze; a shorter second hit leaves the timer and particles as they
			// are.
			mFreezeCountdownTimer = newFreezeTime;
			ParticleSystem[] particleSystemsInIceDamagePrefab;
			particleSystemsInIceDamagePrefab = Body.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particleSystemsInIceDamagePrefab.Length; i++) {
				particleSystemsInIceDamagePrefab [i].startLifetime = newFreezeTime;
			}
		}
	}
		
	//Agent
	public override void OnRegister () {
		base.OnRegister ();
		if (Id == 0) {
			Id = Game.Current.GetUniqueId (100);
		}

		mFreezeCountdownTimer = 0;
	}

	public override void OnUnregister () {
		base.OnUnregister ();
	}
}
