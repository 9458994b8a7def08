/*
 * Defines editable treasure entries with display fields, a reward and a total number of pieces,
 * plus a ScriptableObject that holds the list and loads it from a Resources path;
 * Treasure.CreateFromTreasureData turns an entry into a runtime treasure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook.Data
{
    [System.Serializable]
    public class TreasureData
    {
        public string Key;
        public string ThumbnailSpriteName;
        public string Name;
        public string Sector;
        public AdventureBookReward Reward;
        public int NumberOfTotalPeices;

        public TreasureData()
        {
            this.Name = "Untitle";
            // Keys are the first five characters of a new GUID, giving each entry a short random
            // key.
            this.Key = System.Guid.NewGuid().ToString().Substring(0, 5);
            this.Reward = new AdventureBookReward();
        }

        public TreasureData Clone()
        {
            // Clone goes through the constructor and leaves Key uncopied, so the copy has its own
            // new key; with no source reward it keeps the constructor's empty one.
            TreasureData cloned = new TreasureData();
            cloned.ThumbnailSpriteName = this.ThumbnailSpriteName;
            cloned.Name = this.Name;
            cloned.Sector = this.Sector;
            if (this.Reward != null)
            {
                cloned.Reward.CopyFrom(this.Reward);
            }
            cloned.NumberOfTotalPeices = this.NumberOfTotalPeices;

            return cloned;
        }
    }

    public class TreasureScriptableObject : ScriptableObject
    {

        public List<TreasureData> Treasures;

        public TreasureScriptableObject()
        {
            Treasures = new List<TreasureData>();
        }

        #region Helper methods

        public static string GetResourcePath()
        {
            return "AdventureBook/Treasure";
        }

        /// <summary>
        /// Load the config file in Resources directory
        /// </summary>
        /// <returns></returns>
        public static TreasureScriptableObject LoadFromResouresFolder()
        {
            // Gives null when no asset is at the path or the asset is of another type.
            var path = TreasureScriptableObject.GetResourcePath();
            return Resources.Load(path) as TreasureScriptableObject;
        }

        #endregion
    }
}
