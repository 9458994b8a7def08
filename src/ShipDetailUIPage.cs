/*
 * Shows a read-only stat sheet for one ship loaded from a team file, with the ship itself drawn
 * under ShipContainer for a separate camera. Awake builds one preview Team and a column of seven
 * name/value label pairs a single time. Each OnOpen reloads that same Team from the file named in
 * the argument, refreshes the ship's derived stats and writes them into the value labels. OnClose
 * resets the Team so the next opening starts from cleared data.
 */
using UnityEngine;
using BellaRo;
using BellaRo.Utilities;

public class ShipDetailUIPage : UIPage
{
	/// <summary>
	/// Must equal the number of ATTR_INDEX constants below, which run from 0 to 6 and index both
	/// label arrays.
	/// </summary>
	private const int TOTAL_ATTRIBUTES = 7;
	private const int ATTR_INDEX_HULL = 0;
	private const int ATTR_INDEX_SHIELD = 1;
	private const int ATTR_INDEX_FUEL = 2;
	private const int ATTR_INDEX_MISSILES = 3;
	private const int ATTR_INDEX_ACCURACY = 4;
	private const int ATTR_INDEX_EVASION_RATE = 5;
	private const int ATTR_INDEX_CREW_SLOT = 6;
	public UILabel LblShipName;
	public UILabel LblFirstAttributeName;
	public UILabel LblFirstAttributeValue;
	/// <summary>
	/// Filled in Awake: slot 0 holds the inspector labels and slots 1 to 6 hold clones of them.
	/// </summary>
	private UILabel[] LblAttributeNames;
	private UILabel[] LblAttributeValues;
	
	private Team mPreviewTeam;
	private ShipDetailUIPage.Purpose mOpeningPurpose;
	
	//---- Ship Container -----
    public Transform ShipContainer;
    public Camera ShipCamera;

    public class ShipDetailUIPageArgument : UIPageArgument
    {
        public string TeamFileName;
    }

	public enum Purpose
	{
		ViewOnly,
		ForBuying,
	}
	
	void Awake(){
		ModuleDrawer.LoadSharedMaterials();
		
		mPageType = MenuPageType.ShipDetail;
		// One preview Team and ship are created here and reused by every OnOpen, parented under
		// ShipContainer at its origin.
		mPreviewTeam = new Team();
		
		mPreviewTeam.Ship = Game.Current.CreateShip(Vector3.zero, Quaternion.identity);
		mPreviewTeam.Ship.Team = mPreviewTeam;
        mPreviewTeam.Ship.Direction = 1;
		mPreviewTeam.Ship.transform.parent = ShipContainer;
		mPreviewTeam.Ship.transform.localPosition = Vector3.zero;
		
		LblAttributeNames = new UILabel[TOTAL_ATTRIBUTES];
		LblAttributeValues = new UILabel[TOTAL_ATTRIBUTES];
				
		LblAttributeNames[ATTR_INDEX_HULL] = LblFirstAttributeName;
		LblAttributeValues[ATTR_INDEX_HULL] = LblFirstAttributeValue;
		// Each clone copies the parent, scale and position of the first label, moved 45 units
		// lower per row, so row 6 sits 270 units below row 0.
		for(int i=1; i<TOTAL_ATTRIBUTES; ++i){
			GameObject cloned;
			
			cloned = Object.Instantiate(LblFirstAttributeName.gameObject) as GameObject;
			cloned.transform.parent = LblFirstAttributeName.transform.parent;
			Vector3 pos = LblFirstAttributeName.transform.localPosition;
			pos.y -= (i*45);
			cloned.transform.localPosition = pos;
			cloned.transform.localScale = LblFirstAttributeName.transform.localScale;
			UILabel label = cloned.GetComponent<UILabel>();
			LblAttributeNames[i] = label;
			
			cloned = Object.Instantiate(LblFirstAttributeValue.gameObject) as GameObject;
			cloned.transform.parent = LblFirstAttributeValue.transform.parent;
			pos = LblFirstAttributeValue.transform.localPosition;
			pos.y -= (i*45);
			cloned.transform.localPosition = pos;
			cloned.transform.localScale = LblFirstAttributeValue.transform.localScale;
			label = cloned.GetComponent<UILabel>();
			LblAttributeValues[i] = label;
		}
		LblAttributeNames[ATTR_INDEX_HULL].text = "Hull";
		LblAttributeNames[ATTR_INDEX_SHIELD].text = "Shield";
		LblAttributeNames[ATTR_INDEX_FUEL].text = "Fuel";
		LblAttributeNames[ATTR_INDEX_MISSILES].text = "Missile";
		LblAttributeNames[ATTR_INDEX_ACCURACY].text = "Accuracy";
		LblAttributeNames[ATTR_INDEX_EVASION_RATE].text = "Evasion";
		LblAttributeNames[ATTR_INDEX_CREW_SLOT].text = "Crew slot";
	}
	public override void OnOpen (UIPageArgument arg)
	{
		base.OnOpen (arg);
		
		ShipDetailUIPageArgument conversedArg = arg as ShipDetailUIPageArgument;
		// Preview Ship
		mPreviewTeam.ResetData();
		// Reads TeamFileName from the argument, so OnOpen expects a ShipDetailUIPageArgument.
		BellaRo.Utilities.Utility.LoadTeam(mPreviewTeam, conversedArg.TeamFileName);
		ShipCamera.transform.position = mPreviewTeam.Ship.Center;
		
		BellaRo.Ship targetShip = mPreviewTeam.Ship;
		
		// These reloads run before the stats are read below, so the labels show the refreshed
		// values.
		targetShip.ReloadBonus();
		targetShip.ReloadAccuracy();
		targetShip.ReloadEvasion();
		targetShip.ReloadShield();
		
		GoogleAnalyticManager.current.TrackEvent("ShipDetail", "View", targetShip.ShipName, 1);
	
		LblAttributeValues[ATTR_INDEX_HULL].text = targetShip.Health.ToString();
		LblAttributeValues[ATTR_INDEX_SHIELD].text = targetShip.Shield.ToString();
		LblAttributeValues[ATTR_INDEX_FUEL].text = targetShip.FuelTank.ToString();
		LblAttributeValues[ATTR_INDEX_MISSILES].text = targetShip.MagazineSize.ToString();
		LblAttributeValues[ATTR_INDEX_ACCURACY].text = targetShip.Accuracy.ToString();
		LblAttributeValues[ATTR_INDEX_EVASION_RATE].text = targetShip.Evasion.ToString();
		LblAttributeValues[ATTR_INDEX_CREW_SLOT].text = targetShip.CrewSlot.ToString();
	}
	public override void OnClose ()
	{
		base.OnClose ();
		// Clears the reused Team so its data does not carry over into the next opening.
		mPreviewTeam.ResetData();
	}
}
