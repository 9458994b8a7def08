/*
 * Sizes a planet from its Size and the galaxy controller's shared beacon scale, and copies its
 * beacon's planet type into PlanetType every frame.
 */
using UnityEngine;
 
public class PlanetController : MonoBehaviour {
	
	public Vector2 Size;

	Transform mBody;

	private float mScale = 1f;
	private BeaconController mCachedBeaconController;
	public int PlanetType;
	
	public void Awake() {
		mBody = transform;
		mCachedBeaconController = gameObject.GetComponent<BeaconController>();
	}
	
	void Update() {
		PlanetType = mCachedBeaconController.Beacon.GetPlanetType();
	}
	
	public void ReloadScale()
	{
		if (GalaxyController.Current == null) {
			return;
		}
	
		// Skips the work when the scale is unchanged; mScale starts at 1, so a first call with a
		// scale of 1 leaves the transform as it is.
		if (mScale == GalaxyController.Current.BeaconScale) {
			return;
		}
	
		mScale = GalaxyController.Current.BeaconScale;
	
		Vector2 calculatedSize = mScale * Size;
		mBody.localScale = new Vector3 (calculatedSize.x, calculatedSize.y, 1f);
	}
}
