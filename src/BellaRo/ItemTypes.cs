/*
 * Concrete Item kinds and the crew database they draw on. Achievement, blueprint and resource
 * items are built in code for display, so their write and restore methods only log an error and
 * never touch the stream. CrewDataDB holds crew records in a list plus a dictionary keyed by
 * database key, and a shared instance is built on first use from CrewData.dat in the game-data
 * folder. CrewDataItem wraps one CrewData with a price and stores only those two, not Item's base
 * fields. GemOfferItem describes a purchasable gem bundle.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using BellaRo.Entity.AdventureBook;
namespace BellaRo
{
    public class AdventureBookAchieveItem : Item
    {
        private string mThumbnailSpriteName = string.Empty;
        /// <summary>
        /// Instances come only from the three factories, each of which copies a thumbnail sprite
        /// name and a display name from its source.
        /// </summary>
        private AdventureBookAchieveItem()
        {
            this.Price = 0;
        }

        public static AdventureBookAchieveItem CreateFromBountyHunter(BountyHunter bountyHunter)
        {
            AdventureBookAchieveItem newItem = new AdventureBookAchieveItem();
            newItem.mThumbnailSpriteName = bountyHunter.ThumbnailSpriteName;
            newItem.Name = bountyHunter.Name;
            return newItem;
        }

        public static AdventureBookAchieveItem CreateFromTreasure(Treasure treasure)
        {
            AdventureBookAchieveItem newItem = new AdventureBookAchieveItem();
            newItem.mThumbnailSpriteName = treasure.ThumbnailSpriteName;
            newItem.Name = treasure.Name;
            return newItem;
        }
        public static AdventureBookAchieveItem CreateFromAncientLocation(AncientLocation location)
        {
            AdventureBookAchieveItem newItem = new AdventureBookAchieveItem();
            newItem.mThumbnailSpriteName = location.ThumbnailSpriteName;
            newItem.Name = location.Name;
            return newItem;
        }
        public override string GetThumbnailSpriteName()
        {
            return this.mThumbnailSpriteName;
        }
        public override string GetIconSpriteName()
        {
            return "icon_generic_resource";
        }

        /// <summary>
        /// Logs only: nothing is read, so the reader's position is unchanged.
        /// </summary>
        public override void RestoreData(BinaryReader reader, int version)
        {
            Debug.LogError("Unable to load AdventureBook Achieve time from saved data");
        }
        public override void WriteData(BinaryWriter writer)
        {
            Debug.LogError("Unable to write AdventureBook Achieve time to saved data");
        }
    }
    public class BluePrintItem : Item
    {
        private string mThumbnailSpriteName;
        private string mShipName;
        private int mShipIndex;
        private BluePrintItem()
        {
            this.Price = 0;
            this.mShipIndex = 0;
            this.mThumbnailSpriteName = string.Empty;
            this.mShipName = string.Empty;
        }

        /// <summary>
        /// name is a ship name. The item's display name and ship index are looked up from
        /// ShipStore.Current, and the thumbnail is a fixed blueprint sprite.
        /// </summary>
        public static BluePrintItem CreateFromBluePrintName(string name/*Ship Name*/)
        {
            BluePrintItem newItem = new BluePrintItem();
            newItem.mThumbnailSpriteName = "blueprint_reward_icon";
            newItem.Name = global::ShipStore.Current.GetBluePrintNameByShipName(name);
            newItem.mShipIndex = global::ShipStore.Current.GetShipIndexByShipName(name);
            newItem.mShipName = name;
            return newItem;
        }

        public string GetShipName
        {
            get
            {
                return mShipName;
            }
        }
        public int GetShipIndex
        {
            get
            {
                return mShipIndex;
            }
        }

        public override string GetThumbnailSpriteName()
        {
            return this.mThumbnailSpriteName;
        }
        public override string GetIconSpriteName()
        {
            return "icon_generic_resource";
        }

        /// <summary>
        /// Like the achievement item, this only logs; no bytes are read or written.
        /// </summary>
        public override void RestoreData(BinaryReader reader, int version)
        {
            Debug.LogError("Unable to load BluePrint Achieve time from saved data");
        }
        public override void WriteData(BinaryWriter writer)
        {
            Debug.LogError("Unable to write BluePrint Achieve time to saved data");
        }
    }
    /// <summary>
    /// Records live in two places. mCrewDatas has every loaded record, while mCrewDataDictionary
    /// has only records with a non-empty key not seen before. Name lookups, counts and saving use
    /// the list; key lookups, random picks and key listings use the dictionary.
    /// </summary>
    public class CrewDataDB
    {
        public string Name;
        private List<CrewData> mCrewDatas;
        private Dictionary<string, CrewData> mCrewDataDictionary;
        /// <summary>
        /// Reached through CachedCrewDataDB, which builds it on first use.
        /// </summary>
        private static CrewDataDB mCachedCrewDataDB = null;

        public CrewDataDB()
        {
            this.mCrewDatas = new List<CrewData>(10);
            this.mCrewDataDictionary = new Dictionary<string, CrewData>(10);
        }

        public static CrewDataDB CachedCrewDataDB
        {
            get
            {
                if (mCachedCrewDataDB == null)
                {
                    RebuildCachedCrewDataDB();
                }
                return mCachedCrewDataDB;
            }
        }

        /// <summary>
        /// Reuses the existing instance when there is one, so references already handed out see the
        /// reloaded data.
        /// </summary>
        public static void RebuildCachedCrewDataDB()
        {
            if (mCachedCrewDataDB == null)
            {
                mCachedCrewDataDB = new CrewDataDB();
            }
            mCachedCrewDataDB.Clear();
            string filename = Path.Combine(BellaRo.FileManager.GetGameDataFolder() , "CrewData.dat");
            mCachedCrewDataDB.LoadFromFile(filename, false);
        }

        public int GetNumberOfTotalCrews()
        {
            return this.mCrewDatas.Count;
        }

        /// <summary>
        /// prefabKey must not already be a dictionary key, since Dictionary.Add throws
        /// ArgumentException for a duplicate.
        /// </summary>
        public bool AddCrewData(CrewData newCrewData, string prefabKey)
        {
            if (this.mCrewDatas.Contains(newCrewData))
            {
                return false;
            }
            this.mCrewDatas.Add(newCrewData);
            this.mCrewDataDictionary.Add(prefabKey, newCrewData);
            return true;
        }

        public void Clear()
        {
            this.mCrewDatas.Clear();
            this.mCrewDataDictionary.Clear();
        }

        /// <summary>
        /// With isAppend false, the database is emptied first. The file's version is passed to each
        /// record's RestoreData, and a missing file makes File.Open throw.
        /// </summary>
        public bool LoadFromFile(string fileName, bool isAppend)
        {
            if (!isAppend)
            {
                this.mCrewDatas.Clear();
                this.mCrewDataDictionary.Clear();
            }
            using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
            {
                int version = reader.ReadInt32();
                int size = reader.ReadInt32();
                for (int i = 0; i < size; i++)
                {
                    string _key = string.Empty;
                    CrewData data = new CrewData();
                    data.RestoreData(reader, version);
                    this.mCrewDatas.Add(data);
                    _key = data.DatabaseKey;
                    // A record without a key stays in the list but can't be found by key; with a
                    // repeated key, the first record keeps the dictionary entry.
                    if (!string.IsNullOrEmpty(_key))
                    {
                        if (!this.mCrewDataDictionary.ContainsKey(_key))
                        {
                            this.mCrewDataDictionary.Add(_key, data);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Writes format version 74, then the record count, then each list record, so records
        /// missing from the dictionary are saved too.
        /// </summary>
        public bool SaveToFile(string fileName)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create)))
            {
                int size = GetNumberOfTotalCrews();
                writer.Write(74);
                writer.Write(size);
                for (int i = 0; i < size; i++)
                {
                    this.mCrewDatas[i].WriteData(writer);
                }
            }
            return true;
        }

        /// <summary>
        /// A linear scan that returns the first record with that name, or null.
        /// </summary>
        public CrewData QueryByCrewName(string name)
        {
            for (int i = 0; i < this.mCrewDatas.Count; i++)
            {
                if (this.mCrewDatas[i].CrewName == name)
                {
                    return this.mCrewDatas[i];
                }
            }
            return null;
        }

        public CrewData QueryByDatabaseKey(string databaseKey)
        {
            if (this.mCrewDataDictionary.ContainsKey(databaseKey))
            {
                return this.mCrewDataDictionary[databaseKey];
            }
            return null;
        }

        /// <summary>
        /// Picks a uniform index below the key count (0 to 2 for three keys) and walks the
        /// dictionary to that position; returns null when the dictionary is empty.
        /// </summary>
        public CrewData QueryByRandom()
        {
            CrewData returnCrewData = null;
            Debug.Log("Query by Random: " + this.mCrewDataDictionary.Count);
            if (this.mCrewDataDictionary.Count > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, this.mCrewDataDictionary.Keys.Count);
                int i = 0;
                foreach (KeyValuePair<string, CrewData> pair in mCrewDataDictionary)
                {
                    if (i == randomIndex)
                    {
                        returnCrewData = pair.Value;
                        break;
                    }
                    i++;
                }
            }
            return returnCrewData;
        }

        public List<string> GetAllDatabaseKeys()
        {
            List<string> allKeyList = new List<string>();
            foreach (string _key in mCrewDataDictionary.Keys)
            {
                allKeyList.Add(_key);
            }
            return allKeyList;
        }

        public void PrintDebug()
        {
            UnityEngine.Debug.Log(this.GetDebugString());
        }
        public string GetDebugString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            for (int i = 0 ; i < this.mCrewDatas.Count; i++)
            {
                CrewData crewData = this.mCrewDatas[i];
                stringBuilder.AppendFormat("=============================================\n");
                stringBuilder.AppendFormat("Database key: {0}\n", crewData.DatabaseKey);
                stringBuilder.AppendFormat("Name: {0}\n", crewData.CrewName);
                stringBuilder.AppendFormat("Style: {0}\n", crewData.Style);
                stringBuilder.AppendFormat("BaseHealth: {0}\n", crewData.BaseHealth);
                stringBuilder.AppendFormat("BaseRepairRate: {0}\n", crewData.BaseRepairRate);
                stringBuilder.AppendFormat("BaseExtinguishRate: {0}\n", crewData.BaseExtinguishRate);
                stringBuilder.AppendFormat("GasResistance: {0}\n", crewData.GasResistance);
                stringBuilder.AppendFormat("BonusHealingRate: {0}\n", crewData.BonusHealRate);
                stringBuilder.AppendFormat("ExtraWeaponSkillBonus: {0}\n", crewData.ExtraWeaponSkillBonus);
                stringBuilder.AppendFormat("LongBriefText: {0}\n", crewData.LongBriefText);
                stringBuilder.AppendFormat("ShortBriefText: {0}\n", crewData.ShortBriefText);
                stringBuilder.AppendFormat("RedemptionPrice: {0}\n", crewData.RedemptionPrice);
                stringBuilder.AppendFormat("=============================================\n");
            }
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// Declares its own Price field, which hides Item.Price; the constructor and RestoreData assign
    /// both so they agree.
    /// </summary>
    public class CrewDataItem : Item
    {
        public int Price;
        public CrewDataItem(CrewData data, int price)
            : base()
        {
            // A null data is only logged; the item is still built, with Data left null.
            if (data == null)
            {
                Debug.LogError("[CrewData constuctor] Data cannot be null");
            }

            this.Data = data;
            this.Price = price;
            base.Price = price;
        }
        public CrewData Data { get; private set; }
        /// <summary>
        /// The record is the price followed by the crew data, and WriteData writes the same order.
        /// </summary>
        public override void RestoreData(BinaryReader reader, int version)
        {
            this.Price = reader.ReadInt32();
            base.Price = this.Price;
            this.Data.RestoreData(reader, version);
        }
        public override void WriteData(BinaryWriter writer)
        {
            writer.Write(this.Price);
            this.Data.WriteData(writer);
        }
    }
    public class GameResourceItem : Item
    {
        // Resource types (Settings.GAME_RESOURCE_TYPE_*).
        public const byte TYPE_MAIN_GOLD = Settings.GAME_RESOURCE_TYPE_GOLD;
        public const byte TYPE_MAIN_GEM = Settings.GAME_RESOURCE_TYPE_GEMS;
        public const byte TYPE_MAIN_FUEL = Settings.GAME_RESOURCE_TYPE_FUEL;
        public const byte TYPE_MAIN_MISSILE = Settings.GAME_RESOURCE_TYPE_MISSILE;

        /// <summary>
        /// Starts at int.MinValue so the constructor's assignment differs and builds Name, for any
        /// amount other than int.MinValue.
        /// </summary>
        private int mAmount = int.MinValue;
        public GameResourceItem(byte resourceType, int amount)
            : base()
        {
            this.Price = 0;
            this.ResourceType = resourceType;
            this.Amount = amount;
        }

        public byte ResourceType { get; private set; }
        public int Amount
        {
            get
            {
                return this.mAmount;
            }
            set
            {
                // Name is rebuilt only when the amount changes: 1 missile gives "1 Missile" and 3
                // gives "3 Missiles". An unknown resource type leaves Name as it was.
                if (this.mAmount != value)
                {
                    this.mAmount = value;
                    if (this.ResourceType == TYPE_MAIN_GOLD)
                    {
                        this.Name = this.mAmount + " Gold";
                    }
                    else if (this.ResourceType == TYPE_MAIN_GEM)
                    {
                        this.Name = this.mAmount + " Catmium";
                    }
                    else if (this.ResourceType == TYPE_MAIN_FUEL)
                    {
                        this.Name = this.mAmount + " Fuel";
                    }
                    else if (this.ResourceType == TYPE_MAIN_MISSILE)
                    {
                        this.Name = this.mAmount + ((this.mAmount == 1) ? " Missile" : " Missiles");
                    }
                }
            }
        }

        /// <summary>
        /// Display-only item: nothing is read or written.
        /// </summary>
        public override void RestoreData(BinaryReader reader, int version)
        {
            Debug.LogError("Unable to load game resource item from saved data");
        }
        public override void WriteData(BinaryWriter writer)
        {
            Debug.LogError("Unable to write game resource item to saved data");
        }
        /// <summary>
        /// Returns empty for a resource type outside the four constants.
        /// </summary>
        public override string GetThumbnailSpriteName()
        {
            string thumbnailSpriteName = string.Empty;

            if (this.ResourceType == TYPE_MAIN_GOLD)
            {
                thumbnailSpriteName = "gold_regular";
            }
            else if (this.ResourceType == TYPE_MAIN_GEM)
            {
                thumbnailSpriteName = "currency_gem";
            }
            else if (this.ResourceType == TYPE_MAIN_FUEL)
            {
                thumbnailSpriteName = "re_fuel";
            }
            else if (this.ResourceType == TYPE_MAIN_MISSILE)
            {
                thumbnailSpriteName = "re_missile";
            }
            return thumbnailSpriteName;
        }
        /// <summary>
        /// Missiles get the weapon icon; every other type, known or not, gets the generic one.
        /// </summary>
        public override string GetIconSpriteName()
        {
            string iconSpriteName = string.Empty;

            if (this.ResourceType == TYPE_MAIN_MISSILE)
            {
                iconSpriteName = "icon_weapon_missile";
            }
            else
            {
                iconSpriteName = "icon_generic_resource";
            }
            return iconSpriteName;
        }
    }
    public class GemOfferItem : Item
    {
        public float CashPrice;
        public int Amount;
        public string IAPProductId;
        public string SpriteName;
        public string FormattedPrice;
        /// <summary>
        /// Name is built once from amount here, so setting Amount later leaves Name unchanged.
        /// CashPrice is separate from Item.Price, which this constructor leaves at 0.
        /// </summary>
        public GemOfferItem(int amount , float price, string productId , string spriteName)
            : base()
        {
            this.Amount = amount;
            this.Name = this.Amount + " Catmium";
            this.CashPrice = price;
            this.IAPProductId = productId;
            this.SpriteName = spriteName;
            this.FormattedPrice = string.Empty;
        }
    }
}
