/*
 * Animates the miss marker. Over ShowTime the body rises 0.65 units from its origin while fading
 * out, then the object deactivates itself. OnEnable resets the timer and position so the marker
 * can be shown again.
 */
using UnityEngine;

public class BulletMissedController : MonoBehaviour {
	public float ShowTime;
	public float ShowTimeMultiplier;
	public GameObject Body;
	
	private float mTimer;
	private Transform mCachedBodyTransform;
	private Renderer mCachedBodyRenderer;
	
	void Awake() {
		mCachedBodyTransform = Body.transform;
		mCachedBodyRenderer = Body.GetComponent<Renderer>();
	}
	
	void OnEnable() {
		ResetTimer();
		mCachedBodyTransform.localPosition = Vector3.zero;
	}
	
	void Update () {
		mTimer += Time.deltaTime;
		if (mTimer >= ShowTime) {
			mTimer = 0f;
			gameObject.SetActive(false);
			return;
		}
		
		mCachedBodyTransform.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(0, 0.65f, 0), mTimer / ShowTime);
		Color c = new Color(1f, 1f, 1f, 1f);
		// Alpha fades over ShowTime times ShowTimeMultiplier, so a multiplier of 2 hides the
		// marker while it is still at half alpha.
		c.a = Mathf.Lerp(1, 0, mTimer / (ShowTime * ShowTimeMultiplier));
		mCachedBodyRenderer.material.color = c;
	}
	
	public void ResetTimer() {
		mTimer = 0;
	}
}
