/*
 * Keeps one shared record of the quests the player holds and of the mission scene now playing, and
 * moves play from scene to scene. Quests come in by name, through the beacon rules in PlayBeacon,
 * or as timed distress and mysterious-ship quests. BeginQuest plays each quest's bootstrap mission
 * through PlayMission and files the quest in one of three lists by its runtime type, while beacon
 * bookmarks keep the quest Guid and mission name so that a later visit replays the right mission.
 * Update, given a time step, runs the current scene, acts on command scenes when they end, and
 * follows the Next chain through a small state machine; battle, guest and countdown callbacks
 * splice special scenes into that chain. SaveQuests and LoadQuests write and read the three lists
 * and a table of global integer variables as versioned binary files in the current user's data
 * folder, in matching field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using BellaRo.Entity.AdventureBook;
using BellaRo.Entity.Online;
using BellaRo.Entity.Quest.Data;
using BellaRo.Entity.SideQuest;

namespace BellaRo {
	/// <summary>
	/// Reached only through Current. The private constructor means other classes cannot create a
	/// second instance with its own quest lists.
	/// </summary>
	public class MissionManager {
		/// <summary>
		/// Play runs or finishes the current scene. FetchNextQuest moves to Scene.Next on the
		/// following Update. The third state holds on the new scene until QuestDebugger lets it go,
		/// and is entered only while debug mode is on.
		/// </summary>
		public enum MissionManagerState {
			Play,
			FetchNextQuest,
			WaitForDebugStepAfterFetchNextQuest
		}

		/// <summary>
		/// Each name is combined with FileManager.GetUserDataFolder for the current remote user, so
		/// every user has separate save files.
		/// </summary>
		public const string SAVED_QUEST_FILENAME = "Quests.dat";
		public const string SAVED_DAILY_QUEST_FILENAME = "DailyQuests.dat";
		public const string SAVED_MYSTERIOUS_SHIP_QUEST_FILENAME = "Mysterious.dat";
		public const string SAVED_GLOBAL_VARIABLES_FILENAME = "MissionMng_GlobalVariableTable.dat";

		const int QUEST_CATALOG_PEACEFUL = 1;
		const int QUEST_CATALOG_RECRUIT_CREW = 2;
		const int QUEST_CATALOG_RECRUIT_SPECIAL_CREW = 3;
		const int QUEST_CATALOG_EXPLORE_PLANET = 4;
		const int QUEST_CATALOG_FOUND_ENEMY = 5;
		const int QUEST_CATALOG_BOUNTY = 6;
		const int QUEST_CATALOG_DISCOVER_ANCIENT_LOCATION = 11;

		/// <summary>
		/// Set by AddDailyQuest, written to and read from the daily save file, and compared by
		/// calendar date in IsTimeToAddDailyQuest. MinValue means no quest has been added yet, so
		/// any current date counts as later.
		/// </summary>
		private DateTime mLastAddDailyQuestTime;
		private List<DailyQuest> mCachedToBeRemovedDailyQuests;

		/// <summary>
		/// Set whenever AddMysteriousShipQuest adds a quest, and round-tripped through the
		/// mysterious-ship save file.
		/// </summary>
		private DateTime mLastAddMysteriousQuestTime;
		private List<MysteriousShipQuest> mCachedToBeRemovedMysteriousShipQuests;

		/// <summary>
		/// Named integer variables shared across quests. They are saved and loaded next to the
		/// quest files and emptied by Reset.
		/// </summary>
		private VariableLookupTable mGlobalVariableTable;

		private static MissionManager mInstance;

		/// <summary>
		/// The three tables are loaded from Resources the first time they are needed and then kept
		/// for the life of the instance.
		/// </summary>
		private RandomQuestTable mRandomQuestTable;
		private DistressMissionTable mDisTressMissionTable;
		private MysteriousQuestTable mMysteriouShipTable;

		/// <summary>
		/// The mission and scene now running. A non-null Scene is what IsPlaying reports.
		/// PlayMission, InteruptedWithMission, the event handlers and Update all write these
		/// fields.
		/// </summary>
		public Mission Mission;
		public MissionScene Scene;



		/// <summary>
		/// The mission and scene set aside by InteruptedWithMission. When the interrupting chain
		/// runs out of scenes, Update restores them through ResumeToHangOnMission.
		/// </summary>
		private Mission mHangOnMission;
		private MissionScene mHangOnMissionScene;
		private bool mIsInterupted;

		/// <summary>
		/// BeginQuest puts a quest into exactly one of these lists, chosen by its runtime type.
		/// GetQuestFromGuid and RemoveQuest search them in the order normal, daily, mysterious.
		/// </summary>
		private List<Quest> mQuests;
		private List<DailyQuest> mDailyQuests;
		private List<MysteriousShipQuest> mMysteriouShipQuests;

		/// <summary>
		/// Written by every PlayMission call and read only by RetryLastMission.
		/// </summary>
		private Mission mLastPlayedMission;
		

		/// <summary>
		/// True from PlayMission until a scene chain ends with no Next, which sets Scene to null.
		/// </summary>
		public bool IsPlaying {
			get {
				return Scene != null;
			}
		}

		/// <summary>
		/// Builds the instance on first access and returns the same one afterwards.
		/// </summary>
		public static MissionManager Current {
			get {
				if (mInstance == null) {
					mInstance = new MissionManager();
				}
				return mInstance;
			}
		}

		/// <summary>
		/// OnMissionSceneChanged fires with the new scene, which can be null when a chain ends.
		/// PlayMission checks for a subscriber, but Update invokes the event directly, so a
		/// subscriber has to be attached before any scene finishes.
		/// </summary>
		public event Action<MissionScene> OnMissionSceneChanged;
		public event Action<Mission> OnBeginMission;

		/// <summary>
		/// Starts in the Play state with no mission, debug mode off and empty lists. The capacities
		/// are only initial sizes.
		/// </summary>
		MissionManager() {
			this.Mission = null;
			this.Scene = null;
			mQuests = new List<Quest>(8);
			mDailyQuests = new List<DailyQuest>(3);
			mMysteriouShipQuests = new List<MysteriousShipQuest>(3);
			mIsCurrentMissionHasBeenRewarded = false;
			mIsCurrentMissionOfferReviveUnconciusCrew = false;
			mLastAddDailyQuestTime = DateTime.MinValue;
			mCachedToBeRemovedDailyQuests = new List<DailyQuest>(4);
			mLastAddMysteriousQuestTime = DateTime.MinValue;
			mCachedToBeRemovedMysteriousShipQuests = new List<MysteriousShipQuest>(4);

			mState = MissionManagerState.Play;
			mIsInDebugMode = false;

			mGlobalVariableTable = new VariableLookupTable();
		}

		/// <summary>
		/// Clears quests, timers, flags and global variables back to the constructor's state.
		/// mLastPlayedMission, the hung-on mission, the interruption flag, debug mode and IsPaused
		/// are left as they are.
		/// </summary>
		public void Reset() {
			this.Mission = null;
			this.Scene = null;
			mQuests.Clear();
			mDailyQuests.Clear();
			mMysteriouShipQuests.Clear();
			mIsCurrentMissionHasBeenRewarded = false;
			mIsCurrentMissionOfferReviveUnconciusCrew = false;

			mLastAddDailyQuestTime = DateTime.MinValue;
			mCachedToBeRemovedDailyQuests.Clear();

			mLastAddMysteriousQuestTime = DateTime.MinValue;
			mCachedToBeRemovedMysteriousShipQuests.Clear();

			mState = MissionManagerState.Play;

			mGlobalVariableTable.Clear();
		}

		/// <summary>
		/// Distress quests are the DailyQuest instances, so this is simply the size of the daily
		/// list.
		/// </summary>
		public int GetTotalDistressActive() {
			return mDailyQuests.Count;
		}

		public int GetTotalMysteriousShipActive() {
			return mMysteriouShipQuests.Count;
		}

		/// <summary>
		/// The beacon argument is not read. The result comes straight from
		/// QuestGeneratorTest.GetBountyMission.
		/// </summary>
		public Mission GetRandomMission(Beacon beacon) {
			return QuestGeneratorTest.GetBountyMission();
		}

	
		/// <summary>
		/// Builds the quest from the database by name, starts it through the overload below, and
		/// returns it so the caller can attach a bookmark or change its expiry.
		/// </summary>
		public Quest BeginQuest(string questName) {
			GoogleAnalyticManager.current.TrackEvent("Quest", "Start", questName, 1.0f);
			Quest quest = Quest.CreateFromDatabase(questName);
			this.BeginQuest(quest);
			return quest;
		}

		/// <summary>
		/// Plays the bootstrap mission first and files the quest afterwards. Handlers of
		/// OnBeginMission therefore run before a newly created quest is in any list, and a
		/// GetQuestFromGuid call from inside them will not find it.
		/// </summary>
		public void BeginQuest(Quest quest) {
			GoogleAnalyticManager.current.TrackEvent("Quest", "Start", quest.QuestName, 1.0f);
			Mission bootstrayMission = quest.GetBootStrapMission();
			bootstrayMission.SetParentQuest(quest);
			this.PlayMission(bootstrayMission);

			// A mysterious-ship quest is checked for first because AddMysteriousShipQuest already
			// puts it in the list when it is created. Daily and normal quests are appended without
			// a check.
			if (quest is DailyQuest) {
				mDailyQuests.Add(quest as DailyQuest);
				Debug.LogFormat("[MissionManager] added quest: {0} to daily quest list", quest.ReferenceGuid.ToString());
			} else if (quest is MysteriousShipQuest) {
				if (!mMysteriouShipQuests.Contains(quest as MysteriousShipQuest)) {
					mMysteriouShipQuests.Add(quest as MysteriousShipQuest);
					Debug.LogFormat("[MissionManager] added quest: {0} to mysterious quest list", quest.ReferenceGuid.ToString());
				}
			} else {
				mQuests.Add(quest);
				Debug.LogFormat("[MissionManager] add quest: {0} to quest list", quest.ReferenceGuid.ToString());
			}
		}

		/// <summary>
		/// Appends directly to the normal list, with no bootstrap mission played and no dispatch by
		/// type.
		/// </summary>
		public void __add_quest__(Quest quest) {
			mQuests.Add(quest);
		}

		/// <summary>
		/// Removes the first quest found with this Guid, searching the normal, daily and mysterious
		/// lists in that order, and stops after one removal. An unknown Guid only logs a warning.
		/// </summary>
		public void RemoveQuest(Guid questReferenceGuid) {
			Debug.Log("Trying to remove: " + questReferenceGuid.ToString());
			
			// A daily quest is reported to DistressMissionManager as done before it leaves the
			// list, because the lookup afterwards would no longer find it.
			if (GetQuestFromGuid(questReferenceGuid) is DailyQuest) {
				DistressMissionManager.Instance.ReportDistressMissionDone();					
			}

			int i = -1;
			for (int idx = 0; idx < mQuests.Count; ++idx) {
				if (mQuests[idx].ReferenceGuid == questReferenceGuid) {
					i = idx;
					break;
				}
			}
			if (i > -1) {
				Debug.LogFormat("[MissionManager] remove Quest: {0}", mQuests[i].ReferenceGuid.ToString());
				mQuests.RemoveAt(i);
				return;
			}

			i = -1;
			for (int idx = 0; idx < mDailyQuests.Count; ++idx) {
				if (mDailyQuests[idx].ReferenceGuid == questReferenceGuid) {
					i = idx;
					break;
				}
			}
			if (i > -1) {
				mDailyQuests.RemoveAt(i);
				Debug.Log("<color=red>Remove Daily Quest</color>");
				return;
			}

			i = -1;
			for (int idx = 0; idx < mMysteriouShipQuests.Count; ++idx) {
				if (mMysteriouShipQuests[idx].ReferenceGuid == questReferenceGuid) {
					i = idx;
					break;
				}
			}
			if (i > -1) {
				mMysteriouShipQuests.RemoveAt(i);
				Debug.Log("<color=red>Remove Mysterious Quest</color>");
				return;
			}

			Debug.LogWarning("Remove quest which is not in neither Quest list nor DailyQuest list.");
			return;
		}

		/// <summary>
		/// Linear search in the order normal, daily, mysterious. The first match wins and null
		/// means no list holds the Guid. The normal-list pass logs every comparison.
		/// </summary>
		public Quest GetQuestFromGuid(Guid guid) {
			Debug.LogFormat("[MissionManager] get quest from Guid: {0}", guid.ToString());
			for (int idx = 0; idx < mQuests.Count; ++idx) {
				if (mQuests[idx].ReferenceGuid == guid) {
					Debug.LogFormat("Quest: {0} matched", mQuests[idx].ReferenceGuid.ToString());
					return mQuests[idx];
				} else {
					Debug.LogFormat("Quest: {0} not matched", mQuests[idx].ReferenceGuid.ToString());
				}
			}
			for (int idx = 0; idx < mDailyQuests.Count; ++idx) {
				if (mDailyQuests[idx].ReferenceGuid == guid) {
					return mDailyQuests[idx];
				}
			}

			for (int idx = 0; idx < mMysteriouShipQuests.Count; ++idx) {
				if (mMysteriouShipQuests[idx].ReferenceGuid == guid) {
					return mMysteriouShipQuests[idx];
				}
			}
			return null;
		}

		/// <summary>
		/// Starts a mission from its opening scene. A null mission is ignored. The per-mission
		/// reward and revive-offer flags are cleared so that command scenes of the earlier mission
		/// do not carry over.
		/// </summary>
		public void PlayMission(Mission mission) {
			if (mission == null) return;
			this.Mission = mission;
			mIsCurrentMissionHasBeenRewarded = false;
			mIsCurrentMissionOfferReviveUnconciusCrew = false;
			// Initial runs before listeners are told, so they see a scene that is ready. mState is
			// not touched here.
			this.Scene = mission.OpeningScene;
			this.Scene.Initial();
			// A missing subscriber is logged as an error and does not throw, so a mission can
			// still start before any UI is attached.
			if (this.OnMissionSceneChanged != null) {
				this.OnMissionSceneChanged(this.Scene);
			} else {
				Debug.LogError("OnMissionSceneChanged is not assigned");
			}

			if (this.OnBeginMission != null) {
				this.OnBeginMission(this.Mission);
			} else {
				Debug.LogError("OnBeginMission is not assigned");
			}

			// Only missions started through PlayMission can be retried. Missions swapped in by
			// InteruptedWithMission are not recorded.
			mLastPlayedMission = mission;
		}

		public void __TEST_PLAY_MISSION__(Mission mission) {
			this.PlayMission(mission);
		}

		/// <summary>
		/// Replays the same Mission object. Any special scene fields that the enemy handlers set to
		/// null on it stay null in the replay.
		/// </summary>
		public void RetryLastMission() {
			if (mLastPlayedMission == null) {
				return;
			}
			this.PlayMission(mLastPlayedMission);
		}

		/// <summary>
		/// Walks the normal list from the end, so RemoveAt never shifts an entry still to be
		/// visited. Main-story quests and quests that cannot expire are always kept.
		/// </summary>
		public void ResetNormalQuest() {
			for (int i = mQuests.Count - 1; i > 0; i--) {
				if (IsMainStoryQuest(mQuests[i])) {
					continue;
				}

				if (!mQuests[i].IsExpirable()) {
					continue;
				}

				// Keeps the quest when CreatedOn minus the current time is at least four hours;
				// every other candidate is removed. Bookmarks are left untouched, unlike in
				// PurgeExpiredRandomQuest.
				if (mQuests[i].CreatedOn.Subtract(DateTime.Now).TotalHours >= 4) {
					continue;
				}
				
				mQuests.RemoveAt(i);
			}
		}

		/// <summary>
		/// Returns true when a mission has started. A bookmarked beacon replays its stored mission.
		/// An unbookmarked Grey beacon starts, in priority order, an undiscovered ancient location,
		/// the first unseen side quest whose requirements pass, or a random quest, and bookmarks
		/// the beacon to it.
		/// </summary>
		public bool PlayBeacon(Beacon beacon) {
			Debug.Log("[MissionManager] start playering beacon...");
			BeaconBookmark bookmark = null;
			if (GalaxyController.Current.Galaxy.TryGetBookmark(beacon, out bookmark)) {
				Debug.Log("[MissionManager] found bookmark on this beacon...");
				// A bookmark that is not a mission bookmark blocks both replay and generation of a
				// new quest at this beacon.
				if (!bookmark.IsAnyTypeOfBookmarkMission()) {
					return false;
				}

				// The bookmark's Guid and mission name resume the quest at the mission it last
				// reached, through LoadMission's path lookup.
				Quest quest = GetQuestFromGuid(bookmark.QuestGuid);
				Debug.Log(String.Format("[MissionManager] Play beacon with mission: {0} from quest: {1} expire: {2}", bookmark.MissionName, quest.QuestName, quest.ExpiredTime));
				Mission mission = LoadMission(quest, bookmark.MissionName); 
				PlayMission(mission);
				Debug.LogFormat("[MissionManager] play mission: {0}", bookmark.MissionName);
				return true;
			} 
			Debug.Log("[MissionManager] No bookmark at this beacon");

			// Beacons without a bookmark only produce quests on Grey planets; every other planet
			// type returns false here.
			if (beacon.GetPlanetType() != BellaRo.Planet.PlanetClassEnum.Grey) {
				return false;
			} 

			const int ANCIENT_LOCATION = 1;
			const int SIDE_QUEST = 2;
			const int RANDOM_QUEST = 3;
			// RANDOM_QUEST is the default. An ancient location that has already been discovered,
			// or no qualifying side quest, both fall through to a random quest.
			int playType = RANDOM_QUEST;
			BellaRo.Entity.AdventureBook.AncientLocation foundAncientLocation = null;
			BellaRo.Entity.SideQuest.SideQuestTableEntry foundSideQuest = null;
			if (beacon.GetPlanetType() == BellaRo.Planet.PlanetClassEnum.Grey) {
				int sector = GalaxyController.Current.Galaxy.sectorId;
				int galaxy = GalaxyController.Current.Galaxy.galaxyId;
				
				Debug.Log("[MissionManager] checking wheter beacon is an ancientLocation");
				// check ancient_locations
				foundAncientLocation = AdventureBookManager.Instance.AncientLocation_TryGetAncientLocationByBeacon(sector, galaxy, beacon);
				// When a location exists at the beacon, side quests are not looked at, even if the
				// location turns out to be discovered already.
				if (foundAncientLocation != null) {
					Debug.Log("[MissionManager] found ancientLocation on this beacon");
					if (!foundAncientLocation.HasAlreadyDiscovered(sector, galaxy, beacon)) {
						Debug.Log("[MissionManager] ancientLocation has not discovered");
						playType = ANCIENT_LOCATION;
					}
				} else {
					// check sidequest
					Debug.Log("[MissionManager] start evaluating side quests");
					var totalSideQuest = SideQuestManager.Table().entries;
					// Entries are tried in table order. The first one that is both Unseen and
					// passes SideQuestManager's requirement check is chosen, and the loop stops.
					foreach (SideQuestTableEntry item in totalSideQuest) {
						// filter only unseen
						if (SideQuestManager.GetSideQuestStatus(item.id) != SideQuestStatusEnum.Unseen) {
							continue;
						}

						// filter only passed evaluation side quest
						if (!SideQuestManager.EvaluateSideQuestRequirement(item)) {
							continue;
						}

						// winning
						foundSideQuest = item;
						playType = SIDE_QUEST;
						Debug.LogFormat("[MissionManager] found unseen and passed evaluation side quest: {0}", foundSideQuest.questName);
						break;
					}
				} 
			} 

			// The bookmark is created after BeginQuest, because it needs the new quest's Guid and
			// bootstrap mission name. A later visit then takes the bookmark branch at the top
			// instead of generating again.
			if (playType == ANCIENT_LOCATION) {
				Quest ancientQuest = BeginQuest(foundAncientLocation.QuestName);

				// create new bookmark
				bookmark = GalaxyController.Current.Galaxy.AddBeaconBookmark(beacon, "_random_quest_", BeaconBookmarkType.DAILY_RANDOM_QUEST, true);
				bookmark.QuestGuid = ancientQuest.ReferenceGuid;
				bookmark.MissionName = ancientQuest.GetBootStrapMission().Name;
				Debug.LogFormat("[MissionManager] plays ancient location quest: {0}", foundAncientLocation.QuestName);
				return true;
			} else if (playType == SIDE_QUEST) {
				// Marked Seen before it starts, so later beacons skip this side quest in the
				// Unseen filter.
				SideQuestManager.UpdateSideQuestStatus(foundSideQuest.id, SideQuestStatusEnum.Seen);

				Quest sideQuest = BeginQuest(foundSideQuest.questName);
				// Side quests get an expiry of MaxValue. Random quests get 24 hours.
				sideQuest.ExpiredTime = DateTime.MaxValue;

				// create new bookmark
				bookmark = GalaxyController.Current.Galaxy.AddBeaconBookmark(beacon, "_random_quest_", BeaconBookmarkType.DAILY_RANDOM_QUEST, true);
				bookmark.QuestGuid = sideQuest.ReferenceGuid;
				bookmark.MissionName = sideQuest.GetBootStrapMission().Name;
				Debug.LogFormat("[MissionManager] plays side quest: {0}", foundSideQuest.questName);
				return true;
			} else if (playType == RANDOM_QUEST) {
				// Unlike the distress and mysterious tables, a missing random-quest resource or a
				// null table throws InvalidOperationException here, and no quest starts.
				if (mRandomQuestTable == null) {
					RandomQuestTableScriptableObject scriobject = Resources.Load("Quests/RandomQuestTable") as RandomQuestTableScriptableObject;
					if (scriobject == null) {
						throw new System.InvalidOperationException("failed to load random quest table resource");
					}

					if (scriobject.Table == null) {
						throw new System.InvalidOperationException("random table could not be null");
					}

					mRandomQuestTable = scriobject.Table;
				}


				bool beaconHasBeenVisited = GalaxyController.Current.Galaxy.IsBeaconVisited(beacon);
				var beaconType = beacon.BeaconBlankPlanetGroup;
				// The quest name is always drawn from the table for the player's sector and this
				// beacon, even when the visited-beacon rule below replaces it.
				string questName = mRandomQuestTable.GetRandomQuest(Game.Current.CurrentPlayerProfile.Sector, beacon);

				if (beaconHasBeenVisited == true) {
					Debug.LogFormat("[MissionManager] this beacon has been visited");
					// Only on revisited beacons whose planet type is none of the four listed is
					// the drawn quest put at risk.
					if (beacon.GetPlanetType() != BellaRo.Planet.PlanetClassEnum.Red
					    && beacon.GetPlanetType() != BellaRo.Planet.PlanetClassEnum.BrownBig
					    && beacon.GetPlanetType() != BellaRo.Planet.PlanetClassEnum.Gray
					    && beacon.GetPlanetType() != BellaRo.Planet.PlanetClassEnum.BrownSmall)
					{
						var chance = UnityEngine.Random.value;
						Debug.LogFormat("[MissionManager] get random quest chance: {0}", chance);

						// be fair to player 50%
						bool drawing = (chance > 0.5f);
						if (!drawing) {
							Debug.LogFormat("[MissionManager] no chance...");
							questName = "peaceful"; 
						}
					}
				} 


				Quest quest = BeginQuest(questName);
				// Sets the expiry after BeginQuest has already filed the quest, overriding
				// whatever value the database gave it.
				quest.ExpiredTime = DateTime.Now.AddHours(24);

				// create new bookmark
				bookmark = GalaxyController.Current.Galaxy.AddBeaconBookmark(beacon, "_random_quest_", BeaconBookmarkType.DAILY_RANDOM_QUEST, true);
				bookmark.QuestGuid = quest.ReferenceGuid;
				bookmark.MissionName = quest.GetBootStrapMission().Name;
				Debug.LogFormat("[MissionManager] beacon {0}: play random quest: {1}", beaconHasBeenVisited ? "visited" : "unvisited",  questName);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Bookmarks the beacon to the quest's bootstrap mission before starting it, so the
		/// bookmark exists by the time the mission-begin handlers run.
		/// </summary>
		public void PlayBeaconWithSpecificQuest(Beacon beacon, Quest quest) {
			BeaconBookmark bookmark = GalaxyController.Current.Galaxy.AddBeaconBookmark(beacon, "_random_quest_", BeaconBookmarkType.DAILY_RANDOM_QUEST, true);
			bookmark.QuestGuid = quest.ReferenceGuid;
			bookmark.MissionName = quest.GetBootStrapMission().Name;
			this.BeginQuest(quest);
		}

		/// <summary>
		/// A name the database does not know is logged as an error.
		/// </summary>
		public void PlayBeaconWithSpecificQuest(Beacon beacon, String questName) {
			Quest quest = Quest.CreateFromDatabase(questName);
			if (quest == null) {
				Debug.LogErrorFormat("Cannot begin quest: {0}", questName);
			}
			this.PlayBeaconWithSpecificQuest(beacon, quest);
		}


		/// <summary>
		/// Every event handler below follows one pattern. With no scene playing, the special scene
		/// becomes current directly, without Initial or OnMissionSceneChanged. Otherwise it becomes
		/// the current scene's Next and runs after that scene ends.
		/// </summary>
		public void OnEnemyWillEscape() {
			if (this.Mission == null) return;
			if (this.Mission.EnemyWillEscapeScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.EnemyWillEscapeScene;
			} else{
				// Assigning Next replaces whatever scene the current one was going to lead to.
				this.Scene.Next = this.Mission.EnemyWillEscapeScene;
			}
			// Cleared so the will-escape scene can be chained at most once per mission.
			this.Mission.EnemyWillEscapeScene = null;
		}

		/// <summary>
		/// Escape ends the encounter, so every enemy outcome scene is cleared and no later destroy,
		/// kill or surrender event can chain another one.
		/// </summary>
		public void OnEnemyDidEscape() {
			if (this.Mission == null) return;
			if (this.Mission.EnemyDidEscapeScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.EnemyDidEscapeScene;
			} else{
				this.Scene.Next = this.Mission.EnemyDidEscapeScene;
			}
			this.Mission.EnemyDidEscapeScene = null;
			this.Mission.EnemyWillEscapeScene = null;
			this.Mission.EnemyDestoryedScene = null;
			this.Mission.EnemyKilledScene = null;
			this.Mission.EnemySurrenderScene = null;
		}

		/// <summary>
		/// Only the surrender scene is cleared, so escape, destroy or kill scenes can still follow
		/// a surrender.
		/// </summary>
		public void OnEnemySurrender() {
			if (this.Mission == null) return;
			if (this.Mission.EnemySurrenderScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.EnemySurrenderScene;
			} else{
				this.Scene.Next = this.Mission.EnemySurrenderScene;
			}
			this.Mission.EnemySurrenderScene = null;
		}

		/// <summary>
		/// Like escape, destruction clears all five enemy outcome scenes.
		/// </summary>
		public void OnEnemyDestroyed() {
			if (this.Mission == null) return;
			if (this.Mission.EnemyDestoryedScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.EnemyDestoryedScene;
			} else{
				this.Scene.Next = this.Mission.EnemyDestoryedScene;
			}
			this.Mission.EnemyDidEscapeScene = null;
			this.Mission.EnemyWillEscapeScene = null;
			this.Mission.EnemyDestoryedScene = null;
			this.Mission.EnemyKilledScene = null;
			this.Mission.EnemySurrenderScene = null;
		}

		/// <summary>
		/// Clears all five enemy outcome scenes, so only the first of kill, destroy or escape gets
		/// its scene.
		/// </summary>
		public void OnEnemyKilled() {
			if (this.Mission == null) return;
			if (this.Mission.EnemyKilledScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.EnemyKilledScene;
			} else{
				this.Scene.Next = this.Mission.EnemyKilledScene;
			}
			this.Mission.EnemyDidEscapeScene = null;
			this.Mission.EnemyWillEscapeScene = null;
			this.Mission.EnemyDestoryedScene = null;
			this.Mission.EnemyKilledScene = null;
			this.Mission.EnemySurrenderScene = null;
		}

		/// <summary>
		/// Guest scenes clear only their own field, so a lost and a rescued scene can both play
		/// within one mission.
		/// </summary>
		public void OnGuestLost() {
			if (this.Mission == null) return;
			if (this.Mission.GuestLostScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.GuestLostScene;
			} else{
				this.Scene.Next = this.Mission.GuestLostScene;
			}
			this.Mission.GuestLostScene = null;
		}

		public void OnGuestRescue() {
			if (this.Mission == null) return;
			if (this.Mission.GuestRescuedScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.GuestRescuedScene;
			} else{
				this.Scene.Next = this.Mission.GuestRescuedScene;
			}
			this.Mission.GuestRescuedScene = null;
		}

		/// <summary>
		/// Countdown scenes are not cleared, so each repeat of the event chains the same scene
		/// object again.
		/// </summary>
		public void OnCountdownStart() {
			if (this.Mission == null) return;
			if (this.Mission.CountdownStartScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.CountdownStartScene;
			} else{
				this.Scene.Next = this.Mission.CountdownStartScene;
			}
		}

		public void OnCountdownPause() {
			if (this.Mission == null) return;
			if (this.Mission.CountdownPauseScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.CountdownPauseScene;
			} else{
				this.Scene.Next = this.Mission.CountdownPauseScene;
			}
		}

		public void OnCountdownResume() {
			if (this.Mission == null) return;
			if (this.Mission.CountdownResumeScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.CountdownResumeScene;
			} else{
				this.Scene.Next = this.Mission.CountdownResumeScene;
			}
		}

		public void OnCountdownStop() {
			if (this.Mission == null) return;
			if (this.Mission.CountdownStopScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.CountdownStopScene;
			} else{
				this.Scene.Next = this.Mission.CountdownStopScene;
			}
		}

		public void OnCountdownWillTimeout() {
			if (this.Mission == null) return;
			if (this.Mission.CountdownWillTimeoutScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.CountdownWillTimeoutScene;
			} else{
				this.Scene.Next = this.Mission.CountdownWillTimeoutScene;
			}
		}

		public void OnCountdownTimeout() {
			if (this.Mission == null) return;
			if (this.Mission.CountdownTimeoutScene == null) {
				return;
			}

			if (this.Scene == null) {
				this.Scene = this.Mission.CountdownTimeoutScene;
			} else{
				this.Scene.Next = this.Mission.CountdownTimeoutScene;
			}
		}

		/// <summary>
		/// Swaps in another mission and scene without calling Initial or raising events. The
		/// current pair is stored only when hangOnCurrentMission is true and a mission exists.
		/// Otherwise the stored pair is left as it was, which is null after any earlier resume.
		/// </summary>
		public void InteruptedWithMission(Mission mission, MissionScene scene, bool hangOnCurrentMission = true) {
			if (hangOnCurrentMission && this.Mission != null) {
				this.mHangOnMission = this.Mission;
				this.mHangOnMissionScene = this.Scene;
			}
			this.mIsInterupted = true;
			this.Mission = mission;
			this.Scene = scene;
		}

		/// <summary>
		/// Called by Update once the interrupting chain has no Next. It restores the exact scene
		/// object that was stored, so play continues from that scene's own state instead of
		/// restarting it.
		/// </summary>
		private void ResumeToHangOnMission() {
			this.Mission = this.mHangOnMission;
			this.Scene = this.mHangOnMissionScene;
			this.mIsInterupted = false;
			this.mHangOnMission = null;
			this.mHangOnMissionScene = null;
		}

		/// <summary>
		/// Pausing stops only the scene state machine. The input gate and mTimeCount in Update
		/// still run.
		/// </summary>
		public void Pause() {
			IsPaused = true;
		}

		public void Resume() {
			IsPaused = false;
		}

		public bool IsPaused {
			get;
			private set;
		}

		/// <summary>
		/// Seconds since the last scene ended. Update resets it to zero at each scene end and
		/// enables main input only once it has gone past 0.1.
		/// </summary>
		float mTimeCount = 0f;

		MissionManagerState mState;
		public MissionManagerState State {
			get {return mState;}
		}

		/// <summary>
		/// Runs one step of the state machine when not paused, then updates the input gate. Early
		/// returns in the StartMission command and in the debug wait skip the input gate and the
		/// timer for that call.
		/// </summary>
		public void Update(float deltaTime) {
			
			if (!IsPaused) {
				switch (mState) {
				case MissionManagerState.Play:
					if (this.Scene != null) {
						// A running scene is just advanced. The else branch runs once per scene,
						// on the first Update that finds it ended.
						if (!this.Scene.IsEnded) {
							this.Scene.Update(deltaTime);
						} else { // scene end

							mTimeCount = 0f;

							// Only command scenes carry a command. Any other finished scene goes
							// straight to the Next handling below.
							if (this.Scene.SceneType == Settings.MISSION_SCENE_COMMAND) {
								
								CommandScene commandScene = this.Scene as CommandScene;

								// For StartMission, the command's Text holds the next mission's
								// name. The quest is found through the current mission's Guid, and
								// that mission is loaded and played in place of following Next.
								if (commandScene.Command == MissionSceneCommand.StartMission) {
									string missionName = commandScene.Text;
									Debug.Log(String.Format("Command Start mission: {0}", missionName));
									Debug.LogFormat("[MIssionManager] get quest from reference GUID: {0}",  this.Mission.QuestReferenceGuid.ToString());
									Quest quest = GetQuestFromGuid(this.Mission.QuestReferenceGuid); 
									if (quest == null) {
										Debug.LogFormat("[MIssionManager] cannot find quest by reference GUID: {0}", this.Mission.QuestReferenceGuid.ToString());
									}

									Mission mission = LoadMission(quest, missionName);

									Beacon currentBeacon = Game.Current.CurrentPlayerProfile.CurrentBeacon;
									// A bookmark at the current beacon is updated only when it
									// belongs to the same quest, so a return visit resumes at the
									// new mission. A bookmark of another quest is left unchanged.
									if (GalaxyController.Current.Galaxy.HasBookmarked(currentBeacon)) {
										BeaconBookmark bookmark;
										if (GalaxyController.Current.Galaxy.TryGetBookmark(currentBeacon, out bookmark)) {
											if (bookmark.QuestGuid == quest.ReferenceGuid) {
												Debug.Log(String.Format("MissionManager: Command START_MISSION: Found bookmark {0} - update mission name: {1}", bookmark.ToString(), missionName));
												bookmark.MissionName = missionName;
											}
										}
									} else {
										// With no bookmark at the beacon, one is created so that
										// leaving and coming back resumes this quest at the new
										// mission.
										BeaconBookmark bookmark = GalaxyController.Current.Galaxy.AddBeaconBookmark(currentBeacon, "_start_mission_", BeaconBookmarkType.DAILY_RANDOM_QUEST, true);
										bookmark.QuestGuid = quest.ReferenceGuid;
										bookmark.MissionName = missionName;
										Debug.Log(String.Format("MissionManager: Command START_MISSION: Not found bookmark - Create new one with mission name: {0}", missionName));
									}

									// The game is saved right after the switch, so the new
									// bookmark and mission name persist. Returning skips the Next
									// handling, the daily-quest expiry check and the input gate
									// for this frame.
									PlayMission(mission);
									Game.Current.SaveData();
									return;
								} else if (commandScene.Command == MissionSceneCommand.EndMission || commandScene.Command == MissionSceneCommand.EndMissionNoRewarding) {
									mIsCurrentMissionHasBeenRewarded = true;
								} else if (commandScene.Command == MissionSceneCommand.OfferReviveUnconciousCrew) {
									mIsCurrentMissionOfferReviveUnconciusCrew = true;
								} else if (commandScene.Command == MissionSceneCommand.FinalizeMissionResult) {
									int numberOfUnconsciousCrew = 0;

									// The crew count is read only when a team with a ship exists.
									// Otherwise it stays 0, which rules out the revive offer.
									if (Battle.Current.Team != null && Battle.Current.Team.Ship != null) {
										numberOfUnconsciousCrew = Battle.Current.Team.GetNumberOfUnConciousCrews();
									}

									// For example, with two unconscious crew, no battle and no
									// earlier offer, the offer scene becomes Next. When the
									// mission finalizes again, the flag set at 718 sends it to the
									// other branches.
									if (!Battle.Current.IsInBattle() && numberOfUnconsciousCrew > 0 && !mIsCurrentMissionOfferReviveUnconciusCrew) {
										CommandScene end = new CommandScene(MissionSceneCommand.OfferReviveUnconciousCrew);
										// The new command scene is inserted into the mission and
										// also set as Next, so the state machine fetches it right
										// after this command.
										this.Mission.InsertSpecialCommandEndMission(end);
										this.Scene.Next = end;
									} else {
										if (Battle.Current.Mode == Battle.SceneMode.Dialog) {
											CommandScene end = new CommandScene(MissionSceneCommand.DisplayDemoMessage);
											this.Mission.InsertSpecialCommandEndMission(end);
											this.Scene.Next = end;
										} else {
											// The current beacon becomes the checkpoint after any
											// bookmark and quest cleanup, so the save that follows
											// already reflects those removals.
											Beacon currentCheckpoint = Game.Current.CurrentPlayerProfile.CurrentBeacon;

											// get quest according to current mission
											Quest quest = GetQuestFromGuid(this.Mission.QuestReferenceGuid);

											if (GalaxyController.Current.Galaxy.HasBookmarked(currentCheckpoint)) {
												BeaconBookmark bookmark = null;
												bool foundBookmark = GalaxyController.Current.Galaxy.TryGetBookmark(currentCheckpoint, out bookmark);

												// Only a bookmark that belongs to the current
												// mission's quest is cleaned up. A bookmark of
												// another quest at the same beacon stays.
												if (foundBookmark && bookmark.QuestGuid == quest.ReferenceGuid) {
													// A bookmark is removed when it is flagged to remove
													// itself, or when it is a distress or
													// mysterious-ship bookmark. Other bookmarks stay for
													// a later replay.
													if (bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon 
														|| bookmark.BookmarkType == BeaconBookmarkType.DISTRESS
														|| bookmark.BookmarkType == BeaconBookmarkType.MYSTERIOUS_RANDOM_QUEST) {
														// The bookmark goes first, so the search below
														// counts only the remaining ones. For example, a
														// quest with bookmarks at beacons A and B keeps
														// running when finished at A, because B still refers
														// to it.
														GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
								
														Quest destinationQuest = GetQuestFromGuid(bookmark.QuestGuid);
														if (destinationQuest != null) {
															// find another bookmark at this quest
															bool foundAnotherBookmark = false;
															for (int idx = 0; idx < GalaxyController.Current.Galaxy.Bookmarks.Count; ++idx) {
																BeaconBookmark targetBookmark = GalaxyController.Current.Galaxy.Bookmarks.ElementAt(idx);
																if (targetBookmark != bookmark && targetBookmark.QuestGuid == bookmark.QuestGuid) {
																	foundAnotherBookmark = true;
																	break;
																}
															}

															// With no other bookmark left for the quest, nothing
															// can lead back to it, so it is removed from its
															// list.
															if (!foundAnotherBookmark) {
																Debug.Log("Remove quest: " +  destinationQuest.QuestName);
																RemoveQuest(bookmark.QuestGuid);
															}
														}
													}
												} 
											} 

											Game.Current.CurrentPlayerProfile.CheckpointBeacon = currentCheckpoint;
											Game.Current.SaveData();
											BellaRoMusicPlayer.Instance.EnsurePlayingSpaceTheme();
										}
									}
								}
							} 

							// With a Next scene the state moves to FetchNextQuest and the change
							// happens on the following Update. Without one the chain is over, and
							// an interrupted mission, if any, is resumed.
							if (this.Scene.Next != null) {
								mState = MissionManagerState.FetchNextQuest;
							} else {
								this.Scene = null;
								if (this.mIsInterupted) {
									this.ResumeToHangOnMission();
								}
							}
							// Raised here with the ended scene when a Next exists, and raised
							// again with the new scene in FetchNextQuest. When the chain is over
							// it carries null, or the resumed scene.
							this.OnMissionSceneChanged(this.Scene);
						}
					}
					// Expired daily quests are checked on every unpaused Update in the Play state,
					// whether or not a scene is running.
					UpdateDailyQuest();
					break;
				// Moves to the next scene and initialises it before notifying listeners. In debug
				// mode the state then holds in the wait state instead of running the scene.
				case MissionManagerState.FetchNextQuest:
					this.Scene = this.Scene.Next;
					this.Scene.Initial();
					this.OnMissionSceneChanged(this.Scene);
					mState = mIsInDebugMode ? MissionManagerState.WaitForDebugStepAfterFetchNextQuest : MissionManagerState.Play;
					break;
				// Asks QuestDebugger on every Update whether to keep holding. When no debugger
				// instance exists, play resumes at once.
				case MissionManagerState.WaitForDebugStepAfterFetchNextQuest:
					if (QuestDebugger.Instance != null) {
						bool waitForStepToScene = QuestDebugger.Instance.ShouldWaitForStepToScene(this.Scene);

						if (waitForStepToScene) {
							return;
						} else {
							mState = MissionManagerState.Play;
							QuestDebugger.Instance.MissionManagerTriggerAlreadyStepToNewScene();
						}
					} else {
						mState = MissionManagerState.Play;
					}
					break;
				} 
			}

			// Main input stays off for the first few updates after a scene ends. With deltaTime
			// 0.03 the checks see 0, 0.03, 0.06, 0.09 and then 0.12, so input comes back on the
			// fourth Update after the one where the scene ended.
			if (mTimeCount > 0.1f) {
				InputWrapper.EnableMainInputWarpper();
			} else {
				InputWrapper.DisableMainInputWarpper();
			}

			mTimeCount += deltaTime;
		}

		/// <summary>
		/// Finds a mission by name for a quest and attaches the quest to it. The bootstrap name
		/// returns the quest's own bootstrap mission. Other names are tried under the current
		/// resource folder, then under the obsolete one, and the bootstrap mission is the last
		/// resort.
		/// </summary>
		public Mission LoadMission(Quest quest, string missionName) {
			if (quest == null) {
				Debug.Log("[MissionManager] - LoadMission(...) quest is <NULL>");
			}

			Debug.LogFormat("[MissionManager] loadMission: {0} for quest: {1}", missionName, (quest == null)?"<NULL>":quest.QuestName);
			Mission mission = null;
			if (missionName == Settings.BOOTSTRAP_MISSION_NAME) {
				Debug.LogFormat("[MissionManager] begin loading bootstrap mission for quest: {0}", quest.QuestName);
				mission = quest.GetBootStrapMission();
				mission.SetParentQuest(quest);
				Debug.LogFormat("[MissionManager] loaded bootstrap mission for quest: {0}", quest.QuestName);
				return mission;
			}

			// For example, quest "Q" and mission "m2" give "Mission/Q/m2", and then
			// "Mission_obsolete/Q/m2" if the first load returns null.
			string resourcePath = string.Format("Mission/{0}/{1}", quest.QuestName, missionName);
			Debug.Log("Load mission from current database: " + resourcePath);

			mission = Mission.CreateFromResource(resourcePath);
			if (mission == null) {
				Debug.LogFormat("[MissionManager] cannot find missoin: {0}", missionName);
				resourcePath = string.Format("Mission_obsolete/{0}/{1}", quest.QuestName, missionName);
				Debug.LogWarning("Load mission from obsolete database: " + resourcePath);
				mission = Mission.CreateFromResource(resourcePath);
			}

			// Falling back to the bootstrap mission means an unknown mission name restarts the
			// quest from its beginning and does not fail.
			if (mission == null) {
				mission = quest.GetBootStrapMission();
			}
			
			mission.SetParentQuest(quest);
			return mission;
		}

		/// <summary>
		/// Per-mission flags set by the EndMission and OfferReviveUnconciousCrew commands and
		/// cleared by PlayMission.
		/// </summary>
		bool mIsCurrentMissionHasBeenRewarded;
		bool mIsCurrentMissionOfferReviveUnconciusCrew;

		/// <summary>
		/// Writes the normal quests, then the daily and mysterious files, then the global
		/// variables. Only each quest's name, Guid, expiry and creation time are stored, because
		/// loading rebuilds the quest from the database by name. The method returns true whenever
		/// it finishes.
		/// </summary>
		public bool SaveQuests() {
			// 2 << 5 + 10
			// 5 x Major + 10 x Minor
			
			int version = 74;
	        int numQuests = mQuests.Count;
			string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_QUEST_FILENAME);  
			// FileMode.Create truncates any earlier file. Each record is a length-prefixed name,
			// 16 Guid bytes and two DateTime.ToBinary values, the order LoadQuests reads back.
			using (BinaryWriter serializer = new BinaryWriter(File.Open(saveFilePath, FileMode.Create))) {
				serializer.Write(version);

				serializer.Write(numQuests);
				
				for (int i = 0; i < numQuests; ++i) {
					serializer.Write(mQuests[i].QuestName);

					byte[] bytes = mQuests[i].ReferenceGuid.ToByteArray();
					serializer.Write(bytes);

					long date = mQuests[i].ExpiredTime.ToBinary();
					serializer.Write(date);
					date = mQuests[i].CreatedOn.ToBinary();
					serializer.Write(date);
				} 
			}

            SaveDailyQuests();
			SaveMysteriousShipQuests();

			saveFilePath  = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_GLOBAL_VARIABLES_FILENAME);
			this.mGlobalVariableTable.Save(saveFilePath);

			return true;
		}

		/// <summary>
		/// Clears the normal list and reads the quest file back. A missing file returns false
		/// before the daily, mysterious and global files are even tried.
		/// </summary>
		public bool LoadQuests() {
			mQuests.Clear();
			string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_QUEST_FILENAME);  
			if(!File.Exists(saveFilePath)) {
				return false;
			}

			using (BinaryReader deserializer = new BinaryReader(File.Open(saveFilePath, FileMode.Open))) {
				int version = deserializer.ReadInt32();
				
				int numQuests = deserializer.ReadInt32();
			
				for (int idx = 0; idx < numQuests; ++idx) {
					Quest quest = null;

					// The file version chooses the layout. From 49 a record is name plus Guid; 54
					// adds the expiry, which defaults to MaxValue; 67 adds the creation time,
					// which defaults to now. A version-60 file thus gets its expiry back, while
					// its creation time becomes the load time.
					if (version >= 49) {
						string questName = deserializer.ReadString();
						
						byte[] bytes = deserializer.ReadBytes(16);
						Guid questReferenceGuid = new Guid(bytes);

						DateTime expiredTimeDate = DateTime.MaxValue;
						if (version >= 54) {
							long storeTime = deserializer.ReadInt64();
							expiredTimeDate = DateTime.FromBinary(storeTime);
						}

						DateTime createdOnTime = DateTime.Now;
						if (version >= 67) {
							long createdOnTimeStore = deserializer.ReadInt64();
							createdOnTime = DateTime.FromBinary(createdOnTimeStore);
						}

						// The quest is rebuilt from the database by name, and its saved identity
						// and times are forced back on, so bookmarks that keep the Guid still
						// match it.
						quest = Quest.CreateFromDatabase(questName);
						quest.ForceSetReferenceGuid(questReferenceGuid);
						quest.ExpiredTime = expiredTimeDate;
						quest.ForceChangeCreatedOn(createdOnTime);
					} else {
						// Versions below 49 use the quest's own RestoreData, which reads its
						// fields from the same stream.
						quest = Quest.CreateNewEmptyQuest();
						quest.RestoreData(deserializer, version);
					}
					mQuests.Add(quest);
				}
			}

            LoadDailyQuests();
			LoadMysteriousShipQuest();

			saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_GLOBAL_VARIABLES_FILENAME);
			if (File.Exists(saveFilePath)) {
				this.mGlobalVariableTable.Load(saveFilePath);
			}

			return true;
		}

		/// <summary>
		/// Removes the non-main-story expirable normal quests created at or before 20:00 of the
		/// previous day, together with their bookmarks. Candidates are collected first and removed
		/// afterwards, so mQuests is not changed while it is being walked.
		/// </summary>
		public void PurgeExpiredRandomQuest() {
			// main story never expire
			// daily quest never expire during purge
			List<Quest> toBeRemoveQuests = new List<Quest>();

			for (int i = 0; i < mQuests.Count; ++i) {
				Quest quest = mQuests[i];

				if (IsMainStoryQuest(quest)) {
					continue;
				}

				// expire or not
				if (!quest.IsExpirable()) {
					continue;
				}

				DateTime currentTime = DateTime.Now.Date;

				// The cutoff is today's midnight minus four hours. A run at 15:00 gives 20:00 of
				// the previous day, so a quest created at 21:00 that day is kept and one created
				// at 19:00 is removed.
				DateTime pastTimeToFind = currentTime.Subtract(new TimeSpan(4, 0, 0)); 
				Debug.LogFormat("Quest: {0} Created:{1} <=> Expire time: {2}", quest.QuestName, quest.CreatedOn, pastTimeToFind);
				if (quest.CreatedOn.CompareTo(pastTimeToFind) > 0) {
					continue;
				}

				toBeRemoveQuests.Add(quest);
			}

			// Bookmarks pointing at the quest are dropped before the quest itself, and only when a
			// galaxy controller exists.
			for (int i = 0; i < toBeRemoveQuests.Count; ++i) {
				Debug.LogFormat("Remove Quest[{0}]: {1}", toBeRemoveQuests[i].ReferenceGuid, toBeRemoveQuests[i].QuestName);
				if (GalaxyController.Current != null) {
					GalaxyController.Current.Galaxy.RemoveAllBeanBookmarkAssociatedToQuest(toBeRemoveQuests[i].ReferenceGuid);
				}
				this.RemoveQuest(toBeRemoveQuests[i].ReferenceGuid);
			}

			toBeRemoveQuests.Clear();
			toBeRemoveQuests = null;
		}

		/// <summary>
		/// Main-story status is an exact, case-sensitive match of the quest name against
		/// "MainStory".
		/// </summary>
		public bool IsMainStoryQuest(Quest quest) {
			if (quest == null) {
				Debug.Log("Quest is null");
			}

			if (quest.QuestName == "MainStory") {
				return true;
			} 

			return false;
		}

        /// <summary>
        /// Same header pattern as the quest file, with the last-add time after the version. Each
        /// record holds name, Guid and expiry, with no creation time.
        /// </summary>
        private bool SaveDailyQuests()
        {
            // 2 << 5 + 10
            // 5 x Major + 10 x Minor

            int version = 74;
            int numDailyQuests = mDailyQuests.Count;

            string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_DAILY_QUEST_FILENAME);
            using (BinaryWriter serializer = new BinaryWriter(File.Open(saveFilePath, FileMode.Create)))
            {
                serializer.Write(version);

                long lastAddQuestTime = mLastAddDailyQuestTime.ToBinary();
                serializer.Write(lastAddQuestTime);

                serializer.Write(numDailyQuests);

                for (int i = 0; i < numDailyQuests; ++i)
                {
					DailyQuest dailyQuest = mDailyQuests[i];

                    serializer.Write(dailyQuest.QuestName); 

					byte[] bytes = dailyQuest.ReferenceGuid.ToByteArray();
					serializer.Write(bytes);

                    long date = dailyQuest.ExpiredTime.ToBinary();
                    serializer.Write(date);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the daily file in the order SaveDailyQuests wrote it. Restoring the last-add time
        /// keeps the once-per-day rule in IsTimeToAddDailyQuest across sessions.
        /// </summary>
        private bool LoadDailyQuests()
        {
            mDailyQuests.Clear();
            string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_DAILY_QUEST_FILENAME);  
            if (!File.Exists(saveFilePath))
            {
                return false;
            }

            using (BinaryReader deserializer = new BinaryReader(File.Open(saveFilePath, FileMode.Open)))
            {
                int version = deserializer.ReadInt32();

                long lastAddQuestTime = deserializer.ReadInt64();
                mLastAddDailyQuestTime = DateTime.FromBinary(lastAddQuestTime);

                int numQuests = deserializer.ReadInt32();

                for (int idx = 0; idx < numQuests; ++idx)
                {
                    DailyQuest dailyQuest = null;

                    if (version >= 49)
                    {
                        string questName = deserializer.ReadString();
                        dailyQuest = DailyQuest.CreateFromDatabase(questName);

						byte[] bytes = deserializer.ReadBytes(16);
						Guid guid = new Guid(bytes);
						dailyQuest.ForceSetReferenceGuid(guid);

                        long storeTime = deserializer.ReadInt64();
                        dailyQuest.ExpiredTime = DateTime.FromBinary(storeTime);
                    }
                    else 
                    {
                        dailyQuest.RestoreData(deserializer, version);
                    }

                    mDailyQuests.Add(dailyQuest);
                }
            }

            return true;
        }

		/// <summary>
		/// Removes daily quests whose expiry lies strictly in the past, walking backwards because
		/// each removal shrinks the list. It returns early without a galaxy, since removal also
		/// touches galaxy bookmarks.
		/// </summary>
		private void UpdateDailyQuest() {
			if (GalaxyController.Current == null) return;
			for (int i = mDailyQuests.Count - 1; i >= 0; i--) {
				if (DateTime.Now.CompareTo(mDailyQuests[i].ExpiredTime) > 0) {
					this.RemoveDailyQuest(mDailyQuests[i]);
				}
			}
		}

        /// <summary>
        /// A new daily quest is allowed only when overall progress is at least 5.2, at most one
        /// daily quest is active, and the current date is later than the date of the last addition.
        /// </summary>
        private bool IsTimeToAddDailyQuest()
        {
            if (Game.Current.CurrentPlayerProfile.OverallProgress < 5.2f)
            {
                return false;
            }

            if (mDailyQuests.Count > 1)
            {
                return false;
            }

            // Compares dates, not elapsed hours. A quest added at 23:50 allows another at 00:10
            // the next day.
            return (DateTime.Now.Date.CompareTo(mLastAddDailyQuestTime.Date) > 0);
        }
	
		/// <summary>
		/// Loads the distress table on first use and picks a name for the player's sector and this
		/// beacon. The table's fallback pick is drawn first and then replaced by the sector-based
		/// pick.
		/// </summary>
		public string GetRandomDailyQuestNameFromDistressTable(Beacon beacon) {
			if (mDisTressMissionTable == null) {
				DistressMissionTableScriptableObject scriobject = Resources.Load("Distress/DistressMissionTable") as DistressMissionTableScriptableObject;
				if (scriobject != null) {
					mDisTressMissionTable = scriobject.Table;
				}
			}
			string questName = mDisTressMissionTable.RandomQuestFromFallbackQuests();
			if (mDisTressMissionTable != null) {
				questName = mDisTressMissionTable.GetRandomQuest(Game.Current.CurrentPlayerProfile.Sector, beacon);
			} 

			return questName;
		}



        /// <summary>
        /// Looks for the nearest beacon within 200 of the player's current beacon and puts a random
        /// distress quest there. Returns null when no beacon is found or the quest cannot be
        /// created.
        /// </summary>
        public DailyQuest AddDailyQuestByRandom(int expireTimeAsMinutes)
        {
			Debug.Log(expireTimeAsMinutes);
			Debug.Log(string.Format("Add DailyQuest in Galaxy: {0} {1}", GalaxyController.Current.Galaxy.sectorId, GalaxyController.Current.Galaxy.galaxyId));
            Beacon? distressBeacon = GalaxyController.Current.Galaxy.FindNearestBeacon(Game.Current.CurrentPlayerProfile.CurrentBeacon, 200, true);
			if (distressBeacon != null) {
 				return AddDailyQuest(distressBeacon.Value, GetRandomDailyQuestNameFromDistressTable(distressBeacon.Value), expireTimeAsMinutes);
			}

			return null;
        }

        /// <summary>
        /// Creates the daily quest without starting it. The quest only begins when the player plays
        /// the distress bookmark, which PlayBeacon resolves through LoadMission with the bootstrap
        /// name.
        /// </summary>
        public DailyQuest AddDailyQuest(Beacon beacon, string questName, int expireTimeAsMinutes)
        {
            DailyQuest dailyQuest = DailyQuest.CreateFromDatabase(questName);
            if (dailyQuest == null) {
                Debug.LogError("There is no quest: " + questName);
                return null;
            }

			Debug.Log("Expire Time: " + expireTimeAsMinutes);
            // For example, 90 minutes requested at 10:00 gives an expiry of 11:30, after which
            // UpdateDailyQuest removes the quest and its bookmark.
            dailyQuest.ExpiredTime = DateTime.Now.AddMinutes(expireTimeAsMinutes);
            mDailyQuests.Add(dailyQuest);
            mLastAddDailyQuestTime = DateTime.Now;

            // create new bookmark
            BeaconBookmark bookmark = GalaxyController.Current.Galaxy.AddBeaconBookmark(beacon, questName, BeaconBookmarkType.DISTRESS, false);
            bookmark.MarkerType = Settings.BEACON_MARKER_DISTRESS;
            bookmark.QuestGuid = dailyQuest.ReferenceGuid;
            bookmark.MissionName = Settings.BOOTSTRAP_MISSION_NAME;
            bookmark.NotifyUpdate();

            return dailyQuest;
        }

        /// <summary>
        /// Removes the quest's bookmark, then the quest. Only the first matching bookmark found
        /// from the end is removed, which covers the single one AddDailyQuest creates.
        /// </summary>
        public void RemoveDailyQuest(DailyQuest quest) {
            KeyList<int, BeaconBookmark> bookmarks = GalaxyController.Current.Galaxy.Bookmarks;
			for (int i = bookmarks.Count - 1; i >= 0; i--) {
				BeaconBookmark bookmark = bookmarks.ElementAt(i);
				if (bookmark.QuestGuid == quest.ReferenceGuid) {
					GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
					break;
				}
			}
            // Removal is by reference. A quest not in the list is ignored without error.
            mDailyQuests.Remove(quest); 
        }

        /// <summary>
        /// Returns the earliest entry in list order, which is insertion or load order, or null when
        /// the list is empty.
        /// </summary>
        public DailyQuest GetFirstDailyQuest()
        {
            if (mDailyQuests.Count > 0)
            {
                return mDailyQuests[0];
            }

            return null;
        }

		/// <summary>
		/// Same layout as the daily file: version, last-add time, count, then name, Guid and expiry
		/// per quest.
		/// </summary>
		private bool SaveMysteriousShipQuests() {
			// 2 << 5 + 10
			// 5 x Major + 10 x Minor

			int version = 74;
			int numDailyQuests = mMysteriouShipQuests.Count;

			UnityEngine.Debug.Log("Save " + numDailyQuests + " mysterious ship quest");

			string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_MYSTERIOUS_SHIP_QUEST_FILENAME);
			using (BinaryWriter serializer = new BinaryWriter(File.Open(saveFilePath, FileMode.Create)))
			{
				serializer.Write(version);

				long lastAddQuestTime = mLastAddMysteriousQuestTime.ToBinary();
				serializer.Write(lastAddQuestTime);

				serializer.Write(numDailyQuests);

				for (int i = 0; i < numDailyQuests; ++i)
				{
					MysteriousShipQuest dailyQuest = mMysteriouShipQuests[i];

					serializer.Write(dailyQuest.QuestName); 

					byte[] bytes = dailyQuest.ReferenceGuid.ToByteArray();
					serializer.Write(bytes);

					long date = dailyQuest.ExpiredTime.ToBinary();
					serializer.Write(date);
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the file in the order SaveMysteriousShipQuests wrote it.
		/// </summary>
		private bool LoadMysteriousShipQuest() {
			mMysteriouShipQuests.Clear();
			string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), SAVED_MYSTERIOUS_SHIP_QUEST_FILENAME);  
			if (!File.Exists(saveFilePath))
			{
				return false;
			}

			using (BinaryReader deserializer = new BinaryReader(File.Open(saveFilePath, FileMode.Open)))
			{
				int version = deserializer.ReadInt32();

				long lastAddQuestTime = deserializer.ReadInt64();
				mLastAddMysteriousQuestTime = DateTime.FromBinary(lastAddQuestTime);

				int numQuests = deserializer.ReadInt32();
				UnityEngine.Debug.Log("Load " + numQuests + " mysterious quest");
				for (int idx = 0; idx < numQuests; ++idx)
				{
					MysteriousShipQuest dailyQuest = null;

					if (version >= 49)
					{
						string questName = deserializer.ReadString();
						dailyQuest = MysteriousShipQuest.CreateFromDatabase(questName);

						byte[] bytes = deserializer.ReadBytes(16);
						Guid guid = new Guid(bytes);
						dailyQuest.ForceSetReferenceGuid(guid);

						long storeTime = deserializer.ReadInt64();
						dailyQuest.ExpiredTime = DateTime.FromBinary(storeTime);
					}
					else 
					{
						dailyQuest.RestoreData(deserializer, version);
					}

					mMysteriouShipQuests.Add(dailyQuest);
				}
			}

			return true;
		}

		/// <summary>
		/// Like UpdateDailyQuest. RemoveMysteriousShipQuest skips a quest whose mission is playing,
		/// so such an expired quest stays and is checked again on the next call.
		/// </summary>
		private void UpdateMysteriousShipQuest() {
			if (GalaxyController.Current == null) return;
			for (int i = mMysteriouShipQuests.Count - 1; i >= 0; i--) {
				if (DateTime.Now.CompareTo(mMysteriouShipQuests[i].ExpiredTime) > 0) {
					this.RemoveMysteriousShipQuest(mMysteriouShipQuests[i]);
				}
			}
		}

		/// <summary>
		/// Loads the mysterious table on first use. The fallback pick is drawn first and then
		/// replaced by the pick for the player's sector and this beacon.
		/// </summary>
		public string GetRandomMysteriousShipQuestName(Beacon beacon){
			if (mMysteriouShipTable == null) {
				UnityEngine.Debug.Log("Table is null");
				MysteriousQuestTableScriptableObject scriobject = Resources.Load("Mysterious/MysteriousQuestTable") as MysteriousQuestTableScriptableObject;
				if (scriobject != null) {
					mMysteriouShipTable = scriobject.Table;
				}
			}
			string questName = mMysteriouShipTable.RandomQuestFromFallbackQuests();
			if (mMysteriouShipTable != null) {
				UnityEngine.Debug.Log("GetRandomQuest");
				questName = mMysteriouShipTable.GetRandomQuest(Game.Current.CurrentPlayerProfile.Sector, beacon);
			} 

			UnityEngine.Debug.Log("Random Quest : " + questName);

			return questName;
		}

		/// <summary>
		/// Searches only the mysterious list and returns null when nothing matches.
		/// </summary>
		public MysteriousShipQuest FindMysteriousShipQuestByGuid(System.Guid questGuid){
			foreach (MysteriousShipQuest q in mMysteriouShipQuests){
				if (questGuid == q.ReferenceGuid){
					return q;
				}
			}
			return null;
		}


		/// <summary>
		/// Uses the same nearest-beacon search as the distress quests, then hands over to
		/// AddMysteriousShipQuest. Returns null when no beacon is found.
		/// </summary>
		public MysteriousShipQuest AddMysteriousShipQuestByRandom(int expireTimeAsMinutes, bool useBot, int specificIndex) {
			Debug.LogFormat("[MissionManager] Add Mysterious Ship Quest with expireTime: {0}", expireTimeAsMinutes);
			Debug.Log(string.Format("[MissionManager] Add Mysterious Quest in Galaxy: {0} {1}", GalaxyController.Current.Galaxy.sectorId, GalaxyController.Current.Galaxy.galaxyId));
			Beacon? mysteriousBeacon = GalaxyController.Current.Galaxy.FindNearestBeacon(Game.Current.CurrentPlayerProfile.CurrentBeacon, 200, true);
			if (mysteriousBeacon != null) {
				string questName = this.GetRandomMysteriousShipQuestName(mysteriousBeacon.Value);
				Debug.LogFormat("[MissionManager] Add Mysterious Quest at Beacon: {0} {1} type: {2} with quest: {3}", 
					mysteriousBeacon.Value.x, mysteriousBeacon.Value.y, mysteriousBeacon.Value.BeaconBlankPlanetGroup, questName);
				return AddMysteriousShipQuest(mysteriousBeacon.Value, questName, expireTimeAsMinutes, useBot, specificIndex);
			}

			return null;
		}

		/// <summary>
		/// Unlike a daily quest, no bookmark is created here. Instead a remote player token, or a
		/// bot token, is placed at the beacon and carries the quest's Guid and name.
		/// </summary>
		public MysteriousShipQuest AddMysteriousShipQuest(Beacon beacon, string questName, int expireTimeAsMinutes, bool useBot, int specificIndex) {
			MysteriousShipQuest mysteriousQuest = MysteriousShipQuest.CreateFromDatabase(questName);
			if (mysteriousQuest == null) {
				Debug.LogErrorFormat("[MissionManager] AddMysteriousShipQuest: Cannot find quest: {0}", questName);
				return null;
			}

			mysteriousQuest.ExpiredTime = DateTime.Now.AddMinutes(expireTimeAsMinutes);
			this.mMysteriouShipQuests.Add(mysteriousQuest);
			this.mLastAddMysteriousQuestTime = DateTime.Now;
			Debug.LogFormat("[MissionManager] AddMysteriousShipQuest: {0} with Expire Time: {1} quest will be expired at: {2}", questName, expireTimeAsMinutes, mysteriousQuest.ExpiredTime);
			// The quest is already in the list at this point, so it stays there even when no token
			// could be placed.
			if (!useBot) {
				this.AddRemoteTeam(beacon, specificIndex, mysteriousQuest.ReferenceGuid, questName);
				UnityEngine.Debug.LogFormat("[MissionManager] Add Remote team");
			} else {
				this.AddBotTeam(beacon, mysteriousQuest.ReferenceGuid, questName);
				UnityEngine.Debug.LogFormat("[MissionManager] Add Remote BOT team");
			}
			return mysteriousQuest;
		}

		/// <summary>
		/// Refuses, with only a log, to remove the quest whose mission is playing. Otherwise it
		/// removes one matching bookmark and the quest, leaving remote player tokens in place.
		/// </summary>
		public void RemoveMysteriousShipQuest(MysteriousShipQuest quest) {
			if (this.IsPlaying) {
				if (this.Mission.QuestReferenceGuid == quest.ReferenceGuid) {
					Debug.LogFormat("[MysteriousQuestManager] Cancel RemoveMysteriousShipQuest: Due to player is playing this quest");
					return;
				}
			}
			KeyList<int, BeaconBookmark> bookmarks = GalaxyController.Current.Galaxy.Bookmarks;
			for (int i = bookmarks.Count - 1; i >= 0; i--) {
				BeaconBookmark bookmark = bookmarks.ElementAt(i);
				if (bookmark.QuestGuid == quest.ReferenceGuid) {
					GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
					break;
				}
			}
			mMysteriouShipQuests.Remove(quest);
		}

		/// <summary>
		/// Removes every mysterious-ship quest except one whose mission is playing, together with
		/// its bookmark and its remote player tokens.
		/// </summary>
		public void RemoveAllMysteriousShipQuest() {
			UnityEngine.Debug.LogFormat("[MissionManager] RemoveAllMysteriousShipQuest... Begin");
			KeyList<int, BeaconBookmark> bookmarks = GalaxyController.Current.Galaxy.Bookmarks;
			// Walks backwards so RemoveAt at the end of each pass never shifts a quest still to be
			// visited.
			for (int i = mMysteriouShipQuests.Count - 1; i >= 0 ; --i) {
				if (this.IsPlaying){
					if (this.Mission.QuestReferenceGuid == mMysteriouShipQuests[i].ReferenceGuid) {
						Debug.LogFormat("[MissionManager] Cancel RemoveMysteriousShipQuest: Due to player is playing this quest");
						continue;
					}
				}
				for (int o = bookmarks.Count - 1; o >= 0; --o) {
					BeaconBookmark bookmark = bookmarks.ElementAt(o);
					if (bookmark.QuestGuid == mMysteriouShipQuests[i].ReferenceGuid) {
						GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
						UnityEngine.Debug.LogFormat("[MissionManager] Remove BeaconBookmark of mission: {0}", bookmark.MissionName);
						break;
					}
				}
				UnityEngine.Debug.LogFormat("[MissionManager] Remove all bookmarks belong to MysteriousShip Quest... done");
				// Only remote-user tokens whose quest Guid matches this quest are removed.
				for (int o = Game.Current.Tokens.Count - 1; o >= 0; --o) {
					GalaxyToken token = Game.Current.Tokens[o];
					if (token.TokenType == Settings.TOKEN_TYPE_REMOTE_USER) {
						GalaxyRemoteUserToken t = token as GalaxyRemoteUserToken;
						if (t.QuestGuid == mMysteriouShipQuests[i].ReferenceGuid) {
							Game.Current.RemoveRemotePlayerToken(t);
							if (t.RemoteTeam != null) {
								UnityEngine.Debug.LogFormat("[MissionManager] Remove RemoteUserToken: {0}", t.RemoteTeam.Username);
							}
						}
					}
				}
				UnityEngine.Debug.LogFormat("[MissionManager] Remove all RemoteUserToken belong to MysteriousShip Quest... done");
				this.mMysteriouShipQuests.RemoveAt(i);
				UnityEngine.Debug.LogFormat("[MissionManager] Remove MusteriousShip at index: {0}", i);
			}
			UnityEngine.Debug.LogFormat("[MissionManager] RemoveAllMysteriousShipQuest... End");
		}

		public MysteriousShipQuest GetFirstMysteriousShipQuest(){
			if (this.mMysteriouShipQuests.Count > 0) {
				return this.mMysteriouShipQuests[0];
			}

			return null;
		}



		/// <summary>
		/// Places a token for the cached remote user at specificIndex. An index with no user logs
		/// every available user and returns without placing anything.
		/// </summary>
		private void AddRemoteTeam(Beacon beacon, int specificIndex, Guid questGuid, string questName){
			string remoteUser = CacheRemoteTeamStorage.Instance.GetRemoteUserAt(specificIndex);

			if (string.IsNullOrEmpty(remoteUser)){
				Debug.LogFormat("[MissionManager] AddRemoteTeam - Cannot find RemoteTeam with specificIndex: {0}", specificIndex);

				Debug.Log("[MissionManager] query all RemoteUsers");
				for (int i = 0; i < CacheRemoteTeamStorage.Instance.GetNumberOfAvailableRemoteTeams(); i++){
					Debug.LogFormat("[MissionManager] RemoteUSer: {0}", CacheRemoteTeamStorage.Instance.GetRemoteUserAt(i));
				}
				return;
			}

			RemoteTeam remoteTeam = CacheRemoteTeamStorage.Instance.LoadRemoteTeam(remoteUser);
			if (remoteTeam != null) {
				// The token is placed only away from the player's current beacon and on a beacon
				// with no bookmark, so it does not overlap existing content.
				if (beacon != Game.Current.CurrentPlayerProfile.CurrentBeacon &&
					!GalaxyController.Current.Galaxy.HasBookmarked(beacon)) {
					Debug.LogFormat("[MissionManager] GalaxyController add RemoteUserToken at beacon {0},{1}", beacon.x, beacon.y);
					Game.Current.AddGalaxyRemoteUserToken(remoteTeam, questGuid, questName,
						Game.Current.CurrentPlayerProfile.Sector, Game.Current.CurrentPlayerProfile.Galaxy, beacon);	
				}
			}
			else {
				Debug.LogWarningFormat("[MissionManager] cannot load team for RemoteUser: {0}", remoteUser);
			}
		}

		/// <summary>
		/// Picks a random bot from the index range 0 up to, but not including, the available bot
		/// count, and places its token under the same beacon rules as AddRemoteTeam.
		/// </summary>
		private void AddBotTeam(Beacon beacon, System.Guid questGuid, string questName) {
			int index = UnityEngine.Random.Range(0, CacheRemoteTeamStorage.Instance.GetBotTeamAvailable());
			string remoteUser = CacheRemoteTeamStorage.Instance.GetBotAt(index);
			RemoteTeam remoteTeam = CacheRemoteTeamStorage.Instance.LoadBotTeam(remoteUser);
			if (remoteTeam != null && beacon != Game.Current.CurrentPlayerProfile.CurrentBeacon &&
				!GalaxyController.Current.Galaxy.HasBookmarked(beacon)) {
				Game.Current.AddGalaxyRemoteUserToken(remoteTeam, questGuid, questName,
				                                      Game.Current.CurrentPlayerProfile.Sector, Game.Current.CurrentPlayerProfile.Galaxy, beacon);	
			}
		}

		/// <summary>
		/// Read only when FetchNextQuest picks its following state.
		/// </summary>
		bool mIsInDebugMode;

		public void EnterDebugMode() {
			mIsInDebugMode = true;
		}

		public void ExitDebugMode() {
			mIsInDebugMode = false;
		}

		/// <summary>
		/// Reward module names are kept in player preferences per index, outside the quest save
		/// files.
		/// </summary>
		public string GetRewardModuleNameFromEnemy(int idx) {
			return PlayerPrefsWrapper.GetMissionManagerRewardFromEnemy(idx);
		}

		public void SetRewardModuleNameFromEnemy(int idx, string moduleName) {
			PlayerPrefsWrapper.SetMissionManagerRewardFromEnemy(idx, moduleName);
		}

		/// <summary>
		/// Values live in mGlobalVariableTable, which is saved and loaded together with the quests.
		/// defaultValue is returned for a name not yet set.
		/// </summary>
		public int GetGlobalIntVariable(string name, int defaultValue) {
			return this.mGlobalVariableTable.GetInt(name, defaultValue);
		}

		public void SetGlobalIntVariable(string name, int value) {
			this.mGlobalVariableTable.SetInt(name, value);
		}

		public List<string> GetAllVariableNames() {
			return this.mGlobalVariableTable.GetAllVariableNames();
		}

		public bool IsGlobalIntVariableExists(string name) {
			return this.mGlobalVariableTable.Exists(name);
		}
	}
}
