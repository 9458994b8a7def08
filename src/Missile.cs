using UnityEngine;
using BellaRo;

public class Missile : Bullet {

	// Use this for initialization
	void Awake () {
		MissedTarget = false;
		HasReachedTarget = false;
		IsDead = false;
		mBody = transform;
		BreachChance = 100;
		// Must match the type the Bullet trigger checks.
		BulletType = Settings.BULLET_TYPE_MISSILE;  //Must use same as Bullet trigger
	}
}
