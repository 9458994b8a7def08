/*
 * Base class for anything the game prices, shows and stores. It holds price fields, a currency
 * byte, a numeric item type and a special flag, plus virtual hooks for names, sprites and
 * attributes that subclasses override. WriteData and RestoreData define the binary record, and
 * fields added later are read only for newer save versions. Items sort by name.
 */
using System.IO;
using System;
using UnityEngine;

namespace BellaRo
{
    public class Item : IComparable
    {
        /// <summary>
        /// Price of an item rebuilt from an installed module, which has no price of its own.
        /// </summary>
        public const int NOT_ASSIGNED = 0;

        public int Price;
        public int RedemptionPrice;
        /// <summary>
        /// The constructor sets this to 1, and GetPriceInGemUnit treats 1 as the currency that
        /// needs converting.
        /// </summary>
        public byte Currency;
        public int ItemType;
        public bool IsSpecialItem;

        public Item()
        {
            Currency = 1;
        }

        public virtual string Name { get; set; }
        public virtual string ShortBriefText { get; set; }
        public virtual string LongBriefText { get; set; }

        /// <summary>
        /// Takes the hundreds digit: 1234 gives 12, then 2.
        /// </summary>
        public static int ExtractItemFamilyFromItemType(int itemType)
        {
            return (itemType / 100) % 10;
        }
        
        public virtual string GetThumbnailSpriteName()
        {
            return string.Empty;
        }

        public virtual string GetIconSpriteName()
        {
            return string.Empty;
        }

        public virtual int GetTotalAttributes()
        {
            return 0;
        }

        public virtual bool GetAttributeInfo(int index, out string name, out string value)
        {
            name = string.Empty;
            value = string.Empty;

            return false;
        }

        public int GetItemFamily()
        {
            return ExtractItemFamilyFromItemType(ItemType);
        }

        /// <summary>
        /// Name must not be null, because BinaryWriter.Write(string) throws on null. RestoreData
        /// reads the same fields in this order.
        /// </summary>
        public virtual void WriteData(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Price);
            writer.Write(RedemptionPrice);
            writer.Write(ItemType);
            writer.Write(Currency);
            writer.Write(IsSpecialItem);
        }

        public virtual void RestoreData(BinaryReader reader, int version)
        {
            Name = reader.ReadString();
            Price = reader.ReadInt32();
            RedemptionPrice = reader.ReadInt32();
            ItemType = reader.ReadInt32();
            
            // Older records lack these fields, so Currency keeps 1 and IsSpecialItem stays false.
            if(version >= 29) Currency = reader.ReadByte();
            if (version >= 62) IsSpecialItem = reader.ReadBoolean();
        }

        /// <summary>
        /// For currency 1 the price is divided by 200 and rounded up: 450 gives 2.25 and so 3,
        /// while 400 gives 2.
        /// </summary>
        public int GetPriceInGemUnit() {
            if(Currency == 1) {
                return Mathf.CeilToInt(Price / 200f);
            }

            return Price;
        }

        /// <summary>
        /// A null or non-Item argument compares as equal.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            Item item = obj as Item;

            if (item == null) return 0;

            return Name.CompareTo(item.Name);
        }
    }
}
