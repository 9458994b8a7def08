/*
 * Gacha detail cell that shows either a module item, as a thumbnail with a rarity glow, or a crew
 * member, as the first frame of its sprite sheet, and highlights its panel when selected. The data
 * passed in is kept so GetCellContent can return it. Unlike cells that toggle Content, this cell
 * toggles its whole game object.
 */
using UnityEngine;
using BellaRo;
using BellaRo.Utilities;

public class GachaponDetailTableviewCellController : JALRATOTableViewCellController
{
	public UISprite panel;
	public UISprite item;
	public UI2DSprite CrewUISprite;
	public UILabel name;
	public UILabel rate;
	public string panelNormalSpriteName;
	public string panelHighlightSpriteName;
	public ParticleSystem particle;
	
	/// <summary>
	/// The thumbnail's size at wake time, used as the fit bounds for every later sprite.
	/// </summary>
	private float mMaxHeight;
	private float mMaxWidth;
	private object content;
	private bool mIsContentCrew;
	
	public bool IsContentCrew
	{
		get
		{
			return mIsContentCrew;
		}
	}
	protected override void Awake ()
	{
		base.Awake ();
		mMaxHeight = item.height;
		mMaxWidth = item.width;
	}
	
	public override void UpdateContent (object data, bool isSelected)
	{
		base.UpdateContent (data, isSelected);
		
		if (data != null)
		{
			content = data;
			
			// Update module item
			ModuleItem moduleItem = data as ModuleItem;
			// Each data type is checked independently; data of any other type leaves the previous
			// name and sprites in place but still updates the panel and shows the cell.
			if (null != moduleItem)
			{
				CrewUISprite.gameObject.SetActive(false);
				
				item.gameObject.SetActive(true);
				// Update Name
				name.text = moduleItem.Name;
				mIsContentCrew = false;
				// Update item
				item.spriteName = moduleItem.GetThumbnailSpriteName();
				Utility.ResizeUISpriteToFitSize( item, mMaxWidth, mMaxHeight);
				// Rarity 3 and above turn on the particles, tinted with the rarity colour but
				// keeping the particle's own alpha.
				if ( moduleItem.Data.Rarity > 2)
				{
					particle.gameObject.SetActive( true);
					Color color = moduleItem.RarityColor;
					color.a = particle.startColor.a;
					particle.startColor = color;
				}
				else
				{
					particle.gameObject.SetActive( false);
				}
			}
			
			// Update Crew
			CrewDataItem crewData = data as CrewDataItem;
			if( null != crewData)
			{
				CharacterType characterType = CrewData.GetCharacterTypeFromCrewStyle(crewData.Data.Style);
				string race = CrewData.GetCrewRaceFromCharacterType(characterType).ToString();
				mIsContentCrew = true;
				// Update name
				name.text = crewData.Data.CrewName;
				// Update crew sprite
				
				GameObject prefab = CrewData.GetCrewSpritePrefab(crewData.Data.Style);
				// Writes the sorting order and palette onto the FrameAnimator of the object
				// returned for this style.
				FrameAnimator animator = prefab.GetComponent<FrameAnimator>();
				animator.sprite.sortingOrder = 5;
				// Integer division picks the sheet: a style of 45 gives palette 2, and the first
				// sprite of that sheet becomes the portrait.
				animator.ColorPalette = crewData.Data.Style / 21;
				CrewUISprite.sprite2D = animator.sheets[animator.ColorPalette].sprites[0];
				CrewUISprite.gameObject.SetActive(true);
				item.gameObject.SetActive(false);
				particle.gameObject.SetActive(false);
			}
			
			if (isSelected)
			{
				panel.spriteName = panelHighlightSpriteName;
			}
			else
			{
				panel.spriteName = panelNormalSpriteName;
			}
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Returns the last non-null data shown, so a hidden cell still reports its previous content.
	/// </summary>
	public object GetCellContent()
	{
		return content;
	}

    /// <summary>
    /// Runs the same input-layer check and selection as a real click; the argument is not read.
    /// </summary>
    public void SimulateClickEvent(bool ignoreInputLayer)
    {
        OnClick();
    }
}
