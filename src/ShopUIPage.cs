/*
 * Runs a two-tab shop page that shows one table: the beacon shop's stock to buy (tab 0) or the
 * ship's cargo to sell (tab 1). The table's data callbacks branch on currentTab. OnOpen looks up
 * the shop for the player's sector, galaxy and beacon, restocks it if due and selects the store
 * tab. OnClose saves the shop, and it saves game data only if a trade happened. A plain cell
 * selection opens the item detail page. A buy/sell button press sets actionClicked before
 * selecting its cell, which makes SelectionDidChanged show confirmation dialogs instead.
 */
using System;
using UnityEngine;
using BellaRo;
using BellaRo.Utilities;

public class ShopUIPage : UIPage
{
	public NGUIButtonEvent storeButton;
	public NGUIButtonEvent cargoButton;
	public Transform storeTitle;
	public Transform cargoTitle;
	public UISprite storePanel;
	public UISprite cargoPanel;
	public UILabel cargoText;
	public UILabel restockRefresh;
	public UILabel restockLabel;
	public UILabel restockTime;
	public JALRATOTableViewController table;
	public UIScrollView tableScroll;
	
	public enum TabType
	{
		Store, Cargo
	}
	
	/// <summary>
	/// 0 is store and 1 is cargo. Awake sets -1 so that the first SetTab(0) is not skipped as a
	/// repeat and no previous tab is reset.
	/// </summary>
	int currentTab;
	Tab[] tabs;
	Ship ship;
	BeaconShop shop;
	Beacon beacon;
	/// <summary>
	/// Holds the countdown last written to restockTime so DeferUpdate redraws only on change.
	/// OnOpen resets it to -1 to force a redraw.
	/// </summary>
	long lastRestockCountdownTicks;
	/// <summary>
	/// BuySellClicked sets this, and SelectionDidChanged reads it and clears it.
	/// </summary>
	bool actionClicked;
	/// <summary>
	/// Set by a confirmed trade on this page, or by the detail page's true result; OnClose saves
	/// game data only when it is set.
	/// </summary>
	bool tradeOccur;
	ModuleItem selectedItem;
	ItemDetailUIPage.ItemDetailUIPageArgument itemDetailUIPageArg;
	
	private void Awake()
	{
		mPageType = MenuPageType.Shop;
		
		storeButton.OnClicked += Tab_OnClicked;
		cargoButton.OnClicked += Tab_OnClicked;
		
		// Indices match currentTab values: 0 store, 1 cargo.
		tabs = new Tab[2];
		tabs[0] = new Tab();
		tabs[0].Panel = storePanel;
		tabs[0].Title = storeTitle;
		
		tabs[1] = new Tab();
		tabs[1].Panel = cargoPanel;
		tabs[1].Title = cargoTitle;
		
		// The table pulls its contents through these callbacks instead of being given a list.
		table.TableViewGetItemDataAt = GetItemDataAt;
		table.TableViewGetNumberOfItems = GetNumberOfItems;
		table.TableViewSelectionDidChanged = SelectionDidChanged;
		itemDetailUIPageArg = new ItemDetailUIPage.ItemDetailUIPageArgument();
		
		currentTab = -1;
	}
	
	public StoreTableViewCellController GetItemCellAt(int row, int col)
	{
		return (StoreTableViewCellController) table.GetCellControllerBy(row, col);
	}
	
	/// <summary>
	/// The item is picked by col alone; row only locates the cell controller. When a controller
	/// exists, it also gets its price and action text and has its button wired. Returns null for an
	/// out-of-range col or when no tab is set.
	/// </summary>
	Item GetItemDataAt(JALRATOTableViewController sender, int row, int col)
	{
		StoreTableViewCellController c = (StoreTableViewCellController) sender.GetCellControllerBy(row, col);
		
		if (c != null) {
			// Remove any previous click event handler
			c.button.OnClicked -= BuySellClicked;
			// Removing the handler before adding it means a controller that is asked for data many
			// times still holds exactly one BuySellClicked subscription.
			c.button.OnClicked += BuySellClicked;
		}
		
		if (currentTab == 0 && col >= 0 && col < shop.NumberOfItems) {
			Item item = shop.Items[col];
			
			if (c != null) {
				// Store rows show the purchase Price, and cargo rows show RedemptionPrice.
				c.price.text = item.Price.ToString();
				c.action.text = "BUY";
			}
			
			return item;
			
		} else if (currentTab == 1 && col >= 0 && col < ship.Cargo.GetNumberOfTotalItems()) {
			Item item = ship.Cargo.GetItemAt(col);
			
			if (c != null) {
				c.price.text = item.RedemptionPrice.ToString();
				c.action.text = "SELL";
			}
			
			Debug.Log(string.Format("Item [{0}] : {1}", item.Name, item.RedemptionPrice));
			
			return item;
			
		} else {
			return null;
		}
	}

	/// <summary>
	/// Matches the bounds GetItemDataAt accepts, and returns 0 before any tab is chosen.
	/// </summary>
	int GetNumberOfItems(JALRATOTableViewController sender)
	{
		if (currentTab == 0) {
			return shop.NumberOfItems;
		} else if (currentTab == 1) {
			return ship.Cargo.GetNumberOfTotalItems();
		} else {
			return 0;
		}
	}
	
	void SelectionDidChanged(JALRATOTableViewController sender)
	{
		SystemAudio.Instance.UIOk();
		
		JALRATOTableViewCell cell = table.GetSelectedCellsAt(0);
		selectedItem = (ModuleItem)GetItemDataAt(table, cell.Row, cell.Column);
		
		// A plain selection reuses the single argument object created in Awake, refilling it each
		// time before opening the detail page.
		if (!actionClicked)
		{
			itemDetailUIPageArg.Item = selectedItem;
			itemDetailUIPageArg.OpeningPurpose = currentTab == 0 ? ItemDetailUIPage.Purpose.Buy : ItemDetailUIPage.Purpose.Sell;
			itemDetailUIPageArg.ShipBuyer = ship;
			itemDetailUIPageArg.ShopSeller = shop;
			
			InGameMenuController.Current.Next(MenuPageType.ItemDetail, itemDetailUIPageArg);
			
		} else {
			if (currentTab == 0) {
				// Gold is checked before ownership. An owned item gets an extra yes/no through
				// OnBuyItem, which then shows the same payment confirmation.
				if (Game.Current.CurrentPlayerProfile.Gold >= selectedItem.Price) {
					if (Game.Current.Team.IsItemAlreadOwn(selectedItem)) {
						ConfirmDialogUI.Instance.Show("You already own this item,\nbuy another one?", 
						                              ConfirmDialogUI.ConfirmTemplate.Regular, 
						                              OnBuyItem, ConfirmDialogUI.ButtonOptions.YesNo);
					} else {
						ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", selectedItem.Name, 
						                                            selectedItem.Price, 1, OnConfirmBuySellItem);
					}
				} else {
					ConfirmDialogUI.Instance.Show(
						string.Format("You don't have enough gold to buy this item."),
				        ConfirmDialogUI.ConfirmTemplate.Warning,
				        null,
				        ConfirmDialogUI.ButtonOptions.Ok
					);
				}
			} else {
				ConfirmDialogUI.Instance.ShowConfirmPayment("SELL?", selectedItem.Name, 
				                                            selectedItem.RedemptionPrice, 1, OnConfirmBuySellItem);
			}
		}
		// Cleared on every selection so the next selection without a button press goes to the
		// detail page.
		actionClicked = false;
	}
	
	private void Start()
	{
	}

	public override void OnOpen(UIPageArgument arg)
	{
		base.OnOpen(arg);

		ShopUIPageArgument shopArg = arg as ShopUIPageArgument;
				
		int currentSector = Game.Current.CurrentPlayerProfile.Sector;
		int currentArea = Game.Current.CurrentPlayerProfile.Galaxy;
		
		// The shop is keyed by sector, galaxy and the beacon passed in the argument.
		shop = BeaconShop.GetOrCreateShop(currentSector, currentArea, shopArg.Beacon);
		beacon = shopArg.Beacon;
		ship = shopArg.Ship;
		
		GoogleAnalyticManager.current.TrackEvent("Shop", "Open", currentSector + "_" + currentArea, 1);
		
		// Order matters: the central restock time and this shop's last restock time are recorded
		// before restocking, so the restock happens once for this beacon. When no restock is due,
		// the shop is saved only if CheckRestockingItemOfTheDay returns true.
		if (shop.ShouldRestock()) {
			BeaconShop.UpdateCentralRestockTime();
			shop.UpdateLastRestockTime();      // make sure last restock time only update once for this beacon in UI.
			
			shop.Restock();
			shop.CheckRestockingItemOfTheDay();
			
			BeaconShop.SaveShop(currentSector, currentArea, beacon, shop);
			
		} else if (shop.CheckRestockingItemOfTheDay()) {
			BeaconShop.SaveShop(currentSector, currentArea, beacon, shop);
		}
		
		// Runs after any restock so that freshly stocked items are matched against the module
		// database too.
		Utility.SyncShopModuleItemsWithDatabase(shop, ModuleItemDB.CachedAllModuleItemsDB);
		
		SetTab(0);
		
		table.ReloadAllCellControllers();
		UpdateRestock();
		UpdateCargoSlotInfo();
		
		// Forces the next DeferUpdate to write the countdown again.
		lastRestockCountdownTicks = -1;
		
		actionClicked = tradeOccur = false;
		
		// A special item in the first cell is given the shop so its cell can use the beacon shop.
		if (GetItemDataAt(table, 0, 0) != null && GetItemDataAt(table, 0, 0).IsSpecialItem) {
			GetItemCellAt(0, 0).SetBeacon(shop);
		}
	}
	
	public override void OnNavigateBackTo(UIPageNavigateBackArgument arg)
	{
		base.OnNavigateBackTo(arg);
		
		// The detail page returns a bool: true means a trade was made there, so the selection is
		// cleared and the cargo count is refreshed.
		if (arg != null && arg.BackFromPageType == MenuPageType.ItemDetail) {
			if (arg.Argument != null && ((bool)arg.Argument == true)) {
				tradeOccur = true;
				table.DeselectAll(false);
				UpdateCargoSlotInfo();
			}
			table.ReloadAllCellControllers();
			UpdateRestock();
		}
		
		table.ReloadAllCellControllers();
	}
	
	public override void DidTransitionEnd()
	{
		base.DidTransitionEnd();
		
		// Setup spring so table view bounce into a position
		GameObject go = table.gameObject;
		// Springs the table back to its current local position at strength 13, then lowers the
		// strength to 8.
		SpringPanel springPanel = SpringPanel.Begin(go, go.transform.localPosition, 13.0f);
		springPanel.strength = 8f;
	}
	
	public override void OnClose()
	{
		base.OnClose();
		
		int currentSector = Game.Current.CurrentPlayerProfile.Sector;
		int currentArea = Game.Current.CurrentPlayerProfile.Galaxy;
		
		// The shop is saved on every close. The wider game save happens only after a trade.
		BeaconShop.SaveShop(currentSector, currentArea, beacon, shop);
		
		if (tradeOccur) {
			Game.Current.SaveData();
		}
	}
	
	private void Tab_OnClicked(NGUIButtonEvent obj)
	{
		SystemAudio.Instance.UISelect();
		if (obj == storeButton)
		{
			SetTab(0);
		} else if (obj == cargoButton)
		{
			SetTab(1);
		}
		// Refreshes the restock widgets because only the store tab shows them.
		UpdateRestock();
	}

	public override void DeferUpdate(float deltaTime)
	{
		base.DeferUpdate(deltaTime);
		
		// Polls only on the store tab. For example, 1 h 2 m 3 s left renders as "01:02:03". Once
		// nothing remains, the countdown is swapped for the refresh label.
		if (currentTab == 0) {
			TimeSpan remaining = shop.GetTimeLeftBeforeRestock();
			
			if (lastRestockCountdownTicks != remaining.Ticks) {
				lastRestockCountdownTicks = remaining.Ticks;
				
				if (remaining.TotalSeconds > 0) {
					restockTime.text = string.Format("{0:00}:{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
				} else {
					restockTime.gameObject.SetActive(false);
					restockLabel.gameObject.SetActive(false);
					restockRefresh.gameObject.SetActive(true);
				}
			}
		}		
	}
	
	private void SetTab(int index)
	{
		if (index == currentTab) {
			return;
		}
		
		// Both titles get the same local position, so only the panel sprite ("tab" vs "tab_hl")
		// marks the selected tab.
		if (currentTab >= 0) {
			tabs[currentTab].Title.localPosition = new Vector3(0, -4, 0);
			tabs[currentTab].Panel.spriteName = "tab";
		}
		
		tabs[index].Title.localPosition = new Vector3(0, -4, 0);
		tabs[index].Panel.spriteName = "tab_hl";
		currentTab = index;
		table.ReloadAllCellControllers();
	}

	public void SetScroll(bool active)
	{
		tableScroll.enabled = active;
	}

	void BuySellClicked(NGUIButtonEvent sender)
	{
		// The button sits inside a cell, so its controller is found by walking up the hierarchy. A
		// button outside a cell is ignored.
		StoreTableViewCellController controller = NGUITools.FindInParents<StoreTableViewCellController>(sender.gameObject);
		if (controller == null) {
			return;
		}
		
		actionClicked = true;
		table.SelectCell(controller);
	}
	
	void OnBuyItem(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if (result.Answer) {
			ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", selectedItem.Name, 
			                                            selectedItem.Price, 1, OnConfirmBuySellItem);
		}
	}
	
	void SendItemModuleToHangar(ConfirmDialogUI.ConfirmDialogResult result)
	{
		// The item goes to the hangar and gold is paid only if the player agreed and the shop
		// issued the item. The UI is refreshed either way.
		if (result.Answer && shop.IssueItem(selectedItem)) {			
			Hangar.Current.Cargo.AddItem(selectedItem);
			Game.Current.CurrentPlayerProfile.PayGold(selectedItem.Price);
			SystemAudio.Instance.Buy();
		}	
		RefreshShopUI();
	}	
	
	void OnNotEnoughSlot(ConfirmDialogUI.ConfirmDialogResult result)
	{
		// Yes opens the cash store on its slot tab.
		if (result.Answer) {
			CashStoreUIPage.CashStoreUIPageArgument arg = new CashStoreUIPage.CashStoreUIPageArgument();
			arg.OpenTab = CashStoreUIPage.TabType.Slot;
			
			InGameMenuController.Current.Next(MenuPageType.CashStore, arg);
		}
		RefreshShopUI();
	}

	/// <summary>
	/// Shows a yes/no dialog and yields once per frame until the dialog callback clears
	/// waitForUser. Then it passes the captured result to callback.
	/// </summary>
	System.Collections.IEnumerator _ShowConfirmDialogYesNo(string message, Action<ConfirmDialogUI.ConfirmDialogResult> callback)
	{
		ConfirmDialogUI.ConfirmDialogResult result = new ConfirmDialogUI.ConfirmDialogResult();
		bool waitForUser = true;
		ConfirmDialogUI.Instance.Show(message, ConfirmDialogUI.ConfirmTemplate.Regular, 
		                              delegate(ConfirmDialogUI.ConfirmDialogResult r)
                                      	{
		                                    waitForUser = false;
                                        	result = r;
										},
		                              ConfirmDialogUI.ButtonOptions.YesNo);
		
		while (waitForUser) {
			yield return null;
		}
		
		callback(result);			
	}
	
	void OnConfirmBuySellItem(ConfirmDialogUI.ConfirmDialogResult result)
	{
		if (result.Answer) {
			// A full ship cargo is checked first and offers delivery to the hangar. A full hangar
			// comes next and offers to unlock slots. Only with room in both does the purchase go
			// through Game.BuyItemFromBeaconShop.
			if (currentTab == 0) {
				int slotAvailableInHangar = Hangar.Current.Cargo.GetNumberOfAvailableSlots();
				int slotAvailableInShip = Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots();
									
				if (slotAvailableInShip <= 0) {
					ConfirmDialogUI.Instance.Show("Your cargo is full. New item will be sent to Hangar. \nWould you like to continue?",
													"OK", false, "CANCEL", false,
					                              ConfirmDialogUI.ConfirmTemplate.Warning, 
					                              null, 
					                              SendItemModuleToHangar);					
					
				} else if (slotAvailableInHangar <= 0) {
					ConfirmDialogUI.Instance.Show("Your Hangar's cargo is full.\nUnlock more cargo slots?",
													"UNLOCK MORE", false, "CANCEL", false,
					                              ConfirmDialogUI.ConfirmTemplate.Error, 
					                              null, 
					                              OnNotEnoughSlot);
					
				} else {
					Game.Current.BuyItemFromBeaconShop(ship, shop, selectedItem);
					SystemAudio.Instance.Buy();
					
					// Analytics tag the item as "Weapon" or "Module" by its module type.
					if (selectedItem.GetModuleType() == ModuleType.Weapon) {
						GoogleAnalyticManager.current.TrackItemBought(selectedItem, "Weapon", 1);
					} else {
						GoogleAnalyticManager.current.TrackItemBought(selectedItem, "Module", 1);
					}
					
					RefreshShopUI();
				}
				
			} else {
				Game.Current.SellItem(ship, selectedItem);
				
				if (selectedItem.GetModuleType() == ModuleType.Weapon) {
					GoogleAnalyticManager.current.TrackItemSold(selectedItem, "Weapon", 1);
				} else {
					GoogleAnalyticManager.current.TrackItemSold(selectedItem, "Module", 1);
				}
				SystemAudio.Instance.Sell();
				RefreshShopUI();
			}
			// Set for any confirmed answer, including the two buy paths that only open a further
			// dialog.
			tradeOccur = true;
		}
	}
	
	public void RefreshShopUI()
	{
		// Clears the selection, reloads the cells, updates the cargo count and drops selectedItem
		// after a trade.
		table.DeselectAll(false);
		table.ReloadAllCellControllers();
		UpdateCargoSlotInfo();
		selectedItem = null;
	}
	
	void OnCannotBuyItem(ConfirmDialogUI.ConfirmDialogResult result)
	{
			// Yes opens the Bank page.
			if (result.Answer) {
				InGameMenuController.Current.Next(MenuPageType.Bank, null);
		}
	}

	void UpdateRestock()
	{
		// The store tab shows either the countdown with its label or the refresh label. The cargo
		// tab hides all three.
		if (currentTab == 0) {
			TimeSpan remaining = shop.GetTimeLeftBeforeRestock();
			
			if (remaining.TotalSeconds > 0) {
				restockLabel.gameObject.SetActive(true);
				restockTime.gameObject.SetActive(true);;
				
				restockTime.text = string.Format("{0:00}:{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
				restockRefresh.gameObject.SetActive(false);
			} else {
				restockLabel.gameObject.SetActive(false);
				restockTime.gameObject.SetActive(false);
				restockRefresh.gameObject.SetActive(true);
			}
		} else {
			restockTime.gameObject.SetActive(false);
			restockLabel.gameObject.SetActive(false);
			restockRefresh.gameObject.SetActive(false);
		}
	}
	
	void UpdateCargoSlotInfo()
	{
		int usedSlot = ship.Cargo.GetNumberOfTotalItems();
		int size = ship.Cargo.GetSize();
		
		// For example, 3 items in a 10-slot cargo shows "CARGO (3/10)".
		cargoText.text = string.Format("CARGO ({0}/{1})", usedSlot, size);
	}
	
	/// <summary>
	/// OnOpen reads the ship and beacon from this argument.
	/// </summary>
	public class ShopUIPageArgument : UIPageArgument
	{
		public Ship Ship;		
		public Beacon Beacon;
	}
	
	/// <summary>
	/// Pairs a tab's title transform with its panel sprite so SetTab can restyle both.
	/// </summary>
	public class Tab
	{
		public Transform Title;
		public UISprite Panel;
	}
}
