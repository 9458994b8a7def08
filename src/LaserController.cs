using UnityEngine;
using BellaRo;

public class LaserController : MonoBehaviour {
	public ParticleSystem LaserParticle;
	Bullet mBullet;

	// Use this for initialization
	void Awake () {
		mBullet = GetComponent<Bullet> ();
	}
		
	// Update is called once per frame
	void Update () {
		if (mBullet == null || LaserParticle == null) {
			return;
		}

		Vector3 rotation = mBullet.transform.rotation.eulerAngles;
		// Euler z is in degrees while startRotation takes radians, and the sign is flipped to
		// match the particle's rotation direction.
		LaserParticle.startRotation = -rotation.z * Mathf.Deg2Rad;
	}
}
