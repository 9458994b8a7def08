/*
 * Runs the adventure book page with four tabs: daily missions, locations, treasure and bounty
 * hunters, each backed by its own table view controller. All four controllers share one set of
 * data delegates, which answer from the adventure book manager for whichever tab mCurrentMode
 * names. ChangeMode must therefore set the mode before a table reloads. OnOpen picks the starting
 * tab from its argument or from the latest notification, and notification events keep the per-tab
 * badges current while the page is open. Tab buttons are dimmed and ignore clicks when their
 * feature is unavailable.
 */
using UnityEngine;
using BellaRo;

public class AdventureBookUIPage : UIPage
{
	public class AdventureBookUIPageArgument : UIPageArgument
	{
		/// <summary>
		/// Tab to open with, one of the MODE_ constants below; daily missions unless set.
		/// </summary>
		public int OpenMode = MODE_DAILY_MISSION;
	}
	
	/// <summary>
	/// Mode identifiers stored in mCurrentMode and passed as OpenMode; they are not array indices.
	/// </summary>
	public const int MODE_DAILY_MISSION = 1;
	public const int MODE_LOCATION = 2;
	public const int MODE_TREASURE = 3;
	public const int MODE_BOUNTYHUNTER = 4;

	public NGUIButtonEvent BttnTabDailyMission;
	public NGUIButtonEvent BttnTabLocation;
	public NGUIButtonEvent BttnTabTreasure;
	public NGUIButtonEvent BttnTabBountyHunter;
	
	public AdventureBookTableViewController DailyTableViewController;
	public AdventureBookTableViewController LocationTableViewController;
	public AdventureBookTableViewController TreasureTableViewController;
	public AdventureBookTableViewController BountyTableViewController;

	/// <summary>
	/// Badge widgets that RefreshBadges fills with per-tab notification counts.
	/// </summary>
	public JALRATOBadgeWidget BadgeDailyMission;
	public JALRATOBadgeWidget BadgeLocation;
	public JALRATOBadgeWidget BadgeTreasure;
	public JALRATOBadgeWidget BadgeBountyHunter;

	/// <summary>
	/// Selected tab. Every delegate and refresh reads it, and OnOpen always replaces this initial
	/// value through ChangeMode.
	/// </summary>
	private int mCurrentMode = MODE_LOCATION;

	// Use this for initialization
	void Awake()
	{
		mPageType = UIPage.MenuPageType.AdventureBook;

		// Each tab click handler below checks its feature's availability before changing mode.
		BttnTabDailyMission.OnClicked += BttnTabDailyMission_OnClicked;
		BttnTabLocation.OnClicked += BttnTabLocation_OnClicked;
		BttnTabTreasure.OnClicked += BttnTabTreasure_OnClicked;
		BttnTabBountyHunter.OnClicked += BttnTabBountyHunter_OnClicked;
		
		// The same three delegates serve every controller, so a controller's rows depend on the
		// current mode, not on which controller asks.
		DailyTableViewController.TableViewGetItemDataAt = TableViewGetItemDataAt;
		DailyTableViewController.TableViewGetNumberOfItems = TableViewGetNumberOfItemsDelegate;
		DailyTableViewController.TableViewSelectionDidChanged = TableViewSelectionDidChangedDelegate;
		
		LocationTableViewController.TableViewGetItemDataAt = TableViewGetItemDataAt;
		LocationTableViewController.TableViewGetNumberOfItems = TableViewGetNumberOfItemsDelegate;
		LocationTableViewController.TableViewSelectionDidChanged = TableViewSelectionDidChangedDelegate;
		
		TreasureTableViewController.TableViewGetItemDataAt = TableViewGetItemDataAt;
		TreasureTableViewController.TableViewGetNumberOfItems = TableViewGetNumberOfItemsDelegate;
		TreasureTableViewController.TableViewSelectionDidChanged = TableViewSelectionDidChangedDelegate;
		
		BountyTableViewController.TableViewGetItemDataAt = TableViewGetItemDataAt;
		BountyTableViewController.TableViewGetNumberOfItems = TableViewGetNumberOfItemsDelegate;
		BountyTableViewController.TableViewSelectionDidChanged = TableViewSelectionDidChangedDelegate;
	}

	// Use this for initialization
	void Start()
	{
		DailyTableViewController.ReloadAllCellControllers();
		LocationTableViewController.ReloadAllCellControllers();
		TreasureTableViewController.ReloadAllCellControllers();
		BountyTableViewController.ReloadAllCellControllers();
		
		BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.OnDailyTasksUpdated += Instance_OnDailyTasksUpdated;
		
		// Only the daily table is left active here.
		LocationTableViewController.gameObject.SetActive(false);
		BountyTableViewController.gameObject.SetActive(false);
		TreasureTableViewController.gameObject.SetActive(false);
		DailyTableViewController.gameObject.SetActive(true);
	}
	
	private void Instance_OnDailyTasksUpdated ()
	{
		// Reloads only while the daily tab is shown, because the shared delegates would otherwise
		// answer with another tab's data.
		if(mCurrentMode == MODE_DAILY_MISSION)
		{
			DailyTableViewController.ReloadAllCellControllers();
		}
	}

	public void ChangeMode(int mode)
	{
		// The mode is stored before RefreshTabButtons and the reload, which both read it. A value
		// matching no constant still replaces the stored mode, but no table is toggled.
		mCurrentMode = mode;
		RefreshTabButtons();

		if(mCurrentMode == MODE_LOCATION)
		{
			Debug.Log("Change mode: Location");
			LocationTableViewController.gameObject.SetActive(true);
			BountyTableViewController.gameObject.SetActive(false);
			TreasureTableViewController.gameObject.SetActive(false);
			DailyTableViewController.gameObject.SetActive(false);
			LocationTableViewController.ReloadAllCellControllers();
			// Bounds are invalidated after the reload so the scroll view recomputes its extent
			// from the new cells.
			LocationTableViewController.gameObject.GetComponent<UIScrollView>().InvalidateBounds();
		}
		else if(mCurrentMode == MODE_BOUNTYHUNTER)
		{
			Debug.Log("Change mode: BountyHunter");
			LocationTableViewController.gameObject.SetActive(false);
			BountyTableViewController.gameObject.SetActive(true);
			TreasureTableViewController.gameObject.SetActive(false);
			DailyTableViewController.gameObject.SetActive(false);
			BountyTableViewController.ReloadAllCellControllers();
			BountyTableViewController.gameObject.GetComponent<UIScrollView>().InvalidateBounds();
		}
		else if(mCurrentMode == MODE_TREASURE)
		{
			Debug.Log("Change mode: Treasure");
			LocationTableViewController.gameObject.SetActive(false);
			BountyTableViewController.gameObject.SetActive(false);
			TreasureTableViewController.gameObject.SetActive(true);
			DailyTableViewController.gameObject.SetActive(false);
			TreasureTableViewController.ReloadAllCellControllers();
			TreasureTableViewController.gameObject.GetComponent<UIScrollView>().InvalidateBounds();
		}
		else if(mCurrentMode == MODE_DAILY_MISSION)
		{
			Debug.Log("Change mode: Daily mission");
			LocationTableViewController.gameObject.SetActive(false);
			BountyTableViewController.gameObject.SetActive(false);
			TreasureTableViewController.gameObject.SetActive(false);
			DailyTableViewController.gameObject.SetActive(true);
			DailyTableViewController.ReloadAllCellControllers();
			DailyTableViewController.gameObject.GetComponent<UIScrollView>().InvalidateBounds();
		}
	}

	private void BttnTabBountyHunter_OnClicked (NGUIButtonEvent obj)
	{
		// An unavailable tab ignores the click, with no sound and no mode change.
		if(!Game.Current.IsAdventureBookBountyAvailable())
		{
			return;
		}
		SystemAudio.Instance.UISelect();
		ChangeMode(MODE_BOUNTYHUNTER);
	}

	private void BttnTabTreasure_OnClicked (NGUIButtonEvent obj)
	{
		if(!Game.Current.IsAdventureBookTreasureAvailable())
		{
			return;
		}
		SystemAudio.Instance.UISelect();
		ChangeMode(MODE_TREASURE);
	}

	private void BttnTabLocation_OnClicked (NGUIButtonEvent obj)
	{
		if(!Game.Current.IsAdventureBookLocationAvailable())
		{
			return;
		}
		SystemAudio.Instance.UISelect();
		ChangeMode(MODE_LOCATION);
	}

	private void BttnTabDailyMission_OnClicked (NGUIButtonEvent obj)
	{
		if(!Game.Current.IsAdventureBookDailyQuestAvailable())
		{
			return;
		}

		SystemAudio.Instance.UISelect();
		// Clearing the added-task notification before RefreshBadges lowers the daily badge count
		// at once.
		BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.ClearNotificationByKey("notf_dailytask_added");
		ChangeMode(MODE_DAILY_MISSION);
		RefreshBadges();
	}

	public override void OnOpen (UIPageArgument arg)
	{
		base.OnOpen(arg);

		// Tables start active only when their feature is available. The ChangeMode call below then
		// activates the chosen tab and hides the other three.
		LocationTableViewController.gameObject.SetActive(Game.Current.IsAdventureBookLocationAvailable());
		BountyTableViewController.gameObject.SetActive(Game.Current.IsAdventureBookBountyAvailable());
		TreasureTableViewController.gameObject.SetActive(Game.Current.IsAdventureBookTreasureAvailable());
		DailyTableViewController.gameObject.SetActive(Game.Current.IsAdventureBookDailyQuestAvailable());

		if(arg != null)
		{
			// A non-null argument must be an AdventureBookUIPageArgument, since the result of the
			// as-cast is dereferenced directly.
			int openMode = (arg as AdventureBookUIPageArgument).OpenMode;
			ChangeMode(openMode);
		}
		else
		{
			// Without an argument, the newest notification key chooses the tab. Both daily keys
			// lead to daily missions, and an unknown or missing key also falls back to daily
			// missions.
			string latestNotfKey = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetLatestNotificationKey();
			if(latestNotfKey == "notf_dailytask_added" || latestNotfKey == "notf_dailytask_new_claim")
			{
				ChangeMode(MODE_DAILY_MISSION);
			}
			else if(latestNotfKey == "notf_bounty_new_claim")
			{
				ChangeMode(MODE_BOUNTYHUNTER);
			}
			else if(latestNotfKey == "notf_location_new_claim")
			{
				ChangeMode(MODE_LOCATION);
			}
			else if(latestNotfKey == "notf_treasure_new_claim")
			{
				ChangeMode(MODE_TREASURE);
			}
			else
			{
				ChangeMode(MODE_DAILY_MISSION);
			}
		}

		BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.ClearNotificationByKey("notf_dailytask_added");

		RefreshBadges();

		// Subscribed on every open and removed in OnClose, so the handler stays attached once
		// while the page is open.
		BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.OnNotificationChanged += OnAdventureBookNotificationChanged;
	}

	public override void DidTransitionEnd ()
	{
		if(mCurrentMode == MODE_LOCATION)
		{
			// Starts an NGUI SpringPanel on the visible table toward its own current local
			// position, then sets the spring strength to 8.
			SpringPanel springPanel = SpringPanel.Begin(LocationTableViewController.gameObject, LocationTableViewController.transform.localPosition, 13f);
			springPanel.strength = 8f;
		}
		else if(mCurrentMode == MODE_BOUNTYHUNTER)
		{
			SpringPanel springPanel = SpringPanel.Begin(BountyTableViewController.gameObject, BountyTableViewController.transform.localPosition, 13f);
			springPanel.strength = 8f;
		}
		else if(mCurrentMode == MODE_TREASURE)
		{
			SpringPanel springPanel = SpringPanel.Begin(TreasureTableViewController.gameObject, TreasureTableViewController.transform.localPosition, 13f);
			springPanel.strength = 8f;
		}
		else if(mCurrentMode == MODE_DAILY_MISSION)
		{
			SpringPanel springPanel = SpringPanel.Begin(DailyTableViewController.gameObject, DailyTableViewController.transform.localPosition, 13f);
			springPanel.strength = 8f;
		}
	}
	
	public override void OnClose ()
	{
		base.OnClose ();
		// Paired with the subscription in OnOpen, so a closed page no longer refreshes its badges.
		BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.OnNotificationChanged -= OnAdventureBookNotificationChanged;
	}

	// Start adds the daily handler once, and the manager outlives the page.
	void OnDestroy()
	{
		BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.OnDailyTasksUpdated -= Instance_OnDailyTasksUpdated;
	}

	public override void OnBeforeNavigate (UIPage.MenuPageType toPage)
	{
		base.OnBeforeNavigate (toPage);
	}

	public override void OnNavigateBackTo (UIPageNavigateBackArgument arg)
	{
		base.OnNavigateBackTo(arg);
	}

	void OnAdventureBookNotificationChanged()
	{
		RefreshBadges();
	}

	public void RefreshBadges()
	{
		// The daily badge sums two keys, so 2 added tasks and 1 new claim show 3.
		int notfNumber = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetNotificationNumberByKey("notf_dailytask_added");
		notfNumber += BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetNotificationNumberByKey("notf_dailytask_new_claim");
		if(notfNumber > 0)
		{
			this.BadgeDailyMission.SetBadgeNumber(notfNumber);
			this.BadgeDailyMission.Show(animated:true);
		}
		else
		{
			// Badges appear with animation and disappear without it.
			this.BadgeDailyMission.Hide(animated: false);
		}
		
		notfNumber = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetNotificationNumberByKey("notf_location_new_claim");
		if(notfNumber > 0)
		{
			this.BadgeLocation.SetBadgeNumber(notfNumber);
			this.BadgeLocation.Show(animated:true);
		}
		else
		{
			this.BadgeLocation.Hide(animated: false);
		}
		
		notfNumber = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetNotificationNumberByKey("notf_treasure_new_claim");
		if(notfNumber > 0)
		{
			this.BadgeTreasure.SetBadgeNumber(notfNumber);
			this.BadgeTreasure.Show(animated:true);
		}
		else
		{
			this.BadgeTreasure.Hide(animated: false);
		}
		
		notfNumber = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetNotificationNumberByKey("notf_bounty_new_claim");
		if(notfNumber > 0)
		{
			this.BadgeBountyHunter.SetBadgeNumber(notfNumber);
			this.BadgeBountyHunter.Show(animated:true);
		}
		else
		{
			this.BadgeBountyHunter.Hide(animated: false);
		}
	}
	
	private void RefreshTabButtons()
	{
		string normalSpriteName = "common_tab_header_normal";
		int normalWidth = 293;
		int normalHeight = 77;
		
		string highlightSpriteName = "common_tab_header_highlight";
		int highlightWidth = 310;
		int highlightHeight = 95;
		
		// The availability, button and order arrays are parallel by index: location, daily,
		// treasure, bounty. With mCurrentMode equal to MODE_TREASURE, index 2 gets the highlight
		// sprite at 310 by 95 and the others get the normal sprite at 293 by 77.
		bool[] availability = new bool[] {
			Game.Current.IsAdventureBookLocationAvailable(),
			Game.Current.IsAdventureBookDailyQuestAvailable(),
			Game.Current.IsAdventureBookTreasureAvailable(),
			Game.Current.IsAdventureBookBountyAvailable ()
		};
		
		UISprite[] buttons = new UISprite[]{
			BttnTabLocation.GetComponent<UISprite>(),
			BttnTabDailyMission.GetComponent<UISprite>(),
			BttnTabTreasure.GetComponent<UISprite>(),
			BttnTabBountyHunter.GetComponent<UISprite>()
		};
		
		int[] order = new int[] {
			MODE_LOCATION,
			MODE_DAILY_MISSION,
			MODE_TREASURE,
			MODE_BOUNTYHUNTER
		};
		
		for(int i = 0; i < order.Length; i++)
		{
			// Unavailable tabs are drawn at a quarter opacity but still receive clicks, which
			// their handlers reject.
			if(availability[i])
				buttons[i].alpha = 1f;
			else
				buttons[i].alpha = 0.25f;
			
			if(mCurrentMode == order[i])
			{
				buttons[i].spriteName = highlightSpriteName;
				buttons[i].width = highlightWidth;
				buttons[i].height = highlightHeight;
			}
			else
			{
				buttons[i].spriteName = normalSpriteName;
				buttons[i].width = normalWidth;
				buttons[i].height = normalHeight;
			}
		}
		
	}

	public object TableViewGetItemDataAt(JALRATOTableViewController sender, int row, int col)
	{
		// Only the row is used and the column is ignored; a mode matching no constant returns
		// null.
		int index = row;
		
		if(mCurrentMode == MODE_LOCATION)
		{
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.AncientLocation_GetLocationAtIndex(index);
		}
		else if(mCurrentMode == MODE_TREASURE)
		{
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.Treasure_GetTreasureAtIndex(index);
		}
		else if(mCurrentMode == MODE_BOUNTYHUNTER)
		{
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.BountyHunter_GetBountyHunterAtIndex(index);
		}
		else if(mCurrentMode == MODE_DAILY_MISSION)
		{
			int total = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetNumberOfTotalDailyTasks();
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetDailyTaskAtIndex(index);
		}
		return null;
	}
	
	public int TableViewGetNumberOfItemsDelegate(JALRATOTableViewController sender)
	{
		if(mCurrentMode == MODE_LOCATION)
		{
			Debug.Log("Number of items: " + BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.AncientLocation_GetNumberOfTotalAncientLocations ());
			// Location, treasure and bounty counts are also written to the log before being
			// returned.
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.AncientLocation_GetNumberOfTotalAncientLocations ();
		}
		else if(mCurrentMode == MODE_TREASURE)
		{
			Debug.Log("Number of items: " + BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.Treasure_GetNumberOfTotalTreasures ());
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.Treasure_GetNumberOfTotalTreasures ();
		}
		else if(mCurrentMode == MODE_BOUNTYHUNTER)
		{
			Debug.Log("Number of items: " + BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.BountyHunter_GetNumberOfTotalBountyHunters ());
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.BountyHunter_GetNumberOfTotalBountyHunters ();
		}
		else if(mCurrentMode == MODE_DAILY_MISSION)
		{
			return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.GetNumberOfTotalDailyTasks();
		}
		// Zero rows for a mode matching no constant.
		return 0;
	}
	
	public void TableViewSelectionDidChangedDelegate(JALRATOTableViewController sender)
	{
		// Selection changes are only logged.
		Debug.Log("TableView did Select");
	}
	
	//***********************
	// Newbie Test Related
	//***********************
	
	public int GetTotalCellInBountyTable(){
		// Reads the bounty count straight from the manager, whatever tab is currently shown.
		return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.BountyHunter_GetNumberOfTotalBountyHunters ();
	}
	
	public AdventureBookTableViewCellController GetBountyTableVieCellController(int cellIndex){
		// Casts the stored cell controller to the adventure book cell controller type.
		return (AdventureBookTableViewCellController)BountyTableViewController.GetCellControllerBy(cellIndex);
	}
	
	public GameObject GetBountyTableViewControllerObject(){
		return BountyTableViewController.gameObject;
	}
}
