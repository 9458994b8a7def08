/*
 * Runs a ship store carousel that shows unlocked ship blueprints one at a time, with left/right
 * buttons to browse and a price check plus confirmation dialog to buy the shown ship. Two Team
 * objects alternate roles: one holds the ship on screen, and the other loads the next ship off to
 * the side before the ChangePage coroutine swaps them. ChangePage also refreshes the attribute
 * labels, the view mode and the buy button state. When opened to view a blueprint, the page jumps
 * straight to that blueprint's ship and hides navigation and buying. On close both preview ships
 * are destroyed.
 */
using UnityEngine;
using System.Collections;
using BellaRo;
using System;

public class ShipStoreUIPage : UIPage
{
	// View mode enum
	private const int VIEW_MODE_CHASSI = 0;
	/// <summary>
	/// mViewMode toggles between these two values, and ChangePage always resets it to
	/// VIEW_MODE_LAYOUT.
	/// </summary>
	private const int VIEW_MODE_LAYOUT = 1;
	// Control Panel
	private int mViewMode;
	// Member fields
	private int mNumberOfTeams;
	/// <summary>
	/// Index of the ship on screen; -1 means none has been shown yet, which makes the first
	/// ChangePage slide in from the right.
	/// </summary>
	private int mCurrentPage;
	
	
	// Show Ship in the menu page
	private Team mPreviewTeam1;
	/// <summary>
	/// mPreviewTeam1 holds the ship on screen; mPreviewTeam2 is the staging team that the next ship
	/// is loaded into before the two are swapped.
	/// </summary>
	private Team mPreviewTeam2;
	
	// UI
	public NGUIButtonEvent BttnMoveLeft;
	public NGUIButtonEvent BttnMoveRight;
	public NGUIButtonEvent BttnBuyShip;
	public UILabel LblShipName;
	public UILabel LblShipDetail;
	public UILabel LblHullValue;
	public UILabel LblShieldValue;
	public UILabel LblFuelValue;
	public UILabel LblMissilesValue;
	public UILabel LblAccuracyValue;
	public UILabel LblEvasionValue;
	public UILabel LblMaxCrewsValue;
	public UILabel LblShipNumber;
	public UISprite SpriteCurrency;
	public UILabel LblPrice;
	
	public NGUIButtonEvent BttnSwitchViewMode;
	public UISprite BttnSwitchViewMode_BackgroundSprite;
	
	//---- Ship Container -----
    public Transform ShipContainer;
    public Camera ShipCamera;

    public bool OpenForBlueprintView {
        get { return mOpenForBlueprintView; }
    }
	
	/// <summary>
	/// Set while ChangePage runs, so page changes requested before it finishes are dropped.
	/// </summary>
	private bool mIsChangePageCoRoutineLock;
	
	private ConfirmUIPage.ConfirmUIPageArgument mConfirmUIPageArg;
	private ShipStoreUIPage.Purpose mOpeningPurpose;
    private BluePrintItem mBluePrint;

    private bool mOpenForBlueprintView;

    public class ShipStoreUIPageArgument : UIPageArgument
    {
        public ShipStoreUIPage.Purpose OpeningPurpose;
        public BluePrintItem BluePrint;
    }
	
	public enum Purpose
	{
        ViewBlueprint,
		Buy,
	}
	
	void Awake ()
	{
		mPageType = MenuPageType.ShipStore;
		BttnMoveLeft.OnClicked += BttnMoveLeft_OnClicked;
		BttnMoveRight.OnClicked += BttnMoveRight_OnClicked;
		BttnBuyShip.OnClicked += BttnBuyShip_OnClicked;
		BttnSwitchViewMode.OnClicked += BttnSwitchViewMode_OnClicked;
				
		mIsChangePageCoRoutineLock = false;
		mCurrentPage = -1;
		mNumberOfTeams = 0;
		mConfirmUIPageArg = new ConfirmUIPage.ConfirmUIPageArgument();
		mViewMode = VIEW_MODE_CHASSI;
	}
	public override void OnOpen (UIPageArgument arg)
	{
		base.OnOpen (arg);

        ShipStoreUIPageArgument conditionedArg = arg as ShipStoreUIPageArgument;
        mOpeningPurpose = conditionedArg.OpeningPurpose;
        mBluePrint = conditionedArg.BluePrint;
		
		//---- Create an empty teams for preview ship in the store -----
		mPreviewTeam1 = new Team();
		// Fresh teams are made on every opening, and OnClose destroys their ship objects.
		mPreviewTeam1.ResetData();
		
		mPreviewTeam2 = new Team();
		mPreviewTeam2.ResetData();
		
		// ship store (store only team data on which user can get) will be
		ShipStore.Current.Load();
		ShipStore.Current.LoadBluePrint();

        // The page count is the number of unlocked blueprints, taken after both store loads have
        // run.
        mNumberOfTeams = ShipStore.Current.GetBluePrintUnLockedList.Count;
		
		mCurrentPage = -1;
		
		if(mOpeningPurpose == Purpose.ViewBlueprint){
            mOpenForBlueprintView = true;

			InGameMenuController.Current.NavigationPanel.SetDisplayScreenName("BLUEPRINT DETAILS");

            // The blueprint's ship index is passed as the page and is later resolved with
            // GetTeamGuidAt instead of GetTeamGuidAtPage.
            StartCoroutine(ChangePage(mBluePrint.GetShipIndex));

			BttnMoveLeft.gameObject.SetActive(false);
			BttnMoveRight.gameObject.SetActive(false);
			BttnBuyShip.gameObject.SetActive(false);
			
			LblShipNumber.gameObject.SetActive(false);
			
		} else { // for view and buy
            mOpenForBlueprintView = false;
			StartCoroutine(ChangePage(0));
			
			BttnMoveLeft.gameObject.SetActive(true);
			BttnMoveRight.gameObject.SetActive(true);
			BttnBuyShip.gameObject.SetActive(true);
			LblShipNumber.gameObject.SetActive(true);
		}
	}
	
	public override void OnClose ()
	{
		base.OnClose ();
        mBluePrint = null;
		
		if(mPreviewTeam1.Ship != null)
		{
			Destroy(mPreviewTeam1.Ship.gameObject);
		}
		if(mPreviewTeam2.Ship != null)
		{
			Destroy(mPreviewTeam2.Ship.gameObject);
		}
	}
	
	void BttnBuyShip_OnClicked (NGUIButtonEvent obj)
	{
		Ship targetShip = mPreviewTeam1.Ship;

		int ShipPrice = targetShip.Price;
		byte ShipPriceUnit = targetShip.PriceUnit;
		string ShipName = targetShip.ShipName;
		
		// Price unit 1 is checked against gold and unit 2 against gems; any other unit skips the
		// check. If funds fall short, a disabled sound plays and no dialog opens.
		if(targetShip.PriceUnit == 1)
		{
			if(Game.Current.CurrentPlayerProfile.Gold < ShipPrice)
			{
				SystemAudio.Instance.UIDisabled();
				return;
			}
		}
		else if(targetShip.PriceUnit == 2)
		{
			if(Game.Current.CurrentPlayerProfile.Gem < ShipPrice)
			{
				SystemAudio.Instance.UIDisabled();
				return;
			}
		}
		
		SystemAudio.Instance.UIOk();
		
		ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", string.Format("To buy {0}\nAre you sure?", ShipName),
			ShipPrice, ShipPriceUnit, OnConfirmBuyShip);
	}
	
	/// <summary>
	/// Runs as the confirm dialog's callback; only a positive answer records the tracking events,
	/// buys mPreviewTeam1 and leaves the page.
	/// </summary>
	void OnConfirmBuyShip (ConfirmDialogUI.ConfirmDialogResult result)
	{
		if(result.Answer == true)
		{	
            BellaRo.JALRATOAdjustHelper.TRACK_EVENT_SHIP_BOUGHT(null);

			GoogleAnalyticManager.current.TrackEvent("Hangar", "Buy_Ship", mPreviewTeam1.Ship.ShipName, 1);
			GoogleAnalyticManager.current.TrackGemSpend(500, mPreviewTeam1.Ship.ShipName);
			
			GoogleAnalyticManager.current.TrackEvent("Ship", "Ship", mPreviewTeam1.Ship.ShipName, 1);

			SystemAudio.Instance.Buy();
			Game.Current.BuyNewTeam(mPreviewTeam1);

            StartCoroutine(QuickFix_FrameRaceWhenExit());
		}
	}
    
    /// <summary>
    /// Waits until the confirm dialog object is inactive, then one more frame, before navigating
    /// back.
    /// </summary>
    private IEnumerator QuickFix_FrameRaceWhenExit() {
        while(ConfirmDialogUI.Instance.gameObject.activeSelf) {
            yield return null;
        }
        yield return null;
        InGameMenuController.Current.Back(true);
    }
	
	void BttnMoveRight_OnClicked (NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UISelect();
		NextPage();
	}
	
	void BttnMoveLeft_OnClicked (NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UISelect();
		PreviousPage();
	}
	
	void BttnSwitchViewMode_OnClicked (NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UIOk();
		
		Debug.Log("Change view Mode");
		// Cycles 0 to 1 and 1 to 0, matching the two view mode constants.
		int mode = mViewMode;
		mode ++ ;
		mode %= 2;
		
		ChangeViewMode(mode);
	}
	
	private void ChangeViewMode(int viewMode)
	{
		mViewMode = viewMode;
		
		if(mViewMode == VIEW_MODE_CHASSI)
		{
			// Chassis mode hides the interior and layout mode shows it, and the button sprite is
			// swapped to match.
			mPreviewTeam1.Ship.Drawer.SetInteriorVisible(false, true);
			BttnSwitchViewMode_BackgroundSprite.spriteName = "button_view_ship_chassi";
		}
		else
		{
			mPreviewTeam1.Ship.Drawer.SetInteriorVisible(true, true);
			BttnSwitchViewMode_BackgroundSprite.spriteName = "button_view_ship_layout";
		}
	}
	
	/// <summary>
	/// NextPage and PreviousPage keep the requested page within 0 to mNumberOfTeams - 1 and leave
	/// loading and display to ChangePage.
	/// </summary>
	public void NextPage()
	{
		if(mCurrentPage + 1 < mNumberOfTeams)
		{
			StartCoroutine(ChangePage(mCurrentPage + 1));
		}
	}
	public void PreviousPage()
	{
		if(mCurrentPage - 1 >= 0)
		{
			StartCoroutine(ChangePage(mCurrentPage - 1));
		}
	}
	
	IEnumerator ChangePage (int changedToPage)
	{
        Debug.Log("Change to Page " + changedToPage);

		// Lock for prevent user cheat by pressing button continuously
		if(mIsChangePageCoRoutineLock)
		{
			Debug.Log("ShipStore ChangePage coroutine was locked");
			yield break;
		}
		
		mIsChangePageCoRoutineLock = true;

        // Page 0 disables left and the last page disables right. With only one team the first
        // branch wins and right stays enabled, but the bound check in NextPage still blocks
        // moving.
        if (changedToPage == 0)
        {
 			Debug.Log("Disable move left");
           	BttnMoveLeft.GetComponent<UIButton>().isEnabled = false;
			BttnMoveRight.GetComponent<UIButton>().isEnabled = true;
        }
        else if (changedToPage == mNumberOfTeams - 1)
        {
            BttnMoveLeft.GetComponent<UIButton>().isEnabled = true;
			BttnMoveRight.GetComponent<UIButton>().isEnabled = false;
        }
        else
        {
            BttnMoveLeft.GetComponent<UIButton>().isEnabled = true;
			BttnMoveRight.GetComponent<UIButton>().isEnabled = true;
        }    
		
		Guid teamGuid;
		if (mOpeningPurpose == Purpose.ViewBlueprint){ // if in viewonly mode
            teamGuid = ShipStore.Current.GetTeamGuidAt(changedToPage);
        } else {
            teamGuid = ShipStore.Current.GetTeamGuidAtPage(changedToPage);
        }

        if (changedToPage >= 0)
        {
            // The incoming ship is loaded into the staging team and placed 7500 units right of the
            // current ship when moving forward, or left when moving back; with no current ship it
            // is offset from the container origin. Example: going from page -1 to page 0 gives an
            // offset of +7500.
            ShipStore.Current.LoadTeam(mPreviewTeam2, teamGuid);
			mPreviewTeam2.Ship.transform.parent = null;
			mPreviewTeam2.Ship.transform.localScale = Vector3.one;
            mPreviewTeam2.Ship.transform.parent = ShipContainer;
			
			Vector3 pos = (mPreviewTeam1.Ship != null)? mPreviewTeam1.Ship.transform.localPosition: Vector3.zero;
			pos.x += (changedToPage > mCurrentPage)? 7500 : -7500;
            mPreviewTeam2.Ship.transform.localPosition = pos;
			mPreviewTeam2.Ship.gameObject.SetActive(true);
        }
		yield return null;
		// Runs after a one-frame wait that follows the ship's activation.
		mPreviewTeam2.Ship.Drawer.SetInteriorVisible(false, true);
		
		// Camera
		{
			// The camera is first placed on the old ship's center and then on the new one in the
			// same frame, so it ends centered on the new ship with its z unchanged.
			Vector3 pos = (mPreviewTeam1.Ship != null)? mPreviewTeam1.Ship.Center : ShipContainer.position;
			pos.z = ShipCamera.transform.position.z;
			ShipCamera.transform.position = pos;
			
			Vector3 targetPos = mPreviewTeam2.Ship.Center;
			targetPos.z = ShipCamera.transform.position.z;
			ShipCamera.transform.position = targetPos;
		}
		
		// Swap: the new ship becomes mPreviewTeam1, and the old team is hidden and reused as
		// staging for the next page change.
		Team temp = mPreviewTeam1;
		mPreviewTeam1 = mPreviewTeam2;
		mPreviewTeam2 = temp;
		
		if(mPreviewTeam2 != null && mPreviewTeam2.Ship != null)
		{
			mPreviewTeam2.Ship.gameObject.SetActive(false);
		}

        //Show Bonus
        mCurrentPage = changedToPage;

        // Derived stats are reloaded and module damage is zeroed before the labels are filled.
        mPreviewTeam1.Ship.ReloadBonus();
        mPreviewTeam1.Ship.ReloadEvasion();
        mPreviewTeam1.Ship.ReloadShield();
        mPreviewTeam1.Ship.ReloadAccuracy();
        for (int i = 0; i < mPreviewTeam1.Ship.Modules.Count; i++)
        {
            Module module = mPreviewTeam1.Ship.Modules[i];
            module.HealthDamages = 0;
        }

        UpdateAttributes(mPreviewTeam1);
		
		// Update Control Panel Mode
		ChangeViewMode(VIEW_MODE_LAYOUT);
		
		// The lock is released only after the one-frame wait above, so presses during that frame
		// are ignored.
		mIsChangePageCoRoutineLock = false;
		
		//change color button buy ship
		bool cannotAfford = (mPreviewTeam1.Ship.PriceUnit == 2)
			? Game.Current.CurrentPlayerProfile.Gem < mPreviewTeam1.Ship.Price
			: Game.Current.CurrentPlayerProfile.Gold < mPreviewTeam1.Ship.Price;
		// Unit 2 is compared with gems and every other unit with gold, which decides whether the
		// buy button is disabled or enabled.
		if(cannotAfford)
		{
			BttnBuyShip.GetComponent<SPCUIButton>().Disable();
		}
		else
		{
			BttnBuyShip.GetComponent<SPCUIButton>().Enable();
		}
	}
	 
	void UpdateAttributes (Team team)
	{
		// Blueprint view adds a tag to the name and puts an unlock hint before the description;
		// [00ffff]...[-] is NGUI color markup.
		if(mOpenForBlueprintView){
            LblShipName.text = team.Ship.ShipName + " [Blueprint]";
            LblShipDetail.text = string.Format("Unlock [00ffff]{0}[-] at the ship store.\n\n{1}", 
				team.Ship.ShipName, team.Ship.Description);
        } else {
            LblShipName.text = team.Ship.ShipName;
            LblShipDetail.text = team.Ship.Description;
        }

        
        // Hull, missiles and crew show base values, while evasion shows GetPossibleMaxEvasion.
        LblHullValue.text = team.Ship.BaseHealth.ToString();
        LblMissilesValue.text = team.Ship.BaseMagazineSize.ToString();
        LblEvasionValue.text = team.Ship.GetPossibleMaxEvasion().ToString();
        LblMaxCrewsValue.text = team.Ship.BaseCrewSlot.ToString();
		
		// Adds group separators, so a price of 12500 prints as 12,500.
		LblPrice.text = team.Ship.Price.ToString("#,#");
		if(SpriteCurrency != null){
			if(team.Ship.PriceUnit == 1)
			{
				SpriteCurrency.spriteName = "mainmenu_gold";  
			}
			else if(team.Ship.PriceUnit == 2)
			{
				SpriteCurrency.spriteName = "mainmenu_gem";  
			}
		}
		
		// Control Panel's Ship Number in the bottom
		LblShipNumber.text = (mCurrentPage+1) + "/" + mNumberOfTeams;
		LblShipNumber.color = Color.white;
	}
}
