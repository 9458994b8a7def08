/*
 * Table cell for the crew store that shows a crew entry's type name, price and portrait, or hides
 * its content when given no data. The portrait comes from a fixed mapping from the character type,
 * which is derived from the crew's style, to a store sprite name.
 */
using UnityEngine;
using BellaRo;

public class CrewStoreTableViewCellController : JALRATOTableViewCellController
{
	#region Public Variables
	public UILabel LblCrewName;
	public UILabel LblPrice;
	public UISprite CrewPortraitSprite;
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
			Content.SetActive (true);
			// The data is expected to be a CrewDataItem; its style is converted to a character
			// type, which drives both the label and the portrait.
			CrewDataItem item = data as CrewDataItem;
			CharacterType type = CrewData.GetCharacterTypeFromCrewStyle (item.Data.Style);

			// The label shows the enum member's name as it stands, so CommonM is shown as
			// "CommonM".
			LblCrewName.text = type.ToString ();
			LblPrice.text = item.Price.ToString();
			CrewPortraitSprite.spriteName = GetCrewPortraitSpriteName(type);
		}
		else
		{
			Content.SetActive(false);
		}
	}
	#endregion

	#region Internal Functions
	/// <summary>
	/// Wolf and WolfCommander share one portrait. Any type not listed, including a type added
	/// later, falls back to the common male store sprite, so this method always returns a non-empty
	/// name.
	/// </summary>
	string GetCrewPortraitSpriteName (CharacterType characterType)
	{
		string result = string.Empty;

		switch (characterType) {
		case CharacterType.CommonM:
			result = "store_common_m_01";
			break;

		case CharacterType.CommonF:
			result = "store_common_f_01";
			break;

		case CharacterType.Leo:
			result = "store_leo_01";
			break;

		case CharacterType.Lynx:
			result = "store_lynx_01";
			break;

		case CharacterType.Panther:
			result = "store_panther_01";
			break;

		case CharacterType.Siamese:
			result = "store_siam_01";
			break;

		case CharacterType.Wolf:
		case CharacterType.WolfCommander:
			result = "store_wolf_01";
			break;

		default:
			result = "store_common_m_01";
			break;
		}

		return result;
	}
	#endregion
}
