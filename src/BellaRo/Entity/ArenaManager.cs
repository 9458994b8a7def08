/*
 * Runs a daily arena challenge: the player fights up to five stages a day against a generated
 * opponent, and one loss ends that day's run. Stage progress and the loss flag live in
 * PlayerPrefs. Save writes the current round's opponent, rewards, availability and next reset time
 * to arena.dat, and Load reads them back. EvaluateSelf drives the flow: it resets everything once
 * the reset time is reached, blocks play past the cap or after a loss, and picks a new opponent
 * and rewards once per stage. ReportCurrentStageWin and ReportCurrentStageLose update progress for
 * the next EvaluateSelf call to act on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BellaRo.Entity.AdventureBook;
using BellaRo.Entity.Online;
using BellaRo.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BellaRo.Entity {
    public class ArenaManager {
        /// <summary>
        /// Created lazily and shared by all callers through Instance.
        /// </summary>
        private static ArenaManager mInstance;

        private const int kMaxStagePerRound = 5;
        /// <summary>
        /// Opponent and rewards of the stage now on offer; EvaluateSelf overwrites it and Save
        /// persists it.
        /// </summary>
        public class ArenaRound {
            // 处理远程机器人队伍
            public string RemoteTeamUsername;
            public string RemoteTeamDisplayName;
            // 奖励物品
            public int RewardGoldAmount;
            public int RewardGemAmount;
            public int RewardMissileAmount;
            public List<string> RewardModuleNames;

            public ArenaRound() {
                RemoteTeamUsername = string.Empty;
                RemoteTeamDisplayName = string.Empty;
                RewardGemAmount = 0;
                RewardGoldAmount = 0;
                RewardMissileAmount = 0;
                RewardModuleNames = new List<string>();
            }
        }

        private ArenaRound mCurrentRound;
        /// <summary>
        /// Local time of the next daily reset; its default value is in the past, so the first
        /// EvaluateSelf resets unless Load has restored a later time.
        /// </summary>
        private DateTime mNextAvailableRoundTime;
        /// <summary>
        /// Result of the last EvaluateSelf, read by IsArenaRoundAvailableNow.
        /// </summary>
        private bool mIsCurrentRoundAvailable;

        private Dictionary<int, string[]> mFallbackEnemyName;

        private ArenaManager() {
            mCurrentRound = new ArenaRound();
            mFallbackEnemyName = new Dictionary<int, string[]>();
            mFallbackEnemyName.Add(1, new []{"RD-WS-104", "RD-PS-103", "RD-RS-102"});
            mFallbackEnemyName.Add(2, new []{"RD-WS-105", "RD-PM-103", "RD-RM-102"});
            mFallbackEnemyName.Add(3, new []{"RD-WM-105", "RD-PM-105", "RD-RS-105"});
            mFallbackEnemyName.Add(4, new[]{"RD-WL-101", "RD-PL-102", "RD-RL-101"});
            mFallbackEnemyName.Add(5, new []{"RD-WL-105", "RD-PL-105", "RD-RL-104"});
        }

        public static ArenaManager Instance {
            get {
                if (mInstance == null) {
                    mInstance = new ArenaManager();
                }
                return mInstance;
            }
        }

        public bool IsArenaRoundAvailableNow() {
            return mIsCurrentRoundAvailable;
        }

        public ArenaRound GetCurrentRound() {
            return mCurrentRound;
        }

        public DateTime GetNextRoundAvailableTime() {
            return mNextAvailableRoundTime;
        }

        public int GetArenaBattleStage() {
            // Stages start at 1; a stage above kMaxStagePerRound means all of the day's stages are
            // won.
            return PlayerPrefs.GetInt("arenaBattleStage", 1);
        }

        public void SetAreaBattleStage(int stage) {
            PlayerPrefs.SetInt("arenaBattleStage", stage);
            PlayerPrefs.Save();
        }

        public int GetLastEvaluatedBattleStage() {
            // Defaults to 0, which never equals a real stage, so the first evaluation always
            // generates an opponent.
            return PlayerPrefs.GetInt("lastEvaluatedBattleStage", 0);
        }

        public void SetLastEvaluatedBattleStage(int stage) {
            PlayerPrefs.SetInt("lastEvaluatedBattleStage", stage);
            PlayerPrefs.Save();
        }

        private bool IsPlayerLoseInCurrentRound() {
            return PlayerPrefs.GetInt("isPlayerLoseInThisRound", 0) == 1;
        }

        private void SetIsPlayerLoseInCurrentRound(bool isPlayerLose) {
            PlayerPrefs.SetInt("isPlayerLoseInThisRound", isPlayerLose ? 1 : 0);
        }

        public void BeginCurrentRound() {
            // Moves the next reset to the coming local midnight without touching stage progress.
            var nextReward = DateTime.Now.AddDays(1).Date;
            mNextAvailableRoundTime = nextReward;
        }

        private string GetSaveFilePath() {
            var userFolder = FileManager.GetUserDataFolder(global::Game.Current.CurrentRemoteUser);
            userFolder = Path.Combine(userFolder, "arena.dat");
            return userFolder;
        }

        public void MakeAvailableNow() {
            // Set one second in the past so the next EvaluateSelf takes the reset branch.
            mNextAvailableRoundTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(1));
        }

        public void EvaluateSelf() {
            var currentStage = GetArenaBattleStage();
            var lastEvaluatedStage = GetLastEvaluatedBattleStage();
            // 判断当前时间是否已经是下个奖励批次
            if (DateTime.Now >= mNextAvailableRoundTime) {
                Debug.LogFormat("[ArenaManager::EvaludateSelf] it's next available time...");
                lastEvaluatedStage = 0;
                currentStage = 1;
                SetAreaBattleStage(currentStage);
                Debug.LogFormat("[ArenaManager::EvaludateSelf] reset arena battle stage to 1");
                var nextReward = DateTime.Now.AddDays(1).Date;
                mNextAvailableRoundTime = nextReward;
                Debug.LogFormat("[ArenaManager::EvaludateSelf] reset next available time to: {0}", mNextAvailableRoundTime.ToString());
                SetIsPlayerLoseInCurrentRound(false);
                mIsCurrentRoundAvailable = true;
            } else {
                // 判断是否已经超过了挑战赛的限制
                if (currentStage > kMaxStagePerRound) {
                    mIsCurrentRoundAvailable = false;
                    Debug.LogFormat("[ArenaManager::EvaludateSelf] current round is not available... because you have already reached the maximum stage");
                    return;
                } else if (IsPlayerLoseInCurrentRound()) {
                    mIsCurrentRoundAvailable = false;
                    Debug.LogFormat("[ArenaManager::EvaludateSelf] current ronud is not avalable... because player has been lost once");
                    return;
                }
            }

            // Each stage gets one opponent; repeated calls within a stage leave the current round
            // untouched.
            if (lastEvaluatedStage == currentStage) {
                Debug.LogFormat("[ArenaManager::EvaludateSelf] has already evaluated for current battle stage: {0}", currentStage);
                return;
            }
            
            Debug.LogFormat("[ArenaManager::EvaludateSelf] evaluation... begin");

            // 决定对手的船
            var enemyName = string.Empty;
            var shipDisplayName = string.Empty;
            RandomArenaEnemyShip(currentStage, out enemyName, out shipDisplayName);
            mCurrentRound.RemoteTeamUsername = enemyName;
            mCurrentRound.RemoteTeamDisplayName = shipDisplayName;
            // 奖励的物品
            mCurrentRound.RewardGemAmount = 1 + (currentStage >= kMaxStagePerRound ? 1 : 0);
            mCurrentRound.RewardGoldAmount = 200 + (100 * currentStage);
            mCurrentRound.RewardMissileAmount = 0;
            mCurrentRound.RewardModuleNames.Clear();
            lastEvaluatedStage = currentStage;
            
            SetLastEvaluatedBattleStage(lastEvaluatedStage);
            Debug.LogFormat("[ArenaManager::EvaludateSelf] evaluation... done");
        }

        /// <summary>
        /// Picks either a cached bot team or an NPC team from the sector's random ship table. The
        /// result gets the prefix "botteam:" or "enemyteam:", which names its source.
        /// </summary>
        private void RandomArenaEnemyShip(int arenaBattleStage, out string enemyName, out string shipDisplayName) {
            enemyName = string.Empty;
            shipDisplayName = string.Empty;
            var randomShipTable = global::Game.Current.GetRandomShipTableForSector(global::Game.Current.CurrentPlayerProfile.Sector);
            int factionCount = randomShipTable.Count;
            // probability of using teamdata
            float probabilityOfTeamData = 1.0f/(factionCount+1);
            string [] botTeams = CacheRemoteTeamStorage.Instance.GetRandomBotTeamUsernames(1);
            bool hasAvailableBotTeam = false;
            if (botTeams.Length > 0 && !string.IsNullOrEmpty(botTeams[0])) {
                hasAvailableBotTeam = true;
            }
            Team team = new Team();
            team.ResetData();
            
            float rand = Random.value;
            
            bool usedBotTeam = false;
            
            if (rand < probabilityOfTeamData && hasAvailableBotTeam) {
                // use team
                RemoteTeam botteam = CacheRemoteTeamStorage.Instance.LoadBotTeam(botTeams[0]);
                if (botteam != null) {
                    // The bot's raw data goes to a temp file because Utility.LoadTeam reads from a
                    // path; the file is overwritten on each use.
                    var tmpPath = Path.Combine(FileManager.GetGameTempFolder(true), "_temp_remote_team_.team");
                    using (var writer =new BinaryWriter(File.Open(tmpPath, FileMode.Create))) {
                        var rawBytes = Utility.ConvertStringToByteArrayWithoutEncoding(botteam.RawData);
                        writer.Write(rawBytes);
                    }
                    Utility.LoadTeam(team, tmpPath);
                    enemyName = "botteam:"+botTeams[0];
                    usedBotTeam = true;
                }
            }
            if (!usedBotTeam) {
                // use npc
                enemyName = string.Empty;
                // NPC path: factions 1 to 5 are drawn without replacement, and each gets five
                // RandomShip tries with the stage and min(stage + 1, 6). When every faction has
                // been tried, the loop stops on a fixed fallback name.
                List<int> knownFactions = new List<int>(4);
                knownFactions.Add(1);
                knownFactions.Add(2);
                knownFactions.Add(3);
                knownFactions.Add(4);
                knownFactions.Add(5);
                while (string.IsNullOrEmpty(enemyName)) {
                    var factionIndex = Random.Range(0, knownFactions.Count);
                    var faction = knownFactions[factionIndex];
                    knownFactions.RemoveAt(factionIndex);
                    for (var i = 0; i < 5; i++) {
                        enemyName =
                            randomShipTable.RandomShip((byte) faction, arenaBattleStage, Mathf.Min(arenaBattleStage + 1, 6));
                        if (!string.IsNullOrEmpty(enemyName)) {
                            break;
                        }
                    }

                    if (knownFactions.Count == 0) {
                        Debug.LogWarningFormat("[ArenaManager::EvaluateSelf] failed to random enemy from random ship table with faction: {0}", faction);
                        enemyName = "RD-RL-103";
                        break;
                    }
                }
                
                var shipDataPath = FileManager.GetGameDataShipDataFolder();
                var teamPath = Path.Combine(shipDataPath, string.Format("{0}.team", enemyName));
                // The team is loaded here so its ship can supply the display name.
                Utility.LoadTeam(team, teamPath);
                enemyName = "enemyteam:"+enemyName;
            }

            // The loaded ship object exists only to supply its name and is destroyed right after.
            shipDisplayName = (team != null && team.Ship != null) ? team.Ship.ShipName : string.Empty;
            if (team != null && team.Ship != null) {
                GameObject.Destroy(team.Ship.gameObject);
            }
            team = null;
        }

        public void ReportCurrentStageWin() {
            var currentStage = GetArenaBattleStage();
            // 无论对手是哪个船，都是+1的进度
            currentStage += 1;
            
            // Any win advances one stage, so the next EvaluateSelf sees a stage not yet evaluated
            // and picks a new opponent. A win at stage 5 gives 6, which blocks further play until
            // the reset.
            SetAreaBattleStage(currentStage);
            
            AdventureBookManager.Instance.DailyTask_ReportPlayerWinArena();
        }

        public void ReportCurrentStageLose() {
            // With this flag set, EvaluateSelf marks the round unavailable until the next reset.
            SetIsPlayerLoseInCurrentRound(true);
            AdventureBookManager.Instance.DailyTask_ReportPlayerLoseArena();
        }

        public void Save() {
            var savePath = GetSaveFilePath();
            using (var writer = new BinaryWriter(File.Open(savePath, FileMode.Create))) {
                // Format version; Load reads the display name only from version 74 on. A flag
                // precedes each optional string because BinaryWriter cannot write a null string,
                // and empty strings are stored as the flag alone.
                writer.Write(74);
                var isNull = (mCurrentRound == null);
                writer.Write(isNull);
                if (!isNull) {
                    var isNullString = string.IsNullOrEmpty(mCurrentRound.RemoteTeamUsername);
                    writer.Write(isNullString);
                    if (!isNullString)
                        writer.Write(mCurrentRound.RemoteTeamUsername);
                    isNullString = string.IsNullOrEmpty(mCurrentRound.RemoteTeamDisplayName);
                    writer.Write(isNullString);
                    if (!isNullString)
                        writer.Write(mCurrentRound.RemoteTeamDisplayName);
                    writer.Write(mCurrentRound.RewardGoldAmount);
                    writer.Write(mCurrentRound.RewardGemAmount);
                    writer.Write(mCurrentRound.RewardMissileAmount);
                    var moduleRewardCount = 0;
                    if (mCurrentRound.RewardModuleNames != null) {
                        // Empty module names are removed from the list itself before counting, so
                        // the stored count matches the names written.
                        for (var i = mCurrentRound.RewardModuleNames.Count - 1; i >= 0; i--) {
                            if (string.IsNullOrEmpty(mCurrentRound.RewardModuleNames[i])) {
                                mCurrentRound.RewardModuleNames.RemoveAt(i);
                            }
                        }

                        moduleRewardCount = mCurrentRound.RewardModuleNames.Count;
                    }
                    writer.Write(moduleRewardCount);
                    for (var i = 0; i < moduleRewardCount; i++) {
                        var moduleName = mCurrentRound.RewardModuleNames[i];
                        writer.Write(moduleName);
                    }
                }
                writer.Write(mIsCurrentRoundAvailable);
                var timeBin = mNextAvailableRoundTime.ToBinary();
                writer.Write(timeBin);
            }
        }

        public void Load() {
            var savePath = GetSaveFilePath();
            // Without a save file the in-memory state is left as it is.
            if (!File.Exists(savePath)) {
                Debug.LogWarning("ArenaManager try to load save file, but save file is not exist");
                return;
            }
            using (var reader = new BinaryReader(File.Open(savePath, FileMode.Open))) {
                if (mCurrentRound == null) {
                    mCurrentRound = new ArenaRound();    
                }
                // Rewards are zeroed first so a stored null round loads as no rewards; the name
                // fields are set only when present and otherwise keep their previous values.
                mCurrentRound.RewardGemAmount = 0;
                mCurrentRound.RewardGoldAmount = 0;
                mCurrentRound.RewardMissileAmount = 0;
                mCurrentRound.RewardModuleNames.Clear();
                var version = reader.ReadInt32();
                var isNull = reader.ReadBoolean();
                if (!isNull) {
                    var isNullString = reader.ReadBoolean();
                    if (!isNullString) {
                        mCurrentRound.RemoteTeamUsername = reader.ReadString();
                    }
                    if (version >= 74) {
                        isNullString = reader.ReadBoolean();
                        if (!isNullString) {
                            mCurrentRound.RemoteTeamDisplayName = reader.ReadString();
                        }
                    }
                    mCurrentRound.RewardGoldAmount = reader.ReadInt32();
                    mCurrentRound.RewardGemAmount = reader.ReadInt32();
                    mCurrentRound.RewardMissileAmount = reader.ReadInt32();
                    var moduleRewardCount = reader.ReadInt32();
                    for (var i = 0; i < moduleRewardCount; i++) {
                        var moduleName = reader.ReadString();
                        mCurrentRound.RewardModuleNames.Add(moduleName);
                    }
                }
                // Read after the optional round block, in the same order Save writes them.
                mIsCurrentRoundAvailable = reader.ReadBoolean();
                var timeBin = reader.ReadInt64();
                mNextAvailableRoundTime = DateTime.FromBinary(timeBin);
            }
        }
    }
}
