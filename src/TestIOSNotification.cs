/*
 * A placeholder component: the button handlers and lifecycle methods are empty, so it does nothing
 * at runtime.
 */
using UnityEngine;
using BellaRo;




public class TestIOSNotification : MonoBehaviour {

    public DebugWindowUI mDebugWindow;

	// Use this for initialization
    void Awake()
    {
    }

    void OnBttnScheduleNotfClicked()
    {
    }
    void OnBttnPrintNotfClicked()
    {
    }
    void OnBttnClearNotfClicked()
    {
    }

	void Start () {
        
	}
}
