/*
 * Shows a ship's cargo as a grid of item slots and lets the player pick one, see its details and
 * discard it after confirming. OnOpen fills a pooled list of slot controllers from the ship's
 * cargo, with one slot per unit of capacity plus one per item beyond capacity. CargoTouch sets the
 * selection and the cursor, and DiscardClick asks for confirmation. OnConfirmDiscardItem then
 * removes the item from the cargo and shifts the remaining slots left. When the page is opened for
 * ItemExceedCargoSize, going back is blocked until the count fits the capacity, and the stored
 * callback runs once on close.
 */
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;

public class CargoUIPage : UIPage
{
    /// <summary>
    /// Arguments for OnOpen. OnFinishDiscardExceedItems is only kept when OpenWithPurpose is
    /// ItemExceedCargoSize.
    /// </summary>
    public class CargoUIPageArg : UIPageArgument
    {
        public Ship Ship;
        public Purpose OpenWithPurpose;
        public System.Action OnFinishDiscardExceedItems;
        public CargoUIPageArg()
        {
            Ship = null;
            OpenWithPurpose = Purpose.Regularly;
            OnFinishDiscardExceedItems = null;
        }
    }
    public enum Purpose
    {
        Regularly, ItemExceedCargoSize
    }
    public GameObject cargoItemPrefab;
    public DragDropTableViewController table;
    public DragDropItemContainer container;
    public Transform cursor;

    public SPCUIButton discardButton;

    public UILabel shipCargoTitle;

    public UILabel moduleName;
    public UILabel moduleDesc;
    public UILabel moduleAttrName;
    public UILabel moduleAttrValue;

    public GameObject warningText;

    Purpose mOpeningPurpose;
    Ship ship;
    /// <summary>
    /// Slot controllers in the same order as the ship's cargo items. They are kept between
    /// openings, and OnOpen reuses, grows or trims them.
    /// </summary>
    System.Collections.Generic.List<DragDropItemController> shipCargo;
    System.Collections.Generic.List<DragDropItemController> hangarCargo;
    /// <summary>
    /// The slot last picked by CargoTouch, or null. The discard button is enabled only while this
    /// is set.
    /// </summary>
    DragDropItemController selectedCargo = null;
    ModuleInstallUIPage.ModuleDetailPanelController moduleDetail;
    private System.Action OnFinishDiscardExceedItems = null;

    void Awake()
    {
        mPageType = UIPage.MenuPageType.Cargo;
        // The detail panel is wired to this page's labels before Initialize. With Compare off,
        // SetCargoDetail(null) shows the "No item selected" text.
        moduleDetail = new ModuleInstallUIPage.ModuleDetailPanelController();
        moduleDetail.LblFirstLineAttributeName = moduleAttrName;
        moduleDetail.LblFirstLineAttributeValue = moduleAttrValue;
        moduleDetail.LblItemName = moduleName;
        moduleDetail.LblItemDescription = moduleDesc;
        moduleDetail.Compare = false;
        moduleDetail.ItemDescriptionIfSelectedModuleItemIsNullWhenCompareIsSetToFalse = "No item selected";
        moduleDetail.Initialize();
        shipCargo = new System.Collections.Generic.List<DragDropItemController>();
        hangarCargo = new System.Collections.Generic.List<DragDropItemController>();

        // Subscribed once here, so every opening of the page routes discard clicks to
        // DiscardClick.
        discardButton.GetComponent<NGUIButtonEvent>().OnClicked += DiscardClick;
    }

    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);

        // arg must be a CargoUIPageArg with a Ship set.
        CargoUIPageArg carg = arg as CargoUIPageArg;
        ship = carg.Ship;
        mOpeningPurpose = carg.OpenWithPurpose;

        // Selection, cursor and detail panel are reset because the same page object is reused
        // across openings.
        selectedCargo = null;
        cursor.gameObject.SetActive(false);
        SetCargoDetail(null);
        warningText.SetActive(false);

        // In this mode the player cannot go back until OnConfirmDiscardItem brings the count
        // within capacity.
        if (mOpeningPurpose == CargoUIPage.Purpose.ItemExceedCargoSize)
        {
            OnFinishDiscardExceedItems = carg.OnFinishDiscardExceedItems;
            IsAllowBack = false;
            warningText.SetActive(true);
        }

        int cargoSize = ship.Cargo.GetSize();
        int cargoCount = ship.Cargo.GetNumberOfTotalItems();
        // One slot per unit of capacity. The first cargoCount slots hold items, and the rest show
        // the empty sprite with the collider off so they cannot be touched. Example: size 6 with 4
        // items gives 4 filled and 2 empty slots.
        for (int i = 0; i < cargoSize; i++)
        {
            DragDropItemController itemCrtl;
            // Count equals i when every pooled slot is already in use, so a new one is created;
            // otherwise the pooled slot is reactivated.
            if (shipCargo.Count == i)
            {
                GameObject go = Object.Instantiate(cargoItemPrefab);
                itemCrtl = go.GetComponent<DragDropItemController>();
                itemCrtl.enableDrag = false;
                itemCrtl.interactable = false;
                itemCrtl.pressAndHoldDelay = 0.2f;
                itemCrtl.OnTouch += CargoTouch;
                shipCargo.Add(itemCrtl);
            }
            else
            {
                itemCrtl = shipCargo[i];
                itemCrtl.gameObject.SetActive(true);
            }
            if (i < cargoCount)
            {
                SetItemData(itemCrtl, (BellaRo.ModuleItem)ship.Cargo.GetItemAt(i));
            }
            else
            {
                itemCrtl.sprite.spriteName = "empty";
                itemCrtl.GetComponent<Collider>().enabled = false;
            }
        }

        // Items beyond capacity get extra filled slots after the capacity slots. For example, 8
        // items in a size 6 cargo adds slots 6 and 7.
        if (cargoCount > cargoSize)
        {
            for (int i = cargoSize; i < cargoCount; i++)
            {
                DragDropItemController itemCrtl;
                if (shipCargo.Count == i)
                {
                    GameObject go = Object.Instantiate(cargoItemPrefab);
                    itemCrtl = go.GetComponent<DragDropItemController>();
                    itemCrtl.enableDrag = false;
                    itemCrtl.interactable = false;
                    itemCrtl.pressAndHoldDelay = 0.2f;
                    itemCrtl.OnTouch += CargoTouch;
                    shipCargo.Add(itemCrtl);
                }
                else
                {
                    itemCrtl = shipCargo[i];
                    itemCrtl.gameObject.SetActive(true);
                }
                SetItemData(itemCrtl, (BellaRo.ModuleItem)ship.Cargo.GetItemAt(i));
            }
        }

        // Slots left over from an earlier, larger opening are removed so they are not shown.
        int numberOfSlots = Mathf.Max(cargoSize, cargoCount);
        while (shipCargo.Count > numberOfSlots)
        {
            // After CargoTouch the cursor may be a child of a slot body, so it is moved to the
            // main panel before any slot is destroyed.
            cursor.parent = mainPanel.transform;
            DragDropItemController extraItem = shipCargo[shipCargo.Count - 1];
            shipCargo.RemoveAt(shipCargo.Count - 1);
            Destroy(extraItem.gameObject);
        }

        SetTitleText(cargoCount, cargoSize);
        table.SetItems(shipCargo);

        UIScrollView scrollView = table.dragPanel.GetComponent<UIScrollView>();
        if (scrollView.movement == UIScrollView.Movement.Vertical)
        {
            // Scrolling is enabled only when the rows do not fit the view. Example: a size of 12
            // with 4 columns gives 3 rows. In a 300-pixel view, scrolling turns on only if a row
            // is taller than 100. A partial last row counts as a full row.
            int numberOfRows = (numberOfSlots + table.col - 1) / table.col;
            int heightOfRow = cargoItemPrefab.GetComponent<UISprite>().height;
            scrollView.enabled = heightOfRow > table.dragPanel.GetComponent<UIPanel>().GetViewSize().y / numberOfRows;
        }
        // Nothing is selected yet, so discard stays off until CargoTouch.
        discardButton.Disable();
    }

    public override void OnClose()
    {
        base.OnClose();
        // The callback runs once and is then cleared, so a later close does not call it again.
        if (mOpeningPurpose == CargoUIPage.Purpose.ItemExceedCargoSize)
        {
            if (OnFinishDiscardExceedItems != null)
            {
                OnFinishDiscardExceedItems();
                OnFinishDiscardExceedItems = null;
            }
        }
    }

    public override void DidTransitionEnd()
    {
        // Springs the table's parent toward its current local position.
        SpringPanel spring = SpringPanel.Begin(table.transform.parent.gameObject, table.transform.parent.localPosition, 13f);
        spring.strength = 8f;
    }

    void SetTitleText(int itemCount, int cargoSize)
    {
        // Counts above capacity are drawn red using NGUI color markup. For example, 8 items in
        // size 6 shows the ship name followed by (8/6), with the 8 in red.
        if (itemCount > cargoSize)
        {
            shipCargoTitle.text = ship.ShipName + " ([ff0000]" + itemCount + "[-]/" + cargoSize + ")";
        }
        else
        {
            shipCargoTitle.text = ship.ShipName + " (" + itemCount + "/" + cargoSize + ")";
        }
    }

    void SetItemData(DragDropItemController item, BellaRo.ModuleItem data)
    {
        item.sprite.spriteName = data.GetThumbnailSpriteName();
        item.sprite.MakePixelPerfect();
        // Weapon thumbnails are scaled to 35% of their pixel-perfect size. Others are halved and
        // then fitted within at most 60 by 60. For example, a 100 by 80 sprite is fitted to 50 by
        // 40, and a 160 by 140 sprite to 60 by 60.
        if (data.GetModuleType() == ModuleType.Weapon)
        {
            item.sprite.width = Mathf.FloorToInt(0.35f * item.sprite.width);
            item.sprite.height = Mathf.FloorToInt(0.35f * item.sprite.height);
        }
        else
        {
            item.sprite.MakePixelPerfect();
            float w = Mathf.Floor(0.5f * item.sprite.width);
            float h = Mathf.Floor(0.5f * item.sprite.height);
            Utility.ResizeUISpriteToFitSize(item.sprite, Mathf.Min(w, 60f), System.Math.Min(h, 60f));
        }
        item.data = data;
        // Re-enabled because empty slots have their collider turned off.
        item.GetComponent<Collider>().enabled = true;
        // Items with rarity above 2 show the particle effect, tinted with the rarity color but
        // keeping the particle's own alpha.
        if (data.Data.Rarity > 2)
        {
            item.particle.gameObject.SetActive(true);
            item.particle.gameObject.layer = 31;
            Color c = data.RarityColor;
            c.a = item.particle.startColor.a;
            item.particle.startColor = c;
        }
        else
        {
            item.particle.gameObject.SetActive(false);
        }
    }

    void CargoTouch(DragDropItemController item)
    {
        // Touching the already selected slot does nothing.
        if (selectedCargo != item)
        {
            SystemAudio.Instance.UISelect();
            selectedCargo = item;
            cursor.gameObject.SetActive(true);
            // The cursor is parented to the slot body so it moves with the slot. It is offset by
            // half the slot size to the right and down.
            cursor.parent = item.body;
            cursor.localPosition = new Vector3(item.size.x / 2f, -item.size.y / 2f, 0);
            SetCargoDetail((BellaRo.ModuleItem)item.data);

            // Tells NGUI that the cursor's parent changed, so it is redrawn under its new panel.
            NGUITools.MarkParentAsChanged(cursor.gameObject);
            discardButton.Enable();
        }
    }

    void DiscardClick(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();

        // Removal happens only in OnConfirmDiscardItem, after the player answers.
        ConfirmDialogUI.Instance.Show(
            "[FF0000]Discard[-] this item?",
            ConfirmDialogUI.ConfirmTemplate.Regular,
            OnConfirmDiscardItem,
            ConfirmDialogUI.ButtonOptions.YesNo);
    }

    void SetCargoDetail(ModuleItem cargo)
    {
        // The same item is passed as both arguments, and null clears the panel.
        moduleDetail.SetModuleItem(cargo, cargo, 0);
    }

    void OnConfirmDiscardItem(ConfirmDialogUI.ConfirmDialogResult result)
    {
        // Answering No leaves the cargo and the selection unchanged.
        if (!result.Answer)
        {
            return;
        }

        GoogleAnalyticManager.current.TrackItemSold((ModuleItem) selectedCargo.data,
            "Module",
            1);

        // Read before removal. If the cargo was over capacity, its last slot is an overflow slot
        // and is destroyed below; otherwise that slot becomes an empty capacity slot.
        bool isExceed = ship.Cargo.IsItemsExceed();
        ModuleItem moduleItem = (ModuleItem)selectedCargo.data;
        ship.Cargo.RemoveItemByName(moduleItem);

        // Each slot after the removed one takes the data of the slot that follows it, which relies
        // on slot order matching cargo order. Example: 5 items in size 6, discarding index 1,
        // leaves 4 items. Slots 1 to 3 copy from slots 2 to 4, and slot 4 is blanked.
        int index = shipCargo.IndexOf(selectedCargo);
        int cargoCount = ship.Cargo.GetNumberOfTotalItems();
        for (int i = index; i < cargoCount; i++)
        {
            DragDropItemController thisItem = shipCargo[i];
            DragDropItemController nextItem = shipCargo[i + 1];
            SetItemData(thisItem, (BellaRo.ModuleItem)nextItem.data);
        }
        if (isExceed)
        {
            // As in OnOpen, the cursor leaves the slot before that slot is destroyed.
            cursor.parent = mainPanel.transform;
            DragDropItemController lastItem = shipCargo[cargoCount];
            shipCargo.Remove(lastItem);
            Destroy(lastItem.gameObject);
        }
        else
        {
            shipCargo[cargoCount].sprite.spriteName = "empty";
            shipCargo[cargoCount].GetComponent<Collider>().enabled = false;
            // Clearing data keeps the blank slot from still pointing at the discarded item.
            shipCargo[cargoCount].data = null;
            shipCargo[cargoCount].particle.gameObject.SetActive(false);
        }

        SetTitleText(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());

        SystemAudio.Instance.Dismiss();
        selectedCargo = null;
        discardButton.Disable();
        cursor.gameObject.SetActive(false);
        SetCargoDetail(null);

        // Once the count fits the capacity, back is allowed again and the warning hides. Closing
        // the page then runs the stored callback.
        if (!ship.Cargo.IsItemsExceed())
        {
            IsAllowBack = true;
            warningText.SetActive(false);
        }
    }
}
