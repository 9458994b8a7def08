using System;
using System.Linq;
using BellaRo;
using UnityEngine;
using Scenes = UnityEngine.SceneManagement.SceneManager;
using Xunit;

/// <summary>
/// The star map, travel and arrival, and the missions, dialogs and tutorials they start, from the battle scene of a new game.
/// </summary>
public class TravelTests : EngineTest
{
	// The new game's battle scene, its first mission's text showing: the title brings the persistent objects, the save is loaded as the preparation scene does.
	public TravelTests()
	{
		LoadNewGame();
		Scenes.LoadScene("Battle");
		Host.Wait(3);
		PlayTheFirstTutorial();
	}

	static PlayerProfile Profile { get { return Game.Current.CurrentPlayerProfile; } }

	static void Tap(Vector3 point)
	{
		Host.SetMousePosition(point.x, point.y);
		Host.SetMouseButton(0, true);
		Host.Step();
		Host.SetMouseButton(0, false);
		Host.Step();
	}

	// The first mission's orders given, its battle begins. The first tutorial keeps the bridge off until that battle is won
	// (the bridge tutorial turns it on); these trips leave the battle through it, turned on as script command 183 does.
	static void StartTheFirstBattle()
	{
		Tap(new Vector3(640, 360));
		Host.Wait(1);
		Click("Choices0");
		Host.Wait(8);
		Game.Current.Team.Ship.GetComponentsInChildren<BridgeModule>()[0].EnableModule();
	}

	// A crew member sent to the bridge mans it, and the bridge's jump card opens the star map.
	static void OpenStarMapFromTheFirstBattle()
	{
		StartTheFirstBattle();
		OpenStarMap();
	}

	static void OpenStarMap()
	{
		SendCrew(Game.Current.Team.CrewsOnBoard[0], Game.Current.Team.Ship.GetComponentsInChildren<BridgeModule>()[0]);
		Host.Wait(5);
		Program.Click(BattleUI.Current.GetBridgeTaskCard().TaskButton.gameObject);
		Host.Wait(3);
	}

	// The player taps the named beacon on the star map.
	static void TapBeacon(string name)
	{
		BeaconController beacon = GalaxyController.Current.BeaconControllersInCamera.First(controller => controller.Beacon.name == name);
		Tap(StarMapController.Instance.ControlledCamera.WorldToScreenPoint(beacon.transform.position));
		Host.Wait(1);
	}

	// The first question answered with the gold, the jump to the station and its mission played to its end.
	static void PlayTheStoryToTheStation()
	{
		PayThePiratesOff();
		OpenStarMap();
		TravelTo("Quest1-2");
		PlayTheStationMission();
	}

	// From the ship, with no mission playing: the jump card, then the travel.
	static void TravelFromBattle(string name)
	{
		OpenStarMap();
		TravelTo(name);
	}

	// Taps the beacon, confirms the travel dialog and waits out the warp.
	static void TravelTo(string name)
	{
		TapBeacon(name);
		Click("BttnTravelAccept");
		Host.Wait(9);
	}

	[Fact]
	public void StarMapTravelWarpsToABeaconInRange()
	{
		OpenStarMapFromTheFirstBattle();
		Assert.Equal(Battle.SceneMode.StarMap, Battle.Current.Mode);
		TravelTo("Quest1-2");
		Assert.Equal("Quest1-2", Profile.CurrentBeacon.name);
		Assert.False(Battle.Current.IsInBattle());
		// The travel history is saved: the galaxy as the next start loads it has the beacon visited.
		Galaxy saved = Galaxy.CreateGalaxy(1, 1);
		saved.LoadTravelHistoryData();
		Assert.True(saved.IsBeaconVisited(Profile.CurrentBeacon));
		// The star map opened again counts the beacon explored.
		Tap(new Vector3(640, 360));
		Host.Wait(1);
		OpenStarMap();
		Assert.NotEqual("Exploration  0.00%", StarMapUI.Current.ExploreLabel.text);
		// A visited beacon takes its colour from the palette, not the unvisited white.
		BeaconController visited = GalaxyController.Current.BeaconControllersInCamera.First(controller => controller.Beacon.name == "Quest1-2");
		Assert.NotEqual(Color.white, visited.GetComponent<MeshRenderer>().sharedMaterial.color);
	}

	// Travel range: a beacon past the jump radius opens no travel dialog; one within it does.
	[Fact]
	public void OnlyABeaconInRangeOffersTravel()
	{
		OpenStarMapFromTheFirstBattle();
		TapBeacon("Ruins");
		Assert.False(StarMapUI.Current.IsShowTravelingDialog);
		TapBeacon("Dock");
		Assert.True(StarMapUI.Current.IsShowTravelingDialog);
	}

	// The main story played scene by scene: its first question's answer that only a captain with 3000 gold sees pays the pirates off,
	// and the next mission, bookmarked on the station with a navigator arrow, plays there: its portrait, text, unlocks and tutorial.
	[Fact]
	public void MainStoryPlaysItsNextMissionAtTheBookmarkedBeacon()
	{
		PayThePiratesOff();
		Assert.False(MissionManager.Current.IsPlaying);
		Assert.Equal(2000, Profile.Gold);
		Assert.Equal(1f, Profile.OverallProgress);
		BeaconBookmark bookmark = GalaxyController.Current.Galaxy.Bookmarks.ElementAt(GalaxyController.Current.Galaxy.Bookmarks.Count - 1);
		Assert.Equal("Quest1-2", bookmark.Beacon.name);
		Assert.Equal(bookmark.Beacon, GalaxyController.Current.GetNavigatorControllerAtIndex(0).TargetBeacon);
		Galaxy saved = Galaxy.CreateGalaxy(1, 1);
		saved.LoadBookMarks();
		Assert.True(saved.HasBookmarked(bookmark.Beacon));

		OpenStarMap();
		TravelTo("Quest1-2");
		Assert.Equal("quest_bg_operator", DialogUI.Current.AvatarBackground.mainTexture.name);
		Assert.Equal("Welcome to the station, captain. Our shop, hangar and star gate are open to you.", DialogUI.Current.LblText.text);
		// Its star gate tutorial, its end, then the maintenance tutorial repairs the hull.
		PlayTheStationMission();
		Assert.True(TutorialController.Current.IsTutorialFinish);
		Assert.Equal(0, Game.Current.Team.Ship.HealthDamages);
		Assert.False(MissionManager.Current.IsPlaying);
		Assert.True(Profile.IsUnlockShop && Profile.IsUnlockHangar && Profile.IsUnlockStarGate);
		Assert.Equal(2f, Profile.OverallProgress);
		Assert.False(GalaxyController.Current.Galaxy.HasBookmarked(Profile.CurrentBeacon));
		Assert.IsType<GalaxyEnemyToken>(Assert.Single(Game.Current.Tokens));
	}

	// Answer conditions: the answer whose branch asks for 3000 gold (command 651 min_gold) is left out for the new game's 2600.
	[Fact]
	public void AnAnswerWhoseConditionFailsIsLeftOut()
	{
		Tap(new Vector3(640, 360));
		Host.Wait(1);
		Assert.Equal(2, Assert.IsType<QuestionScene>(MissionManager.Current.Scene).Answers.Length);
		Assert.Null(Program.Find("Choices2"));
	}

	// A hangar visit repairs the hull and refills the missiles for free, becomes the last hangar and offers its button.
	[Fact]
	public void HangarArrivalRepairsAndRefillsForFree()
	{
		// What the story unlocks (script command 501).
		Profile.IsUnlockHangar = true;
		Team team = Game.Current.Team;
		team.Missiles--;
		Assert.True(team.Ship.HealthDamages > 0);
		OpenStarMapFromTheFirstBattle();
		TravelTo("Dock");
		Assert.Equal(0, team.Ship.HealthDamages);
		Assert.Equal(team.Ship.MagazineSize, team.Missiles);
		Assert.Equal("Dock", Profile.LastHangarBeacon.name);
		Assert.True(BattleUI.Current.BttnShopOrHangar.enabled);
	}

	// From a beacon away from the last hangar, the star map's "return to last hangar" button offers the travel back there.
	[Fact]
	public void ReturnToLastHangarTravelsBackThere()
	{
		Profile.IsUnlockHangar = true;
		OpenStarMapFromTheFirstBattle();
		TravelTo("Dock");
		TravelFromBattle("Ruins");
		Tap(new Vector3(640, 360));
		Host.Wait(2);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
		OpenStarMap();
		Click("BttnReturnToLastHangar");
		Host.Wait(1);
		Click("BttnTravelAccept");
		Host.Wait(9);
		Assert.Equal("Dock", Profile.CurrentBeacon.name);
	}

	// A star gate: no mission plays, the planet's button is offered and it becomes the last star gate.
	[Fact]
	public void StarGateArrivalOffersItsButton()
	{
		// What the story unlocks (script command 505).
		Profile.IsUnlockStarGate = true;
		OpenStarMapFromTheFirstBattle();
		TravelTo("Gate");
		Assert.False(MissionManager.Current.IsPlaying);
		Assert.True(BattleUI.Current.BttnShopOrHangar.enabled);
		Assert.Equal("Gate", Profile.LastStargateBeacon.name);
	}

	// A shop, then an arena: no mission plays, the planet's button is offered; the shop becomes the checkpoint. Once the
	// story unlocks the arena (progress 5.25), the exploration count holds every arena beacon, the visited one once.
	[Fact]
	public void ShopAndArenaArrivalsOfferTheirButton()
	{
		// What the story unlocks (script command 502) and the progress that opens the arena.
		Profile.IsUnlockShop = true;
		Profile.SetOverallProgress(5f);
		OpenStarMapFromTheFirstBattle();
		TravelTo("Market");
		Assert.False(MissionManager.Current.IsPlaying);
		Assert.True(BattleUI.Current.BttnShopOrHangar.enabled);
		Assert.Equal("Market", Profile.CheckpointBeacon.name);
		Profile.OverallProgress = 5.5f;
		int explored = GalaxyController.Current.Galaxy.TotalVisited();
		Profile.OverallProgress = 5f;
		BattleUI.Current.BttnShopOrHangar.enabled = false;
		TravelFromBattle("Colosseum");
		Assert.False(MissionManager.Current.IsPlaying);
		Assert.True(BattleUI.Current.BttnShopOrHangar.enabled);
		Profile.OverallProgress = 5.5f;
		Assert.Equal(explored, GalaxyController.Current.Galaxy.TotalVisited());
	}

	// An unvisited blank planet with no bookmark plays a random quest of the sector's table, bookmarked there, for 24 hours.
	[Fact]
	public void RandomQuestFromTheTablePlaysOnABlankPlanet()
	{
		OpenStarMapFromTheFirstBattle();
		TravelTo("Quest1-2");
		Assert.Equal("PirateAttack", MissionManager.Current.Mission.QuestName);
		Assert.Equal("Hand over your cargo!", DialogUI.Current.LblText.text);
		BeaconBookmark bookmark;
		Assert.True(GalaxyController.Current.Galaxy.TryGetBookmark(Profile.CurrentBeacon, out bookmark));
		Quest quest = MissionManager.Current.GetQuestFromGuid(bookmark.QuestGuid);
		Assert.InRange(quest.ExpiredTime, DateTime.Now.AddHours(23), DateTime.Now.AddHours(24));
	}

	// Quest expiry: at the next start a random quest from before yesterday evening is purged with its bookmark; the main story never expires.
	[Fact]
	public void AnOldRandomQuestIsPurgedAtTheNextStart()
	{
		Guid mainStory = MissionManager.Current.Mission.QuestReferenceGuid;
		OpenStarMapFromTheFirstBattle();
		TravelTo("Quest1-2");
		Guid random = MissionManager.Current.Mission.QuestReferenceGuid;
		MissionManager.Current.GetQuestFromGuid(random).ForceChangeCreatedOn(DateTime.Now.AddDays(-2));
		MissionManager.Current.GetQuestFromGuid(mainStory).ForceChangeCreatedOn(DateTime.Now.AddDays(-2));
		Game.Current.SaveData();
		Scenes.LoadScene("Battle");
		Host.Wait(2);
		Assert.Null(MissionManager.Current.GetQuestFromGuid(random));
		Assert.NotNull(MissionManager.Current.GetQuestFromGuid(mainStory));
		Assert.DoesNotContain(GalaxyController.Current.Galaxy.Bookmarks.GetValues(), b => b.QuestGuid == random);
	}

	// Once the story reaches a side quest's progress, the next blank planet plays it instead of a random quest, never to expire.
	[Fact]
	public void SideQuestPlaysOnceTheStoryAllowsIt()
	{
		PayThePiratesOff();
		OpenStarMap();
		TravelTo("Cratejebani");
		Assert.Equal("SideQuest1", MissionManager.Current.Mission.QuestName);
		Assert.Equal(BellaRo.Entity.SideQuest.SideQuestStatusEnum.Seen, BellaRo.Entity.SideQuest.SideQuestManager.GetSideQuestStatus("SideQuest1"));
		Assert.Equal(DateTime.MaxValue, MissionManager.Current.GetQuestFromGuid(MissionManager.Current.Mission.QuestReferenceGuid).ExpiredTime);
		// A crew member recruited from the crew database (commands 141, 142, 149) who joins the ship and gets the new-crew badge,
		// and its reward, a module (the reward panel lists it alone), which goes to the cargo.
		Tap(new Vector3(640, 360));
		Host.Wait(3);
		Assert.Equal("Missile Mk1", Program.Find("CellControllerPrefab(Clone)/Content/LblItemNameLine1").GetComponent<UILabel>().text);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(3);
		Assert.Equal("Missile Mk1", Game.Current.Team.Ship.Cargo.GetItemAt(0).Name);
		Assert.Equal(3, Game.Current.Team.CrewsOnBoard.Count);
		Crew recruit = Game.Current.Team.CrewsOnBoard[2];
		Assert.Equal(CharacterType.Lynx, recruit.characterType);
		Assert.Contains(recruit.CrewName, PlayerPrefsWrapper.GetNewCrewBadgeList);
		// The quest's end saved what it changed: after a restart the recruit is on board and the side quest does not play again.
		Game.Current.LoadData();
		Scenes.LoadScene("Battle");
		Host.Wait(3);
		Assert.Equal(3, Game.Current.Team.CrewsOnBoard.Count);
		Assert.False(MissionManager.Current.IsPlaying);
	}

	// The start beacon's side quest, reached from the battle scene, played to its reward panel's OK.
	static void PlayTheSideQuest()
	{
		OpenStarMap();
		TravelTo("Cratejebani");
		Tap(new Vector3(640, 360));
		Host.Wait(3);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(3);
	}

	// On the module page, a weapon room's scroller swiped to the missile, then back to the battle.
	static void SwipeToTheMissileAndGoBack()
	{
		Host.SetMousePosition(640, 40);
		Program.Drag(Program.Find("scroller"), 470, 40);
		Host.Wait(3);
		Click("InGameMenuController/NavigationPanel/BttnBack");
		Host.Wait(3);
	}

	// The side quest's module, the story's first, starts the module install tutorial: the menu, its modules page, the empty
	// weapon room it points at, then a swipe to the missile, which the room takes; the tutorial's end lets the game save again.
	[Fact]
	public void FirstModuleRewardTeachesItsInstallInTheEmptyWeaponRoom()
	{
		PayThePiratesOff();
		PlayTheSideQuest();
		Assert.Contains("Missile module", TutorialUI.Current.LabelMessage.text);
		Tap(new Vector3(640, 360));
		Host.Wait(1);
		Click("MenuSprite");
		Host.Wait(3);
		Click("BttnCustomiseModule");
		Host.Wait(3);
		ModuleInstallingUIPage page = Assert.IsType<ModuleInstallingUIPage>(InGameMenuController.Current.CurrentPage);
		Room room = TutorialController.Current.FindRoomByReferID(Game.Current.Team.Ship, 1);
		TapInShip(room.Blocks[0].Position, page.shipCamera);
		Host.Wait(1);
		SwipeToTheMissileAndGoBack();
		Assert.Equal("Missile Mk1", room.Module.ItemName);
		Assert.Equal(0, Game.Current.Team.Ship.Cargo.GetNumberOfTotalItems());
		Assert.True(TutorialController.Current.IsTutorialFinish);
		Assert.True(Game.Current.IsAllowSaveData);
		Assert.Equal(Battle.SceneMode.Battle, Battle.Current.Mode);
	}

	// Past progress 2 the side quest's missile is offered for installing at once: answered Yes, the module page opens on the
	// empty weapon room, the swipe installs it, and its install tutorial, with nothing left to install, ends.
	[Fact]
	public void ModuleRewardInstalledAtItsQuestionEndsItsInstallTutorial()
	{
		PayThePiratesOff();
		Profile.SetOverallProgress(3);
		PlayTheSideQuest();
		Click("confirmButton");
		Host.Wait(3);
		SwipeToTheMissileAndGoBack();
		// The battle's weapon cards take the missile.
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<TaskCardController>(), card => card.Module != null && card.Module.ItemName == "Missile Mk1");
		Assert.True(TutorialController.Current.IsTutorialFinish);
		Assert.Equal(Battle.SceneMode.Battle, Battle.Current.Mode);
	}

	// An undiscovered ancient location plays its quest, which marks it discovered in the adventure book and saves it.
	[Fact]
	public void AncientLocationIsDiscoveredByItsQuest()
	{
		Profile.IsUnlockHangar = true;
		OpenStarMapFromTheFirstBattle();
		TravelTo("Dock");
		TravelFromBattle("Ruins");
		Assert.Equal("AncientRuins1", MissionManager.Current.Mission.QuestName);
		Tap(new Vector3(640, 360));
		Host.Wait(2);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
		BellaRo.Entity.AdventureBook.AncientLocation location = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.AncientLocation_TryGetAncientLocationByBeacon(1, 1, Profile.CurrentBeacon);
		Assert.True(location.HasAlreadyDiscovered(1, 1, Profile.CurrentBeacon));
		// The star map then draws its beacon with the location's picture.
		OpenStarMap();
		BeaconController ruins = GalaxyController.Current.BeaconControllersInCamera.First(controller => controller.Beacon.name == "Ruins");
		Assert.Equal(location.ThumbnailSpriteName, ruins.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name);
		// The quest's end saved the discovery: the adventure book as a restart loads it has the location discovered.
		Game.Current.LoadData();
		location = BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.AncientLocation_TryGetAncientLocationByBeacon(1, 1, Profile.CurrentBeacon);
		Assert.True(location.HasAlreadyDiscovered(1, 1, Profile.CurrentBeacon));
	}

	// Past story progress 5.25 a distress signal is bookmarked on the map, with a navigator arrow.
	static BeaconBookmark DistressSignalBookmark()
	{
		// The mysterious ships and the distress signal take random beacons: a fixed draw keeps them apart.
		UnityEngine.Random.InitState(2);
		OpenStarMapFromTheFirstBattle();
		Profile.SetOverallProgress(5.5f);
		Host.Wait(1);
		return GalaxyController.Current.Galaxy.Bookmarks.GetValues().Single(b => b.BookmarkType == BeaconBookmarkType.DISTRESS);
	}

	// The distress signal's quest plays at its beacon; its battle starts a countdown (commands 1021, 1022): its start reaction,
	// then the clock on the HUD. Left to time out, its reaction ends the battle, so the pirate can no longer be destroyed for
	// the win's pay, and the quest's end pays nothing.
	[Fact]
	public void DistressSignalIsBookmarkedAndItsCountdownBattlePlaysThere()
	{
		BeaconBookmark distress = DistressSignalBookmark();
		Assert.Equal(1, MissionManager.Current.GetTotalDistressActive());
		Assert.Equal(distress.Beacon, GalaxyController.Current.GetNavigatorControllerAtIndex(0).TargetBeacon);
		WarpTo(distress.Beacon);
		Assert.Equal("DistressSignal", MissionManager.Current.Mission.QuestName);
		Assert.Equal("Mayday! Pirates are boarding us!", DialogUI.Current.LblText.text);
		Tap(new Vector3(640, 360));
		Host.Wait(6);
		Assert.Equal("They will be through our airlock in ninety seconds!", DialogUI.Current.LblText.text);
		Tap(new Vector3(640, 360));
		Host.Wait(3);
		Assert.True(BattleUI.Current.CountDownClock.containerWidget.gameObject.activeInHierarchy);
		Assert.Equal("Boarding", BattleUI.Current.CountDownClock.lblCountdownText.text);
		Assert.InRange(Battle.Current.CountdownClock().GetTimeLeft(), 1, 89);
		int gold = Profile.Gold;
		Host.Wait(90);
		Assert.Equal(0, Battle.Current.CountdownClock().GetTimeLeft());
		Assert.Equal("Too late... they have taken our ship.", DialogUI.Current.LblText.text);
		Assert.False(Battle.Current.IsInBattle());
		Tap(new Vector3(640, 360));
		Host.Wait(3);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
		Assert.Equal(gold, Profile.Gold);
	}

	// A captain who fights at once (Jack from the bridge to the weapon room, the laser's card on autofire) destroys the
	// boarding pirate with time left on the countdown, and the rescue pays.
	[Fact]
	public void DistressSignalFoughtAtOnceIsWonInTimeAndPaid()
	{
		WarpTo(DistressSignalBookmark().Beacon);
		Tap(new Vector3(640, 360));
		Host.Wait(6);
		Tap(new Vector3(640, 360));
		Host.Wait(3);
		int gold = Profile.Gold;
		SendCrew(Game.Current.Team.CrewsOnBoard[0], Game.Current.Team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		Host.Wait(3);
		Click("AutoFire_Button");
		Program.Drag(Program.Find("WeaponCardPrefab(Clone)/Sprite"), 911, 288);
		Host.Wait(70);
		Assert.Null(Game.Current.EnemyTeam.Ship);
		Assert.True(Battle.Current.CountdownClock().GetTimeLeft() > 0);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(2);
		Assert.True(Profile.Gold > gold);
	}

	// Quest expiry: a distress signal past its time is dropped with its bookmark, and the next one is spawned.
	[Fact]
	public void AnExpiredDistressSignalIsDropped()
	{
		Profile.SetOverallProgress(5.5f);
		Host.Wait(1);
		Quest distress = MissionManager.Current.GetFirstDailyQuest();
		distress.ExpiredTime = DateTime.Now.AddMinutes(-1);
		Host.Wait(1);
		Assert.Null(MissionManager.Current.GetQuestFromGuid(distress.ReferenceGuid));
		Assert.DoesNotContain(GalaxyController.Current.Galaxy.Bookmarks.GetValues(), b => b.QuestGuid == distress.ReferenceGuid);
		Assert.Equal(1, MissionManager.Current.GetTotalDistressActive());
	}

	// Past story progress 5.25 mysterious ships (bot crews here) appear as tokens on the map; meeting one plays its quest and the token leaves.
	[Fact]
	public void MysteriousShipTokenPlaysItsQuestWhereItStays()
	{
		// A fixed draw keeps the tokens on beacons of their own.
		UnityEngine.Random.InitState(1);
		OpenStarMapFromTheFirstBattle();
		Profile.SetOverallProgress(5.5f);
		Host.Wait(1);
		Assert.Equal(3, Game.Current.Tokens.OfType<GalaxyRemoteUserToken>().Count());
		GalaxyRemoteUserToken token = Game.Current.Tokens.OfType<GalaxyRemoteUserToken>().First();
		WarpTo(token.Beacon);
		Assert.Equal("MysteriousShip", MissionManager.Current.Mission.QuestName);
		Assert.DoesNotContain(token, Game.Current.Tokens);
	}

	// The enemy ship the story sets out on the map (command 241) shows with a navigator arrow; meeting it plays its quest.
	[Fact]
	public void EnemyTokenPlaysItsQuestWhenMet()
	{
		PlayTheStoryToTheStation();
		GalaxyEnemyToken token = Assert.IsType<GalaxyEnemyToken>(Assert.Single(Game.Current.Tokens));
		OpenStarMap();
		Assert.Equal(token, UnityEngine.Object.FindObjectOfType<GalaxyEnemyTokenController>().EnemyToken);
		WarpTo(token.Beacon);
		Assert.Equal("PirateAttack", MissionManager.Current.Mission.QuestName);
	}

	// A random quest's pirates turn hostile and flee at half hull (commands 251, 252 before the battle starts): once their
	// bridge is manned they jump away, the battle ends and the quest's escape reaction plays.
	[Fact]
	public void PiratesAtTheirEscapeHullFleeAndTheReactionPlays()
	{
		OpenStarMapFromTheFirstBattle();
		TravelTo("Quest1-2");
		Tap(new Vector3(640, 360));
		Host.Wait(8);
		Ship enemy = Game.Current.EnemyTeam.Ship;
		Assert.Equal(BattleState.HOSTILE, Game.Current.EnemyTeam.Captain.State);
		enemy.HealthDamages = (byte)(enemy.Health / 2);
		Host.Wait(10);
		Assert.Equal(BattleState.ESCAPED, Game.Current.EnemyTeam.Captain.State);
		Assert.False(Battle.Current.IsInBattle());
		Assert.Null(Game.Current.EnemyTeam.Ship);
		Assert.Equal("They fled. Not worth the chase.", DialogUI.Current.LblText.text);
	}

	// A crew member knocked out in the first battle is revived when the ship arrives after its jump.
	[Fact]
	public void CrewKnockedOutInBattleIsRevivedOnArrival()
	{
		StartTheFirstBattle();
		Crew crew = Game.Current.Team.CrewsOnBoard[1];
		crew.OnReceiveDamage(255, 0);
		Assert.Equal(1, Game.Current.Team.GetNumberOfUnConciousCrews());
		OpenStarMap();
		TravelTo("Quest1-2");
		Assert.Equal(0, Game.Current.Team.GetNumberOfUnConciousCrews());
		Assert.Contains(crew, Game.Current.Team.CrewsOnBoard);
	}

	// The first battle won and its reward collected, the bridge tutorial (command 310) points the way with its hint pointer: a crew member
	// to the bridge, the jump card, the bookmarked station and its travel button. The ship arrives there and the save holds it.
	[Fact]
	public void BridgeTutorialAfterTheFirstBattleTakesTheShipToTheStation()
	{
		StartTheFirstBattle();
		Team team = Game.Current.Team;
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<WeaponModule>()[0]);
		Host.Wait(3);
		Ship enemy = Game.Current.EnemyTeam.Ship;
		for (int i = 0; i < 12 && enemy.HealthDamages < enemy.Health; i++)
		{
			Program.Drag(Program.Find("WeaponCardPrefab(Clone)/Sprite"), 911, 288);
			Host.Wait(0.5f);
		}
		Host.Wait(15);
		Tap(new Vector3(640, 360));
		Host.Wait(3);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(6);
		Assert.False(TutorialController.Current.IsTutorialFinish);
		Assert.Equal("Send a crew member to the [00ffff]bridge[-].", TutorialUI.Current.LabelMessage.text);
		SendCrew(team.CrewsOnBoard[0], team.Ship.GetComponentsInChildren<BridgeModule>()[0]);
		Host.Wait(5);
		Tap(BellaRo.Utilities.Utility.GetUIWidgetBoundaryInScreenSpace(BattleUI.Current.UICamera, BattleUI.Current.GetBridgeTaskCard().TaskButton.transform).center);
		Host.Wait(3);
		TapBeacon("Quest1-2");
		Click("BttnTravelAccept");
		Host.Wait(9);
		Assert.True(TutorialController.Current.IsTutorialFinish);
		Assert.Equal("Welcome to the station, captain. Our shop, hangar and star gate are open to you.", DialogUI.Current.LblText.text);
		Beacon station = Profile.CurrentBeacon;
		Assert.Equal("Quest1-2", station.name);
		// The station's mission commits its own reward block, which starts from nothing: the first battle's gold is not paid again.
		int gold = Profile.Gold;
		Tap(new Vector3(640, 360));
		Host.Wait(7);
		Tap(new Vector3(640, 360));
		Host.Wait(2);
		Click("RewardPanelUI/BttnOk");
		Host.Wait(1);
		Assert.Equal(gold, Profile.Gold);
		Game.Current.LoadData();
		Assert.True(Profile.CurrentBeacon == station);
	}
}
