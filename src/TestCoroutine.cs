/*
 * Inspector-driven coroutine and dialog checks. Ticking DebugCallAnotherTestCoroutine starts the
 * other instance's endless DoSomething loop, and ticking DebugConfirmDialogUI opens a Yes/No error
 * dialog whose answer is logged.
 */
using UnityEngine;
using System.Collections;

public class TestCoroutine : MonoBehaviour {

	public TestCoroutine AnotherTestCoroutine;

	public bool DebugCallAnotherTestCoroutine;
	public bool DebugConfirmDialogUI;

	void Start () {
		// InverseLerp(10, 0, 2) gives (2-10)/(0-10) = 0.8, the position of 2 on a range that runs
		// from 10 down to 0.
		Debug.Log("Inverse Lerp " + Mathf.InverseLerp(10, 0, 2));
	}

	void TestCoroutine_OnClicked(NGUIButtonEvent obj)
	{
		Debug.Log("You click on " + obj.gameObject.name);
	}
	
	public IEnumerator DoSomething()
	{
		// Loops until the coroutine is stopped, logging once per second.
		while(true) {
			yield return new WaitForSeconds(1.0f);
			Debug.Log(this.gameObject.name + " Do something @ " + Time.time);
		}
	}

	void Update()
	{
		if(DebugCallAnotherTestCoroutine) {
			CallAnotherDoSomething();
			DebugCallAnotherTestCoroutine = false;
		}

		if(DebugConfirmDialogUI) {
			DebugConfirmDialogUI = false;
			ConfirmDialogUI.Instance.Show("Test message\nTest line 2", ConfirmDialogUI.ConfirmTemplate.Error, ConfirmDialogCallback, ConfirmDialogUI.ButtonOptions.YesNo);
		}
	}

	void ConfirmDialogCallback(ConfirmDialogUI.ConfirmDialogResult result)
	{
		Debug.Log("Result from confirm dialog: " + result.Answer);
	}

	void CallAnotherDoSomething()
	{
		if(AnotherTestCoroutine!=null) {
			// The coroutine runs on this object, so it stops with this object even though it logs
			// the other object's name.
			StartCoroutine(AnotherTestCoroutine.DoSomething());
		}
	}
}
