/*
 * Makes an object bob up and down around the local position it had when floating was switched on.
 * A coroutine switches the target between floatRange above and below that centre and moves toward
 * it in small timed steps. SetFloating stops the coroutine by name before starting it, so only one
 * runs at a time.
 */
using System.Collections;
using UnityEngine;

public class FloatingAnimator : MonoBehaviour {

	private Vector3 destination {
		get {
			return rememberPosition + destinationDisplacement;
		}
	}
	private Vector3 rememberPosition;
	private Vector3 destinationDisplacement;
	private Transform cachedTransform;
	
	private float floatRange = 0.035f;
	private const float randomRange = 0.02f;
	
	void Awake() {
		cachedTransform = gameObject.transform;
	}
	
	void Start () {
		// Each instance gets a range between 0.015 and 0.055, so objects move out of step with
		// each other.
		floatRange = floatRange + Random.Range(-randomRange, randomRange);
		SetFloating(true);
	}
	
	void OnEnable(){ 
		SetFloating(true);
	}
	
	void OnDisable(){ 
		SetFloating(false);
	}
	
	public void SetFloating(bool on) {
		if( on ) {
			rememberPosition = gameObject.transform.localPosition;
			StopCoroutine("FloatRoutine");
			StartCoroutine("FloatRoutine");
		} else {
        	StopCoroutine("FloatRoutine");
        }
    }
	
	IEnumerator FloatRoutine() {
        bool goingUp = (Random.value > 0.5f)?true:false;
		bool firstTimeRandom = false;
       while( true ) { 
			destinationDisplacement = new Vector3(0, (goingUp?1:-1) * floatRange);
			
			if (!firstTimeRandom) {
				cachedTransform.localPosition = Vector3.Lerp(cachedTransform.localPosition, destination, Random.value);
				firstTimeRandom = true;
			}
			
			while(gameObject.transform.localPosition != destination) {
				// Each step moves floatRange/60, for example about 0.00058 for a range of 0.035,
				// once every 0.03 s. MoveTowards lands exactly on the target, so the exact != test
				// ends the loop.
				cachedTransform.localPosition = Vector3.MoveTowards(cachedTransform.localPosition, destination, floatRange/60f);
				yield return new WaitForSeconds(0.03f);
			}
			yield return new WaitForSeconds(0.1f);
			goingUp = ! goingUp;
		}// end-while
    }
}
