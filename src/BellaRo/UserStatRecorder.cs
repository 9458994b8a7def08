/*
 * Keeps one shared set of lifetime player counters. The Report methods update them, and an
 * achievement is reported when a counter first crosses a threshold. Each threshold check compares
 * the value before and after the change, so an achievement is reported only on the call that
 * crosses it. Play time grows only through Update, and only after StartRecordPlayTime has switched
 * recording on. Load and Save move all counters to and from a binary file in the current user's
 * data folder, and the getters and GetRecordAsString read them back for display.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

namespace BellaRo
{
    public class UserStatRecorder
    {
        /// <summary>
        /// Created on the first access to Instance and shared by every caller after that.
        /// </summary>
        private static UserStatRecorder mInstance;

        /// <summary>
        /// Seconds summed from the deltaTime values passed to Update while recording is on.
        /// </summary>
        private double mTotalPlayTime;
        private long mNumberOfNewPlanetsVisited;
        private long mNumberOfBattleWin;
        private long mNumberOfBattleLose;
        private long mNumberOfBattleEscaped;
        private long mTotalGoldGained;
        private long mTotalGoldSpent;
        private long mNumberOfShipTravel;
        private long mNumberOfShopVisited;
        private long mNumberOfArenaVisited;
        private long mNumberOfHagarVisited;
        private long mNumberOfDailyRewardClaimed;
        private long mNumberOfBattleEngaged;
        private long mNumberOfDestroyedEnemies;
        private long mNumberOfSurrenderedEnemies;
        private long mNumberOfKilledEnemies;
        private long mNumberOfDefeatedRebels;
        private long mNumberOfDefeatedPirates;
        private long mNumberOfDefeatedWolfs;
        private long mNumberOfUsedMissile;
        private long mNumberOfPlayerDie;
        private long mNumberOfDeadCrews;
        private long mNumberOfMaintenanceCompleted;
        private long mNumberOfGemGained;
        private long mNumberOfGemBought;
        private long mNumberOfReinforcement;
        private long mNumberOfShipBought;
        private long mNumberOfMissionSuccess;
        private long mNumberOfArenaWin;

        /// <summary>
        /// Gate for Update. It stays false until StartRecordPlayTime, so no play time is counted
        /// before then.
        /// </summary>
        private bool mIsRecordingPlayTime;

        public static UserStatRecorder Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new UserStatRecorder();
                }
                return mInstance;
            }
        }


        public void StartRecordPlayTime()
        {
            mIsRecordingPlayTime = true;
        }

        public void StopRecordPlayTime()
        {
            mIsRecordingPlayTime = false;
        }

        /// <summary>
        /// Zeroes every counter in memory only. The recording flag and any saved file are untouched
        /// until the next Save.
        /// </summary>
        public void OnlyUnityEditor__ClearAll()
        {
            mTotalPlayTime = 0;
            mNumberOfNewPlanetsVisited = 0;
            mNumberOfBattleWin = 0;
            mNumberOfBattleLose = 0;
            mNumberOfBattleEscaped = 0;
            mTotalGoldGained = 0;
            mTotalGoldSpent = 0;
            mNumberOfShipTravel = 0;
            mNumberOfShopVisited = 0;
            mNumberOfArenaVisited = 0;
            mNumberOfHagarVisited = 0;
            mNumberOfDailyRewardClaimed = 0;
            mNumberOfBattleEngaged = 0;
            mNumberOfDestroyedEnemies = 0;
            mNumberOfSurrenderedEnemies = 0;
            mNumberOfKilledEnemies = 0;
            mNumberOfDefeatedRebels = 0;
            mNumberOfDefeatedPirates = 0;
            mNumberOfDefeatedWolfs = 0;
            mNumberOfUsedMissile = 0;
            mNumberOfPlayerDie = 0;
            mNumberOfDeadCrews = 0;
            mNumberOfMaintenanceCompleted = 0;
            mNumberOfGemGained = 0;
            mNumberOfGemBought = 0;
            mNumberOfReinforcement = 0;
            mNumberOfShipBought = 0;
            mNumberOfMissionSuccess = 0;
            mNumberOfArenaWin = 0;
        }

        // Planet
        public void ReportPlanetIsExplored(int planetType, bool neverVisited)
        {
            // Every call counts as one travel, whether or not the planet is new or of a special
            // type.
            mNumberOfShipTravel++;

            if (neverVisited)
            {
                long previousNumberOfNewPlanetsVisited = mNumberOfNewPlanetsVisited;
                mNumberOfNewPlanetsVisited++;

                // Comparing the old and new counts means a threshold fires only on the visit that
                // reaches it: going from 49 to 50 reports EXPLORE_50, and visits 51, 52 and so on
                // report nothing.
                if (previousNumberOfNewPlanetsVisited < 50 &&
                    mNumberOfNewPlanetsVisited >= 50)
                {
                    AchievementManager.Instance
                        .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_EXPLORE_50");
                }
                else if (previousNumberOfNewPlanetsVisited < 500 &&
                    mNumberOfNewPlanetsVisited >= 500)
                {
                    AchievementManager.Instance
                        .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_EXPLORE_500");
                }
                else if (previousNumberOfNewPlanetsVisited < 5000 &&
                    mNumberOfNewPlanetsVisited >= 5000)
                {
                    AchievementManager.Instance
                        .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_EXPLORE_5000");
                }
            }

            // At most one of these counters moves per call. Planet types other than arena, hangar
            // and shop are counted only as travel.
            if (planetType == Settings.PLANET_ARENA)
            {
                mNumberOfArenaVisited++;
            }
            else if (planetType == Settings.PLANET_HANGAR)
            {
                mNumberOfHagarVisited++;
            }
            else if (planetType == Settings.PLANET_SHOP)
            {
                mNumberOfShopVisited++;
            }

        }

        // Battle
        public void ReportPlayerEngageTheBattle()
        {
            mNumberOfBattleEngaged++;
        }

        public void ReportPlayerWinTheBattle()
        {
            long previousNumberOfWin = mNumberOfBattleWin;
            mNumberOfBattleWin++;

            // The checks form an else-if chain and each call adds exactly one, so one call crosses
            // at most one threshold. The 5th win reports WIN_5 and the 50th reports WIN_50.
            if (previousNumberOfWin < 5 &&
                mNumberOfBattleWin >= 5)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_WIN_5");
            }
            else if (previousNumberOfWin < 50 &&
                mNumberOfBattleWin >= 50)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_WIN_50");
            }
            else if (previousNumberOfWin < 500 &&
                mNumberOfBattleWin >= 500)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_WIN_500");
            }
        }

        public void ReportPlayerEscapeBattle()
        {
            mNumberOfBattleEscaped++;
        }

        public void ReportPlayerLoseBattle()
        {
            mNumberOfBattleLose++;
        }

        public void ReportPlayerGainGold(int amount)
        {
            long previousTotalGoldGained = mTotalGoldGained;
            // The int amount is summed into a long, so the total can pass the int range over many
            // calls.
            mTotalGoldGained += amount;

            // A large amount can cross several thresholds at once, and the else-if chain then
            // reports only the lowest. For example, 900 plus 200000 gives 200900, which passes
            // 1000 and 100000 but reports only GOLD_GAINED_1000.
            if (previousTotalGoldGained < 1000 &&
                mTotalGoldGained >= 1000)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_GOLD_GAINED_1000");
            }
            else if (previousTotalGoldGained < 100000 &&
                mTotalGoldGained >= 100000)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_GOLD_GAINED_100000");
            }
            else if (previousTotalGoldGained < 1000000 &&
                mTotalGoldGained >= 1000000)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_GOLD_GAINED_1000000");
            }
        }

        public void ReportPlayerSpendGold(int amount)
        {
            long previousTotalGoldSpent = mTotalGoldSpent;
            mTotalGoldSpent += amount;

            // Uses the same before-and-after test as gold gained, with thresholds 1000, 10000 and
            // 100000. One call reports at most one of them.
            if (previousTotalGoldSpent < 1000 &&
                mTotalGoldSpent >= 1000)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_GOLD_SPENT_1000");
            }
            else if (previousTotalGoldSpent < 10000 &&
                mTotalGoldSpent >= 10000)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_GOLD_SPENT_10000");
            }
            else if (previousTotalGoldSpent < 100000 &&
                mTotalGoldSpent >= 100000)
            {
                AchievementManager.Instance
                    .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_GOLD_SPENT_100000");
            }
        }

        /// <summary>
        /// Selects which of the three cause counters ReportEnemyWasDefeated increments.
        /// </summary>
        public enum REPORT_ENEMY_DEFEAT_CAUSE
        {
            EnemyDestroyed,
            EnemySurrendered,
            EnemyKilled          
        }
        public void ReportEnemyWasDefeated(REPORT_ENEMY_DEFEAT_CAUSE cause, byte enemyFaction)
        {

            // Faction and cause are counted independently, so one call can raise one faction
            // counter and one cause counter. A faction other than Pirate, Rebel or Wolf adds only
            // to the cause counter. enemyFaction is compared against Faction values cast to byte.
            if (enemyFaction == (byte)Faction.Pirate)
            {
                mNumberOfDefeatedPirates++;
            }
            else if (enemyFaction == (byte)Faction.Rebel)
            {
                mNumberOfDefeatedRebels++;
            }
            else if (enemyFaction == (byte)Faction.Wolf)
            {
                mNumberOfDefeatedWolfs++;
            }

            if (cause == REPORT_ENEMY_DEFEAT_CAUSE.EnemyDestroyed)
            {
                mNumberOfDestroyedEnemies++;
            }
            else if (cause == REPORT_ENEMY_DEFEAT_CAUSE.EnemySurrendered)
            {
                mNumberOfSurrenderedEnemies++;
            }
            else if (cause == REPORT_ENEMY_DEFEAT_CAUSE.EnemyKilled)
            {
                mNumberOfKilledEnemies++;
            }
        }

        public void ReportDailyRewardClaimed()
        {
            mNumberOfDailyRewardClaimed++;
        }

        public void ReportPlayerUseMissile()
        {
            mNumberOfUsedMissile++;
        }

        public void ReportPlayerDied()
        {
            mNumberOfPlayerDie++;
        }

        /// <summary>
        /// Adds the given amount rather than one, so a single report can record several crew
        /// deaths.
        /// </summary>
        public void ReportDeadCrews(int amount)
        {
            mNumberOfDeadCrews += amount;
        }

        public void ReportMaintenanceCompleted()
        {
            mNumberOfMaintenanceCompleted++;
        }

        public void ReportGemGained(int amount)
        {
            mNumberOfGemGained += amount;
        }

        public void ReportGemBought(int amount)
        {
            mNumberOfGemBought += amount;
        }

        public void ReportReinforcement()
        {
            mNumberOfReinforcement++;
        }

        public void ReportShipBought()
        {
            mNumberOfShipBought++;
        }

        public void ReportMissionSuccess()
        {
            mNumberOfMissionSuccess++;
        }

        /// <summary>
        /// Does nothing unless recording is on. The caller must pass the elapsed seconds for each
        /// tick.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (mIsRecordingPlayTime)
            {
                double previousTotalPlayTime = mTotalPlayTime;
                mTotalPlayTime += deltaTime;

                // Thresholds are in seconds: 1 * 60 * 60 = 3600 for one hour. With a total of
                // 3599.9 and a deltaTime of 0.2, the new total 3600.1 crosses it and PLAY_TIME_1H
                // is reported once.
                if (previousTotalPlayTime < (1 * 60 * 60) &&
                    mTotalPlayTime >= (1 * 60 * 60))
                {
                    AchievementManager.Instance
                        .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_PLAY_TIME_1H");
                }
                else if (previousTotalPlayTime < (10 * 60 * 60) &&
                    mTotalPlayTime >= (10 * 60 * 60))
                {
                    AchievementManager.Instance
                        .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_PLAY_TIME_10H");
                }
                else if (previousTotalPlayTime < (100 * 60 * 60) &&
                    mTotalPlayTime >= (100 * 60 * 60))
                {
                    AchievementManager.Instance
                        .ReportProgressWithMaxProgress("ACHIEVEMENT_ID_PLAY_TIME_100H");
                }
            }
        }

        private string GetFullPathSaveFileNameForCurrentProfile()
        {
            // The folder comes from Game.Current.CurrentRemoteUser at call time, so Load and Save
            // use whichever user is current when they run.
            string fullPath = BellaRo.FileManager.GetUserDataFolder(global::Game.Current.CurrentRemoteUser);
            return Path.Combine(fullPath, "userstat.dat");
        }

        public void Load()
        {
            string userStatFilePath = GetFullPathSaveFileNameForCurrentProfile();

            // With no file nothing is reset, and the counters keep their in-memory values.
            if (File.Exists(userStatFilePath))
            {
                using (BinaryReader b = new BinaryReader(File.OpenRead(userStatFilePath)))
                {
                    // The leading int is read only to move past it. The fields that follow must be
                    // read in exactly the order Save writes them, or values land in the wrong
                    // counters. A shorter file makes BinaryReader throw EndOfStreamException.
                    int headerSize = b.ReadInt32();
                    mTotalPlayTime = b.ReadDouble();
                    mNumberOfNewPlanetsVisited = b.ReadInt64();
                    mNumberOfBattleWin = b.ReadInt64();
                    mNumberOfBattleLose = b.ReadInt64();
                    mNumberOfBattleEscaped = b.ReadInt64();
                    mTotalGoldGained = b.ReadInt64();
                    mTotalGoldSpent = b.ReadInt64();
                    mNumberOfShipTravel = b.ReadInt64();
                    mNumberOfShopVisited = b.ReadInt64();
                    mNumberOfArenaVisited = b.ReadInt64();
                    mNumberOfHagarVisited = b.ReadInt64();
                    mNumberOfDailyRewardClaimed = b.ReadInt64();
                    mNumberOfBattleEngaged = b.ReadInt64();
                    mNumberOfDestroyedEnemies = b.ReadInt64();
                    mNumberOfSurrenderedEnemies = b.ReadInt64();
                    mNumberOfKilledEnemies = b.ReadInt64();
                    mNumberOfDefeatedRebels = b.ReadInt64();
                    mNumberOfDefeatedPirates = b.ReadInt64();
                    mNumberOfDefeatedWolfs = b.ReadInt64();
                    mNumberOfUsedMissile = b.ReadInt64();
                    mNumberOfPlayerDie = b.ReadInt64();
                    mNumberOfDeadCrews = b.ReadInt64();
                    mNumberOfMaintenanceCompleted = b.ReadInt64();
                    mNumberOfGemGained = b.ReadInt64();
                    mNumberOfGemBought = b.ReadInt64();
                    mNumberOfReinforcement = b.ReadInt64();
                    mNumberOfShipBought = b.ReadInt64();
                    mNumberOfMissionSuccess = b.ReadInt64();
                    mNumberOfArenaWin = b.ReadInt64();
                }
            }
        }

        public void Save()
        {
            string userStatFilePath = GetFullPathSaveFileNameForCurrentProfile();
            
            using (BinaryWriter b = new BinaryWriter(File.OpenWrite(userStatFilePath)))
            {
                // Written first, ahead of the double play time and the 28 long counters.
                int headerSize = 74;
                b.Write(headerSize);
                // The write order here defines the file layout that Load reads back field by
                // field.
                b.Write(mTotalPlayTime);
                b.Write(mNumberOfNewPlanetsVisited);
                b.Write(mNumberOfBattleWin);
                b.Write(mNumberOfBattleLose);
                b.Write(mNumberOfBattleEscaped);
                b.Write(mTotalGoldGained);
                b.Write(mTotalGoldSpent);
                b.Write(mNumberOfShipTravel);
                b.Write(mNumberOfShopVisited);
                b.Write(mNumberOfArenaVisited);
                b.Write(mNumberOfHagarVisited);
                b.Write(mNumberOfDailyRewardClaimed);
                b.Write(mNumberOfBattleEngaged);
                b.Write(mNumberOfDestroyedEnemies);
                b.Write(mNumberOfSurrenderedEnemies);
                b.Write(mNumberOfKilledEnemies);
                b.Write(mNumberOfDefeatedRebels);
                b.Write(mNumberOfDefeatedPirates);
                b.Write(mNumberOfDefeatedWolfs);
                b.Write(mNumberOfUsedMissile);
                b.Write(mNumberOfPlayerDie);
                b.Write(mNumberOfDeadCrews);
                b.Write(mNumberOfMaintenanceCompleted);
                b.Write(mNumberOfGemGained);
                b.Write(mNumberOfGemBought);
                b.Write(mNumberOfReinforcement);
                b.Write(mNumberOfShipBought);
                b.Write(mNumberOfMissionSuccess);
                b.Write(mNumberOfArenaWin);
            }
        }

        public string GetRecordAsString()
        {
            System.Text.StringBuilder stringBuilder = new StringBuilder();

            // TimeSpan splits the seconds into parts, so 93784.4 s prints as 93784 s (1d 2h 3m
            // 4s).
            TimeSpan timeSpan = TimeSpan.FromSeconds(mTotalPlayTime);
            stringBuilder.AppendFormat("Total play time: {0} s ({1}d {2}h {3}m {4}s)\n", 
                Mathf.RoundToInt((float)mTotalPlayTime), 
                timeSpan.Days,
                timeSpan.Hours,
                timeSpan.Minutes,
                timeSpan.Seconds);

            // Only play time, new planets, wins and the two gold totals appear in this text. The
            // other counters are left out.
            stringBuilder.AppendFormat("Number of new explored planets: {0}\n", mNumberOfNewPlanetsVisited);

            stringBuilder.AppendFormat("Number of battles win: {0}\n", mNumberOfBattleWin);

            stringBuilder.AppendFormat("Total gold ganined: {0}\n", mTotalGoldGained);

            stringBuilder.AppendFormat("Total gold spent: {0}\n", mTotalGoldSpent);

            return stringBuilder.ToString();
        }

        public double GetPlayTime()
        {
            return mTotalPlayTime;
        }

        public long GetNumberOfDiscoveredPlanets()
        {
            return mNumberOfNewPlanetsVisited;
        }

        /// <summary>
        /// Counts every ReportPlanetIsExplored call, new planets and revisits alike.
        /// </summary>
        public long GetNumberOfTotalJumps()
        {
            return mNumberOfShipTravel;
        }

        /// <summary>
        /// Counts only defeats reported as EnemyDestroyed. Surrendered and killed enemies are not
        /// included.
        /// </summary>
        public long GetNumberOfDestroyedShips()
        {
            return mNumberOfDestroyedEnemies;
        }

        public long GetNumberOfEarnedGold()
        {
            return mTotalGoldGained;
        }

        /// <summary>
        /// Returns the lost-battle count, not mNumberOfPlayerDie.
        /// </summary>
        public long GetNumberOfGameOver()
        {
            return mNumberOfBattleLose;
        }
    }
}
