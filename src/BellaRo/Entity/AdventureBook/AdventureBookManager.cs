/*
 * Keeps the player's adventure book: three kinds of long-running entries (ancient locations,
 * treasures, bounty hunters) built from resource databases, a rotating set of daily tasks, and a
 * count per notification key. Initialize must run before Load, because Load restores per-user
 * files into the objects Initialize created and into the daily-task list and arena task objects it
 * allocates. Game code reports events through the discovery, capture, collection and
 * DailyTask_Report methods. Each one finds the matching entry and advances it. On completion it
 * raises a notification count, and for most daily tasks it also raises the tally that unlocks the
 * next tier. Update rolls the daily set over once its reset time passes. Save writes entries as
 * binary files and notifications as JSON under the current user's AdventureBook folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BellaRo.Entity.AdventureBook;
using BellaRo.Entity.AdventureBook.DailyTasks;
using BellaRo.Entity.AdventureBook.Data;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook {
	public class AdventureBookManager {
		/// <summary>
		/// Single shared instance, created by Instance on first access and kept for the rest of the
		/// run.
		/// </summary>
		private static AdventureBookManager mInstance;

		/// <summary>
		/// Each entry kind is held twice over the same objects. The list keeps database order, is
		/// exposed to callers and is reordered by the Sort methods. The dictionary gives lookup by
		/// key and drives load and save.
		/// </summary>
		private List<AncientLocation> mInternalAncientLocationList;
		private Dictionary<string, AncientLocation> mInternalAncientLocationDict;

		private List<Treasure> mInternalTreasureList;
		private Dictionary<string, Treasure> mInternalTreasureDict;
		
		private List<BountyHunter> mInternalBountyHunterList;
		private Dictionary<string, BountyHunter> mInternalBountyHunterDict;

		/// <summary>
		/// The current day's tasks in display order. Arena tasks added by a reset come before the
		/// tier tasks, and each later tier is appended when its threshold is reached.
		/// </summary>
		private List<BaseDailyTask> mDailyTasks;
		/// <summary>
		/// Local time at which Update rolls the daily set over. It starts at DateTime.MinValue, so
		/// without a saved value the first available Update resets at once.
		/// </summary>
		private DateTime mTimeToResetDailyTasks;
		private DateTime mPreviousServerTime;
		private bool mIsCheckingWithServerTime = false;
		private DailyTaskTierMatrix mDailyTaskTierMatrix;
		/// <summary>
		/// Tier reached today, starting at 0 for the first set and raised by AddNextTierMission.
		/// GetDailyTasksByStep produces tasks only for steps 0 to 2.
		/// </summary>
		private int mDailyTaskCurrentStep;
		private DistressSignalDailyTask mDistressSignalDailyTask;
		/// <summary>
		/// The arena tasks live in fields as well as in the list, so LoadDailyTasks can restore
		/// saved arena data into them and the lose-arena report can reach the win task directly.
		/// </summary>
		private ArenaVisitDailyTask mArenaVisitDailyTask;
		private ArenaWinDailyTask mArenaWinDailyTask;
		private VisitOtherUserDailyTask mVisitOtherUserDailyTask;

		/// <summary>
		/// Notification count per key, normally one of the NOTF_KEY constants. TotalNotifications
		/// is the sum of all values.
		/// </summary>
		private Dictionary<string, int> mNotifications;

		/// <summary>
		/// Number of completed non-arena daily tasks today. CheckDailyCompleteAndAddNextTierMission
		/// compares it against 4, 8 or 12.
		/// </summary>
		private int mCurrentCompleteTask=0;

		/// <summary>
		/// Set in Load from profile progress. While it is false, the next reset builds the fixed
		/// first-day task set and then sets it to true.
		/// </summary>
		private bool mStartFirstDailyQuest = false;
		/// <summary>
		/// Whether Update has already handled the arena tasks since Load. It is seeded from
		/// VisitedArena, so a player who had visited before Load is not given the tasks by Update.
		/// </summary>
		private bool mStartArenaDailyQuest = false;
		
		int _gemEarnAmount = 0;
		
		/// <summary>
		/// Callback from the latest GiveReward call, replaced on every call.
		/// </summary>
		Action<bool, string> OnGaveReward;
		
		/// <summary>
		/// _ResetQuest clears the two daily-task keys. The other three keys are raised when a
		/// bounty, treasure or location completes, and they persist across resets.
		/// </summary>
		public const string NOTF_KEY_DAILYTASK_ADDED = "notf_dailytask_added";
		public const string NOTF_KEY_DAILYTASK_NEW_CLAIM = "notf_dailytask_new_claim";
		public const string NOTF_KEY_BOUNTY_NEW_CLAIM = "notf_bounty_new_claim";
		public const string NOTF_KEY_TREASURE_NEW_CLAIM = "notf_treasure_new_claim";
		public const string NOTF_KEY_LOCATION_NEW_CLAIM = "notf_location_new_claim";
		
		private AdventureBookManager() {
			mInternalAncientLocationList = new List<AncientLocation>();
			mInternalAncientLocationDict = new Dictionary<string, AncientLocation>();
			
			mInternalTreasureList = new List<Treasure>();
			mInternalTreasureDict = new Dictionary<string, Treasure>();
			
			mInternalBountyHunterList = new List<BountyHunter>();
			mInternalBountyHunterDict = new Dictionary<string, BountyHunter>();

			mNotifications = new Dictionary<string, int>();
		}
		
		public static AdventureBookManager Instance {
			get {
				if (mInstance == null) {
					mInstance = new AdventureBookManager();
				}
				return mInstance;
			}
		}

		/// <summary>
		/// Raised after AddNextTierMission appends a new tier of tasks.
		/// </summary>
		public event Action OnDailyTasksUpdated;
		
		
		/// <summary>
		/// Root folder of this user's saved book data; every save path below is built from it.
		/// </summary>
		private string GetUserDataSaveAdventureBookDirectoryPath() {
			string dir = FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);
			dir = Path.Combine(dir, "AdventureBook");
			return dir;
		}
		
		private string GetUserDataSaveDirectoryAncientLocation() {
			return Path.Combine(GetUserDataSaveAdventureBookDirectoryPath(), "AncientLocations");
		}
		
		/// <summary>
		/// One file per location key. For example, key K maps to
		/// AdventureBook/AncientLocations/K.dat.
		/// </summary>
		private string GetUserDataSaveFileAncientLocation(string locationKey) {
			return Path.Combine(GetUserDataSaveDirectoryAncientLocation(), string.Format("{0}.dat", locationKey));	
		}
		
		private string GetUserDataSaveDirectoryTreasure() {
			return Path.Combine(GetUserDataSaveAdventureBookDirectoryPath(), "Treasures");
		}
		
		private string GetUserDataSaveFileTreasure(string treasureKey) {
			return Path.Combine(GetUserDataSaveDirectoryTreasure(), string.Format("{0}.dat", treasureKey));	
		}
		
		private string GetUserDataSaveDirectoryBountyHunter() {
			return Path.Combine(GetUserDataSaveAdventureBookDirectoryPath(), "BountyHunters");
		}
		
		private string GetUserDataSaveFileBountyHunter(string bountyHunterKey) {
			return Path.Combine(GetUserDataSaveDirectoryBountyHunter(), string.Format("{0}.dat", bountyHunterKey));	
		}

		/// <summary>
		/// All daily tasks share one file instead of one file per task.
		/// </summary>
		private string GetUserDataSaveFileDailyTasks () {
			return Path.Combine(GetUserDataSaveAdventureBookDirectoryPath(),"DailyTasks.dat");
		}
		
		
		private string GetUserDataSaveFileNotification() {
			return Path.Combine(GetUserDataSaveAdventureBookDirectoryPath(), "Notifications.dat");
		}

		
		// Initialize
		// ******************************************************************************
		
		/// <summary>
		/// Initializes database and current data
		/// </summary>
		public void Initialize() {

			// Each collection is rebuilt from its resource database, then the daily-task state is
			// reset to an empty list with a fresh tier matrix.
			InitializeAncientLocations();
			InitializeTeasures();
			InitializeBountyHunter();

			InitialDialyTasks();
		}
		
		private void InitializeAncientLocations() {
			// If the database asset can't be loaded, the existing list and dictionary are left as
			// they are instead of being cleared.
			AncientLocationScriptableObject database = AncientLocationScriptableObject.LoadFromResouresFolder();
			if (database != null) {
				mInternalAncientLocationList.Clear();
				mInternalAncientLocationDict.Clear();

				for (int i = 0; i < database.Locations.Count; i++) {
					AncientLocationData locData = database.Locations[i];
					AncientLocation location = AncientLocation.CreateFromAncientLocationData(locData);
					mInternalAncientLocationList.Add(location);
					// The indexer overwrites on a repeated key. A duplicate key therefore leaves
					// two objects in the list but only the later one in the dictionary, which is
					// the one load, save and key lookups see.
					mInternalAncientLocationDict[location.Key] = location;	
				}
			}
		}
		
		private void InitializeTeasures() {
			TreasureScriptableObject database = TreasureScriptableObject.LoadFromResouresFolder();
			if (database != null) {
				mInternalTreasureList.Clear();
				mInternalTreasureDict.Clear();
				
				for (int i = 0; i < database.Treasures.Count; i++) {
					TreasureData data = database.Treasures[i];
					
					Treasure treasure = Treasure.CreateFromTreasureData(data);
					mInternalTreasureList.Add(treasure);
					mInternalTreasureDict[treasure.Key] = treasure;
				}
			}	
		}
		
		private void InitializeBountyHunter() {
			BountyHunterScriptableObject database = BountyHunterScriptableObject.LoadFromResouresFolder();
			if (database != null) {
				mInternalBountyHunterList.Clear();
				mInternalBountyHunterDict.Clear();
				
				for (int i = 0; i < database.Bounties.Count; i++) {
					BountyHunterData data = database.Bounties[i];
					
					BountyHunter hunter = BountyHunter.CreateFromBountyHunterData(data);
					mInternalBountyHunterList.Add(hunter);
					mInternalBountyHunterDict[hunter.Key] = hunter;
				}
			}	
		}

		private void InitialDialyTasks () {
			mTimeToResetDailyTasks = DateTime.MinValue;
			mDailyTasks = new List<BaseDailyTask>(15);
			// The DefaultMatrix supplies the per-tier settings for every task type. Its entries
			// drive both the random selection and the first-day selection.
			mDailyTaskTierMatrix = DailyTaskTierMatrixScriptableObject.LoadFromResourcesFolder().DefaultMatrix;
			mDailyTaskCurrentStep = 0;

			AdventureBookReward _reward = new AdventureBookReward();
			_reward = new AdventureBookReward();
			_reward.RewardType = 2;
			_reward.Amount = 1;
			// Arena tasks are created up front so LoadDailyTasks has objects to restore saved
			// state into. Both use reward type 2, with amounts 1 and 2. AddArenaDailyQuest later
			// replaces them with new objects of the same shape.
			mArenaVisitDailyTask = new ArenaVisitDailyTask(1,_reward);
			_reward = new AdventureBookReward();
			_reward.RewardType = 2;
			_reward.Amount = 2;
			mArenaWinDailyTask = new ArenaWinDailyTask(1, _reward);

			mCurrentCompleteTask=0;
		}
		

		/// <summary>
		/// Must follow Initialize. Each loader walks the dictionaries Initialize filled, and
		/// LoadDailyTasks clears and refills the list Initialize allocated.
		/// </summary>
		public void Load() {
			LoadUserDataAncientLocations();
			LoadUserDataTreasures();
			LoadUserDataBountyHunter();
			LoadDailyTasks();
			LoadOnlyNotifications();

			// The threshold works out as 0.25 * 20 + 0.25 = 5.25. A profile below it gets the
			// fixed first-day task set at the next reset.
			mStartFirstDailyQuest = Game.Current.CurrentPlayerProfile.OverallProgress >= 0.25f * 20 + 0.25f;
			mStartArenaDailyQuest = Game.Current.CurrentPlayerProfile.VisitedArena; 
        }
        
		/// <summary>
		/// SaveUserDataAncientLocations runs first and creates its folder, which also creates the
		/// AdventureBook folder. The daily-task and notification writers open files there without
		/// creating it.
		/// </summary>
		public void Save() {
			SaveUserDataAncientLocations();
			SaveUserDataTreasures();
			SaveUserDataBountyHunter();
			SaveDailyTasks();
			SaveOnlyNotifications();
		}

		/// <summary>
		/// Does nothing unless the daily quest feature is available. Otherwise, on each call it
		/// decides whether a reset is due, adds the arena tasks once if the player has now visited
		/// the arena, resets if due, and then ticks every task.
		/// </summary>
		public void Update(float deltaTime) {

			if (Game.Current.IsAdventureBookDailyQuestAvailable()) {

				bool _states = false;
				var _timeDiff = DailyTask_GetCommonTimeLeft();
				// DailyTask_GetCommonTimeLeft clamps the time left at zero, so zero means the
				// reset moment has passed.
				if (_timeDiff.TotalSeconds <= 0) {
					_states = true;
				}
				else if (_timeDiff.TotalDays > 1.5) {
					Debug.Log ("Something wrong in Time settings of Daily Tasks");
					_states = true;
				}
				// The arena tasks are added once, the first time VisitedArena turns true after
				// Load, unless they are already in the list. They are saved immediately, so a
				// restart keeps them.
				if (Game.Current.CurrentPlayerProfile.VisitedArena && !mStartArenaDailyQuest) {
					// The Contains check compares object identity with the current arena field,
					// which is true when a load or a reset this session already put that object in
					// the list. This stops a second pair from being appended.
					if (!mDailyTasks.Contains(mArenaVisitDailyTask)) {
						AddArenaDailyQuest(true);
					}

					// Set even when the tasks were already present, so this block runs at most
					// once per Load.
					mStartArenaDailyQuest = true;

					Debug.Log ("Arena Daily Task End");
				}
				
				// Game.Current and GalaxyController.Current are tested through their bool
				// conversion. While either is missing, the reset is put off to a later Update,
				// since _ResetQuest reads the profile and arena state.
				if (_states && Game.Current && GalaxyController.Current) {
					_ResetQuest ();
				}

				// Tasks tick after any reset, so newly created tasks also receive this call's
				// deltaTime.
				for (int i = 0; i < mDailyTasks.Count; i++) {
					mDailyTasks[i].Update(deltaTime);
				}
			}
		}

		/// <summary>
		/// Rebuilds the daily set. It moves the next reset to the coming local midnight and clears
		/// the list, tier step and completion tally. It adds arena tasks if a round is available
		/// now, appends the tier-0 tasks, drops stale daily notifications and saves once.
		/// </summary>
		void _ResetQuest () {
			Debug.Log("RESET QUEST");

			// Example: a reset at 15:30 sets the next one to 00:00 of the following day, so the
			// set lasts until local midnight.
			mTimeToResetDailyTasks = DateTime.Today.AddDays(1).Date;

			mDailyTasks.Clear();
			mDailyTaskCurrentStep = 0;
			mCurrentCompleteTask =0;

			List<BaseDailyTask> mListOfFirstDailyTask;
			// The fixed first-day set is used only once per run, and only for a profile that was
			// below the progress threshold at Load.
			if (mStartFirstDailyQuest) {
				mListOfFirstDailyTask = GetDailyTasksByStep(0);
			} else {
				mListOfFirstDailyTask = GetFirstDailyTasksByStep(0);
				mStartFirstDailyQuest = true;
			}
			
			bool _addArena = false;
			if (Game.Current.CurrentPlayerProfile.VisitedArena) {

				// Only players who have visited the arena get the arena evaluation refreshed, but
				// every player is checked for round availability.
				ArenaManager.Instance.EvaluateSelf();
			}
			_addArena = ArenaManager.Instance.IsArenaRoundAvailableNow();
			if (_addArena) {
				// Called without its own save, since the single SaveDailyTasks at the end covers
				// it.
				AddArenaDailyQuest(false);
			}

			// Tier tasks are appended after any arena tasks, so the arena pair appears first in
			// the list.
			mDailyTasks.AddRange (mListOfFirstDailyTask);

			// Keys are copied to an array first, because ClearNotificationByKey removes dictionary
			// entries and removing during enumeration would throw.
			var array = this.GetAllNotificationKeys();
			for (int i = 0; i < array.Length; i++) {
				if (array[i] == NOTF_KEY_DAILYTASK_NEW_CLAIM || array[i] == NOTF_KEY_DAILYTASK_ADDED) {
					// Only the two daily-task keys are cleared; bounty, treasure and location
					// counts carry over the reset.
					ClearNotificationByKey(array[i]);
				}
			}

			SaveDailyTasks ();


		}
		
		/// <summary>
		/// Applies a reward to the profile, the cargo or the ship store and reports back through
		/// the callback before returning. A reward type that matches no branch returns without
		/// calling the callback, and the ship type throws.
		/// </summary>
		public void GiveReward(AdventureBookReward reward, Action<bool, string> callback) {
			OnGaveReward = callback;
			
			if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GEM) {
				// The gem amount is remembered in _gemEarnAmount, while the callback message is
				// the same for every amount.
				_gemEarnAmount = reward.Amount;
				Game.Current.CurrentPlayerProfile.EarnGem(reward.Amount);
				OnGaveReward(true, string.Format("Gave {0}", "Catmium"));
			}
			else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GOLD) {
				Game.Current.CurrentPlayerProfile.EarnGold(reward.Amount);
				OnGaveReward(true, "Gave gold");
			}
			else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_SHIP) {
				throw new NotImplementedException("Give reward as Ship did not implement");
			}
			else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE) {
				// The reward module database is loaded on first need, but the item lookup itself
				// goes through ModuleItemDB's cached set.
				if (!RewardModuleItemDatabase.GetInstance().IsLoaded) {
					RewardModuleItemDatabase.GetInstance().Load();
				}

				ModuleItem item = ModuleItemDB.CachedAllModuleItemsDB.QueryByName(reward.ModuleOrShipName);
				if (item == null) {
					Debug.LogError("AdventureBookManager: Cannot found Reward item: " + reward.ModuleOrShipName);
				}

				// Going over the cargo limit is allowed only for this single AddItem. A full cargo
				// still takes the reward, and later additions follow the normal limit.
				Game.Current.Team.Ship.Cargo.IsAllowExceedItems = true;
				Game.Current.Team.Ship.Cargo.AddItem(item);
				Game.Current.Team.Ship.Cargo.IsAllowExceedItems = false;
				OnGaveReward(true, "Gave Module");
			}
			else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_BLUEPRINT) {
				string shipName = reward.ModuleOrShipName;
				Debug.Log("[BluePrint] - UnLock Store Ship By ID : " + shipName);
				// Blueprint rewards unlock a store ship by the name held in ModuleOrShipName.
				ShipStore.Current.UnLockStoreShipByName(shipName);
				OnGaveReward(true, "Gave BluePrint");
			}
		}

		
		// Common Minizine Progress
		// ******************************************************************************

		/// <summary>
		/// Gets all keys from ancient, bounty and treasure
		/// </summary>
		/// <returns>An Array</returns>
		public string[] GetAllKeys() {
			// Keys come in the order ancient locations, bounties, treasures. A key used by two
			// kinds appears twice.
			List<string> keyList = new List<string>();
			foreach (KeyValuePair<string, AncientLocation> kvp in mInternalAncientLocationDict) {
				keyList.Add(kvp.Key);
			}
			foreach (KeyValuePair<string, BountyHunter> kvp in mInternalBountyHunterDict) {
				keyList.Add(kvp.Key);
			}
			foreach (KeyValuePair<string, Treasure> kvp in mInternalTreasureDict) {
				keyList.Add(kvp.Key);
			}
			return keyList.ToArray();
		}
		
		/// <summary>
		/// Checks whether the specified key is in the database as Ancient, Bounty or Treasure
		/// </summary>
		/// <param name="key">Key.</param>
		public bool HasKey(string key) {
			// Returns true for the first kind that holds the key, checked in the order ancient,
			// bounty, treasure.
			if (mInternalAncientLocationDict != null && mInternalAncientLocationDict.ContainsKey(key)) {
				return true;
			}
			if (mInternalBountyHunterDict != null && mInternalBountyHunterDict.ContainsKey(key)) {
				return true;
			}
			if (mInternalTreasureDict != null && mInternalTreasureDict.ContainsKey(key)) {
				return true;
			}
			return false;
		}
		
		
		// Treasure
		// ******************************************************************************
		
		private void LoadUserDataTreasures () {
			// Entries without a file keep the state they were created with from the database. Each
			// file begins with the Int32 that save writes first. RestoreData receives it as the
			// version id, with the reader positioned just after it.
			foreach (KeyValuePair<string, Treasure> kvp in mInternalTreasureDict) {
				string key = kvp.Key;
				Treasure treasure = kvp.Value;
				
				string fileName = GetUserDataSaveFileTreasure(key);
				if (File.Exists(fileName)) {
					using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open))) {
						int id = reader.ReadInt32();
						treasure.RestoreData(reader, id);
					}
				}
			}
		}
		
		private void SaveUserDataTreasures() {
			string directoryTreasure = GetUserDataSaveDirectoryTreasure();
			if (!Directory.Exists(directoryTreasure)) {
				Directory.CreateDirectory(directoryTreasure);
			}
			
			foreach (KeyValuePair<string, Treasure> kvp in mInternalTreasureDict) {
				string key= kvp.Key;
				Treasure treasure = kvp.Value;
				
				string fileName = GetUserDataSaveFileTreasure(key);
				// FileMode.Create truncates an existing file, so each save fully replaces the
				// entry's file. The leading Int32 74 is the id that the loaders read back.
				using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create))) {
					writer.Write(74);
					
					treasure.WriteData(writer);
				}
			}
		}
		
		
		/// <summary>
		/// Returns false only for an unknown key. The claim notification rises on every call after
		/// which the treasure reports itself completed.
		/// </summary>
		public bool Treasure_CollectPieceOfTreasure(string treasureKey) {
			if (mInternalTreasureDict.ContainsKey(treasureKey)) {
				Treasure treasure = mInternalTreasureDict[treasureKey];

				treasure.IncreaseCollectedPeices();
				if (treasure.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_TREASURE_NEW_CLAIM, 1, NotificationUpdateType.Increment);
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Attempts to get a Treasure based on its key
		/// </summary>
		/// <returns><c>true</c>, a Treasure was found, <c>false</c> otherwise.</returns>
		/// <param name="treasureKey">Treasure key.</param>
		/// <param name="treasure">Treasure.</param>
		public bool Treasure_TryGetTreasureByKey(string treasureKey, out Treasure treasure) {
			if (mInternalTreasureDict.ContainsKey(treasureKey)) {
				treasure = mInternalTreasureDict[treasureKey];
				return true;
			}
			treasure = null;
			return false;	
		}
		
		public int Treasure_GetNumberOfTotalTreasures() {
			return mInternalTreasureList.Count;
		}
		
		/// <summary>
		/// Indexes follow the list, whose order SortTreasureList can change. An out-of-range index
		/// returns null.
		/// </summary>
		public Treasure Treasure_GetTreasureAtIndex(int index) {
			if (index >= 0 && index < mInternalTreasureList.Count) {
				return mInternalTreasureList[index];
			}
			return null;
		}
		
		/// <summary>
		/// Returns the internal list itself, so changes made by the caller affect the manager.
		/// </summary>
		public List<Treasure> GetTreasureList() {
			return mInternalTreasureList;
		}

		/// <summary>
		/// Forces a treasure into a given progress state. Unknown keys and any other
		/// MissionProgress value are ignored. Claimed fills the pieces and then claims. Finished
		/// clears the claim and fills the pieces. Not_finish clears the claim and sets the pieces
		/// to missionRequire.
		/// </summary>
		public void SetTreasureMission (string key, AdventureBookBackupManager.MissionProgress missionProgress, int missionRequire) {
			if (!mInternalTreasureDict.ContainsKey(key)) {
				return;
			}
			Treasure _treasure = mInternalTreasureDict[key];
			if (missionProgress ==AdventureBookBackupManager.MissionProgress.Claimed) {
				
				Debug.Log ("Treasure " + key + " "  + _treasure.Name + " set to claimed");

				_treasure.SetCollectedPeicesToMax ();
				_treasure.Claim ();

			}
			else if (missionProgress == AdventureBookBackupManager.MissionProgress.Finished) {
				Debug.Log ("Treasure " + key + " " + _treasure.Name + " set to finish");

				_treasure.ResetClaim();
				_treasure.SetCollectedPeicesToMax ();
			}
			else if (missionProgress == AdventureBookBackupManager.MissionProgress.Not_finish) {
				Debug.Log ("Treasure " + key + " " + _treasure.Name + " set to not finish");

				_treasure.ResetClaim ();
				_treasure.SetCollectedPeices (missionRequire);
			}
		}

		/// <summary>
		/// Returns -1 when the treasure is not in the list. Indexes shift after sorting.
		/// </summary>
		public int GetTreasureMissionIndex (Treasure mission) {
			return mInternalTreasureList.IndexOf(mission);
		}
		
		/// <summary>
		/// Returns a copy of the keys in dictionary order; later dictionary changes don't reach the
		/// returned array.
		/// </summary>
		public string[] GetTreasureMissionKeys() {
			string[] _list = new string[mInternalTreasureDict.Keys.Count];
			mInternalTreasureDict.Keys.CopyTo(_list,0);
			return _list;
		}
		
		
		// Ancient Location Missions
		// ******************************************************************************
		
		private void LoadUserDataAncientLocations () {
			// Same per-key file layout and restore rule as the treasure loader.
			foreach (KeyValuePair<string, AncientLocation> kvp in mInternalAncientLocationDict) {
				string key = kvp.Key;
				AncientLocation obj = kvp.Value;
				
				string fileName = GetUserDataSaveFileAncientLocation(key);
				if (File.Exists(fileName)) {
					using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open))) {
						int id = reader.ReadInt32();
						obj.RestoreData(reader, id);
					}
				}
			}
		}
		
		private void SaveUserDataAncientLocations() {
			string directoryAncientLocation = GetUserDataSaveDirectoryAncientLocation();
			if (!Directory.Exists(directoryAncientLocation)) {
				Directory.CreateDirectory(directoryAncientLocation);
			}
			
			foreach (KeyValuePair<string, AncientLocation> kvp in mInternalAncientLocationDict) {
				string key= kvp.Key;
				AncientLocation location = kvp.Value;
				
				string fileName = GetUserDataSaveFileAncientLocation(key);
				using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create))) {
					writer.Write(74);
					
					location.WriteData(writer);
				}
			}
		}

		/// <summary>
		/// Returns true only when the key exists and MarkAsDiscovered accepts the planet. The
		/// notification rises only on such a call that leaves the location completed.
		/// </summary>
		public bool AncientLocation_MarkPlanetAsDiscovered(string locationKey, int sectorID,int galaxyID, Beacon beacon) {
			if (mInternalAncientLocationDict.ContainsKey(locationKey)) {
				AncientLocation location = mInternalAncientLocationDict[locationKey];
				if (location.MarkAsDiscovered(sectorID, galaxyID, beacon)) {

					if (location.IsCompleted()) {
						UpdateNotificationNumberByKey(NOTF_KEY_LOCATION_NEW_CLAIM, 1, NotificationUpdateType.Increment);
					}
					return true;
				}
			}
			return false;
		}
		
		public bool AncientLocation_TryGetLocationByKey(string key, out AncientLocation location) {
			if (mInternalAncientLocationDict.ContainsKey(key)) {
				location = mInternalAncientLocationDict[key];
				return true;
			}
			location = null;
			return false;
		}
		
		/// <summary>
		/// Returns the first location, in dictionary enumeration order, that holds the planet, or
		/// null when none does.
		/// </summary>
		public AncientLocation AncientLocation_TryGetAncientLocationByBeacon(int sectorID, int galaxyID, Beacon beacon) {
			AncientLocation returnLocation = null;
			foreach (KeyValuePair<string, AncientLocation> kvp in mInternalAncientLocationDict) {
				AncientLocation location = kvp.Value;
				if (location.HasLocationInPlanet(sectorID, galaxyID, beacon)) {
					returnLocation = location;
					break;
				}
			}
			return returnLocation;
		}
		
		public AncientLocation AncientLocation_GetLocationAtIndex(int index) {
			if (index >= 0 && index < mInternalAncientLocationList.Count) {
				return mInternalAncientLocationList[index];
			}
			return null;
		}
		
		public int AncientLocation_GetNumberOfTotalAncientLocations() {
			// Counts the dictionary, so a key repeated in the database counts once, while
			// AncientLocation_GetLocationAtIndex ranges over the list.
			return mInternalAncientLocationDict.Count;
		}

		public List<AncientLocation> GetAncientLocationList() {
			return mInternalAncientLocationList;
		}

		/// <summary>
		/// Same state forcing as SetTreasureMission, applied to discovered planets.
		/// </summary>
		public void SetAncientLocationMission (string key, AdventureBookBackupManager.MissionProgress missionProgress, int missionRequire) {
			if (!mInternalAncientLocationDict.ContainsKey(key)) {
				return;
			}
			AncientLocation _ancientLocation = mInternalAncientLocationDict[key];
			if (missionProgress ==AdventureBookBackupManager.MissionProgress.Claimed) {
				
				Debug.Log ("Ancient " + key + " "  + _ancientLocation.Name + " set to claimed");

				_ancientLocation.SetDiscoveredPlanetsToMax ();
				_ancientLocation.Claim ();

			}
			else if (missionProgress == AdventureBookBackupManager.MissionProgress.Finished) {
				Debug.Log ("Ancient " + key + " " + _ancientLocation.Name + " set to finish");

				_ancientLocation.ResetClaim();
				_ancientLocation.SetDiscoveredPlanetsToMax ();
			}
			else if (missionProgress == AdventureBookBackupManager.MissionProgress.Not_finish) {
				Debug.Log ("Ancient " + key + " " + _ancientLocation.Name + " set to not finish");

				_ancientLocation.ResetClaim ();
				_ancientLocation.SetDiscoveredPlanet(missionRequire);
			}
		}

		public int GetAncientMissionIndex (AncientLocation mission) {
			return mInternalAncientLocationList.IndexOf (mission);
		}
		
		public string[] GetAllAncientLocationKeys() {
			string[] _list = new string[mInternalAncientLocationDict.Keys.Count];
			mInternalAncientLocationDict.Keys.CopyTo(_list,0);
			return _list;
		}

		// Bounty Hunter Missions
		// ******************************************************************************

		private void LoadUserDataBountyHunter () {
			foreach (KeyValuePair<string, BountyHunter> kvp in mInternalBountyHunterDict) {
				string key = kvp.Key;
				BountyHunter bounty = kvp.Value;
				
				string fileName = GetUserDataSaveFileBountyHunter(key);
				if (File.Exists(fileName)) {
					using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open))) {
						// Same layout as the treasure files: the id first, then whatever
						// RestoreData reads.
						int id = reader.ReadInt32();
						bounty.RestoreData(reader, id);
					}
				}
			}
		}
		
		private void SaveUserDataBountyHunter() {
			string directoryBountyHunter = GetUserDataSaveDirectoryBountyHunter();
			if (!Directory.Exists(directoryBountyHunter)) {
				Directory.CreateDirectory(directoryBountyHunter);
			}
			
			foreach (KeyValuePair<string, BountyHunter> kvp in mInternalBountyHunterDict) {
				string key= kvp.Key;
				BountyHunter bounty = kvp.Value;
				
				string fileName = GetUserDataSaveFileBountyHunter(key);
				using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create))) {
					writer.Write(74);
					
					bounty.WriteData(writer);
				}
			}
		}
		
		/// <summary>
		/// Each call adds one capture and returns false only for an unknown key. The claim
		/// notification rises on each call that leaves the bounty completed.
		/// </summary>
		public bool BountyHunter_Capture(string bountyHunterKey) {
			if (mInternalBountyHunterDict.ContainsKey(bountyHunterKey)) {
				BountyHunter bounty = mInternalBountyHunterDict[bountyHunterKey];

				bounty.IncreaseNumberOfCaptures();

				if (bounty.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_BOUNTY_NEW_CLAIM, 1, NotificationUpdateType.Increment);
				}
				return true;
			}
			return false;
		}
		
		public int BountyHunter_GetNumberOfTotalBountyHunters() {
			return mInternalBountyHunterList.Count;
		}
		
		public BountyHunter BountyHunter_GetBountyHunterAtIndex(int index) {
			if (index >= 0 && index < mInternalBountyHunterList.Count) {
				return mInternalBountyHunterList[index];
			}
			return null;
		}
		
		public bool BountyHunter_TryGetBountyHunterByKey(string bountyHunterKey, out BountyHunter bountyHunter) {
			if (mInternalBountyHunterDict.ContainsKey(bountyHunterKey)) {
				bountyHunter = mInternalBountyHunterDict[bountyHunterKey];
				return true;
			}
			bountyHunter = null;
			return false;	
		}

		public List<BountyHunter> GetBountyHunterList() {
			return mInternalBountyHunterList;
		}

		/// <summary>
		/// Same state forcing as SetTreasureMission, applied to capture counts.
		/// </summary>
		public void SetBountyMission (string key, AdventureBookBackupManager.MissionProgress missionProgress, int missionRequire) {
			if (!mInternalBountyHunterDict.ContainsKey(key)) {
				return;
			}
			BountyHunter _bounty = mInternalBountyHunterDict [key];
			if (missionProgress ==AdventureBookBackupManager.MissionProgress.Claimed) {
				
				Debug.Log ("Bounty " + key + " "  + _bounty.Name + " set to claimed");
				_bounty.SetNumberOfCapturesToMax ();
				_bounty.Claim ();
			}
			else if (missionProgress == AdventureBookBackupManager.MissionProgress.Finished) {
				
				Debug.Log ("Bounty " + key + " "  + _bounty.Name + " set to finish");
				_bounty.ResetClaim();
				_bounty.SetNumberOfCapturesToMax ();
			}
			else if (missionProgress == AdventureBookBackupManager.MissionProgress.Not_finish) {
				Debug.Log ("Bounty " + key + " "  + _bounty.Name + " set to not finish");
				_bounty.ResetClaim ();
				_bounty.SetNumberOfCaptures(missionRequire);
			}
		}

		public int GetBountyMissionIndex (BountyHunter mission) {
			return mInternalBountyHunterList.IndexOf (mission);
		}
		
		public string[] GetAllBountyMissionKeys() {
			string[] _list = new string[mInternalBountyHunterDict.Keys.Count];
			mInternalBountyHunterDict.Keys.CopyTo(_list,0);
			return _list;
		}

		//Daily Tasks
        // ******************************************************************************
		public void LoadDailyTasks() {
			// The file holds, in order: an Int32 id, an Int64 reset time from DateTime.ToBinary,
			// an Int32 tier step and an Int32 task count. Each task then has a type byte and its
			// data, and the file ends with an Int64 previous server time. A missing file leaves
			// the list empty and keeps the reset time already in memory.
			Debug.Log ("Load Daily task");
			string fileDailyTaks = string.Empty;
			fileDailyTaks = GetUserDataSaveFileDailyTasks();
			// Clearing first means no tasks from an earlier Load survive. This relies on
			// InitialDialyTasks having allocated the list.
			mDailyTasks.Clear ();

			if (File.Exists(fileDailyTaks)) {
				using (BinaryReader reader = new BinaryReader(File.Open(fileDailyTaks, FileMode.Open))) {
					int version = reader.ReadInt32();
					long value = reader.ReadInt64();
					mTimeToResetDailyTasks = DateTime.FromBinary (value);
					mDailyTaskCurrentStep = reader.ReadInt32();
					int dailyTaskSize = reader.ReadInt32();
					for (int i = 0; i< dailyTaskSize; i++) {
						byte taskType = reader.ReadByte();
						AdventureBookDailyTaskTypeEnum type = BaseDailyTask.ByteToTaskType(taskType);
						
						// Distress signal and visit-other entries carry only their type byte in
						// the file. Skipping them keeps the reader aligned, and such tasks are
						// left out of the loaded list.
						if(type == AdventureBookDailyTaskTypeEnum.DistressSignal) {
							continue;
						}
						else if(type == AdventureBookDailyTaskTypeEnum.VisitOther) {
							continue;
						}
						
						// Saved arena data is restored into the existing field objects, so the
						// list and the fields share one instance.
						if (type == AdventureBookDailyTaskTypeEnum.ArenaVisit) {
							mArenaVisitDailyTask.RestoreData(reader, version);
							mDailyTasks.Add(mArenaVisitDailyTask);
							continue;
						}

						if (type == AdventureBookDailyTaskTypeEnum.ArenaWin) {
							mArenaWinDailyTask.RestoreData(reader, version);
							mDailyTasks.Add(mArenaWinDailyTask);
							continue;
						}

						if (type == AdventureBookDailyTaskTypeEnum.SupportDeveloper) { //Not use anymore. Deprecated
							continue;
						}

						// Any other type is built fresh by BaseDailyTask and reads its own data
						// from the current position.
						var task = BaseDailyTask.CreateDailyTaskByType (type);

						task.RestoreData (reader, version);
						mDailyTasks.Add (task);
					}


					Int64 previousSavedServerTime = reader.ReadInt64();
					mPreviousServerTime = DateTime.FromBinary (previousSavedServerTime);
				}
				// The completion tally is not saved, so it is recounted from the restored tasks.
				CountDailyMissionComplete ();
			}
		}

		/// <summary>
		/// Creates new visit and win arena tasks, points the fields at them and appends both to
		/// today's list with progress reset. Pass false when the caller saves the list itself
		/// afterwards.
		/// </summary>
		public void AddArenaDailyQuest(bool _withSave = true) {

			Debug.Log("Add Arena Daily Task");

			//Remove Old Arena Quests
			mArenaVisitDailyTask = null;
			mArenaWinDailyTask = null;

			//Create Arena Quests
			AdventureBookReward _reward = new AdventureBookReward();
			_reward.RewardType = 2;
			_reward.Amount = 1;
			mArenaVisitDailyTask = new ArenaVisitDailyTask(1,_reward);
			_reward = new AdventureBookReward();
			_reward.RewardType = 2;
			_reward.Amount = 2;
			mArenaWinDailyTask = new ArenaWinDailyTask(1, _reward);

			mDailyTasks.Add(mArenaVisitDailyTask);
			mDailyTasks.Add(mArenaWinDailyTask);
			
			mArenaVisitDailyTask.Reset();
			mArenaWinDailyTask.Reset();

			if (_withSave) {
				SaveDailyTasks ();
			}
		}
		
		/// <summary>
		/// Writes the layout that LoadDailyTasks reads, starting with the id 74. File.Open does not
		/// create the AdventureBook folder, so the folder must already exist.
		/// </summary>
		public void SaveDailyTasks () {
			Debug.Log ("Save Daily Task");
			string fileDailyTaks = string.Empty; 
			fileDailyTaks = GetUserDataSaveFileDailyTasks();
			using (BinaryWriter writer = new BinaryWriter(File.Open(fileDailyTaks, FileMode.Create))) {
				writer.Write(74);
				Int64 _value = mTimeToResetDailyTasks.ToBinary();
				writer.Write (_value);
				writer.Write (mDailyTaskCurrentStep);
				writer.Write(mDailyTasks.Count);

				for (int i = 0; i < mDailyTasks.Count; i++) {
					writer.Write(BaseDailyTask.TaskTypeToByte(mDailyTasks[i].TaskType));
					
					//Distress Signal and Visit Other tasks store only their type
					if (mDailyTasks[i].TaskType == AdventureBookDailyTaskTypeEnum.DistressSignal ||
						mDailyTasks[i].TaskType == AdventureBookDailyTaskTypeEnum.VisitOther) {
						continue;
					}
					// Each task writes its own data after its type byte, and the loader relies on
					// the same task class reading it back.
					mDailyTasks[i].WriteData(writer);
				}
				// Written last, so the loader finds it right after the task entries.
				Int64 _previousSavedServerTime = mPreviousServerTime.ToBinary ();
				writer.Write(_previousSavedServerTime);
			}
		}

		public int GetNumberOfTotalDailyTasks() {
			return mDailyTasks.Count;
		}

		public BaseDailyTask GetDailyTaskAtIndex(int index) {
			if (index >= 0 && index < mDailyTasks.Count) {
				return mDailyTasks[index];
			}
			return null;
		}

		/// <summary>
		/// Find the first daily task
		/// </summary>
		/// <returns>returns the daily task if found, please check that the return value is null</returns>
		/// <param name="taskType">Task type.</param>
		private BaseDailyTask FindDailyTaskByType (AdventureBookDailyTaskTypeEnum taskType, bool onlyInCompleted) {
			// With onlyInCompleted true, this returns the first task of the type that isn't
			// completed. Once that task completes, later reports go to the next task of the same
			// type, such as one in a later tier, or to none.
			for (int i = 0; i<mDailyTasks.Count; i++) {
				if (onlyInCompleted && mDailyTasks[i].IsCompleted()) {
					continue;
				}
				if (mDailyTasks[i].TaskType == taskType) {
					return mDailyTasks[i];
				}
			}
			return null;
		}


		/// <summary>
		/// Steps 0 to 2 each give up to four random tasks of that tier. Any other step gives an
		/// empty list, which is why AddNextTierMission adds nothing past step 2.
		/// </summary>
		private List<BaseDailyTask> GetDailyTasksByStep (int step) {
			List<BaseDailyTask> data = new List<BaseDailyTask>();
			if (step == 0) {
				data.AddRange(GetRandomTierTasksByMatrix(mDailyTaskTierMatrix, 0, 4));
			} else if (step == 1) {
				data.AddRange(GetRandomTierTasksByMatrix(mDailyTaskTierMatrix, 1, 4));
			} else if (step == 2) {
				data.AddRange(GetRandomTierTasksByMatrix(mDailyTaskTierMatrix, 2, 4));
			}
			return data;
		}
		/// <summary>
		/// Returns derived daily tasks basing on matrix and tier. Task were randomly selected.
		/// </summary>
		/// <returns>returns a list of derived daily task classes.</returns>
		/// <param name="matrix">tier matrix</param>
		/// <param name="tier">tier to evaulate</param>
		private List<BaseDailyTask> GetRandomTierTasksByMatrix(DailyTaskTierMatrix matrix, int tier, int numberOfTasks) {
			// Picks entries without repetition by drawing an index from the remaining pool and
			// removing it. Example: with 14 entries and 4 wanted, four distinct entries are
			// chosen; with 3 entries, only 3 tasks come back.
			int length = matrix.Entries.Length;
			List<int> remainingList = new List<int>();
			for (int i = 0; i<length; i++) {
				remainingList.Add(i);
			}
			List<BaseDailyTask> listOfTask = new List<BaseDailyTask>();

			while (remainingList.Count > 0 && numberOfTasks > 0) {
				// UnityEngine.Random.Range with ints excludes the upper bound, so randomIndex is
				// always a valid position in remainingList.
				int randomIndex = UnityEngine.Random.Range(0, remainingList.Count);
				int index = remainingList[randomIndex];
				remainingList.RemoveAt(randomIndex);
				numberOfTasks--;
				DailyTaskTierMatrixEntry entry = matrix.Entries[index];
				// TierInfo is indexed by tier, so every entry needs info for each tier that is
				// requested.
				BaseDailyTask dailyTask = CreateTierTypeDailyTask(entry.TaskType, entry.TierInfo[tier]);
				listOfTask.Add(dailyTask);
			}
			return listOfTask;
		}


		/// <summary>
		/// Builds the fixed first-day set, one task for each matrix entry whose type is one of the
		/// four listed. Indexes are gathered in matrix order and used from the end, so the tasks
		/// come out in reverse matrix order. The count equals the number of matching entries, not a
		/// fixed four.
		/// </summary>
		private List<BaseDailyTask> GetFirstDailyTierTasksByMatrix(DailyTaskTierMatrix matrix, int tier) {

			//Original Daily Quest
			List<int> containList = new List<int>();
			List<AdventureBookDailyTaskTypeEnum> desireTaskTypes = new List<AdventureBookDailyTaskTypeEnum>();
			desireTaskTypes.Add(AdventureBookDailyTaskTypeEnum.TheTraveler);
			desireTaskTypes.Add(AdventureBookDailyTaskTypeEnum.DestroyAnyShip);
			desireTaskTypes.Add(AdventureBookDailyTaskTypeEnum.MissileFire);
			desireTaskTypes.Add(AdventureBookDailyTaskTypeEnum.AttackEnemy);
			for (int i = 0; i < matrix.Entries.Length; i++) {
				for(int k=0;k<desireTaskTypes.Count;k++){
					if (matrix.Entries [i].TaskType == desireTaskTypes [k]) {
						containList.Add(i);
					}
				}
			}

			List<BaseDailyTask> returnTasks = new List<BaseDailyTask>();

			int _numberOfTask = containList.Count;
			while (_numberOfTask > 0) {
				_numberOfTask = _numberOfTask - 1;
				int index = containList[_numberOfTask];
				DailyTaskTierMatrixEntry entry = matrix.Entries[index];
				BaseDailyTask dailyTask = CreateTierTypeDailyTask(entry.TaskType, entry.TierInfo[tier]);
				returnTasks.Add(dailyTask);
			}
			return returnTasks;
		}

		private List<BaseDailyTask> GetFirstDailyTasksByStep(int step) {
			List<BaseDailyTask> data = new List<BaseDailyTask>();
			if (step == 0) {
				data.AddRange(GetFirstDailyTierTasksByMatrix(mDailyTaskTierMatrix, 0));
			}
			else if (step == 1) {
				data.AddRange(GetFirstDailyTierTasksByMatrix(mDailyTaskTierMatrix, 1));
			}
			else if (step == 2) {
				data.AddRange(GetFirstDailyTierTasksByMatrix(mDailyTaskTierMatrix, 2));
			}
			return data;
		}

		/// <summary>
		/// Builds one task per matrix entry for the step's tier, in matrix order, with no random
		/// choice; steps outside 0 to 2 give an empty list.
		/// </summary>
		private List<BaseDailyTask> GetAllDailyTasksByStep(int step) {
			List<BaseDailyTask> data = new List<BaseDailyTask>();
			if (step == 0) {
				data.AddRange(GetAllTierTasksByMatrix(mDailyTaskTierMatrix, 0));
			}
			else if (step == 1) {
				data.AddRange(GetAllTierTasksByMatrix(mDailyTaskTierMatrix, 1));
			}
			else if (step == 2) {
				data.AddRange(GetAllTierTasksByMatrix(mDailyTaskTierMatrix, 2));
			}
			return data;
		}

		private List<BaseDailyTask> GetAllTierTasksByMatrix(DailyTaskTierMatrix matrix, int tier) {
			int length = matrix.Entries.Length;
			List<int> remainingList = new List<int>();
			for (int i = 0; i<length; i++) {
				remainingList.Add(i);
			}
			List<BaseDailyTask> listOfTask = new List<BaseDailyTask>();
			int index = 0;
			while (index < matrix.Entries.Length) {

				DailyTaskTierMatrixEntry entry = matrix.Entries[index];
				BaseDailyTask dailyTask = CreateTierTypeDailyTask(entry.TaskType, entry.TierInfo[tier]);
				listOfTask.Add(dailyTask);
				index++;
			}
			return listOfTask;
		}


		/// <summary>
		/// Creates a derived Tier0-2 daily task class from specified AdventureBookDailyTaskTypeEnum and it's TierInfo.
		/// </summary>
		/// <returns>BaseDailyTask for the specified tier; Null if the task type is not handled</returns>
		/// <param name="taskType">Task type.</param>
		/// <param name="tierInfo">Tier info.</param>
		private BaseDailyTask CreateTierTypeDailyTask(AdventureBookDailyTaskTypeEnum taskType, DailyTaskTierMatrixTierInfo tierInfo) {
			if (taskType == AdventureBookDailyTaskTypeEnum.DestroyAnyShip) {
				return new DestroyShipsDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.DestroyPirateShip) {
				return new DestroyPirateShipsDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.DestroyRebelShip) {
				return new DestroyRebelShipsDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.DestroyWolfShip) {
				return new DestroyWolfShipsDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.GoldCollector) {
				return new GoldCollectorDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.Shopaholic) {
				return new ShopaholicDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.TheTraveler) {
				return new TheTravelerDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.AttackEnemy) {
				return new AttackEnemyDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.DestroyEnemyBridge) {
				return new DestroyEnemyBridgeDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.DestroyEnemyShield) {
				return new DestroyEnemyShieldModuleDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.DestroyEnemyWeapon) {
				return new DestroyEnemyWeaponDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.EscapeBattle) {
				return new EscapeBattleDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.MissileFire) {
				return new MissileFireDailyTask(tierInfo);
			} else if (taskType == AdventureBookDailyTaskTypeEnum.KillEnemyCrew) {
				return new KillEnemyCrewDailyTask(tierInfo);
			}
			return null;
		}

		/// <summary>
		/// Measured against local DateTime.Now, the same clock as the midnight set by _ResetQuest.
		/// Example: with the reset at 00:00 and the time now 21:15, this gives 2:45:00; after
		/// midnight it stays at zero.
		/// </summary>
		public TimeSpan DailyTask_GetCommonTimeLeft() {
			TimeSpan returnValue = mTimeToResetDailyTasks.Subtract(DateTime.Now);
			if (returnValue.TotalMilliseconds < 0) {
				returnValue = new TimeSpan(0, 0, 0);
			}
			return returnValue;
		}
		
		/// <summary>
		/// The callback runs before the game save, so its effects are included in what SaveData
		/// writes.
		/// </summary>
		public void DailyTask_DidClaimReward(Action<bool> _callback) {
			UserStatRecorder.Instance.ReportDailyRewardClaimed();
			_callback(true);
			
			Game.Current.SaveData();
			Debug.Log("[Completed] DailyTask did claimed reward");
		}

		/// <summary>
		/// Arena tasks are left out because the arena report methods never add to the tally either;
		/// only tier tasks move the day toward the next tier.
		/// </summary>
		public void CountDailyMissionComplete () {
			mCurrentCompleteTask = 0;
			for (int i = 0; i<mDailyTasks.Count; i++) {
				if (mDailyTasks[i] is ArenaVisitDailyTask) {
					continue;
				}
				if (mDailyTasks[i] is ArenaWinDailyTask) {
					continue;
				}
				if (mDailyTasks[i].IsCompleted()) {
					mCurrentCompleteTask ++;
				}
			}
			Debug.Log("Complete task is " + mCurrentCompleteTask);
		}

		/// <summary>
		/// Checks the daily complete and add next tier mission when daily complete.
		/// </summary>
		public void CheckDailyCompleteAndAddNextTierMission() {
			UnityEngine.Debug.Log("CheckDailyCompelete");
			int dailyTaskCompleteCount = 4;
			if (mDailyTaskCurrentStep > 0) {
				dailyTaskCompleteCount += 4;
				if (mDailyTaskCurrentStep > 1) {
					dailyTaskCompleteCount += 4;
				}
			}
			if (mCurrentCompleteTask >= dailyTaskCompleteCount) {
				UnityEngine.Debug.Log("Add Next Mission");
				AddNextTierMission();
			}
		}

		private void AddNextTierMission() {
			// The step rises even when no tasks come back. So past step 2, each further check that
			// passes raises it again without adding tasks.
			mDailyTaskCurrentStep++;
			List<BaseDailyTask> tasks = GetDailyTasksByStep(mDailyTaskCurrentStep);
			if (tasks != null && tasks.Count > 0) {
				mDailyTasks.AddRange(tasks);
				if (OnDailyTasksUpdated != null) {
					OnDailyTasksUpdated();
				}
			}
		}

		//Report action from other game current
		//-------------------------------------------------------------------------------
		public void DailyTask_ReportShipWasDestroyed(byte faction, string shipName) {
			Debug.Log("AdventureBook ... Report ship " + shipName + " of Faction "  + faction +" was destroyed");
			
			//List - Global
			DestroyShipsDailyTask _findAnyShip = FindDailyTaskByType (AdventureBookDailyTaskTypeEnum.DestroyAnyShip, true) as DestroyShipsDailyTask;
			if (_findAnyShip != null) {
				_findAnyShip.IncreaseNumberOfDestroyedShip ();
				
				// The search skips completed tasks, so this branch runs once per task, on the
				// report that completes it.
				if (_findAnyShip.IsCompleted ()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "DestroyShip", 1);
				}

			}

			if (faction == 2) {

				DestroyPirateShipsDailyTask _findPirateShip = FindDailyTaskByType (AdventureBookDailyTaskTypeEnum.DestroyPirateShip, true) as DestroyPirateShipsDailyTask;
				if (_findPirateShip != null) {
					_findPirateShip.IncreaseNumberOfDestroyedShip ();
					
					if (_findPirateShip.IsCompleted ()) {
						UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
						mCurrentCompleteTask ++;
						CheckDailyCompleteAndAddNextTierMission ();

						GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "DestroyPirate", 1);
					}
				}
			}
			
			else if (faction == 1) {
				
				DestroyRebelShipsDailyTask _findRebelShip = FindDailyTaskByType (AdventureBookDailyTaskTypeEnum.DestroyRebelShip, true) as DestroyRebelShipsDailyTask;
				if (_findRebelShip != null) {
					_findRebelShip.IncreaseNumberOfDestroyedShip ();
					
					if (_findRebelShip.IsCompleted ()) {
						UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );

						mCurrentCompleteTask ++;
						CheckDailyCompleteAndAddNextTierMission ();

						GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "DestroyRebel", 1);
					}
				}
			}
			
			else if (faction == 3) {
				
				DestroyWolfShipsDailyTask _findWolfShip = FindDailyTaskByType (AdventureBookDailyTaskTypeEnum.DestroyWolfShip, true) as DestroyWolfShipsDailyTask;
				if (_findWolfShip != null) {
					_findWolfShip.IncreaseNumberOfDestroyedShip ();
					
					if (_findWolfShip.IsCompleted ()) {
						UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );

						mCurrentCompleteTask ++;
						CheckDailyCompleteAndAddNextTierMission ();

						GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "DestroyWolf", 1);
					}
				}
			}
		}

		public void DailyTask_ReportPlanetHasBeenVisited(int sector, int galaxy, Beacon beacon) {
			Debug.LogWarning(string.Format("AdventureBook ... Report planet {0}-{1}-{2}-{3} has been visited", sector, galaxy, beacon.x, beacon.y));

			TheTravelerDailyTask _findTraveler = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.TheTraveler, true) as TheTravelerDailyTask;
			if (_findTraveler != null) {
				// AddPlanetHaveBeenVisited returns false for a planet already counted, so revisits
				// don't advance the task.
				if (_findTraveler.AddPlanetHaveBeenVisited(sector, galaxy, beacon)) {
					Debug.Log("AdventureBook ... Add planet as Visited - Success");

					if(_findTraveler.IsCompleted()) {
						UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );

						mCurrentCompleteTask ++;
						CheckDailyCompleteAndAddNextTierMission ();

						// The analytics label carries the required count, for example
						// PlannetVisit_5 for a task needing five planets.
						GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "PlannetVisit_" + _findTraveler.NumberOfPlanetsMustBeVisited, 1);
					}
				}
				else {
					Debug.Log("AdventureBook ... This planet has already been visited once");
				}
			}
		}
		
		public void DailyTask_ReportShopHasBeenEntered(int sector, int galaxy, Beacon beacon) {
			Debug.LogWarning(string.Format("AdventureBook ... Report shop at {0}-{1}-{2}-{3} has been enter", sector, galaxy, beacon.x, beacon.y));
			
			ShopaholicDailyTask _findShopaholic = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.Shopaholic, true) as ShopaholicDailyTask;
			if (_findShopaholic != null) {
				// AddShopHasBeenEntered returns false for a shop already counted, so entering it
				// again doesn't advance the task.
				if (_findShopaholic.AddShopHasBeenEntered(sector, galaxy, beacon)) {
					Debug.Log("AdventureBook ... Add Shop as entered - Success");
					
					if(_findShopaholic.IsCompleted()) {
						UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
						mCurrentCompleteTask ++;
						CheckDailyCompleteAndAddNextTierMission ();

						GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "ShopVisit_" + _findShopaholic.NumberOfShopMustBeEntered, 1);
					}
				}
				else {
					Debug.Log("AdventureBook ... This shop has already been enter once");
				}
			}
		}

		public void DailyTask_ReportPlayerEarnGold(int amount) {
			GoldCollectorDailyTask _findGoldCollector = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.GoldCollector, true) as GoldCollectorDailyTask;
			if (_findGoldCollector != null) {
				// Gold counts by amount, not by event, so a single large earning can complete the
				// task.
				_findGoldCollector.IncreaseNumberOfCollectedGold(amount);
				
				if (_findGoldCollector.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "EarnGold_" + _findGoldCollector.NumberOfGoldMustBeCollected, 1);
				}
			}
		}
		
		public void DailyTask_ReportDistressSignalDailyQuestPlanetWasCheckedOut(Beacon beacon) {
		}

		/// <summary>
		/// Arena completions raise a notification but never the tally, so they don't unlock tiers.
		/// </summary>
		public void DailyTask_ReportPlayerVisitArena() {
			ArenaVisitDailyTask _visitArena = FindDailyTaskByType (AdventureBookDailyTaskTypeEnum.ArenaVisit, true) as ArenaVisitDailyTask;
			if (_visitArena != null) {
				_visitArena.IncreaseNumberOfVisit ();
				if (_visitArena.IsCompleted ()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					
					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "ArenaVisit_" + _visitArena.NumberOfArenaMustBeVisited, 1);
				}
			}
		}

		public void DailyTask_ReportPlayerWinArena() {
			ArenaWinDailyTask _visitArena = FindDailyTaskByType (AdventureBookDailyTaskTypeEnum.ArenaWin, true) as ArenaWinDailyTask;
			if (_visitArena != null) {
				_visitArena.IncreaseNumberOfWin ();
				if (_visitArena.IsCompleted ()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					
					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "ArenaWin_" + _visitArena.NumberOfArenaMustBeWon, 1);
				}
			}
		}

		public void DailyTask_ReportPlayerLoseArena() {
			ArenaWinDailyTask _visitArena = FindDailyTaskByType (AdventureBookDailyTaskTypeEnum.ArenaWin, true) as ArenaWinDailyTask;
			// The lookup only gates the call; the loss is recorded on the mArenaWinDailyTask
			// field, the object that LoadDailyTasks and AddArenaDailyQuest put in the list.
			if (_visitArena != null) {
				mArenaWinDailyTask.PlayHasLoseTheBattle ();
			}
		}
		
		public void DailyTask_ReportMissileWasFired() {
			MissileFireDailyTask _missile = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.MissileFire, true) as MissileFireDailyTask;
			if (_missile != null) {
				_missile.IncreaseNumberOfActionDone ();
				if (_missile.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "MissileFire_" + _missile.NumberOfActionRequired, 1);
				}
			}
		}
		
		public void DailyTask_ReportEscapeFromBattle() {
			EscapeBattleDailyTask _escape = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.EscapeBattle, true) as EscapeBattleDailyTask;
			if (_escape != null) {
				_escape.IncreaseNumberOfActionDone ();
				if (_escape.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "EscapeFromBattle_" + _escape.NumberOfActionRequired, 1);
				}
			}
		}
		
		public void DailyTask_ReportDestroyEnemyWeapon() {
			DestroyEnemyWeaponDailyTask _weapon = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.DestroyEnemyWeapon, true) as DestroyEnemyWeaponDailyTask;
			if (_weapon != null) {
				_weapon.IncreaseNumberOfActionDone ();
				if (_weapon.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "DestroyEnemyWeapon_" + _weapon.NumberOfActionRequired, 1);
				}
			}
		}
		
		public void DailyTask_ReportDestroyEnemyShieldModule() {
			DestroyEnemyShieldModuleDailyTask _shield = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.DestroyEnemyShield, true) as DestroyEnemyShieldModuleDailyTask;
			if (_shield != null) {
				_shield.IncreaseNumberOfActionDone ();
				if (_shield.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "DestroyEnemyShield_" + _shield.NumberOfActionRequired, 1);
				}
			}
		}
		
		public void DailyTask_ReportDestroyEnemyBridge() {
			DestroyEnemyBridgeDailyTask _shield = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.DestroyEnemyBridge, true) as DestroyEnemyBridgeDailyTask;
			if (_shield != null) {
				_shield.IncreaseNumberOfActionDone ();
				if (_shield.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "DestroyEnemyShield_" + _shield.NumberOfActionRequired, 1);
				}
			}
		}
		
		public void DailyTask_ReportAttackEnemy() {
			AttackEnemyDailyTask _enemy = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.AttackEnemy, true) as AttackEnemyDailyTask;
			if (_enemy != null) {
				_enemy.IncreaseNumberOfActionDone ();
				if (_enemy.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "AttackEnemy_" + _enemy.NumberOfActionRequired, 1);
				}
			}
		}
		
		public void DailyTask_ReportEnemyCrewKill() {
			KillEnemyCrewDailyTask _crew = FindDailyTaskByType(AdventureBookDailyTaskTypeEnum.KillEnemyCrew, true) as KillEnemyCrewDailyTask;
			if (_crew != null) {
				_crew.IncreaseNumberOfActionDone ();
				if (_crew.IsCompleted()) {
					UpdateNotificationNumberByKey(NOTF_KEY_DAILYTASK_NEW_CLAIM, 1,NotificationUpdateType.Increment );
					mCurrentCompleteTask ++;
					CheckDailyCompleteAndAddNextTierMission ();

					GoogleAnalyticManager.current.TrackEvent ("AdventureBook", "Finish", "KillEnemyCrew_" + _crew.NumberOfActionRequired, 1);
				}
			}
		}

		//******************************************************************
		// New Notification System
		//******************************************************************
		
		private int mTotalNotifications;
		
		/// <summary>
		/// Sum of all notification counts, rebuilt by CountAllNotificationNumber after each change.
		/// </summary>
		public int TotalNotifications { 
			get {
				return mTotalNotifications;	
			}
		}
		
		/// <summary>
		/// Increment adds, Decrement subtracts with a floor of zero, Max keeps the larger value,
		/// and Overwritten replaces the value.
		/// </summary>
		public enum NotificationUpdateType {
			Increment,
			Decrement,
			Max,
			Overwritten,
		}
		
		public event Action OnNotificationChanged;
		
		/// <summary>
		/// Clears all event bindings of the singleton.
		/// </summary>
		public void ClearAllEventBinding() {
			OnNotificationChanged = null;
			OnDailyTasksUpdated = null;
		}
		
		/// <summary>
		/// Key of the last update that wasn't a decrement; emptied when that key is cleared.
		/// </summary>
		private string mLatestNotificationKey;
		public string GetLatestNotificationKey() {
			return mLatestNotificationKey;	
		}

		/// <summary>
		/// The notification dictionary is serialized to a string and stored inside an outer JSON
		/// object next to the latest key, so loading parses twice. StreamWriter replaces any
		/// existing file.
		/// </summary>
		public void SaveOnlyNotifications() {
			string fileName = GetUserDataSaveFileNotification();
			Dictionary<string, object> mainDict = new Dictionary<string, object>();
			
			string serizalizedNotificationDictJson = MiniJSON.Json.Serialize(mNotifications);
			mainDict.Add("notifications", serizalizedNotificationDictJson);
			mainDict.Add("latest_notification_key", mLatestNotificationKey);
			
			string serialized = MiniJSON.Json.Serialize(mainDict);
			
			Debug.Log("AdventureBookManager - Begin Save notification data @ " + fileName);
			using (StreamWriter writer = new StreamWriter(fileName)) {
				writer.Write(serialized);
			}
			Debug.Log("AdventureBookManager - Done saving notification data");
		}
		
		public void LoadOnlyNotifications() {
			string fileName = GetUserDataSaveFileNotification();
			Debug.Log("AdventureBookManager - Begin load notification data from " + fileName);
			if (!File.Exists(fileName)) {
				Debug.Log("AdventureBookManager - Cannot load Notifications; File not found");
				return;
			}
			
			using (StreamReader reader = new StreamReader(fileName)) {
				string serialized = reader.ReadToEnd();
				Dictionary<string, object> mainDict = MiniJSON.Json.Deserialize(serialized) as Dictionary<string, object>;
				Dictionary<string, object> notificationDict = new Dictionary<string, object>();
				if (mainDict.ContainsKey("notifications")) {
					// The counts are cleared only when the file has a notifications entry;
					// otherwise the counts in memory remain.
					mNotifications.Clear();
					string jsonString = mainDict["notifications"].ToString();
					notificationDict = MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>;

					foreach (KeyValuePair<string, object> kvp in MiniJSON.Json.Deserialize(jsonString) as Dictionary<string, object>) {
						// The inner string is parsed again, and each value goes through
						// Convert.ToInt32 because JSON numbers deserialize as a general numeric
						// type, not int.
						mNotifications.Add(kvp.Key, System.Convert.ToInt32(kvp.Value));
					}
				}
				
				if (mainDict.ContainsKey("latest_notification_key")) {
					mLatestNotificationKey = (string)mainDict["latest_notification_key"];
				}

				if (mNotifications == null) {
					mNotifications = new Dictionary<string, int>();
				}
			}
			Debug.Log("AdventureBookManager - Done loading notification");
			
			// The total is recomputed from the loaded counts, and no change event fires.
			CountAllNotificationNumber();
		}
		
		/// <summary>
		/// Missing keys read as zero.
		/// </summary>
		public int GetNotificationNumberByKey(string key) {
			if (mNotifications.ContainsKey(key)) {
				return mNotifications[key];
			}
			return 0;
		}
		
		public void CountAllNotificationNumber() {
			mTotalNotifications = 0;
			if (mNotifications.Count > 0) {
				int index = 0;
				// The total is rebuilt from scratch each time instead of being adjusted by the
				// change.
				foreach (KeyValuePair<string, int> _kvp in mNotifications) {
					mTotalNotifications += _kvp.Value;
					index++;
				}
			}
		}
		
		public string[] GetAllNotificationKeys() {
			var _list = new string[mNotifications.Count];
			int index = 0;
			foreach (KeyValuePair<string, int> entry in mNotifications) {
				_list[index]= entry.Key;
				index++;
			}
			return _list;
		}
		
		/// <summary>
		/// A key not yet present is created with number, negated for Decrement, whatever the update
		/// type. Example: Increment by 1 on a missing key stores 1, and Decrement by 2 stores -2.
		/// Every call recounts the total and raises OnNotificationChanged.
		/// </summary>
		public void UpdateNotificationNumberByKey(string key, int number, NotificationUpdateType updateType) {
			Debug.Log("UpdateNotificationNumberByKey : " + key);
			if (!mNotifications.ContainsKey(key)) {
				Debug.Log(key + " is not in mNotifications yet.");
				if(updateType == NotificationUpdateType.Decrement) {
					Debug.Log("Assign " + key + " = -" + number);
					mNotifications[key] = number * -1;	
				}
				else {
					Debug.Log("Assign " + key + " = +" + number);
					mNotifications[key] = number;	
				}
			}
			else if(updateType == NotificationUpdateType.Increment) {
				int currentValue = mNotifications[key];

				Debug.Log("Add " + key + " " +currentValue +  " + " +number + " = " +(currentValue+number));
				
				currentValue += number;
				mNotifications[key] = currentValue;
			}
			else if(updateType == NotificationUpdateType.Decrement) {
				int currentValue = mNotifications[key];

				Debug.Log("Minus " + key + " " +currentValue +  " - " +number + " = " +(currentValue-number));
				
				currentValue -= number;
				if (currentValue < 0) {
					currentValue = 0;
				}
				mNotifications[key] = currentValue;
			}
			else if(updateType == NotificationUpdateType.Max) {
				int currentValue = mNotifications[key];
				mNotifications[key] = Mathf.Max(currentValue, number);
				Debug.Log("Set " + key + " to max = " + mNotifications[key]);
			}
			else if(updateType == NotificationUpdateType.Overwritten) {
				mNotifications[key] = number;
				Debug.Log("Set " + key + " to = " + mNotifications[key]);
			}
			
			// Only updates that aren't decrements make this key the latest.
			if (updateType != NotificationUpdateType.Decrement) {
				mLatestNotificationKey = key;
			}
			
			CountAllNotificationNumber();
			_HandleNotificationChanged_();
		}
		
		/// <summary>
		/// Removes the key entirely. For an unknown key nothing changes and no event fires.
		/// </summary>
		public void ClearNotificationByKey(string key) {
			if (mNotifications.ContainsKey(key)) {
				mNotifications.Remove(key);
				if (mLatestNotificationKey == key) {
					mLatestNotificationKey = string.Empty;	
				}
				CountAllNotificationNumber();
				_HandleNotificationChanged_();
			}
		}
		
		public void ClearAllNotifications() {
			mNotifications.Clear();
			
			// The total is zeroed here and again by the recount. The event fires even when there
			// was nothing to clear.
			mTotalNotifications = 0;
			mLatestNotificationKey = string.Empty;
			
			CountAllNotificationNumber();
			_HandleNotificationChanged_();
		}
		
		/// <summary>
		/// Lowers the count by one with a floor of zero. The direct change to the total is
		/// overwritten by the recount that follows.
		/// </summary>
		public void RemoveNotificationByKey(string key) {
			if (mNotifications.ContainsKey(key)) {
				mNotifications[key]--;
				mTotalNotifications--;
				if (mNotifications[key] < 0) {
					mNotifications[key] = 0;
				}
				CountAllNotificationNumber();
				_HandleNotificationChanged_();
			}
		}
		
		private void _HandleNotificationChanged_() {
			if (OnNotificationChanged != null) {
				OnNotificationChanged();
			}
		}
		
		/// <summary>
		/// Reorders the same list that AncientLocation_GetLocationAtIndex and
		/// GetAncientLocationList expose, so indexes taken before sorting no longer match.
		/// </summary>
		public void SortAncientLocationList() {
			SortList(mInternalAncientLocationList);
		}
		
		public void SortBountyHunterList() {
			SortList(mInternalBountyHunterList);
		}
		
		public void SortTreasureList() {
			SortList(mInternalTreasureList);
		}
		
		/// <summary>
		/// Reorders entries in place by state. Completed but unclaimed entries come first
		/// (MinValue), then those in progress (0), then claimed ones (MaxValue). For each position
		/// i, later entries of lower rank are swapped in while tracking the rank now at i, so the
		/// list ends in ascending rank. Order within a rank isn't kept. Example: claimed, in
		/// progress, completed becomes completed, in progress, claimed. Every element must
		/// implement IAdventureBookEntry.
		/// </summary>
		private void SortList(IList list) {
			for (int i = 0; i < list.Count; i++) {
				int list1Value = -1;
				IAdventureBookEntry _obj1 = list[i] as IAdventureBookEntry;

				if(_obj1.WasClaimed()) {
					list1Value = int.MaxValue;
				}
				else if(_obj1.IsCompleted()) {
					list1Value = int.MinValue;
				}
				else {
					list1Value = 0;
				}
				
				for (int j = i; j < list.Count; j++) {
					int list2Value = -1;
					IAdventureBookEntry _obj2 = list[j] as IAdventureBookEntry;

					if(_obj2.WasClaimed()) {
						list2Value = int.MaxValue;
					}
					else if(_obj2.IsCompleted()) {
						list2Value = int.MinValue;
					}
					else {
						list2Value = 0;
					}
					if (list1Value > list2Value) {
						object tmp = list[i];
						list[i] = list[j];
						list[j] = tmp;
						list1Value = list2Value;
					}
				}
			}
		}
		
	}

}
