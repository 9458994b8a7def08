/*
 * Crew roster cell that shows a portrait thumbnail and a selection frame. The frame is visible
 * only for the selected cell, and both are hidden when the cell has no data.
 */
using UnityEngine;

public class CrewTableViewCellController:JALRATOTableViewCellController
{
	#region Public Variables
	public UIAtlas CharacterPortraitUIAtlas;
	public UISprite SpriteCrewThumbnail;
	public UISprite SpriteCrewThumbnailSelectionFrame;
	#endregion
	
	#region Public Functions
	public override void UpdateContent (object data, bool isSelected)
	{
		base.UpdateContent (data, isSelected);
		if (data != null) 
		{
			BellaRo.CrewData crewData = data as BellaRo.CrewData;
			SpriteCrewThumbnail.gameObject.SetActive (true);
			SpriteCrewThumbnailSelectionFrame.gameObject.SetActive (isSelected);
			
			BellaRo.CharacterType characterType = BellaRo.CrewData.GetCharacterTypeFromCrewStyle(crewData.Style);
			// The atlas is assigned before the sprite name so the name is looked up in the
			// portrait atlas. The name is built from the character type together with the palette
			// that the same style yields, converted to a string.
			SpriteCrewThumbnail.atlas = CharacterPortraitUIAtlas;
			SpriteCrewThumbnail.spriteName = BellaRo.Crew.GetCrewPortraitSpriteName(characterType, BellaRo.CrewData.GetColorPaletteFromCrewStyle (crewData.Style).ToString());
		} 
		else 
		{
			SpriteCrewThumbnail.gameObject.SetActive (false);
			SpriteCrewThumbnailSelectionFrame.gameObject.SetActive (false);
		}
	}
	#endregion
}
