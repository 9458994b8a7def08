/*
 * Runs the cash store menu page. It has three tabs: gem packs bought with real money, hangar slot
 * upgrades paid in gems, and special offer bundles. Each tab is served by a table view whose data
 * callbacks read CashStore.Current according to currentTab. Opening the page checks reachability,
 * initializes Unity Purchasing with a fixed list of consumable product IDs, waits for the store
 * controller, fills in localized prices and only then selects the requested tab. Gem-priced buys
 * confirm, charge gems and save inside a coroutine. Real-money buys go through Purchase to the
 * store, which answers through ProcessPurchase or OnPurchaseFailed; both route into IAPCallback to
 * grant gems, gold, crew and modules. Gem grants are first written remotely through
 * GemBackupManager, and the store purchase stays Pending until OnGemUpdate confirms it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using Parse;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using BellaRo;
using BellaRo.Utilities;
using BellaRo.Entity.Online;


/// <summary>
/// Implements IStoreListener because UnityPurchasing.Initialize is given this page as its listener,
/// so OnInitialized, OnInitializeFailed, ProcessPurchase and OnPurchaseFailed are all called on the
/// page instance that started initialization.
/// </summary>
public class CashStoreUIPage : UIPage, IStoreListener {
	
	/// <summary>
	/// Navigation argument read by OnOpen: OpenTab is cast to int and used as the initial tab
	/// index. previousPage and previousPageType let the slot purchase coroutines refresh the page
	/// that opened the store instead of navigating to a new one.
	/// </summary>
	public class CashStoreUIPageArgument : UIPageArgument {
		public TabType OpenTab;
		public TabType OpenSpecialTab = TabType.Offer;

		public MenuPageType previousPageType;
		public UIPage previousPage;
	}

	/// <summary>
	/// Groups the widgets of one tab header. SetDepth puts the panel at the given depth and every
	/// title widget one above it, so titles always draw over their own panel: 10/11 when selected,
	/// 5/6 when deselected.
	/// </summary>
	public class Tab {
		public Transform Container;
		public Transform Title;
		public UISprite Panel;
		public string SpriteName;

		public void SetDepth(int depth) {
			Panel.depth = depth;
			UIWidget[] widgets = Title.GetComponentsInChildren<UIWidget>();
			foreach(UIWidget widget in widgets) {
				widget.depth = depth + 1;
			}
		}
	}

	/// <summary>
	/// Values match the indices used for tabs and currentTab, so OpenTab can be cast straight to an
	/// index.
	/// </summary>
	public enum TabType {
		Gem = 0,
		Slot = 1,
		Offer = 2,
	}

	
	public NGUIButtonEvent gembutton;
	public NGUIButtonEvent slotButton;
	public NGUIButtonEvent offerButton;

	public Transform TabGem;
	public Transform TabSlot;
	public Transform TabOffer;

	public Transform gemTitle;
	public Transform slotTitle;
	public Transform offerTitle;
	
	public UISprite gemPanel;
	public UISprite slotPanel;
	public UISprite offerPanel;
	
	public GameObject ComingSoonLabel;
	public GameObject processWindow;

	public JALRATOTableViewController storeTable;
	public JALRATOTableViewController offerTable;

	public NGUIButtonEvent BttnSpecialOffer;
	public NGUIButtonEvent BttnViewItemInfo;
	public GameObject SpecialOfferDialog;
	public NGUIButtonEvent mDarkBackground;
	public UISprite SpecialItemDisplaySprite;

	public GameObject NewTagModulesTab;
	public GameObject NewTagWeaponsTab;

	bool mWasFirstOpenedSpecialOfferDialog = false;
	BellaRo.ModuleItem mSpecialOfferModuleItem;


	/// <summary>
	/// Index of the selected tab, -1 until the first ForceSetTap. All table data callbacks and
	/// BuyClicked branch on it, so it must change before the tables reload.
	/// </summary>
	int currentTab;
	Tab[] tabs;


	#region SetUp

	/// <summary>
	/// Wires the tab buttons, builds the tab records, installs the table delegates and fills the
	/// product ID list. Each SpriteName is captured from the panel's sprite at wake-up so
	/// ForceSetTap can reapply it later.
	/// </summary>
	void Awake() {
		mPageType = MenuPageType.CashStore;
		gembutton.OnClicked += Tab_OnClicked;
		slotButton.OnClicked += Tab_OnClicked;
		offerButton.OnClicked += Tab_OnClicked;

		// Assign tab
		tabs = new Tab[3];
		tabs[0] = new Tab();
		tabs[0].Panel = gemPanel;
		tabs[0].Title = gemTitle;
		tabs[0].SpriteName = gemPanel.spriteName;
		tabs[0].Container = TabGem;
		
		tabs[1] = new Tab();
		tabs[1].Panel = slotPanel;
		tabs[1].Title = slotTitle;
		tabs[1].SpriteName = slotPanel.spriteName;
		tabs[1].Container = TabSlot;


		
		// One table serves both the gem and slot tabs; its callbacks switch on currentTab, which
		// is why ForceSetTap reloads it after each tab change.
		storeTable.TableViewGetItemDataAt = GetItemDataAt;
		storeTable.TableViewGetNumberOfItems = GetNumberOfItems;
		storeTable.TableViewSelectionDidChanged = SelectionDidChanged;


		offerTable.TableViewGetItemDataAt = GetOfferDataAt;
		offerTable.TableViewGetNumberOfItems = GetNumberOfOffer;
		offerTable.TableViewSelectionDidChanged = SelectionDidChanged;

		// Tap default
		currentTab = -1;

		// These IDs are registered as consumables by InitializePurchasing, and ProcessPurchase
		// treats any other ID as unrecognized. The list must be filled here, before
		// InitializePurchasing reads it.
		mProductIdList = new List<string>();
		mProductIdList.Add("gem_offer_01");
		mProductIdList.Add("gem_offer_02");
		mProductIdList.Add("gem_offer_03");
		mProductIdList.Add("gem_offer_04");
		mProductIdList.Add("gem_offer_05");
		mProductIdList.Add("special_offer_01_survive_pack");
		mProductIdList.Add("special_offer_02_striker_pack");
		mProductIdList.Add("special_offer_03_solid_pack");
	}

	/// <summary>
	/// Loads store data, picks the tab to open, records where the store was opened from, then hands
	/// off to the loading coroutine, which selects the tab only once products are available.
	/// </summary>
	public override void OnOpen(UIPageArgument arg) {
		base.OnOpen(arg);
		CashStore.Current.Load();

		// With no argument, the slot tab (index 1) opens.
		int openTabIndex = 1;
		if (arg != null) {
			var args = arg as CashStoreUIPageArgument;
			openTabIndex = (int)args.OpenTab;
			previousPageType = args.previousPageType;
			previousHangarPage = args.previousPage;
		}

		InputWrapper.SetEnable(255);

		// Tab selection is deferred: the coroutine calls ForceSetTap only when reachability and
		// store initialization succeed.
		StartCoroutine(iOS_LoadStoreKitProductList(openTabIndex));


		JALRATOAdjustHelper.TRACK_EVENT_GEM_SHOP_OPENED();
	}

	MenuPageType previousPageType;
	UIPage previousHangarPage;

	public override void OnBeforeNavigate(MenuPageType toPage) {
		base.OnBeforeNavigate(toPage);
	}

	public override void OnNavigateBackTo(UIPageNavigateBackArgument arg) {
		base.OnNavigateBackTo(arg);
	}

	public override void OnClose() {
		base.OnClose();
		// Releases the data loaded in OnOpen. The store controller is static and stays alive for
		// the next open.
		CashStore.Current.Unload();
	}

	public override void DidTransitionEnd () {
		// Springs the store table to its current local position with strength 8, settling any
		// scroll left over from the page transition.
		SpringPanel.Begin(storeTable.gameObject, storeTable.transform.localPosition, 13f).strength = 8f;
	}
	#endregion

	/// <summary>
	/// Hides both new-item tags whenever called.
	/// </summary>
	void UpdateNewTagsVisibility() {
		Game.Current.CurrentPlayerProfile.IsGeneralFlagSet(PlayerProfile.GENERAL_FLAG_ALREADY_VIEW_CASH_STORE_MODULES_TAB);
		NewTagModulesTab.SetActive(false);

		Game.Current.CurrentPlayerProfile.IsGeneralFlagSet(PlayerProfile.GENERAL_FLAG_ALREADY_VIEW_CASH_STORE_WEAPONS_TAB);
		NewTagWeaponsTab.SetActive(false);
	}

	
	/// <summary>
	/// Event triger by tab NGUIButtonEvent.
	/// </summary>
	void Tab_OnClicked (NGUIButtonEvent obj) {
		// Maps the clicked button to a tab index by reference comparison. Any other button only
		// plays the select sound.
		SystemAudio.Instance.UISelect();
		if(obj == gembutton) {
			SetTab(0);
		}
		else if(obj == slotButton) {
			SetTab(1);
		} else if(obj == offerButton) {
			SetTab(2);
		}
	}
	
	/// <summary>
	/// Set tab.
	/// </summary>
	/// <param name="index">Index.</param>
	void SetTab(int index) {
		Debug.Log("Set Tap " + index);

		// Re-selecting the current tab returns early so its animation and table reload do not
		// restart. ForceSetTap skips this check.
		if(index == currentTab) {
			return;
		}

		ForceSetTap(index);
	}
	
	/// <summary>
	/// Over 0.15 s, moves the header from its current y to 171, scales it from 1 to 1.1 and fades
	/// its alpha from 0.5 to 1. On the last frame f can pass 1 (t = 0.16 gives f ≈ 1.07), but
	/// Vector3.Lerp and Mathf.Lerp clamp to [0,1], so the end values are exact.
	/// </summary>
	IEnumerator SetSelectTabWithAnimate(Tab tab) {
		Transform container = tab.Container;
		
		float t = 0f;
		float T = 0.15f;
		
		float start_y = container.localPosition.y;
		float end_y = 171f;
		
		float start_scale = 1f;
		float end_Scale = 1.1f;

		float start_alpha = 0.5f;
		float end_alpha = 1f;

		UIWidget containerWidget = container.GetComponent<UIWidget>();

		// Depth is raised before the first frame so the growing header draws over its neighbours
		// straight away.
		tab.SetDepth(10);
		
		while(t < T) {
			t += Time.deltaTime;
			float f = t/T;
			container.localScale = Vector3.Lerp(new Vector3(start_scale, start_scale, 1), new Vector3(end_Scale, end_Scale, 1), f);
			Vector3 p = container.localPosition;
			p.y = Mathf.Lerp(start_y, end_y, f);
			container.localPosition = p;
			
			containerWidget.alpha = Mathf.Lerp(start_alpha, end_alpha, f);
			yield return null;
		}
	}
	
	/// <summary>
	/// Reverse of the select animation: y goes to 168, scale from 1.1 to 1, alpha from 1 to 0.5,
	/// with depth dropped to 5 so the selected tab covers it.
	/// </summary>
	IEnumerator SetDeselectTabWithAnimate(Tab tab) {
		Transform container = tab.Container;
		
		float t = 0f;
		float T = 0.15f;
		
		float start_y = container.localPosition.y;
		float end_y = 168f;
		
		float start_scale = 1.1f;
		float end_Scale = 1f;

		float start_alpha = 1f;
		float end_alpha = 0.5f;

		UIWidget containerWidget = container.GetComponent<UIWidget>();

		tab.SetDepth(5);
		
		while(t < T) {
			t += Time.deltaTime;
			float f = t/T;
			container.localScale = Vector3.Lerp(new Vector3(start_scale, start_scale, 1), new Vector3(end_Scale, end_Scale, 1), f);
			Vector3 p = container.localPosition;
			p.y = Mathf.Lerp(start_y, end_y, f);
			container.localPosition = p;
			
			containerWidget.alpha = Mathf.Lerp(start_alpha, end_alpha, f);
			yield return null;
		}
	}

	/// <summary>
	/// Deselects the old tab, selects the new one and sets currentTab before any table reloads,
	/// because the data callbacks read it. Indices 0 and 1 show the store table. Index 2 shows the
	/// offer table, or the coming-soon label when SpecialOfferManager reports no valid offers.
	/// </summary>
	public void ForceSetTap(int index) {
		
		if(currentTab >= 0) {
			StartCoroutine(SetDeselectTabWithAnimate(tabs[currentTab]));
			tabs[currentTab].Panel.spriteName = tabs[currentTab].SpriteName;
		}
		
		StartCoroutine(SetSelectTabWithAnimate(tabs[index]));
		tabs[index].Panel.spriteName = tabs[index].SpriteName;
		
		currentTab = index;
		
		if(index < 2) {
			storeTable.gameObject.SetActive (true);
			offerTable.gameObject.SetActive (false);
			ComingSoonLabel.SetActive(false);
			// When all cells fit, gem cells align left and slot cells are centered.
			if(index == 0) {
				storeTable.HAlignmentCellsIfContentIsFit = JALRATOTableViewAlignment.Left;
			} else {
				storeTable.HAlignmentCellsIfContentIsFit = JALRATOTableViewAlignment.Center;
			}
			
			storeTable.ReloadAllCellControllers();
			// The offset is reset after reloading so a new tab always starts scrolled to its
			// beginning.
			storeTable.offset = Vector2.zero;
		} else if(index == 2) {
			// Whether the offer table is shown depends on SpecialOfferManager, while its row count
			// comes from CashStore.NumberOfOfferItems.
			if(SpecialOfferManager.Current.GetValidSpecialOffer().Count > 0) {
				storeTable.gameObject.SetActive (false);
				offerTable.gameObject.SetActive (true);
				ComingSoonLabel.SetActive(false);
				offerTable.ReloadAllCellControllers();
				offerTable.offset = Vector2.zero;
			} else {
				storeTable.gameObject.SetActive (false);
				offerTable.gameObject.SetActive (false);
				ComingSoonLabel.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Table callback that returns the item for a cell and also binds that cell's buy button.
	/// Removing the handler before adding it keeps exactly one subscription when cell controllers
	/// are reused across reloads. Items are indexed by column only, so the table is laid out as one
	/// row. BuyClicked calls this again to fetch the item behind a tapped cell.
	/// </summary>
	BellaRo.Item GetItemDataAt(JALRATOTableViewController sender, int row, int col) {
		StoreTableViewCellController c = (StoreTableViewCellController) sender.GetDisplayCellControllerAt(row, col);
		
		if (c != null) {
			c.button.OnClicked -= BuyClicked;
			c.button.OnClicked += BuyClicked;

			if(currentTab == 0) { 
				c.price.text = c.price.text;

				// Gem cells hide the currency icon because they show a real-money price; slot
				// cells show it because they are priced in gems.
				c.currency.gameObject.SetActive(false);
			} else {
				c.currency.gameObject.SetActive(true);
			}
		}
		
		if(currentTab == 0) {
			return CashStore.Current.GetGemOfferItemAt(col);
		} else if(currentTab == 1) {
			return CashStore.Current.GetHangarEnhanceItemAt(col);
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns zero on the offer tab, so the hidden store table builds no cells there.
	/// </summary>
	int GetNumberOfItems(JALRATOTableViewController sender) {
		if(currentTab == 0) {
			return CashStore.Current.NumberOfTotalGemOffers;
		} else if(currentTab == 1) {
			return CashStore.Current.NumberOfTotalHangarEnhanceItems;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Selection changes need no handling; purchases start from the buy button in BuyClicked.
	/// </summary>
	void SelectionDidChanged(JALRATOTableViewController sender) { }
	
	/// <summary>
	/// Same pattern as GetItemDataAt for the offer table: rebinds the cell's button once, and
	/// returns an item only while the offer tab is active.
	/// </summary>
	BellaRo.Item GetOfferDataAt(JALRATOTableViewController sender, int row, int col) {
		SpecialOfferTableViewCellController c = (SpecialOfferTableViewCellController)sender.GetDisplayCellControllerAt(row, col);
		
		if (c != null) {
			c.Button.OnClicked -= BuyClicked;
			c.Button.OnClicked  += BuyClicked;
		}
		if(currentTab == 2) {
			return CashStore.Current.GetOfferItemAt(col);
		}
		
		return null;
	}
	
	int GetNumberOfOffer(JALRATOTableViewController sender) {
		if(currentTab == 2) {
			return CashStore.Current.NumberOfOfferItems;
		}
		
		return 0;
	}

	/// <summary>
	/// Shared handler for every buy button. It finds the cell by walking up from the button,
	/// selects it and fetches its item through the same data callback the table uses. Gem packs go
	/// to Purchase, slot upgrades to a gem-priced coroutine, and special offers to BuySpecialOffer.
	/// </summary>
	void BuyClicked(NGUIButtonEvent sender) {

		SystemAudio.Instance.UISelect ();
		
		if(currentTab == 0) {
			Debug.Log ("Active processWindow");
			// On the gem tab the indicator is shown here, before Purchase starts its coroutine.
			// The later IAP paths hide it.
			ActivityIndicatorUI.Current.Show();
		}

		Debug.Log("Disable input");
	
		if(currentTab < 2) {
			StoreTableViewCellController cell = NGUITools.FindInParents<StoreTableViewCellController>(sender.gameObject);
			
			if(cell == null) {
				return;
			}

			storeTable.SelectCell(cell);
			
			if(currentTab == 0) {
				GemOfferItem item = (GemOfferItem)GetItemDataAt(storeTable, cell.Row, cell.Col);
				
				Purchase(item.IAPProductId);
			} else if(currentTab == 1) {
				HangarEnhanceItem item = (HangarEnhanceItem)GetItemDataAt(storeTable, cell.Row, cell.Col);
				// The balance is checked here and again inside each Step coroutine. The inner
				// check is the one that offers to switch to the gem tab.
				if(Game.Current.CurrentPlayerProfile.Gem >= item.GetPriceInGemUnit())
				{
					// HangarEnhanceKind 3 buys cargo slots, 1 crew slots and 2 ship slots. Any
					// other kind does nothing.
					if(item.HangarEnhanceKind == 3) {
						StartCoroutine(Step_BuyHangarCargoEnhance(item));
					}
					else if(item.HangarEnhanceKind == 1) {
						StartCoroutine(Step_BuyHangarCrewSlotEnhance(item));
					}
					else if(item.HangarEnhanceKind == 2) {
						StartCoroutine(Step_BuyHangarShipSlotEnhance(item));
					}
				}
				else
				{
					ConfirmDialogUI.Instance.Show(string.Format("You don't have enough catmium!"), ConfirmDialogUI.ConfirmTemplate.Error);
				}
			}			
		} else if(currentTab == 2) {
			SpecialOfferTableViewCellController cell = NGUITools.FindInParents<SpecialOfferTableViewCellController>(sender.gameObject);
			
			if(cell == null) {
				return;
			}
			
			offerTable.SelectCell(cell);
			
			if(currentTab == 2) {
				SpecialOfferItem item = (SpecialOfferItem)GetOfferDataAt(offerTable, cell.Row, cell.Col);
				// These fields outlive this call. BuySpecialOffer purchases _Selected_IAP_ID, and
				// IAPCallback later passes it to SpecialOfferManager.BuyOffer and marks
				// _Selected_Special_Offer_Item as bought.
				_Selected_IAP_ID = item.IAPProductId;
				_Selected_Special_Offer_Item = item;
				StartCoroutine(BuySpecialOffer(item));
			}
		}
	}
	
	string _Selected_IAP_ID;
	SpecialOfferItem _Selected_Special_Offer_Item;

	/// <summary>
	/// Checks free space before charging real money. Free crew slots = ship crew slots minus crew
	/// on board, plus hangar crew slots minus hangar crews. Example: ship 4/3 (1 free) and hangar
	/// 10/9 (1 free). A 3-crew offer needs 3 &gt; 2, so the unlock dialog shows and the coroutine
	/// stops. A 2-crew offer passes the total check, but 1 &lt; 2 on the ship, so the user is asked
	/// whether overflow may go to the hangar. Modules are checked the same way against cargo slots.
	/// </summary>
	IEnumerator BuySpecialOffer(SpecialOfferItem selectedSpecialOffer) {
		
		int numberOfFreeCrewSlotOnShip = Game.Current.Team.Ship.CrewSlot - Game.Current.Team.CrewsOnBoard.Count;
		int numberOfFreeCrewSlotInHangar = Hangar.Current.CrewSlots - Hangar.Current.NumberOfTotalCrews;
		
		int numberOfFreeModuleSlotOnShip = Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots();
		int numberOfFreeModuleSlotInHangar = Hangar.Current.Cargo.GetNumberOfAvailableSlots();
		
		if(selectedSpecialOffer.CrewList != null && selectedSpecialOffer.CrewList.Length > 0) {
			// The total is checked first: when even the hangar cannot take the overflow, the
			// purchase stops and the user is offered the slot tab.
			if((numberOfFreeCrewSlotOnShip + numberOfFreeCrewSlotInHangar) < selectedSpecialOffer.CrewList.Length) {
				ConfirmDialogUI.Instance.Show("Your Hangar's crew slots are full.\nUnlock more crew slots?",
				                              "UNLOCK MORE", false, 
				                              "CANCEL", false, ConfirmDialogUI.ConfirmTemplate.Error, null, OnNotEnoughSlot);
				yield break;
			} else if(numberOfFreeCrewSlotOnShip < selectedSpecialOffer.CrewList.Length) {
				bool continueToNextStep = false;
				// The lambda copies the dialog answer into a local, because a coroutine cannot
				// receive values through its yield.
				yield return StartCoroutine(_ShowConfirmDialogYesNo("Your ship has not enough crew slots. Some of your new crew members will be sent to the Hangar. Would you like to continue?", (r) => {
					continueToNextStep = r.Answer;
				}));
				
				if(!continueToNextStep) {
					yield break;
				}
			}
		}
		
		if(selectedSpecialOffer.ModuleList != null && selectedSpecialOffer.ModuleList.Length > 0) {
			if((numberOfFreeModuleSlotOnShip + numberOfFreeModuleSlotInHangar) < selectedSpecialOffer.ModuleList.Length) {
				
				ConfirmDialogUI.Instance.Show("Your Hangar's cargo slot is full.\nUnlock more cargo slots?",
				                              "UNLOCK MORE", false, 
				                              "CANCEL", false, ConfirmDialogUI.ConfirmTemplate.Error, null, OnNotEnoughSlot);
				yield break;
			} else if(numberOfFreeModuleSlotOnShip < selectedSpecialOffer.ModuleList.Length) {
				bool continueToNextStep = false;
				yield return StartCoroutine(_ShowConfirmDialogYesNo("Your ship has not enough cargo slots. Some of your new modules will be sent to the Hangar. Would you like to continue?", (r) => {
					continueToNextStep = r.Answer;
				}));
				
				if(!continueToNextStep) {
					yield break;
				}
			}
		}

		ActivityIndicatorUI.Current.Show ();
		Purchase(_Selected_IAP_ID);

		// Purchase only starts a coroutine, so this reload runs before the store has answered.
		// ProcessPurchase reloads again when the offer tab is active.
		CashStore.Current.ReloadOfferItem ();
		SetProductItemWithCurrencyFormatted();
		offerTable.ReloadAllCellControllers ();
	}
	
	/// <summary>
	/// A "buy more" answer switches to the gem tab exactly as if its button had been tapped.
	/// </summary>
	void OnCannotBuyItem(ConfirmDialogUI.ConfirmDialogResult result) {
		if(result.Answer) {
			Tab_OnClicked (gembutton);
		}
	}
	
	/// <summary>
	/// Opens a new CashStore page on the slot tab through the menu controller rather than switching
	/// tabs in place.
	/// </summary>
	void OnNotEnoughSlot(ConfirmDialogUI.ConfirmDialogResult result) {
		if(result.Answer) {
			CashStoreUIPageArgument arg = new CashStoreUIPageArgument();
			arg.OpenTab = TabType.Slot;
			
			InGameMenuController.Current.Next(MenuPageType.CashStore, arg);
		}
	}
	
	/// <summary>
	/// Turns the callback-based dialog into something a coroutine can yield on. It polls each frame
	/// until the dialog callback clears waitForUser, then passes the stored result to callback.
	/// </summary>
	IEnumerator _ShowConfirmDialogYesNo(string message, System.Action<ConfirmDialogUI.ConfirmDialogResult> callback) {
		bool waitForUser = true;
		ConfirmDialogUI.ConfirmDialogResult result = new ConfirmDialogUI.ConfirmDialogResult();
		ConfirmDialogUI.Instance.Show(message, ConfirmDialogUI.ConfirmTemplate.Regular, (r) =>
		                              {
			waitForUser = false;
			result = r;
		                              }, ConfirmDialogUI.ButtonOptions.YesNo);
				
		while (waitForUser) yield return null;
		
		callback(result);
	}
	
	/// <summary>
	/// Re-checks the gem balance, then yields on the payment confirmation and reads the answer from
	/// ConfirmDialogUI.Instance.Result afterwards. The label adds a plural s: Amount 1 gives "1
	/// Hangar Cargo slot" and Amount 3 gives "3 Hangar Cargo slots".
	/// </summary>
	IEnumerator Step_BuyHangarCargoEnhance(HangarEnhanceItem item) {
		if(Game.Current.CurrentPlayerProfile.Gem < item.GetPriceInGemUnit())
		{
			ConfirmDialogUI.Instance.Show("You don't have enough gems to buy this.\nBuy more catmiums?",
			                              "BUY MORE", false, 
			                              "CANCEL", false, ConfirmDialogUI.ConfirmTemplate.Error, null, OnCannotBuyItem);
			
			yield break;
		}
		
		yield return ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", 
		                                                         string.Format("{0} Hangar Cargo slot{1}", item.Amount, (item.Amount > 1 ? "s" : string.Empty)), 
		                                                         item.GetPriceInGemUnit(),
		                                                         Settings.PRICE_UNIT_GEM, null);
		if(ConfirmDialogUI.Instance.Result.Answer) {
			SystemAudio.Instance.RepairNow();
			var currentSize = Hangar.Current.Cargo.GetSize();
			
			// The hangar cargo grows by Amount on top of its current size, e.g. 20 + 5 = 25.
			Hangar.Current.Cargo.ChangeSize(currentSize + item.Amount);
			JALRATOAdjustHelper.TRACK_EVENT_HANGAR_CARGO_SLOT_BOUGHT();
			//Send Analytics event
			GoogleAnalyticManager.current.TrackEvent("CashStore", "Bought", "Hangar_Cargo_Slot", 1);
			GoogleAnalyticManager.current.TrackGemSpend(item.GetPriceInGemUnit(), "Hangar_Cargo_Slot");
			
			// Gems are paid after the upgrade is applied and before SaveData, so the save holds
			// both changes.
			Game.Current.CurrentPlayerProfile.PayGem(item.GetPriceInGemUnit());
			Game.Current.SaveData();
			
			// If the store was opened from the cargo page, that page is refreshed in place. If it
			// was opened from a different page type, nothing navigates. With no previous page, the
			// cargo page opens for the team's ship.
			if(previousHangarPage != null) {
				if(previousPageType == MenuPageType.HangarCargoMng) {
					HangarCargoMngUIPage page = (HangarCargoMngUIPage)previousHangarPage;
					page.Refresh();
				}
			} else {
				HangarCargoMngUIPage.HangarCargoMngUIPageArgument arg = new HangarCargoMngUIPage.HangarCargoMngUIPageArgument();
				arg.Ship = Game.Current.Team.Ship;
				InGameMenuController.Current.Next(MenuPageType.HangarCargoMng, arg);
			}
		}
	}
	
	/// <summary>
	/// Same flow as the cargo upgrade, but it raises the hangar crew slot count by Amount. It
	/// refreshes or opens the crew transfer page instead.
	/// </summary>
	IEnumerator Step_BuyHangarCrewSlotEnhance(HangarEnhanceItem item) {
		if(Game.Current.CurrentPlayerProfile.Gem < item.GetPriceInGemUnit())
		{
			ConfirmDialogUI.Instance.Show("You don't have enough gems to buy this.\nBuy more catmiums?",
			                              "BUY MORE", false, 
			                              "CANCEL", false, ConfirmDialogUI.ConfirmTemplate.Error, null, OnCannotBuyItem);
			
			yield break;
		}
		
		yield return ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", 
		                                                         string.Format("{0} Crew slot{1}", item.Amount, (item.Amount > 1 ? "s" : string.Empty)), 
		                                                         item.GetPriceInGemUnit(),
		                                                         Settings.PRICE_UNIT_GEM, null);
		if(ConfirmDialogUI.Instance.Result.Answer) {
			SystemAudio.Instance.RepairNow();
			BellaRo.Hangar.Current.IncreaseCrewSlot(item.Amount);
			JALRATOAdjustHelper.TRACK_EVENT_HANGAR_CREW_SLOT_BOUGHT();
			//Send Analytics event
			GoogleAnalyticManager.current.TrackEvent("CashStore", "Bought", "Hangar_Crew_Slot", 1);
			GoogleAnalyticManager.current.TrackGemSpend(item.GetPriceInGemUnit(), "Hangar_Crew_Slot");
			
			Game.Current.CurrentPlayerProfile.PayGem(item.GetPriceInGemUnit());
			Game.Current.SaveData();
			
			if(previousHangarPage != null) {
				if(previousPageType == MenuPageType.HangarCrewTransfer) {
					CrewTransferUIPage page = (CrewTransferUIPage)previousHangarPage;
					page.Refresh();
				}
			} else {
				CrewTransferUIPage.CrewTransferUIPageArgument arg = new CrewTransferUIPage.CrewTransferUIPageArgument();
				arg.Team = Game.Current.Team;
				
				InGameMenuController.Current.Next(MenuPageType.HangarCrewTransfer, arg);
			}
		}
	}
	
	/// <summary>
	/// Same flow again for ship slots. It always opens the ship management page afterwards and
	/// never refreshes a previous page.
	/// </summary>
	IEnumerator Step_BuyHangarShipSlotEnhance(HangarEnhanceItem item) {
		if(Game.Current.CurrentPlayerProfile.Gem < item.GetPriceInGemUnit())
		{
			ConfirmDialogUI.Instance.Show("You don't have enough gems to buy this.\nBuy more catmiums?",
			                              "BUY MORE", false, 
			                              "CANCEL", false, ConfirmDialogUI.ConfirmTemplate.Error, null, OnCannotBuyItem);
			
			yield break;
		}
		
		yield return ConfirmDialogUI.Instance.ShowConfirmPayment("PURCHASE?", 
		                                                         string.Format("{0} Ship slot{1}", item.Amount, (item.Amount > 1 ? "s" : string.Empty)), 
		                                                         item.GetPriceInGemUnit(),
		                                                         Settings.PRICE_UNIT_GEM, null);
		if(ConfirmDialogUI.Instance.Result.Answer) {
			SystemAudio.Instance.RepairNow();			
		
			BellaRo.Hangar.Current.IncreaseShipSlots(item.Amount);
			JALRATOAdjustHelper.TRACK_EVENT_SHIP_SLOT_BOUGHT();
			//Send Analytics event
			GoogleAnalyticManager.current.TrackEvent("CashStore", "Bought", "Ship_Slot", 1);
			GoogleAnalyticManager.current.TrackGemSpend(item.GetPriceInGemUnit(), "Ship_Slot");
			
			Game.Current.CurrentPlayerProfile.PayGem(item.GetPriceInGemUnit());
			Game.Current.SaveData();
			
			InGameMenuController.Current.Next(MenuPageType.HangarShipMng, null);
		}
	}

	/// <summary>
	/// Anonymous users are stopped here with the indicator hidden. Otherwise the store coroutine
	/// starts, and the tracking events fire immediately, so they count product selections, not
	/// completed purchases.
	/// </summary>
	void Purchase(string IAPProductId) {
		if(Game.Current.CurrentRemoteUser.IsAnonymous()) {
			Debug.Log("Not allow Anonymous user to buy In App Purchase");
			ActivityIndicatorUI.Current.Hide();
			return;
		}

		Debug.LogFormat("[CashStoreUIPage] start BuyInAppPurchase...");
		StartCoroutine(BuyInAppPurchase(IAPProductId));

		if(IAPProductId == "gem_offer_01") {
			JALRATOAdjustHelper.TRACK_EVENT_GEM_OFFER01_SELECTED();
		} else if(IAPProductId == "gem_offer_02") {
			JALRATOAdjustHelper.TRACK_EVENT_GEM_OFFER02_SELECTED();
		} else if(IAPProductId == "gem_offer_03") {
			JALRATOAdjustHelper.TRACK_EVENT_GEM_OFFER03_SELECTED();
		} else if(IAPProductId == "gem_offer_04") {
			JALRATOAdjustHelper.TRACK_EVENT_GEM_OFFER04_SELECTED();
		} else if(IAPProductId == "gem_offer_05") {
			JALRATOAdjustHelper.TRACK_EVENT_GEM_OFFER05_SELECTED();
		}

		//Send Analytics event
		GoogleAnalyticManager.current.TrackEvent("CashStore", "SelectProduct", IAPProductId, 1);
	}

	/// <summary>
	/// Runs on every page open. It hides both tables, waits for the reachability callback and
	/// initializes purchasing if needed. mProcessingPurchasesOnPageOpen is set so that purchases
	/// the store replays during start-up are reported as restored rather than new.
	/// </summary>
	IEnumerator iOS_LoadStoreKitProductList(int setTap) {

		ActivityIndicatorUI.Current.Show();
		storeTable.gameObject.SetActive(false);
		offerTable.gameObject.SetActive(false);

		bool waitingForInternetReachabilityVerification = true;
		InternetReachabilityVerifier.Status reachabilityStatus = InternetReachabilityVerifier.Status.Offline;
		Utility.CheckInternetReachAbility((status) =>
		{
			reachabilityStatus = status;
			waitingForInternetReachabilityVerification = false;
		});
		
		while(waitingForInternetReachabilityVerification) yield return null;
		
		// When offline, both tables stay hidden and no tab is selected; the page shows only the
		// error.
		if (reachabilityStatus != InternetReachabilityVerifier.Status.NetVerified)
		{
			ActivityIndicatorUI.Current.Hide();
			yield return null;
			InputWrapper.SetEnable(1);
			yield return ConfirmDialogUI.Instance.Show("Cannot connect to server. Please check your Internet connection and try again later.", ConfirmDialogUI.ConfirmTemplate.Error);
			yield break;
		}


		if(!IsInitialized()) {
			InitializePurchasing();
		}

		mProcessingPurchasesOnPageOpen = true;


		// Wait For SKU retrieve list success
		float timeout = 20.0f;
		bool terminatedByTimeout = false;
		// Waits up to 20 s of summed frame time. IsInitialized also stays false after
		// OnInitializeFailed, so a failed initialization ends here through the timeout.
		while(!IsInitialized()) {
			yield return null;
			timeout -= Time.deltaTime;
			if(timeout <= 0)
			{
				terminatedByTimeout = true;
				break;
			}
		}
		if(terminatedByTimeout) {
			ActivityIndicatorUI.Current.Hide();
			yield return null;
			string errMessage = string.Empty;
			errMessage = "Something went wrong, we cannot connect to Google Play Store. Please try again";

			yield return ConfirmDialogUI.Instance.Show(errMessage, ConfirmDialogUI.ConfirmTemplate.Error, null, ConfirmDialogUI.ButtonOptions.Ok);
			yield return null;
			InputWrapper.SetEnable(255);
			
			// A store that never becomes ready sends the user back to the previous page.
			InGameMenuController.Current.Back();
			yield break;
		}

		bool onError = false;
		float countTime = 0.0f;
		
		while(!IsInitialized() && !onError) {
			countTime += Time.deltaTime;
			if(countTime > 20.0f) {
				onError = true;
			}
			yield return null;
		}

		yield return new WaitForSeconds(1.0f);
		
		ActivityIndicatorUI.Current.Hide();
		
		yield return null;
		
		// Requires m_StoreController, which the wait loop above guarantees.
		SetProductItemWithCurrencyFormatted();

		if(onError) {
			InputWrapper.SetEnable(4);
			yield return ConfirmDialogUI.Instance.Show("Connot get local currency price, Please check your internet connection.", ConfirmDialogUI.ConfirmTemplate.Warning, r => {
				BattleUI.Current.BttnShopOrHangar.SimulateClickEvent(true); InputWrapper.SetEnable(255);
			});
			
		} else {
			InputWrapper.SetEnable(255);
			// The tab is selected only after prices are filled, so the first reload already shows
			// localized prices.
			ForceSetTap(setTap);
		}
	}

	/// <summary>
	/// Guards against anonymous users, a purchase already in flight, no connection and an
	/// uninitialized store, then starts the purchase. The result arrives later through
	/// ProcessPurchase or OnPurchaseFailed, never in this coroutine.
	/// </summary>
	IEnumerator BuyInAppPurchase(string productID) {
		Debug.Log("[CashStoreUIPAge] called iOS_BuyInAppPurchase with  productID: " + productID);
		if(Game.Current.CurrentRemoteUser.IsAnonymous()) {
			ActivityIndicatorUI.Current.Hide();
			yield return null;
			InputWrapper.SetEnable(1);
			yield return ConfirmDialogUI.Instance.Show("Your account is not activate.", ConfirmDialogUI.ConfirmTemplate.Error);
			yield break;
		}

		if(isIAPProcessing) {
			ActivityIndicatorUI.Current.Hide();
			yield return null;
			InputWrapper.SetEnable(1);
			yield return ConfirmDialogUI.Instance.Show("Another purchasing is still being processed.", ConfirmDialogUI.ConfirmTemplate.Error);
			yield break;
		}
		
		bool waitingForInternetReachabilityVerification = true;
		InternetReachabilityVerifier.Status reachabilityStatus = InternetReachabilityVerifier.Status.Offline;
		Utility.CheckInternetReachAbility((status) =>
		{
			reachabilityStatus = status;
			waitingForInternetReachabilityVerification = false;
		});
		
		while(waitingForInternetReachabilityVerification) yield return null;
		
		if (reachabilityStatus != InternetReachabilityVerifier.Status.NetVerified)
		{
			ActivityIndicatorUI.Current.Hide();
			yield return null;
			InputWrapper.SetEnable(1);
			yield return ConfirmDialogUI.Instance.Show("Cannot connect to server. Please check your Internet connection and try again later.", ConfirmDialogUI.ConfirmTemplate.Error);
			yield break;
		}

		if (!IsInitialized()) {
			Debug.Log("BuyProductID FAIL. Not initialized.");
			ActivityIndicatorUI.Current.Hide();
			yield break;
		}
		
		Product product = m_StoreController.products.WithID (productID);
		
		if (product != null && product.availableToPurchase) {
			Debug.Log (string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
			m_StoreController.InitiatePurchase (product);
			// From here on, purchase results count as user-started: no restored-purchase message,
			// and failure dialogs are shown.
			mProcessingPurchasesOnPageOpen = false;
			// Set only when a purchase actually starts; IAPCallback and OnPurchaseFailed clear it.
			isIAPProcessing = true;
		} else {
			Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
		}
	}

	bool isIAPProcessing = false;
	/// <summary>
	/// State 1 grants the product; any other state only hides the indicator. The product ID is
	/// looked up both as a gem offer and as a special offer. shouldPendingResult tells
	/// ProcessPurchase to keep the store transaction Pending while a remote gem write is in
	/// progress.
	/// </summary>
	void IAPCallback(byte state, string productID, out bool shouldPendingResult) {
		shouldPendingResult = false;
		InputWrapper.SetEnable(1);
		Debug.Log (" ##################### Start IAPCallback with State : " + state);
		if(state == 1) {	
			var gemOffer = CashStore.Current.GetGemOfferItemByID(productID);
			var specialOffer = CashStore.Current.GetSpecialOfferItemByProductID(productID);

			if(gemOffer != null) {
				// Gems are not added here. The remote backup is asked to store current + earned
				// gems, and OnGemUpdate adds them locally once that write reports back.
				_GemEarnAmount = gemOffer.Amount;
				Debug.Log(" ##################### Gem earn amount : " + _GemEarnAmount);

				ActivityIndicatorUI.Current.Show();
				
				if(GemBackupManager.Instance != null) {
					GemBackupManager.OnGemUpdated += OnGemUpdate;
					GemBackupManager.Instance.UpdateGemOnParse(Game.Current.CurrentPlayerProfile.Gem + _GemEarnAmount, productID);
					
					shouldPendingResult = true;
				}

				// During page open this is a replayed transaction from an earlier session, so the
				// user is told it was restored.
				if(mProcessingPurchasesOnPageOpen) {
					ConfirmDialogUI.Instance.Show(string.Format("Game detected that it has unfulfilled purchased {0} Catmiums. We have already restored that purchasing.", _GemEarnAmount), 
					                              ConfirmDialogUI.ConfirmTemplate.Regular);
				}

				//Send Analytics event
				GoogleAnalyticManager.current.TrackGemBought(gemOffer.IAPProductId, gemOffer.IAPProductId, gemOffer.Amount, (gemOffer.CashPrice));
			}

			if(specialOffer != null) {
				_GemEarnAmount = specialOffer.GemAmount;
				_GoldEarnAmount = specialOffer.GoldAmount;
				
				// Gold is granted immediately. Crew and modules are created and placed below, and
				// gems go through the remote backup like gem packs.
				_CrewsEarnList = specialOffer.CrewList;
				_ModuleEarnList = specialOffer.ModuleList;

				if(_GoldEarnAmount > 0) {
					Game.Current.CurrentPlayerProfile.EarnGold(_GoldEarnAmount);
				}
				
				var shipFreeCrewSlot = Game.Current.Team.Ship.CrewSlot - Game.Current.Team.CrewsOnBoard.Count;
				var cargoFreeSlot = Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots();
				
				if(_CrewsEarnList != null && _CrewsEarnList.Length > 0) {
					for(int i = 0; i < _CrewsEarnList.Length; i++) {
						// Edits go to a new CrewData filled by CopyFrom, not to the record
						// returned by the cached query.
						var crewData = CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey(_CrewsEarnList[i]);
						var generateCrewData = new CrewData();
						generateCrewData.CopyFrom(crewData);

						// All four skills are set to level 3, and each experience value to what
						// CalculateRequiredExperienceForLevel returns for level 3.
						generateCrewData.WeaponSkillLevel = 3;
						generateCrewData.PilotSkillLevel = 3;
						generateCrewData.ScienceSkillLevel = 3;
						generateCrewData.EngineeringSkillLevel = 3;

						generateCrewData.EngineeringSkillExperience = CrewData.CalculateRequiredExperienceForLevel(generateCrewData.EngineeringSkillLevel);
						generateCrewData.PilotSkillExperience = CrewData.CalculateRequiredExperienceForLevel(generateCrewData.PilotSkillLevel);
						generateCrewData.ScienceSkillExperience = CrewData.CalculateRequiredExperienceForLevel(generateCrewData.ScienceSkillLevel);
						generateCrewData.WeaponSkillExperience = CrewData.CalculateRequiredExperienceForLevel(generateCrewData.WeaponSkillLevel);
						
						var characterType = CrewData.GetCharacterTypeFromCrewStyle(generateCrewData.Style);
						
						generateCrewData.CrewName = Crew.GetRandomCrewName(characterType);
						
						// Crew fill the ship's free slots first and the rest go to the hangar.
						// With 1 free ship slot and 3 crew, the first joins the team and two go to
						// the hangar.
						if(shipFreeCrewSlot >= 1) {
							Game.Current.CreateAndAddCrewFromCrewData(generateCrewData, Game.Current.Team);
							shipFreeCrewSlot--;
						} else {
							Hangar.Current.AddCrewData(generateCrewData);
						}
					}
				}

				if(_ModuleEarnList != null && _ModuleEarnList.Length > 0) {

					for(int i = 0; i < _ModuleEarnList.Length; i++) {
						var moduleItem = (BellaRo.ModuleItem)ModuleItemDB.CachedAllModuleItemsDB.QueryByName(_ModuleEarnList[i]);
						
						// Modules fill free ship cargo slots first and overflow goes to the hangar
						// cargo. This relies on the capacity check already done in
						// BuySpecialOffer.
						if(cargoFreeSlot <= 0) {
							Hangar.Current.Cargo.AddItem(moduleItem);
						} else {
							Game.Current.Team.Ship.Cargo.AddItem(moduleItem);
							cargoFreeSlot--;
						}
						
					}
				}

				if(_GemEarnAmount > 0) {
					if(!Game.Current.CurrentRemoteUser.IsAnonymous()) {
						ActivityIndicatorUI.Current.Show();
						if(GemBackupManager.Instance != null) {
							GemBackupManager.OnGemUpdated += OnGemUpdate;
							GemBackupManager.Instance.UpdateGemOnParse(Game.Current.CurrentPlayerProfile.Gem + _GemEarnAmount, productID);
							shouldPendingResult = true;
						}
					} else {
						// An anonymous buyer is first offered account activation. The remote gem
						// write runs in the callback whatever the answer, and the result is marked
						// pending before the user has answered.
						StartCoroutine(SignupAfterAnonymousPurchaseGem((r) => {
							ActivityIndicatorUI.Current.Show();
							if(GemBackupManager.Instance != null) {
								GemBackupManager.OnGemUpdated += OnGemUpdate;
								GemBackupManager.Instance.UpdateGemOnParse(Game.Current.CurrentPlayerProfile.Gem + _GemEarnAmount, productID);
							}
						}));
						shouldPendingResult = true;
					}
				}

				if(SpecialOfferManager.Current == null) {
					Debug.LogFormat("SpecialOfferManager current is null");
				} else {
					// _Selected_IAP_ID and _Selected_Special_Offer_Item come from the last
					// offer-tab BuyClicked. When the item is null, only a log line is written.
					SpecialOfferManager.Current.BuyOffer(_Selected_IAP_ID);
				}

				if(_Selected_Special_Offer_Item == null) {
					Debug.LogFormat("_Selected_Special_Offer_Item is null");
				} else {
					_Selected_Special_Offer_Item.AlreadyBought = true;
				}

				Game.Current.SaveData();
				
				//Send Analytics event
				GoogleAnalyticManager.current.TrackSpecialOfferBought(specialOffer.IAPProductId, (specialOffer.CashPrice));
			}

			ActivityIndicatorUI.Current.Hide();
		} else {
			Debug.Log("CashStoreUIPage - User cancel In App Purchase");
			ActivityIndicatorUI.Current.Hide();
		}
		
		// Reached on every path that does not throw, so another purchase can start afterwards.
		isIAPProcessing = false;
	}

	/// <summary>
	/// When result is true, marks the transaction fulfilled with IAPManager; the returned error
	/// code and message are not used.
	/// </summary>
	void ReportFulfilmentCallback(BellaRo.IAPTransaction transaction, bool result) {
		if(result) {
			string errCode = string.Empty;
			string errMessage = string.Empty;
			IAPManager.Instance.MarkTransactionAsFulfilled(transaction, out errCode, out errMessage);
		}
	}
	
	/// <summary>
	/// Public hook that rebuilds the offer cells, e.g. after offer availability changes.
	/// </summary>
	public void RefreshOfferTable() {
		offerTable.ReloadAllCellControllers();
	}
	
	/// <summary>
	/// Handler for GemBackupManager.OnGemUpdated. It unsubscribes first so one subscription serves
	/// one update. Either way the earned gems are added locally and the first-purchase flag is set.
	/// </summary>
	void OnGemUpdate(bool success, string errMsg, string iapProductID) {
		if(GemBackupManager.Instance != null) {
			GemBackupManager.OnGemUpdated -= OnGemUpdate;
		}
		
		ActivityIndicatorUI.Current.Hide();
		
		// Only on success is the unfulfilled record cleared, the profile saved and the store
		// purchase confirmed using the product ID echoed back. On failure the store transaction
		// stays Pending.
		if(success) {
			Game.Current.CurrentPlayerProfile.EarnGem(_GemEarnAmount);
			
			if(!Game.Current.CurrentPlayerProfile.HasAlreadyBoughtGem) {
				Game.Current.CurrentPlayerProfile.PlayerAlreadyBoughtGem();
			}
			SystemAudio.Instance.Buy();
			
			if(GemBackupManager.Instance != null) {
				GemBackupManager.Instance.ClearUnfulfilledGem();
			}
			
			UserStatRecorder.Instance.ReportGemBought(_GemEarnAmount);
			
			Game.Current.SavePlayerProfile();

			if((m_StoreController != null) && !string.IsNullOrEmpty(iapProductID)) {
				Debug.LogFormat("[CashStoreUIPage::OnGemUpdate] was called with iapProductID: {0}", iapProductID);
				Product pendingProduct = m_StoreController.products.WithID (iapProductID);

				if(pendingProduct != null) {
					m_StoreController.ConfirmPendingPurchase (pendingProduct);
					Debug.LogFormat("[CashStoreUIPage::OnGemUpdate] confirmPendingPurchase: {0}", iapProductID);
				} else {
					Debug.LogFormat("[CashStoreUIPage::OnGemUpdate] cannot find IAP product by id: {0}", iapProductID);
				}
	
			}
		} else {
			Debug.Log("Can't update gems on parse: " + errMsg);
			
			Game.Current.CurrentPlayerProfile.EarnGem(_GemEarnAmount);
			
			if(!Game.Current.CurrentPlayerProfile.HasAlreadyBoughtGem) {
				Game.Current.CurrentPlayerProfile.PlayerAlreadyBoughtGem();
			}
			SystemAudio.Instance.Buy();
			
			UserStatRecorder.Instance.ReportGemBought(_GemEarnAmount);
		}
	}

	/// <summary>
	/// Returns without calling back for a user who is not anonymous. If activation is declined, the
	/// callback gets -1. Otherwise authentication runs with input fully disabled, and the callback
	/// always runs once the dialogs finish.
	/// </summary>
	IEnumerator SignupAfterAnonymousPurchaseGem(System.Action<int> callback) {
		if(!Game.Current.CurrentRemoteUser.IsAnonymous()) {
			yield break;
		}

		int authenResult = -1;

		yield return ConfirmDialogUI.Instance.Show("We recommend that you to activate your Lorlaren account to enable Online Backup feature.", 
		                                           "Activate", false,
		                                           "Cancel", false, ConfirmDialogUI.ConfirmTemplate.Regular, "Warning", null);

		if(!ConfirmDialogUI.Instance.Result.Answer) {
			if(callback != null) {
				callback.Invoke(authenResult);
			}
			yield break;
		}
		
		ActivityIndicatorUI.Current.Show();
		
		NGUITools.SetActive ( processWindow, true);
		GameResourceUIWidget.Instance.Hide(true);
		// The input mask is saved before disabling and restored with SetEnableOnly afterwards, so
		// the caller's input state comes back unchanged.
		byte savedInputMask = InputWrapper.InputMask;
		InputWrapper.SetDisable(255);
		yield return StartCoroutine(AuthenticationManager.Instance.ManageParseUserAuthentication( (r_authen, msg) => {
			authenResult = r_authen;
		}));
		
		// Success needs both the authentication result 3 and a remote user that is no longer
		// anonymous.
		if(authenResult == 3 && !Game.Current.CurrentRemoteUser.IsAnonymous()) {
			yield return ConfirmDialogUI.Instance.Show("Activation success.", ConfirmDialogUI.ConfirmTemplate.Regular);
		}
		else {
			yield return ConfirmDialogUI.Instance.Show("Activation failed, Please try again later.", ConfirmDialogUI.ConfirmTemplate.Error);
		}

		InputWrapper.SetEnableOnly(savedInputMask);
		NGUITools.SetActive ( processWindow, false);
		GameResourceUIWidget.Instance.Show(true);
		ActivityIndicatorUI.Current.Hide();

		if(callback != null) {
			callback.Invoke(authenResult);
		}
	}

	#region IStore implementation
	
	/// <summary>
	/// Per-instance list filled in Awake. The controller and flags below are static and shared by
	/// every page instance, so once OnInitialized has run, later opens skip initialization.
	/// </summary>
	private List<string> mProductIdList;
	static IStoreController m_StoreController = null;          // The Unity Purchasing system.
	static IExtensionProvider m_StoreExtensionProvider = null; // The store-specific Purchasing subsystems.
	/// <summary>
	/// Only OnInitializeFailed writes this, setting it to true, and it makes IsInitialized false
	/// from then on.
	/// </summary>
	static bool mInitializeFailed = false;


	/// <summary>
	/// Set by IAPCallback and read by OnGemUpdate after the asynchronous remote write, so they
	/// carry the reward across that wait.
	/// </summary>
	int _GemEarnAmount = 0;
	int _GoldEarnAmount = 0;
	string[] _CrewsEarnList;
	string[] _ModuleEarnList;

	/// <summary>
	/// True from page open, or from the start of initialization, until a user-started purchase
	/// begins. It labels replayed purchases as restored and suppresses failure dialogs for them.
	/// </summary>
	static bool mProcessingPurchasesOnPageOpen = false;
	
	
	/// <summary>
	/// Registers every listed ID as Consumable and passes this page as the listener. The call
	/// returns before initialization finishes; completion arrives through OnInitialized or
	/// OnInitializeFailed.
	/// </summary>
	public void InitializePurchasing()
	{
		// If we have already connected to Purchasing ...
		if (IsInitialized()) { return; }
		
		
		mProcessingPurchasesOnPageOpen = true;
		
		// Create a builder, first passing in a suite of Unity provided stores.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());


		for(int i = 0; i < mProductIdList.Count; i++) {
			builder.AddProduct(mProductIdList[i], ProductType.Consumable);
		}
		
		UnityPurchasing.Initialize (this, builder);
	}


	public bool IsInitialized()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null && !mInitializeFailed;
	}
	
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
			Debug.Log("##################### RestorePurchases FAIL. Not initialized.");
			return;
		}
		
		// If we are running on an Apple device ... 
		if (Application.platform == RuntimePlatform.IPhonePlayer || 
		    Application.platform == RuntimePlatform.OSXPlayer)
		{
			// ... begin restoring purchases
			Debug.Log("##################### RestorePurchases started ...");
			
			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) => {
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("##################### RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
		} else {
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("##################### RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	/// <summary>
	/// Clears all formatted prices, then stores "ISO code + price" for each store product. Currency
	/// code USD with price 4.99 gives "USD 4.99". It must only run after OnInitialized, because it
	/// reads m_StoreController.
	/// </summary>
	void SetProductItemWithCurrencyFormatted() {
		
		CashStore.Current.ClearProductItemPriceFormatted();
		
		Product[] allProducts = m_StoreController.products.all;
		
		Debug.Log (" ##################### Start Log All Product List");
		for(int i = 0; i < allProducts.Length; i++) {
			Product product = allProducts[i];
			ProductMetadata data = product.metadata;
			
			Debug.Log (string.Format(" ##################### ProductName : {0} LocalizedTitle : {1}, LocalizedDescription : {2}, LocalizedPrice({3}) : {4}, LocalizedPriceString : {5}",
			                         "##", data.localizedTitle, data.localizedDescription, data.isoCurrencyCode, data.localizedPrice, data.localizedPriceString));
			
			// The "0.00" format always shows two decimals: 4.5 becomes "4.50" and 0.999 becomes
			// "1.00".
			CashStore.Current.SetProductItemWithCurrencyFormatted(product.definition.id, string.Format("{0} {1}", data.isoCurrencyCode, data.localizedPrice.ToString("0.00")));
		}
	}
	
	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log (" ##################### OnInitialized: PASS");
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		m_StoreController = controller;
		// Once both references are set and no failure was recorded, IsInitialized turns true,
		// which ends the wait loop in iOS_LoadStoreKitProductList.
		m_StoreExtensionProvider = extensions;
	}
	
	public void OnInitializeFailed (InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharvesting logs.
		Debug.Log(" ##################### OnInitializeFailed InitializationFailureReason:" + error);
		mInitializeFailed = true;
	}
	
	/// <summary>
	/// Returns Pending for unrecognized IDs, for exceptions in IAPCallback and when a remote gem
	/// write is pending, so the store keeps those transactions. Only a fully handled purchase with
	/// nothing pending returns Complete. Pending gem purchases are later confirmed in OnGemUpdate.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		bool shouldPendingResult = false;
		
		string purchaseProductID = args.purchasedProduct.definition.id;
		
		Debug.Log (" ##################### Start ProcessPurchase With transactionID : " + args.purchasedProduct.transactionID);
		
		bool isValidPurchaseProduct = false;

		for(int i = 0; i < mProductIdList.Count; i++) {
			if(purchaseProductID == mProductIdList[i]) {
				isValidPurchaseProduct = true;
				break;
			}
		}

		if(!isValidPurchaseProduct) {
			
			try {
				// State 2 runs only the no-grant path, which hides the indicator and clears
				// isIAPProcessing.
				IAPCallback(2, purchaseProductID, out shouldPendingResult);
			} catch(System.Exception ex) {
				Debug.LogFormat("[CashStoreUIPage::ProcessPurchase] (product id is invalid) exception occured in IAPCallback(): {0}", ex.Message);
			}

			Debug.Log (string.Format (" ##################### ProcessPurchase: FAIL. Unrecognized product: '{0}'", purchaseProductID));
			
			ActivityIndicatorUI.Current.Hide();
			
			return PurchaseProcessingResult.Pending;
		}
		
		if(args.purchasedProduct.hasReceipt) {
			Debug.Log("##################### ProcessPurchase: get receipt " + args.purchasedProduct.receipt);
		}
		
		// availableToPurchase true gives state 1 and the grant path; false gives state 2 and no
		// grant.
		byte state = args.purchasedProduct.availableToPurchase ? (byte)1 : (byte)2;
		try {
			IAPCallback(state, purchaseProductID, out shouldPendingResult);
		} catch(System.Exception ex) {
			Debug.LogFormat("[CashStoreUIPage::ProcessPurchase] exception occured in IAPCallback(): {0}", ex.Message);
			
			ActivityIndicatorUI.Current.Hide();
			return PurchaseProcessingResult.Pending;
		}
		
		Debug.Log(string.Format(" ##################### ProcessPurchase: PASS. Product: '{0}'", purchaseProductID));
		
		// On the offer tab, offers and prices are reloaded so a bought offer shows its new status
		// right away.
		if(currentTab == 2) {
			CashStore.Current.ReloadOfferItem ();
			SetProductItemWithCurrencyFormatted();
			offerTable.ReloadAllCellControllers ();
		}

		if(shouldPendingResult) {
			Debug.LogFormat("[CashSToreUIPage] return PurchaseProcessingResult.Pending");
			return PurchaseProcessingResult.Pending;
		}
		
		Debug.LogFormat("[CashSToreUIPage] return PurchaseProcessingResult.Complete");
		return PurchaseProcessingResult.Complete;
	}

	
	
	/// <summary>
	/// IAPCallback with state 2 only hides the indicator and clears the processing flag. The
	/// failure is tracked, and a dialog is shown only for a user-started purchase, not for failures
	/// that arrive while the page is opening.
	/// </summary>
	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
	{
		try {
			bool shouldPendingResult = false;
			IAPCallback(2, product.definition.id, out shouldPendingResult);
		} catch(System.Exception ex) {
			Debug.LogFormat("[CashStoreUIPage::OnPurchaseFailed] exception occured in IAPCallback(): {0}", ex.Message);
		}
		
		ActivityIndicatorUI.Current.Hide();
		Debug.Log (string.Format(" ##################### OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason.ToString()));
		isIAPProcessing = false;
		
		//Send Analytics event
		GoogleAnalyticManager.current.TrackEvent("CashStore", "BoughtFail", product.definition.storeSpecificId, 1);
		
		if(!mProcessingPurchasesOnPageOpen) {
			ConfirmDialogUI.Instance.Show(string.Format("Purchasing failed due to server error [Reason:{0}].", failureReason.ToString()), ConfirmDialogUI.ConfirmTemplate.Error);
		}
	}
	#endregion
}
