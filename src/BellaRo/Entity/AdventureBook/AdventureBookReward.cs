using System;
using System.IO;

namespace BellaRo.Entity.AdventureBook
{
    /// <summary>
    /// Determine what kind of a reward is and how much the reward is.
    /// 
    /// Supportive reward type:
    /// <list type="bullet">
    /// <item><description>Gold</description></item>
    /// <item><description>Cash</description></item>
    /// <item><description>Experience</description></item>
    /// <item><description>Module</description></item>
    /// <item><description>Ship</description></item>
    /// </list>
    /// 
    /// For more details see <see cref="Amount"/> and <seealso cref="ModuleOrShipName"/>
    /// </summary>
    [Serializable]
    public class AdventureBookReward
    {
        // Reward types (Settings.ADVENTUREBOOK_REWARD_TYPE_*). MODULE_2 is shown as a module and
        // nothing gives it, so it is the module type too.
        public const int REWARD_TYPE_NOTHING = Settings.ADVENTUREBOOK_REWARD_TYPE_NONE;
        public const int REWARD_TYPE_GOLD = Settings.ADVENTUREBOOK_REWARD_TYPE_GOLD;
        public const int REWARD_TYPE_GEM = Settings.ADVENTUREBOOK_REWARD_TYPE_GEM;
        public const int REWARD_TYPE_MODULE = Settings.ADVENTUREBOOK_REWARD_TYPE_MODULE;
        public const int REWARD_TYPE_BLUEPRINT = Settings.ADVENTUREBOOK_REWARD_TYPE_BLUEPRINT;
        public const int REWARD_TYPE_SHIP = Settings.ADVENTUREBOOK_REWARD_TYPE_SHIP;
        public const int REWARD_TYPE_MODULE_2 = Settings.ADVENTUREBOOK_REWARD_TYPE_MODULE;

        /// <summary>
        /// The type of the reward. If this reward is just only Gold, Cash or Experience this value must be cast to <see cref="AdventureBookRewardTypeEnum"/>.
        /// 
        /// But if it is Module or Ship reward, must cast value to <see cref="int"/>.
        /// </summary>
        public int RewardType;

        /// <summary>
        /// The amount of the reward. Cast to Gold, Cash or Experience. Invalid for Module and Ship reward.
        /// </summary>
        public int Amount;

        /// <summary>
        /// The name of Module or Ship that was rewarded. Using it, you can load from <see cref="ModuleManager"/> or <see cref="ShipManager"/> by name.
        /// 
        /// If it is Gold, Cash or Experience reward, this must be <see cref="string.Empty"/>
        /// </summary>
        public string ModuleOrShipName;

        #region Constructors
        /// <summary>
        /// A new reward defaults to type 0, amount 0 and an empty name, so it writes out as
        /// "__undefine__".
        /// </summary>
        public AdventureBookReward()
        {
            RewardType = 0;
            Amount = 0;
            ModuleOrShipName = string.Empty;
        }
        #endregion

        #region Data Serialization methods
        /// <summary>
        /// A null source leaves every field as it was, so callers can pass optional rewards
        /// straight through.
        /// </summary>
        public void CopyFrom(AdventureBookReward other)
        {
            if (other == null)
            {
                return;
            }

            RewardType = other.RewardType;
            Amount = other.Amount;
            ModuleOrShipName = other.ModuleOrShipName;
        }

        /// <summary>
        /// Write data. Since v7.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(RewardType);
            writer.Write(Amount);

            // Null and empty names take the same branch, because BinaryWriter.Write(string) cannot
            // take null.
            if (string.IsNullOrEmpty(ModuleOrShipName))
            {
                writer.Write("__undefine__");   // Since this GOLD/CASH/EXP or undefine.
            }
            else
            {
                writer.Write(ModuleOrShipName);
            }
        }

        /// <summary>
        /// Restore data that was saved by <see cref="WriteData(BinaryWriter)"/>
        /// </summary>
        public void RestoreData(BinaryReader reader, int version)
        {
            // Fields are read back in the order WriteData wrote them: type, amount, name.
            RewardType = reader.ReadInt32();
            Amount = reader.ReadInt32();
            // An empty name is never restored as empty; it comes back as the "__undefine__" text
            // that was written.
            ModuleOrShipName = reader.ReadString();
        }
        #endregion
    }
}
