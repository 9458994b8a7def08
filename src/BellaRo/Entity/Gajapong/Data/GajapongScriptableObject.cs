/*
 * Holds a weighted gacha table as a Unity asset: an ordered list of tiers, each with a percentage
 * chance and its item keys. Editing helpers add and remove tiers and keys, and they keep chances
 * from going past 100 where they can. RandomItemKey rolls a percentage, walks the tier chances in
 * order to choose a tier, then picks one of that tier's keys uniformly. Assets are found through
 * an integer type that GetResourcePath maps to a Resources path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo.Entity.Gajapong.Data
{
    public class GajapongScriptableObject : ScriptableObject
    {
        public List<TierData> Tiers;
        public GajapongScriptableObject()
        {
            this.Tiers = new List<TierData>();
        }

        /// <summary>
        /// Maps 0, 1 and 2 to the crew, weapon and module assets; any other value returns only the
        /// "Gajapong/" prefix.
        /// </summary>
        public static string GetResourcePath(int gajapongType)
        {
            string path = "Gajapong/";
            if (gajapongType == 0)
            {
                path += "GajapongData_Crew";
            }
            else if (gajapongType == 2)
            {
                path += "GajapongData_Module";
            }
            else if (gajapongType == 1)
            {
                path += "GajapongData_Weapon";
            }
            return path;
        }

        /// <summary>
        /// The new tier takes whatever percentage the existing tiers leave: with tiers at 60 and 30
        /// it gets 10. If they already total 100 or more, it gets 0 or a negative chance.
        /// </summary>
        public TierData AddNewTier(string name)
        {
            TierData newTierData = new TierData();
            newTierData.Name = name;
            float leftChance = 100.0f;
            for (int i = 0; i < this.Tiers.Count; i++)
            {
                leftChance -= this.Tiers[i].ChanceInPercent;
            }
            newTierData.ChanceInPercent = leftChance;
            this.Tiers.Add(newTierData);
            return newTierData;
        }
        public bool RemoveTierAtIndex(int index)
        {
            if (index >= 0 && index < this.Tiers.Count)
            {
                this.Tiers.RemoveAt(index);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Membership is checked by reference. Only an upper cap applies: with the other tiers at
        /// 70, a request of 50 is cut to 30, while any lower value passes unchanged.
        /// </summary>
        public void ChangeTierChance(TierData tier, float chance)
        {
            if (!this.Tiers.Contains(tier))
            {
                return;
            }
            float TotalChance = 0.0f;
            for (int i = 0; i < this.Tiers.Count; i++)
            {
                if (this.Tiers[i] != tier)
                {
                    TotalChance += this.Tiers[i].ChanceInPercent;
                }
            }
            float maxChange = 100.0f - TotalChance;
            chance = UnityEngine.Mathf.Min(chance, maxChange);
            tier.ChanceInPercent = chance;
        }
        /// <summary>
        /// Duplicates are refused within this tier only; the same key may still sit in other tiers.
        /// </summary>
        public void AddItem(TierData tier, string itemKey)
        {
            if (!tier.ItemKeys.Contains(itemKey))
            {
                tier.ItemKeys.Add(itemKey);
            }

        }
        public bool ContainsItemKey(TierData tier, string itemKey)
        {
            return tier.ItemKeys.Contains(itemKey);
        }
        public bool RemoveItemKeyAtIndex(TierData tier, int index)
        {
            if (index >= 0 && index < tier.ItemKeys.Count)
            {
                tier.ItemKeys.RemoveAt(index);
                return true;
            }
            return false;
        }

        public float GetLeftChance()
        {
            float totalChance = 0.0f;
            for (int i = 0; i < this.Tiers.Count; i++)
            {
                totalChance += this.Tiers[i].ChanceInPercent;
            }
            return 100 - totalChance;
        }
        /// <summary>
        /// tierName receives the chosen tier's DisplayLabel, not its Name.
        /// </summary>
        public string RandomItemKey(out string tierName)
        {
            if (this.Tiers.Count == 0)
            {
                tierName = string.Empty;
                return string.Empty;
            }
            // Random.value lies in 0 to 1 inclusive, so the roll is 0 to 100. With chances 50, 30
            // and 20, a roll of 65 misses the first tier, drops to 15 and lands in the second.
            float randNumber = UnityEngine.Random.value * 100.0f;
            TierData randomTier = null;
            for (int i = 0; i < this.Tiers.Count; i++)
            {
                if (randNumber < this.Tiers[i].ChanceInPercent)
                {
                    randomTier = this.Tiers[i];
                    break;
                }
                randNumber -= this.Tiers[i].ChanceInPercent;
            }
            // No tier is hit when the chances total under 100 and the roll falls in the leftover
            // range; a tier is then picked uniformly, ignoring chances.
            if (randomTier == null)
            {
                int randTierIndex = UnityEngine.Random.Range(0, this.Tiers.Count);
                randomTier = this.Tiers[randTierIndex];
            }

            // An empty tier has no key to index, so it yields an empty key.
            if (randomTier.ItemKeys.Count == 0)
            {
                tierName = randomTier.DisplayLabel;
                return string.Empty;
            }
            int itemIndex = UnityEngine.Random.Range(0, randomTier.ItemKeys.Count);
            tierName = randomTier.DisplayLabel;
            return randomTier.ItemKeys[itemIndex];
        }

        public List<string> GetAllItemKeyInGacha()
        {
            List<string> keys = new List<string>();
            for (int i = 0; i < this.Tiers.Count; i++)
            {
                if (this.Tiers[i].ItemKeys.Count > 0)
                {
                    keys.AddRange(this.Tiers[i].ItemKeys);
                }
            }
            return keys;
        }

        /// <summary>
        /// Returns the first tier in list order that holds the key, or null.
        /// </summary>
        public TierData GetTierDataByKeyName(string name)
        {
            for (int i = 0; i < this.Tiers.Count; i++)
            {
                if (this.Tiers[i].ItemKeys.Contains(name))
                {
                    return this.Tiers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the tier's own list, so changes to it edit the tier; an out-of-range index
        /// throws.
        /// </summary>
        public List<string> GetAllItemKeyInTier(int tierIndex)
        {
            return this.Tiers[tierIndex].ItemKeys;
        }

        // Static Function
        public static GajapongScriptableObject LoadFromResouresFolder(int gajapongType)
        {
            // Resources.Load returns null when no asset is at the path, and the as cast yields
            // null for an asset of another type.
            string path = GetResourcePath(gajapongType);
            return UnityEngine.Resources.Load(path) as GajapongScriptableObject;
        }
    }
}
