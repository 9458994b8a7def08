/*
 * Tracks the player's progress on one treasure: how many pieces are collected against a total
 * taken from TreasureData, and whether its reward was claimed. Only the claim flag and the
 * collected count are saved. The total, name, key and reward must therefore be set again from the
 * data, through CreateFromTreasureData, before restored progress makes sense. Claim marks the
 * treasure as claimed and saves the game at once.
 */
using System.IO;
using BellaRo;
using BellaRo.Entity.AdventureBook.Data;

using UnityEngine;

namespace BellaRo.Entity.AdventureBook
{
    public class Treasure : IAdventureBookEntry
    {
        public string Key;
        public string ThumbnailSpriteName;
        public string Name;
        public string Sector;
        public AdventureBookReward Reward;

        private int mNumberOfCollectedPeices;
        private int mNumberOfTotalPeices;

        private bool mWasClaimed;

        public Treasure()
        {
            Reward = new AdventureBookReward();
        }

        public Treasure(string key, string name)
            : this()
        {
            Key = key;
            Name = name;
        }

        public int NumberOfCollectedPeices
        {
            get { return mNumberOfCollectedPeices; }
        }

        public int NumberOfTotalPeices
        {
            get { return mNumberOfTotalPeices; }
        }

        public static Treasure CreateFromTreasureData(TreasureData data)
        {
            string key = data.Key;
            string name = data.Name;

            Treasure treasure = new Treasure(key, name);
            treasure.Sector = data.Sector;
            treasure.ThumbnailSpriteName = data.ThumbnailSpriteName;
            // The total is set here directly, since its property has only a getter and it is not
            // part of the saved data.
            treasure.mNumberOfTotalPeices = data.NumberOfTotalPeices;

            if (data.Reward != null)
            {
                treasure.Reward.CopyFrom(data.Reward);
            }

            return treasure;
        }

        /// <summary>
        /// Return a value represent the progress index has been completed
        /// </summary>
        /// <returns></returns>
        public float GetProgressInPercent()
        {
            // A treasure with no pieces counts as fully done; otherwise 3 of 4 pieces gives 75.
            if (NumberOfTotalPeices == 0)
            {
                return 100f;
            }

            return (float)NumberOfCollectedPeices / (float)NumberOfTotalPeices * 100.0f;
        }

        public bool IsCompleted()
        {
            return NumberOfCollectedPeices >= NumberOfTotalPeices;
        }

        /// <summary>
        /// Clears collected pieces but leaves the claim flag; ResetClaim clears that separately.
        /// </summary>
        public void Reset()
        {
            this.mNumberOfCollectedPeices = 0;
        }

        public void WriteData(BinaryWriter writer)
        {
            // Order is claim flag, then collected count; RestoreData reads them back in that
            // order.
            writer.Write(mWasClaimed);
            writer.Write(NumberOfCollectedPeices);
        }

        public void RestoreData(BinaryReader reader, int version)
        {
            mWasClaimed = reader.ReadBoolean();
            mNumberOfCollectedPeices = reader.ReadInt32();
        }

        /// <summary>
        /// Adds one piece with no upper limit, unlike SetCollectedPeices, which caps at the total.
        /// </summary>
        public void IncreaseCollectedPeices()
        {
            mNumberOfCollectedPeices += 1;
        }

        /// <summary>
        /// Values at or above the total are capped: with a total of 5, setting 7 stores 5, while
        /// setting 3 stores 3.
        /// </summary>
        public void SetCollectedPeices(int setTo)
        {
            if (setTo >= mNumberOfTotalPeices)
            {
                mNumberOfCollectedPeices = mNumberOfTotalPeices;
                return;
            }

            mNumberOfCollectedPeices = setTo;
        }

        public void SetCollectedPeicesToMax()
        {
            this.mNumberOfCollectedPeices = mNumberOfTotalPeices;
        }

        public bool WasClaimed()
        {
            return mWasClaimed;
        }

        public void ResetClaim()
        {
            mWasClaimed = false;
        }

        /// <summary>
        /// Marks the treasure as claimed even when it is not complete, only logging a warning
        /// first, then saves the game.
        /// </summary>
        public void Claim()
        {
            if (!IsCompleted())
            {
                Debug.LogWarning("Request to claim Treasure, while it still not complete.");
            }

            this.mWasClaimed = true;
            Game.Current.SaveData();
        }
    }
}
