/*
 * Models a hangar enhancement as an item whose kind byte picks cargo, crew or ship slots and whose
 * amount says how many; the two together set the display name and pick the thumbnail sprite. Price
 * is fixed at zero. Name is written twice during construction: first by the Amount setter, then by
 * the constructor. A new item therefore carries the mixed-case label, and any later change to
 * Amount switches it to the upper-case form.
 */
using System.IO;
using UnityEngine;

namespace BellaRo
{
    public class HangarEnhanceItem : Item
    {
        int mAmount = 0;

        public byte HangarEnhanceKind { get; private set; }

        /// <summary>
        /// The kind must be set before Amount, because the Amount setter reads it to choose the
        /// label. With an unknown kind the name is the bare number, e.g. amount 3 gives "3".
        /// </summary>
        public HangarEnhanceItem(byte enhanceKind, int amount)
        {
            Price = 0;

            HangarEnhanceKind = enhanceKind;
            Amount = amount;

            string name = amount.ToString();

            if (enhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_CARGO_SLOT) name = name + " Cargo Slots";
            else if (enhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_CREW_SLOT) name = name + " Crew Slots";
            else if (enhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_SHIP_SLOT) name = name + " Ship Slot";

            Name = name;
        }

        public int Amount
        {
            get { return mAmount; }
            set { 
                mAmount = value; 

                if (HangarEnhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_CARGO_SLOT) Name = string.Format("{0} CARGO SLOTS", mAmount);
                else if (HangarEnhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_CREW_SLOT) Name = string.Format("{0} CREW SLOTS", mAmount);
                else if (HangarEnhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_SHIP_SLOT) Name = string.Format("{0} SHIP SLOTS", mAmount);
            }
        }

        public override void RestoreData(BinaryReader reader, int version)
        {
            Debug.LogError("unable to load HangarEnhance item from saved data");
        }

        public override void WriteData(BinaryWriter writer)
        {
            Debug.LogError("unable to read HangarEnhance item from saved data");
        }

        /// <summary>
        /// An unknown kind returns an empty string.
        /// </summary>
        public override string GetThumbnailSpriteName()
        {
            string result = string.Empty;

            if (HangarEnhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_CARGO_SLOT)
            {
                result = "slot_cargo";
            }
            else if (HangarEnhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_CREW_SLOT)
            {
                result = "slot_crew";
            }
            else if (HangarEnhanceKind == ItemCatagory.HANGAR_ENHANCEMENT_SHIP_SLOT)
            {
                result = "slot_ship";
            }
            
            return result;
        }
    }
}
