using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BellaRo;
using BellaRo.Entity;
using UnityEngine;
using Xunit;

public class StoreTests : EngineTest, IDisposable
{
	public StoreTests()
	{
		// XConfiguration keeps the first host of a process: each test is a fresh launch.
		typeof(XSystem.XConfiguration).GetField("mWasInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	// The title scene brings the persistent singletons; the save is loaded as Preparation does.
	void LoadGame()
	{
		LoadNewGame();
	}

	static void Click(GameObject button)
	{
		Host.Wait(0.4f);
		Program.Click(button);
	}

	// Runs frames until the condition holds (a request to a server takes real time).
	static void StepUntil(Func<bool> condition)
	{
		for (int i = 0; i < 300 && !condition(); i++) Host.Step();
	}

	[Fact]
	public void RedeemCodeAddsGemsOnceFromTheServer()
	{
		using Process server = StartServer("GIFT30 30\n");
		try
		{
			LoadGame();
			int gems = Game.Current.CurrentPlayerProfile.Gem;
			RedeemDialog dialog = RedeemDialog.CreateNew();
			dialog.Show();
			Host.Step();
			Func<string, GameObject> redeem = code =>
			{
				dialog.inputRedeemCode.value = code;
				Click(dialog.bttnRedeem.gameObject);
				StepUntil(() => !dialog.uiGroupWaitForProgress.activeSelf);
				return dialog.uiGroupRedeemSuccess.activeSelf ? dialog.uiGroupRedeemSuccess : dialog.uiGroupRedeemFail;
			};
			Assert.Equal(dialog.uiGroupRedeemSuccess, redeem("GIFT30"));
			Assert.Equal("30", dialog.lblGemAmount.text);
			Click(dialog.bttnRedeemSuccessDone.gameObject);
			Assert.False(dialog.gameObject.activeSelf);
			dialog.Show();
			Host.Step();
			Assert.Equal(dialog.uiGroupRedeemFail, redeem("GIFT30"));
			Assert.StartsWith("Redeem code already used", dialog.redeemFailMessage.text);
			Click(dialog.bttnRedeemFailRetry.gameObject);
			Assert.Equal(dialog.uiGroupRedeemFail, redeem("NOSUCH"));
			Assert.StartsWith("Redeem code not found", dialog.redeemFailMessage.text);
			Assert.Equal(gems + 30, Game.Current.CurrentPlayerProfile.Gem);
		}
		finally
		{
			Environment.SetEnvironmentVariable("XAPP_SERVER_HOST", null);
			server.Kill();
		}
	}

	[Fact]
	public void ArenaRoundPaysPerStageAndALossClosesItUntilTheReset()
	{
		LoadGame();
		ArenaManager arena = ArenaManager.Instance;
		var rewards = new System.Collections.Generic.List<string>();
		for (int stage = 1; stage <= 3; stage++)
		{
			// What Battle.ShowArenaDialog does before it offers the round.
			arena.EvaluateSelf();
			Assert.True(arena.IsArenaRoundAvailableNow());
			ArenaManager.ArenaRound round = arena.GetCurrentRound();
			Assert.StartsWith(round.RemoteTeamUsername.StartsWith("botteam:") ? "botteam:" : "enemyteam:RD-", round.RemoteTeamUsername);
			rewards.Add(round.RewardGoldAmount + "/" + round.RewardGemAmount);
			arena.ReportCurrentStageWin();
		}
		Assert.Equal(new[] { "300/1", "400/1", "500/1" }, rewards);
		arena.ReportCurrentStageLose();
		arena.EvaluateSelf();
		Assert.False(arena.IsArenaRoundAvailableNow());
		// "Watch ad" opens the next round at once, from stage 1.
		arena.MakeAvailableNow();
		arena.EvaluateSelf();
		Assert.True(arena.IsArenaRoundAvailableNow());
		Assert.Equal(1, arena.GetArenaBattleStage());
		Assert.Equal(300, arena.GetCurrentRound().RewardGoldAmount);
		Assert.Equal(DateTime.Today.AddDays(1), arena.GetNextRoundAvailableTime());
	}

	[Fact]
	public void GachaDrawsFollowTheTierWeights()
	{
		var crew = BellaRo.Entity.Gajapong.Data.GajapongScriptableObject.LoadFromResouresFolder(Settings.GAJAPONG_TYPE_CREW);
		UnityEngine.Random.InitState(7);
		int epic = 0;
		string tier;
		for (int i = 0; i < 1000; i++) if (crew.RandomItemKey(out tier) == "Leo01") epic++;
		Assert.InRange(epic, 160, 240);
	}

	[Fact]
	public void GachaDrawIsRefusedWithTooFewGemsAndPaidWithEnough()
	{
		GajapongUIPage page = OpenPage<GajapongUIPage>(UIPage.MenuPageType.Gajapong, null);
		PlayerProfile profile = Game.Current.CurrentPlayerProfile;
		profile.EarnGem(249 - profile.Gem);
		Click(page.BttnCallOnce.gameObject);
		Host.Step();
		Assert.Equal("You have not enough catmium!", ConfirmDialogUI.Instance.regularMessage.text);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		profile.EarnGem(1);
		int crew = Game.Current.Team.CrewsOnBoard.Count;
		Click(page.BttnCallOnce.gameObject);
		Host.Step();
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(12);
		// The machine's crew prize joins the ship.
		Assert.NotEqual("", page.LblItemName.text);
		Assert.Equal(crew + 1, Game.Current.Team.CrewsOnBoard.Count);
		Assert.Equal(0, profile.Gem);
	}

	[Fact]
	public void GachaTenCallChargesTheDialogsPriceForElevenDraws()
	{
		GajapongUIPage page = OpenPage<GajapongUIPage>(UIPage.MenuPageType.Gajapong, null);
		PlayerProfile profile = Game.Current.CurrentPlayerProfile;
		profile.EarnGem(2500 - profile.Gem);
		Hangar.Current.CrewSlots = 20;
		int crew = Game.Current.Team.CrewsOnBoard.Count + Hangar.Current.NumberOfTotalCrews;
		Click(page.BttnCall10Times.gameObject);
		Host.Wait(1);
		Assert.StartsWith("Pay 2500 catmium", ConfirmDialogUI.Instance.regularMessage.text);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(1);
		// The ship cannot hold all eleven, so the rest go to the hangar.
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(1);
		Assert.Equal(crew + 11, Game.Current.Team.CrewsOnBoard.Count + Hangar.Current.NumberOfTotalCrews);
		Assert.Equal(0, profile.Gem);
	}

	[Fact]
	public void GachaDetailListsThePrizesWithTheirDropRates()
	{
		LoadGame();
		GajapongUIPage page = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/UI/InGameMenu/GajapongUIPage")).GetComponent<GajapongUIPage>();
		Click(page.BttnDetails.gameObject);
		Host.Wait(1);
		GachaponDetailUI detail = GachaponDetailUI.Instance;
		Assert.Equal("CREW", detail.Header.text);
		var crew = BellaRo.Entity.Gajapong.Data.GajapongScriptableObject.LoadFromResouresFolder(Settings.GAJAPONG_TYPE_CREW);
		string key = crew.GetAllItemKeyInGacha()[0];
		var tier = crew.GetTierDataByKeyName(key);
		Assert.Equal(CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey(key).CrewName, detail.GetItemCellAt(0, 0).name.text);
		Assert.Equal(string.Format("({0:0.00}%)", tier.ChanceInPercent / tier.ItemKeys.Count), detail.GetItemCellAt(0, 0).rate.text);
	}

	[Fact]
	public void AdventureBookTabsListTheirEntriesOnceTheStoryOpensThem()
	{
		AdventureBookUIPage page = OpenPage<AdventureBookUIPage>(UIPage.MenuPageType.AdventureBook, null);
		var book = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance;
		// Before the story opens the book, a tab stays shut.
		Click(page.BttnTabLocation.gameObject);
		Assert.False(page.LocationTableViewController.gameObject.activeSelf);
		Game.Current.CurrentPlayerProfile.OverallProgress = Settings.PLAYER_PROGRESS_WHEN_ENEMY_1_3_WAS_DEFEATED;
		Game.Current.SaveData();
		Host.Wait(1);
		Click(page.BttnTabDailyMission.gameObject);
		int tasks = book.GetNumberOfTotalDailyTasks();
		Assert.Equal(tasks, Enumerable.Range(0, tasks + 1).Count(row => page.DailyTableViewController.GetCellControllerBy(row).gameObject.activeSelf));
		Assert.NotEqual("", ((AdventureBookTableViewCellController)page.DailyTableViewController.GetCellControllerBy(0)).LblTitle.text);
		Click(page.BttnTabLocation.gameObject);
		Assert.Equal(book.AncientLocation_GetLocationAtIndex(0).Name.ToUpper(), ((AdventureBookTableViewCellController)page.LocationTableViewController.GetCellControllerBy(0)).LblTitle.text.Trim());
		Click(page.BttnTabTreasure.gameObject);
		Assert.Equal(book.Treasure_GetTreasureAtIndex(0).Name.ToUpper(), ((AdventureBookTableViewCellController)page.TreasureTableViewController.GetCellControllerBy(0)).LblTitle.text.Trim());
		Click(page.BttnTabBountyHunter.gameObject);
		Assert.Equal(book.BountyHunter_GetBountyHunterAtIndex(0).Name.ToUpper(), page.GetBountyTableVieCellController(0).LblTitle.text.Trim());
		Assert.False(page.LocationTableViewController.gameObject.activeSelf);
	}

	[Fact]
	public void DailyTaskIsCountedShownOnTheBadgesAndClaimedForItsReward()
	{
		var book = OpenBook();
		// The first day's starter tasks: those of the tier matrix among traveler, destroy ships, missiles and attacks.
		Assert.Equal(2, book.GetNumberOfTotalDailyTasks());
		Assert.InRange((DateTime.Today.AddDays(1) - DateTime.Now - book.DailyTask_GetCommonTimeLeft()).TotalSeconds, -5, 5);
		var task = Enumerable.Range(0, 2).Select(book.GetDailyTaskAtIndex).First(t => t is BellaRo.Entity.AdventureBook.DailyTasks.DestroyShipsDailyTask);
		int reports = 0;
		for (; !task.IsCompleted() && reports < 10; reports++) book.DailyTask_ReportShipWasDestroyed(Settings.SHIP_FACTION_PIRATE, "RD-PS-103");
		Assert.Equal(3, reports);
		// The claimable task shows on the HUD's book button, the main menu's book button and the book's daily tab.
		JALRATOBadgeWidget[] badges = { BattleUI.Current.AdventureBookNotificationNumber, null, null };
		Assert.Equal("1", badges[0].LblBadgeNumber.text);
		InGameMenuController.Current.Open(UIPage.MenuPageType.MainMenu, new MainMenuUIPage.MainMenuUIPageArgument { OpeningPurpose = MainMenuUIPage.Purpose.ShowAllOptions });
		Host.Wait(1);
		var menu = (MainMenuUIPage)InGameMenuController.Current.CurrentPage;
		badges[1] = menu.BadgeAdventureBook;
		Assert.True(badges[1].LblBadgeNumber.gameObject.activeSelf);
		Assert.Equal("1", badges[1].LblBadgeNumber.text);
		Click(menu.BttnAdventureBook.gameObject);
		Host.Wait(1);
		var page = (AdventureBookUIPage)InGameMenuController.Current.CurrentPage;
		badges[2] = page.BadgeDailyMission;
		Assert.Equal("1", badges[2].LblBadgeNumber.text);
		Assert.True(page.DailyTableViewController.gameObject.activeSelf);
		int gold = Game.Current.CurrentPlayerProfile.Gold;
		var cell = Enumerable.Range(0, 2).Select(row => (AdventureBookTableViewCellController)page.DailyTableViewController.GetCellControllerBy(row)).First(c => c.BttnClaim.LabelText.text == "CLAIM");
		Click(cell.BttnClaim.gameObject);
		Host.Wait(1);
		Assert.Equal(gold + task.Reward.Amount, Game.Current.CurrentPlayerProfile.Gold);
		Assert.True(task.WasClaimed());
		Assert.Equal(0, book.TotalNotifications);
		Assert.All(badges, badge => Assert.False(badge.LblBadgeNumber.gameObject.activeSelf));
		// The reward panel closed, the book answers again: its back button returns to the menu.
		Click(RewardPanelUI.Current.BttnOk.gameObject);
		Host.Wait(1);
		Click("InGameMenuController/NavigationPanel/BttnBack");
		Host.Wait(1);
		Assert.Same(menu, InGameMenuController.Current.CurrentPage);
	}

	// A wolf ship destroyed counts for the day's wolf task, which the ship reports look up by its type.
	[Fact]
	public void DestroyedWolfShipCountsForTheWolfTask()
	{
		var book = OpenBook();
		var wolf = new BellaRo.Entity.AdventureBook.DailyTasks.DestroyWolfShipsDailyTask(new BellaRo.Entity.AdventureBook.Data.DailyTaskTierMatrixTierInfo { Requirement = 1 });
		((System.Collections.Generic.List<BellaRo.Entity.AdventureBook.DailyTasks.BaseDailyTask>)typeof(BellaRo.Entity.AdventureBook.AdventureBookManager).GetField("mDailyTasks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(book)).Add(wolf);
		book.DailyTask_ReportShipWasDestroyed(Settings.SHIP_FACTION_WOLF, "RD-WS-103");
		Assert.True(wolf.IsCompleted());
	}

	// A player past the hangar tutorial gets four tasks of the tier matrix; the game over of a lost ship restarts the battle scene,
	// and the book's page goes with it. The day's four tasks done, the next tier still comes to the book.
	[Fact]
	public void NextDailyTierComesAfterTheBookPageWentWithItsScene()
	{
		LoadBattle();
		var book = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance;
		Game.Current.CurrentPlayerProfile.OverallProgress = Settings.PLAYER_PROGRESS_WHEN_FINISH_HANGAR_TUTORIAL;
		Game.Current.SaveData();
		book.Load();
		Host.Wait(1);
		InGameMenuController.Current.Open(UIPage.MenuPageType.AdventureBook, null);
		Host.Wait(3);
		SceneManager.Instance.ChangeScene("Battle");
		Host.Wait(4);
		int tasks = book.GetNumberOfTotalDailyTasks();
		for (int i = 0; i < tasks; i++) book.GetDailyTaskAtIndex(i).ForceCompleted();
		book.CountDailyMissionComplete();
		book.CheckDailyCompleteAndAddNextTierMission();
		Assert.Equal(tasks + 4, book.GetNumberOfTotalDailyTasks());
	}

	// A location restored from the server's backup as claimed, none of its planets discovered on this device: the claim saves the book.
	[Fact]
	public void AncientLocationRestoredAsClaimedIsSavedAndLoadedBack()
	{
		var book = OpenBook();
		var location = book.AncientLocation_GetLocationAtIndex(0);
		book.SetAncientLocationMission(location.Key, AdventureBookBackupManager.MissionProgress.Claimed, 0);
		location.ResetClaim();
		book.Load();
		Assert.True(location.WasClaimed());
	}

	// Once the story has opened the book, an ancient location's quest marks it discovered (script command 901): the HUD, hidden
	// during the quest's dialog, pops the book's notification balloon up as it shows again, for a few seconds.
	[Fact]
	public void QuestUpdatingTheBookPopsUpItsNotificationBalloon()
	{
		var book = OpenBook();
		WarpTo(book.AncientLocation_GetLocationAtIndex(0).Planets[0].PlanetBeacon);
		Tap(640, 360);
		Host.Wait(1.5f);
		GameObject balloon = BattleUI.Current.AdventureBookNotificationBalloon;
		Assert.True(balloon.activeInHierarchy);
		Host.Wait(7);
		Assert.False(balloon.activeSelf);
	}

	// The new game's battle scene.
	void LoadBattle()
	{
		LoadGame();
		UnityEngine.SceneManagement.SceneManager.LoadScene("Battle");
		Host.Wait(3);
		PlayTheFirstTutorial();
	}

	// The battle scene once the story has opened the adventure book, saved as by then (the book's folders come with the first save);
	// the game's update then starts the day's tasks.
	BellaRo.Entity.AdventureBook.AdventureBookManager OpenBook()
	{
		LoadBattle();
		Game.Current.CurrentPlayerProfile.OverallProgress = Settings.PLAYER_PROGRESS_WHEN_ENEMY_1_3_WAS_DEFEATED;
		Game.Current.SaveData();
		Host.Wait(1);
		return BellaRo.Entity.AdventureBook.AdventureBookManager.Instance;
	}

	// The battle scene with a menu page open, as the player opens it.
	T OpenPage<T>(UIPage.MenuPageType type, UIPageArgument arg) where T : UIPage
	{
		LoadBattle();
		InGameMenuController.Current.Open(type, arg);
		Host.Wait(3);
		return (T)InGameMenuController.Current.CurrentPage;
	}

	// The cash store open at the tab.
	CashStoreUIPage OpenCashStore(CashStoreUIPage.TabType tab)
	{
		GoOnline();
		return OpenPage<CashStoreUIPage>(UIPage.MenuPageType.CashStore, new CashStoreUIPage.CashStoreUIPageArgument { OpenTab = tab });
	}

	// The device online (the reachability check finds this machine).
	void GoOnline()
	{
		mNet.Start();
		Environment.SetEnvironmentVariable("INTERNET_REACHABILITY_HOST", "127.0.0.1:" + ((System.Net.IPEndPoint)mNet.LocalEndpoint).Port);
	}

	readonly System.Net.Sockets.TcpListener mNet = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);

	public new void Dispose()
	{
		Environment.SetEnvironmentVariable("INTERNET_REACHABILITY_HOST", null);
		mNet.Stop();
		base.Dispose();
	}

	static StoreTableViewCellController Cell(CashStoreUIPage page, int col)
	{
		return (StoreTableViewCellController)page.storeTable.GetDisplayCellControllerAt(0, col);
	}

	[Fact]
	public void CashStoreListsGemsWithStorePricesAndRefusesAnUnpaidPurchase()
	{
		CashStoreUIPage page = OpenCashStore(CashStoreUIPage.TabType.Gem);
		Assert.Equal("1000 Catmium", Cell(page, 4).name.text);
		Assert.Equal("USD 24.99", Cell(page, 4).price.text);
		int gems = Game.Current.CurrentPlayerProfile.Gem;
		// An anonymous player is refused before the store is asked.
		Click(Cell(page, 4).button.gameObject);
		Host.Wait(2);
		Assert.False(ConfirmDialogUI.IsShowing());
		// A player with an account is asked to pay, and the store answers unpaid.
		Game.Current.CurrentRemoteUser.Username = "captain";
		Click(Cell(page, 4).button.gameObject);
		Host.Wait(2);
		Assert.Equal("Purchasing failed due to server error [Reason:PaymentDeclined].", ConfirmDialogUI.Instance.regularMessage.text);
		Assert.Equal(gems, Game.Current.CurrentPlayerProfile.Gem);
	}

	[Fact]
	public void HangarEnhancementsAreBoughtWithGems()
	{
		CashStoreUIPage page = OpenCashStore(CashStoreUIPage.TabType.Slot);
		PlayerProfile profile = Game.Current.CurrentPlayerProfile;
		profile.EarnGem(200 - profile.Gem);
		int cargo = Hangar.Current.Cargo.GetSize(), crew = Hangar.Current.CrewSlots, ships = Hangar.Current.ShipSlots;
		for (int col = 0; col < 3; col++)
		{
			InGameMenuController.Current.Open(UIPage.MenuPageType.CashStore, new CashStoreUIPage.CashStoreUIPageArgument { OpenTab = CashStoreUIPage.TabType.Slot });
			Host.Wait(3);
			Click(Cell(page, col).button.gameObject);
			Host.Wait(1);
			Click(ConfirmDialogUI.GetConfirmButton().gameObject);
			Host.Wait(1);
		}
		Assert.Equal(new[] { cargo + 10, crew + 5, ships + 1 }, new[] { Hangar.Current.Cargo.GetSize(), Hangar.Current.CrewSlots, Hangar.Current.ShipSlots });
		Assert.Equal(0, profile.Gem);
		Assert.Equal(UIPage.MenuPageType.HangarShipMng, InGameMenuController.Current.CurrentPage.PageType);
	}

	// Cargo slots bought in the cash store that the menu opened: the game moves on to the hangar cargo, whose back button answers.
	[Fact]
	public void CargoSlotsBoughtInTheMenusCashStoreLeaveTheHangarCargoAnswering()
	{
		GoOnline();
		LoadBattle();
		Game.Current.CurrentPlayerProfile.IsUnlockCashStoreMenu = true;
		Game.Current.CurrentPlayerProfile.EarnGem(100);
		InGameMenuController.Current.Open(UIPage.MenuPageType.MainMenu, null);
		Host.Wait(3);
		Click(((MainMenuUIPage)InGameMenuController.Current.CurrentPage).BttnCashStore.gameObject);
		Host.Wait(3);
		var page = (CashStoreUIPage)InGameMenuController.Current.CurrentPage;
		Click(page.slotButton.gameObject);
		Click(Cell(page, 0).button.gameObject);
		Host.Wait(1);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(3);
		Assert.Equal(UIPage.MenuPageType.HangarCargoMng, InGameMenuController.Current.CurrentPage.PageType);
		Click("InGameMenuController/NavigationPanel/BttnBack");
		Host.Wait(2);
		Assert.Same(page, InGameMenuController.Current.CurrentPage);
	}

	// Cargo slots bought from the hangar cargo's own button with a module chosen to sell: back on the page nothing is chosen, and its
	// sell button is off.
	[Fact]
	public void CargoSlotsBoughtFromTheHangarCargoLeaveNothingToSell()
	{
		GoOnline();
		LoadBattle();
		Game.Current.CurrentPlayerProfile.EarnGem(100);
		Game.Current.Team.Ship.Cargo.AddItem(ModuleItemDB.CachedAllModuleItemsDB.GetModuleItemAtIndex(0));
		InGameMenuController.Current.Open(UIPage.MenuPageType.HangarCargoMng, new HangarCargoMngUIPage.HangarCargoMngUIPageArgument { Ship = Game.Current.Team.Ship });
		Host.Wait(3);
		var cargo = (HangarCargoMngUIPage)InGameMenuController.Current.CurrentPage;
		Click(UnityEngine.Object.FindObjectsOfType<DragDropItemController>().First(item => item.data != null && item.gameObject.activeInHierarchy).gameObject);
		Assert.True(cargo.sellButton.IsEnable());
		Click(cargo.addCargoSlotButton.gameObject);
		Host.Wait(3);
		var page = (CashStoreUIPage)InGameMenuController.Current.CurrentPage;
		Click(Cell(page, 0).button.gameObject);
		Host.Wait(1);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(3);
		Click("InGameMenuController/NavigationPanel/BttnBack");
		Host.Wait(2);
		Assert.Same(cargo, InGameMenuController.Current.CurrentPage);
		Assert.False(cargo.sellButton.IsEnable());
	}

	[Fact]
	public void AccountPageNamesThePlayerShowsStatsAndResetsProgressAfterTwoConfirmations()
	{
		var logs = new System.Collections.Generic.List<string>();
		Application.logMessageReceived += (message, stack, type) => logs.Add(message);
		AccountMngUIPage page = OpenPage<AccountMngUIPage>(UIPage.MenuPageType.AccountMng, null);
		page.InputDisplayName.value = "Cap tain!";
		page.InputDisplayName.Submit();
		Assert.Equal("Captain", Game.Current.CurrentRemoteUser.DisplayName);
		Assert.Equal("Captain", page.InputDisplayName.value);
		Assert.Equal("0", page.lblGameOver.text);
		// An anonymous player's backup button is disabled; restore only tells that it is gone.
		Click(page.BttnBackup.gameObject);
		Click(page.BttnRestore.gameObject);
		Assert.Equal(new[] { Settings.OBSOLETE_FEATURE_SINCE_V_1_6 }, logs.Where(l => l.StartsWith("Not support")));
		int gems = Game.Current.CurrentPlayerProfile.Gem + 7;
		Game.Current.CurrentPlayerProfile.Gem = gems;
		Game.Current.CurrentPlayerProfile.OverallProgress = 3;
		// The old game has been to the third mission's beacon and has its story bookmarked there.
		StaticBeaconManager.Current.TryGetStaticBeacon("Quest1-3", out Beacon beacon);
		GalaxyController.Current.Galaxy.AddBeaconBookmark(beacon, "Mission1-3", Settings.BOOKMARK_TYPE_MISSION, false);
		Assert.True(GalaxyController.Current.Galaxy.MarkBeaconVisited(beacon));
		Click(page.BttnResetProgress.gameObject);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(1);
		Assert.Equal(3f, Game.Current.CurrentPlayerProfile.OverallProgress);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(1);
		Assert.Equal("SplashScreen", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(0f, Game.Current.CurrentPlayerProfile.OverallProgress);
		Assert.Equal(gems, Game.Current.CurrentPlayerProfile.Gem);

		// The new game's galaxy has nothing of the old one.
		logs.Clear();
		LoadBattle();
		Assert.Contains("Load bookmarks: 0", logs);
		Assert.False(GalaxyController.Current.Galaxy.IsBeaconVisited(beacon));
	}

	// A name changed on the account page is saved with the game and shown there again after a restart.
	[Fact]
	public void AccountPageNameIsSavedWithTheGame()
	{
		AccountMngUIPage page = OpenPage<AccountMngUIPage>(UIPage.MenuPageType.AccountMng, null);
		page.InputDisplayName.value = "Nova";
		page.InputDisplayName.Submit();
		Game.Current.SaveData();

		Restart();
		page = OpenPage<AccountMngUIPage>(UIPage.MenuPageType.AccountMng, null);
		Assert.Equal("Nova", page.InputDisplayName.value);
	}

	// The station's mission bookmarks the main story's third on its beacon; that mission's battle won opens the adventure book
	// (progress 3) and, once its reward is collected, asks for a rating (script command 755); the story goes on at the hangar and the arena.
	[Fact]
	public void MainStoryThirdMissionWonOpensTheAdventureBookAndAsksForARating()
	{
		LoadBattle();
		// The pirates paid off, the station's mission is bookmarked.
		PayThePiratesOff();
		WarpTo("Quest1-2");
		PlayTheStationMission();
		Assert.Contains(GalaxyController.Current.Galaxy.Bookmarks.GetValues(), bookmark => bookmark.Beacon.name == "Quest1-3");
		Assert.False(Game.Current.IsAdventureBookAvailable());
		WarpTo("Quest1-3");
		Tap(640, 360);
		Host.Wait(2);
		Ship enemy = Game.Current.EnemyTeam.Ship;
		enemy.ReceiveDamage(enemy.Health);
		Host.Wait(15);
		Tap(640, 360);
		Host.Wait(3);
		Assert.True(Game.Current.IsAdventureBookAvailable());
		Assert.False(TwoStepRatingDialogUI.GetInstance().gameObject.activeSelf);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
		Assert.True(TwoStepRatingDialogUI.GetInstance().gameObject.activeSelf);
		// The next mission, at the hangar beacon, opens the arena (progress 5.25); the arena beacon's marks the first visit and takes the
		// story past 5.25, where distress signals begin: the game bookmarks one on the map.
		Click("btnSubmit");
		// Back from the store's page, where the five stars took the player out of the battle, the in-game menu is open.
		Host.Wait(2);
		Assert.Equal(Battle.SceneMode.Menu, Battle.Current.Mode);
		Click("InGameMenuController/NavigationPanel/BttnBack");
		Host.Wait(2);
		Assert.False(Game.Current.CurrentPlayerProfile.IsUnlockArena);
		WarpTo("Dock");
		Tap(640, 360);
		Host.Wait(2);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
		Assert.True(Game.Current.CurrentPlayerProfile.IsUnlockArena);
		WarpTo("Colosseum");
		Tap(640, 360);
		Host.Wait(5);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
		Assert.True(Game.Current.CurrentPlayerProfile.VisitedArena);
		Assert.False(MissionManager.Current.IsPlaying);
		Assert.Equal(5.5f, Game.Current.CurrentPlayerProfile.OverallProgress);
		Assert.Contains(GalaxyController.Current.Galaxy.Bookmarks.GetValues(), bookmark => bookmark.BookmarkType == BeaconBookmarkType.DISTRESS);
	}

	// Warps to the named beacon as the travel dialog's confirmation does.
	static void WarpTo(string name)
	{
		Beacon beacon;
		Assert.True(StaticBeaconManager.Current.TryGetStaticBeacon(name, out beacon));
		WarpTo(beacon);
	}

	[Fact]
	public void RatingDialogSendsLowStarsToFeedbackMailAndHighStarsToTheStore()
	{
		var urls = new System.Collections.Generic.List<string>();
		Application.logMessageReceived += (message, stack, type) => { if (message.StartsWith("Application.OpenURL: ")) urls.Add(message.Substring(21)); };
		LoadBattle();
		TwoStepRatingDialogUI dialog = TwoStepRatingDialogUI.GetInstance();
		// What script command 755 does.
		Game.Current.ShowRateAppDialog();
		Host.Wait(1);
		Click(dialog.btnStars[1].gameObject);
		Click(dialog.btnSubmit.gameObject);
		Host.Wait(2);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(1);
		Assert.StartsWith("mailto:", Assert.Single(urls));
		Assert.True(PlayerPrefsWrapper.AlreadyRateApp);
		// The dialog opens with all stars: the store's page (none on a desktop build, which has no store).
		Game.Current.ShowRateAppDialog();
		Host.Wait(1);
		Click(dialog.btnSubmit.gameObject);
		Assert.Equal(new[] { "" }, urls.Skip(1));
	}

	[Fact]
	public void ArenaDialogOffersTheRoundShutsAfterALossAndWatchingAnAdReopensIt()
	{
		LoadBattle();
		ArenaManager arena = ArenaManager.Instance;
		// What the arena planet's button does.
		Battle.Current.ShowArenaDialog();
		Host.Step();
		ArenaDialogUI dialog = UnityEngine.Object.FindObjectOfType<ArenaDialogUI>();
		Assert.True(dialog.ConfirmDialog.activeSelf);
		Click(dialog.BttnLetsBattle.gameObject);
		Assert.Equal("ArenaBattle", MissionManager.Current.Mission.QuestName);
		arena.ReportCurrentStageLose();
		Battle.Current.ShowArenaDialog();
		Host.Step();
		Assert.True(dialog.CloseDialog.activeSelf);
		Click(dialog.BttnWatchAd.gameObject);
		Assert.True(dialog.ConfirmDialog.activeSelf);
		Assert.Equal(1, arena.GetArenaBattleStage());
	}

	[Fact]
	public void ArenaRoundOpensAgainAtMidnight()
	{
		LoadGame();
		ArenaManager arena = ArenaManager.Instance;
		arena.EvaluateSelf();
		arena.BeginCurrentRound();
		arena.ReportCurrentStageWin();
		arena.ReportCurrentStageLose();
		arena.Save();
		arena.EvaluateSelf();
		Assert.False(arena.IsArenaRoundAvailableNow());
		// The saved reset time as a save of yesterday holds it: today's midnight has passed.
		string file = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), "arena.dat");
		byte[] data = File.ReadAllBytes(file);
		BitConverter.GetBytes(DateTime.Today.ToBinary()).CopyTo(data, data.Length - 8);
		File.WriteAllBytes(file, data);
		arena.Load();
		arena.EvaluateSelf();
		Assert.True(arena.IsArenaRoundAvailableNow());
		Assert.Equal(1, arena.GetArenaBattleStage());
		Assert.Equal(DateTime.Today.AddDays(1), arena.GetNextRoundAvailableTime());
	}

	[Fact]
	public void PushInstallationIsSavedAtLaunch()
	{
		LoadGame();
		Host.Wait(2);
		Parse.ParseInstallation saved = new Parse.ParseQuery<Parse.ParseInstallation>().FirstOrDefaultAsync().Result;
		Assert.Equal(Parse.ParseInstallation.CurrentInstallation["installationId"], saved["installationId"]);
	}

	[Fact]
	public void DailyTasksStartOverAtLocalMidnightOrWhenTheClockWentBack()
	{
		var book = OpenBook();
		book.DailyTask_ReportShipWasDestroyed(Settings.SHIP_FACTION_PIRATE, "RD-PS-103");
		string file = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), "AdventureBook", "DailyTasks.dat");
		foreach (DateTime savedReset in new[] { DateTime.Today, DateTime.Today.AddDays(3) })
		{
			book.SaveDailyTasks();
			byte[] data = File.ReadAllBytes(file);
			BitConverter.GetBytes(savedReset.ToBinary()).CopyTo(data, 4);
			File.WriteAllBytes(file, data);
			book.LoadDailyTasks();
			book.Update(0);
			// After the starter day, four tasks of the first tier, none begun; the next reset at the coming midnight.
			Assert.Equal(4, book.GetNumberOfTotalDailyTasks());
			Assert.All(Enumerable.Range(0, 4).Select(book.GetDailyTaskAtIndex), t => Assert.Equal(0f, t.GetProgressInPercent()));
			Assert.InRange((DateTime.Today.AddDays(1) - DateTime.Now - book.DailyTask_GetCommonTimeLeft()).TotalSeconds, -5, 5);
		}
	}

	[Fact]
	public void LaunchWithARedeemCodeStopsAtTheNetworkHookThatNothingSets()
	{
		// The title's inspector field that stands for a launch from a redeem link.
		Host.SetSceneValue("TitleScene.DebugLaunchedWithRedeemCode", true);
		Host.SetSceneValue("TitleScene.DebugRedeemCode", "GIFT30");
		UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
		Host.Wait(12);
		Assert.StartsWith("Sorry, we cannot process your request. Due to the connection problem.", ConfirmDialogUI.Instance.regularMessage.text);
		Click(ConfirmDialogUI.GetConfirmButton().gameObject);
		Host.Wait(1);
		Assert.False(TitleScene.WasLaunchedWithRedeemCode);
	}
}
