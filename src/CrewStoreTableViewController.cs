/*
 * Logs on wake, and on start it calls ReloadAllCellControllers after the base setup.
 */
using UnityEngine;

public class CrewStoreTableViewController : JALRATOTableViewController
{
	protected override void Awake ()
	{
		base.Awake ();
		Debug.Log ("CrewStoreTableViewController Awake");
	}

	protected override void Start ()
	{
		base.Start ();
		ReloadAllCellControllers();
	}
}
