using UnityEngine;
using UnityEngine.Assertions;

using BellaRo;

public class PlayerTokenTester : MonoBehaviour {
	// Use this for initialization
	void Start() {
	}

	public PlayerTokenController Controller;
	public BeaconController StartBeacon;

	// Use this for initialization
	void Awake() {
		// The inspector reference is wiped in Awake, so StartBeacon has to be set while running
		// before Update uses it.
		StartBeacon = null;
		mHasSetStartBeacon = false;
	}

	bool mHasSetStartBeacon = false;
	// Update is called once per frame
	void Update() {
		// The start beacon is sent to the controller only once, on the first frame a beacon is
		// present.
		if (!mHasSetStartBeacon && StartBeacon != null) {
			// Set up the galaxy
			int galaxyCol = 1;
			int	galaxyRow = 1;
			Beacon beacon = StartBeacon.Beacon;
			Controller.SetStartBeacon(galaxyCol, galaxyRow, beacon);

			mHasSetStartBeacon = true;
		}
	}
}
