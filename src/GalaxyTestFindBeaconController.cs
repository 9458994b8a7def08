using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

using BellaRo;

public class GalaxyTestFindBeaconController : MonoBehaviour {
  List<Beacon>    mBeacons;
  /// <summary>
  /// Searches run once every 2 seconds while isShowBeaconInArea is set, not every frame.
  /// </summary>
  float mCountdownTimer = 2.0f;    // Countdown timer for finding beacon.

	public GalaxyController currentGalaxyController;
	public Transform areaProxy;
	public float areaWidth;
	public float areaHeight;
	public float debugBeaconPositionSphereSize;
	public bool isShowBeaconInArea;

	// Use this for initialization
	void Start() {
    mBeacons = new List<Beacon>();
    debugBeaconPositionSphereSize = 0.1f;
	}

	// Awake is called when the script instance is being loaded.
	void Awake() {
		// Returns early when the component starts disabled, so no proxy object is created.
		if (!this.enabled)
			return;

		if (areaProxy == null) {
			areaProxy = new GameObject("areaProxy").transform;
			// A default search centre is used when no proxy is assigned, and the display is
			// switched off.
			areaProxy.position = new Vector3(1495.5f, 904f, 0f);

			isShowBeaconInArea = false;
		}
	}

	// Update is called once per frame
	void Update() {
		if (isShowBeaconInArea) {
			// Update the beacons in the area...
			if (mCountdownTimer > 0.0f) {
				mCountdownTimer -= Time.deltaTime;
				if (mCountdownTimer <= 0.0f) {
					// Scene units are divided by 0.03 to get galaxy units, e.g. an area width of 3
					// scene units becomes 100 galaxy units.
					Vector4 boundsRect = new Vector4(areaProxy.position.x / 0.03f, areaProxy.position.y / 0.03f, areaWidth / 0.03f, areaHeight / 0.03f);
					// Found beacons go into mBeacons; the false argument is passed as given.
					currentGalaxyController.Galaxy.FindBeacons(boundsRect, mBeacons, false);
					mCountdownTimer = 2.0f;
				}
			}
		} else {
			// Turning the display off clears the results and resets the timer, so the next search
			// starts 2 seconds after it is turned back on.
			if (mBeacons.Count > 0) {
				mBeacons.Clear();
			}

			mCountdownTimer = 2.0f;
		}
	}

	void OnDrawGizmos() {
		// Note, double is not serializable in Unity3D, therefore we cannot use PropertyDrawer or
		// custom CanvasEditor to facilitate debug visualization.
		if (!this.enabled)
			return;

		if (areaProxy != null) {
			Gizmos.color = new Color (0.0f, 0.0f, 0.4f);

			// The area box is centred on the proxy position with a depth of 0.1, so it reads as a
			// flat rectangle.
			Gizmos.DrawWireSphere (areaProxy.transform.position, 0.03f);
			Gizmos.DrawWireCube (areaProxy.transform.position, new Vector3 (areaWidth, areaHeight, 0.1f));

		}

		if (mBeacons != null && mBeacons.Count > 0) {
			Gizmos.color = new Color (0.0f, 0.4f, 0.0f);
			for (int i = 0; i < mBeacons.Count; i++) {
				// Beacon galaxy coordinates are multiplied by 0.03 to get scene units, the reverse
				// of the division used for the search rectangle.
				Vector3 pos = new Vector3(mBeacons[i].x, mBeacons[i].y, 0) * 0.03f;
				Gizmos.DrawWireSphere(pos, debugBeaconPositionSphereSize);
				Gizmos.DrawLine(areaProxy.position, pos);
			}
		}
	}
}
