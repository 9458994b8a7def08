/*
 * Builds and stores the table of daily task settings: for each task type, three tiers that each
 * pair a required amount with a reward. Default fills seven entries in a fixed order with starting
 * values. The ScriptableObject fills its matrix from Default when it is constructed, so a newly
 * made asset starts with those values. The asset is loaded by path from a Resources folder.
 */
using UnityEngine;
using System;

using BellaRo.Entity.AdventureBook.DailyTasks;

namespace BellaRo.Entity.AdventureBook.Data
{
    /// <summary>
    /// This class store matrix size 7x3, which means there are 7 types of daily task, with 3 tiers each
    /// This class also provide appropriate interface to access/change data.
    /// </summary>
    [System.Serializable]
    public class DailyTaskTierMatrix
    {
        /// <summary>
        /// Each entry carries its task type, so entries can be matched by type; Default puts them
        /// in the order DestroyAnyShip, DestroyPirateShip, DestroyWolfShip, DestroyRebelShip,
        /// GoldCollector, Shopaholic, TheTraveler.
        /// </summary>
        [SerializeField]
        public DailyTaskTierMatrixEntry[] Entries;

        /// <summary>
        /// Leaves Entries null; Default is the path that fills it.
        /// </summary>
        public DailyTaskTierMatrix() { }

        public static DailyTaskTierMatrix Default()
        {
            DailyTaskTierMatrix matrix = new DailyTaskTierMatrix();

            // Seven slots are made and each is filled with a new entry before any is given a type,
            // so no slot is left null.
            matrix.Entries = new DailyTaskTierMatrixEntry[7];
            for (int i = 0; i < 7; i++)
            {
                matrix.Entries[i] = new DailyTaskTierMatrixEntry();
            }

            // Just init default data, this will be overidden by user later
            DailyTaskTierMatrixEntry entry = null;

            // Each block below picks one entry by index and sets its type and tiers; the entry
            // variable is only a shorthand for that slot.
            entry = matrix.Entries[0];
            entry.TaskType = AdventureBookDailyTaskTypeEnum.DestroyAnyShip;
            // Every entry gets exactly three tiers, indexed 0 to 2, and every default tier pays
            // gold, rising 100, 200, 300 from tier 0 to tier 2.
            entry.TierInfo = new DailyTaskTierMatrixTierInfo[3];
            entry.TierInfo[0] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[0].Requirement = 3;
            entry.TierInfo[0].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 100 };
            entry.TierInfo[1] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[1].Requirement = 5;
            entry.TierInfo[1].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 200 };
            entry.TierInfo[2] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[2].Requirement = 10;
            entry.TierInfo[2].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 300 };

            // The three ship-type entries from here on use a requirement of 1 in every tier, so
            // only the gold reward changes between their tiers.
            entry = matrix.Entries[1];
            entry.TaskType = AdventureBookDailyTaskTypeEnum.DestroyPirateShip;
            entry.TierInfo = new DailyTaskTierMatrixTierInfo[3];
            entry.TierInfo[0] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[0].Requirement = 1;
            entry.TierInfo[0].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 100 };
            entry.TierInfo[1] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[1].Requirement = 1;
            entry.TierInfo[1].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 200 };
            entry.TierInfo[2] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[2].Requirement = 1;
            entry.TierInfo[2].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 300 };

            entry = matrix.Entries[2];
            entry.TaskType = AdventureBookDailyTaskTypeEnum.DestroyWolfShip;
            entry.TierInfo = new DailyTaskTierMatrixTierInfo[3];
            entry.TierInfo[0] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[0].Requirement = 1;
            entry.TierInfo[0].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 100 };
            entry.TierInfo[1] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[1].Requirement = 1;
            entry.TierInfo[1].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 200 };
            entry.TierInfo[2] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[2].Requirement = 1;
            entry.TierInfo[2].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 300 };

            entry = matrix.Entries[3];
            entry.TaskType = AdventureBookDailyTaskTypeEnum.DestroyRebelShip;
            entry.TierInfo = new DailyTaskTierMatrixTierInfo[3];
            entry.TierInfo[0] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[0].Requirement = 1;
            entry.TierInfo[0].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 100 };
            entry.TierInfo[1] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[1].Requirement = 1;
            entry.TierInfo[1].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 200 };
            entry.TierInfo[2] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[2].Requirement = 1;
            entry.TierInfo[2].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 300 };

            // GoldCollector's requirements are far larger, 300, 1000 and 2000; for example tier 1
            // asks for 1000 and gives 200 gold.
            entry = matrix.Entries[4];
            entry.TaskType = AdventureBookDailyTaskTypeEnum.GoldCollector;
            entry.TierInfo = new DailyTaskTierMatrixTierInfo[3];
            entry.TierInfo[0] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[0].Requirement = 300;
            entry.TierInfo[0].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 100 };
            entry.TierInfo[1] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[1].Requirement = 1000;
            entry.TierInfo[1].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 200 };
            entry.TierInfo[2] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[2].Requirement = 2000;
            entry.TierInfo[2].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 300 };

            entry = matrix.Entries[5];
            entry.TaskType = AdventureBookDailyTaskTypeEnum.Shopaholic;
            entry.TierInfo = new DailyTaskTierMatrixTierInfo[3];
            entry.TierInfo[0] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[0].Requirement = 1;
            entry.TierInfo[0].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 100 };
            entry.TierInfo[1] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[1].Requirement = 3;
            entry.TierInfo[1].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 200 };
            entry.TierInfo[2] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[2].Requirement = 5;
            entry.TierInfo[2].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 300 };

            // Default
            entry = matrix.Entries[6];
            // TheTraveler's requirements of 5, 12 and 25 all fit in the byte that
            // TheTravelerDailyTask casts them to.
            entry.TaskType = AdventureBookDailyTaskTypeEnum.TheTraveler;
            entry.TierInfo = new DailyTaskTierMatrixTierInfo[3];
            entry.TierInfo[0] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[0].Requirement = 5;
            entry.TierInfo[0].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 100 };
            entry.TierInfo[1] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[1].Requirement = 12;
            entry.TierInfo[1].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 200 };
            entry.TierInfo[2] = new DailyTaskTierMatrixTierInfo();
            entry.TierInfo[2].Requirement = 25;
            entry.TierInfo[2].Reward = new AdventureBookReward { RewardType = AdventureBookReward.REWARD_TYPE_GOLD, Amount = 300 };

            return matrix;
        }
    }

    /// <summary>
    /// One row of the matrix: a task type with its tier array, which Default sizes to three.
    /// </summary>
    [System.Serializable]
    public class DailyTaskTierMatrixEntry
    {
        public AdventureBookDailyTaskTypeEnum TaskType;
        public DailyTaskTierMatrixTierInfo[] TierInfo;
    }

    /// <summary>
    /// One tier's settings: how much of the task must be done and what it pays.
    /// </summary>
    [System.Serializable]
    public class DailyTaskTierMatrixTierInfo
    {
        /// <summary>
        /// TheTravelerDailyTask takes this as its number of planets to visit, and this tier's
        /// Reward as its reward.
        /// </summary>
        public int Requirement;
        public AdventureBookReward Reward;
    }

    public class DailyTaskTierMatrixScriptableObject : ScriptableObject
    {

        public DailyTaskTierMatrix DefaultMatrix;

        /// <summary>
        /// Constructing the object fills DefaultMatrix from Default, so a new asset starts with
        /// seven entries of three tiers each.
        /// </summary>
        public DailyTaskTierMatrixScriptableObject()
        {
            DefaultMatrix = DailyTaskTierMatrix.Default();
        }

        #region Helper methods

        public static string GetResourcePath()
        {
            return "AdventureBook/DailyTask/TierTaskMatrix";
        }

        /// <summary>
        /// Load the config file in Resources directory
        /// </summary>
        /// <returns></returns>
        public static DailyTaskTierMatrixScriptableObject LoadFromResourcesFolder()
        {
            // Resources.Load gives null if no asset is at the path, and the cast gives null for an
            // asset of another type.
            var path = DailyTaskTierMatrixScriptableObject.GetResourcePath();
            return Resources.Load(path) as DailyTaskTierMatrixScriptableObject;
        }

        #endregion
    }
}
