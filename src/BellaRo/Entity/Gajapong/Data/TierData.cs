/*
 * One serializable gacha tier: a name and display label, its item keys, and its percentage chance,
 * which starts at zero.
 */
using System.Collections.Generic;

namespace BellaRo.Entity.Gajapong.Data
{
    [System.Serializable]
    public class TierData
    {
        public string Name;
        public string DisplayLabel;
        public List<string> ItemKeys;
        public float ChanceInPercent;

        public TierData()
        {
            this.Name = string.Empty;
            this.ItemKeys = new List<string>();
            this.ChanceInPercent = 0.0f;
        }
    }
}
