using UnityEngine;
using BellaRo;

public class WP8PerformanceTest : MonoBehaviour {
	
	public BeaconController BeaconPrefab;
	
	int mBeaconCount;

	// Prefab to use to instantiate crews and ships
	GameObject  mCrewPrefab;
	GameObject  mShipPrefab;
	GameObject  mBulletPrefab;
	
	// Use this for initialization
	void Start () {
		mBeaconCount = 0;
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown (0)) {
			// Each axis gets a random sign times a random size, so beacons land within ±10 units
			// of the origin.
			Vector3 screen = new Vector3((Random.value < 0.5f ? -1 : 1) * Random.value * (10f), (Random.value < 0.5f ? -1 : 1) * Random.value * (10f), 0f);
			Instantiate(BeaconPrefab, screen, Quaternion.identity);
			
			
			mBeaconCount += 1;
		}
	}
	
	void OnGUI () {
		// Shows the count of beacons spawned by clicks since Start.
		GUI.Label(new Rect(10, 10, Screen.width - 20, 20), string.Format("Beacon count: {0}", mBeaconCount));	
	}
}
