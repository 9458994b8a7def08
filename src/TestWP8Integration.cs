using UnityEngine;

/// <summary>
/// Logs a message and vibrates the phone for 1 second when Escape, the phone's back key, is
/// pressed.
/// </summary>
public class TestWP8Integration : MonoBehaviour {

	// Update is called once per frame
	void Update () {
	    if (InputWrapper.GetKeyDown(KeyCode.Escape)) {
            OnScreenDebugUI.Current.ShowMessage("BackBttn press");

	        WP8StaticInterop.PhoneVibrate(1f);
	    }
	}
}
