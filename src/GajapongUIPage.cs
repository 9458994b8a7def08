/*
 * Runs the reinforcement screen, where the player pays gems for a random crew member, weapon or
 * module. The Prev and Next buttons cycle mCurrentGajapongType, and ReloadGajapongMachine restyles
 * the machine for it. The call buttons start _CallOnce or _CallTen. Each checks gems and free
 * slots, asks for confirmation through _ShowConfirmDialogYesNo, and draws through the
 * DoGajapongDraw methods. It then places each result on the ship or in the hangar, charges, saves
 * and starts a cutscene. Every cutscene holds its result on screen until BttnDrawedOk_OnClicked
 * clears mIsWaitForDrawedOkClicked, and that handler also steps through the eleven stored ten-call
 * results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GajapongUIPage : UIPage
{
    /// <summary>
    /// Passed to OnOpen. Its callback is kept and run once, after the next single crew draw that
    /// lands on the ship.
    /// </summary>
    public class GajapongUIPageArgument : UIPageArgument
    {
        public Action RefreshCrewBadgesCallback;
    }

    public NGUIButtonEvent BttnCallOnce;
    public UILabel CallOncePriceLabel;
    public NGUIButtonEvent BttnCall10Times;

	public NGUIButtonEvent BttnPrev;
	public NGUIButtonEvent BttnNext;
	public NGUIButtonEvent BttnDetails;
    
    public UILabel LblGajapongType;

    public UILabel LblPageLeft;
    public UILabel LblPageRight;

    /// <summary>
    /// Renders the machine. Cutscenes zoom it and widen its viewport to the full screen, and
    /// _SetDefaultSceneCameraViewPort puts it back on one half.
    /// </summary>
    public Camera SceneCamera;

    public GameObject GajapongMachine;
	public GameObject FlashEffect;
	public GameObject SmallParticle;
	public GameObject SmokePoongParticle;

    /// <summary>
    /// Holds the selection controls. It is toggled opposite DrawedModeGroup: one is hidden while
    /// the other is shown.
    /// </summary>
    public GameObject SelectModeGroup;
    public GameObject DrawedModeGroup;

    /// <summary>
    /// Shows the rank string for crew results, and the item's rarity label and colour for module
    /// and weapon results.
    /// </summary>
    public UILabel LblItemRareLevel;
    public UILabel LblItemName;
	public UISprite SpriteItemIcon;
    public NGUIButtonEvent BttnDrawedOk;

    public Transform CrewSpriteContainer;
    /// <summary>
    /// Shown only for module and weapon results with rarity above 2, tinted to the item's rarity
    /// colour.
    /// </summary>
    public ParticleSystem fxParticle;
	
	public UITexture Banner;
	public UITexture MachineDetail;
	public UITexture MachineLogo;

	public UILabel MachineNameLabel;
	public UILabel MachineDescriptionLabel;

	/// <summary>
	/// Indexed by type in ReloadGajapongMachine: 0 for crew, 1 for weapon, 2 for module. The same
	/// index is used in all three texture arrays.
	/// </summary>
	public Texture[] BannerTextures;
	public Texture[] DetailTextures;
	public Texture[] MachineLogoTextures;

    /// <summary>
    /// Crew figure for the result on screen. It is destroyed before each new one is made, so only
    /// one stays under CrewSpriteContainer.
    /// </summary>
    private FrameAnimator mCrewSprite;

    private GajapongMachineController mMachineController;
    
    /// <summary>
    /// True from the moment a result is shown until OK is pressed. Both cutscenes poll it each
    /// frame before restoring the selection view.
    /// </summary>
    private bool mIsWaitForDrawedOkClicked;

    // values are "CREW", "WEAPON" and "MODULE"
    private string[] mGajapongTypeAsString = new string[] { "CREW", "WEAPON", "MODULE" };

    //0 = CREW, 1 = WEAPON and 2 = MODULE
    private int mCurrentGajapongType;
    /// <summary>
    /// Set by the call buttons. It decides whether OK only ends the current cutscene or moves on to
    /// the next stored ten-call result.
    /// </summary>
    private bool mIsCallingForTen;
    /// <summary>
    /// Index of the next ten-call result to show. BeginGajapongDrawCutsceneForTen reads it and then
    /// adds one, so it reads 11 after the eleventh result.
    /// </summary>
    private int mCurrentGajapongCall;

    /// <summary>
    /// Filled by _CallTen with eleven entries, one per draw, and read back by index in the ten-call
    /// cutscene. The OK handler sets it to null after the last one.
    /// </summary>
    private string[] mGajaponResult_Rank;
    private BellaRo.CrewData[] mGajaponResult_Crew;
    /// <summary>
    /// One array serves both modules and weapons, because a single call draws only one type.
    /// </summary>
    private BellaRo.ModuleItem[] mGajaponResult_ModuleAndWeapon;

    private BellaRo.CrewData mTempCrew;
    /// <summary>
    /// Last module or weapon drawn or shown. The cutscenes read its rarity and colour for the
    /// particle effect.
    /// </summary>
    private BellaRo.ModuleItem mTempModule;
    private GameObject mTempGameObject;

    /// <summary>
    /// Tier 2 and tier 3 items from ReloadCachedData, split into weapons and everything else. Both
    /// call coroutines reload them if either list is empty.
    /// </summary>
    private List<BellaRo.ModuleItem> mCachedModuleItems;
    private List<BellaRo.ModuleItem> mCachedWeaponModuleItems;
    
    private SFXPlayer mSFXPlayer;
    [SerializeField] private SFX AcquireSFX;

    /// <summary>
    /// Draw tables for each type. Each is loaded on first use by its draw method and then kept for
    /// the life of the page.
    /// </summary>
    private BellaRo.Entity.Gajapong.Data.GajapongScriptableObject mGajapongDataCrew;
    private BellaRo.Entity.Gajapong.Data.GajapongScriptableObject mGajapongDataWeapon;
    private BellaRo.Entity.Gajapong.Data.GajapongScriptableObject mGajapongDataModule;

    private float mMachineCameraViewportX;
    private float mMachineCameraViewportW;

    /// <summary>
    /// Taken from the open argument and set to null after its first call.
    /// </summary>
    private Action mRefreshBadgesCallback;
    
    //--- MonoBehaviour Methods

    void Awake()
	{
        this.mPageType = UIPage.MenuPageType.Gajapong;
        this.mCachedModuleItems = new List<BellaRo.ModuleItem>();
        this.mCachedWeaponModuleItems = new List<BellaRo.ModuleItem>();

        BttnCall10Times.OnClicked += BttnCall10Times_OnClicked;
        BttnCallOnce.OnClicked += BttnCallOnce_OnClicked;
        // The single-call price shown here is the same 250 that _CallOnce checks against and
        // charges.
        CallOncePriceLabel.text = 250.ToString();
        BttnPrev.OnClicked += BttnPrev_OnClicked;
        BttnNext.OnClicked += BttnNext_OnClicked;
        BttnDetails.OnClicked += BttnDetail_OnClicked;
        BttnDrawedOk.OnClicked += BttnDrawedOk_OnClicked;

        // The controller is fetched once here. ReloadGajapongMachine and both cutscenes rely on it
        // being set before they run.
        this.mMachineController = this.GajapongMachine.GetComponent<GajapongMachineController>();

        // The crew figure area stays hidden until a crew result is shown.
        this.CrewSpriteContainer.gameObject.SetActive(false);

        this.mSFXPlayer = this.GetComponent<SFXPlayer>();

        // Puts the camera on its default half-screen viewport before the page is first shown.
        this._SetDefaultSceneCameraViewPort();
	}

    //--- Private Methods

    private void BttnDrawedOk_OnClicked(NGUIButtonEvent obj)
    {
        // Clearing the flag releases the wait loop at the end of whichever cutscene is running.
        mIsWaitForDrawedOkClicked = false;

        if (SystemAudio.Instance != null)
        {
            SystemAudio.Instance.UISelect();
        }

        // Only the ten-call flow does more here. A single call finishes its cleanup inside its own
        // cutscene.
        if (mIsCallingForTen)
        {
            // Both type branches use 11, matching the eleven results _CallTen stores.
            int callOnceCountMax = 0;
            if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
            {
                callOnceCountMax = 11;
            }
            else
            {
                callOnceCountMax = 11;
            }

            // After the fifth result, the cutscene has raised mCurrentGajapongCall to 5, so 5 < 11
            // starts the next one. After the eleventh it is 11, and the else branch ends the
            // ten-call flow.
            if (this.mCurrentGajapongCall < callOnceCountMax)
            {
                StartCoroutine(this.BeginGajapongDrawCutsceneForTen());
            }
            else
            {
                // The reset and restore happen here because BeginGajapongDrawCutsceneForTen
                // restores neither the navigation panel, the resource widget nor the default
                // viewport.
                mIsCallingForTen = false;
                this.mCurrentGajapongCall = 0;

                this.mGajaponResult_Crew = null;
                this.mGajaponResult_ModuleAndWeapon = null;
                this.mGajaponResult_Rank = null;

                _SetDefaultSceneCameraViewPort();

                if(InGameMenuController.Current != null)
                {
                    InGameMenuController.Current.ShowNavigationPanel();
                }

                if(GameResourceUIWidget.Instance != null)
                {
                    GameResourceUIWidget.Instance.Show(true);
                }
            }
        }
    }

    /// <summary>
    /// Stores the OK callback, reloads the item lists and restyles the machine. The current type is
    /// not reset, so the page reopens on the type last chosen.
    /// </summary>
    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);
        if (arg != null)
        {
            GajapongUIPageArgument gajapongArg = arg as GajapongUIPageArgument;
            // Replaces any callback from an earlier open, including one that was never used.
            mRefreshBadgesCallback = gajapongArg.RefreshCrewBadgesCallback;
        }
        
        this.ReloadCachedData();
        this.ReloadGajapongMachine();

        // Reports the page opening to the tracking helper.
        BellaRo.JALRATOAdjustHelper.TRACK_EVENT_REINFORCEMENT_OPENED(null);
    }

    /// <summary>
    /// This override and the two after it only forward to the base page.
    /// </summary>
    public override void OnBeforeNavigate(MenuPageType toPage)
    {
        base.OnBeforeNavigate(toPage);
    }

    public override void OnNavigateBackTo(UIPageNavigateBackArgument arg)
    {
        base.OnNavigateBackTo(arg);
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    /// <summary>
    /// Builds a fresh ModuleItemDB from the tier 2 and tier 3 files and sorts every item by module
    /// type. Weapons go to mCachedWeaponModuleItems and all other types to mCachedModuleItems. Both
    /// lists are cleared first, so repeated calls do not duplicate entries.
    /// </summary>
    private void ReloadCachedData()
    {
        string foldername = BellaRo.FileManager.GetGameDataModuleItemDBFolder();

        //load tier 2 and tier 3
        BellaRo.ModuleItemDB db = new BellaRo.ModuleItemDB();

        // Both files load into the same db, so the loop below sees tier 2 and tier 3 items
        // together.
        db.LoadFromFile(Path.Combine(foldername, string.Format("ModuleItemsTier{0}.dat", 2)), true);
        db.LoadFromFile(Path.Combine(foldername, string.Format("ModuleItemsTier{0}.dat", 3)), true);

        int numberOfItem = db.GetNumberOfTotalItem();

        this.mCachedModuleItems.Clear();
        this.mCachedWeaponModuleItems.Clear();

        // The count is read again on every pass, and the loop does not change the db.
        for(int i = 0; i < db.GetNumberOfTotalItem(); i++)
        {
            BellaRo.ModuleItem item = db.GetModuleItemAtIndex(i);

            // Any module type other than Weapon falls into the general module list.
            if(item.GetModuleType() == BellaRo.ModuleType.Weapon)
            {
                mCachedWeaponModuleItems.Add(item);
            }
            else
            {
                mCachedModuleItems.Add(item);
            }
        }
    }

    /// <summary>
    /// Sets the machine type, the textures and the texts from mCurrentGajapongType. A value
    /// matching none of the three type constants leaves everything as it was.
    /// </summary>
    private void ReloadGajapongMachine()
    {
        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            // setup crew
            this.mMachineController.SetMachineType(GajapongMachineController.MachineType.Crew);
			this.Banner.mainTexture = this.BannerTextures[0];
			this.MachineDetail.mainTexture = this.DetailTextures[0];
			this.MachineLogo.mainTexture = this.MachineLogoTextures[0];
            this.MachineNameLabel.text = "Epic Crew";
            this.MachineDescriptionLabel.text = "Randomly call a super rare crew member";
        }
        else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
        {
            // setup weapon
            this.mMachineController.SetMachineType(GajapongMachineController.MachineType.Weapon);
			this.Banner.mainTexture = this.BannerTextures[1];
			this.MachineDetail.mainTexture = this.DetailTextures[1];
			this.MachineLogo.mainTexture = this.MachineLogoTextures[1];
            this.MachineNameLabel.text = "Elemental Weapons";
            this.MachineDescriptionLabel.text = "Randomly draw a super rare weapon";
        }
        else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE)
        {
            // setup module
            this.mMachineController.SetMachineType(GajapongMachineController.MachineType.Module);
			this.Banner.mainTexture = this.BannerTextures[2];
			this.MachineDetail.mainTexture = this.DetailTextures[2];
			this.MachineLogo.mainTexture = this.MachineLogoTextures[2];
            this.MachineNameLabel.text = "Legendary Modules";
            this.MachineDescriptionLabel.text = "Randomly draw a super rare module";
        }
    }

    /// <summary>
    /// Picks a random key and rank from the crew draw table, then looks the key up in the cached
    /// crew DB. On success it returns a new CrewData filled from that entry, with a freshly drawn
    /// name. Keys that resolve to no crew are redrawn up to 100 times. If all of them fail, it
    /// returns null with the last rank, and callers show an error.
    /// </summary>
    private BellaRo.CrewData DoGajapongDrawCrew(out string rank)
    {
        if (this.mGajapongDataCrew == null)
        {
            // Loaded only once and then reused for every later crew draw.
            this.mGajapongDataCrew = BellaRo.Entity.Gajapong.Data.GajapongScriptableObject.LoadFromResouresFolder(BellaRo.Settings.GAJAPONG_TYPE_CREW);
        }

        BellaRo.CrewData result = null;
        string resultRank = string.Empty;

        //retry maximum 100 times
        int count = 0;
        // If the first two keys miss and the third resolves, count ends at 3 and result holds that
        // crew.
        while (result == null && count < 100)
        {
            string id = this.mGajapongDataCrew.RandomItemKey(out resultRank);
            result = BellaRo.CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey(id);
            count++;
        }

        if(result == null)
        {
            rank = resultRank;
            return null;
        }
        
        // Callers later set a name and skills on returnResult, a new object, rather than on the
        // instance the DB returned.
        BellaRo.CrewData returnResult = new BellaRo.CrewData();
        returnResult.CopyFrom(result);

		// The name is drawn for the character type derived from the crew's style.
		BellaRo.CharacterType type = BellaRo.CrewData.GetCharacterTypeFromCrewStyle(returnResult.Style);
		returnResult.CrewName = BellaRo.Crew.GetRandomCrewName(type);
		rank = resultRank;
		GoogleAnalyticManager.current.TrackEvent("Reinforcement", "DrawCrew", returnResult.DatabaseKey, 1.0f);
        return returnResult;
    }

    /// <summary>
    /// Uses the same retry scheme as the crew draw, but looks the drawn name up in the all-items
    /// DB. It returns what QueryByName gave, without making a copy.
    /// </summary>
    private BellaRo.ModuleItem DoGajapongDrawModule(out string rank)
    {
        if (this.mGajapongDataModule == null)
        {
            this.mGajapongDataModule = BellaRo.Entity.Gajapong.Data.GajapongScriptableObject.LoadFromResouresFolder(
                BellaRo.Settings.GAJAPONG_TYPE_MODULE);
        }

        BellaRo.ModuleItem result = null;
        string resultRank = string.Empty;
        
        //retry maximum 100 times
        int count = 0;
        while (result == null && count < 100)
        {
            string name = this.mGajapongDataModule.RandomItemKey(out resultRank);
            result = BellaRo.ModuleItemDB.CachedAllModuleItemsDB.QueryByName(name);
            count++;
        }

        rank = resultRank;
        GoogleAnalyticManager.current.TrackEvent("Reinforcement", "DrawModule", result.Name, 1.0f);
        return result;
    }

    /// <summary>
    /// Same as DoGajapongDrawModule, but draws from the weapon table. Weapons and modules resolve
    /// through the same all-items DB.
    /// </summary>
    private BellaRo.ModuleItem DoGajapongDrawWeaponModule(out string rank)
    {
        if (this.mGajapongDataWeapon == null)
        {
            this.mGajapongDataWeapon = BellaRo.Entity.Gajapong.Data.GajapongScriptableObject.LoadFromResouresFolder(
                BellaRo.Settings.GAJAPONG_TYPE_WEAPON);
        }

        BellaRo.ModuleItem result = null;
        string resultRank = string.Empty;

        //retry maximum 100 times
        int count = 0;
        while (result == null && count < 100)
        {
            string name = this.mGajapongDataWeapon.RandomItemKey(out resultRank);
            result = BellaRo.ModuleItemDB.CachedAllModuleItemsDB.QueryByName(name);
            count++;
        }

        rank = resultRank;

        GoogleAnalyticManager.current.TrackEvent("Reinforcement", "DrawWeapon", result.Name, 1.0f);

        return result;
    }

    /// <summary>
    /// Opens the detail view for the type currently on the machine.
    /// </summary>
    private void BttnDetail_OnClicked(NGUIButtonEvent obj)
    {
        GachaponDetailUI.Instance.Show(this.mCurrentGajapongType);
        SystemAudio.Instance.UISelect();

        GoogleAnalyticManager.current.TrackEvent("GachaponDetail", "View", "type_" + this.mCurrentGajapongType.ToString(), 1.0f);
    }

    /// <summary>
    /// Steps forward with wrap-around, using the length of mGajapongTypeAsString as the count. For
    /// example, 2 plus 1 is 3, and 3 % 3 brings it back to 0.
    /// </summary>
    private void BttnNext_OnClicked(NGUIButtonEvent obj)
    {
        this.mCurrentGajapongType++;
        this.mCurrentGajapongType = this.mCurrentGajapongType % this.mGajapongTypeAsString.Length;
        this.ReloadGajapongMachine();
        if (SystemAudio.Instance != null)
        {
            SystemAudio.Instance.UISelect();
        }
    }

    /// <summary>
    /// Steps back. 0 becomes -1 and is then set to 2, the last index.
    /// </summary>
    private void BttnPrev_OnClicked(NGUIButtonEvent obj)
    {
        this.mCurrentGajapongType--;
        if(this.mCurrentGajapongType < 0)
        {
            this.mCurrentGajapongType = this.mGajapongTypeAsString.Length - 1;
        }
        this.ReloadGajapongMachine();
        if (SystemAudio.Instance != null)
        {
            SystemAudio.Instance.UISelect();
        }
    }

    private void BttnCallOnce_OnClicked(NGUIButtonEvent obj)
    {
        // Clearing the ten-call flag first makes OK treat the coming result as a single draw.
        this.mIsCallingForTen = false;
        SystemAudio.Instance.UISelect();

        this.StartCoroutine(this._CallOnce());
    }

    /// <summary>
    /// Lets a coroutine wait on the callback-style ConfirmDialogUI. The dialog's callback stores
    /// the answer and clears waitForUser, and the loop yields one frame at a time until then. Only
    /// after that is callback invoked. Callers yield on StartCoroutine of this, so their next line
    /// already sees the answer.
    /// </summary>
    private IEnumerator _ShowConfirmDialogYesNo(string message, Action<ConfirmDialogUI.ConfirmDialogResult> callback)
    {
        bool waitForUser = true;
        ConfirmDialogUI.ConfirmDialogResult result = default(ConfirmDialogUI.ConfirmDialogResult);

        ConfirmDialogUI.Instance.Show(message, ConfirmDialogUI.ConfirmTemplate.Regular, (r) =>
        {
            waitForUser = false;
            result = r;
        }, ConfirmDialogUI.ButtonOptions.YesNo);

        while (waitForUser)
        {
            yield return null;
        }

        callback(result);
    }

    /// <summary>
    /// Single paid draw, in this order: gem check, pay confirmation, cache refill, choice of ship
    /// or hangar, hangar confirmation and capacity check, draw, placement and charge, stat report,
    /// save, then cutscene. Each refusal or failure before placement exits before PayGem, so no
    /// gems are taken.
    /// </summary>
    private IEnumerator _CallOnce()
    {
        GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CallClick", "type_" + this.mCurrentGajapongType.ToString(), 1.0f);
        string message = string.Empty;
        bool continueToNextStep = false;
        // The check applies only when a game and ship exist. It uses the same 250 shown on the
        // button.
        if (Game.Current != null && Game.Current.Team.Ship != null && Game.Current.CurrentPlayerProfile.Gem < 250)
        {
            ConfirmDialogUI.Instance.Show(string.Format("You have not enough catmium!"), ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
            if (SystemAudio.Instance != null)
            {
                SystemAudio.Instance.UIDisabled();
            }
            yield break;
        }

        continueToNextStep = false;
        // This waits until the player answers the yes/no dialog, and continueToNextStep holds the
        // answer afterwards.
        yield return this.StartCoroutine(this._ShowConfirmDialogYesNo(string.Format("Pay {0} {1} to call reinforcement. \nWould you like to continue?",
            250,
            "Catmium".ToLower()), (r) =>
        {
            continueToNextStep = r.Answer;
        }));

        if (!continueToNextStep)
        {
            GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CancelDraw_type_" + this.mCurrentGajapongType.ToString(), "Cancel_Pay", 1.0f);
            yield break;
        }

        //generate cached chips to increase GLOBAL probability
        if (this.mCachedModuleItems.Count == 0 || this.mCachedWeaponModuleItems.Count == 0)
        {
            this.ReloadCachedData();
        }

        if (SystemAudio.Instance != null)
        {
            SystemAudio.Instance.UISelect();
        }

        // A value of 1 sends the result to the ship and 2 sends it to the hangar. It starts at 1
        // and moves to 2 only when the ship has no room.
        int sendTo = 1;

        // Check ship's crew slot
        if (Game.Current != null && Game.Current.Team.Ship != null
            && BellaRo.Hangar.Current != null)
        {
            if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
            {
                // Check crew slot.
                if (Game.Current.Team.CrewsOnBoard.Count + 1 > Game.Current.Team.Ship.CrewSlot)
                {
                    sendTo = 2;
                }
            }
            else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE ||
                this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
            {
                // Check cargo's slot of the ship.
                if (Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots() <= 0)
                {
                    sendTo = 2;
                }
            }
        }

        if(sendTo == 2)
        {
            if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
            {
                message = "Ship Crew slot are not enough. New crew will be sent to Hangar. \nWould you like to continue?";
            }
            else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE ||
                this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
            {
                message = "Ship Cargo slots are full already. New item will be placed at Hangar's Cargo. \nWould you like to continue?";
            }
            
            //----- Ask if the user want to about to buy gacha, but the logistic will be sent to hangar
            continueToNextStep = false;
            
            // A second confirmation, shown only when the result will go to the hangar.
            yield return this.StartCoroutine(this._ShowConfirmDialogYesNo(message, (r) =>
            {
                continueToNextStep = r.Answer;
            }));
            
            if (!continueToNextStep)
            {
                GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CancelDraw_type_" + this.mCurrentGajapongType.ToString(), "Dont_want_gacha_sent_to_hangar", 1.0f);
                yield break;
            }

            if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
            {
                // Even after the player agrees, a full hangar ends the call with an offer to buy
                // slots. OnNotEnoughSlot handles that offer.
                if (!BellaRo.Hangar.Current.CanAddCrew())
                {
                    ConfirmDialogUI.Instance.Show(
                        string.Format("Your Hangar's crew slots are full.\nUnlock more crew slots?"),
                        "UNLOCK MORE",
                        false,
                        "CANCEL",
                        false,
                        ConfirmDialogUI.ConfirmTemplate.Error,
                        null,
                        this.OnNotEnoughSlot);

                    yield break;
                }
            }
            else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE || this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
            {
                if (BellaRo.Hangar.Current.Cargo.GetNumberOfAvailableSlots() <= 0)
                {
                    ConfirmDialogUI.Instance.Show(
                        string.Format("Your Hangar's cargo slots are full.\nUnlock more cargo slots?"),
                        "UNLOCK MORE",
                        false,
                        "CANCEL",
                        false,
                        ConfirmDialogUI.ConfirmTemplate.Error,
                        null,
                        this.OnNotEnoughSlot);

                    yield break;
                }
            }
        }

        // Draw

        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            // Draw crew

            // Get gacha result
            string rank = string.Empty;
            // rank receives the draw table's rank and is shown as text below.
            BellaRo.CrewData result = this.DoGajapongDrawCrew(out rank);

            if (result == null)
            {
                ConfirmDialogUI.Instance.Show("Something went wrong, please try again!", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
                GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CancelDraw_type_" + this.mCurrentGajapongType.ToString(), "Error", 1.0f);
                yield break;
            }

            Debug.Log("GajapongUIpage - Crew: " + result.CrewName + "[Style : " + result.Style + "]");

            // Crew results show the table's rank string. Item results use the item's own rarity
            // label and colour instead.
            this.LblItemRareLevel.text = rank;
            this.LblItemName.text = result.CrewName;

            //clean previous object
            if (this.mCrewSprite != null)
            {
                UnityEngine.Object.Destroy(this.mCrewSprite.gameObject);
            }

            GameObject prefab = BellaRo.CrewData.GetCrewSpritePrefab(result.Style);
            GameObject temp = Instantiate(prefab);
            this.mCrewSprite = temp.GetComponent<FrameAnimator>();
            // Reparenting the body and resetting its position and scale places the new figure at
            // the container's origin at unit size.
            this.mCrewSprite.body.parent = this.CrewSpriteContainer;
            this.mCrewSprite.body.localPosition = Vector3.zero;
            this.mCrewSprite.body.localScale = Vector3.one;

            // Integer division of the style picks the palette. For example, Style 45 gives 45 / 21
            // = 2.
            this.mCrewSprite.ColorPalette = (int)(result.Style / 21);

            // The gems are charged only after the crew is added, and inside the same null checks.
            if (sendTo == 1)
            {
                if (Game.Current != null && Game.Current.Team.Ship != null)
                {
                    // Only ship placements from a single call add a new-crew badge and run the
                    // refresh callback. The callback is then set to null, so it runs once per page
                    // open.
                    BellaRo.PlayerPrefsWrapper.AddNewCrewBadge(result.CrewName);

                    BellaRo.Crew crew = Game.Current.CreateAndAddCrewFromCrewData(result, Game.Current.Team);

                    // Each skill is rolled separately by GetRandomSkillValue, and experience is
                    // then reset to fit the new levels.
                    crew.EngineeringSkillLevel = this.GetRandomSkillValue();
                    crew.PilotSkillLevel = this.GetRandomSkillValue();
                    crew.ScienceSkillLevel = this.GetRandomSkillValue();
                    crew.WeaponSkillLevel = this.GetRandomSkillValue();
                    crew.ResetAllSkillExpToTheMinimumExpOfCurrentLevel();

                    Game.Current.CurrentPlayerProfile.PayGem(250);

                    if (this.mRefreshBadgesCallback != null)
                    {
                        this.mRefreshBadgesCallback();
                        this.mRefreshBadgesCallback = null;
                    }
                }
            }
            else if (sendTo == 2)
            {
                if (BellaRo.Hangar.Current != null)
                {
                    // Hangar crew stay as CrewData, so levels and matching experience are set on
                    // the data itself rather than through a Crew.
                    result.EngineeringSkillLevel = this.GetRandomSkillValue();
                    result.PilotSkillLevel = this.GetRandomSkillValue();
                    result.ScienceSkillLevel = this.GetRandomSkillValue();
                    result.WeaponSkillLevel = this.GetRandomSkillValue();
                    
                    // Experience is set to the amount required for each rolled level, so every
                    // skill sits at the start of its level.
                    result.EngineeringSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.EngineeringSkillLevel);
                    result.PilotSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.PilotSkillLevel);
                    result.ScienceSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.ScienceSkillLevel);
                    result.WeaponSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.WeaponSkillLevel);

                    BellaRo.Hangar.Current.AddCrewData(result);

                    Game.Current.CurrentPlayerProfile.PayGem(250);
                }
            }
        }
        else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE)
        {
            // Draw module
            // Get gacha result
            string rank = string.Empty;
            // Stored in the field so the cutscene can read this item's rarity afterwards.
            this.mTempModule = this.DoGajapongDrawModule(out rank);

            if (this.mTempModule == null)
            {
                ConfirmDialogUI.Instance.Show("Something went wrong, please try again!", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
                GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CancelDraw_type_" + this.mCurrentGajapongType.ToString(), "Error", 1.0f);
                yield break;
            }

            Debug.Log("GajapongUIpage - Module: " + this.mTempModule.Name);

            this.LblItemRareLevel.text = this.mTempModule.GetRarityLabel();
            this.LblItemRareLevel.color = this.mTempModule.RarityColor;
            this.LblItemName.text = this.mTempModule.Name;

            // The icon is scaled to fit a 300 by 300 box.
            this.SpriteItemIcon.spriteName = this.mTempModule.GetThumbnailSpriteName();
            BellaRo.Utilities.Utility.ResizeUISpriteToFitSize(this.SpriteItemIcon, 300, 300);

            if (sendTo == 1)
            {
                if (Game.Current != null && Game.Current.Team.Ship != null)
                {
                    Game.Current.Team.Ship.Cargo.AddItem(this.mTempModule);

                    Game.Current.CurrentPlayerProfile.PayGem(250);
                }
            }
            else if (sendTo == 2)
            {
                if (BellaRo.Hangar.Current != null)
                {
                    BellaRo.Hangar.Current.Cargo.AddItem(this.mTempModule);

                    Game.Current.CurrentPlayerProfile.PayGem(250);
                }
            }
        }
        else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
        {
            // Draw weapon
            // Get gacha result
            string rank = string.Empty;
            // Weapons follow the same display and placement path as modules, with only the draw
            // table differing.
            this.mTempModule = this.DoGajapongDrawWeaponModule(out rank);

            if (this.mTempModule == null)
            {
                ConfirmDialogUI.Instance.Show("Something went wrong, please try again!", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
                GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CancelDraw_type_" + this.mCurrentGajapongType.ToString(), "Error", 1.0f);
                yield break;
            }

            Debug.Log("GajapongUIpage - Weapon: " + this.mTempModule.Name);

            this.LblItemRareLevel.text = this.mTempModule.GetRarityLabel();
            this.LblItemRareLevel.color = this.mTempModule.RarityColor;
            this.LblItemName.text = this.mTempModule.Name;

            this.SpriteItemIcon.spriteName = this.mTempModule.GetThumbnailSpriteName();
            BellaRo.Utilities.Utility.ResizeUISpriteToFitSize(this.SpriteItemIcon, 300, 300);

            if (sendTo == 1)
            {
                if (Game.Current != null && Game.Current.Team.Ship != null)
                {
                    Game.Current.Team.Ship.Cargo.AddItem(this.mTempModule);

                    Game.Current.CurrentPlayerProfile.PayGem(250);
                }
            }
            else if (sendTo == 2)
            {
                if (BellaRo.Hangar.Current != null)
                {
                    BellaRo.Hangar.Current.Cargo.AddItem(this.mTempModule);

                    Game.Current.CurrentPlayerProfile.PayGem(250);
                }
            }
        }
        
        // Reported once per completed call, after the charge.
        BellaRo.UserStatRecorder.Instance.ReportReinforcement();

        // Saving comes before the cutscene, so stored data already holds the charge and the new
        // result while it plays.
        Game.Current.SaveData();
        // Started, not awaited: this coroutine ends here and the cutscene runs on its own.
        this.StartCoroutine(this.BeginGajapongDrawCutscene());
    }

    /// <summary>
    /// Paid draw of eleven results for the price of ten. It checks for 2500 gems and asks the
    /// player to pay. It then needs room for eleven results across ship and hangar together, and
    /// asks again if the ship alone has fewer than eleven free slots. It draws eleven times,
    /// placing results on the ship until it is full and in the hangar after that. Every result is
    /// stored, and once all are placed it saves and starts the cutscene at the first result.
    /// </summary>
    private IEnumerator _CallTen()
    {
        string message = string.Empty;
        bool continueToNextStep = false;
        // When the call reaches the cutscene, this increment is undone by the reset to 0 just
        // before it starts, so the cutscene begins at index 0.
        this.mCurrentGajapongCall++;
        int sendTo = 1;
        // A ten-call needs 2500 gems up front: the draws inside the loop charge 250 each for the
        // first ten, and the eleventh is free.
        if (Game.Current != null && Game.Current.Team.Ship != null && Game.Current.CurrentPlayerProfile.Gem < 2500)
        {
            // Declining here only logs a cancellation. Accepting opens the gem tab of the cash
            // store through OnNotEnoughGem.
            ConfirmDialogUI.Instance.Show(string.Format("You need at least {0} {1} to reinforce.\nBuy more {1}?",
                2500,
                "Catmium".ToLower()), 
                "BUY MORE",
                false,
                "CANCEL",
                false,
                ConfirmDialogUI.ConfirmTemplate.Error,
                null,
                this.OnNotEnoughGem);

            if (SystemAudio.Instance != null)
            {
                SystemAudio.Instance.UIDisabled();
            }
            yield break;
        }

        continueToNextStep = false;
        yield return this.StartCoroutine(this._ShowConfirmDialogYesNo(string.Format("Pay {0} catmium to call reinforcement. \nWould you like to continue?",
            2500), (r) =>
        {
            continueToNextStep = r.Answer;
        }));

        if (!continueToNextStep)
        {
            yield break;
        }

        if (Game.Current != null && Game.Current.Team.Ship != null
            && BellaRo.Hangar.Current != null)
        {
            // Free crew space is ship capacity minus crew on board, plus hangar capacity minus all
            // crews already there.
            int numberOfCrewSlot = Game.Current.Team.Ship.CrewSlot - Game.Current.Team.CrewsOnBoard.Count;
            int numberOfCrewSlotOnHangar = BellaRo.Hangar.Current.CrewSlots - BellaRo.Hangar.Current.NumberOfTotalCrews;
            int numberOfCargoSlot = Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots();
            int numberOfCargoSlotOnHangar = BellaRo.Hangar.Current.Cargo.GetNumberOfAvailableSlots();

            if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
            {
                // Crew
                if ((numberOfCrewSlot + numberOfCrewSlotOnHangar) < 11)
                {
                    ConfirmDialogUI.Instance.Show(
                         string.Format("There is no crew slot left in Hangar.\nUnlock more crew slots?"),
                         "UNLOCK MORE",
                         false,
                         "CANCEL",
                         false,
                         ConfirmDialogUI.ConfirmTemplate.Error,
                         null,
                         this.OnNotEnoughSlot);

                    yield break;
                }
                else
                {
                    if (numberOfCrewSlot < 11)
                    {
                        message = "There is not enough slot for your new crews. Some of them will be sent to Hangar. \nWould you like to continue?";
                        continueToNextStep = false;
                        yield return this.StartCoroutine(this._ShowConfirmDialogYesNo(message, (r) =>
                        {
                            continueToNextStep = r.Answer;
                        }));

                        if (!continueToNextStep)
                        {
                            yield break;
                        }
                    }
                }
            }
            else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE || this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
            {
                // Module or weapon
                if ((numberOfCargoSlot + numberOfCargoSlotOnHangar) < 11)
                {
                    ConfirmDialogUI.Instance.Show(
                        "Your Hangar's cargo is full.\nUnlock more cargo slots?",
                        "UNLOCK MORE",
                        false,
                        "CANCEL",
                        false,
                        ConfirmDialogUI.ConfirmTemplate.Error,
                        null,
                        this.OnNotEnoughSlot);

                    yield break;
                }
                else
                {
                    if (numberOfCargoSlot < 11)
                    {
                        message = "Your cargo is full. New item(s) will be sent to Hangar. \nWould you like to continue?";
                        continueToNextStep = false;
                        yield return this.StartCoroutine(this._ShowConfirmDialogYesNo(message, (r) =>
                        {
                            continueToNextStep = r.Answer;
                        }));
                        if (!continueToNextStep)
                        {
                            yield break;
                        }
                    }
                }
            }
        }

        //generate cached chips to increase GLOBAL probability
        if (this.mCachedModuleItems.Count == 0 || this.mCachedWeaponModuleItems.Count == 0)
        {
            this.ReloadCachedData();
        }

        if (SystemAudio.Instance != null)
        {
            SystemAudio.Instance.UISelect();
        }

        // Draw
        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            // Draw crew
            this.mGajaponResult_Rank = new string[11];
            this.mGajaponResult_Crew = new BellaRo.CrewData[11];

            // Each pass checks the ship again. Once it is full, sendTo stays 2 for the rest of the
            // loop, because nothing sets it back to 1.
            for (int i = 0; i < 11; i++)
            {
                // Check ship's crew slot
                if (Game.Current != null && Game.Current.Team.Ship != null
                    && BellaRo.Hangar.Current != null)
                {
                    if (Game.Current.Team.CrewsOnBoard.Count + 1 > Game.Current.Team.Ship.CrewSlot)
                    {
                        sendTo = 2;
                    }

                    // Get gacha result
                    string rank = string.Empty;
                    // A failed draw ends the coroutine. Results placed in earlier passes keep
                    // their placement and charge, and no stat report, save or cutscene follows.
                    BellaRo.CrewData result = this.DoGajapongDrawCrew(out rank);

                    if(result == null)
                    {
                        ConfirmDialogUI.Instance.Show("Something went wrong, please try again!", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
                        yield break;
                    }

                    Debug.Log("GajapongUIpage - Crew: " + result.CrewName);
                    this.mGajaponResult_Rank[i] = rank;
                    // The same object is stored for the cutscene and handed to the ship or hangar
                    // below.
                    this.mGajaponResult_Crew[i] = result;

                    if (sendTo == 1)
                    {
                        if (Game.Current != null && Game.Current.Team.Ship != null)
                        {
                            // Unlike a single call, ten-call crew get no new-crew badge, and the
                            // refresh callback is not run.
                            BellaRo.Crew crew = Game.Current.CreateAndAddCrewFromCrewData(result, Game.Current.Team);

                            crew.EngineeringSkillLevel = this.GetRandomSkillValue();
                            crew.PilotSkillLevel = this.GetRandomSkillValue();
                            crew.ScienceSkillLevel = this.GetRandomSkillValue();
                            crew.WeaponSkillLevel = this.GetRandomSkillValue();
                            crew.ResetAllSkillExpToTheMinimumExpOfCurrentLevel();

                            // Passes 0 to 9 charge 250 each and pass 10 charges 0, a total of
                            // 2500, which matches the amount checked at the start.
                            Game.Current.CurrentPlayerProfile.PayGem(i < 10 ? 250 : 0);
                        }
                    }
                    else if (sendTo == 2)
                    {
                        if (BellaRo.Hangar.Current != null)
                        {
                            result.EngineeringSkillLevel = this.GetRandomSkillValue();
                            result.PilotSkillLevel = this.GetRandomSkillValue();
                            result.ScienceSkillLevel = this.GetRandomSkillValue();
                            result.WeaponSkillLevel = this.GetRandomSkillValue();

                            result.EngineeringSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.EngineeringSkillLevel);
                            result.PilotSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.PilotSkillLevel);
                            result.ScienceSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.ScienceSkillLevel);
                            result.WeaponSkillExperience = BellaRo.CrewData.CalculateRequiredExperienceForLevel(result.WeaponSkillLevel);
                            
                            BellaRo.Hangar.Current.AddCrewData(result);

                            Game.Current.CurrentPlayerProfile.PayGem(i < 10 ? 250 : 0);
                        }
                    }
                }
            }
        }
        else if(this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE)
        {
            // Draw module
            this.mGajaponResult_ModuleAndWeapon = new BellaRo.ModuleItem[11];

            // Same pattern as the crew loop, using cargo slots to choose between ship and hangar.
            for (int i = 0; i < 11; i++)
            {
                if (Game.Current != null && Game.Current.Team.Ship != null
                    && BellaRo.Hangar.Current != null)
                {
                    // Check cargo's slot of the ship.
                    if (Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots() <= 0)
                    {
                        sendTo = 2;
                    }

                    // Get gacha result
                    string rank = string.Empty;
                    this.mTempModule = this.DoGajapongDrawModule(out rank);

                    if (this.mTempModule == null)
                    {
                        ConfirmDialogUI.Instance.Show("Something went wrong, please try again!", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
                        yield break;
                    }

                    Debug.Log("GajapongUIpage - Module: " + this.mTempModule.Name);
                    // mTempModule ends the loop holding the last draw. The cutscene reloads it
                    // from the array by index.
                    this.mGajaponResult_ModuleAndWeapon[i] = this.mTempModule;

                    if (sendTo == 1)
                    {
                        if (Game.Current != null && Game.Current.Team.Ship != null)
                        {
                            Game.Current.Team.Ship.Cargo.AddItem(this.mTempModule);

                            Game.Current.CurrentPlayerProfile.PayGem(i < 10 ? 250 : 0);
                        }
                    }
                    else if (sendTo == 2)
                    {
                        if (BellaRo.Hangar.Current != null)
                        {
                            BellaRo.Hangar.Current.Cargo.AddItem(this.mTempModule);

                            Game.Current.CurrentPlayerProfile.PayGem(i < 10 ? 250 : 0);
                        }
                    }
                }
            }
        }
        else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
        {
            // Draw weapon
            this.mGajaponResult_ModuleAndWeapon = new BellaRo.ModuleItem[11];

            // Identical to the module loop except that it draws from the weapon table.
            for (int i = 0; i < 11; i++)
            {
                if (Game.Current != null && Game.Current.Team.Ship != null
                    && BellaRo.Hangar.Current != null)
                {
                    // Check cargo's slot of the ship.
                    if (Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots() <= 0)
                    {
                        sendTo = 2;
                    }

                    // Get gacha result
                    string rank = string.Empty;
                    this.mTempModule = this.DoGajapongDrawWeaponModule(out rank);

                    if (this.mTempModule == null)
                    {
                        ConfirmDialogUI.Instance.Show("Something went wrong, please try again!", ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
                        yield break;
                    }

                    Debug.Log("GajapongUIpage - Weapon: " + this.mTempModule.Name);
                    this.mGajaponResult_ModuleAndWeapon[i] = this.mTempModule;

                    if (sendTo == 1)
                    {
                        if (Game.Current != null && Game.Current.Team.Ship != null)
                        {
                            Game.Current.Team.Ship.Cargo.AddItem(this.mTempModule);

                            Game.Current.CurrentPlayerProfile.PayGem(i < 10 ? 250 : 0);
                        }
                    }
                    else if (sendTo == 2)
                    {
                        if (BellaRo.Hangar.Current != null)
                        {
                            BellaRo.Hangar.Current.Cargo.AddItem(this.mTempModule);

                            Game.Current.CurrentPlayerProfile.PayGem(i < 10 ? 250 : 0);
                        }
                    }
                }
            }
        }

        BellaRo.UserStatRecorder.Instance.ReportReinforcement();

        Game.Current.SaveData();
        // Resets the counter so BeginGajapongDrawCutsceneForTen shows index 0 first.
        this.mCurrentGajapongCall = 0;
        this.StartCoroutine(this.BeginGajapongDrawCutsceneForTen());
    }

    /// <summary>
    /// Marks the ten-call flow and zeroes the counter before _CallTen, so a counter left over from
    /// an earlier, abandoned call does not carry over.
    /// </summary>
    private void BttnCall10Times_OnClicked(NGUIButtonEvent obj)
    {
        if (SystemAudio.Instance != null)
        {
            SystemAudio.Instance.UIDisabled();
        }
        Debug.Log("Call 10 times");
        this.mIsCallingForTen = true;
        this.mCurrentGajapongCall = 0;

        SystemAudio.Instance.UISelect();
        
        this.StartCoroutine(this._CallTen());
    }

    /// <summary>
    /// Plays the single-draw animation and holds the result until OK. It zooms and widens the
    /// camera, runs the machine, flashes to full, shows the result and flashes back out. Then it
    /// re-enables input, waits for OK, and restores the selection view and default viewport.
    /// </summary>
    private IEnumerator BeginGajapongDrawCutscene()
    {
        // Waits one frame before touching the scene.
        yield return null;

        // The mask in place before the cutscene is saved and handed to SetEnable once the flash
        // has faded.
        byte savedInputMask = InputWrapper.InputMask;

        // Passes a byte with all eight bits set.
        InputWrapper.SetDisable(255);

        this.SelectModeGroup.SetActive(false);

		// FLASH EFFECT
		float alpha = 0.0f;
		float alphaRate = 1.0f;

        if (InGameMenuController.Current != null)
        {
            InGameMenuController.Current.HideNavigationPanel();
        }

        if(GameResourceUIWidget.Instance != null)
        {
            GameResourceUIWidget.Instance.Hide(true);
        }

        float timer = 0.0f;
        // The current viewport x is the start of the slide. This is the value
        // _SetDefaultSceneCameraViewPort set, 0.49 or 0.51.
        float defaultRectX = this.SceneCamera.rect.x;
        float orthoSize = this.SceneCamera.orthographicSize;

        // t = timer / 0.25 reaches 1 at 0.25 s, and Mathf.Lerp clamps above 1, so the frames up to
        // 0.3 s hold ortho size 0.75, x 0 and width 1. At timer 0.125 the size is 0.875 and the
        // width 0.75.
        while (timer < 0.3f)
        {
            this.SceneCamera.orthographicSize = Mathf.Lerp(1.0f, 0.75f, timer / 0.25f);
            this.SceneCamera.rect = new Rect(Mathf.Lerp(defaultRectX, 0.0f, (timer / 0.25f)), 0.0f,
                Mathf.Lerp(0.5f, 1.0f, timer / 0.25f), 1.0f);
            timer += Time.deltaTime;
            yield return null;
        }

        // Snaps the zoom to the exact end value whatever the last frame's timer was.
        this.SceneCamera.orthographicSize = 0.75f;
        this.mMachineController.BeginOperate();

        // One second of machine motion, then the small particles, then two more seconds before the
        // flash.
        yield return new WaitForSeconds(1.0f);

		this.SmallParticle.SetActive(true);

		yield return new WaitForSeconds(2.0f);

		// Alpha rises by alphaRate per second, so the flash takes about one second to become
		// opaque.
		while(alpha < 1.0f)
		{
			Color color = this.FlashEffect.GetComponent<Renderer>().material.color;
			color.a = alpha;
			this.FlashEffect.GetComponent<Renderer>().material.color = color;

			alpha += alphaRate * Time.deltaTime;

			yield return null;
		}

		this.SmokePoongParticle.SetActive(true);
		this.SmokePoongParticle.GetComponent<ParticleSystem>().Play();

		// The flash effect on black acreen

		yield return new WaitForSeconds(1.0f);

        this.mMachineController.StopOperate();
        // The machine is hidden while the flash covers the screen, and the result group takes its
        // place.
        this.GajapongMachine.gameObject.SetActive(false);
        this.DrawedModeGroup.SetActive(true);

        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            this.CrewSpriteContainer.gameObject.SetActive(true);
            this.SpriteItemIcon.gameObject.SetActive(false);
            // Crew results lower the camera depth to 5. It is set back to 10 at the end.
            this.SceneCamera.depth = 5.0f;
        }
        else
        {
            this.CrewSpriteContainer.gameObject.SetActive(false);
            this.SpriteItemIcon.gameObject.SetActive(true);

            // Only rarity above 2 gets the particle effect. The particle takes the item's rarity
            // colour but keeps its own alpha.
            if (this.mTempModule.Data.Rarity > 2)
            {
                Color particleRarityColor = this.mTempModule.RarityColor;
                particleRarityColor.a = this.fxParticle.startColor.a;
                this.fxParticle.startColor = particleRarityColor;
                this.fxParticle.gameObject.SetActive(true);
            }
            else
            {
                this.fxParticle.gameObject.SetActive(false);
            }
        }

        // Set before input returns, so the OK press that follows always finds it true.
        mIsWaitForDrawedOkClicked = true;

        if(AudioController.Instance != null)
        {
            // Plays only when an AudioController exists.
            mSFXPlayer.Play(this.AcquireSFX);
        }

		alpha = 1.0f;
		// Fading out at -2 per second takes about half a second.
		alphaRate = -2.0f;

        while (alpha > 0.0f)
        {
            Color color = this.FlashEffect.GetComponent<Renderer>().material.color;
            color.a = alpha;
            this.FlashEffect.GetComponent<Renderer>().material.color = color;

            alpha += alphaRate * Time.deltaTime;

            yield return null;
        }

		this.SmallParticle.GetComponent<ParticleSystem>().Stop();

        InputWrapper.SetEnable(savedInputMask);

        // Stays here until BttnDrawedOk_OnClicked clears the flag.
        while (mIsWaitForDrawedOkClicked)
        {
            yield return null;
        }

        this.SmallParticle.SetActive(false);
        this.SmokePoongParticle.SetActive(false);
        // Restores the zoom that the opening move started from.
        this.SceneCamera.orthographicSize = 1.0f;

        if (InGameMenuController.Current != null)
        {
            InGameMenuController.Current.ShowNavigationPanel();
        }

        if(GameResourceUIWidget.Instance != null)
        {
            GameResourceUIWidget.Instance.Show(true);
        }

        this.SelectModeGroup.SetActive(true);
        this.DrawedModeGroup.SetActive(false);
        this.GajapongMachine.SetActive(true);

        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            this.CrewSpriteContainer.gameObject.SetActive(false);
        }

        // Restores the depth lowered for crew results.
        this.SceneCamera.depth = 10.0f;

        // Returns the camera from full screen to its half-screen viewport.
        this._SetDefaultSceneCameraViewPort();
    }

    /// <summary>
    /// Shows one stored ten-call result per run, chosen by mCurrentGajapongCall, and then advances
    /// the counter. Only the first run plays the camera move and machine animation; later runs go
    /// straight to the result and the flash-out. It leaves the navigation panel, resource widget
    /// and viewport as they are, and BttnDrawedOk_OnClicked either starts the next run or restores
    /// them after the last.
    /// </summary>
    private IEnumerator BeginGajapongDrawCutsceneForTen()
    {
        yield return null;

        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            // Crew
            this.mTempCrew = this.mGajaponResult_Crew[this.mCurrentGajapongCall];
            // The rank comes from the array filled during the draw, at the same index as the crew.
            this.LblItemRareLevel.text = this.mGajaponResult_Rank[this.mCurrentGajapongCall];
            this.LblItemName.text = this.mTempCrew.CrewName;


            // Each run replaces the previous crew figure, so only the current result's sprite
            // exists.
            if (this.mCrewSprite != null)
            {
                UnityEngine.Object.Destroy(this.mCrewSprite.gameObject);
            }

            GameObject prefab = BellaRo.CrewData.GetCrewSpritePrefab(this.mTempCrew.Style);
            this.mTempGameObject = Instantiate(prefab);
            this.mCrewSprite = this.mTempGameObject.GetComponent<FrameAnimator>();
            this.mCrewSprite.body.parent = this.CrewSpriteContainer;
            this.mCrewSprite.body.localPosition = Vector3.zero;
            this.mCrewSprite.body.localScale = Vector3.one;

            // Same palette rule as a single draw: the integer quotient of the style by 21.
            this.mCrewSprite.ColorPalette = (int)(this.mTempCrew.Style / 21);
        }
        else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_MODULE)
        {
            // Module
            this.mTempModule = this.mGajaponResult_ModuleAndWeapon[this.mCurrentGajapongCall];

            this.LblItemRareLevel.text = this.mTempModule.GetRarityLabel();
            this.LblItemRareLevel.color = this.mTempModule.RarityColor;

            this.LblItemName.text = this.mTempModule.Name;

            this.SpriteItemIcon.spriteName = this.mTempModule.GetThumbnailSpriteName();
            BellaRo.Utilities.Utility.ResizeUISpriteToFitSize(this.SpriteItemIcon, 300, 300);
        }
        else if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_WEAPON)
        {
            // Weapon
            this.mTempModule = this.mGajaponResult_ModuleAndWeapon[this.mCurrentGajapongCall];

            this.LblItemRareLevel.text = this.mTempModule.GetRarityLabel();
            this.LblItemRareLevel.color = this.mTempModule.RarityColor;

            this.LblItemName.text = this.mTempModule.Name;

            this.SpriteItemIcon.spriteName = this.mTempModule.GetThumbnailSpriteName();
            BellaRo.Utilities.Utility.ResizeUISpriteToFitSize(this.SpriteItemIcon, 300, 300);
        }

        // Showing index 0 moves the counter to 1, so the check below is true only for this first
        // result, and only it plays the machine sequence.
        this.mCurrentGajapongCall++;


        byte savedInputMask = InputWrapper.InputMask;

        InputWrapper.SetDisable(255);

        this.SelectModeGroup.SetActive(false);

        // FLASH EFFECT
        float alpha = 0.0f;
        float alphaRate = 1.0f;

        // Only do once
        if (this.mCurrentGajapongCall <= 1)
        {
            if (InGameMenuController.Current != null)
            {
                InGameMenuController.Current.HideNavigationPanel();
            }
            
            if(GameResourceUIWidget.Instance != null)
            {
                GameResourceUIWidget.Instance.Hide(true);
            }

            float timer = 0.0f;
            float defaultRectX = this.SceneCamera.rect.x;
            float orthoSize = this.SceneCamera.orthographicSize;

            // Same camera move as the single-draw cutscene: the zoom and width settle at 0.25 s
            // and hold until 0.3 s.
            while (timer < 0.3f)
            {
                this.SceneCamera.orthographicSize = Mathf.Lerp(1.0f, 0.75f, timer / 0.25f);
                this.SceneCamera.rect = new Rect(Mathf.Lerp(defaultRectX, 0.0f, (timer / 0.25f)), 0.0f,
                    Mathf.Lerp(0.5f, 1.0f, timer / 0.25f), 1.0f);
                timer += Time.deltaTime;
                yield return null;
            }

            this.SceneCamera.orthographicSize = 0.75f;
            this.mMachineController.BeginOperate();

            yield return new WaitForSeconds(1.0f);

            this.SmallParticle.SetActive(true);

            yield return new WaitForSeconds(2.0f);

            while (alpha < 1.0f)
            {
                Color color = this.FlashEffect.GetComponent<Renderer>().material.color;
                color.a = alpha;
                this.FlashEffect.GetComponent<Renderer>().material.color = color;

                alpha += alphaRate * Time.deltaTime;

                yield return null;
            }

            this.SmokePoongParticle.SetActive(true);
            this.SmokePoongParticle.GetComponent<ParticleSystem>().Play();

            // The flash effect on black acreen

            yield return new WaitForSeconds(1.0f);

            this.mMachineController.StopOperate();
        }

        // Every run hides the machine and shows the result group. The machine is shown again at
        // the end of the run.
        this.GajapongMachine.gameObject.SetActive(false);
        this.DrawedModeGroup.SetActive(true);

        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            this.CrewSpriteContainer.gameObject.SetActive(true);
            this.SpriteItemIcon.gameObject.SetActive(false);
            this.SceneCamera.depth = 5.0f;
        }
        else
        {
            this.CrewSpriteContainer.gameObject.SetActive(false);
            this.SpriteItemIcon.gameObject.SetActive(true);

            // The same rarity rule as the single draw: above 2 gets the tinted particle, otherwise
            // it is hidden.
            if (this.mTempModule.Data.Rarity > 2)
            {
                Color particleRarityColor = this.mTempModule.RarityColor;
                particleRarityColor.a = this.fxParticle.startColor.a;
                this.fxParticle.startColor = particleRarityColor;
                this.fxParticle.gameObject.SetActive(true);
            }
            else
            {
                this.fxParticle.gameObject.SetActive(false);
            }
        }

        // Set before input is re-enabled, so OK always finds a result waiting.
        mIsWaitForDrawedOkClicked = true;

        if(AudioController.Instance != null)
        {
            mSFXPlayer.Play(this.AcquireSFX);
        }

        // Every run, including those that skipped the flash-in, starts the fade-out at full alpha.
        alpha = 1.0f;
        alphaRate = -2.0f;
        while (alpha > 0.0f)
        {
            Color color = this.FlashEffect.GetComponent<Renderer>().material.color;
            color.a = alpha;
            this.FlashEffect.GetComponent<Renderer>().material.color = color;

            alpha += alphaRate * Time.deltaTime;

            yield return null;
        }

        this.SmallParticle.GetComponent<ParticleSystem>().Stop();

        InputWrapper.SetEnable(savedInputMask);

        // OK releases this loop, and in the same handler may start the run for the next index.
        while (mIsWaitForDrawedOkClicked)
        {
            yield return null;
        }
        
        this.SmallParticle.SetActive(false);
        this.SmokePoongParticle.SetActive(false);
        // Restores the zoom, but not the viewport; the OK handler resets the viewport after the
        // last result.
        this.SceneCamera.orthographicSize = 1.0f;
        this.SelectModeGroup.SetActive(true);
        this.DrawedModeGroup.SetActive(false);
        this.GajapongMachine.SetActive(true);
        
        if (this.mCurrentGajapongType == BellaRo.Settings.GAJAPONG_TYPE_CREW)
        {
            this.CrewSpriteContainer.gameObject.SetActive(false);
        }

        this.SceneCamera.depth = 10.0f;
    }

    /// <summary>
    /// Dialog callback from _CallTen's gem check. Yes opens the cash store on the gem tab; no only
    /// logs a cancellation.
    /// </summary>
    private void OnNotEnoughGem(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer)
        {
            GoogleAnalyticManager.current.TrackEvent("Reinforcement", "Go_to_buy_gem", "type_" + this.mCurrentGajapongType.ToString(), 1.0f);
            CashStoreUIPage.CashStoreUIPageArgument arg = new CashStoreUIPage.CashStoreUIPageArgument();
            arg.OpenTab = CashStoreUIPage.TabType.Gem;
            InGameMenuController.Current.Next(MenuPageType.CashStore, arg);
        }
        else
        {
            GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CancelDraw_type_" + this.mCurrentGajapongType.ToString(), "Not_Enough_Gem", 1.0f);
        }
    }

    /// <summary>
    /// Dialog callback for the full-slot checks in both calls. Yes opens the cash store on the slot
    /// tab; no only logs a cancellation.
    /// </summary>
    private void OnNotEnoughSlot(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer)
        {
            GoogleAnalyticManager.current.TrackEvent("Reinforcement", "Go_to_unlock_slot", "type_" + this.mCurrentGajapongType.ToString(), 1.0f);

            CashStoreUIPage.CashStoreUIPageArgument arg = new CashStoreUIPage.CashStoreUIPageArgument();
            arg.OpenTab = CashStoreUIPage.TabType.Slot;
            InGameMenuController.Current.Next(MenuPageType.CashStore, arg);
        }
        else
        {
            GoogleAnalyticManager.current.TrackEvent("Reinforcement", "CancelDraw_type_" + this.mCurrentGajapongType.ToString(), "Dont_want_to_unlock_more_slot", 1.0f);
        }
    }
    
    //--- Private Methods

    private void _SetDefaultSceneCameraViewPort()
    {
        // Aspect 1.7 or more, such as 16:9 at about 1.78, places the right half at x 0.51.
        // Narrower screens, such as 3:2 or 4:3, use 0.49. The width is half the screen in every
        // case.
        if (this.SceneCamera.aspect >= 1.7)
        {
            this.SceneCamera.rect = new Rect(0.51f, 0.0f, 0.5f, 1.0f);
        }
        else if (this.SceneCamera.aspect >= 1.5)
        {
            this.SceneCamera.rect = new Rect(0.49f, 0.0f, 0.5f, 1.0f);
        }
        else
        {
            this.SceneCamera.rect = new Rect(0.49f, 0.0f, 0.5f, 1.0f);
        }
    }
    
    /// <summary>
    /// Rolls 0 to 99, since Range with ints excludes the upper bound. 0–9 give 4, 10–29 give 3 and
    /// 30–99 give 2, so the chances are 10%, 20% and 70%.
    /// </summary>
    private byte GetRandomSkillValue()
    {
        byte result = (byte)UnityEngine.Random.Range(0, 100);
        if (result < 10)
        {
            result = 4;
        }
        else if (result < 30)
        {
            result = 3;
        }
        else
        {
            result = 2;
        }
        return result;
    }
}
