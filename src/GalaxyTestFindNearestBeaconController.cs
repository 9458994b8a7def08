using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using BellaRo;

public class GalaxyTestFindNearestBeaconController : MonoBehaviour {
  /// <summary>
  /// Nullable, so the gizmo code can tell "no search yet" from a beacon result.
  /// </summary>
  Beacon?     mNearestBeacon;

  /// <summary>
  /// Cleared before each search but never filled here, so the gray-line gizmos draw only if it gets
  /// entries some other way.
  /// </summary>
  List<Beacon>    mFoundBeacons;
  float mCountdownTimer = 2.0f;    // Countdown timer for finding nearestbeacon.

	public GalaxyController currentGalaxyController;
	public BeaconController currentBeaconController;
	public float findingNearestBeaconMinimumRange;
	public bool iSshowNearestBeacon;

	// Use this for initialization
	void Start() {
    // Init the global variables.
    mFoundBeacons = new List<Beacon>();
	}

	// Update is called once per frame
	void Update() {
		if (iSshowNearestBeacon) {
			// Update the beacons in the area...
			if (mCountdownTimer > 0.0f) {
				mCountdownTimer -= Time.deltaTime;
				if (mCountdownTimer <= 0.0f) {
					mFoundBeacons.Clear();
					// The search runs outward from the beacon of the assigned BeaconController,
					// with the inspector range and true passed as given.
					mNearestBeacon = currentGalaxyController.Galaxy.FindNearestBeacon(currentBeaconController.Beacon,
						findingNearestBeaconMinimumRange, true);
					mCountdownTimer = 2.0f;
				}
			}

		}
	}

	void OnDrawGizmos() {
		// Note, double is not serializable in Unity3D, therefore we cannot use PropertyDrawer or
		// custom CanvasEditor to facilitate debug visualization.
		if (!this.enabled)
			return;

		if (currentBeaconController != null && currentBeaconController.gameObject.activeSelf) {
			Gizmos.color = new Color (0.0f, 0.0f, 0.4f);

			// The range is in galaxy units, so it is scaled by 0.03 to draw in scene units.
			Gizmos.DrawWireSphere (currentBeaconController.transform.position, findingNearestBeaconMinimumRange * 0.03f);
		}

		if (mFoundBeacons != null && mFoundBeacons.Count > 0) {
			Gizmos.color = Color.gray;
			for (int i = 0; i < mFoundBeacons.Count; i++) {
				Gizmos.DrawLine(currentBeaconController.transform.position,
					new Vector3(mFoundBeacons[i].x, mFoundBeacons[i].y, 0) * 0.03f);
			}
		}

		// The nearest-beacon line is drawn only while the display flag is on, even if an older
		// result is still held.
		if (iSshowNearestBeacon && mNearestBeacon != null) {
			Gizmos.color = new Color (0.0f, 0.4f, 0.0f);
			Gizmos.DrawLine(currentBeaconController.transform.position,
				new Vector3(mNearestBeacon.Value.x, mNearestBeacon.Value.y, 0) * 0.03f);
		}
	}
}
