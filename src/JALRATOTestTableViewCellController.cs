/*
 * Shows an Item in a pooled table cell through an ItemCardController fetched from Content in
 * Awake; UpdateContent runs the base update, then shows the card with the item and its selection
 * state, or hides it when there is no data.
 */
using BellaRo;

public class JALRATOTestTableViewCellController : JALRATOTableViewCellController
{
	#region Private properties

	private ItemCardController mItemCardController;

	#endregion

	#region Core unity methods

	protected override void Awake()
	{
		base.Awake();

		mItemCardController = Content.GetComponent<ItemCardController>();
	}

	#endregion

	#region Base implemented methods

	public override void UpdateContent(object data, bool isSelected)
	{
		base.UpdateContent(data, isSelected);

		if (data != null)
		{
			Item itemData = (data as Item);
			mItemCardController.gameObject.SetActive(true);
			mItemCardController.SetItem(itemData);
			mItemCardController.SetSelection(isSelected);
		}
		else
		{
			mItemCardController.gameObject.SetActive(false);
		}
	}

	#endregion
}
