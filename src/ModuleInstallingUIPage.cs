/*
 * Runs the ship-fitting screen. It moves the given ship into its own container and camera and lets
 * the player tap a room. For that room it shows a horizontal scroller of choices: the room's
 * fitted module, an optional empty choice and matching cargo items. Dragging lays the entries out
 * by their distance from the centre, and releasing snaps to the nearest slot, which swaps the
 * module on the ship at once; cargo is only settled when the room is left, by comparing the slot
 * now equipped with the item fitted when the room was opened. Closing restores the ship's saved
 * parent, transform and visuals, then saves either the hangar team or the game data. A change that
 * would overflow cargo or crew slots sets a blocking flag, which stops switching rooms, closing
 * the room and going back until a later snap clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BellaRo;
using BellaRo.Utilities;

public class ModuleInstallingUIPage : UIPage
{
    #region const value
    /// <summary>
    /// Result codes stored in mChangingModuleAllowance. Any value other than ALLOW blocks switching
    /// rooms, closing the room and going back, and DisplayNotAllowChange picks its message from
    /// this value.
    /// </summary>
    private const int ALLOW = 0;
    private const int ITEM_EXCEED_CARGO_SIZE = 1;
    private const int CREW_EXCEED_CREW_SLOT = 2;
    private const int PRISONER_IN_ROOM = 3;
    private const int VIP_IN_ROOM = 4;
    #endregion

    public UnityEngine.Transform shipContainer;
    public UnityEngine.Camera shipCamera;
    
    public UIScrollView scroller;
    public BoxCollider  scrollerCollider; 
    public Transform    scrollerTransform;
    public Transform    moduleEntryContainer;
    public GameObject   moduleEntryPrefab;
    
    public UISprite cursorSprite;
    public UnityEngine.Transform cursorTransform;
    public UISprite scrollerParent;
    public UIPanel scrollerPanel;
    public UnityEngine.Transform pointy;
    public TweenScale EquipCursor;
    public TweenAlpha EquipBGAlpha;
    public TweenScale EquipBGScale;

    public UILabel shipName;
    public UILabel shipHull;
    public UILabel shipShield;
    public UILabel shipEvasion;
    public UILabel shipMissiles;
    public UILabel shipCrew;
    public UILabel shipCargo;
    public UILabel shipHullBonus;
    public UILabel shipShieldBonus;
    public UILabel shipEvasionBonus;
    public UILabel shipMissilesBonus;
    public UILabel shipCrewBonus;
    public UILabel shipCargoBonus;
    
    public UILabel moduleName;
    public UILabel moduleDesc;
    public UILabel moduleAttrName;
    public UILabel moduleAttrValue;
    public UILabel moduleAttrCompared;
    public UILabel moduleAttrArrow;

    /// <summary>
    /// Input layer passed to InputWrapper when FrameUpdate polls for taps; Awake sets it to 1.
    /// </summary>
    [HideInInspector]
    public byte ReceiveInputLayer;

    /// <summary>
    /// Page that opened this one. OnClose restores the ship one way for the hangar and another way
    /// for every other caller.
    /// </summary>
    private UIPage.MenuPageType mCallerPageType;
    
    private Ship mShip;
    /// <summary>
    /// Parent, active flag, local position and scale are captured in StepOpen before the ship is
    /// moved into shipContainer, and OnClose writes them back.
    /// </summary>
    private Transform mSavedShipParent;
    private bool mSavedShipActive;
    private Vector3 mSavedShipLocal;
    private Vector3 mSavedShipLocalScale;
    
    private ShipDrawer mShipDrawer;
    private ShipBodyController mShipBody;

    /// <summary>
    /// Room currently shown in the scroller, or null while no room is open. A non-null value means
    /// a cargo commit is still pending.
    /// </summary>
    private Module mSelectedModule;
    /// <summary>
    /// Item that was fitted in the selected room when it was opened, or null for an empty room.
    /// CommitChangeAndClear and the allowance checks measure the current choice against it.
    /// </summary>
    private ModuleItem mCompareModuleData;
    /// <summary>
    /// Position of the equipped entry among the real choices. Its list index is mEquippedIndex + 3,
    /// because three padding entries come first.
    /// </summary>
    private int mEquippedIndex;
    /// <summary>
    /// Set when any room was actually replaced or rewritten, so OnClose knows to reload the battle
    /// ship and send the change log.
    /// </summary>
    private bool mHasBeenReplaceModules;

    /// <summary>
    /// Scroller contents in this order: three leading padding entries, the choices for the room,
    /// then three trailing padding entries.
    /// </summary>
    private List<ModuleItemEntry>                           mAvailableModuleItemEntries;
    /// <summary>
    /// Recycled entry objects keyed by module name, with string.Empty used for the empty choice.
    /// ClearEntry fills the pool and AddEntry draws from it.
    /// </summary>
    private Dictionary<string, Queue<ModuleItemEntry>>      mModuleEntryPool;
    /// <summary>
    /// Six placeholder entries created in Awake. Entries 0-2 go before the choices and 3-5 after
    /// them, so the first and last real choices can each sit in the centre slot.
    /// </summary>
    private ModuleItemEntry[]                               mPaddingEntries;
    private ModuleItemEntryComparer                         mComparer;

    /// <summary>
    /// Callback from the opener for a rewarded module. OnClose invokes it once and clears it, and
    /// only on the non-hangar path.
    /// </summary>
    private Action mOnFinishInstallRewardedModule;

    private byte mSelectedRoomType;
    /// <summary>
    /// ChangeEquippedModule resets this to ALLOW on every snap, then sets it again if the new
    /// choice would overflow cargo or crew.
    /// </summary>
    private int mChangingModuleAllowance = ALLOW;
    
    /// <summary>
    /// Scroller x from the previous frame. FrameUpdate lays the entries out again only when the
    /// current x differs from it.
    /// </summary>
    private float mLastScrollerX;
    
    /// <summary>
    /// Handles that let a new drag cancel a snap still in progress and stop the running comparison.
    /// </summary>
    private Coroutine mSnapCoroutine;
    private Coroutine mCompareCoroutine;
    private Coroutine mEnlargeCoroutine;

    /// <summary>
    /// Room that is reopened when the player taps the lower screen strip with nothing selected. It
    /// starts as the ship's first module.
    /// </summary>
    private Module mLastSelectedModule;

    private ModuleInstallUIPage.ModuleDetailPanelController mModuleDetail;

    /// <summary>
    /// Names of installed and removed modules. On close, each one is reported as its own event when
    /// modules were replaced.
    /// </summary>
    private List<string> changeLogForAnalytic;

    /// <summary>
    /// Created lazily by HighlightBlock and destroyed in OnDisable.
    /// </summary>
    private BlockHighlightController    mBlockHighlightController;


    /// <summary>
    /// Sets up the entry list, the pool, the six padding entries, the drag callbacks and the detail
    /// panel that the rest of the page uses.
    /// </summary>
    private void Awake()
    {
        mPageType = UIPage.MenuPageType.ModuleInstall;
        
        mAvailableModuleItemEntries     = new List<ModuleItemEntry>(12);
        mModuleEntryPool                = new Dictionary<string, Queue<ModuleItemEntry>>();
        mPaddingEntries                 = new ModuleItemEntry[6];
        // Padding entries show the "module_item_na" slot with no module sprite and start hidden.
        // SelectModule parents and enables them when a room is opened.
        for (int i=0; i<6; ++i)
        {
            GameObject moduleEntry      = GameObject.Instantiate(moduleEntryPrefab) as GameObject;
            ModuleItemEntry entry       = moduleEntry.GetComponent<ModuleItemEntry>();
            entry.moduleSprite.enabled  = false;
            entry.moduleSprite.spriteName = "empty_module";
            entry.slotSprite.spriteName = "module_item_na";
            mPaddingEntries[i]          = entry;
            
            moduleEntry.SetActive(false);
        }
        mComparer = new ModuleItemEntryComparer();
        
        // Starting a drag begins the cursor enlarge and the live comparison. Ending a drag starts
        // the snap that applies the choice to the ship.
        scroller.onDragStarted          += OnStartScroll;
        scroller.onDragFinished         += OnStopScroll;
        
        mModuleDetail = new ModuleInstallUIPage.ModuleDetailPanelController();

        // The detail panel writes the item name, the description and the first attribute line,
        // comparing two items, into these labels.
        mModuleDetail.LblFirstLineAttributeName             = moduleAttrName;
        mModuleDetail.LblFirstLineAttributeValue            = moduleAttrValue;
        mModuleDetail.LblFirstLineAttributeComparedValue    = moduleAttrCompared;
        mModuleDetail.LblFirstLineAttributeCompareArrow     = moduleAttrArrow;
        mModuleDetail.LblItemName                           = moduleName;
        mModuleDetail.LblItemDescription                    = moduleDesc;

        mModuleDetail.Initialize();

        ReceiveInputLayer = 1;
    }

    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);
        // The setup runs as a coroutine so that the final hide of the scroller can happen one
        // frame later.
        StartCoroutine(StepOpen(arg as ModuleInstallUIPage.ModuleInstallUIPageArgument));
    }

    // for tutorial
    public Ship Tutorial_GetShip()
    {
        return mShip;
    }

    /// <summary>
    /// Moves the ship into this page's container, freezes its animations, hides ladders, doors and
    /// room gauges, and frames it with the camera. It can also jump straight into a room.
    /// </summary>
    private System.Collections.IEnumerator StepOpen(ModuleInstallUIPage.ModuleInstallUIPageArgument arg)
    {
        #region copy ship to active parent
        mShip                   = arg.Ship;
        mCallerPageType         = arg.CallerPageType;
        mSavedShipParent        = mShip.transform.parent;
        mSavedShipActive        = mShip.gameObject.activeSelf;
        mSavedShipLocal         = mShip.transform.localPosition;
        mSavedShipLocalScale    = mShip.transform.localScale;
        mShip.CalculateBoundingSphere();
        
        mShip.transform.parent      = shipContainer;
        mShip.gameObject.SetActive(true);

        mShip.Drawer.SetInteriorVisible(true, false);
        
        // Weapon recoil loops and engine jet particles are paused for the fitting view. OnClose
        // restores the jets only on the non-hangar path.
        for (int i=0; i<mShip.Modules.Count; ++i)
        {
            if (mShip.Modules[i].RoomType == BellaRo.Room.ROOMTYPE_WEAPON)
            {
                var module = mShip.Modules[i] as WeaponModule;
                WeaponController weaponController = module.WeaponController;
                
                // turn off infinite recoil animation.
                weaponController.SetActivateImmediately(false);
            }
            else if (mShip.Modules[i].RoomType == BellaRo.Room.ROOMTYPE_ENGINE)
            {
                var module = mShip.Modules[i] as EngineModule;
                module.TemporaryStopJetParticle();
            }
        }
        
        // The ship must have at least one module, because index 0 is read without a check.
        mLastSelectedModule = mShip.Modules[0];
        
        var floating = mShip.gameObject.GetComponent<FloatingAnimator>();
        if (floating != null) {
            floating.SetFloating(false);
        }
        
        mShipBody   = mShip.Drawer.ShipBody.GetComponent<ShipBodyController>();
        
        mShipDrawer = mShip.Drawer;
        // Ladders and doors are hidden while fitting. OnClose shows them again only when returning
        // to a caller other than the hangar.
        for (int i=0; i<mShipDrawer.Ladders.Count; ++i)
        {
            mShipDrawer.Ladders[i].SetActive(false);
        }
        
        for (int i=0; i<mShipDrawer.Doors.Count; ++i)
        {
            mShipDrawer.Doors[i].SetActive(false);
        }

        // This search finds only active gauges. OnClose searches with inactive children included
        // so it can bring them back.
        var guageControllers = mShip.gameObject.GetComponentsInChildren<RoomGuageController>();

        for (int i = 0; i < guageControllers.Length; ++i)
        {
            guageControllers[i].gameObject.SetActive(false);
        }

        #endregion

        // Closed-scroller camera layout. HideModuleScroller animates back to this same rect (y
        // 0.14, height 0.67) and size 3.8.
        shipCamera.rect     = new Rect(0.026f, 0.14f, 0.948f, 0.67f);
        shipCamera.orthographicSize = 3.8f;
        
        shipCamera.transform.position = new Vector3(
            mShip.Center.x, 
            mShip.Center.y, 
            -10);
        
        // Converts the screen x that lies 30% across the camera's pixel rect into world x, then
        // moves only the ship's x there. Example: with xMin 20 and width 1000, screen x is 320, so
        // the ship sits left of centre.
        var shipPos         = shipCamera.ScreenToWorldPoint(
            new Vector3(
                shipCamera.pixelRect.xMin + shipCamera.pixelWidth * 0.3f, 
                0, 
                0));
        
        var p               = mShip.transform.position;
        p.x                 = shipPos.x;
        
        mShip.transform.position    = p;
        
        mLastScrollerX              = 0;
        mHasBeenReplaceModules      = false;

        pointy.localRotation        = Quaternion.identity;
        shipName.alpha              = 1;
        
        ReloadShipDetail();

        // Back navigation is routed through OverriddenNavigateBackHandler so that a blocked change
        // can stop it.
        InGameMenuController.Current.OverrideNavigationBackBehavior(OverriddenNavigateBackHandler);

        mOnFinishInstallRewardedModule  = null;
        changeLogForAnalytic            = new List<string>();

        // Direct entry into a room. Without a FocusedRoom, it first looks for an empty space whose
        // substitute type matches the focused item's type, and otherwise uses any module of that
        // type found by FindModule.
        if (arg.IsImmediatelySwitchToModuleViewWhenOpen) {

            mOnFinishInstallRewardedModule = arg.OnFinishInstallRewardedModule;

            if (arg.FocusedModuleItem != null) {
                // find module that is empty space and subtitue type is same as this redeem
                
                byte moduleTypeToShow = arg.FocusedModuleItem.GetModuleType();
                Module module = null;

                if (arg.FocusedRoom == null) {
                    for (int i = 0; i < mShip.Modules.Count; ++i)
                    {
                        if (mShip.Modules[i].RoomType == Room.ROOMTYPE_EMPTY)
                        {
                            EmptySpaceModule emptySpaceModule   = mShip.Modules[i] as EmptySpaceModule;
                            if(emptySpaceModule.SubtitueRoomType == moduleTypeToShow)
                            {
                                module          = emptySpaceModule;
                                break;
                            }
                        }
                    }
                    
                    if (module == null)
                    {
                        module = mShip.FindModule(moduleTypeToShow);
                    }
                                        
                    if (module != null)
                    {
                        HighlightBlock(module.Room.Blocks[ 0 ], true);
                        SelectModule(module);
                    }
                    else{
                        Debug.LogError("Cannot switch to Module view. Due to there is no Room that matches the FocusedModuleItem.");
                    }
                }
                else {
                    module      = arg.FocusedRoom;
                    
                    StartCoroutine(ShowModuleScroller());
                    HighlightBlock(module.Room.Blocks[ 0 ], true);
                    SelectModule(module);
                }
            }
            else {
                Debug.LogError("Cannot switch to Module view, due to FocusedModuleItem is null.");
            }
        }

        // SelectModule calls StopAllCoroutines, which also ends this coroutine at this yield. The
        // HideModuleScroller below therefore runs only when no room was selected above.
        yield return null;

        // hide module scroller
        StartCoroutine(HideModuleScroller());
    }

    /// <summary>
    /// Commits any open room first so cargo reflects the final choice, then restores the ship. The
    /// hangar caller gets a team save. Any other caller gets ladders, doors, jets and gauges back,
    /// a battle refresh and analytics when modules changed, and a game save.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();

        if (mSelectedModule != null) {
            CommitChangeAndClear();
        }

        if (mCallerPageType == UIPage.MenuPageType.HangarShipMng)
        {
            Debug.Log("ModuleInstall => HangarShipMng");
            // set back to hangar
            mShip.transform.parent      = mSavedShipParent;
            mShip.gameObject.SetActive(mSavedShipActive);
            mShip.transform.localPosition = mSavedShipLocal;
            mShip.transform.localScale  = mSavedShipLocalScale;
            mShip.Drawer.SetInteriorVisible(false, true);
        
            Hangar.Current.SaveTeam(mShip.Team, mShip.Team.ReferenceGuid);
            Hangar.Current.Save();
        }
        else
        {        
            Debug.Log("ModuleInstall => MainMenu");
            var drawer      = mShip.Drawer;
            for (int i=0; i<mShipDrawer.Ladders.Count; ++i)
            {
                drawer.Ladders[i].SetActive(true);
            }
            
            for (int i=0; i<mShipDrawer.Doors.Count; ++i)
            {
                drawer.Doors[i].SetActive(true);
            }

            mShip.transform.parent      = mSavedShipParent;
            mShip.gameObject.SetActive(mSavedShipActive);
            mShip.transform.localPosition = mSavedShipLocal;
            mShip.transform.localScale  = mSavedShipLocalScale;
                    
            for (int i=0; i<mShip.Modules.Count; ++i)
            {
                if (mShip.Modules[i].RoomType == Room.ROOMTYPE_ENGINE)
                {
                    var e = mShip.Modules[i] as EngineModule;
                    e.RestoreFromTemporaryStopJetParticle();
                }
            }
        
            // The true argument includes inactive children. This matters because StepOpen
            // deactivated every gauge it found.
            var guageControllers = mShip.gameObject.GetComponentsInChildren<RoomGuageController>(true);

            for (int i = 0; i < guageControllers.Length; ++i)
            {
                guageControllers[i].gameObject.SetActive(true);
            }

            // Cleared after the last use of the ship on this path; the hangar path keeps the
            // reference.
            mShip          = null;
                
            // The battle ship is reloaded only when something was swapped, so that its rooms and
            // weapon cards match the new fit.
            if (mHasBeenReplaceModules)
            {
                Game.Current.MarkCachePlayerTeamLevelOutdate();

                Battle.Current.Team.Ship.ReloadShip();

                if (BattleUI.Current != null)
                {
                    BattleUI.Current.RefreshWeaponSkillCards();
                }

                for (int i=0; i<changeLogForAnalytic.Count; ++i)
                {
                    GoogleAnalyticManager.current.TrackEvent("Player", "Equip", changeLogForAnalytic[ i ], 1f);
                }
            }

            Game.Current.SaveData();

            if (mOnFinishInstallRewardedModule != null) {
                mOnFinishInstallRewardedModule.Invoke();
                mOnFinishInstallRewardedModule  = null;
            }
        }
    }

    /// <summary>
    /// Settles cargo for the room being left by comparing the entry now equipped with
    /// mCompareModuleData. Example: if A was fitted and the player snapped to B from cargo, B
    /// leaves cargo and A goes into it. Snapping to the empty choice only adds A, and filling an
    /// empty room with B only removes B. Nothing changes when the same item is still equipped. The
    /// scroller entries stay in place; SelectModule clears them through ClearEntry.
    /// </summary>
    private void CommitChangeAndClear()
    {
        var module = mAvailableModuleItemEntries[mEquippedIndex + 3].item;
        if (module != mCompareModuleData)
        {
            if (module != null)
            {
                Debug.Log("Remove " + module.Name + " from ship Cargo");
                mShip.Cargo.RemoveItemByName(module);
            }
            
            if (mCompareModuleData != null)
            {
                Debug.Log("Add " + mCompareModuleData.Name + " to ship Cargo");
                mShip.Cargo.AddItem(mCompareModuleData);
            }
            
            ReloadShipDetail();
        }

        mSelectedModule  = null;
    }

    /// <summary>
    /// Orders the entries in place by ascending MakeOrderingKeyFrom key, swapping whenever an
    /// earlier key is larger. An entry without an item gets int.MinValue and so moves ahead of
    /// every module. The sort runs over the whole list, including the leading padding, which is why
    /// SelectModule looks up the equipped entry again afterwards.
    /// </summary>
    private void DoSelectionSorting(List<ModuleItemEntry> itemEntries)
    {
        for (int i = 0; i < itemEntries.Count; i++)
        {
            for (int j = i + 1; j < itemEntries.Count; j++)
            {
                int x = int.MaxValue;
                int y = int.MaxValue;

                if (itemEntries[i].item != null)
                {
                    x = ModuleItemComparer.MakeOrderingKeyFrom(itemEntries[i].item);
                }
                else
                {
                    x = int.MinValue;
                }

                if (itemEntries[j].item != null)
                {
                    y = ModuleItemComparer.MakeOrderingKeyFrom(itemEntries[j].item);
                }
                else
                {
                    y = int.MinValue;
                }

                if (x > y)
                {
                    var z = itemEntries[i];
                    itemEntries[i] = itemEntries[j];
                    itemEntries[j] = z;
                }
            }
        }
    }

    /// selecting a room to install module eg. weapon room.
    private void SelectModule(Module module)
    {
        // Leaving one room for another commits the old room's cargo change before its entries go
        // back to the pool.
        if (mSelectedModule != null)
        {
            CommitChangeAndClear();
        }
        ClearEntry();
        
        mSelectedModule     = module;

        mLastSelectedModule = module;

        // An empty space lists items of the type it can become, so its substitute type is used for
        // filtering and for the detail panel.
        mSelectedRoomType   = mSelectedModule.RoomType;

        if (mSelectedRoomType == BellaRo.Room.ROOMTYPE_EMPTY)
        {
            mSelectedRoomType   = (mSelectedModule as EmptySpaceModule).SubtitueRoomType;
        }
        
        // Leading padding; the real choices start at index 3.
        for (int i=0; i<3; ++i)
        {
            var entry           = mPaddingEntries[i];
            entry.body.parent   = moduleEntryContainer;
            
            entry.gameObject.SetActive(true);
            mAvailableModuleItemEntries.Add(entry);
        }

        // Bridge and engine rooms never get an empty choice, so they must always hold a module.
        // Every other room gets an empty entry at slot 0, which pushes the fitted item to slot 1.
        if (module.RoomType != Settings.ROOM_BRIDGE && module.RoomType != BellaRo.Room.ROOMTYPE_ENGINE)
        {
            AddEntry(null);
        }

        if (module.RoomType != BellaRo.Room.ROOMTYPE_EMPTY)
        {
            // The fitted module is turned into a fresh ModuleItem from its current data, so it can
            // be shown and compared like the cargo items.
            var data            = BellaRo.ModuleData.CreateModuleData(module.RoomType);
            module.UpdateToModuleData(data);
            ModuleItem item = BellaRo.ModuleItem.CreateFromModuleData(module.RoomType, data, 0);
            item.RedemptionPrice = module.RedemptionPrice;

            AddEntry(item);

            mEquippedIndex      = (module.RoomType == Settings.ROOM_BRIDGE || module.RoomType == BellaRo.Room.ROOMTYPE_ENGINE) ? 0 : 1;
        }
        else
        {
            mEquippedIndex      = 0;
        }

        // Adds every cargo item of family 1 whose module type matches the room. These are the
        // alternatives the player can swap in.
        for (int i=0; i<mShip.Cargo.GetNumberOfTotalItems(); ++i)
        {
            var item        = mShip.Cargo.GetItemAt(i);
            if (item.GetItemFamily() == 1)
            {
                var moduleItem  = item as ModuleItem;
                if (moduleItem.GetModuleType() == mSelectedRoomType)
                {
                    AddEntry(moduleItem);
                }
            }
        }

        // Captured before sorting, while the index still points at the fitted item, or at the
        // empty choice for an empty room.
        mCompareModuleData      = mAvailableModuleItemEntries[mEquippedIndex + 3].item;
        
        DoSelectionSorting(mAvailableModuleItemEntries);

        // Searches from the end down to index 3 for the remembered item and rewrites
        // mEquippedIndex to its sorted position. When the remembered item is null, the last
        // item-less entry found from the end is used.
        for (int i=mAvailableModuleItemEntries.Count - 1; i>2; --i)
        {
            if (mCompareModuleData == mAvailableModuleItemEntries[i].item)
            {
                mEquippedIndex      = i-3;
                break;
            }
        }
        
        if (mAvailableModuleItemEntries[mEquippedIndex + 3] != null
            && mAvailableModuleItemEntries[mEquippedIndex + 3].item != null)
        {
            mAvailableModuleItemEntries[mEquippedIndex + 3].PlayEquipAnimation();
        }

        // Trailing padding, so that the scroll clamp in FrameUpdate can stop with the last real
        // choice centred.
        for (int i=0; i<3; ++i)
        {
            var entry           = mPaddingEntries[i+3];
            entry.transform.parent = moduleEntryContainer;
            
            entry.gameObject.SetActive(true);
            mAvailableModuleItemEntries.Add(entry);
        }

        // Each slot is 170 units wide, and the scroller moves left to reveal later slots. Example:
        // index 2 gives x = -340, which centres the equipped entry.
        mLastScrollerX          = mEquippedIndex * -170;
        scrollerTransform.localPosition = new Vector3(mLastScrollerX, 4, 0);
        
        ManageEntry();

        mModuleDetail.SetModuleItem(mCompareModuleData, mCompareModuleData, mSelectedRoomType);

        // Cancels any running show, hide, snap or compare animation before the scroller slides in
        // again.
        StopAllCoroutines();
        StartCoroutine(ShowModuleScroller());
    }

    // for tutorial
    public Transform Tutorial_GetEmptyModuleEntryTransform() {
        // Returns the first entry after the leading padding.
        return mAvailableModuleItemEntries[3].transform;
    }

    public Transform Tutorial_GetFirstModuleEntryTransform() {
        return mAvailableModuleItemEntries[4].transform;
    }

    public bool Tutorial_ModuleChanged() {
        // True while the equipped entry differs from the one fitted when the room was opened; this
        // is the same test CommitChangeAndClear uses.
        return (mCompareModuleData != mAvailableModuleItemEntries[mEquippedIndex + 3].item);
    }
    
    /// <summary>
    /// Commits the room's cargo change and slides the scroller away. The entries are not cleared
    /// here; the next SelectModule pools them.
    /// </summary>
    private void UnselectModule()
    {
        CommitChangeAndClear();
        StopAllCoroutines();
        StartCoroutine(HideModuleScroller());
    }

    /// <summary>
    /// Slides the scroller up from its hidden offset, fades it and the cursor in, and shrinks and
    /// raises the ship camera view. Each frame t grows by deltaTime times acc while acc falls from
    /// 3, so after s seconds t is about 3s - s²/2 and it reaches 1 after roughly 0.35 s. The module
    /// name fades in only over the second half, from t 0.5 to 1.
    /// </summary>
    private System.Collections.IEnumerator ShowModuleScroller()
    {
        moduleEntryContainer.gameObject.SetActive(true);

        SystemAudio.Instance.UISwitchSide();

        float aspect        = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
        float t             = 0;
        float acc           = 3.0f;
        
        pointy.localRotation = Quaternion.identity;

        float oriCamSize            = shipCamera.orthographicSize;
        
        Rect oriCam                 = shipCamera.rect;
        shipName.alpha              = 0.0f;
        moduleName.alpha            = 0.0f;
        // A bottom anchor of 0 is treated as not yet placed and replaced by -128, the hidden
        // offset that HideModuleScroller slides to.
        float oriY                  = scrollerParent.bottomAnchor.absolute == 0 ? -128 : scrollerParent.bottomAnchor.absolute;
        while (t < 1.0f)
        {
            acc             -= UnityEngine.Time.deltaTime;
            t               += UnityEngine.Time.deltaTime * acc;
            float y = Mathf.Lerp(oriY, 0.0f, t);
            scrollerParent.bottomAnchor.Set(0, y);
            // The top anchor follows the bottom with a fixed 144 offset, so the panel keeps its
            // height while it moves.
            scrollerParent.topAnchor.Set(0.5f, -144 + y);
            scrollerPanel.alpha     = t;
            cursorSprite.alpha      = t;
            cursorTransform.localScale = Vector3.one * Mathf.Lerp(1.5f, 1.0f, t);
            moduleName.alpha        = t > 0.5f ? (t-0.5f) * 2 : 0;
            
            float camY      = Mathf.Lerp(oriCam.y, 0.3f, t);
            float camH      = Mathf.Lerp(oriCam.height, 0.51f, t);
            shipCamera.rect = new Rect(0.026f, camY, 0.948f, camH);
            
            shipCamera.orthographicSize = Mathf.Lerp(oriCamSize, 2.8f, t);

            yield return null;
        }
        
        // The pointer is flipped and the scroller becomes draggable only once the slide has
        // finished.
        pointy.localRotation    = Quaternion.Euler(0, 0, 180);
        scrollerCollider.enabled= true;
    }    

    /// <summary>
    /// Reverse of ShowModuleScroller with the same easing. It disables dragging first, slides the
    /// panel back to -128, and restores the camera to the layout set in StepOpen. At the end it
    /// deactivates the entry container.
    /// </summary>
    private System.Collections.IEnumerator HideModuleScroller()
    {
        float aspect        = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
        scrollerCollider.enabled= false;
        
        float t             = 0;
        float acc           = 3.0f;
        
        shipName.alpha      = 0.0f;
        moduleName.alpha    = 0.0f;
        // Stats are reloaded before the ship name fades back in, so the panel shows the committed
        // fit.
        ReloadShipDetail();
        Rect oriCam         = shipCamera.rect;
        float oriCamSize    = shipCamera.orthographicSize;
        float oriY          = scrollerParent.bottomAnchor.absolute;
        SystemAudio.Instance.UISwitchSide();
        while (t < 1.0f)
        {
            acc             -= UnityEngine.Time.deltaTime;
            t               += UnityEngine.Time.deltaTime * acc;
            float y         = Mathf.Lerp(oriY, -128.0f, t);
            scrollerParent.bottomAnchor.Set(0, y);
            scrollerParent.topAnchor.Set(0.5f, -144 + y);
            scrollerPanel.alpha     = 1-t;
            cursorSprite.alpha  = 1-t;
            shipName.alpha = t > 0.5f ? (t - 0.5f) * 2 : 0;
            float camY = Mathf.Lerp(oriCam.y, 0.14f, t);
            float camH = Mathf.Lerp(oriCam.height, 0.67f, t);
            shipCamera.rect = new Rect(0.026f, camY, 0.948f, camH);

            shipCamera.orthographicSize = Mathf.Lerp(oriCamSize, 3.8f, t);
            yield return null;
        }
        pointy.localRotation = Quaternion.identity;
        moduleEntryContainer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns an entry for a cargo item, or for the empty choice when given null. It reuses a
    /// pooled entry with the same name key when one exists, appends the entry to the scroller list
    /// and starts it in its hidden state.
    /// </summary>
    private ModuleItemEntry AddEntry(ModuleItem moduleItem)
    {
        ModuleItemEntry entity;
        string queueKey = moduleItem == null ? string.Empty : moduleItem.Name;
        if (!mModuleEntryPool.ContainsKey(queueKey))
        {
            mModuleEntryPool[ queueKey ] = new Queue<ModuleItemEntry>();
        }
        // Pooled entries skip the sprite sizing below but take the new item reference.
        if (mModuleEntryPool[ queueKey ].Count > 0)
        {
            entity = mModuleEntryPool[ queueKey ].Dequeue();
            entity.item = moduleItem;
            entity.transform.parent = moduleEntryContainer;
            entity.slotSprite.spriteName = "module_item";
            entity.gameObject.SetActive(true);
        }
        else
        {
            GameObject prefab       = GameObject.Instantiate(moduleEntryPrefab) as GameObject;
            Transform t             = prefab.transform;
            t.parent                = moduleEntryContainer;
            entity = prefab.GetComponent<ModuleItemEntry>();
            
            if (moduleItem != null)
            {
                entity.moduleSprite.spriteName = moduleItem.GetThumbnailSpriteName();
            }
            else
            {
                entity.moduleSprite.spriteName = "empty_module";
            }
            entity.moduleSprite.MakePixelPerfect();

            if (moduleItem != null)
            {
                if (moduleItem.GetModuleType() == Room.ROOMTYPE_WEAPON)
                {
                    // Weapon thumbnails are shown at 60% of their pixel-perfect size; for example,
                    // 200x100 becomes 120x60.
                    entity.moduleSprite.width = Mathf.FloorToInt(0.6f * entity.moduleSprite.width);
                    entity.moduleSprite.height = Mathf.FloorToInt(0.6f * entity.moduleSprite.height);
                }
                else
                {
                    entity.moduleSprite.MakePixelPerfect();
                    // Other thumbnails are fitted into 55% of their pixel size, capped at 75 per
                    // side. Example: 160x80 gives a 75 by 44 box.
                    float oriWidth = Mathf.Floor(0.55f * entity.moduleSprite.width);
                    float oriHeight = Mathf.Floor(0.55f * entity.moduleSprite.height);
                    Utility.ResizeUISpriteToFitSize(entity.moduleSprite, Mathf.Min(oriWidth, 75), Mathf.Min(oriHeight, 75));
                }
            }
            entity.item                     = moduleItem;
        }

        if (moduleItem != null)
        {
            // A rarity above 2 turns on the particle, tinted with the rarity color but keeping the
            // particle's own alpha. The empty choice leaves the particle as that entry last had
            // it.
            if (moduleItem.Data.Rarity > 2)
            {
                entity.particle.gameObject.SetActive(true);
                var c           = moduleItem.RarityColor;
                c.a             = entity.particle.startColor.a;
                entity.particle.startColor = c;
            }
            else
                entity.particle.gameObject.SetActive(false);
        }
        
        // Every entry starts hidden; SelectModule later plays the equip animation on the equipped
        // one.
        entity.PlayHideAnimation();

        mAvailableModuleItemEntries.Add(entity);
        return entity;
    }

    /// <summary>
    /// Empties the scroller. Padding entries are removed and hidden, and every other entry is
    /// queued back into the pool under its name, or string.Empty for the empty choice. The pool key
    /// exists because AddEntry created it when the entry was made.
    /// </summary>
    private void ClearEntry()
    {
        // Unparents every entry from the container at once. AddEntry and SelectModule reparent
        // entries when they reuse them.
        moduleEntryContainer.DetachChildren();
        for (int i=0; i<6; ++i)
        {
            var entry       = mPaddingEntries[i];
            mAvailableModuleItemEntries.Remove(entry);
            entry.gameObject.SetActive(false);
        }
        
        for (int i=mAvailableModuleItemEntries.Count - 1; i>=0; --i)
        {
            var entry       = mAvailableModuleItemEntries[i];
            if (entry.item == null)
            {
                mModuleEntryPool[ string.Empty ].Enqueue( entry );
            }
            else
            {
                mModuleEntryPool[ entry.item.Name ].Enqueue( entry );
            }
            entry.gameObject.SetActive(false);
        }
        mAvailableModuleItemEntries.Clear();
    }

    /// <summary>
    /// Shows the ship's base stats and, next to them, the difference between each effective value
    /// and its base. The crew and cargo baselines already include barrack and cargo module bonuses.
    /// Example: BaseCargoSize 10 plus a cargo module worth 5 gives 15, so a CargoSize of 18 shows
    /// +3. Shield and evasion never show a bonus.
    /// </summary>
    private void ReloadShipDetail()
    {
        mShip.ReloadBonus();
        shipName.text                   = mShip.ShipName;
    
        int baseCrewSlot                = mShip.BaseCrewSlot;
        int baseCargoSize               = mShip.BaseCargoSize;
        for(int i = mShip.Modules.Count - 1; i >= 0; --i)
        {
            if(mShip.Modules[i].RoomType == Room.ROOMTYPE_BARRACK)
            {
                baseCrewSlot            += (mShip.Modules[i] as BarrackModule).CrewBonusSlot;
            }
            else if(mShip.Modules[i].RoomType == Room.ROOMTYPE_CARGO)
            {
                baseCargoSize           += (mShip.Modules[i] as CargoModule).CargoSizeBonus;
            }
        }
        
        shipHull.text                   = mShip.BaseHealth.ToString();
        shipShield.text                 = mShip.Shield.ToString();
        shipEvasion.text                = mShip.GetPossibleMaxEvasion().ToString();
        shipMissiles.text               = mShip.BaseMagazineSize.ToString();
        shipCrew.text                   = baseCrewSlot.ToString();
        shipCargo.text                  = baseCargoSize.ToString();

        if (mShip.Health == mShip.BaseHealth)
        {
            shipHullBonus.text          = string.Empty;
        }
        else
        {
            // Each bonus label is placed half of its value label's width to the right and 4 units
            // lower.
            shipHullBonus.transform.localPosition   = new Vector3(shipHull.width/2, -4, 0);
            shipHullBonus.text          = "+"+(mShip.Health - mShip.BaseHealth);
        }
        shipShieldBonus.text            = string.Empty;
        shipEvasionBonus.text           = string.Empty;
    
        if (mShip.MagazineSize == mShip.BaseMagazineSize)
        {
            shipMissilesBonus.text      = string.Empty;
        }
        else
        {
            shipMissilesBonus.transform.localPosition   = new Vector3(shipMissiles.width/2, -4, 0);
            shipMissilesBonus.text      = "+"+(mShip.MagazineSize - mShip.BaseMagazineSize);
        }

        if (mShip.CrewSlot == baseCrewSlot)
        {
            shipCrewBonus.text          = string.Empty;
        }
        else
        {
            shipCrewBonus.transform.localPosition   = new Vector3(shipCrew.width/2, -4, 0);
            shipCrewBonus.text          = "+"+(mShip.CrewSlot - baseCrewSlot);
        }

        if (mShip.CargoSize == baseCargoSize)
        {
            shipCargoBonus.text         = string.Empty;
        }
        else
        {
            shipCargoBonus.transform.localPosition  = new Vector3(shipCargo.width/2, -4, 0);
            shipCargoBonus.text         = "+"+(mShip.CargoSize - baseCargoSize);
        }
    }
    
    /// <summary>
    /// Gives the detail panel the equipped item as the baseline and the entry under the cursor as
    /// the candidate. When both are the same slot, the equipped item is passed twice and no select
    /// sound plays.
    /// </summary>
    private void ShowCompareModule(int newIndex)
    {
        if (newIndex != mEquippedIndex)
        {
            mModuleDetail.SetModuleItem(mAvailableModuleItemEntries[mEquippedIndex + 3].item, mAvailableModuleItemEntries[newIndex + 3].item, mSelectedRoomType);
            SystemAudio.Instance.UISelect();
        }
        else
        {
            mModuleDetail.SetModuleItem(mAvailableModuleItemEntries[mEquippedIndex + 3].item, mAvailableModuleItemEntries[mEquippedIndex + 3].item, mSelectedRoomType);
        }
    }
    
    /// <summary>
    /// Applies the entry at newIndex to the ship at once, in one of three ways. An empty space is
    /// replaced by a new room of its substitute type, built from the item's data. Choosing the
    /// empty entry in a fitted room replaces that room with an empty-space room. Otherwise the
    /// existing room takes the item's data in place. Cargo is not touched here; afterwards the
    /// method decides whether the change may be left.
    /// </summary>
    private void ChangeEquippedModule(int newIndex)
    {
        if(mAvailableModuleItemEntries[mEquippedIndex + 3].item != null)
        {
            mAvailableModuleItemEntries[mEquippedIndex + 3].PlayHideAnimation();
        }
        
        mEquippedIndex          = newIndex;
        var e                   = mAvailableModuleItemEntries[newIndex + 3];
        GameObject source       = null;
        
        if (mSelectedModule.RoomType == Room.ROOMTYPE_EMPTY)
        {
            EmptySpaceModule emptySpaceModule   = mSelectedModule as EmptySpaceModule;
            
            // change from empty room to module room
            var t               = mSelectedModule.transform;
            
            var p               = ShipDrawer.GetRoomPrefab(emptySpaceModule.SubtitueRoomType, 1);
            
            // ignoring rotation attribute... currently it is always identity
            source              = GameObject.Instantiate(p,
                                                            t.position,
                                                            Quaternion.identity) as GameObject;
                                                            
            Module roomModule   = source.GetComponent<Module>();
            roomModule.CopyFromModuleData(e.item.Data);
            
                                                            
            roomModule.UpdateToSelfModuleData () ;
            roomModule.UpdateModuleAppearance () ;
            
            // The old room is destroyed and the reference switched only when ReplaceModule reports
            // success.
            bool replaceResult  = mShip.ReplaceModule(
                                                        mSelectedModule, 
                                                        roomModule);  
            
            if (replaceResult)
            {
                // The log keeps one line per change: the outgoing name is dropped before the
                // incoming module's ItemName is added.
                if(changeLogForAnalytic.Contains("Empty-"+Room.GetRoomTypeAsString(mSelectedModule.RoomType)))
                {
                    changeLogForAnalytic.Remove("Empty-"+Room.GetRoomTypeAsString(mSelectedModule.RoomType));
                }
                changeLogForAnalytic.Add(roomModule.ItemName); 

                source.SetActive(true);
                // Takes over the old object's name, so the room keeps its scene name.
                source.name = mSelectedModule.name;
                
                GameObject.Destroy(mSelectedModule.gameObject);

                mSelectedModule             = roomModule;

                RoomGuageController gauge   = RoomGuageController.Create();
                gauge.Watch( mSelectedModule.Room );

                // Stops the recoil loop on the new weapon room, as StepOpen did for the rooms that
                // were already fitted.
                if (mSelectedModule.RoomType == Room.ROOMTYPE_WEAPON)
                {
                    var module = mSelectedModule as WeaponModule;
                    WeaponController weaponController = module.WeaponController;
                    
                    // turn off infinite recoil animation.
                    weaponController.SetActivateImmediately(false);
                }

                mHasBeenReplaceModules       = true;

                if (e.item != null)
                {
                    e.PlayEquipAnimation();
                    PlayCursorAnimation();
                    Debug.Log("ChangeEquipModule");
                }
            }
        }
        else if(e.item == null)
        {
            var t               = mSelectedModule.transform;
            var p               = ShipDrawer.GetRoomPrefab(Room.ROOMTYPE_EMPTY, mSelectedModule.RoomType);
            source              = GameObject.Instantiate(p,
                                                            t.position,
                                                            Quaternion.identity) as GameObject;

            Module roomModule   = source.GetComponent<Module>();
            
            bool replaceResult  = mShip.ReplaceModule(
                                                        mSelectedModule, 
                                                        roomModule);
            
            if (replaceResult)
            {
                if(changeLogForAnalytic.Contains(mSelectedModule.ItemName))
                {
                    changeLogForAnalytic.Remove(mSelectedModule.ItemName);
                }
                changeLogForAnalytic.Add(roomModule.ItemName); 

                source.SetActive(true);
                
                // Named after the room type it replaced, using the same "Empty-" prefix as the
                // analytics log.
                source.name         = "Empty-"+Room.GetRoomTypeAsString(mSelectedModule.RoomType);
                
                GameObject.Destroy(mSelectedModule.gameObject);
                
                mSelectedModule     = roomModule;

                RoomGuageController gauge   = RoomGuageController.Create();
                gauge.Watch( mSelectedModule.Room );

                mHasBeenReplaceModules = true;
            }
        }
        else
        {
            if (changeLogForAnalytic == null)
            {
                changeLogForAnalytic = new List<string>();
            }

            if(changeLogForAnalytic.Contains(mSelectedModule.ItemName))
            {
                changeLogForAnalytic.Remove(mSelectedModule.ItemName);
            }
            changeLogForAnalytic.Add("Empty-"+Room.GetRoomTypeAsString(mSelectedModule.RoomType)); 

            e.item.Data.ItemName = e.item.Name;
            mSelectedModule.CopyFromModuleData(e.item.Data);
            mSelectedModule.UpdateToSelfModuleData () ;
            mSelectedModule.UpdateModuleAppearance () ;
            
            mHasBeenReplaceModules      = true;
            
            e.PlayEquipAnimation();
            PlayCursorAnimation();
            Debug.Log("ChangeEquipModule2");
        }
        
        SystemAudio.Instance.UIEquipped(0);        
        // The allowance is recomputed on every snap, so snapping back to an acceptable choice
        // lifts the block.
        mChangingModuleAllowance = ALLOW;
        if(mSelectedRoomType == Settings.ROOM_PRISON)
        {
            // prisoner
        }
        else if(mSelectedRoomType == Settings.ROOM_VIP)
        {
            // VIP
        }
        else if(mSelectedRoomType == Room.ROOMTYPE_CARGO)
        {
            // Projected cargo size is the current size minus the original module's bonus plus the
            // new one's; a cast that yields null counts as 0. Example: size 20, original bonus 5
            // and new bonus 0 give 15, so 18 stored items block the change.
            var module = mSelectedModule as CargoModule;
            if(mShip.Cargo.GetSize() - (mCompareModuleData == null ? 0 : (mCompareModuleData.Data as CargoModuleData).CargoSizeBonus) + (module == null ? 0 : module.CargoSizeBonus) < mShip.Cargo.GetNumberOfTotalItems())
            {
                mChangingModuleAllowance = ITEM_EXCEED_CARGO_SIZE;
            }
        }
        else if(mSelectedRoomType == Room.ROOMTYPE_BARRACK)
        {
            // The same projection for crew slots, checked against the crew on board. Example: 6
            // slots with an original bonus of 2 and none now gives 4, which blocks the change with
            // 5 crew aboard.
            var module = mSelectedModule as BarrackModule;
            if(mShip.CrewSlot - (mCompareModuleData == null ? 0 : (mCompareModuleData.Data as BarrackModuleData).CrewBonusSlot) + (module == null ? 0 : module.CrewBonusSlot) < mShip.Team.CrewsOnBoard.Count)
            {
                mChangingModuleAllowance = CREW_EXCEED_CREW_SLOT;
            }
        }
        // Removing a fitted module sends the original item back to cargo on commit, and that needs
        // a free slot.
        if(e.item == null && mCompareModuleData != null && mShip.Cargo.GetNumberOfAvailableSlots() == 0)
        {
            mChangingModuleAllowance = ITEM_EXCEED_CARGO_SIZE;
        }
    }

    private void PlayCursorAnimation()
    {
        // Restarts the cursor and background tweens from the beginning, so each equip replays
        // them.
        EquipCursor.ResetToBeginning();
        EquipCursor.PlayForward();
        EquipBGScale.ResetToBeginning();
        EquipBGScale.PlayForward();
        EquipBGAlpha.ResetToBeginning();
        EquipBGAlpha.PlayForward();
    }

    /// <summary>
    /// Lays out the visible entries around the centre slot from the scroller's x. ind is the slot
    /// just passed, and x is the remainder in (-170, 0]. Each slot's size is 60 times its scale,
    /// and neighbours are spaced by a 50-unit gap plus both sizes. Each entry's scale is 1 -
    /// |offset + slot × 0.1|.
    /// </summary>
    private void ManageEntry()
    {
        // The int cast applies to the Max result before the division. Example: x = -255 gives
        // 255/170 = 1, a remainder x of -85 and an offset of -0.05.
        int ind                 = (int)Mathf.Max(0, -scrollerTransform.localPosition.x)/170;
        float x                 = scrollerTransform.localPosition.x + ind*170;
        float offset            = (x/170 * 0.10f);
        Dictionary<int, float> d= new Dictionary<int, float>(9);
        
        // When |x| is 60 or more, the C# remainder keeps the sign, so -85 % 60 = -25. That gives
        // d[0] = -25 + (-60 × 0.95) = -82, with szdiff 57.
        float posdiff           = Mathf.Abs(x) < 60 ? 0 : x%60;
        float szdiff            = (1-Mathf.Abs(offset))*60;
        
        d[ 0 ]                  = posdiff + (x-posdiff)*(1-Mathf.Abs(offset));
        posdiff                 = d[ 0 ];
        
        
        // Slots to the left step back by 50 plus the previous size plus their own size. In the
        // example, d[-1] = -82 - (50 + 57 + 51) = -240.
        for (int i=-1; i>-5; --i)
        {
            float cursz         = 60 * (1-Mathf.Abs(offset + (i*0.1f)));
            posdiff            -= 50 + szdiff + cursz;
            szdiff              = cursz;
            d[ i ]              = posdiff;
        }
        
        posdiff                 = d[ 0 ];
        szdiff                  = (1-Mathf.Abs(offset))*60;
        // Slots to the right step forward the same way. In the example, d[1] = -82 + 50 + 57 + 57
        // = 82.
        for (int i=1; i<5; ++i)
        {
            float cursz         = 60 * (1-Mathf.Abs(offset + (i*0.1f)));
            posdiff            += 50 + szdiff + cursz;
            szdiff              = cursz;
            d[ i ]              = posdiff;
        }
        
        for (int i=mAvailableModuleItemEntries.Count-1; i>=0; --i)
        {
            // actind is the entry's slot relative to ind after skipping the three leading padding
            // entries. Entries more than four slots away are hidden, so at most nine are shown.
            int actind          = (i-ind-3);
            if (Mathf.Abs(actind) > 4)
            {
                mAvailableModuleItemEntries[i].gameObject.SetActive( false );
                continue;
            }
            
            mAvailableModuleItemEntries[i].gameObject.SetActive( true );
            var t                          = mAvailableModuleItemEntries[i].body;
            t.localPosition     = new Vector3(d[ actind ], 0, 0);
            float scale         = 1-Mathf.Abs(offset + (actind*0.1f));
            t.localScale        = Vector3.one * scale;
        }

        scrollerCollider.center = new Vector3(-scrollerTransform.localPosition.x, 0, 0);
    }

    /// <summary>
    /// A new drag cancels any unfinished snap and restarts the live comparison. The enlarge handle
    /// is overwritten, and Snap later stops the latest enlarge.
    /// </summary>
    private void OnStartScroll()
    {
        if (mSnapCoroutine != null)
        {
            StopCoroutine(mSnapCoroutine);
            mSnapCoroutine      = null;
        }

        if (mCompareCoroutine != null)
        {
            StopCoroutine(mCompareCoroutine);
            mCompareCoroutine   = null;
        }
        
        mEnlargeCoroutine       = StartCoroutine(EnlargeCursor());
        mCompareCoroutine       = StartCoroutine(Compare());
    }

    /// <summary>
    /// Releasing the drag starts the snap, which picks and equips a slot, and ends the live
    /// comparison.
    /// </summary>
    private void OnStopScroll()
    {
        mSnapCoroutine          = StartCoroutine(Snap());

        if (mCompareCoroutine != null)
        {
            StopCoroutine(mCompareCoroutine);
            mCompareCoroutine   = null;
        }
    }

    /// <summary>
    /// Grows the cursor from its current scale to 1.1 over about 0.1 s, since t gains ten times
    /// deltaTime per frame.
    /// </summary>
    private System.Collections.IEnumerator EnlargeCursor()
    {
        float s             = cursorTransform.localScale.x;
        float t             = 0;
        while (t < 1.0f)
        {
            t               += UnityEngine.Time.deltaTime * 10.0f;
            float scale     = Mathf.Lerp(s, 1.1f, t);
            cursorTransform.localScale = Vector3.one * scale;
            yield return null;
        }
    }

    /// <summary>
    /// Picks the nearest slot, equips it at once if it changed, then eases the scroller there while
    /// returning the cursor to scale 1.
    /// </summary>
    private System.Collections.IEnumerator Snap()
    {
        if (mEnlargeCoroutine != null)
        {
            StopCoroutine(mEnlargeCoroutine);
            mEnlargeCoroutine   = null;
        }
    
        // Adding 85, half a slot, rounds to the nearest slot. Example: x = -255 gives 340/170 = 2,
        // while x = -250 gives 1.
        int closest             = (int)Mathf.Max(0, -scrollerTransform.localPosition.x + 85)/170;        
                                
        if (closest != mEquippedIndex)
        {
            ChangeEquippedModule(closest);
        }
        float target            = -closest * 170;
        
        float x                 = scrollerTransform.localPosition.x;
        float offset            = Mathf.Abs(target - x);
        
        float t                 = 0;
        float acc               = 3.0f;
        
        float s                 = cursorTransform.localScale.x;
        while (t < 1.0f)
        {
            acc                 -= UnityEngine.Time.deltaTime * 2.0f;
            // The time taken grows with distance, since t rises by 200/offset times acc per second
            // while acc falls from 3. A one-slot move of 170 units reaches t = 1 after about 0.32
            // s. With an offset of 0 the step is infinite, so the loop ends after one frame at the
            // target.
            t                   += (200/offset) * UnityEngine.Time.deltaTime * acc;
            scrollerTransform.localPosition = new Vector3(Mathf.Lerp(x, target, t), 4, 0);
            
            float scale         = Mathf.Lerp(s, 1.0f, t);
            cursorTransform.localScale = Vector3.one * scale;
            
            yield return null;
        }
    }

    /// <summary>
    /// While dragging, updates the detail panel each time the nearest slot changes; previousIndex
    /// starts at -10 so the first frame always updates. The loop ends only when OnStopScroll,
    /// OnStartScroll or StopAllCoroutines stops it.
    /// </summary>
    private System.Collections.IEnumerator Compare()
    {
        int previousIndex       = -10;
        float t                 = 0;

        while (t < 1.0f)
        {
            int closest             = (int)Mathf.Max(0, -scrollerTransform.localPosition.x + 85)/170;        
                                    
            if (previousIndex != closest)
            {
                ShowCompareModule(closest);
                previousIndex = closest;
            }
            
            yield return null;
        }
    }
    
    /// <summary>
    /// Explains the active block in an error dialog. In the cargo-full case for a non-cargo room it
    /// names the room, using the substitute type for an empty space.
    /// </summary>
    private void DisplayNotAllowChange()
    {
        string message = string.Empty;
        if(mChangingModuleAllowance == CREW_EXCEED_CREW_SLOT)
        {
            message = "Cannot unequip [00ffff]Barrack[-] module at the moment.\nThe number of crew reaches the maximum.";
        }
        else if(mChangingModuleAllowance == ITEM_EXCEED_CARGO_SIZE)
        {
            if(mSelectedModule.RoomType == Room.ROOMTYPE_CARGO)
            {
                message = "Cannot unequip [00ffff]Cargo[-] module.\nThe number of items will exceed cargo limitation.";
            }
            else
            {
                string roomName = string.Empty;
                
                if (mSelectedModule.RoomType == Room.ROOMTYPE_EMPTY)
                {
                    roomName = Room.GetRoomTypeAsString( (mSelectedModule as EmptySpaceModule).SubtitueRoomType );
                }
                else
                {
                    roomName = Room.GetRoomTypeAsString( mSelectedModule.RoomType );
                }
                message = string.Format("Cannot unequip [00ffff]{0}[-] module. Your cargo is full.", roomName);
            }
        }
        else if(mChangingModuleAllowance == PRISONER_IN_ROOM)
        {
            message = "Cannot unequip [00ffff]Prison[-] module.\nThe prisoner is still in the room";
        }
        else if(mChangingModuleAllowance == VIP_IN_ROOM)
        {
            message = "Cannot unequip [00ffff]VIP[-] module.\nThe VIP is still in the room";
        }
        ConfirmDialogUI.Instance.Show(message, ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
    }

    /// <summary>
    /// When a tap is released, maps the screen point onto the ship and then selects a room, reopens
    /// the last one or closes the current one. Every frame while a room is open, it also clamps the
    /// scroller and lays the entries out again if the scroller moved.
    /// </summary>
    public override void FrameUpdate(float deltaTime)
    {
        base.FrameUpdate(deltaTime);
        
        if (InputWrapper.GetMouseButtonUp( 0, ReceiveInputLayer ))
        {
            var ray             = shipCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);
            // Takes the point at distance -origin.z along the ray, which lies on the z = 0 plane
            // when the ray runs along +z.
            var p               = ray.GetPoint (-ray.origin.z);
            
            Block block         = mShip.FindBlock( mShip.WorldToShipPosition( p ) );
            if (block != null && block.RoomType != Settings.ROOM_NONE)
            {
                // Tapping the open room again does nothing, and another room is refused while the
                // allowance blocks it.
                if (mSelectedModule == null || block.Module != mSelectedModule)
                {
                    if (mChangingModuleAllowance != ALLOW)
                    {
                        DisplayNotAllowChange();            
                    }
                    else
                    {
                        SystemAudio.Instance.UISelect();
                        HighlightBlock(block, true);

                        SelectModule(block.Room.Module);
                    }
                }
            }
            else if (mSelectedModule == null)
            {
                // With nothing open, a tap outside any room in the bottom 15% of the screen
                // reopens the last room.
                if (UnityEngine.Input.mousePosition.y < Screen.height * 0.15f)
                {
                    HighlightBlock(mLastSelectedModule.Room.Blocks[0], true);
                    SelectModule(mLastSelectedModule);
                }
            }
            else
            {
                // With a room open, only taps outside rooms in the part of the screen above 30% of
                // its height close it.
                if (UnityEngine.Input.mousePosition.y > Screen.height * 0.3f)
                {
                    if (mChangingModuleAllowance != ALLOW)
                    {
                        DisplayNotAllowChange();            
                    }
                    else
                    {
                        UnselectModule();
                        HighlightBlock(null, true);
                    }
                }
            }            
        }

        if (mSelectedModule != null) {
            // Clamps x to the range from -170 × (Count - 7) to 0, which spans the first to the
            // last real choice because Count includes the six padding entries. Example: four
            // choices make Count 10 and the limit -510, the fourth slot.
            if (scrollerTransform.localPosition.x > 0f) {
                scrollerTransform.localPosition = new Vector3(0f, 4f, 0f);
            }
            
            float minX = -170 * (mAvailableModuleItemEntries.Count - 7);
            
            if (scrollerTransform.localPosition.x < minX) {
                scrollerTransform.localPosition = new Vector3(minX, 4f, 0f);
            }
        
            if (mLastScrollerX != scrollerTransform.localPosition.x) {
                ManageEntry();
            }
            mLastScrollerX      = scrollerTransform.localPosition.x;
        }
    }

    /// <summary>
    /// Destroys the highlight overlay; HighlightBlock recreates it the next time it is needed.
    /// </summary>
    private void OnDisable()
    {
        if (mBlockHighlightController != null) {
            GameObject.Destroy(mBlockHighlightController.gameObject);
            mBlockHighlightController   = null;
        }
    }

    /// <summary>
    /// Replaces the menu's back action. A blocked change shows the error instead; otherwise the
    /// default back behaviour is restored before navigating back, so later back presses are no
    /// longer routed here.
    /// </summary>
    private System.Collections.IEnumerator OverriddenNavigateBackHandler(bool isAllowBack)
    {
        if (mChangingModuleAllowance != ALLOW)
        {
            DisplayNotAllowChange();            
        }
        else
        {
            InGameMenuController.Current.ResetToDefaultNavigationBackBehavior();
            InGameMenuController.Current.Back(null);
        }
        yield return null;
    }

    /// <summary>
    /// Loads the highlight prefab from Resources on first use and sets ShowTime to float.MaxValue,
    /// so the highlight has no practical time limit. Passing a null block hides the highlight.
    /// </summary>
    private void HighlightBlock(Block block, bool highlightAsModuleEnable)
    {
        if (mBlockHighlightController == null){
            var prefab                  = Resources.Load("Prefab/Room/BlockHighlightController") as GameObject;
            GameObject obj              = GameObject.Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject;
            mBlockHighlightController   = obj.GetComponent<BlockHighlightController>();
            mBlockHighlightController.ShowTime  = float.MaxValue;
        }

        if (block != null) {
            mBlockHighlightController.Show(block, highlightAsModuleEnable);
        }
        else {
            mBlockHighlightController.Hide();
        }
    }
}
