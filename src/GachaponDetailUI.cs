/*
 * Shows the contents of one gacha pool in a persistent singleton panel. A table lists every item
 * key in the pool with its per-item drop rate, and picking a row fills a detail pane with that
 * item's stats. Awake loads the crew, weapon and module pools and their key lists, and hooks the
 * table's data and selection delegates. Show sets mSelectGachaType, which every later callback
 * branches on, reloads the table, and starts StepWaitAndShow to select the first cell.
 * SelectionDidChanged turns the selected cell into mItem, and ReloadAttibutesDisplay renders it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using BellaRo;
using BellaRo.Entity.Gajapong;
using BellaRo.Entity.Gajapong.Data;
using BellaRo.Utilities;

public class GachaponDetailUI : BellaRoBaseMonoBehavior
{
	/// <summary>
	/// Number of attribute label slots. Slot 0 is the label wired in the inspector, and Start
	/// clones the other five.
	/// </summary>
	public const int MAX_ATTRIBUTES = 6;

	// Gacha types handled by this panel
	private const int GACHA_TYPE_CREW = 0;
	/// <summary>
	/// These values are passed to LoadFromResouresFolder to pick a pool. They must also match the
	/// gachaType given to Show, or no branch below runs.
	/// </summary>
	private const int GACHA_TYPE_WEAPON = 1;
	private const int GACHA_TYPE_MODULES = 2;

	public UILabel Header;

	//--> Module detail
	public GameObject ModuleDetail;
	public UILabel LblItemName;
	public UILabel LblItemDescription;
	public UILabel LblFirstAttributeName;
	public UILabel LblFirstAttributeValue;
	//<--

	//--> Crew Detail
	public GameObject CrewDetail;
	public UILabel LblCrewName;
	public UILabel LblCrewDetailText;
	public UILabel LblAttibuteRace_Value;
	public UILabel LblAttibuteHP_Value;
	public UILabel LblAttibuteMoveSpeed_Value;
	public UILabel LblAttibuteRepairRate_Value;
	public UILabel LblAttibutePilotSkill_Value;
	public UILabel LblAttibuteGunnerSkill_Value;
	public UILabel LblAttibuteScientistSkill_Value;
	public UILabel LblAttibuteEngineerSkill_Value;
	public Transform CrewSpriteContainer;
	/// <summary>
	/// Index i holds the label for attribute i of a module or weapon. Both arrays are filled in
	/// Awake (slot 0) and Start (slots 1 to 5).
	/// </summary>
	private UILabel[] LblAttributeNames;
	private UILabel[] LblAttributeValues;
	//<--

	public UISprite DisplayItemSprite;
	public ParticleSystem particle;
	public JALRATOTableViewController table;
	public UIScrollView tableScroll;	

	public NGUIButtonEvent Bttn_Close;


	public Texture CrewMachineTexture;
	public Texture ModuleMachineTexture;
	public Texture WeaponMachineTexture;

	public UILabel LblFooter;

	/// <summary>
	/// Currently selected item, set by SelectionDidChanged. It is a CrewDataItem when the type is
	/// crew, otherwise a ModuleItem, and ReloadAttibutesDisplay casts it that way.
	/// </summary>
	private BellaRo.Item mItem;

	// For Crew
	private GajapongScriptableObject mGajapongDataCrew = null;
	private List<string> mGajapongCrewKey = null;

	// For Weapon
	private GajapongScriptableObject mGajapongDataWeapon = null;
	private List<string> mGajapongWeaponKey = null;

	// For Module
	private GajapongScriptableObject mGajapongDataModule = null;
	private List<string> mGajapongModuleKey = null;	

	/// <summary>
	/// Only one crew sprite instance is kept; ReloadAttibutesDisplay destroys the old one before
	/// creating the next.
	/// </summary>
	private FrameAnimator mCrewSprite;

	private int mSelectGachaType = 0;

	// flag for showing this panel
	private bool showing = false;

	/// <summary>
	/// Bounds passed to Utility.ResizeUISpriteToFitSize so item thumbnails fit the display area.
	/// </summary>
	private byte savedInputMask;

	float mMaxHeight = 0;
	float mMaxWidth = 0;

	#region Properties
	public bool IsShowing { get { return showing; } }

	/// <summary>
	/// The first Awake to run claims this, and later copies destroy themselves, so Instance always
	/// refers to the surviving panel.
	/// </summary>
	private static GachaponDetailUI instance = null;
	public static GachaponDetailUI Instance { get { return instance; } }
	#endregion
	
	// Use this for initialization
	void Awake()
	{
		// Singleton
		if (instance != null)
		{
			// If an instance already exists and it isn't this one, destroy
			//  this.
			Destroy(this.gameObject);
			return;
		}
		instance = this;

		if (mGajapongDataCrew == null)
		{
            mGajapongDataCrew = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_CREW);
		}

		if (mGajapongDataModule == null)
		{
            mGajapongDataModule = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_MODULES);
		}

		if (mGajapongDataWeapon == null)
		{
            mGajapongDataWeapon = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_WEAPON);
		}

		// Get all key items
		mGajapongCrewKey = mGajapongDataCrew.GetAllItemKeyInGacha();
		mGajapongModuleKey = mGajapongDataModule.GetAllItemKeyInGacha();
		mGajapongWeaponKey = mGajapongDataWeapon.GetAllItemKeyInGacha();

		// Setup the labels
		LblAttributeNames = new UILabel[MAX_ATTRIBUTES];
		LblAttributeValues = new UILabel[MAX_ATTRIBUTES];

		LblAttributeNames[0] = LblFirstAttributeName;
		LblAttributeValues[0] = LblFirstAttributeValue;

		#region Setting the NGUI Table
		// From here on the table pulls its contents from this class, so the key lists above must
		// already be set.
		table.TableViewGetItemDataAt = new JALRATOTableViewController.JALRATOTableViewGetItemDataAtDelegate(GetItemDataAt);
		table.TableViewGetNumberOfItems = new JALRATOTableViewController.JALRATOTableViewGetNumberOfItemsDelegate(GetNumberOfItems);
		table.TableViewSelectionDidChanged = new JALRATOTableViewController.JALRATOTableViewSelectionDidChangedDelegate(SelectionDidChanged);
		#endregion

		Bttn_Close.OnClicked += Close_OnClicked;

		// The panel survives scene loads, which is why duplicates created by later scenes are
		// destroyed above.
		DontDestroyOnLoad(gameObject);

		// manually setup the size for our assets... yeah.. bad way..
		mMaxWidth = 165f;
		mMaxHeight = 185f;
	}

	void Start()
	{
		Vector3 initialNamePos = new Vector3(0, -130, 0);
		Vector3 initialValuePos = new Vector3(220, -130, 0);

		// Builds slots 1 to 5 in two columns 250 apart, moving 25 down every two slots. For
		// example, i = 1 puts the name at (250, -130) and its value at (470, -130). i = 2 puts the
		// name at (0, -155).
		for (int i = 1; i < MAX_ATTRIBUTES; i++)
		{
			// Name
			Vector3 pos = initialNamePos;
			pos.x += (i % 2) * 250;
			pos.y += (i / 2) * -25;

			GameObject go = Instantiate(LblFirstAttributeName.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.parent = LblFirstAttributeName.transform.parent;
			go.transform.localPosition = pos;
			go.GetComponent<UILabel>().fontSize = 28;
			go.transform.localScale = new Vector3(0.8332f, 0.8332f, 0.8332f);
			
			pos = initialValuePos;
			pos.x += (i % 2) * 250;
			pos.y += (i / 2) * -25;
            GameObject valueGo = Instantiate(LblFirstAttributeValue.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
			valueGo.transform.parent = LblFirstAttributeValue.transform.parent;
			valueGo.transform.localPosition = pos;
			valueGo.GetComponent<UILabel>().fontSize = 28;
			valueGo.transform.localScale = new Vector3(0.8332f, 0.8332f, 0.8332f);

			LblAttributeNames[i] = go.GetComponent<UILabel>();
			LblAttributeValues[i] = valueGo.GetComponent<UILabel>();
		}

		// The panel starts hidden; Show activates it.
		gameObject.SetActive(false);
	}

	public GachaponDetailTableviewCellController GetItemCellAt(int row, int col)
	{
		return (GachaponDetailTableviewCellController)table.GetCellControllerBy(row, col);
	}

	/// <summary>
	/// Table data callback. The column, not the row, indexes the active key list. As a side effect,
	/// it writes the item's drop rate into the cell's rate label when the cell exists. It returns
	/// null for an out-of-range column, an unknown type, or a key missing from the item database.
	/// </summary>
	private Item GetItemDataAt(JALRATOTableViewController sender, int row, int col)
	{
        GachaponDetailTableviewCellController cell = (GachaponDetailTableviewCellController)sender.GetCellControllerBy(row, col);

		if (mSelectGachaType == GACHA_TYPE_CREW)
		{
			if (mGajapongDataCrew == null)
			{
                mGajapongDataCrew = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_CREW);
				if (mGajapongCrewKey == null)
				{
					mGajapongCrewKey = mGajapongDataCrew.GetAllItemKeyInGacha();
				}
			}

			if (col >= 0 && col < mGajapongCrewKey.Count)
			{					
				// Get Item
				CrewData data = CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey (mGajapongCrewKey [col]);
				if (data == null)
				{
					Debug.Log (string.Format ("Can't find crew with this key {0}", mGajapongCrewKey[col]));
					return null;
				}

                TierData cachedDropData = mGajapongDataCrew.GetTierDataByKeyName(mGajapongCrewKey[col]);

				if (cell != null)
				{
					// A tier's chance is split evenly among its keys. For example, a 30% tier with
					// 4 keys shows "(7.50%)".
					float rate = cachedDropData.ChanceInPercent / (float)cachedDropData.ItemKeys.Count;
					cell.rate.text = string.Format("({0}%)", rate.ToString("0.00"));
				}

				// The crew entry is copied into a new CrewData, so the returned item does not
				// share the database instance.
				CrewData settedCrewData = new CrewData();
				settedCrewData.CopyFrom (data);

				CrewDataItem item = new CrewDataItem (settedCrewData, 0);
				return item;
			}
		}
		else if (mSelectGachaType == GACHA_TYPE_MODULES)
		{
			if (mGajapongDataModule == null)
			{
                mGajapongDataModule = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_MODULES);
				if (mGajapongModuleKey == null)
				{
					mGajapongModuleKey = mGajapongDataModule.GetAllItemKeyInGacha();
				}
			}

			if (col >= 0 && col < mGajapongModuleKey.Count)
			{
				ModuleItem moduleData = ModuleItemDB.CachedAllModuleItemsDB.QueryByName (mGajapongModuleKey [col]);
				if (moduleData == null)
				{
					Debug.Log (string.Format ("Can't find module with this key {0}", mGajapongModuleKey[col]));
					return null;
				}

                TierData cachedDropData = mGajapongDataModule.GetTierDataByKeyName(mGajapongModuleKey[col]);

				if (cell != null)
				{
					float rate = cachedDropData.ChanceInPercent / (float)cachedDropData.ItemKeys.Count;
					cell.rate.text = string.Format("({0}%)", rate.ToString("0.00"));
				}

				return moduleData;
			}
		}
		else if (mSelectGachaType == GACHA_TYPE_WEAPON)
		{
			if (mGajapongDataWeapon == null)
			{
                mGajapongDataWeapon = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_WEAPON);
				if (mGajapongWeaponKey == null)
				{
					mGajapongWeaponKey = mGajapongDataWeapon.GetAllItemKeyInGacha();
				}
			}

			if (col >= 0 && col < mGajapongWeaponKey.Count)
			{
				ModuleItem moduleData = ModuleItemDB.CachedAllModuleItemsDB.QueryByName (mGajapongWeaponKey [col]);
				if (moduleData == null)
				{
					Debug.Log (string.Format ("Can't find weapon with this key {0}", mGajapongWeaponKey[col]));
					return null;
				}

                TierData cachedDropData = mGajapongDataWeapon.GetTierDataByKeyName(mGajapongWeaponKey[col]);

				if (cell != null)
				{
					float rate = cachedDropData.ChanceInPercent / (float)cachedDropData.ItemKeys.Count;
					cell.rate.text = string.Format("({0}%)", rate.ToString("0.00"));
				}

				return moduleData;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the size of the key list for the current type, or 0 for an unknown type.
	/// </summary>
	private int GetNumberOfItems(JALRATOTableViewController sender)
	{
		if (mSelectGachaType == GACHA_TYPE_CREW)
		{
			return mGajapongCrewKey.Count;
		}
		else if (mSelectGachaType == GACHA_TYPE_MODULES)
		{
			return mGajapongModuleKey.Count;
		}
		else if (mSelectGachaType == GACHA_TYPE_WEAPON)
		{
			return mGajapongWeaponKey.Count;
		}

		return 0;
	}

	private void SelectionDidChanged(JALRATOTableViewController sender)
	{
		Debug.Log ("Selection Did Changed");
		SystemAudio.Instance.UIOk ();

		// Only the first selected cell is used.
		JALRATOTableViewCell cell = table.GetSelectedCellsAt (0);

		mItem = GetItemDataAt (table, cell.Row, cell.Column);

		ReloadAttibutesDisplay ();
	}

	/// <summary>
	/// Fills whichever detail pane matches mSelectGachaType from mItem. Crew items get a live
	/// animated sprite. Modules and weapons get a thumbnail, an optional particle effect and the
	/// attribute labels.
	/// </summary>
	private void ReloadAttibutesDisplay()
	{
		if (mSelectGachaType == GACHA_TYPE_CREW)
		{
			DisplayItemSprite.gameObject.SetActive (false);
			CrewSpriteContainer.gameObject.SetActive (true);
			particle.gameObject.SetActive(false);
			CrewData data = (mItem as CrewDataItem).Data;
			CharacterType type = CrewData.GetCharacterTypeFromCrewStyle (data.Style);
			string race = CrewData.GetCrewRaceFromCharacterType (type).ToString ();

			LblCrewName.text = data.CrewName;
			LblCrewDetailText.text = data.LongBriefText;
			LblAttibuteRace_Value.text = race;
			LblAttibuteHP_Value.text = data.BaseHealth.ToString ();
			LblAttibuteMoveSpeed_Value.text = data.MoveSpeed.ToString ();
			LblAttibuteRepairRate_Value.text = data.BaseRepairRate.ToString ();
			// The four skill values are fixed text rather than read from the crew data.
			LblAttibutePilotSkill_Value.text = "[2-4]";
			LblAttibuteEngineerSkill_Value.text = "[2-4]";
			LblAttibuteGunnerSkill_Value.text = "[2-4]";
			LblAttibuteScientistSkill_Value.text = "[2-4]";


			if (mCrewSprite != null)
			{
				Destroy (mCrewSprite.gameObject);
			}
			GameObject spriteObject = Instantiate (CrewData.GetCrewSpritePrefab (data.Style)) as GameObject;
			mCrewSprite = spriteObject.GetComponent<FrameAnimator> ();
			mCrewSprite.body.parent = CrewSpriteContainer;
			mCrewSprite.body.localPosition = new Vector3 (0, -0.3f, 0);
			mCrewSprite.body.localScale = Vector3.one;
			mCrewSprite.sprite.sortingOrder = 5;
			// Integer division: for example, Style 45 gives palette 2.
			mCrewSprite.ColorPalette = data.Style / 21;
		}
		else if (mSelectGachaType == GACHA_TYPE_MODULES
		         || mSelectGachaType == GACHA_TYPE_WEAPON)
		{
			DisplayItemSprite.gameObject.SetActive (true);
			CrewSpriteContainer.gameObject.SetActive (false);
			
			LblItemName.text = mItem.Name;
            LblItemName.color = (mItem as ModuleItem).RarityColor;
			LblItemDescription.text = mItem.LongBriefText;

			DisplayItemSprite.spriteName = (mItem as ModuleItem).GetThumbnailSpriteName ();

			Utility.ResizeUISpriteToFitSize(DisplayItemSprite, mMaxWidth, mMaxHeight);

			particle.transform.position = DisplayItemSprite.transform.position;
			particle.gameObject.SetActive(true);

			int totalAttributes = mItem.GetTotalAttributes ();
			string attName = string.Empty;
			string attValue = string.Empty;

			// Only items with a rarity above 2 keep the particle on. It is tinted with the rarity
			// color, while the particle's current alpha is kept.
			if ((mItem as ModuleItem).Data.Rarity > 2)
			{
				particle.gameObject.SetActive (true);
                Color c = (mItem as ModuleItem).RarityColor;
                c.a = particle.startColor.a; // keeping the alpha
                particle.startColor = c;
			}
			else
			{
				particle.gameObject.SetActive (false);
			}

			// Slots whose attribute info cannot be read are skipped and left in their previous
			// state.
			for (int i = 0; i < totalAttributes; i++)
			{
				if (!mItem.GetAttributeInfo (i, out attName, out attValue))
				{
					continue;
				}
				else
				{
					LblAttributeNames [i].gameObject.SetActive (true);
					LblAttributeNames [i].text = attName;
					LblAttributeValues [i].gameObject.SetActive (true);
					LblAttributeValues [i].text = attValue;
				}
			}

			// Hides every slot past the item's attribute count, so labels from a previously shown
			// item do not linger.
			for (int i = totalAttributes; i < MAX_ATTRIBUTES; i++)
			{
				LblAttributeNames [i].gameObject.SetActive (false);
				LblAttributeValues [i].gameObject.SetActive (false);
			}
		}
	}

	// Show
	public Coroutine Show(int gachaType)
	{
		gameObject.SetActive (true);

		mSelectGachaType = gachaType;

		if (mSelectGachaType == GACHA_TYPE_CREW)
		{
			ModuleDetail.SetActive (false);
			CrewDetail.SetActive (true);
			Header.text = "CREW";
			LblFooter.text = "[00ff00]You keep these crew when you lose a battle[-]";
		}
		else if (mSelectGachaType == GACHA_TYPE_MODULES)
		{
			ModuleDetail.SetActive (true);
			CrewDetail.SetActive (false);
			Header.text = "MODULES";
			LblFooter.text = string.Empty;
		}
		else if (mSelectGachaType == GACHA_TYPE_WEAPON)
		{
			ModuleDetail.SetActive (true);
			CrewDetail.SetActive (false);
			Header.text = "WEAPONS";
			LblFooter.text = string.Empty;
		}

		table.ReloadAllCellControllers ();

		return StartCoroutine (StepWaitAndShow ());
	}

	IEnumerator StepWaitAndShow()
	{
		// If a showing is still active, this waits until Hide clears the flag before taking over.
		while (showing)
		{
			yield return null;
		}

		showing = true;

		if (mSelectGachaType == GACHA_TYPE_CREW)
		{			
			if (mGajapongDataCrew == null)
			{
                mGajapongDataCrew = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_CREW);
				if (mGajapongCrewKey == null)
				{
					mGajapongCrewKey = mGajapongDataCrew.GetAllItemKeyInGacha();
				}
			}			
		}
		else if (mSelectGachaType == GACHA_TYPE_MODULES)
		{
			if (mGajapongDataModule == null)
			{
                mGajapongDataModule = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_MODULES);
				if (mGajapongModuleKey == null)
				{
					mGajapongModuleKey = mGajapongDataModule.GetAllItemKeyInGacha();
				}
			}			
		}
		else if (mSelectGachaType == GACHA_TYPE_WEAPON)
		{
			if (mGajapongDataWeapon == null)
			{
                mGajapongDataWeapon = GajapongScriptableObject.LoadFromResouresFolder(GACHA_TYPE_WEAPON);
				if (mGajapongWeaponKey == null)
				{
					mGajapongWeaponKey = mGajapongDataWeapon.GetAllItemKeyInGacha();
				}
			}			
		}

		// Selecting cell (0, 0) puts the first item of the pool into focus.
		JALRATOTableViewCellController cell = table.GetCellControllerBy(0, 0);
		table.SelectCell (cell);
	}

	private void Close_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UICancel ();
		Hide ();
	}

	/// <summary>
	/// Clearing the flag lets a pending StepWaitAndShow continue. Deactivating the object also
	/// halts any coroutine running on it.
	/// </summary>
	public void Hide()
	{
		gameObject.SetActive(false);

		showing = false;
	}
}
