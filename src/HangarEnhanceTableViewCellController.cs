/*
 * Hangar enhancement cell that fills its name, price and fitted thumbnail from a
 * HangarEnhanceItem, and hides its content for null data or data of any other type.
 */
using UnityEngine;
using BellaRo;
using BellaRo.Utilities;
public class HangarEnhanceTableViewCellController : JALRATOTableViewCellController
{
	#region Public Variables
	public UILabel LblITemName;
	public UILabel LblPrice;
	public UISprite ItemThumbnailSprite;
	#endregion

	#region Interface Functions
	public override void UpdateContent (object data, bool isSelected)
	{
		base.UpdateContent (data, isSelected);
		if (null == data) 
		{
			Content.SetActive (false);
			return;
		}
		
		// A failed cast hides the cell like null data does, instead of throwing on the item's
		// members.
		HangarEnhanceItem item = data as HangarEnhanceItem;
		if (null == item) 
		{
			Content.SetActive (false);
			return;
		}

		Content.SetActive (true);
		LblITemName.text = item.Name;
		LblPrice.text = item.Price.ToString();
		string spriteName = item.GetThumbnailSpriteName();
		ItemThumbnailSprite.spriteName = spriteName;
		Utility.ResizeUISpriteToFitSize( ItemThumbnailSprite, 150, 200);
	}
	#endregion
}
