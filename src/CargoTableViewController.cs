/*
 * Table view of item cards that reloads its cells on start, then forwards each cell card's
 * view-detail click through its own OnViewDetail event, so a listener subscribes once on the table
 * rather than on every card.
 */
using UnityEngine;

public class CargoTableViewController : JALRATOTableViewController
{
	public event System.Action<ItemCardController> OnViewDetail;

	protected override void Awake ()
	{
		base.Awake ();
		Debug.Log ("CargoTableUI Awake");
	}
	
	// Use this for initialization
	protected override void Start ()
	{
		base.Start ();
		ReloadAllCellControllers ();
		// Only the cells cached after the reload are hooked up, and each cell's Content must carry
		// an ItemCardController or the subscription throws.
		for( int i = 0 ; i < mCachedTableViewCellControllers.Count ; i++ )
		{
			ItemCardController itemCardController = mCachedTableViewCellControllers[i].Content.GetComponent<ItemCardController>();
			itemCardController.OnViewDetailClicked += ItemCardController_OnViewDetailClicked;
		}
	}
	#region Internal Functions
	void ItemCardController_OnViewDetailClicked (ItemCardController itemCard)
	{
		// The event is raised only when something is subscribed; otherwise the click is dropped.
		if( null != OnViewDetail)
			OnViewDetail(itemCard);
	}
	#endregion
}
