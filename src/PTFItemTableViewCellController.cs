/*
 * Item table cell that shows an item through the ItemCardController on its Content and marks its
 * selection, or hides the card for null data.
 */
using UnityEngine;

public class PTFItemTableViewCellController : JALRATOTableViewCellController {

	private ItemCardController mItemCardController;
	public ItemCardController ItemCardController
	{ 
		get { return mItemCardController;}
	}

	protected override void Awake ()
	{
		base.Awake ();
		// Content must carry an ItemCardController, because UpdateContent uses the cached card
		// without a null check.
		mItemCardController = Content.GetComponent< ItemCardController>();
	}

	public override void UpdateContent (object data, bool isSelected)
	{
		base.UpdateContent (data, isSelected);
		if (null != data)
		{
			// The card receives the data as an Item, and also receives the selection state.
			BellaRo.Item item = data as BellaRo.Item;
			mItemCardController.gameObject.SetActive (true);
			mItemCardController.SetItem (item);
			mItemCardController.SetSelection (isSelected);
		}
		else
		{
			mItemCardController.gameObject.SetActive (false);
		}
	}

}
