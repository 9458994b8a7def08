/*
 * Defines editable bounty entries with display fields, a reward and a number of captures, plus a
 * ScriptableObject that holds the list and loads it from a Resources path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook.Data
{
    [System.Serializable]
    public class BountyHunterData
    {
        public string Key;
        public string ThumbnailSpriteName;
        public string Name;
        public string Sector;
        public AdventureBookReward Reward;
        public int NumberOfRequiredCaptures;

        public BountyHunterData()
        {
            this.Name = "Untitle";
            // The key is the first five characters of a new GUID, so each entry starts with a
            // random short key.
            this.Key = System.Guid.NewGuid().ToString().Substring(0, 5);
            this.Reward = new AdventureBookReward();
        }

        public BountyHunterData Clone()
        {
            // Clone builds through the constructor and does not copy Key, so the copy gets a fresh
            // key; with no source reward it keeps the constructor's empty one.
            BountyHunterData cloned = new BountyHunterData();
            cloned.ThumbnailSpriteName = this.ThumbnailSpriteName;
            cloned.Name = this.Name;
            cloned.Sector = this.Sector;
            if (this.Reward != null)
            {
                cloned.Reward.CopyFrom(this.Reward);
            }
            cloned.NumberOfRequiredCaptures = this.NumberOfRequiredCaptures;

            return cloned;
        }
    }

    public class BountyHunterScriptableObject : ScriptableObject
    {

        public List<BountyHunterData> Bounties;

        public BountyHunterScriptableObject()
        {
            Bounties = new List<BountyHunterData>();
        }

        #region Helper methods

        public static string GetResourcePath()
        {
            return "AdventureBook/BountyHunter";
        }

        /// <summary>
        /// Load the config file in Resources directory
        /// </summary>
        /// <returns></returns>
        public static BountyHunterScriptableObject LoadFromResouresFolder()
        {
            // Gives null if no asset is found at the path or the asset is of another type.
            var path = BountyHunterScriptableObject.GetResourcePath();
            return Resources.Load(path) as BountyHunterScriptableObject;
        }

        #endregion
    }
}
