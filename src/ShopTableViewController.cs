/*
 * Adds only a log line to the inherited Awake of CargoTableViewController.
 */
using BellaRo.Utilities;
using UnityEngine;
using Parse;
using BellaRo;

public class ShopTableViewController : CargoTableViewController
{
	protected override void Awake()
	{
		base.Awake();
		Debug.Log("ShopTableUI awake");
	}
}
