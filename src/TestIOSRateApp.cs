/*
 * Waits one second, shows a two-button rate prompt through SPCIOSBridge, and logs which choice the
 * callback reports.
 */
using UnityEngine;
using System.Collections;
using BellaRo;

public class TestIOSRateApp : MonoBehaviour {

	// Use this for initialization
	IEnumerator Start () {
        yield return new WaitForSeconds(1f);

        SPCIOSBridge.Instance.ShowRateAppWith2Buttons("Hello", "If you love Panthera Frontier, please rate our app", "Rate now", "Later", SPCIOSBridgeDidFinishShowRateApp);
	}

    /// <summary>
    /// The result 1 matches the first button ("Rate now") and 2 the second ("Later"); any other
    /// value is logged as a warning.
    /// </summary>
    void SPCIOSBridgeDidFinishShowRateApp(int r)
    {
        if(r == 1 )
        {
            Debug.Log("Rate now");
        }
        else if(r == 2)
        {
            Debug.Log("Later");
        }
        else
        {
            Debug.LogWarning("TestIOSRateApp - Unhandle case");
        }
    }
}
