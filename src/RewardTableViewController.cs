using UnityEngine;

public class RewardTableViewController : JALRATOTableViewController
{	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		ReloadAllCellControllers();
	}

}
