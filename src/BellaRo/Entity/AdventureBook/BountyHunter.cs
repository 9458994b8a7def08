using System.IO;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook
{
    /// <summary>
    /// Any enemy leader that can be captured has this entry to keep its progress.
    /// </summary>
    public class BountyHunter : IAdventureBookEntry
    {
        #region Data entry
        public string Key;
        public string ThumbnailSpriteName;
        public string Name;
        public string Sector;
        public AdventureBookReward Reward;

        /// <summary>
        /// Indicates how many times player has been <b>captured</b> this enemy leader representative.<br/>
        /// 
        /// This is default value. <br/>
        /// Zero mean this enemy is newly active on this area and player never has captured it.<br/>
        /// 
        /// Any times that player has captured it, add value ONE.
        /// </summary>
        private int mNumberOfCaptures = 0;
        /// <summary>
        /// Comes only from the data in CreateFromBountyHunterData and is not saved, so it must be
        /// set again from data before a restore.
        /// </summary>
        private int mNumberOfRequiredCaptures = 0;
        private bool mWasClaimed;
        #endregion

        #region Constructors
        public BountyHunter() : base()
        {
            Reward = new AdventureBookReward();
        }

        public BountyHunter(string key, string name)
            : this()
        {
            Key = key;
            Name = name;
        }
        #endregion

        #region Properties
        public int NumberOfCaptures
        {
            get
            {
                return mNumberOfCaptures;
            }
        }

        public int NumberOfRequiredCaptures
        {
            get
            {
                return mNumberOfRequiredCaptures;
            }
        }
        #endregion

        #region Static methods
        public static BountyHunter CreateFromBountyHunterData(Data.BountyHunterData data)
        {
            string aKey = data.Key;
            string aName = data.Name;

            BountyHunter e = new BountyHunter(aKey, aName);
            e.Sector = data.Sector;
            e.ThumbnailSpriteName = data.ThumbnailSpriteName;
            // The required count is taken from data here and is never changed by saving or
            // restoring.
            e.mNumberOfRequiredCaptures = data.NumberOfRequiredCaptures;

            if (data.Reward != null)
            {
                e.Reward.CopyFrom(data.Reward);
            }
            return e;
        }
        #endregion

        #region Methods
        public float GetProgressInPercent()
        {
            // A requirement of 0 reports 100% instead of dividing by zero.
            if (mNumberOfRequiredCaptures == 0)
                return 100f;

            // Example: 3 of 4 captures gives (3 / 4) * 100 = 75. Calls to IncreaseNumberOfCaptures
            // can push this above 100.
            return ((float)mNumberOfCaptures / (float)mNumberOfRequiredCaptures) * 100f;
        }

        public bool IsCompleted()
        {
            return mNumberOfCaptures >= mNumberOfRequiredCaptures;
        }

        public void Reset()
        {
            mNumberOfCaptures = 0;
        }
        #endregion

        #region Data IO
        public void WriteData(BinaryWriter writer)
        {
            // Only the claim flag and the capture count are saved, in that order.
            writer.Write(mWasClaimed);
            writer.Write(mNumberOfCaptures);
        }

        public void RestoreData(BinaryReader reader, int version)
        {
            mWasClaimed = reader.ReadBoolean();
            mNumberOfCaptures = reader.ReadInt32();
        }
        #endregion

        #region Extra methods
        /// <summary>
        /// When capture enemy leader this number of time should +1.
        /// </summary>
        public void IncreaseNumberOfCaptures()
        {
            // Not clamped, unlike SetNumberOfCaptures, so the count can go past the requirement.
            mNumberOfCaptures++;
        }

        /// <summary>
        /// Set number of captured to new value.
        /// </summary>
        public void SetNumberOfCaptures(int setTo)
        {
            // Values at or above the requirement are clamped to it.
            if (setTo >= mNumberOfRequiredCaptures)
            {
                mNumberOfCaptures = mNumberOfRequiredCaptures;
            }
            else
            {
                mNumberOfCaptures = setTo;
            }
        }

        /// <summary>
        /// Must set capture to max.
        /// </summary>
        public void SetNumberOfCapturesToMax()
        {
            mNumberOfCaptures = mNumberOfRequiredCaptures;
        }
        #endregion

        #region IBookEntry interface iplementation
        public bool WasClaimed()
        {
            return mWasClaimed;
        }

        public void ResetClaim()
        {
            mWasClaimed = false;
        }

        /// <summary>
        /// Just mark as claimed, you have to implement this method to giving reward to the player and save data
        /// when it is completed.
        /// </summary>
        public void Claim()
        {
            // Claiming before completion only logs a warning, then marks the entry and saves.
            if (!IsCompleted())
            {
                UnityEngine.Debug.LogWarning("Request to claim Treasure, while it still not complete.");
            }
            mWasClaimed = true;

            Game.Current.SaveData();
        }
        #endregion
    }
}
