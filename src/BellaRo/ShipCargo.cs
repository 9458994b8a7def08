/*
 * Keeps a ship's cargo as an ordered list of items with a slot limit, and saves and restores that
 * list through binary streams. AddItem enforces the limit unless IsAllowExceedItems is set, so the
 * count can rise above the size. GetNumberOfAvailableSlots clamps at zero, and IsItemsExceed
 * reports any overflow. WriteData and RestoreData must mirror each other: the size, then the
 * count, then for each item its type followed by the item's own data.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace BellaRo
{
    public class ShipCargo
    {
        public ShipCargo(int size)
        {
            // The list capacity is only a starting allocation; mSize is what limits AddItem.
            mItems = new List<Item>(size);
            mSize = size;
        }

        /// <summary>
        /// Items already stored are kept, so shrinking below the current count leaves IsItemsExceed
        /// true and zero available slots.
        /// </summary>
        public bool ChangeSize(int newSize)
        {
            mSize = newSize;
            return true;
        }

        public bool AddItem(Item item)
        {
            Debug.Log("[ShipCargo] Add Item " + item.Name);

            if (IsAllowExceedItems ||
                (mItems.Count < mSize))
            {
                // Every accepted item has IsSpecialItem cleared before it is stored.
                item.IsSpecialItem = false;
                mItems.Add(item);
                return true;
            }

            return false;
        }

        public bool RemoveItem(Item item)
        {
            Debug.Log("[ShipCargo] Try to Remove Item " + item.Name);

            // Matching relies on Item equality, unlike RemoveItemByName, which compares names.
            if (mItems.Contains(item))
            {
                Debug.Log("[ShipCargo] Removed");

                mItems.Remove(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Use this function when NPC Ship Upgrade
        /// </summary>
        public bool RemoveItemByName(Item item) {
            // Only the first item with a matching Name is removed; with two items named "X", one
            // stays.
            for (int i = 0; i < mItems.Count; ++i) {
                if (item.Name == mItems[i].Name) {
                    mItems.Remove(mItems[i]);
                    return true;
                }
            }
            return false;
        }

        public bool RemoveAllItems()
        {
            mItems.Clear();

            return true;
        }

        public int GetSize()
        {
            return mSize;
        }

        public int GetNumberOfAvailableSlots()
        {
            // For example, a size of 3 holding 5 items gives 0 rather than -2.
            return Mathf.Max(0, mSize - mItems.Count);
        }

        public int GetNumberOfTotalItems()
        {
            return mItems.Count;
        }

        public bool IsItemsExceed()
        {
            return (mItems.Count > mSize);
        }

        public Item GetItemAt(int index)
        {
            // Only the upper bound is checked; a negative index throws from the list indexer.
            if (index < mItems.Count)
            {
                return mItems[index];
            }

            return null;
        }

        public void RestoreData(BinaryReader reader, int version)
        {
            mItems.Clear();
            // The read order must match WriteData: the size, then the item count, then each item's
            // type and data.
            mSize = reader.ReadInt32();

            int number_of_total_items = reader.ReadInt32();

            for (int i = 0; i < number_of_total_items; ++i)
            {
                Item item = null;

                int item_type = reader.ReadInt32();
                // The family taken from the stored type decides how the empty item is built; the
                // item then reads its own fields through RestoreData using the same version.
                int item_family = Item.ExtractItemFamilyFromItemType(item_type);

                if (item_family == Settings.ITEM_FAMILY_MODULE)
                {
                    byte module_type = ModuleItem.ExtractModuleTypeFromItemType(item_type);
                    ModuleData module_data = ModuleData.CreateModuleData(module_type);

                    item = ModuleItem.CreateFromModuleData(module_type, module_data, 0);
                }
                else
                {
                    Debug.LogError(string.Format("[Cargo] Cannot restore - Unsupported item type: {0}", item_type));
                }

                item.RestoreData(reader, version);
                mItems.Add(item);
            }
        }

        public void WriteData(BinaryWriter writer)
        {
            int number_of_total_items = GetNumberOfTotalItems();

            // The size is written before the count so RestoreData can read them back in the same
            // order.
            writer.Write(mSize);

            writer.Write(number_of_total_items);

            for (int i = 0; i < number_of_total_items; ++i)
            {
                Item item = GetItemAt(i);
                writer.Write(item.ItemType);
                item.WriteData(writer);
            }
        }

        public void PrintDebugItems()
        {
            for (int i = 0; i < GetNumberOfTotalItems(); ++i)
            {
                Debug.Log("[Cargo] " + GetItemAt(i).Name);
            }
        }

        protected List<Item> mItems;

        private int mSize;
        public bool IsAllowExceedItems = false;
    }
}
