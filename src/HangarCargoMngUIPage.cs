/*
 * Lets the player move module items between a ship's cargo and the hangar's cargo by drag and
 * drop, and sell a selected item. OnOpen and Refresh build or reuse one DragDropItemController per
 * slot, up to each cargo's size, fill the first slots with items and mark the rest as empty.
 * Dragging an item from one grid turns the other grid into a drop target; that table's fill and
 * empty callbacks then update the cargo model and shift the slot visuals. The shared selectedCargo
 * drives the cursor, the detail panel and the sell button, and OnClose hides all slots and saves
 * the team and the hangar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using BellaRo;
using BellaRo.Utilities;

//hangar cargo management page
public class HangarCargoMngUIPage : UIPage
{
    private const int HANGAR_CARGO_CAP = 50;

    //cargo
    
    public GameObject cargoItemPrefab;
    /// <summary>
    /// Each table gets its full slot list through SetItems and runs the OnFillItem or OnEmptyItem
    /// coroutine when an item lands on it or leaves it.
    /// </summary>
    public DragDropTableViewController shipTable;
    public DragDropTableViewController hangarTable;
    /// <summary>
    /// Each container asks its DropChecker before it accepts a drop, so a full cargo refuses new
    /// items.
    /// </summary>
    public DragDropItemContainer shipContainer;
    public DragDropItemContainer hangerContainer;
    /// <summary>
    /// Selection marker; CargoTouch moves it under the selected slot's body, and it is hidden
    /// whenever the selection is cleared.
    /// </summary>
    public Transform cursor;
    public SPCUIButton sellButton;
    public NGUIButtonEvent addCargoSlotButton;
    public UILabel ShipName;
    public UILabel HangarLabel;

    public UILabel moduleName;
    public UILabel moduleDesc;
    public UILabel moduleAttrName;
    public UILabel moduleAttrValue;

    /// <summary>
    /// Set in OnOpen from the page argument and nulled in OnClose; almost every method reads it, so
    /// they only work while the page is open.
    /// </summary>
    private Ship ship;
    /// <summary>
    /// Slot i shows Cargo.GetItemAt(i) while i is below the item count and is empty after that. The
    /// lists only grow, so controllers are reused across openings instead of being created again.
    /// </summary>
    private List<DragDropItemController> shipCargo;
    private List<DragDropItemController> hangarCargo;
    /// <summary>
    /// Null when nothing is selected; the sell button is enabled only while this is set.
    /// </summary>
    private DragDropItemController selectedCargo;

    private ModuleInstallUIPage.ModuleDetailPanelController moduleDetail;

    void Awake()
    {
        // The page type is also passed to the cash store as the page to return to.
        mPageType = MenuPageType.HangarCargoMng;
        
        //drag-and-drop events
        shipContainer.DropChecker += ShipDropCheck;
        hangerContainer.DropChecker += HangarDropCheck;
        // The fill and empty callbacks are coroutines, so a slot is updated only after its fly
        // animation ends.
        shipTable.OnFillItem += ShipAddCargo;
        hangarTable.OnFillItem += HangarAddCargo;
        shipTable.OnEmptyItem += ShipRemoveCargo;
        hangarTable.OnEmptyItem += HangarRemoveCargo;

        // Compare is off and SetCargoDetail passes the same item for both slots, so the panel
        // shows one item; a null item shows the placeholder text.
        moduleDetail = new ModuleInstallUIPage.ModuleDetailPanelController();
        moduleDetail.LblItemName = moduleName;
        moduleDetail.LblItemDescription = moduleDesc;
        moduleDetail.LblFirstLineAttributeName = moduleAttrName;
        moduleDetail.LblFirstLineAttributeValue = moduleAttrValue;
        moduleDetail.Compare = false;
        moduleDetail.ItemDescriptionIfSelectedModuleItemIsNullWhenCompareIsSetToFalse =
            "No item selected";
        moduleDetail.Initialize();

        shipCargo = new List<DragDropItemController>();
        hangarCargo = new List<DragDropItemController>();
        
        sellButton.GetComponent<NGUIButtonEvent>().OnClicked += SellClick;
        addCargoSlotButton.OnClicked += AddSlotClick;
    }

    public override void OnOpen(UIPageArgument arg)
    {
        base.OnOpen(arg);
        
        // The argument must be a HangarCargoMngUIPageArgument that carries the ship being managed.
        HangarCargoMngUIPageArgument args = arg as HangarCargoMngUIPageArgument;
        ship = args.Ship;

        SetShipLabel(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());
        SetHangarLabel(Hangar.Current.Cargo.GetNumberOfTotalItems(), Hangar.Current.Cargo.GetSize());

        //clear
        selectedCargo = null;
        // Clears any selection left over from the last time the page was open.
        cursor.gameObject.SetActive(false);
        SetCargoDetail(null);

        //ship cargo
        for (int i = 0; i < ship.Cargo.GetSize(); i++)
        {
            DragDropItemController cargoItem;

            // A slot is created only when the list is exactly one short at this index. For
            // example, with 8 controllers and a size of 10, indexes 8 and 9 each instantiate a new
            // one. Dragging a ship slot makes the hangar table the drop target, and releasing it
            // restores the hangar table.
            if (shipCargo.Count == i)
            {
                GameObject newCargo = (GameObject)GameObject.Instantiate(cargoItemPrefab);
                cargoItem = newCargo.GetComponent<DragDropItemController>();
                cargoItem.pressAndHoldDelay = 0.2f;
                cargoItem.OnTouch += CargoTouch;
                cargoItem.OnStartDrag += IgnoreHangarItem;
                cargoItem.OnStopDrag += NoticeHangarItem;

                shipCargo.Add(cargoItem);
            }
            else
            {
                cargoItem = shipCargo[i];
                cargoItem.gameObject.SetActive(true);
            }

            // Items are assumed to be packed at the front of the cargo, at indexes 0 to count-1.
            if (i < ship.Cargo.GetNumberOfTotalItems())
            {
                SetItemData(cargoItem, ship.Cargo.GetItemAt(i) as ModuleItem);
            }
            else
            {
                // An empty slot gets no collider, so it can't be touched, selected or dragged.
                cargoItem.sprite.spriteName = "empty";
                cargoItem.GetComponent<Collider>().enabled = false;
            }
            
        }

        shipTable.SetItems(shipCargo);


        //hangar cargo
        //refreshing cargo bay
        for (int i = 0; i < Hangar.Current.Cargo.GetSize(); i++)
        {
            DragDropItemController cargoItem;

            if (hangarCargo.Count == i)
            {
                GameObject newCargo = (GameObject)GameObject.Instantiate(cargoItemPrefab);
                cargoItem = newCargo.GetComponent<DragDropItemController>();
                cargoItem.pressAndHoldDelay = 0.2f;
                cargoItem.OnTouch += CargoTouch;
                cargoItem.OnStartDrag += IgnoreShipItem;
                cargoItem.OnStopDrag += NoticeShipItem;

                hangarCargo.Add(cargoItem);
            }
            else
            {
                cargoItem = hangarCargo[i];
                cargoItem.gameObject.SetActive(true);
            }

            if (i < Hangar.Current.Cargo.GetNumberOfTotalItems())
            {
                SetItemData(cargoItem, Hangar.Current.Cargo.GetItemAt(i) as ModuleItem);
            }
            else
            {
                cargoItem.sprite.spriteName = "empty";
                cargoItem.GetComponent<Collider>().enabled = false;
            }

        }

        hangarTable.SetItems(hangarCargo);


        // Nothing is selected yet. Unlocking restores dragging that LockAllTable may have turned
        // off.
        sellButton.Disable();
        UnlockAllTable();
    }

    /// <summary>
    /// Fills one slot's visuals from an item and makes the slot touchable. The spread-out empty and
    /// shift code calls this to move data between slots.
    /// </summary>
    private void SetItemData(DragDropItemController item, ModuleItem data)
    {
        item.sprite.spriteName = data.GetThumbnailSpriteName();
        // Resetting to native size first means the scaling below starts from the same size each
        // time and doesn't build on a previous call.
        item.sprite.MakePixelPerfect();

        //resize items
        if (data.GetModuleType() == ModuleType.Weapon)
        {
            // Weapons are scaled to 45% of their native size and floored, with no upper limit.
            item.sprite.width = Mathf.FloorToInt(item.sprite.width * .45f);
            item.sprite.height = Mathf.FloorToInt(item.sprite.height * .45f);
        }
        else
        {
            // Other modules are scaled to 55% and capped at 70 on each side. For example, 200x100
            // becomes 110x55, is capped to 70x55 and is then fitted into that box.
            float width = Mathf.Floor(item.sprite.width * 0.55f);
            float height = Mathf.Floor(item.sprite.height * 0.55f);

            Utility.ResizeUISpriteToFitSize(item.sprite, Mathf.Min(width, 70f), Mathf.Min(height, 70f));
        }

        item.data = data;
        item.GetComponent<Collider>().enabled = true;

        // Items with a rarity above 2 show a particle effect tinted with the rarity color.
        if (data.Data.Rarity > 2)
        {
            item.particle.gameObject.SetActive(true);
            item.particle.gameObject.layer = 31;

            Color c = data.RarityColor;
            // Keeps the particle's own alpha and takes only the hue from the rarity color.
            c.a = item.particle.startColor.a;
            item.particle.startColor = c;
        }
        else
        {
            item.particle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every slot, including extras beyond the current sizes, so the next OnOpen can
    /// reactivate only the ones it needs.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();

        for (int i = 0; i < shipCargo.Count; i++)
        {
            shipCargo[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < hangarCargo.Count; i++)
        {
            hangarCargo[i].gameObject.SetActive(false);
        }

        // Saves the ship's team under its reference GUID and then the hangar, so moves made on
        // this page persist.
        Hangar.Current.SaveTeam(ship.Team, ship.Team.ReferenceGuid);
        Hangar.Current.Save();

        ship = null;
    }

    /// <summary>
    /// Rebuilds both grids from the current cargo model, using the ship set in OnOpen. Unlike
    /// OnOpen, it doesn't call the base page, change the ship or unlock the tables.
    /// </summary>
    public void Refresh()
    {
        SetShipLabel(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());
        SetHangarLabel(Hangar.Current.Cargo.GetNumberOfTotalItems(), Hangar.Current.Cargo.GetSize());

        //clear
        selectedCargo = null;
        cursor.gameObject.SetActive(false);
        SetCargoDetail(null);
        sellButton.Disable();

        //ship cargo
        for (int i = 0; i < ship.Cargo.GetSize(); i++)
        {
            DragDropItemController cargoItem;

            if (shipCargo.Count == i)
            {
                GameObject newCargo = (GameObject)GameObject.Instantiate(cargoItemPrefab);
                cargoItem = newCargo.GetComponent<DragDropItemController>();
                cargoItem.pressAndHoldDelay = 0.2f;
                cargoItem.OnTouch += CargoTouch;
                cargoItem.OnStartDrag += IgnoreHangarItem;
                cargoItem.OnStopDrag += NoticeHangarItem;

                shipCargo.Add(cargoItem);
            }
            else
            {
                cargoItem = shipCargo[i];
                cargoItem.gameObject.SetActive(true);
            }

            if (i < ship.Cargo.GetNumberOfTotalItems())
            {
                SetItemData(cargoItem, ship.Cargo.GetItemAt(i) as ModuleItem);
            }
            else
            {
                cargoItem.sprite.spriteName = "empty";
                cargoItem.GetComponent<Collider>().enabled = false;
            }
        }

        shipTable.SetItems(shipCargo);


        //hangar cargo
        //refreshing cargo bay
        for (int i = 0; i < Hangar.Current.Cargo.GetSize(); i++)
        {
            DragDropItemController cargoItem;

            if (hangarCargo.Count == i)
            {
                GameObject newCargo = (GameObject)GameObject.Instantiate(cargoItemPrefab);
                cargoItem = newCargo.GetComponent<DragDropItemController>();
                cargoItem.pressAndHoldDelay = 0.2f;
                cargoItem.OnTouch += CargoTouch;
                cargoItem.OnStartDrag += IgnoreShipItem;
                cargoItem.OnStopDrag += NoticeShipItem;

                hangarCargo.Add(cargoItem);
            }
            else
            {
                cargoItem = hangarCargo[i];
                cargoItem.gameObject.SetActive(true);
            }

            if (i < Hangar.Current.Cargo.GetNumberOfTotalItems())
            {
                SetItemData(cargoItem, Hangar.Current.Cargo.GetItemAt(i) as ModuleItem);
            }
            else
            {
                cargoItem.sprite.spriteName = "empty";
                cargoItem.GetComponent<Collider>().enabled = false;
            }

        }

        hangarTable.SetItems(hangarCargo);
    }

    /// <summary>
    /// Runs when a hangar slot starts dragging. It turns off colliders on every other filled cell
    /// so they can't catch the drag, and switches the ship table from dragging to accepting drops.
    /// </summary>
    public void IgnoreShipItem(DragDropItemController sender)
    {
        SetEnableCellCollider(false, sender);

        shipTable.dragArea.enabled = false;
        shipTable.dropArea.enabled = true;
    }

    /// <summary>
    /// Same as IgnoreShipItem, but for a ship slot being dragged toward the hangar table.
    /// </summary>
    public void IgnoreHangarItem(DragDropItemController sender)
    {
        SetEnableCellCollider(false, sender);

        hangarTable.dragArea.enabled = false;
        hangarTable.dropArea.enabled = true;
    }

    /// <summary>
    /// Runs when a hangar slot's drag stops, reversing IgnoreShipItem: filled cells get their
    /// colliders back and the ship table goes back to drag mode.
    /// </summary>
    public void NoticeShipItem()
    {
        SetEnableCellCollider(true, null);

        shipTable.dragArea.enabled = true;
        shipTable.dropArea.enabled = false;
    }

    public void NoticeHangarItem()
    {
        SetEnableCellCollider(true, null);

        hangarTable.dragArea.enabled = true;
        hangarTable.dropArea.enabled = false;
    }

    /// <summary>
    /// Only filled cells (index below the item count) are touched, so empty slots stay without
    /// colliders. The exception is the item being dragged; null means no exception.
    /// </summary>
    private void SetEnableCellCollider(bool enable, DragDropItemController exception)
    {
        for (int i = 0; i < shipCargo.Count; i++)
        {
            if (shipCargo[i] != exception && i < ship.Cargo.GetNumberOfTotalItems())
            {
                shipCargo[i].Collider.enabled = enable;
            }
        }

        for (int i = 0; i < hangarCargo.Count; i++)
        {
            if (hangarCargo[i] != exception && i < Hangar.Current.Cargo.GetNumberOfTotalItems())
            {
                hangarCargo[i].Collider.enabled = enable;
            }
        }
    }

    /// <summary>
    /// Turns off every ship slot collider, filled or empty, and stops the hangar grid from
    /// scrolling. The only action left is dragging from the hangar.
    /// </summary>
    public void Tutorial_ForceMoveCloak()
    {
        for (int i = 0; i < shipCargo.Count; i++)
        {
            shipCargo[i].Collider.enabled = false;    
        }

        hangarTable.scrollView.enabled = false;
    }

    /// <summary>
    /// Needs at least one hangar slot, so call it only after OnOpen has built the grid.
    /// </summary>
    public Transform Tutorial_GetCloakModule()
    {
        return hangarCargo[0].body;
    }

    /// <summary>
    /// Returns the third ship slot, so the ship must have at least three cargo slots built.
    /// </summary>
    public Transform Tutorial_GetShipPanel()
    {
        return shipCargo[2].body;
    }

    /// <summary>
    /// Touching the selected item again does nothing. Otherwise the cursor is parented to the item
    /// body and offset by half its width to the right and half its height down.
    /// </summary>
    private void CargoTouch(DragDropItemController item)
    {
        if (selectedCargo != item)
        {
            selectedCargo = item;
            cursor.gameObject.SetActive(true);
            cursor.parent = item.body;
            cursor.localPosition = new Vector3(item.size.x / 2, -item.size.y / 2, 0);
            SetCargoDetail(item.data as ModuleItem);
            // The cursor changed parent, so NGUI is told to find its panel again.
            NGUITools.MarkParentAsChanged(cursor.gameObject);
            sellButton.Enable();

            SystemAudio.Instance.UISelect();
        }
    }

    /// <summary>
    /// Relies on a selection, which is true because the button is enabled only in CargoTouch. The
    /// dialog asks about one unit at the redemption price, and OnConfirmDiscardItem does the sale.
    /// </summary>
    private void SellClick(NGUIButtonEvent obj)
    {
        ModuleItem item = selectedCargo.data as ModuleItem;

        SystemAudio.Instance.UIOk();
        
        ConfirmDialogUI.Instance.ShowConfirmPayment(
            "SELL?",
            item.Name,
            item.RedemptionPrice,
            1,
            OnConfirmDiscardItem);
    }

    /// <summary>
    /// Opens the cash store on its slot tab. The previous page and type are stored so the store can
    /// navigate back here.
    /// </summary>
    private void AddSlotClick(NGUIButtonEvent obj)
    {
        SystemAudio.Instance.UIOk();

        Debug.Log("[HangarCargoMngUIPage] Open Cash store");

        CashStoreUIPage.CashStoreUIPageArgument arg = new CashStoreUIPage.CashStoreUIPageArgument();

        arg.OpenTab = CashStoreUIPage.TabType.Slot;

        arg.previousPage = this;
        arg.previousPageType = this.mPageType;

        InGameMenuController.Current.Next(MenuPageType.CashStore, arg);
        Game.Current.CurrentPlayerProfile.SetGeneralFlag(4ul);
    }

    /// <summary>
    /// The same item goes in both arguments; null clears the panel to its placeholder text.
    /// </summary>
    private void SetCargoDetail(ModuleItem cargo)
    {
        moduleDetail.SetModuleItem(cargo, cargo, 0);
    }

    /// <summary>
    /// When items exceed capacity, the count is wrapped in NGUI color markup. For example, 12 items
    /// with a size of 10 gives "Name ([ff0000]12[-]/10)".
    /// </summary>
    private void SetShipLabel(int itemCount, int cargoSize)
    {
        if (itemCount > cargoSize)
            ShipName.text = ship.ShipName + " ([ff0000]" + itemCount + "[-]/" + cargoSize + ")";
        else
            ShipName.text = ship.ShipName + " (" + itemCount + "/" + cargoSize + ")";
    }

    private void SetHangarLabel(int itemCount, int cargoSize)
    {
        if (itemCount > cargoSize)
            HangarLabel.text = "Hangar ([ff0000]" + itemCount + "[-]/" + cargoSize + ")";
        else
            HangarLabel.text = "Hangar (" + itemCount + "/" + cargoSize + ")";
    }

    /// <summary>
    /// A drop onto the ship is allowed only if its cargo has a free slot.
    /// </summary>
    private bool ShipDropCheck()
    {
        return ship.Cargo.GetNumberOfAvailableSlots() > 0;
    }

    private bool HangarDropCheck()
    {
        return Hangar.Current.Cargo.GetNumberOfAvailableSlots() > 0;
    }

    /// <summary>
    /// The index is read before AddItem, so it is the first empty slot. For example, 3 items fly to
    /// socket 3. The drop check ensured a free slot, so shipCargo has a controller at that index.
    /// </summary>
    private IEnumerator ShipAddCargo(DragDropItemController item)
    {
        int addedIndex = ship.Cargo.GetNumberOfTotalItems();

        yield return StartCoroutine(item.FlyTo(shipTable.GetSocketPosition(addedIndex)));

        // Clearing the flag releases the matching remove coroutine on the source table, which
        // waits on it.
        item.flying = false;

        ModuleItem m = item.data as ModuleItem;

        SystemAudio.Instance.UIOk();

        ship.Cargo.AddItem(m);

        SetItemData(shipCargo[addedIndex], m);
        // The new item becomes the selection, which moves the cursor and enables selling.
        CargoTouch(shipCargo[addedIndex]);

        SetShipLabel(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());
        SetHangarLabel(Hangar.Current.Cargo.GetNumberOfTotalItems(), Hangar.Current.Cargo.GetSize());
    }

    /// <summary>
    /// Hangar version of ShipAddCargo: the item flies to the first empty hangar socket, then the
    /// model and visuals are updated.
    /// </summary>
    private IEnumerator HangarAddCargo(DragDropItemController item)
    {
        int addedIndex = Hangar.Current.Cargo.GetNumberOfTotalItems();

        yield return StartCoroutine(item.FlyTo(hangarTable.GetSocketPosition(addedIndex)));

        item.flying = false;

        ModuleItem m = item.data as ModuleItem;

        SystemAudio.Instance.UIOk();

        Hangar.Current.Cargo.AddItem(m);

        SetItemData(hangarCargo[addedIndex], m);
        CargoTouch(hangarCargo[addedIndex]);

        SetShipLabel(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());
        SetHangarLabel(Hangar.Current.Cargo.GetNumberOfTotalItems(), Hangar.Current.Cargo.GetSize());
    }

    /// <summary>
    /// Waits for the dragged slot's flight to the other table to finish, then puts its body back in
    /// its own grid position.
    /// </summary>
    private IEnumerator ShipRemoveCargo(DragDropItemController item)
    {
        while (item.flying)
        {
            yield return null;
        }

        item.body.parent = shipTable.body;
        item.body.localPosition = item.originLocal;

        ModuleItem m = item.data as ModuleItem;

        // Only the model is updated here; the visuals are shifted below.
        ship.Cargo.RemoveItemByName(m);

        int removedIndex = shipCargo.IndexOf(item);
        int count = ship.Cargo.GetNumberOfTotalItems();

        // Closes the gap by copying each next slot's data down. For example, removing index 1 from
        // 5 items leaves a count of 4, so slots 1 to 3 take the data of 2 to 4 and slot 4 is
        // cleared.
        for (int i = removedIndex; i < count; i++)
        {
            DragDropItemController P = shipCargo[i];
            DragDropItemController N = shipCargo[i + 1];

            SetItemData(P, N.data as ModuleItem);
        }

        // Slot count held the last item before removal; it is emptied and made untouchable.
        shipCargo[count].sprite.spriteName = "empty";
        shipCargo[count].GetComponent<Collider>().enabled = false;
        shipCargo[count].data = null;
        shipCargo[count].particle.gameObject.SetActive(false);

        NGUITools.MarkParentAsChanged(item.gameObject);

        SetShipLabel(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());
        SetHangarLabel(Hangar.Current.Cargo.GetNumberOfTotalItems(), Hangar.Current.Cargo.GetSize());
    }

    /// <summary>
    /// Hangar version of ShipRemoveCargo: it waits for the flight, updates the model, then shifts
    /// the hangar slots down.
    /// </summary>
    private IEnumerator HangarRemoveCargo(DragDropItemController item)
    {
        while (item.flying)
        {
            yield return null;
        }

        item.body.parent = hangarTable.body;
        item.body.localPosition = item.originLocal;

        ModuleItem m = item.data as ModuleItem;

        Hangar.Current.Cargo.RemoveItemByName(m);

        int removedIndex = hangarCargo.IndexOf(item);
        int count = Hangar.Current.Cargo.GetNumberOfTotalItems();

        for (int i = removedIndex; i < count; i++)
        {
            DragDropItemController P = hangarCargo[i];
            DragDropItemController N = hangarCargo[i + 1];

            SetItemData(P, N.data as ModuleItem);
        }

        hangarCargo[count].sprite.spriteName = "empty";
        hangarCargo[count].GetComponent<Collider>().enabled = false;
        hangarCargo[count].data = null;
        hangarCargo[count].particle.gameObject.SetActive(false);

        NGUITools.MarkParentAsChanged(item.gameObject);

        SetShipLabel(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());
        SetHangarLabel(Hangar.Current.Cargo.GetNumberOfTotalItems(), Hangar.Current.Cargo.GetSize());
    }

    /// <summary>
    /// Does nothing when the player cancels. The side is chosen by which slot list holds the
    /// selected controller.
    /// </summary>
    private void OnConfirmDiscardItem(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (!result.Answer)
        {
            return;
        }

        if (shipCargo.Contains(selectedCargo))
        {
            ModuleItem m = selectedCargo.data as ModuleItem;

            GoogleAnalyticManager.current.TrackItemSold(selectedCargo.data as ModuleItem, "Module", 1);

            Game.Current.SellItem(ship, m);

            SystemAudio.Instance.Sell();

            // The count is read after the sale, so the same shift as ShipRemoveCargo closes the
            // gap left by the sold item.
            int liftIndex = shipCargo.IndexOf(selectedCargo);
            int count = ship.Cargo.GetNumberOfTotalItems();

            for (int i = liftIndex; i < count; i++)
            {
                DragDropItemController P = shipCargo[i];
                DragDropItemController N = shipCargo[i + 1];

                SetItemData(P, N.data as ModuleItem);
            }


            shipCargo[count].sprite.spriteName = "empty";
            shipCargo[count].GetComponent<Collider>().enabled = false;
            shipCargo[count].data = null;
            shipCargo[count].particle.gameObject.SetActive(false);
        }
        else if (hangarCargo.Contains(selectedCargo))
        {
            ModuleItem m = selectedCargo.data as ModuleItem;

            GoogleAnalyticManager.current.TrackItemSold(selectedCargo.data as ModuleItem, "Module", 1);

            // Hangar items are sold without a ship, through the cargo-specific sale call.
            Game.Current.SellItemFromCargo(m);

            SystemAudio.Instance.Sell();

            int liftIndex = hangarCargo.IndexOf(selectedCargo);
            int count = Hangar.Current.Cargo.GetNumberOfTotalItems();

            for (int i = liftIndex; i < count; i++)
            {
                DragDropItemController P = hangarCargo[i];
                DragDropItemController N = hangarCargo[i + 1];

                SetItemData(P, N.data as ModuleItem);
            }


            hangarCargo[count].sprite.spriteName = "empty";
            hangarCargo[count].GetComponent<Collider>().enabled = false;
            hangarCargo[count].data = null;
            hangarCargo[count].particle.gameObject.SetActive(false);
        }
        // Whichever side was sold from, the selection, detail panel, labels and sell button are
        // reset, and the game data is saved.
        SystemAudio.Instance.Dismiss();

        selectedCargo = null;
        cursor.gameObject.SetActive(false);
        SetCargoDetail(null);

        SetShipLabel(ship.Cargo.GetNumberOfTotalItems(), ship.Cargo.GetSize());
        SetHangarLabel(Hangar.Current.Cargo.GetNumberOfTotalItems(), Hangar.Current.Cargo.GetSize());

        sellButton.Disable();

        Game.Current.SaveData();
    }

    /// <summary>
    /// Stops dragging in both grids until UnlockAllTable; OnOpen always unlocks.
    /// </summary>
    public void LockAllTable()
    {
        shipTable.LockAllDragItem();
        hangarTable.LockAllDragItem();
    }

    public void UnlockAllTable()
    {
        shipTable.UnlockAllDragItem();
        hangarTable.UnlockAllDragItem();
    }

    /// <summary>
    /// Passed to OnOpen to choose which ship's cargo appears next to the hangar.
    /// </summary>
    public class HangarCargoMngUIPageArgument : UIPageArgument
    {
        public Ship Ship;
    }
}
