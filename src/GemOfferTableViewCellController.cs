/*
 * Gem offer cell that shows an offer's name, its price with a trailing dollar sign, and a gem
 * thumbnail chosen by amount tiers and fitted into 150 by 200, or hides its content for null data.
 */
using UnityEngine;
using BellaRo;
using BellaRo.Utilities;

public class GemOfferTableViewCellController : JALRATOTableViewCellController
{
	#region Public Variables
	public UILabel LblItemName;
	public UILabel LblPrice;
	public UISprite ItemThumbnailSprite;
	#endregion
	#region Unity Functions
	protected override void Awake ()
	{
		base.Awake ();
	}
	#endregion
	
	#region Interface Functions
	public override void UpdateContent (object data, bool isSelected)
	{
		base.UpdateContent (data, isSelected);
		if (null != data) 
		{
			GemOfferItem item = data as GemOfferItem;
			Content.SetActive (true);

			LblItemName.text = item.Name;
			// A price of 4.99 is shown as "4.99$".
			LblPrice.text = string.Format("{0}$", item.Price);
			string spriteName = string.Empty;

			// The tiers are inclusive upper bounds: an amount of 100 is above 55 and at most 150,
			// so it gets "gem_medium"; anything above 350 gets the jumbo sprite.
			if( item.Amount <= 25)
				spriteName = "gem_small";
			else if( item.Amount <= 55)
				spriteName = "gem_regular";
			else if( item.Amount <= 150)
				spriteName = "gem_medium";
			else if( item.Amount <= 350)
				spriteName = "gem_large";
			else
				spriteName = "gem_jumbo";

			ItemThumbnailSprite.spriteName = spriteName;
			Utility.ResizeUISpriteToFitSize( ItemThumbnailSprite, 150, 200);
		}
		else
		{
			Content.SetActive(false);
		}
	}
	#endregion
}
