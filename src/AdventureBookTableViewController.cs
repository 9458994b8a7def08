/*
 * Logs a message when the component wakes and otherwise keeps the base table view behaviour.
 */
using UnityEngine;
public class AdventureBookTableViewController : JALRATOTableViewController
{
	protected override void Awake()
	{
		base.Awake();
		Debug.Log("AdventureBookTableViewController Awake");
	}

	protected override void Start()
	{
		base.Start();
	}
}
