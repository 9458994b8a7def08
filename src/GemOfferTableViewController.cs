/*
 * Logs on wake, and on start it calls ReloadAllCellControllers after the base setup.
 */
using UnityEngine;

public class GemOfferTableViewController : JALRATOTableViewController
{
	protected override void Awake ()
	{
		base.Awake ();
		Debug.Log ("GemOfferTableViewController Awake");
	}
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		ReloadAllCellControllers ();
	}
}
