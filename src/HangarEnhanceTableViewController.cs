/*
 * Logs on wake, and on start it calls ReloadAllCellControllers after the base setup.
 */
using UnityEngine;

public class HangarEnhanceTableViewController : JALRATOTableViewController
{
	protected override void Awake ()
	{
		base.Awake ();
		Debug.Log ("HangarEnhanceTableView - Awaken");
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		ReloadAllCellControllers();
	}
}
