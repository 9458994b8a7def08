using UnityEngine;

public class GachaponDetailTableviewController : JALRATOTableViewController
{
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		ReloadAllCellControllers ();
	}
}
