/*
 * Runs the module installation screen: it borrows a ship object, parents it under ShipContainer,
 * frames it with ShipCamera, and lets the player click a room to zoom in, browse matching module
 * items from the ship's cargo in a sliding thumbnail strip, and equip or unequip them. A click in
 * FrameUpdate picks a module and calls SwitchToModuleView, which rebuilds mAvailableModuleItems
 * and hands the list to the ItemListSlideController. The slider's index events then drive the
 * equip buttons and the ModuleDetailPanelController comparison. UpdateSwitchViewMode animates
 * every camera and transparency change and sets mIsUpdatingSwitchView, which blocks new switches
 * until it ends. Equipping and unequipping move items between cargo and the ship and may replace
 * module GameObjects, and OnClose puts the ship back where it was found and saves.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BellaRo.Utilities;

public class ModuleInstallUIPage : UIPage
{
    /// <summary>
    /// Reason codes held in mNotAllowUnEquipReason. ReloadAvailableModuleItems picks one whenever
    /// it forbids unequipping, and BttnUnequip_OnClicked maps it to the error text. Zero means no
    /// specific reason, which is also the value kept for empty-space slots.
    /// </summary>
    private const int NOT_ALLOW_UNEQUIP_REASON_NONE                     = 0;
    private const int NOT_ALLOW_UNEQUIP_REASON_ITEM_EXCEED_CARGO_SIZE   = 1;
    private const int NOT_ALLOW_UNEQUIP_REASON_CREW_EXCEED_CREW_SLOT    = 2;
    private const int NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_BRIDGE    = 3;
    private const int NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_ENGINE    = 4;
    private const int NOT_ALLOW_UNEQUIP_REASON_STILL_HAS_PRISONER_IN_ROOM = 5;
    private const int NOT_ALLOW_UNEQUIP_REASON_STILL_HAS_VIP_IN_ROOM    = 6;

	/// <summary>
	/// Parent the ship is moved under while this page is open. The ship is placed at its local
	/// origin, and its original parent is restored on close.
	/// </summary>
	public Transform ShipContainer;
    /// <summary>
    /// Orthographic camera whose position, orthographic size and viewport y are animated between
    /// ship and module views. Its rect starts as the left half of the screen.
    /// </summary>
    public Camera ShipCamera;
    private BellaRo.Ship mShip;
    private ShipDrawer mShipDrawer;
    private ShipBodyController mShipBody;
    /// <summary>
    /// Drawers of the ship's modules that fade with the ship. Equip and unequip swap the replaced
    /// module's drawer for the new one, so the fades keep reaching every room.
    /// </summary>
    private List<ModuleDrawer> mModuleDrawers;

    /// <summary>
    /// Transform and active state captured in __OnOpen__ before the ship is reparented, and written
    /// back in OnClose on both close paths.
    /// </summary>
    private Transform mSavedShipParent;
    private Vector3 mSavedShipLocalPosition;
    private Vector3 mSavedShipLocalScale;
    private bool mSavedShipIsActive;
    /// <summary>
    /// Current transparency of the ship body and of the unselected modules: 1 in ship view, 0 in
    /// module view, interpolated in between.
    /// </summary>
    private float mShipAlpha = 1f;
    private float mShipAspectRatio;
    /// <summary>
    /// Screen-pixel area where a click can pick a room, read by IsMousePositionInShipArea. The y
    /// component is the lower bound, z the right edge and w the upper bound, while the left edge is
    /// fixed at zero. Example at 1920 by 1080 in ship view: x from 0 up to 960, y from 216 to 864.
    /// </summary>
    private Vector4 mShipRoomSelectableArea;

    private enum ViewMode
    {
        Ship,
        Module,
    }

    /// <summary>
    /// Set only when UpdateSwitchViewMode finishes, so during a transition it still holds the mode
    /// being left.
    /// </summary>
    private ViewMode mViewMode;
    /// <summary>
    /// Module whose room is being edited; null in ship view. Equip and unequip may replace it with
    /// a new module object.
    /// </summary>
    private BellaRo.Module mSelectedModule;
    /// <summary>
    /// Item describing what the selected room now holds; null for an empty-space room. For an
    /// occupied room it starts as a fresh item built from the module's data, and it is the entry
    /// the slider list keeps at index 0.
    /// </summary>
    private BellaRo.ModuleItem mSelectedModuleItem;

    public BellaRo.Ship Ship
    {
        get { return mShip; }
    }

    public GameObject ShipDetailPanel;
    public UILabel LblShipName;
    public ShipAttributeBarController HullBar;
    public ShipAttributeBarController ShieldBar;
    public ShipAttributeBarController FuelBar;
    public ShipAttributeBarController MissilesBar;
    public ShipAttributeBarController AccuracyBar;
    public ShipAttributeBarController EvasionBar;
    public ShipAttributeBarController MaxCrewsBar;
   

    public GameObject ModuleDetailPanel;
    public UILabel LblItemName;
    public UILabel LblItemDescription;
    public UILabel LblFirstLineAttributeName;
    public UILabel LblFirstLineAttributeValue;
    public UILabel LblFirstLineAttributeComparedValue;
    public UILabel LblFirstLineAttributeCompareArrow;
    public SPCUIButton BttnEquip;
    public SPCUIButton BttnUnequip;
    private ModuleDetailPanelController mModuleDetailPanelController;

    public Transform ModuleSelectionPanel;
    public UISprite[] SpriteItemThumbnails;
    public UISprite SpriteBttnMoveNext;
    public UISprite SpriteBttnMovePrev;
    public UISprite SpriteEquippedItem;
    private ItemListSlideController mItemListController;
    /// <summary>
    /// Items shown in the slider, in the same order as the slider's own copy, so the slider index
    /// addresses this list directly.
    /// </summary>
    private List<BellaRo.ModuleItem> mAvailableModuleItems;

    private UIRoot mRoot;
    /// <summary>
    /// Set when a module object was replaced. OnClose uses it to mark cached team data outdated and
    /// to refresh the weapon skill cards.
    /// </summary>
    private bool mHasBeenReplaceModules;
    /// <summary>
    /// This flag and the reason code below are computed together by ReloadAvailableModuleItems for
    /// the selected room, and both are consulted when Unequip is clicked.
    /// </summary>
    private bool mIsAllowUnequipModule;
    private int mNotAllowUnEquipReason;
    /// <summary>
    /// True while UpdateSwitchViewMode runs; SwitchToModuleView and SwitchToShipView return at once
    /// while it is set.
    /// </summary>
    private bool mIsUpdatingSwitchView;

    /// <summary>
    /// Input layer passed to InputWrapper when polling clicks. Awake sets it to 1, replacing any
    /// value from the inspector.
    /// </summary>
    public byte ReceiveInputLayer;
    /// <summary>
    /// Page that opened this one; OnClose takes the hangar branch only for HangarShipMng.
    /// </summary>
    private UIPage.MenuPageType mCallerPageType;
    /// <summary>
    /// Callback taken from the opening argument. It is invoked once on the non-hangar close path
    /// and then cleared.
    /// </summary>
    private System.Action mOnFinishInstallRewardedModule;
    /// <summary>
    /// Item the next module view should highlight once its transition ends. It is cleared after
    /// that lookup, whether or not the item was found.
    /// </summary>
    private BellaRo.ModuleItem mSelectedModuleItemAtBegin;

    /// <summary>
    /// Opening argument for this page. __OnOpen__ casts the incoming argument to this type and
    /// takes the ship, the caller page and the optional focus request from it.
    /// </summary>
    public class ModuleInstallUIPageArgument : UIPageArgument
    {
        public BellaRo.Ship Ship;
        public UIPage.MenuPageType CallerPageType;
        /// <summary>
        /// When true, __OnOpen__ looks for a room matching FocusedModuleItem's module type and
        /// zooms into it with that item highlighted. Otherwise the page stays in ship view.
        /// </summary>
        public bool IsImmediatelySwitchToModuleViewWhenOpen;
        public BellaRo.ModuleItem FocusedModuleItem;
        public BellaRo.Module FocusedRoom;
        /// <summary>
        /// Stored by the page only when the immediate switch is requested; it is run on close.
        /// </summary>
        public System.Action OnFinishInstallRewardedModule;

        /// <summary>
        /// Defaults describe a plain open from the main menu with no focus request and no callback.
        /// </summary>
        public ModuleInstallUIPageArgument()
        {
            Ship = null;
            CallerPageType = UIPage.MenuPageType.MainMenu;
            IsImmediatelySwitchToModuleViewWhenOpen = false;
            FocusedModuleItem = null;
            FocusedRoom = null;
            OnFinishInstallRewardedModule = null;
        }
    }

    /// <summary>
    /// Carousel of item thumbnails drawn with four reused sprites over five fixed layout slots.
    /// Slot 2 is the center, slots 1 and 3 are the neighbours, and slots 0 and 4 are the
    /// transparent ends where sprites fade in and out. After each move, mSprites[0], [1] and [2]
    /// hold the left, center and right thumbnails, and mSprites[3] is the spare used for the item
    /// entering the strip. The move coroutines rotate the array instead of rebinding every sprite
    /// name, and they raise OnCurrentIndexChanged only after the animation.
    /// </summary>
    public class ItemListSlideController
    {
        private UIPage mPageOwner;
        private UISprite[] mSprites;
        private UISprite mTempSprite;
        private UISprite mSpriteBttnMoveNext;
        private NGUIButtonEvent mBttnMoveNext;
        private UISprite mSpriteBttnMovePrev;
        private NGUIButtonEvent mBttnMovePrev;

        /// <summary>
        /// Copy of the list passed to SetItems, indexed by CurrentIndex.
        /// </summary>
        private List<BellaRo.Item> mItems;

        /// <summary>
        /// Local positions of the five slots, ordered left to right; index 2 is the center.
        /// </summary>
        private Vector3[] mConstLocalPos = new Vector3[]
        {
            new Vector3 (-240, 0f, -1f),
            new Vector3 (-180, 0f, -1f),
            new Vector3 (0, 0f, -1f),
            new Vector3 (180, 0f, -1f),
            new Vector3 (240f, 0f, -1f)
        };

        /// <summary>
        /// Scale applied to each slot's thumbnail after AdjustSpriteSize, in the same slot order as
        /// the positions.
        /// </summary>
        private float[] mLocalScaleFactor = new float[]
        {
            0.1f,
            0.7f,
            0.8f,
            0.7f,
            0.1f
        };

        /// <summary>
        /// Alpha for each slot. The two end slots are fully transparent, so sprites appear and
        /// vanish there without popping.
        /// </summary>
        private float[] mConstAlpa = new float[]
        {
            0f,
            0.3f,
            1.0f,
            0.3f,
            0f
        };

        /// <summary>
        /// Subscribes to both arrow buttons' click events, so each button sprite must carry an
        /// NGUIButtonEvent component. The layout code indexes mSprites up to 3, so at least four
        /// sprites are required.
        /// </summary>
        public ItemListSlideController(UIPage pageOwner, UISprite[] sprites, UISprite bttnMoveNext, UISprite bttnMovePrev)
        {
            if (sprites.Length < 4)
            {
                Debug.LogError("Must assign atleast 3 sprites");
            }
            mPageOwner = pageOwner;
            mSprites = sprites;
            mItems = new List<BellaRo.Item>(8);
            mSpriteBttnMoveNext = bttnMoveNext;
            mSpriteBttnMovePrev = bttnMovePrev;
            mBttnMoveNext = mSpriteBttnMoveNext.GetComponent<NGUIButtonEvent>();
            mBttnMovePrev = mSpriteBttnMovePrev.GetComponent<NGUIButtonEvent>();
 
            mBttnMoveNext.OnClicked += mBttnMoveNext_OnClicked;
            mBttnMovePrev.OnClicked += mBttnMovePrev_OnClicked;
            this.CurrentIndex = 0;
        }

        /// <summary>
        /// Index into the item list of the thumbnail at the center. It is changed by SetItems, by
        /// SetCurrentIndex and at the end of each move animation.
        /// </summary>
        public int CurrentIndex
        {
            get;
            private set;
        }

        private void mBttnMovePrev_OnClicked(NGUIButtonEvent obj)
        {
            MovePrevious();
        }

        private void mBttnMoveNext_OnClicked(NGUIButtonEvent obj)
        {
            MoveNext();
        }

        /// <summary>
        /// Resets the sprite to its atlas pixel size and passes it to
        /// Utility.ResizeUISpriteToFitSize with 150 by 150. Callers then multiply the width and
        /// height by a slot's scale factor, so repeated calls never compound the scaling. Example:
        /// a sprite left at 150 by 150 becomes 120 by 120 in the center slot (0.8) and 105 by 105
        /// in a side slot (0.7).
        /// </summary>
        private void AdjustSpriteSize(UISprite sprite)
        {
            sprite.MakePixelPerfect();
            Utility.ResizeUISpriteToFitSize(sprite, 150, 150);
        }

        /// <summary>
        /// Rebuilds the strip from index 0. The first item goes to the center and the second to the
        /// right. The third goes onto the spare sprite at the transparent right end, so a later
        /// MoveNext can slide it in. Items are copied, so later changes to the caller's list are
        /// not seen.
        /// </summary>
        public void SetItems(List<BellaRo.ModuleItem> items)
        {
            mItems.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                mItems.Add(items[i]);
            }

            // deactivate at all
            for (int i = 0; i < mSprites.Length; i++)
            {
                // All four sprites start hidden, so no thumbnail from the previous list remains.
                mSprites[i].gameObject.SetActive(false);
            }

            // With no items both arrows are disabled, and the method returns before CurrentIndex
            // is reset, so the index keeps its previous value.
            if (mItems.Count == 0)
            {
                SetEnabledMoveNextButton(false);
                SetEnabledMovePrevButton(false);
                return;
            }
            else
            {
                mSprites[0].gameObject.SetActive(false);

                mSprites[1].gameObject.SetActive(true);
                mSprites[1].spriteName = mItems[0].GetThumbnailSpriteName();
                mSprites[1].transform.localPosition = mConstLocalPos[2];
                mSprites[1].alpha = mConstAlpa[2];
                AdjustSpriteSize(mSprites[1]);
                mSprites[1].width = Mathf.FloorToInt(mSprites[1].width * mLocalScaleFactor[2]);
                mSprites[1].height = Mathf.FloorToInt(mSprites[1].height * mLocalScaleFactor[2]);
                // With two or more items the next arrow is enabled. With one item the right
                // thumbnail is hidden and the next arrow disabled.
                if (mItems.Count > 1)
                {
                    mSprites[2].gameObject.SetActive(true);
                    mSprites[2].spriteName = mItems[1].GetThumbnailSpriteName();
                    mSprites[2].transform.localPosition = mConstLocalPos[3];
                    mSprites[2].alpha = mConstAlpa[3];
                    AdjustSpriteSize(mSprites[2]);
                    mSprites[2].width = Mathf.FloorToInt(mSprites[2].width * mLocalScaleFactor[3]);
                    mSprites[2].height = Mathf.FloorToInt(mSprites[2].height * mLocalScaleFactor[3]);

                    // A third item is parked on the spare sprite at slot 4, whose alpha is 0.
                    if (mItems.Count > 2)
                    {
                        Debug.Log("Setup mSprites[3]");
                        mSprites[3].gameObject.SetActive(true);
                        mSprites[3].spriteName = mItems[2].GetThumbnailSpriteName();
                        mSprites[3].transform.localPosition = mConstLocalPos[4];
                        mSprites[3].alpha = mConstAlpa[4];
                        AdjustSpriteSize(mSprites[3]);
                        mSprites[3].width = Mathf.FloorToInt(mSprites[3].width * mLocalScaleFactor[4]);
                        mSprites[3].height = Mathf.FloorToInt(mSprites[3].height * mLocalScaleFactor[4]);
                    }
                    SetEnabledMoveNextButton(true);

                }
                else
                {
                    mSprites[2].gameObject.SetActive(false);
                    SetEnabledMoveNextButton(false);
                    SetEnabledMovePrevButton(true);
                }
            }

            // The previous arrow ends disabled in every non-empty case, since index 0 has nothing
            // to its left; this overrides the enable in the single-item branch.
            SetEnabledMovePrevButton(false);

            this.CurrentIndex = 0;
        }

        /// <summary>
        /// Jumps to an index without animation by redrawing the center and both neighbours; index
        /// must be below the item count. It does not raise OnCurrentIndexChanged, so callers notify
        /// themselves. Calling it with the current index does nothing, which leaves the layout
        /// drawn by SetItems in place after a reset to 0.
        /// </summary>
        public void SetCurrentIndex(int index)
        {
            if (index >= mItems.Count)
            {
                Debug.LogError(string.Format("Index out of range: index: {0} item count: {1}", index, mItems.Count));
            }

            if (this.CurrentIndex == index)
            {
                return;
            }

            this.CurrentIndex = index;


            // The center thumbnail always shows the item at CurrentIndex.
            mSprites[1].gameObject.SetActive(true);
            mSprites[1].spriteName = mItems[this.CurrentIndex].GetThumbnailSpriteName();
            mSprites[1].transform.localPosition = mConstLocalPos[2];
            mSprites[1].alpha = mConstAlpa[2];
            AdjustSpriteSize(mSprites[1]);
            mSprites[1].width = Mathf.FloorToInt(mSprites[1].width * mLocalScaleFactor[2]);
            mSprites[1].height = Mathf.FloorToInt(mSprites[1].height * mLocalScaleFactor[2]);

            // The left neighbour and the previous arrow exist only when an item precedes the
            // center. Example: at index 0 the left sprite is hidden and the arrow dimmed.
            if (this.CurrentIndex - 1 >= 0)
            {

                mSprites[0].gameObject.SetActive(true);
                mSprites[0].spriteName = mItems[this.CurrentIndex - 1].GetThumbnailSpriteName();
                mSprites[0].transform.localPosition = mConstLocalPos[1];
                mSprites[0].alpha = mConstAlpa[1];
                AdjustSpriteSize(mSprites[0]);
                mSprites[0].width = Mathf.FloorToInt(mSprites[0].width * mLocalScaleFactor[1]);
                mSprites[0].height = Mathf.FloorToInt(mSprites[0].height * mLocalScaleFactor[1]);
                SetEnabledMovePrevButton(true);
            }
            else
            {
                mSprites[0].gameObject.SetActive(false);
                SetEnabledMovePrevButton(false);
            }

            // The right neighbour and the next arrow exist only when an item follows the center;
            // at the last index both are turned off. The spare sprite is left as it was.
            if (this.CurrentIndex + 1 < mItems.Count)
            {    
                mSprites[2].gameObject.SetActive(true);
                mSprites[2].spriteName = mItems[this.CurrentIndex + 1].GetThumbnailSpriteName();
                mSprites[2].transform.localPosition = mConstLocalPos[3];
                mSprites[2].alpha = mConstAlpa[3];
                AdjustSpriteSize(mSprites[2]);
                mSprites[2].width = Mathf.FloorToInt(mSprites[2].width * mLocalScaleFactor[3]);
                mSprites[2].height = Mathf.FloorToInt(mSprites[2].height * mLocalScaleFactor[3]);
                SetEnabledMoveNextButton(true);
            }
            else
            {
                mSprites[2].gameObject.SetActive(false);
                SetEnabledMoveNextButton(false);
            }

            
        }

        /// <summary>
        /// Raised with the new index only after a MoveNext or MovePrevious animation completes.
        /// </summary>
        public event System.Action<int> OnCurrentIndexChanged;

        /// <summary>
        /// At the last item only the disabled sound plays. Otherwise the slide runs for 0.25
        /// seconds as a coroutine started on the owning page, which is what drives the coroutine.
        /// </summary>
        public void MoveNext()
        {
            if (this.CurrentIndex >= mItems.Count - 1)
            {
                SystemAudio.Instance.UIDisabled();
                return;
            }
            else
            {
                SystemAudio.Instance.UISwitchSide();
            }
            mPageOwner.StartCoroutine(_MoveNext(0.25f));
        }

        /// <summary>
        /// Mirror of MoveNext, refused at index 0.
        /// </summary>
        public void MovePrevious()
        {
            if (this.CurrentIndex <= 0)
            {
                SystemAudio.Instance.UIDisabled();
                return;
            }
            else
            {
                SystemAudio.Instance.UISwitchSide();
            }
            mPageOwner.StartCoroutine(_MovePrev(0.25f));
        }

        /// <summary>
        /// Disabling the NGUIButtonEvent stops clicks, and the sprite is dimmed to alpha 0.3 to
        /// show it.
        /// </summary>
        private void SetEnabledMoveNextButton(bool enabled)
        {
            if (enabled)
            {
                mBttnMoveNext.enabled = true;
                mSpriteBttnMoveNext.alpha = 1f;
            }
            else
            {
                mBttnMoveNext.enabled = false;
                mSpriteBttnMoveNext.alpha = 0.3f;
            }
        }

        private void SetEnabledMovePrevButton(bool enabled)
        {
            if (enabled)
            {
                mBttnMovePrev.enabled = true;
                mSpriteBttnMovePrev.alpha = 1f;
            }
            else
            {
                mBttnMovePrev.enabled = false;
                mSpriteBttnMovePrev.alpha = 0.3f;
            }
        }

        /// <summary>
        /// Slides every thumbnail one slot left over time seconds. Both arrows are disabled first,
        /// so another click cannot start a second slide while sprites are mid-move. When an item
        /// exists two places ahead it is loaded into the spare sprite, which enters from the
        /// transparent slot 4. Example: at index 1 of 5 items the spare shows item 3.
        /// </summary>
        private IEnumerator _MoveNext(float time)
        {
            mBttnMoveNext.enabled = false;
            mBttnMovePrev.enabled = false;

            float timer = 0.0f;

            if (this.CurrentIndex + 2 < mItems.Count)
            {
                mSprites[3].gameObject.SetActive(true);
                mSprites[3].alpha = 0f;
                mSprites[3].transform.localPosition = mConstLocalPos[3];
                mSprites[3].spriteName = mItems[this.CurrentIndex + 2].GetThumbnailSpriteName();
                AdjustSpriteSize(mSprites[3]);
                mSprites[3].width = Mathf.FloorToInt(mSprites[3].width * mLocalScaleFactor[3]);
                mSprites[3].height = Mathf.FloorToInt(mSprites[3].height * mLocalScaleFactor[3]);
            }
            else
            {
                mSprites[3].gameObject.SetActive(false);
            }

            // Every sprite is reset to its base size here, discarding the slot scaling applied
            // above. These base sizes become the reference for the per-frame scale factors.
            AdjustSpriteSize(mSprites[0]);
            AdjustSpriteSize(mSprites[1]);
            AdjustSpriteSize(mSprites[2]);
            AdjustSpriteSize(mSprites[3]);
            Vector3 localScale0 = new Vector3(mSprites[0].width, mSprites[0].height, 0f);
            Vector3 localScale1 = new Vector3(mSprites[1].width, mSprites[1].height, 0f);
            Vector3 localScale2 = new Vector3(mSprites[2].width, mSprites[2].height, 0f);
            Vector3 localScale3 = new Vector3(mSprites[3].width, mSprites[3].height, 0f);
            // t runs from 0 toward 1. Each sprite moves from its slot to the one on its left,
            // while its scale factor and alpha follow the slot tables. Example at t = 0.5: the
            // center sprite sits at x = -90 with factor 0.75 and alpha 0.65.
            while (timer < time)
            {
                float t = timer / time;
                mSprites[0].transform.localPosition = Vector3.Lerp(mConstLocalPos[1], mConstLocalPos[0], t);
                mSprites[1].transform.localPosition = Vector3.Lerp(mConstLocalPos[2], mConstLocalPos[1], t);
                mSprites[2].transform.localPosition = Vector3.Lerp(mConstLocalPos[3], mConstLocalPos[2], t);
                mSprites[3].transform.localPosition = Vector3.Lerp(mConstLocalPos[4], mConstLocalPos[3], t);

                float factor = Mathf.Lerp(mLocalScaleFactor[1], mLocalScaleFactor[0], t);
                mSprites[0].width = Mathf.FloorToInt(localScale0.x * factor);
                mSprites[0].height = Mathf.FloorToInt(localScale0.y * factor);
                factor = Mathf.Lerp(mLocalScaleFactor[2], mLocalScaleFactor[1], t);
                mSprites[1].width = Mathf.FloorToInt(localScale1.x * factor);
                mSprites[1].height = Mathf.FloorToInt(localScale1.y * factor);
                factor = Mathf.Lerp(mLocalScaleFactor[3], mLocalScaleFactor[2], t);
                mSprites[2].width = Mathf.FloorToInt(localScale2.x * factor);
                mSprites[2].height = Mathf.FloorToInt(localScale2.y * factor);
                factor = Mathf.Lerp(mLocalScaleFactor[4], mLocalScaleFactor[3], t);
                mSprites[3].width = Mathf.FloorToInt(localScale3.x * factor);
                mSprites[3].height = Mathf.FloorToInt(localScale3.y * factor);

                mSprites[0].alpha = Mathf.Lerp(mConstAlpa[1], mConstAlpa[0], t);
                mSprites[1].alpha = Mathf.Lerp(mConstAlpa[2], mConstAlpa[1], t);
                mSprites[2].alpha = Mathf.Lerp(mConstAlpa[3], mConstAlpa[2], t);
                mSprites[3].alpha = Mathf.Lerp(mConstAlpa[4], mConstAlpa[3], t);

                timer += Time.deltaTime;
                yield return null;
            }

            // Move Sprites
            mTempSprite = mSprites[0];
            // Rotates the array left, so the indices again mean left, center, right and spare. The
            // old left sprite, now at the hidden end, becomes the spare and is deactivated.
            for ( int i = 0; i < 3; i++)
            {
                mSprites[i] = mSprites[i + 1];
            }
            mSprites[3] = mTempSprite;
            mSprites[3].gameObject.SetActive(false);
            // CurrentIndex changes only after the animation, so during the slide it still names
            // the item that was centered.
            this.CurrentIndex++;

            // Next stays available unless the new center is the last item. Previous is always
            // possible after moving right, so it is turned back on.
            SetEnabledMoveNextButton(this.CurrentIndex < mItems.Count - 1);

            if (!mBttnMovePrev.enabled)
            {
                SetEnabledMovePrevButton(true);                
            }

            if (this.OnCurrentIndexChanged != null)
            {
                this.OnCurrentIndexChanged(this.CurrentIndex);
            }
        }

        /// <summary>
        /// Mirror of _MoveNext: every thumbnail slides one slot right. The item two places behind,
        /// if any, is loaded into the spare sprite, which starts at the transparent slot 0 and
        /// becomes the new left neighbour. The old right sprite leaves through slot 4.
        /// </summary>
        private IEnumerator _MovePrev(float time)
        {
            mBttnMoveNext.enabled = false;
            mBttnMovePrev.enabled = false;

            float timer = 0.0f;
            
            if (this.CurrentIndex - 2 >= 0)
            {
                mSprites[3].gameObject.SetActive(true);
                mSprites[3].alpha = 0f;
                mSprites[3].transform.localPosition = mConstLocalPos[0];
                mSprites[3].spriteName = mItems[this.CurrentIndex - 2].GetThumbnailSpriteName();
                AdjustSpriteSize(mSprites[3]);
                mSprites[3].width = Mathf.FloorToInt(mSprites[3].width * mLocalScaleFactor[0]);
                mSprites[3].height = Mathf.FloorToInt(mSprites[3].height * mLocalScaleFactor[0]);
            }
            else
            {
                mSprites[3].gameObject.SetActive(false); 
            }

            AdjustSpriteSize(mSprites[0]);
            AdjustSpriteSize(mSprites[1]);
            AdjustSpriteSize(mSprites[2]);
            AdjustSpriteSize(mSprites[3]);

            Vector3 localScale0 = new Vector3(mSprites[0].width, mSprites[0].height);
            Vector3 localScale1 = new Vector3(mSprites[1].width, mSprites[1].height);
            Vector3 localScale2 = new Vector3(mSprites[2].width, mSprites[2].height);
            Vector3 localScale3 = new Vector3(mSprites[3].width, mSprites[3].height);
            while (timer < time)
            {
                float t = timer / time;
                mSprites[0].transform.localPosition = Vector3.Lerp(mConstLocalPos[1], mConstLocalPos[2], t);
                mSprites[1].transform.localPosition = Vector3.Lerp(mConstLocalPos[2], mConstLocalPos[3], t);
                mSprites[2].transform.localPosition = Vector3.Lerp(mConstLocalPos[3], mConstLocalPos[4], t);
                mSprites[3].transform.localPosition = Vector3.Lerp(mConstLocalPos[0], mConstLocalPos[1], t);

                float factor = Mathf.Lerp(mLocalScaleFactor[1], mLocalScaleFactor[2], t);
                mSprites[0].width = Mathf.FloorToInt(localScale0.x * factor);
                mSprites[0].height = Mathf.FloorToInt(localScale0.y * factor);
                factor = Mathf.Lerp(mLocalScaleFactor[2], mLocalScaleFactor[3], t);
                mSprites[1].width = Mathf.FloorToInt(localScale1.x * factor);
                mSprites[1].height = Mathf.FloorToInt(localScale1.y * factor);
                factor = Mathf.Lerp(mLocalScaleFactor[3], mLocalScaleFactor[4], t);
                mSprites[2].width = Mathf.FloorToInt(localScale2.x * factor);
                mSprites[2].height = Mathf.FloorToInt(localScale2.y * factor);
                factor = Mathf.Lerp(mLocalScaleFactor[0], mLocalScaleFactor[1], t);
                mSprites[3].width = Mathf.FloorToInt(localScale3.x * factor);
                mSprites[3].height = Mathf.FloorToInt(localScale3.y * factor);

                mSprites[0].alpha = Mathf.Lerp(mConstAlpa[1], mConstAlpa[2], t);
                mSprites[1].alpha = Mathf.Lerp(mConstAlpa[2], mConstAlpa[3], t);
                mSprites[2].alpha = Mathf.Lerp(mConstAlpa[3], mConstAlpa[4], t);
                mSprites[3].alpha = Mathf.Lerp(mConstAlpa[0], mConstAlpa[1], t);

                timer +=   Time.deltaTime;
                yield return null;
            }

            // Move Sprites
            mTempSprite = mSprites[3];
            // Rotates the array right. The spare becomes mSprites[0] and the others shift up one,
            // so the old right thumbnail ends in mSprites[3], hidden as the new spare.
            for (int i = 3; i >= 1; i--)
            {
                mSprites[i] = mSprites[i - 1];
            }
            mSprites[0] = mTempSprite;
            mSprites[3].gameObject.SetActive(false);
            this.CurrentIndex--;

            // Previous stays available unless index 0 is reached. Next is always possible after
            // moving left, so it is turned back on.
            SetEnabledMovePrevButton(this.CurrentIndex > 0);

            if (!mBttnMoveNext.enabled)
            {
                SetEnabledMoveNextButton(true);
            }

            if (this.OnCurrentIndexChanged != null)
            {
                this.OnCurrentIndexChanged(this.CurrentIndex);
            }
        }
    }

    /// <summary>
    /// Fills the module detail panel with a header and up to MAX_ATTRIBUTES rows that compare the
    /// equipped item's attribute values with a candidate item's. Initialize must run once before
    /// any SetModuleItem call, after the first-row labels are assigned and Compare has its final
    /// value.
    /// </summary>
    public class ModuleDetailPanelController
    {
        /// <summary>
        /// Number of label rows. Rows are indexed by a candidate's displayable attributes, so a
        /// candidate may expose at most this many.
        /// </summary>
        public const int MAX_ATTRIBUTES = 11;

        public UILabel LblItemName;
        public UILabel LblItemDescription;
        public UILabel LblFirstLineAttributeName;
        public UILabel LblFirstLineAttributeValue;
        public UILabel LblFirstLineAttributeComparedValue;
        public UILabel LblFirstLineAttributeCompareArrow;
        private UILabel[] LblAttributeNames;
        private UILabel[] LblAttributeValues;
        private UILabel[] LblAttributeComparedValues;
        private UILabel[] LblAttributeCompareArrows;
        private BellaRo.ModuleItem mModuleItem;
        private BellaRo.ModuleItem mComparedModuleItem;
        /// <summary>
        /// Room type used for the header when no candidate item is given.
        /// </summary>
        private byte mRoomType;
        private List<string> mDisplayAttributeNames;
        /// <summary>
        /// Whether the compared-value and arrow labels exist. Initialize clones them only when this
        /// is true, so it must not be switched on afterwards.
        /// </summary>
        public bool Compare = true;
        /// <summary>
        /// Description shown when neither item exists and Compare is false.
        /// </summary>
        public string ItemDescriptionIfSelectedModuleItemIsNullWhenCompareIsSetToFalse = "No module installed";

        public ModuleDetailPanelController()
        {
        }

        /// <summary>
        /// Builds four parallel label arrays whose row 0 holds the labels assigned from outside.
        /// Each later row clones its column's first label under the same parent, 36 units lower
        /// than the row before; example: row 3 sits 108 units below row 0. The clone's scale is
        /// reset to 1 after reparenting.
        /// </summary>
        public void Initialize()
        {
            mDisplayAttributeNames = new List<string>(10);
            LblAttributeNames = new UILabel[MAX_ATTRIBUTES];
            LblAttributeValues = new UILabel[MAX_ATTRIBUTES];
            LblAttributeComparedValues = new UILabel[MAX_ATTRIBUTES];
            LblAttributeCompareArrows = new UILabel[MAX_ATTRIBUTES];
            LblAttributeNames[0] = LblFirstLineAttributeName;
            LblAttributeValues[0] = LblFirstLineAttributeValue;
            LblAttributeComparedValues[0] = LblFirstLineAttributeComparedValue;
            LblAttributeCompareArrows[0] = LblFirstLineAttributeCompareArrow;
            Vector3 currentAttributeNameLocalPos = LblFirstLineAttributeName.transform.localPosition;
            Vector3 currentAttributeValueLocalPos = LblFirstLineAttributeValue.transform.localPosition;
            Vector3 currentAttributeComparedValueLocalPos = Vector3.zero;
            Vector3 currentAttributeCompareArrowLocalPos = Vector3.zero;
            if (Compare)
            {
                currentAttributeComparedValueLocalPos = LblFirstLineAttributeComparedValue.transform.localPosition;
                currentAttributeCompareArrowLocalPos = LblFirstLineAttributeCompareArrow.transform.localPosition;
            }

            int gap = 36;

            for (int i = 1; i < MAX_ATTRIBUTES; i++)
            {
                currentAttributeNameLocalPos.y -= gap;
                // Each clone is created at the world origin; the localPosition and localScale set
                // after the parent change decide where it appears.
                GameObject gameobjLblName = UnityEngine.Object.Instantiate(LblFirstLineAttributeName.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
                gameobjLblName.transform.parent = LblFirstLineAttributeName.transform.parent;
                gameobjLblName.transform.localPosition = currentAttributeNameLocalPos;
                gameobjLblName.transform.localScale = new Vector3(1f, 1f, 1f);

                currentAttributeValueLocalPos.y -= gap;
                GameObject gameobjLblValue = UnityEngine.Object.Instantiate(LblFirstLineAttributeValue.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
                gameobjLblValue.transform.parent = LblFirstLineAttributeValue.transform.parent;
                gameobjLblValue.transform.localPosition = currentAttributeValueLocalPos;
                gameobjLblValue.transform.localScale = new Vector3(1f, 1f, 1f);

                GameObject gameObjLblComparedValue = null;
                GameObject gameObjLblCompareArrow = null;
                if (Compare)
                {
                    currentAttributeComparedValueLocalPos.y -= gap;
                    gameObjLblComparedValue = UnityEngine.Object.Instantiate(LblFirstLineAttributeComparedValue.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
                    gameObjLblComparedValue.transform.parent = LblFirstLineAttributeComparedValue.transform.parent;
                    gameObjLblComparedValue.transform.localPosition = currentAttributeComparedValueLocalPos;
                    gameObjLblComparedValue.transform.localScale = new Vector3(1f, 1f, 1f);

                    currentAttributeCompareArrowLocalPos.y -= gap;
                    gameObjLblCompareArrow = UnityEngine.Object.Instantiate(LblFirstLineAttributeCompareArrow.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
                    gameObjLblCompareArrow.transform.parent = LblFirstLineAttributeCompareArrow.transform.parent;
                    gameObjLblCompareArrow.transform.localPosition = currentAttributeCompareArrowLocalPos;
                    gameObjLblCompareArrow.transform.localScale = new Vector3(1f, 1f, 1f);
                }

                LblAttributeNames[i] = gameobjLblName.GetComponent<UILabel>();
                LblAttributeValues[i] = gameobjLblValue.GetComponent<UILabel>();
                if (Compare)
                {
                    LblAttributeComparedValues[i] = gameObjLblComparedValue.GetComponent<UILabel>();
                    LblAttributeCompareArrows[i] = gameObjLblCompareArrow.GetComponent<UILabel>();
                }
            }
        }

        /// <summary>
        /// moduleItem is the item currently equipped, and comparedModuleItem is the item
        /// highlighted in the list; either may be null. roomType names the room in the header when
        /// no candidate exists.
        /// </summary>
        public void SetModuleItem(BellaRo.ModuleItem moduleItem, BellaRo.ModuleItem comparedModuleItem, byte roomType)
        {
            mModuleItem = moduleItem;
            mComparedModuleItem = comparedModuleItem;
            mRoomType = roomType;
            ReloadAttributesDisplay();
        }

        /// <summary>
        /// Redraws the header and rows. Rows appear only for a candidate item, and their names come
        /// from it. The value column shows the equipped item's value for that name, or "0" when
        /// nothing is equipped. The compared column shows the candidate's value, colored by how it
        /// differs.
        /// </summary>
        private void ReloadAttributesDisplay()
        {
            // With a candidate, the header shows its name in its rarity color. Otherwise it shows
            // the room type name in white, and the description tells whether the slot holds a
            // module that can be uninstalled.
            if (mComparedModuleItem != null)
            {
                LblItemName.text = mComparedModuleItem.Name;
                LblItemName.color = mComparedModuleItem.RarityColor;
                LblItemDescription.text = mComparedModuleItem.ShortBriefText;
            }
            else
            {
                LblItemName.text = BellaRo.Room.GetRoomTypeAsString(mRoomType);
                LblItemName.color = Color.white;
                if (mModuleItem != null)
                {
                    LblItemDescription.text = "Uninstall module";
                }
                else
                {
                    if (Compare)
                    {
                        LblItemDescription.text = "No module selected";
                    }
                    else
                    {
                        LblItemDescription.text = ItemDescriptionIfSelectedModuleItemIsNullWhenCompareIsSetToFalse;
                    }
                }
            }

            string itemValue = string.Empty;
            string itemName = string.Empty;
            string comparedValueStr = string.Empty;
            // Every row is hidden first, so rows left from a candidate with more attributes do not
            // remain.
            for (int i = 0; i < MAX_ATTRIBUTES; i++)
            {
                LblAttributeNames[i].gameObject.SetActive(false);
                LblAttributeValues[i].gameObject.SetActive(false);
                if (Compare)
                {
                    LblAttributeComparedValues[i].gameObject.SetActive(false);
                    LblAttributeCompareArrows[i].gameObject.SetActive(false);
                }
            }

            int size = 0;
            mDisplayAttributeNames.Clear();
            // Only attributes for which GetAttributeInfo returns true become rows, so a row's
            // index is its position among the displayable attributes, not the raw attribute index.
            if (mComparedModuleItem != null)
            {
                for (int i = 0; i < mComparedModuleItem.GetTotalAttributes(); i++)
                {
                    if (mComparedModuleItem.GetAttributeInfo(i, out itemName, out comparedValueStr))
                    {
                        mDisplayAttributeNames.Add(itemName);
                    }
                }
            }
            size = mDisplayAttributeNames.Count;
            for (int i = 0; i < size; i++)
            {
                string attributeName = mDisplayAttributeNames[i];
                if (mModuleItem != null)
                {
                    mModuleItem.GetAttributeValueByName(attributeName, out itemValue, "0");
                }
                else
                {
                    itemValue = "0";
                }

                if (mComparedModuleItem != null)
                {
                    LblAttributeNames[i].gameObject.SetActive(true);
                    LblAttributeNames[i].text = attributeName;
                    LblAttributeValues[i].gameObject.SetActive(true);
                    LblAttributeValues[i].text = itemValue;
                }
                // The compared column appears only when two different objects are compared;
                // highlighting the equipped item itself shows just names and values. The arrow
                // label is activated, but its text is not changed here.
                if (Compare && mComparedModuleItem != mModuleItem)
                {
                    if (mComparedModuleItem != null)
                    {
                        mComparedModuleItem.GetAttributeValueByName(attributeName, out comparedValueStr, "0");
                        LblAttributeCompareArrows[i].gameObject.SetActive(true);
                        float v1 = 0.0f;
                        float v2 = 0.0f;
                        // Coloring needs both strings to parse as floats; otherwise the candidate
                        // value is shown untinted. Equal values also stay untinted.
                        if (float.TryParse(itemValue, out v1) && float.TryParse(comparedValueStr, out v2))
                        {
                            bool reverseCompare = false;
                            // For these module type and row pairs the rule is inverted, so a lower
                            // candidate value gets the green tag. Because rows count only
                            // displayable attributes, these positions depend on the order
                            // GetAttributeInfo reports.
                            if ((mComparedModuleItem.GetModuleType() == BellaRo.Room.Turret && i == 2)
                                || (mComparedModuleItem.GetModuleType() == BellaRo.Room.Shield && i == 2)
                                || (mComparedModuleItem.GetModuleType() == BellaRo.Room.Shield && i == 3)
                                || (mComparedModuleItem.GetModuleType() == BellaRo.Room.Shield && i == 4)
                                || (mComparedModuleItem.GetModuleType() == BellaRo.Room.Cloak && i == 3)
                                )
                            {
                                reverseCompare = true;
                            }
                            if (reverseCompare)
                            {
                                if (v1 < v2)
                                {
                                    comparedValueStr = string.Format("[888888]{0}[-]", comparedValueStr);
                                }
                                else if (v1 > v2)
                                {
                                    comparedValueStr = string.Format("[00ff00]{0}[-]", comparedValueStr);
                                }
                            }
                            else
                            {
                                // Normal rule: a candidate below the equipped value gets the grey
                                // NGUI color tag, and one above it gets the green tag. Example:
                                // equipped 10 and candidate 12 display "[00ff00]12[-]".
                                if (v1 > v2)
                                {
                                    comparedValueStr = string.Format("[888888]{0}[-]", comparedValueStr);
                                }
                                else if (v1 < v2)
                                {
                                    comparedValueStr = string.Format("[00ff00]{0}[-]", comparedValueStr);
                                }
                            }
                        }
                        LblAttributeComparedValues[i].gameObject.SetActive(true);
                        LblAttributeComparedValues[i].text = comparedValueStr;
                    }
                }
            }
            // A full garbage collection is forced after every redraw. Redraws happen on each list
            // selection change and after each equip or unequip.
            System.GC.Collect();
        }
    }

    /// <summary>
    /// Creates both helper controllers before the page is first opened. The slider is bound to the
    /// inspector sprites and its index event, and the detail panel gets the first-row labels and
    /// clones its remaining rows. mRoot, the nearest UIRoot above this object, is later used to
    /// place the selection panel in UI units.
    /// </summary>
    void Awake()
    {
        mModuleDrawers = new List<ModuleDrawer>(8);
        mAvailableModuleItems = new List<BellaRo.ModuleItem>();
        mItemListController = new ItemListSlideController(this, SpriteItemThumbnails, SpriteBttnMoveNext, SpriteBttnMovePrev);
        mItemListController.OnCurrentIndexChanged += OnItemListControllerCurrentIndexChanged;

        mModuleDetailPanelController = new ModuleDetailPanelController();
        mModuleDetailPanelController.LblFirstLineAttributeName = LblFirstLineAttributeName;
        mModuleDetailPanelController.LblFirstLineAttributeValue = LblFirstLineAttributeValue;
        mModuleDetailPanelController.LblFirstLineAttributeComparedValue = LblFirstLineAttributeComparedValue;
        mModuleDetailPanelController.LblFirstLineAttributeCompareArrow = LblFirstLineAttributeCompareArrow;
        mModuleDetailPanelController.LblItemName = LblItemName;
        mModuleDetailPanelController.LblItemDescription = LblItemDescription;
        mModuleDetailPanelController.Initialize();
        BttnEquip.GetNGUIButtonEvent().OnClicked += BttnEquip_OnClicked;
        BttnUnequip.GetNGUIButtonEvent().OnClicked += BttnUnequip_OnClicked;

        this.ReceiveInputLayer = 1;

        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
    }

    /// <summary>
    /// When unequipping is forbidden, shows an error dialog chosen from mNotAllowUnEquipReason, as
    /// set by the last ReloadAvailableModuleItems; the same equip sound plays either way.
    /// </summary>
    private void BttnUnequip_OnClicked(NGUIButtonEvent obj)
    {
        if (!mIsAllowUnequipModule)
        {
            SystemAudio.Instance.UIEquipped();
            string confirmMessage = string.Empty;
            if (mNotAllowUnEquipReason == NOT_ALLOW_UNEQUIP_REASON_NONE)
            {
                confirmMessage = "Cannot unequip module with no reason.";
            }
            else if (mNotAllowUnEquipReason == NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_BRIDGE)
            {
                confirmMessage = "Cannot unequip [00ffff]Bridge[-] module.\nThe ship requires this module to operate.";
            }
            else if (mNotAllowUnEquipReason == NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_ENGINE)
            {
                confirmMessage = "Cannot unequip [00ffff]Engine[-] module.\nThe ship requires this module to operate.";
            }
            else if (mNotAllowUnEquipReason == NOT_ALLOW_UNEQUIP_REASON_CREW_EXCEED_CREW_SLOT)
            {
                confirmMessage = "Cannot unequip [00ffff]Barrack[-] module at the moment.\nThe number of crew reaches the maximum.";
            }
            else if (mNotAllowUnEquipReason == NOT_ALLOW_UNEQUIP_REASON_ITEM_EXCEED_CARGO_SIZE)
            {
                // This reason covers two cases. Either removing a cargo room would leave too few
                // cargo slots, or the cargo has no free slot for the removed item.
                if (mSelectedModule.RoomType == BellaRo.Room.Cargo)
                {
                    confirmMessage = "Cannot unequip [00ffff]Cargo[-] module.\nThe number of items will exceed cargo limitation.";
                }
                else
                {
                    confirmMessage = string.Format("Cannot unequip [00ffff]{0}[-] module. Your cargo is full.", BellaRo.Room.GetRoomTypeAsString(mSelectedModule.RoomType));
                }
            }
            else if (mNotAllowUnEquipReason == NOT_ALLOW_UNEQUIP_REASON_STILL_HAS_PRISONER_IN_ROOM)
            {
                confirmMessage = "Cannot unequip [00ffff]Prison[-] module.\nThe prisoner is still in the room";
            }
            else if (mNotAllowUnEquipReason == NOT_ALLOW_UNEQUIP_REASON_STILL_HAS_VIP_IN_ROOM)
            {
                confirmMessage = "Cannot unequip [00ffff]VIP[-] module.\nThe VIP is still in the room";
            }

            ConfirmDialogUI.Instance.Show(
                confirmMessage,
                ConfirmDialogUI.ConfirmTemplate.Error,
                null,
                ConfirmDialogUI.ButtonOptions.Ok
                );

        }
        else
        {
            // After the swap, the coroutine waits two frames and then gives the new module's
            // drawer its individual material.
            UnequipSelectedModule();
            SystemAudio.Instance.UIEquipped();
            // quick fix for module shared and individual material is not correct.
            StartCoroutine(__QuickFix_SelectedModuleSwitchTOIndividualMaterial());
        }
    }

    /// <summary>
    /// The slider index addresses mAvailableModuleItems directly, because SetItems received that
    /// same list.
    /// </summary>
    private void BttnEquip_OnClicked(NGUIButtonEvent obj)
    {
        int idx = mItemListController.CurrentIndex;
        BellaRo.ModuleItem itemToBeEquipped = mAvailableModuleItems[idx];
        SystemAudio.Instance.UIEquipped();
        EquipModuleItem(itemToBeEquipped);

        StartCoroutine(__QuickFix_SelectedModuleSwitchTOIndividualMaterial());
    }


    /// <summary>
    /// Yields two frames, then switches mSelectedModule's drawer to its individual material. By
    /// then mSelectedModule is the module that the equip or unequip left in the room.
    /// </summary>
    IEnumerator __QuickFix_SelectedModuleSwitchTOIndividualMaterial()
    {
        yield return null;
        yield return null;
        mSelectedModule.gameObject.GetComponent<ModuleDrawer>().SwitchToIndividualMaterial();
    }


    /// <summary>
    /// Updates the buttons for the highlighted list entry and refreshes the detail panel. The match
    /// is by reference. For an occupied room the equipped item is the entry that
    /// ReloadAvailableModuleItems put at index 0, so only that entry shows the equipped marker and,
    /// except on empty space, the Unequip button. Every other entry shows Equip, and so does every
    /// entry when the room is empty and mSelectedModuleItem is null.
    /// </summary>
    private void OnItemListControllerCurrentIndexChanged(int index)
    {
        BellaRo.ModuleItem moduleItem = mAvailableModuleItems[index];
        if (moduleItem == mSelectedModuleItem)
        {
            SpriteEquippedItem.gameObject.SetActive(true);
            BttnEquip.gameObject.SetActive(false);
            if (mSelectedModule.RoomType == BellaRo.Room.EmptySpace)
            {
                BttnUnequip.gameObject.SetActive(false);
            }
            else
            {
                BttnUnequip.gameObject.SetActive(true);
            }
        }
        else
        {
            SpriteEquippedItem.gameObject.SetActive(false);
            BttnUnequip.gameObject.SetActive(false);
            BttnEquip.gameObject.SetActive(true);
        }
        mModuleDetailPanelController.SetModuleItem(mSelectedModuleItem, moduleItem, mSelectedModule.RoomType);
    }

    /// <summary>
    /// Puts the equipped item into cargo, then swaps the occupied module for an empty-space module
    /// at the same position, built from the prefab for this room type. The item list is not
    /// rebuilt, so the removed item stays in the slider and can be re-equipped from there.
    /// </summary>
    private void UnequipSelectedModule()
    {
        BellaRo.ModuleItem unequipModuleItem = mSelectedModuleItem;
        mShip.Cargo.AddItem(unequipModuleItem);

        if (mSelectedModule.RoomType != BellaRo.Room.EmptySpace)
        {
            GameObject prefabEmptyModule = null;
            GameObject emptyModuleGameObject = null;
            prefabEmptyModule = ShipDrawer.GetRoomPrefab(BellaRo.Room.EmptySpace, mSelectedModule.RoomType);
            emptyModuleGameObject = MonoBehaviour.Instantiate(
                prefabEmptyModule,
                mSelectedModule.transform.position,
                Quaternion.identity
                ) as GameObject;
            BellaRo.Module emptyModule = emptyModuleGameObject.GetComponent<BellaRo.Module>();

            // ReplaceModule decides whether the ship accepts the swap; the follow-up work runs
            // only on success.
            bool success = mShip.ReplaceModule(mSelectedModule, emptyModule);
            if (success)
            {
                Debug.Log("Replace success.");
                // The old drawer leaves the fade list and the new one joins it, opaque and with
                // its own material, so the edited room stays visible while the rest of the ship is
                // faded.
                ModuleDrawer drawer = mSelectedModule.GetComponent<ModuleDrawer>();
                if (mModuleDrawers.Contains(drawer))
                {
                    mModuleDrawers.Remove(drawer);
                }
                emptyModule.gameObject.SetActive(true);
                drawer = emptyModule.GetComponent<ModuleDrawer>();
                drawer.SwitchToIndividualMaterial();
                drawer.SetAlpha(1.0f);
                mModuleDrawers.Add(emptyModule.GetComponent<ModuleDrawer>());
                // The name is built from the type of the room being replaced, read before
                // mSelectedModule is reassigned: "Empty-" followed by that type's string.
                emptyModule.name = "Empty-" + BellaRo.Room.GetRoomTypeAsString(mSelectedModule.RoomType);

                // The old object is destroyed only after the swap, and mSelectedModule is pointed
                // at the replacement right after, so later code works on the new module.
                UnityEngine.GameObject.Destroy(mSelectedModule.gameObject);

                mSelectedModule = emptyModule;
                mSelectedModuleItem = null;

                // A new gauge watches the replacement room.
                RoomGuageController guageController = RoomGuageController.Create();
                guageController.Watch(mSelectedModule.Room);

                mHasBeenReplaceModules = true;

                // With mSelectedModuleItem now null no entry matches, so the refresh shows Equip
                // for the current entry.
                SpriteEquippedItem.gameObject.SetActive(false);
                OnItemListControllerCurrentIndexChanged(mItemListController.CurrentIndex);
            }
            else
            {
                Debug.LogError("Replace failed.");
                mHasBeenReplaceModules = false;
            }
        }
    }

    /// <summary>
    /// Installs moduleItem in the selected room. The cargo is updated first: the new item leaves
    /// cargo, and when the room already held a module its item returns to cargo; an item whose
    /// module type is empty space moves nothing. An empty room is replaced by a new module object
    /// of its substitute type, while an occupied room has the item's data copied into its existing
    /// module. Either way the slider state is refreshed at the end.
    /// </summary>
    private void EquipModuleItem(BellaRo.ModuleItem moduleItem)
    {
        BellaRo.ModuleItem itemToBeEquipped = moduleItem;
        BellaRo.ModuleItem itemToBeRemoveFromCargo = null;
        BellaRo.ModuleItem itemsToBeAddedToCargo = null;
        if (mSelectedModule.RoomType == BellaRo.Room.EmptySpace
            && itemToBeEquipped.GetModuleType() != BellaRo.Room.EmptySpace
            )
        {
            itemToBeRemoveFromCargo = itemToBeEquipped;
            itemsToBeAddedToCargo = null;
        }
        else if (mSelectedModule.RoomType != BellaRo.Room.EmptySpace
            && itemToBeEquipped.GetModuleType() != BellaRo.Room.EmptySpace)
        {
            itemToBeRemoveFromCargo = itemToBeEquipped;
            itemsToBeAddedToCargo = mSelectedModuleItem;
        }

        if (itemToBeRemoveFromCargo != null)
        {
            mShip.Cargo.RemoveItemByName(itemToBeRemoveFromCargo);
        }
        if (itemsToBeAddedToCargo != null)
        {
            mShip.Cargo.AddItem(itemsToBeAddedToCargo);
        }

        // An empty room becomes a new module object built from the prefab for the room type it
        // stands for. The object gets the item's data and appearance before the swap.
        if (mSelectedModule.RoomType == BellaRo.Room.EmptySpace)
        {
            EmptySpaceModule selectedEmptyModule = mSelectedModule as EmptySpaceModule;
            GameObject prefabNewModuleObject = null;
            GameObject newModuleObject = null;
            prefabNewModuleObject = ShipDrawer.GetRoomPrefab(selectedEmptyModule.SubtitueRoomType, 1);
            newModuleObject = MonoBehaviour.Instantiate(
                prefabNewModuleObject,
                mSelectedModule.transform.position,
                Quaternion.identity
                ) as GameObject;

            BellaRo.Module newModule = newModuleObject.GetComponent<BellaRo.Module>();
            newModule.CopyFromModuleData(moduleItem.Data);
            newModule.UpdateToSelfModuleData();
            newModule.UpdateModuleAppearance();

            bool success = mShip.ReplaceModule(mSelectedModule, newModule);
            if (success)
            {
                Debug.Log("Replace success.");
                newModule.gameObject.SetActive(true);
                ModuleDrawer drawer = mSelectedModule.GetComponent<ModuleDrawer>();
                if (mModuleDrawers.Contains(drawer))
                {
                    mModuleDrawers.Remove(drawer);
                }
                drawer = newModule.GetComponent<ModuleDrawer>();
                drawer.SwitchToIndividualMaterial();
                drawer.SetAlpha(1.0f);
                mModuleDrawers.Add(drawer);
                // The new object takes over the old object's name.
                newModule.name = mSelectedModule.name;

                UnityEngine.GameObject.Destroy(mSelectedModule.gameObject);

                mSelectedModule = newModule;
                mSelectedModuleItem = moduleItem;

                RoomGuageController guageController = RoomGuageController.Create();
                guageController.Watch(mSelectedModule.Room);

                // The room went from empty to occupied, so the list is rebuilt with the equipped
                // item at index 0. SetItems resets the slider to index 0, which the final refresh
                // marks as equipped.
                ReloadAvailableModuleItems();
                mItemListController.SetItems(mAvailableModuleItems);

                // Turrets are kept inactive on this page, as __OnOpen__ does for every existing
                // turret.
                if (mSelectedModule.RoomType == BellaRo.Room.Turret)
                {
                    (mSelectedModule as BellaRo.WeaponModule).WeaponController.SetActivateImmediately(false);
                }

                mHasBeenReplaceModules = true;
            }
            else
            {
                Debug.LogError("Replace failed.");
                mHasBeenReplaceModules = false;
            }
        }
        else
        {            
            // Occupied room: the existing module is updated in place with the item's data, after
            // the item's name is copied into that data, so no object is replaced and the flag is
            // cleared. The list is not rebuilt, and the slider stays on the entry just equipped,
            // which the final refresh now matches by reference.
            moduleItem.Data.ItemName = moduleItem.Name;
            mSelectedModule.CopyFromModuleData(moduleItem.Data);
            mSelectedModule.UpdateToSelfModuleData();
            mSelectedModule.UpdateModuleAppearance();
            mSelectedModuleItem = moduleItem;
            mHasBeenReplaceModules = false;

            SpriteEquippedItem.gameObject.SetActive(true);
        }
        OnItemListControllerCurrentIndexChanged(mItemListController.CurrentIndex);
    }

    /// <summary>
    /// In module view the back button is overridden to zoom out, and that override is removed
    /// before navigating to another page.
    /// </summary>
    public override void OnBeforeNavigate(MenuPageType toPage)
    {
        base.OnBeforeNavigate(toPage);

        if (mViewMode == ViewMode.Module)
        {
            InGameMenuController.Current.ResetToDefaultNavigationBackBehavior();
        }
    }

    /// <summary>
    /// Reinstalls the zoom-out back handler when returning to this page while it is still in module
    /// view.
    /// </summary>
    public override void OnNavigateBackTo(UIPageNavigateBackArgument arg)
    {
        base.OnNavigateBackTo(arg);
        if (mViewMode == ViewMode.Module)
        {
            InGameMenuController.Current.OverrideNavigationBackBehavior(OverriddenNavigateBackHandler);
        }
    }

    /// <summary>
    /// The actual setup runs as a coroutine starting one frame later.
    /// </summary>
    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);
        StartCoroutine(__OnOpen__(arg));
    }

    /// <summary>
    /// Takes the ship over for editing. It saves the ship's transform state, moves it under
    /// ShipContainer at the origin and waits a frame. It then switches off turret activation,
    /// floating, engine jets, ladders, doors, manned effects and room gauges, and gathers the
    /// module drawers. Finally it animates to ship view and, if requested, zooms to a focused room.
    /// </summary>
    private IEnumerator __OnOpen__(UIPageArgument arg)
    {
        yield return null;

        this.mPageType = MenuPageType.ModuleInstall;
        // The argument must be a ModuleInstallUIPageArgument, because Ship is read from it
        // immediately.
        ModuleInstallUIPageArgument cArg = arg as ModuleInstallUIPageArgument;
        mShip = cArg.Ship;
        mCallerPageType = cArg.CallerPageType;

        // Saved before any change, so OnClose can put the ship back as it was.
        mSavedShipParent = mShip.transform.parent;
        mSavedShipLocalPosition = mShip.transform.localPosition;
        mSavedShipLocalScale = mShip.transform.localScale;
        mSavedShipIsActive = mShip.gameObject.activeSelf;

        mShip.CalculateBoundingSphere();
        mShip.transform.parent = ShipContainer;
        mShip.transform.localPosition = Vector3.zero;
        mShip.gameObject.SetActive(true);

        // One more frame passes after the ship is reactivated, before its drawer and modules are
        // touched.
        yield return null;

        mShip.Drawer.SetInteriorVisible(true);

        for (int i = 0; i < mShip.Modules.Count; i++)
        {
            // Turret weapons are told not to activate immediately while the ship is shown here.
            if (mShip.Modules[i].RoomType == BellaRo.Room.Turret)
            {
                WeaponController wc = (mShip.Modules[i] as BellaRo.WeaponModule).WeaponController;
                wc.SetActivateImmediately(false);
            }
        }
        // Turn off FloatingAnimator
        FloatingAnimator floatingAnimator = mShip.gameObject.GetComponent<FloatingAnimator>();
        if (floatingAnimator != null)
        {
            floatingAnimator.SetFloating(false);
        }

        // turn off jet particles
        for (int i = 0; i < mShip.Modules.Count; i++)
        {
            if (mShip.Modules[i].RoomType == BellaRo.Room.Engine)
            {
                BellaRo.EngineModule engine = (mShip.Modules[i] as BellaRo.EngineModule);
                engine.TemporaryStopJetParticle();
            }
        }

        // turn off ladders
        mShipBody = mShip.Drawer.ShipBody.GetComponent<ShipBodyController>();
        mShipDrawer = mShip.Drawer;
        for (int i = 0; i < mShipDrawer.Ladders.Count; i++)
        {
            mShipDrawer.Ladders[i].SetActive(false);
        }

        for (int i = 0; i < mShipDrawer.Doors.Count; i++)
        {
            mShipDrawer.Doors[i].SetActive(false);
        }

        // Drawers start in their normal state, and each one goes into mModuleDrawers for fading.
        mModuleDrawers.Clear();
        for (int i = 0; i < mShip.Modules.Count; i++)
        {
            ModuleDrawer drawer = mShip.Modules[i].Drawer;
            drawer.ChangeToNormal(true);
            if (drawer != null)
            {
                mModuleDrawers.Add(drawer);
            }

            BellaRo.Module module = mShip.Modules[i];
            if (module.RoomType == BellaRo.Room.Turret)
            {
                (module as BellaRo.WeaponModule).MannedEffect.SetActive(false);
            }
            if (module.RoomType == BellaRo.Room.Bridge)
            {
                (module as BellaRo.BridgeModule).MannedEffect.SetActive(false);
            }
            if (module.RoomType == BellaRo.Room.Cloak)
            {
                (module as BellaRo.CloakModule).MannedEffect.SetActive(false);
            }
            if (module.RoomType == BellaRo.Room.Shield)
            {
                (module as BellaRo.ShieldModule).MannedEffect.SetActive(false);
            }
            if (module.RoomType == BellaRo.Room.Engineering)
            {
                (module as BellaRo.EngineeringModule).MannedEffect.SetActive(false);
            }
            if (module.RoomType == BellaRo.Room.Radar)
            {
                (module as BellaRo.RadarModule).MannedEffect.SetActive(false);
            }
        }

        // torn off room guage
        RoomGuageController[] guageControllers = mShip.gameObject.GetComponentsInChildren<RoomGuageController>();
        // GetComponentsInChildren without includeInactive finds only the active gauges. OnClose
        // passes true, so the gauges hidden here are found again.
        for (int i = 0; i < guageControllers.Length; i++)
        {
            guageControllers[i].gameObject.SetActive(false);
        }

        // The ship camera starts on the left half of the screen. Example at 1920 by 1080: the
        // click area is x below 960 and y from 216 to 864 pixels.
        ShipCamera.rect = new Rect(0f, 0.1f, 0.5f, 0.7f);
        mShipRoomSelectableArea = new Vector4(0f, 0.2f * Screen.height, 0.5f * Screen.width, 0.8f * Screen.height);

        mSelectedModule = null;
        mShipAlpha = 1f;
        mHasBeenReplaceModules = false;

        SpriteEquippedItem.gameObject.SetActive(false);

        // Until the opening transition ends, back does nothing; the end of SwitchToShipView's
        // transition restores the default back behavior.
        InGameMenuController.Current.OverrideNavigationBackBehavior(DummyOverriddenNavigateBackHandler);
        SwitchToShipView(0.3f);

        mOnFinishInstallRewardedModule = null;
        if (cArg.IsImmediatelySwitchToModuleViewWhenOpen)
        {
            mOnFinishInstallRewardedModule = cArg.OnFinishInstallRewardedModule;
            // An empty-space slot standing for the item's module type is preferred, and FindModule
            // is used only when no such slot exists.
            if (cArg.FocusedModuleItem != null)
            {
                byte roomType = cArg.FocusedModuleItem.GetModuleType();
                BellaRo.Module module = null;
                for (int i = 0; i < mShip.Modules.Count; i++)
                {
                    if (mShip.Modules[i].RoomType == BellaRo.Room.EmptySpace)
                    {
                        EmptySpaceModule emptyModule = (mShip.Modules[i] as EmptySpaceModule);
                        if (emptyModule.SubtitueRoomType == roomType)
                        {
                            module = emptyModule;
                            break;
                        }
                    }
                }
                if (module == null)
                {
                    module = mShip.FindModule(roomType);
                }
                if (module != null)
                {
                    Debug.Log("Module: " + module.ItemName + " Module type: " + BellaRo.Room.GetRoomTypeAsString(module.RoomType));
                    StartCoroutine(ImmediatelySwitchToModuleViewWhenOpen(module, cArg.FocusedModuleItem));
                }
                else
                {
                    Debug.LogError("Cannot switch to Module view. Due to there is no Room that matches the FocusedModuleItem.");
                }
            }
            else
            {
                Debug.LogError("Cannot switch to Module view, due to FocusedModuleItem is null.");
            }
        }
    }

    /// <summary>
    /// Waits two frames, 0.2 s, and then until the ship-view switch started in __OnOpen__ finishes.
    /// SwitchToModuleView returns without doing anything while that switch is still running.
    /// </summary>
    private IEnumerator ImmediatelySwitchToModuleViewWhenOpen(BellaRo.Module module, BellaRo.ModuleItem selectedModuleItemAtTheBegin)
    {
        yield return null;
        yield return null;
        yield return new WaitForSeconds(0.2f);
        while (mIsUpdatingSwitchView)
        {
            yield return null;
        }
        // mSelectedModule is set before the switch, because UpdateSwitchViewMode uses it to keep
        // that room opaque and to choose the default list index.
        mSelectedModule = module;
        SwitchToModuleView(module, selectedModuleItemAtTheBegin, 0.2f);
    }

    /// <summary>
    /// Returns the ship to its saved parent, position, scale and active state. From the hangar it
    /// hides the interior and saves the team and the hangar. Otherwise it also brings back ladders,
    /// doors, damage states, engine jets and room gauges, refreshes team data if modules were
    /// replaced, saves the game and runs the reward callback once.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();
        if (mCallerPageType == UIPage.MenuPageType.HangarShipMng)
        {
            Debug.Log("ModuleInstall => HangarShipMng");
            mShip.transform.parent = mSavedShipParent;
            mShip.transform.localPosition = mSavedShipLocalPosition;
            mShip.transform.localScale = mSavedShipLocalScale;
            mShip.gameObject.SetActive(mSavedShipIsActive);
            mShip.Drawer.SetInteriorVisible(false, true);
            BellaRo.Hangar.Current.SaveTeam(mShip.Team, mShip.Team.ReferenceGuid);
            BellaRo.Hangar.Current.Save();
        }
        else
        {
            Debug.Log("ModuleInstall => MainMenu");
            ShipDrawer shipDrawer = mShip.Drawer;
            for (int i = 0; i < mShipDrawer.Ladders.Count; i++)
            {
                shipDrawer.Ladders[i].SetActive(true);
            }

            for (int i = 0; i < mShipDrawer.Doors.Count; i++)
            {
                shipDrawer.Doors[i].SetActive(true);
            }

            mModuleDrawers.Clear();
            for (int i = 0; i < mShip.Modules.Count; i++)
            {
                ModuleDrawer drawer = mShip.Modules[i].Drawer;
                drawer.ChangeToNormal(true);
                if (drawer != null)
                {
                    mModuleDrawers.Add(drawer);
                }
            }

            // Broken modules return to their damaged look, and the others to normal.
            for (int i = 0; i < mModuleDrawers.Count; i++)
            {
                if (mModuleDrawers[i].Module.IsBroken)
                {
                    mModuleDrawers[i].ChangeToDamaged(true);
                }
                else
                {
                    mModuleDrawers[i].ChangeToNormal(true);
                }
            }
            mShip.transform.parent = mSavedShipParent;
            mShip.transform.localPosition = mSavedShipLocalPosition;
            mShip.transform.localScale = mSavedShipLocalScale;
            mShip.gameObject.SetActive(mSavedShipIsActive);
            // Turn on jet particles
            for (int i = 0; i < mShip.Modules.Count; i++)
            {
                if (mShip.Modules[i].RoomType == BellaRo.Room.Engine)
                {
                    BellaRo.EngineModule engine = (mShip.Modules[i] as BellaRo.EngineModule);
                    engine.RestoreFromTemporaryStopJetParticle();
                }
            }

            // turn on room guage
            RoomGuageController[] guageControllers = mShip.gameObject.GetComponentsInChildren<RoomGuageController>(true);
            for (int i = 0; i < guageControllers.Length; i++)
            {
                guageControllers[i].gameObject.SetActive(true);
            }

            // mShip is cleared only on this path; the hangar path keeps its reference.
            mShip = null;

            if (mHasBeenReplaceModules)
            {
                Game.Current.MarkCachePlayerTeamLevelOutdate();

                if (BattleUI.Current != null)
                {
                    BattleUI.Current.RefreshWeaponSkillCards();
                }
            }
            Game.Current.SaveData();
            // The callback is invoked once and then cleared, so it cannot run again on a later
            // close.
            if (mOnFinishInstallRewardedModule != null)
            {
                mOnFinishInstallRewardedModule();
                mOnFinishInstallRewardedModule = null;                
            }
        }
    }

	/// <summary>
	/// Checks a click against mShipRoomSelectableArea in screen pixels. The left bound is fixed at
	/// 0, and the z component is the exclusive right bound. Example with the ship-view area at 1920
	/// by 1080: (500, 300) is inside and (1000, 300) is not.
	/// </summary>
	private bool IsMousePositionInShipArea(Vector3 mousePos)
	{
        return (mousePos.x >= 0 && mousePos.x < mShipRoomSelectableArea.z &&
                                    mousePos.y >= mShipRoomSelectableArea.y
                                && mousePos.y <= mShipRoomSelectableArea.w);
	}

    /// <summary>
    /// Divides the width plus 2 by the height of the ship's bounding rectangle, where topLeft.y
    /// lies above bottomRight.y. Example: top left (0, 5) and bottom right (8, 1) give (8 + 2) / 4
    /// = 2.5.
    /// </summary>
    private float FindShipAspectRatio(BellaRo.Ship ship)
    {
        Vector3 topLeft = Vector3.zero;
        Vector3 bottomRight = Vector3.zero;
        ship.GetShipBoundingRectangle(out topLeft, out bottomRight);
        return (  ((bottomRight.x - topLeft.x) + 2 ) / (topLeft.y - bottomRight.y));
    }

    /// <summary>
    /// Handles room picking, only in ship view and only for a press inside the ship area on this
    /// page's input layer.
    /// </summary>
    public override void FrameUpdate(float deltaTime)
    {
		base.FrameUpdate (deltaTime);

		if (InputWrapper.GetMouseButtonDown(0, this.ReceiveInputLayer) == true)
        {
			Vector3 mousePos = InputWrapper.MousePosition;
            if (IsMousePositionInShipArea(mousePos) && mViewMode == ViewMode.Ship)
            {
                // The ray point is taken at the negated camera z, which lies on the plane z = 0
                // when the camera looks straight along +z. That point is converted to ship
                // coordinates to find the block under the cursor.
                Ray ray = ShipCamera.ScreenPointToRay(Input.mousePosition);
                Vector3 p = ray.GetPoint(-ray.origin.z);
                BellaRo.Block block = mShip.FindBlock(mShip.WorldToShipPosition(p));
                // Blocks outside any room are ignored, and a room click opens module view with no
                // preselected item.
                if (block != null && block.RoomType != BellaRo.Settings.ROOM_NONE)
                {
                    Debug.Log(string.Format("[ModuleInstallUI] Click on module: {0}", BellaRo.Room.GetRoomTypeAsString(block.Room.Module.RoomType)));
                    mSelectedModule = block.Room.Module;
                    SwitchToModuleView(mSelectedModule, null);
                }
            }
        }
    }

    /// <summary>
    /// Decides whether the selected room may be unequipped, and if not why, then rebuilds the
    /// candidate list. For an occupied room the equipped item goes first, followed by every module
    /// item in cargo whose module type matches the room. For an empty slot only the cargo items of
    /// its substitute type are listed.
    /// </summary>
    private void ReloadAvailableModuleItems()
    {
        mAvailableModuleItems.Clear();
        byte roomType = mSelectedModule.RoomType;
        int notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_NONE; // 0 none 1 cargo 2 crew 3 Bridge 4 Engine
        bool isAllowUnequip = true;
        // Empty slots cannot be unequipped and keep the none reason; the list is built for their
        // substitute type.
        if (roomType == BellaRo.Room.EmptySpace)
        {
            isAllowUnequip = false;
            roomType = (mSelectedModule as EmptySpaceModule).SubtitueRoomType;
            notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_NONE;
        }
        else
        {
            // Bridge and engine rooms can never be unequipped, and prison and VIP rooms only while
            // unoccupied.
            if (roomType == BellaRo.Room.Bridge)
            {
                isAllowUnequip = false;
                notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_BRIDGE;
            }
            else if (roomType == BellaRo.Room.Engine)
            {
                isAllowUnequip = false;
                notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_ENGINE;
            }
            else if (roomType == BellaRo.Room.Prison)
            {
                BellaRo.PrisonModule prisonModule = (mSelectedModule as BellaRo.PrisonModule);
                if (prisonModule.HasPrisoner)
                {
                    isAllowUnequip = false;
                    notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_STILL_HAS_PRISONER_IN_ROOM;
                }
            }
            else if (roomType == BellaRo.Room.VIP)
            {
                BellaRo.VIPModule vipModule = (mSelectedModule as BellaRo.VIPModule);
                if (vipModule.HasVIP)
                {
                    isAllowUnequip = false;
                    notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_STILL_HAS_VIP_IN_ROOM;
                }
            }
            else if (roomType == BellaRo.Room.Cargo)
            {
                // A cargo room is blocked when the cargo without its bonus could not hold the
                // items. Example: size 20, bonus 5 and 16 items give 15 < 16, so it is blocked;
                // with 15 items it is allowed.
                BellaRo.CargoModule cargoModule = (mSelectedModule as BellaRo.CargoModule);
                int cargoSize = mShip.Cargo.GetSize() - cargoModule.CargoSizeBonus;
                if (cargoSize < mShip.Cargo.GetNumberOfTotalItems())
                {
                    isAllowUnequip = false;
                    notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_ITEM_EXCEED_CARGO_SIZE;
                }
            }
            else if (roomType == BellaRo.Room.Barrack)
            {
                // The same check for crew. Example: 4 crew slots, a bonus of 2 and 3 crew aboard
                // give 2 < 3, so it is blocked.
                BellaRo.BarrackModule barrackModule = (mSelectedModule as BellaRo.BarrackModule);
                int crewSlot = mShip.CrewSlot - barrackModule.CrewBonusSlot;
                if (crewSlot < mShip.Team.CrewsOnBoard.Count)
                {
                    isAllowUnequip = false;
                    notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_CREW_EXCEED_CREW_SLOT;
                }
            }

            // Unequipping puts the item into cargo, so with no free cargo slot every occupied room
            // is blocked. The reason becomes the cargo one, except for bridge and engine, which
            // keep their own message.
            if (mShip.Cargo.GetNumberOfAvailableSlots() == 0)
            {
                isAllowUnequip = false;
                if ((notAllowUnEquipReason != NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_BRIDGE) && (notAllowUnEquipReason != NOT_ALLOW_UNEQUIP_REASON_CANNOT_UNEQUIP_ENGINE))
                {
                    notAllowUnEquipReason = NOT_ALLOW_UNEQUIP_REASON_ITEM_EXCEED_CARGO_SIZE;
                }
            }
            // For occupied rooms, index 0 of the list is the equipped item.
            mAvailableModuleItems.Add(mSelectedModuleItem);
        }

        // Find available items           
        for (int i = 0; i < mShip.Cargo.GetNumberOfTotalItems(); i++)
        {
            // Only items of the module family whose module type equals roomType are offered.
            BellaRo.Item item = mShip.Cargo.GetItemAt(i);
            if (item.GetItemFamily() == BellaRo.Settings.ITEM_FAMILY_MODULE)
            {
                BellaRo.ModuleItem moduleItem = (item as BellaRo.ModuleItem);
                if (moduleItem.GetModuleType() == roomType)
                {
                    mAvailableModuleItems.Add(moduleItem);
                }
            }
        }

        mIsAllowUnequipModule = isAllowUnequip;
        mNotAllowUnEquipReason = notAllowUnEquipReason;
    }

    /// <summary>
    /// Zooms onto a room. For an occupied room a fresh item is built from the module's current data
    /// with Item.NOT_ASSIGNED and the module's redemption price; this new object becomes
    /// mSelectedModuleItem and list index 0. The list is rebuilt before the animation starts, so
    /// UpdateSwitchViewMode can pick the starting index, and selectedModuleItem is stored for that
    /// step. Ship alpha goes to 0 and the camera viewport's y to 0.25.
    /// </summary>
    private void SwitchToModuleView(BellaRo.Module module, BellaRo.ModuleItem selectedModuleItem, float time = 0.2f)
    {
        if (mIsUpdatingSwitchView)
        {
            return;
        }
        SystemAudio.Instance.ModuleZoomIn();
        SystemAudio.Instance.UIOk();
        if (module.RoomType != BellaRo.Room.EmptySpace)
        {
            BellaRo.ModuleData data = BellaRo.ModuleData.CreateModuleData(module.RoomType);
            module.UpdateToModuleData(data);
            mSelectedModuleItem = BellaRo.ModuleItem.CreateFromModuleData(module.RoomType, data, BellaRo.Item.NOT_ASSIGNED);
            mSelectedModuleItem.RedemptionPrice = module.RedemptionPrice;
        }
        else
        {
            mSelectedModuleItem = null;
        }

        ReloadAvailableModuleItems();
        mItemListController.SetItems(mAvailableModuleItems);

        Vector3 targetPos = module.GetWorldCenter();
        float targetOrthographicSize  = 1.508F;
        // In module view the click area's lower bound rises to half the screen height.
        mShipRoomSelectableArea = new Vector4(0, .5f * Screen.height, 0.5f * Screen.width, .8f * Screen.height);
        mSelectedModuleItemAtBegin = selectedModuleItem;
        StartCoroutine(UpdateSwitchViewMode(targetPos, targetOrthographicSize, 0.0F, 0.25F,
        time,
        ViewMode.Module));
    }

    /// <summary>
    /// Frames the whole ship. The bounding rectangle is padded by 1.16 in height and 1 in width.
    /// The orthographic size is the padded height, unless the camera's aspect cannot fit the padded
    /// width at that size, and the result is then averaged with 1.16. Example: a rectangle 10 wide
    /// and 4 high with aspect 1.6 gives 5.16 × 1.6 = 8.256, under 11, so size = 11 / 1.6 = 6.875,
    /// then (6.875 + 1.16) / 2 ≈ 4.02. The ship fades back to alpha 1 and the viewport's y returns
    /// to 0.1.
    /// </summary>
    private void SwitchToShipView(float time = 0.3f)
    {
        if (mIsUpdatingSwitchView)
        {
            return;
        }

        Vector3 topLeft = Vector3.zero;
        Vector3 bottomRight = Vector3.zero;
        mShip.GetShipBoundingRectangle(out topLeft, out bottomRight);
        float boundaryHeight = topLeft.y - bottomRight.y + 1.16f;
        float boundaryWidth = bottomRight.x - topLeft.x + 1f;
        float cameraAspectRatio = ShipCamera.aspect;
        float orthographicSizeBySpecifyHeight = boundaryHeight;
        float orthographicSizeBySpecifyWidth = 1f / cameraAspectRatio * boundaryWidth;

        float targetOrthographicSize = orthographicSizeBySpecifyHeight;
        float width = cameraAspectRatio * orthographicSizeBySpecifyHeight;
        if (width < boundaryWidth)
        {
            targetOrthographicSize = orthographicSizeBySpecifyWidth;
            width = boundaryWidth;
        }

        Vector3 shipCenter = mShip.Center;
        targetOrthographicSize = (targetOrthographicSize + 1.16f) * 0.5f;
         


        mShipRoomSelectableArea = new Vector4(0, .2f * Screen.height, 0.5f * Screen.width, .8f * Screen.height);
        StartCoroutine(UpdateSwitchViewMode(
       shipCenter,
       targetOrthographicSize,
       1.0F,
       0.1F,
       time,
                                     
       ViewMode.Ship));
    }

    /// <summary>
    /// Animates a view change and then applies the target mode. The flag blocks other switches, and
    /// a frame passes before the starting values are read. Over time seconds the coroutine
    /// interpolates the camera position (x and y only), orthographic size and viewport y, the alpha
    /// of the ship body and of every module except the selected one, and the selection panel's
    /// height, then snaps each to its target. Module view ends by choosing the list index and
    /// overriding back, and ship view by restoring materials, reloading ship stats and resetting
    /// back.
    /// </summary>
    private IEnumerator UpdateSwitchViewMode(Vector3 targetPos, float targetOrthographicSize,
        float targetShipAlpha, float targetCameraNormalizeViewport_y,
        float time, ViewMode targetViewMode)
    {
        Debug.Log("StartCoroutine UpdateSwitchViewMode ...");
        mIsUpdatingSwitchView = true;
        yield return null;
        Vector3 currentPos = ShipCamera.transform.position;
        // z is kept, so only x and y move and the camera's depth stays.
        targetPos.z = currentPos.z;
        float currentOrthographicSize = ShipCamera.orthographicSize;
        float currentShipAlpha = mShipAlpha;
        float timer = 0.0F;

        float currentCameraNormalizeViewport_y = ShipCamera.rect.y;

        Vector3 currentModuleSelectionPanelPosition = ModuleSelectionPanel.localPosition;
        // Sets the selection panel's x from the screen width in UI units. Example: 1920 by 1080
        // with a root active height of 1080 gives ratio 0.5, w = 960 and x = -480.
        float ratio = (mRoot != null) ? (mRoot.activeHeight / (float)Screen.height * 0.5f) : 0.5f;
        float w = Screen.width * ratio;

        currentModuleSelectionPanelPosition.x = Mathf.RoundToInt(-0.5f * w);
        ModuleSelectionPanel.localPosition = currentModuleSelectionPanelPosition;

        // The selected room's drawer gets its individual material, and the fade loop skips that
        // room, so it stays opaque while the rest of the ship fades.
        if (targetViewMode == ViewMode.Module)
        {
            for (int i = 0; i < mModuleDrawers.Count; i++)
            {
                ModuleDrawer drawer = mModuleDrawers[i];
                if (drawer.Module == mSelectedModule)
                {
                    drawer.SwitchToIndividualMaterial();
                    break;
                }
            }
            ModuleSelectionPanel.gameObject.SetActive(true);
            if (mAvailableModuleItems.Count == 0)
            {
                SpriteEquippedItem.gameObject.SetActive(false);
            }
            ShipDetailPanel.SetActive(false);
        }
        else if (targetViewMode == ViewMode.Ship)
        {
            ModuleDetailPanel.SetActive(false);
            ShipDetailPanel.SetActive(true);
        }

        // The loop runs about 0.1 seconds past time. Unity's Lerp functions clamp t above 1, so
        // those extra frames hold the targets; example: a time of 0.2 lets t reach about 1.5,
        // which is treated as 1. With time at 0 or below the loop is skipped and every value snaps
        // at once.
        while (time > 0 && timer <= time + 0.1f)
        {
            float t = timer / time;
            ShipCamera.transform.position = Vector3.Lerp(currentPos, targetPos, t);
            ShipCamera.orthographicSize = Mathf.Lerp(currentOrthographicSize, targetOrthographicSize, t);
            Rect rr = ShipCamera.rect;
            rr.y = Mathf.Lerp(currentCameraNormalizeViewport_y, targetCameraNormalizeViewport_y, t);
            ShipCamera.rect = rr;


            mShipAlpha = Mathf.Lerp(currentShipAlpha, targetShipAlpha, t);
            for (int i = 0; i < mModuleDrawers.Count; i++)
            {
                ModuleDrawer drawer = mModuleDrawers[i];
                if (drawer.Module != mSelectedModule)
                {
                    drawer.SetAlpha(mShipAlpha);
                }
            }
            mShipBody.SetAlpha(mShipAlpha);

            // The panel slides from its starting y toward -200 in module view and toward -580 in
            // ship view.
            float destModuleSelectionPanel_y = currentModuleSelectionPanelPosition.y;
            if (targetViewMode == ViewMode.Module)
            {
                destModuleSelectionPanel_y = Mathf.Lerp(destModuleSelectionPanel_y, -200f, t);
            }
            else if (targetViewMode == ViewMode.Ship)
            {
                destModuleSelectionPanel_y = Mathf.Lerp(destModuleSelectionPanel_y, -580, t);
            }
            currentModuleSelectionPanelPosition.y = destModuleSelectionPanel_y;
            ModuleSelectionPanel.localPosition = currentModuleSelectionPanelPosition;
            timer += Time.deltaTime;
            yield return null;
        }
        ShipCamera.transform.position = targetPos;
        ShipCamera.orthographicSize = targetOrthographicSize;

        Rect r = ShipCamera.rect;
        r.y = targetCameraNormalizeViewport_y;
        ShipCamera.rect = r;

        mShipAlpha = targetShipAlpha;
        for (int i = 0; i < mModuleDrawers.Count; i++)
        {
            ModuleDrawer drawer = mModuleDrawers[i];
            if (drawer.Module != mSelectedModule)
            {
                drawer.SetAlpha(mShipAlpha);
            }
        }
        mShipBody.SetAlpha(mShipAlpha);

        Vector3 p = ModuleSelectionPanel.localPosition;
        if (targetViewMode == ViewMode.Module)
        {
            p.y = -200;
        }
        else if (targetViewMode == ViewMode.Ship)
        {
            p.y = -580;
        }
        ModuleSelectionPanel.localPosition = p;

        mViewMode = targetViewMode;
        if (mViewMode == ViewMode.Module)
        {
            ModuleDetailPanel.SetActive(true);
            ShipDetailPanel.SetActive(false);
            // The default index is 0. The one exception is when several items exist, the first is
            // of the empty-space type and the room is occupied; then 1 is used.
            int idx = 0;
            if (mAvailableModuleItems.Count == 1)
            {
                idx = 0;
            }
            else if (mAvailableModuleItems.Count > 1 && mAvailableModuleItems[0].GetModuleType() == BellaRo.Room.EmptySpace)
            {
                if (mSelectedModule.RoomType == BellaRo.Room.EmptySpace)
                {
                    idx = 0;
                }
                else
                {
                    idx = 1;
                }
            }
            if (mAvailableModuleItems.Count > 0)
            {
                // SetCurrentIndex does not raise the slider event, so the handler is called
                // directly to set the buttons and the detail panel.
                if (mSelectedModuleItemAtBegin == null)
                {
                    mItemListController.SetCurrentIndex(idx);
                    OnItemListControllerCurrentIndexChanged(idx);
                }
                else
                {
                    // A requested item is found by reference. If it is not in the list, the
                    // default index is kept, and the request is cleared either way.
                    int fmIdx = -1;
                    for (int i = 0; i < mAvailableModuleItems.Count; i++)
                    {
                        if (mAvailableModuleItems[i] == mSelectedModuleItemAtBegin)
                        {
                            fmIdx = i;
                            break;
                        }
                    }

                    if (fmIdx >= 0)
                    {
                        idx = fmIdx;
                    }

                    mItemListController.SetCurrentIndex(idx);
                    OnItemListControllerCurrentIndexChanged(idx);

                    mSelectedModuleItemAtBegin = null;
                }
            }
            else
            {
                // With no candidates, the equipped marker and the detail panel are hidden.
                SpriteEquippedItem.gameObject.SetActive(false);
                ModuleDetailPanel.SetActive(false);
            }

            InGameMenuController.Current.OverrideNavigationBackBehavior(OverriddenNavigateBackHandler);
        }
        else if (mViewMode == ViewMode.Ship)
        {
            // Back in ship view, every drawer returns to the shared material at full opacity and
            // the selection is cleared. Ship stats are reloaded, so the bars reflect any modules
            // changed while zoomed in.
            for (int i = 0; i < mModuleDrawers.Count; i++)
            {
                ModuleDrawer drawer = mModuleDrawers[i];
                drawer.SwitchToSharedMaterial();
                drawer.SetAlpha(1.0f);
            }
            mShipBody.SetAlpha(1.0f);

            mSelectedModule = null;
            ModuleDetailPanel.SetActive(false);
            ShipDetailPanel.SetActive(true);

            mShip.ReloadBonus();
            mShip.ReloadEvasion();
            mShip.ReloadShield();
            mShip.ReloadAccuracy();
            LblShipName.text = mShip.ShipName;
            HullBar.Set(20f, 100f, mShip.Health, mShip.Health - mShip.HealthDamages);
            ShieldBar.Set(20f, 100f, mShip.Shield, mShip.Shield);
            MissilesBar.Set(20f, 200f, mShip.MagazineSize, mShip.Team.Missiles);
            int possibleMaxEvasion = mShip.GetPossibleMaxEvasion();
            EvasionBar.Set(20f, 100f, possibleMaxEvasion, possibleMaxEvasion);
            MaxCrewsBar.Set(2f, 6f, mShip.CrewSlot, mShip.Team.CrewsOnBoard.Count);

            InGameMenuController.Current.ResetToDefaultNavigationBackBehavior();
        }
        // Cleared last, after all state has been applied, so the next switch starts from the
        // finished mode.
        mIsUpdatingSwitchView = false;
    }

    /// <summary>
    /// Back-button handler for module view: it zooms out to ship view instead of leaving the page.
    /// </summary>
    private IEnumerator OverriddenNavigateBackHandler(bool isAllowBack)
    {
        SystemAudio.Instance.ModuleZoomOut();
        SwitchToShipView(0.3f);

        yield return null;
    }

    /// <summary>
    /// Back-button handler that does nothing. It is installed while the page opens and stays until
    /// SwitchToShipView's transition restores the default behavior.
    /// </summary>
    private IEnumerator DummyOverriddenNavigateBackHandler(bool isAllowBack)
    {
        yield return null;
    }
}
