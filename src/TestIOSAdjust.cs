/*
 * Sends one Adjust event with a single parameter and a revenue record one second after the scene
 * starts, then sends both again on every left or right mouse click. TrackEvent turns parallel key
 * and value arrays into the dictionary that Adjust expects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using BellaRo; 

public class TestIOSAdjust : MonoBehaviour {

    public DebugWindowUI DebugWindow;

    void Start () {
        StartCoroutine(BeginBasicTesting());
    }

    IEnumerator BeginBasicTesting()
    {
        yield return new WaitForSeconds(1f);

        TrackEvent("YOUR_ADJUST_EVENT_TOKEN", new string[] {"param1"}, new string[] {"value1"});
        Adjust.trackRevenue(99.0, null, null);

        yield return null;
    }

    /// <summary>
    /// Pairs keys and values by index and uses only the shorter length: 3 keys with 2 values give 2
    /// entries. A repeated key keeps the last value.
    /// </summary>
    void TrackEvent(string eventId, string[] paramKeys, string[] paramValues)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        int numberOfParams = Mathf.Min(paramKeys.Length, paramValues.Length);

        for(int i = 0; i < numberOfParams; i++)
        {
            parameters[paramKeys[i]] = paramValues[i];
        }

        Adjust.trackEvent(eventId, parameters);
    }

	void Update () {
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            string eventId = "YOUR_ADJUST_EVENT_TOKEN";
            DebugWindow.Log("Track event: " + eventId);

            TrackEvent(eventId, new string[] {"param1"}, new string[] {"value1"});
            Adjust.trackRevenue(99.0, null, null);
        }
    }
}
