/*
 * Runs a star-gate page where the player picks an unlocked sector and an area from 1 to 99, then
 * warps there. OnOpen starts from the profile's current sector and galaxy, styles each sector
 * button as unlocked or locked and refreshes the display. Sector buttons map to 1-based sector
 * numbers by array index, which in turn index the names, descriptions and thumbnails. The area
 * buttons step and clamp the area, and Go hands the sector and area to Battle.
 */
using UnityEngine;

public class StarGateUIPage : UIPage
{
	[Header("Sector buttons")]
	public NGUIButtonEvent[] BttnSectors;
	public UISprite[] BttnSectorImages;
	public UISprite[] BttnSectorBackgrounds;
	
	[Header("Other")]
	public UILabel LabelSectorName;
	public UILabel LabelSectorDescription;
	public UILabel LabelAreaID;
	public NGUIRepeatButtonEvent BttnAreaInc;
	public NGUIRepeatButtonEvent BttnAreaDec;
	public NGUIButtonEvent BttnGo;
	public UISprite SpriteSelector;
	
	public UITexture SpriteSectorImage;
	public GameObject AreaSelectorGroup;

	[Header("Sector thumbnail texture")]
	public Texture2D[] TextureThumbnailSectors;
	
	[Header("Sector Button Background Sprites Configure")]
	public UIAtlas UnavailableSectorSpriteAtlas;
	public string UnavailableSectorSpriteName;
	public UIAtlas SectorSpriteAtlas;
	public string[] SectorSpriteName;

	/// <summary>
	/// mCurrentSector is 1-based; mCurrentArea stays within 1 to 99.
	/// </summary>
	int mCurrentSector;
	int mCurrentArea;
	
	void Awake()
	{
		mPageType = MenuPageType.StarGate;

		mCurrentSector = 1;
		mCurrentArea = 1;

		for (int i = 0; i < BttnSectors.Length; ++i)
		{
			BttnSectors[i].OnClicked += SectorButtonClicked;
		}
		
		BttnAreaInc.OnClicked += BttnAreaInc_OnClicked;
		BttnAreaDec.OnClicked += BttnAreaDec_OnClicked;
		BttnGo.OnClicked += BttnGo_OnClicked;
	}

	private void BttnGo_OnClicked(NGUIButtonEvent obj)
	{
		// Without a Battle there is nowhere to warp to, so only a warning is logged.
		if (Battle.Current != null)
		{
			SystemAudio.Instance.UISelect();
			
			GoogleAnalyticManager.current.TrackEvent("Stargate", "Jump", "To_" + mCurrentSector + "_" + mCurrentArea, 1);
			// Location analytics record -1 for the sector and galaxy being left and +1 for the
			// target.
			GoogleAnalyticManager.current.TrackEvent("Player", "Location", 
					Game.Current.CurrentPlayerProfile.Sector + "_" + Game.Current.CurrentPlayerProfile.Galaxy, -1);
			GoogleAnalyticManager.current.TrackEvent("Player", "Location", 
					mCurrentSector + "_" + mCurrentArea, 1);
		
			Battle.Current.ChangeToBattleSceneAndDoWarpingPlayerShip(mCurrentSector, 
					mCurrentArea, BellaRo.Beacon.Empty);
		}
		else
		{
			Debug.LogWarning("Battle is not available.");
		}
	}

	private void BttnAreaDec_OnClicked(NGUIRepeatButtonEvent obj)
	{
		SystemAudio.Instance.UISelect();
		// Clamps at 1. The select sound plays on every press, and plays again when the area
		// actually changes.
		int newArea = mCurrentArea - 1;

		if (newArea < 1)
		{
			newArea = 1;
		}

		if (mCurrentArea != newArea)
		{
			mCurrentArea = newArea;
			RedrawAreaDisplay();
			SystemAudio.Instance.UISelect();
		}
	}

	private void BttnAreaInc_OnClicked(NGUIRepeatButtonEvent obj)
	{
		int newArea = mCurrentArea + 1;

		// Clamps at 99, and the sound plays only when the area changes.
		if (newArea > 99)
		{
			newArea = 99;
		}

		if (mCurrentArea != newArea)
		{
			mCurrentArea = newArea;
			RedrawAreaDisplay();
			SystemAudio.Instance.UISelect();
		}
	}
	
	void SectorButtonClicked(NGUIButtonEvent obj)
	{
		// The sector number is the button's array index plus one. It stays 0 when the sender is
		// not one of the sector buttons.
		int newSector = 0;

		for (int i = 0; i < BttnSectors.Length; i++)
		{
			if (obj == BttnSectors[i])
			{
				newSector = i + 1;
				break;
			}
		}
		
		if (newSector == 0)
		{
			// Not found
			return;
		}
		
		if (Game.Current.CurrentPlayerProfile.IsSectorUnlocked(newSector) == false)
		{
			// Still not unlocked.
			SystemAudio.Instance.UIDisabled();
			return;
		}

		// Shown here, but RefreshSectorDisplay hides it again for sectors outside 1 to 3 when the
		// sector changes.
		AreaSelectorGroup.SetActive(true);

		if (mCurrentSector != newSector)
		{
			mCurrentSector = newSector;
			// A new sector always starts from area 1.
			mCurrentArea = 1; // Reset to origin always
			RefreshSectorDisplay();
			SystemAudio.Instance.UISelect();
		}
	}
	
	private void RefreshSectorDisplay()
	{
		// Lookups use mCurrentSector - 1, so sector 2 reads index 1.
		LabelSectorName.text = BellaRo.Settings.UNIVERSE_SECTOR_NAMES[mCurrentSector - 1].ToUpper();
		LabelSectorDescription.text = BellaRo.Settings.UNIVERSE_SECTOR_DESCRIPTIONS[mCurrentSector - 1];
		
		Vector3 pos = SpriteSelector.transform.position;
		// Only x moves, so the selector slides along the button row under the chosen sector.
		pos.x = BttnSectors[mCurrentSector - 1].transform.position.x;
		SpriteSelector.transform.position = pos;

		AreaSelectorGroup.SetActive(false);

		SpriteSectorImage.mainTexture = TextureThumbnailSectors[mCurrentSector - 1];

		// Only sectors 1 to 3 show the area selector again after it is hidden above.
		if (mCurrentSector == 1)
		{
			AreaSelectorGroup.SetActive(true);
		}
		else if (mCurrentSector == 2)
		{
			AreaSelectorGroup.SetActive(true);
		}
		else if (mCurrentSector == 3)
		{
			AreaSelectorGroup.SetActive(true);
		}

		RedrawAreaDisplay();
	}

	private void RedrawAreaDisplay()
	{
		// Two-digit display: area 7 shows "07".
		LabelAreaID.text = mCurrentArea.ToString("00");

		// Area stepping is allowed only while the next sector is unlocked. For example, in sector
		// 2 with sector 3 locked, both area buttons are disabled. Otherwise each button is
		// disabled at its bound.
		if (Game.Current.CurrentPlayerProfile.IsSectorUnlocked(mCurrentSector+1) == false)
		{
			BttnAreaInc.enabled = false;
			BttnAreaDec.enabled = false;
			BttnAreaInc.GetComponent<UIButton>().isEnabled = false;
			BttnAreaDec.GetComponent<UIButton>().isEnabled = false;
		}
		else
		{
			BttnAreaInc.enabled = (mCurrentArea < 99);
			BttnAreaDec.enabled = (mCurrentArea > 1);
			BttnAreaInc.GetComponent<UIButton>().isEnabled = (mCurrentArea < 99);
			BttnAreaDec.GetComponent<UIButton>().isEnabled = (mCurrentArea > 1);
		}
	}

	public override void OnOpen(UIPageArgument arg)
	{
		base.OnOpen(arg);

		// Get current area
		mCurrentSector = Game.Current.CurrentPlayerProfile.Sector;
		mCurrentArea = Game.Current.CurrentPlayerProfile.Galaxy;

		for (int i = 0; i < BttnSectorImages.Length; i++)
		{
			int sector = i + 1;

			// Unlocked sectors show their own sprite at 120x100. Locked ones show the shared
			// unavailable sprite at 90x90 with the disabled background.
			if (Game.Current.CurrentPlayerProfile.IsSectorUnlocked(sector))
			{
				UISprite sprite = BttnSectorImages[i];
				sprite.atlas = SectorSpriteAtlas;
				sprite.spriteName = SectorSpriteName[i];
				sprite.width = 120;
				sprite.height = 100;
				BttnSectorBackgrounds[i].spriteName = "background";
			}
			else
			{
				UISprite sprite = BttnSectorImages[i];
				sprite.atlas = UnavailableSectorSpriteAtlas;
				sprite.spriteName = UnavailableSectorSpriteName;
				sprite.width = 90;
				sprite.height = 90;
				BttnSectorBackgrounds[i].spriteName = "background_disable";
			}
		}
		
		GoogleAnalyticManager.current.TrackEvent("Stargate", "Open", mCurrentSector + "_" + mCurrentArea, 1);

		RefreshSectorDisplay();
	}
}
