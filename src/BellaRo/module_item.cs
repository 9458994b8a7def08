/*
 * Wraps a ModuleData record as a priced item and turns it into what the UI shows: names, two-line
 * short labels, thumbnail and icon sprite names, rarity colours and labels, and named attribute
 * rows. The module type is packed into ItemType and read back as the remainder by 100. Nearly
 * every method branches on that type and downcasts Data to the matching subclass, so Data must
 * exist and be of that subclass. GetTotalAttributes gives the row count that GetAttributeInfo
 * fills row by row, with HP at index 0. Saving writes base item data, the unlock key, then the
 * module data, and loading reads them back in that order; two orderings exist, CompareTo and the
 * packed integer key of ModuleItemComparer.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace BellaRo
{
    public class ModuleItem : Item
    {
        // Module types of the "any_module" mission reward (Settings.ROOM_*). No room is a utility or an
        // oxygen room, so those two are no type, which gives the gold fallback.
        public const byte WEAPON = Settings.ROOM_WEAPON;
        public const byte SHIELD = Settings.ROOM_SHIELD;
        public const byte CLOAK = Settings.ROOM_CLOAK;
        public const byte INFIRMARY = Settings.ROOM_INFIRMARY;
        public const byte CANTEEN = Settings.ROOM_CANTEEN;
        public const byte PRISON = Settings.ROOM_PRISON;
        public const byte VIP = Settings.ROOM_VIP;
        public const byte BLOODHOUND = Settings.ROOM_RADAR;
        public const byte ENGINEERING_BAY = Settings.ROOM_ENGINEERING;
        public const byte UTILITY = Settings.ROOM_NONE;
        public const byte OXYGEN = Settings.ROOM_NONE;

        /// <summary>
        /// Saved right after the base item data but read back only from save version 31 on, so
        /// items from older saves keep the default of 0. RequiredStoryProgress returns it
        /// unchanged.
        /// </summary>
        public int RequiredBeaconShopUnlockKey;

        /// <summary>
        /// Instances come only from CreateFromModuleData or GetRandomModuleItem. The type is added
        /// to ITEM_MODULE and later recovered by ExtractModuleTypeFromItemType, so it round-trips
        /// only while ITEM_MODULE is a multiple of 100 and moduleType stays below 100. Data is
        /// still null while this runs; the caller's object initializer sets it afterwards.
        /// </summary>
        private ModuleItem(byte moduleType, int price)
        {
            Price = price;
            ItemType = ItemCatagory.ITEM_MODULE + moduleType;
        }

        /// <summary>
        /// Keeps the last two decimal digits, e.g. 1207 gives 7. A negative itemType gives a
        /// negative remainder that wraps when cast to byte, e.g. -3 becomes 253.
        /// </summary>
        public static byte ExtractModuleTypeFromItemType(int itemType)
        {
            return (byte)(itemType % 100);
        }

        /// <summary>
        /// The integer overload of Random.Range excludes its upper bound, so the module type is 1
        /// to 17 and the price is 10 to 19.
        /// </summary>
        public static ModuleItem GetRandomModuleItem()
        {
            byte moduleType = (byte)Random.Range(1, 18);
            int price = Random.Range(10, 20);

            ModuleData data = ModuleData.CreateModuleData(moduleType);

            ModuleItem item = CreateFromModuleData(moduleType, data, price);
            // Replaces the redemption price copied from the data with a fifth of the price,
            // rounded down: prices 10 to 14 give 2 and prices 15 to 19 give 3.
            item.RedemptionPrice = Mathf.FloorToInt(price * 0.2f);

            return item;
        }

        /// <summary>
        /// data must not be null, since its RedemptionPrice is read in the initializer. When no
        /// price is given, Price is NOT_ASSIGNED.
        /// </summary>
        public static ModuleItem CreateFromModuleData(byte moduleType, ModuleData data, int price = NOT_ASSIGNED)
        {
            return new ModuleItem(moduleType, price) { Data = data, Price = price, RedemptionPrice = data.RedemptionPrice };
        }

        /// <summary>
        /// This text, ShortBriefText and Name are all stored on Data rather than on the item. With
        /// no Data, the getters return an empty string and the setters drop the value.
        /// </summary>
        public override string LongBriefText
        {
            get { if(Data != null) return Data.LongBriefText; return string.Empty;}
            set { if(Data != null) Data.LongBriefText = value; }
        }

        public override string ShortBriefText
        {
            get { if (Data != null) return Data.ShortBriefText; return string.Empty; }
            set { if (Data != null) Data.ShortBriefText = value; }
        }

        public override string Name
        {
            get { if (Data != null) return Data.ItemName; return string.Empty; }
            set { if (Data != null) Data.ItemName = value; }
        }

        /// <summary>
        /// Gives -1 when there is no Data. MakeOrderingKeyFrom adds this value directly, so such an
        /// item sorts ahead of items of the same type whose keys are not negative.
        /// </summary>
        public int OrderingKey
        {
            get { if (Data == null) return -1; return Data.OrderingKey; }
        }

        /// <summary>
        /// A missing Data or an unmatched rarity falls back to white, the same colour level 2 uses.
        /// </summary>
        public Color RarityColor
        {
            get
            {
                if (Data != null)
                {
                    switch (Data.Rarity)
                    {
                        case ModuleData.RARITY_LEVEL_1: return new Color(0.8f, 0.8f, 0.8f);
                        case ModuleData.RARITY_LEVEL_2: return new Color(1f, 1f, 1f);
                        case ModuleData.RARITY_LEVEL_3: return new Color(0.5f, 0.9f, 1f);
                        case ModuleData.RARITY_LEVEL_4: return new Color(0.827f, 0.173f, 0.902f);
                        case ModuleData.RARITY_LEVEL_5: return new Color(0.9216f, 0.294f, 0.294f);
                        case ModuleData.RARITY_LEVEL_6: return new Color(0.894f, 0.682f, 0.2f);
                        case ModuleData.RARITY_LEVEL_7: return new Color(0.6784f, 0.898f, 0.36f);
                    }
                }

                return Color.white;
            }
        }

        /// <summary>
        /// Set at creation, or lazily by RestoreData and WriteData. Most methods below read it
        /// without a null check.
        /// </summary>
        public ModuleData Data { get; private set; }

        public int RequiredStoryProgress
        {
            get { return RequiredBeaconShopUnlockKey;  }
        }

        public byte GetModuleType()
        {
            return ExtractModuleTypeFromItemType(ItemType);
        }

        /// <summary>
        /// Reads in the order WriteData writes: base fields, then the unlock key when version is 31
        /// or above, then the module data. Data is created only after base.RestoreData, so its type
        /// comes from whatever ItemType the item holds at that point, and the new instance then
        /// reads its own fields.
        /// </summary>
        public override void RestoreData(BinaryReader reader, int version)
        {
            base.RestoreData(reader, version);

            if(version >= 31) RequiredBeaconShopUnlockKey = reader.ReadInt32();

            if(Data == null) Data = ModuleData.CreateModuleData(GetModuleType());

            Data.RestoreData(reader, version);
        }

        /// <summary>
        /// Always writes the unlock key, which matches reads of version 31 and later. A missing
        /// Data is first created from the module type, so RestoreData always finds a data block to
        /// read.
        /// </summary>
        public override void WriteData(BinaryWriter writer)
        {
            base.WriteData(writer);

            writer.Write(RequiredBeaconShopUnlockKey);

            if(Data == null) Data = ModuleData.CreateModuleData(GetModuleType());
            Data.WriteData(writer);
        }

        /// <summary>
        /// Builds a two-line short label. For weapons, the prefix and power tag come from keywords
        /// in the lower-cased name, the element and bullet tags from the weapon data, and a tier
        /// from the last word when it starts with 'i'. Example: "Auto Heavy Gun ii" with fire
        /// element and gun bullets gives line1 "A-Heavy F." and line2 "Gun II".
        /// </summary>
        public void GetShortName(out string line1, out string line2)
        {
            line1 = string.Empty;
            line2 = string.Empty;

            byte moduleType = GetModuleType();

            if (moduleType == ModuleData.WEAPON_MODULE)
            {
                string prefix = string.Empty; // F-Auto; I-Auto; E-Auto...
                string powerTag = string.Empty; // Beta, Gamma
                string elementTag = string.Empty; // F, I, E, G
                string typeTag = string.Empty; // gun, missile, beam, bomb

                string confinementTag = ""; // Lv1~5

                // When Data is not weapon data, every tag stays empty and each line comes out as a
                // single space from its format string.
                WeaponModuleData weaponData = Data as WeaponModuleData;

                if (weaponData != null)
                {
                    // All keyword checks are substring matches on this lower-cased copy. For
                    // power, the first match in the order lesser, small, heavy, burst, super wins,
                    // so "super heavy" yields Heavy.
                    string plainName = Name.ToLower();

                    // Logs the lower-cased name to the Unity console on every call for a weapon.
                    Debug.Log(plainName);

                    // automatic module has the distinctive name (Auto) start
                    if (plainName.Contains("auto")) prefix = "A-";

                    // find the bullet strength
                    if (plainName.Contains("lesser")) powerTag = "Lesser";
                    else if (plainName.Contains("small")) powerTag = "Small";
                    else if (plainName.Contains("heavy")) powerTag = "Heavy";
                    else if (plainName.Contains("burst")) powerTag = "Burst";
                    else if (plainName.Contains("super")) powerTag = "Super";

                    // element
                    if (weaponData.ElementType == WeaponModuleData.ELEMENT_FIRE) elementTag = "F.";
                    else if (weaponData.ElementType == WeaponModuleData.ELEMENT_ICE) elementTag = "I.";
                    else if (weaponData.ElementType == WeaponModuleData.ELEMENT_ELECTRIC) elementTag = "E.";
                    else if (weaponData.ElementType == WeaponModuleData.ELEMENT_GAS) elementTag = "G.";
                    
                    // type of bullet
                    if (weaponData.BulletType == WeaponModuleData.BULLET_TYPE_GUN) typeTag = "Gun";
                    else if (weaponData.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE) typeTag = "Missile";
                    else if (weaponData.BulletType == WeaponModuleData.BULLET_TYPE_BEAM) typeTag = "Beam";
                    else if (weaponData.BulletType == WeaponModuleData.BULLET_TYPE_BOMB) typeTag = "Bomb";
                    else if (weaponData.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE) typeTag = "C-Missile";

                    // find the confinement label
                    string[] photons = plainName.Split(' ');
                    // Splitting on a space never returns an empty array, so the last entry always
                    // exists. That entry is empty when the name ends with a space, and the next
                    // check skips it.
                    string lastPhoton = photons[photons.Length - 1];

                    if (!string.IsNullOrEmpty(lastPhoton) && lastPhoton.Length > 0)
                    {
                        // Only a last word that starts with 'i' becomes the tier, upper-cased,
                        // e.g. "iii" gives "III". A last word such as "gun" leaves the tier empty.
                        if (lastPhoton[0] == 'i')
                        {
                            confinementTag = lastPhoton.ToUpper();
                        }
                    }
                }

                // Empty tags still leave their separating spaces, e.g. ice with no prefix and no
                // power gives " I.".
                line1 = string.Format("{0}{1} {2}", prefix, powerTag, elementTag);
                line2 = string.Format("{0} {1}", typeTag, confinementTag);
            }
            else
            {
                // Name is empty when Data is missing, so line1 is empty then too.
                line1 = Name;
            }
        }

        /// <summary>
        /// Non-weapon types map to a fixed prefix plus Data.Style; research reuses the library
        /// prefix. Each listed type reads Data, so Data must be set. A type that is not listed
        /// gives an empty name.
        /// </summary>
        public override string GetThumbnailSpriteName()
        {
           byte t = GetModuleType();

           string spriteName = string.Empty;
            
            if(t == ModuleData.BARRACK_MODULE) spriteName = "barrack_" + Data.Style;
            else if (t == ModuleData.BRIDGE_MODULE) spriteName = "bridge_" + Data.Style;
            else if (t == ModuleData.CANTEEN_MODULE) spriteName = "canteen_" + Data.Style;
            else if(t == ModuleData.CARGO_MODULE) spriteName = "cargo_" + Data.Style;
            else if(t == ModuleData.CLOAK_MODULE) spriteName = "cloak_" + Data.Style;
            else if(t == ModuleData.ENGINE_MODULE) spriteName = "engine_" + Data.Style;
            else if(t == ModuleData.ENGINEERING_MODULE) spriteName = "engineering_" + Data.Style;
            else if(t == ModuleData.FOUNDRY_MODULE) spriteName = "foundry_" + Data.Style;
            else if (t == ModuleData.INFIRMARY_MODULE) spriteName = "infirmary_" + Data.Style;
            else if (t == ModuleData.LIBRARY_MODULE) spriteName = "library_" + Data.Style;
            else if (t == ModuleData.PRISON_MODULE) spriteName = "prison_" + Data.Style;
            else if (t == ModuleData.RADAR_MODULE) spriteName = "radar_" + Data.Style;
            else if (t == ModuleData.RESEARCH_MODULE) spriteName = "library_" + Data.Style;
            else if (t == ModuleData.SHIELD_MODULE) spriteName = "shield_" + Data.Style;
            else if (t == ModuleData.TRAINING_MODULE) spriteName = "training_" + Data.Style;
            else if (t == ModuleData.VIP_MODULE) spriteName = "vip_" + Data.Style;
            else if (t == ModuleData.WEAPON_MODULE)
            {
                // Weapon sprites are built as bullet prefix, then level, then element suffix, e.g.
                // a missile at WeaponLevel 7 with ice gives "weapon_missile_lv_5_ice". An unknown
                // bullet type leaves only the level and suffix, e.g. "3".
                WeaponModuleData wdata = Data as WeaponModuleData;

                if(wdata.BulletType == WeaponModuleData.BULLET_TYPE_GUN) spriteName = "weapon_gun_lv_";
                else if(wdata.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE) spriteName = "weapon_missile_lv_";
                else if(wdata.BulletType == WeaponModuleData.BULLET_TYPE_BEAM) spriteName = "weapon_beam_lv_";
                else if(wdata.BulletType == WeaponModuleData.BULLET_TYPE_BOMB) spriteName = "weapon_bomb_lv_";
                else if(wdata.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE) spriteName = "weapon_cluster_lv_";

                int lv = (int)wdata.WeaponLevel;

                // Values outside 1 to 5 are pulled to the nearest end, e.g. 0 becomes 1 and 7
                // becomes 5.
                lv = Mathf.Clamp(lv, 1, 5); 

                spriteName = spriteName + lv; //int into string
                
                // Any element other than the four listed, none included, adds no suffix.
                if(wdata.ElementType == WeaponModuleData.ELEMENT_ELECTRIC) spriteName = spriteName + "_electric";
                else if(wdata.ElementType == WeaponModuleData.ELEMENT_FIRE) spriteName = spriteName + "_fire";
                else if(wdata.ElementType == WeaponModuleData.ELEMENT_GAS) spriteName = spriteName + "_gas";
                else if(wdata.ElementType == WeaponModuleData.ELEMENT_ICE) spriteName = spriteName + "_ice";
            } else if (t == ModuleData.EMPTY_MODULE) {
                // The empty module is the only listed type whose sprite ignores Style.
                spriteName = "empty_module";
            } else{
                spriteName = string.Empty;
            }

            return spriteName;
        }

        /// <summary>
        /// Unlike the thumbnail, training shares the library icon here. Research and every unlisted
        /// type, the empty module included, fall back to the generic icon. A weapon with an unknown
        /// bullet type returns an empty string rather than the fallback.
        /// </summary>
        public override string GetIconSpriteName()
        {
            byte t = GetModuleType();

            string spriteName = string.Empty;

            if (t == ModuleData.WEAPON_MODULE)
            {
                WeaponModuleData wdata = Data as WeaponModuleData;

                if (wdata.BulletType == WeaponModuleData.BULLET_TYPE_GUN) spriteName = "icon_weapon_gun";
                else if (wdata.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE) spriteName = "icon_weapon_missile";
                else if (wdata.BulletType == WeaponModuleData.BULLET_TYPE_BEAM) spriteName = "icon_weapon_beam";
                else if (wdata.BulletType == WeaponModuleData.BULLET_TYPE_BOMB) spriteName = "icon_weapon_bomb";
                else if (wdata.BulletType == WeaponModuleData.BULLET_TYPE_CLUSTER_MISSILE) spriteName = "icon_weapon_cluster";               
            }
            else if (t == ModuleData.PRISON_MODULE) spriteName = "icon_prison";
            else if (t == ModuleData.BARRACK_MODULE) spriteName = "icon_barrack";
            else if (t == ModuleData.BRIDGE_MODULE) spriteName = "icon_bridge";
            else if (t == ModuleData.CANTEEN_MODULE) spriteName = "icon_canteen";
            else if (t == ModuleData.CARGO_MODULE) spriteName = "icon_cargo";
            else if (t == ModuleData.CLOAK_MODULE) spriteName = "icon_cloak";
            else if (t == ModuleData.ENGINE_MODULE) spriteName = "icon_engine";
            else if (t == ModuleData.ENGINEERING_MODULE) spriteName = "icon_engineering";
            else if (t == ModuleData.FOUNDRY_MODULE) spriteName = "icon_foundry";
            else if (t == ModuleData.INFIRMARY_MODULE) spriteName = "icon_infirmary";
            else if (t == ModuleData.TRAINING_MODULE) spriteName = "icon_library";
            else if (t == ModuleData.LIBRARY_MODULE) spriteName = "icon_library";
            else if (t == ModuleData.RADAR_MODULE) spriteName = "icon_radar";
            else if (t == ModuleData.SHIELD_MODULE) spriteName = "icon_shield";
            else if (t == ModuleData.VIP_MODULE) spriteName = "icon_vip";
            else spriteName = "icon_generic_resource";

            return spriteName;
        }

        /// <summary>
        /// Counts the rows GetAttributeInfo fills for this type: HP plus the type's own rows.
        /// Example: a shield gives 5, with index 0 for HP and 1 to 4 for capacity, reboot, recharge
        /// and auto recharge. Library is set to 0, and unlisted types such as the empty module keep
        /// only the HP row.
        /// </summary>
        public override int GetTotalAttributes()
        {
            byte t = GetModuleType();

            int attributes = 1; // +1 for Health

            if (t == ModuleData.BARRACK_MODULE) attributes += 2;
            else if (t == ModuleData.BRIDGE_MODULE) attributes += 3;
            else if (t == ModuleData.CANTEEN_MODULE) attributes += 1;
            else if (t == ModuleData.CARGO_MODULE) attributes += 3;
            else if (t == ModuleData.CLOAK_MODULE) attributes += 3;
            else if (t == ModuleData.ENGINE_MODULE) attributes += 3;
            else if (t == ModuleData.ENGINEERING_MODULE) attributes += 3;
            else if (t == ModuleData.FOUNDRY_MODULE) attributes += 1;
            else if (t == ModuleData.INFIRMARY_MODULE) attributes += 3;
            else if (t == ModuleData.LIBRARY_MODULE) attributes = 0;
            else if (t == ModuleData.PRISON_MODULE) attributes += 1;
            else if (t == ModuleData.RADAR_MODULE) attributes += 2;
            else if (t == ModuleData.RESEARCH_MODULE) attributes += 3;
            else if (t == ModuleData.SHIELD_MODULE) attributes += 4;
            else if (t == ModuleData.TRAINING_MODULE) attributes += 1;
            else if (t == ModuleData.VIP_MODULE) attributes += 2;
            else if (t == ModuleData.WEAPON_MODULE)
            {
                WeaponModuleData wdata = Data as WeaponModuleData;

                // A weapon whose element is anything but none gets a fifth row, which
                // GetAttributeInfo fills at shifted index 4.
                if (wdata.ElementType == WeaponModuleData.ELEMENT_NONE) attributes += 4; // accuracy, recharge, hulld, crewd
                else attributes += 5; // accuracy, recharge, hulld, crewd, elemental
            }

            return attributes;
        }

        /// <summary>
        /// Looks up one attribute by its display name instead of by index. The out value starts as
        /// defaultValue, and "HP" writes Data.Health before the type branch runs. The returned bool
        /// comes from the branch alone and is true when the branch recognises the name.
        /// </summary>
        public bool GetAttributeValueByName(string attributeName, out string valueAsString, string defaultValue)
        {
            byte t = GetModuleType();

            valueAsString = defaultValue;

            if(attributeName == "HP") valueAsString = Data.Health.ToString();

            if (t == ModuleData.BARRACK_MODULE)
            {
                BarrackModuleData moduleData = Data as BarrackModuleData;
                
                if (attributeName == "Crew slot") valueAsString = "+" + moduleData.CrewBonusSlot.ToString();
                else if (attributeName == "Heal rate") valueAsString = moduleData.HealRate.ToString();
                else return false;
            }
            else if (t == ModuleData.BRIDGE_MODULE)
            {
                BridgeModuleData moduleData = Data as BridgeModuleData;

                if (attributeName == "Evasion") valueAsString = "+" + moduleData.MannedShipEvasion.ToString();
                else if (attributeName == "Hull") valueAsString = "+" + moduleData.ShipHealthBonus.ToString();
                else if (attributeName == "Missile slot") valueAsString = "+" + moduleData.MagazineSizeBonus.ToString();
                else return false;
            }
            else if (t == ModuleData.CANTEEN_MODULE)
            {
                CanteenModuleData moduleData = Data as CanteenModuleData;

                if (attributeName == "Crew HP") valueAsString = "+" + moduleData.CrewHealthBonus;
                else return false;
            }
            else if (t == ModuleData.CARGO_MODULE)
            {
                CargoModuleData moduleData = Data as CargoModuleData;

                if (attributeName == "Hull") valueAsString = "+" + moduleData.ShipHealthBonus;
                else if (attributeName == "Cargo slot") valueAsString = "+" + moduleData.CargoSizeBonus;
                else if (attributeName == "Missile slot") valueAsString = "+" + moduleData.MagazineSizeBonus;
                else return false;
            }
            else if (t == ModuleData.CLOAK_MODULE)
            {
                CloakModuleData moduleData = Data as CloakModuleData;

                if(attributeName == "Duration") valueAsString = moduleData.CloakDuration.ToString();
                else if(attributeName == "Extra evasion") valueAsString = "+" + moduleData.Evasion;
                else if(attributeName == "Recharge time") valueAsString = moduleData.RechargeRate.ToString();
                else return false;
            }
            else if (t == ModuleData.ENGINE_MODULE)
            {
                // The jump charge rate is shown as a percentage, e.g. 0.25 becomes "25%".
                EngineModuleData moduleData = Data as EngineModuleData;

                if (attributeName == "Evasion") valueAsString = "+" + moduleData.EvasionBonus;
                else if (attributeName == "Jump charge rate") valueAsString = (moduleData.ChargingRate * 100) + "%";
                else if (attributeName == "Cargo slot") valueAsString = "+" + moduleData.CargoSizeBonus;
                else return false;
            }
            else if (t == ModuleData.ENGINEERING_MODULE)
            {
                EngineeringModuleData moduleData = Data as EngineeringModuleData;

                if (attributeName == "Extinguish") valueAsString = moduleData.ExtinguishRate.ToString();
                else if (attributeName == "Repair rate") valueAsString = moduleData.ModuleHealthRepairRate.ToString();
                else if (attributeName == "Hull") valueAsString = "+" + moduleData.ShipHealthBonus.ToString();
                else return false;
            }
            else if (t == ModuleData.FOUNDRY_MODULE)
            {
                FoundryModuleData moduleData = Data as FoundryModuleData;

                if (attributeName == "Ammo refill") valueAsString = moduleData.AfterBattleMissileBonus.ToString();
                else return false;
            }
            else if (t == ModuleData.INFIRMARY_MODULE)
            {
                InfirmaryModuleData moduleData = Data as InfirmaryModuleData;

                if (attributeName == "Heal rate") valueAsString = moduleData.HealRate.ToString();
                else if (attributeName == "Mass Heal rate") valueAsString = moduleData.ShipHealRate.ToString();
                else if (attributeName == "Revival chance") valueAsString = moduleData.ReviveChance.ToString();
                else return false;
            }
            else if (t == ModuleData.LIBRARY_MODULE)
            {
                return false;
            }
            else if (t == ModuleData.PRISON_MODULE)
            {
                PrisonModuleData moduleData = Data as PrisonModuleData;

                if (attributeName == "Security") valueAsString = moduleData.SecurityLevel.ToString();
                else return false;
            }
            else if (t == ModuleData.RADAR_MODULE)
            {
                RadarModuleData moduleData = Data as RadarModuleData;

                if (attributeName == "Passive Accuracy") valueAsString = "+" + moduleData.ShipAccuracyBonus;
                else if (attributeName == "Manned Accuracy") valueAsString = "+" + moduleData.ShipAccuracyBonusWhenManned;
                else return false;
            }
            else if (t == ModuleData.RESEARCH_MODULE)
            {
                ResearchModuleData moduleData = Data as ResearchModuleData;
                
                if (attributeName == "Archive research") valueAsString = "+" + moduleData.ArchiveResearchBonus;
                else if (attributeName == "Engineering research") valueAsString = "+" + moduleData.EngineeringResearchBonus;
                else if (attributeName == "Foundry research") valueAsString = "+" + moduleData.FoundryResearchBonus;
                else return false;
            }
            else if (t == ModuleData.SHIELD_MODULE)
            {
                // The two recharge times use the "#.##" custom format: at most two decimals, no
                // leading or trailing zeros. So 1.5 shows "1.5", 0.5 shows ".5" and 0 shows an
                // empty string.
                ShieldModuleData moduleData = Data as ShieldModuleData;

                if (attributeName == "Capacity") valueAsString = moduleData.ShieldBonus.ToString();
                else if (attributeName == "Reboot time") valueAsString = moduleData.ShieldRebootRate.ToString();
                else if (attributeName == "Recharge time") valueAsString = moduleData.GetMannedRechargeRate_as_SecondPerUnit().ToString("#.##");
                else if (attributeName == "Auto Recharge time") valueAsString = moduleData.GetUnmannedRechargeRate_as_SecondPerUnit().ToString("#.##");
                else return false;
            }
            else if (t == ModuleData.TRAINING_MODULE) 
            {
                TrainingModuleData moduleData = Data as TrainingModuleData;

                if (attributeName == "Crew Exp. bonus(%)") valueAsString = string.Format("{0}", moduleData.CrewExperienceBonus);
                else return false;
            }
            else if (t == ModuleData.VIP_MODULE) 
            {
                VIPModuleData moduleData = Data as VIPModuleData;

                if(attributeName == "Luxury") valueAsString = "+" + moduleData.Luxury;
                else if(attributeName == "Gold bonus(%)")  valueAsString = string.Format("{0}", moduleData.GoldBonus * 100);                
            }
            else if (t == ModuleData.WEAPON_MODULE)
            {
                // Electric and fire names must match exactly, while gas and ice are found by
                // substring. That way the labels "Gas Duration(sec)" and "Ice Duration(sec)" built
                // by GetAttributeInfo still match. Asking for an element row of a weapon with
                // another element returns false and keeps defaultValue.
                WeaponModuleData moduleData = Data as WeaponModuleData;

                if (attributeName == "Accuracy") valueAsString = moduleData.BaseAccuracy.ToString();
                else if (attributeName == "Recharge time") valueAsString = string.Format("{0}", moduleData.RechargeRate);
                else if (attributeName == "Hull damage") valueAsString = moduleData.HullDamagesPerShot.ToString();
                else if (attributeName == "Crew damage") valueAsString = moduleData.CrewDamagesPerShot.ToString();
                else if (attributeName == "Electric Duration")
                {
                    if(moduleData.ElementType == WeaponModuleData.ELEMENT_ELECTRIC) valueAsString = string.Format("{0}", moduleData.ElectricDamageDurationPerShot);
                    else return false;
                }
                else if (attributeName == "Fire Chance(%)")
                {
                    if(moduleData.ElementType == WeaponModuleData.ELEMENT_FIRE) valueAsString = string.Format("{0}", moduleData.FireChance);
                    else return false;
                }
                else if (attributeName.IndexOf("Gas Duration") != -1)
                {
                    if(moduleData.ElementType == WeaponModuleData.ELEMENT_GAS) valueAsString = string.Format("{0}", moduleData.GasDamageDurationPerShot);
                    else return false;
                }

                else if (attributeName.IndexOf("Ice Duration") != -1)
                {
                    if(moduleData.ElementType == WeaponModuleData.ELEMENT_ICE) valueAsString = string.Format("{0}", moduleData.IceDamageDurationPerShot);
                    else return false;
                }
                else return false;
            }
            else return false;

            return true;
        }

        /// <summary>
        /// Fills one attribute row. Index 0 is HP for every type; the index is then shifted down by
        /// one, so each type's own rows start at 0. For index 0 the shifted value is -1, which no
        /// branch matches, so HP stays. An index past the type's rows still returns true with both
        /// strings empty; GetTotalAttributes gives the row count.
        /// </summary>
        public override bool GetAttributeInfo(int index, out string name, out string valueAsString)
        {
            name = string.Empty;
            valueAsString = string.Empty;

            if (index == 0) 
            {
                name = "HP";
                valueAsString = Data.Health.ToString();
            }

            index--;

            byte t = GetModuleType();

            // Each branch downcasts Data to the subclass for its type. If Data is another
            // subclass, the cast gives null and reading a field throws.
            if (t == ModuleData.BARRACK_MODULE)
            {
                BarrackModuleData moduleData = Data as BarrackModuleData;

                if (index == 0)
                {
                    name = "Crew slot";
                    valueAsString = "+" + moduleData.CrewBonusSlot;
                }
                else if (index == 1)
                {
                    name = "Heal rate";
                    valueAsString = moduleData.HealRate.ToString();
                }
            }
            else if (t == ModuleData.BRIDGE_MODULE)
            {
                BridgeModuleData moduleData = Data as BridgeModuleData;

                if (index == 0)
                {
                    name = "Evasion";
                    valueAsString = "+" + moduleData.MannedShipEvasion;
                }
                else if (index == 1)
                {
                    name = "Hull";
                    valueAsString = "+" + moduleData.ShipHealthBonus;
                }
                else if (index == 2)
                {
                    name = "Missile slot";
                    valueAsString = "+" + moduleData.MagazineSizeBonus;
                }
            }
            else if (t == ModuleData.CANTEEN_MODULE)
            {
                CanteenModuleData moduleData = Data as CanteenModuleData;

                if (index == 0)
                {
                    name = "Crew HP";
                    valueAsString = "+" + moduleData.CrewHealthBonus;
                }
            }
            else if (t == ModuleData.CARGO_MODULE)
            {
                CargoModuleData moduleData = Data as CargoModuleData;

                if (index == 0)
                {
                    name = "Hull";
                    valueAsString = "+" + moduleData.ShipHealthBonus;
                }
                else if (index == 1)
                {
                    name = "Cargo slot";
                    valueAsString = "+" + moduleData.CargoSizeBonus;
                }
                else if (index == 2)
                {
                    name = "Missile slot";
                    valueAsString = "+" + moduleData.MagazineSizeBonus;
                }
            }
            else if (t == ModuleData.CLOAK_MODULE)
            {
                CloakModuleData moduleData = Data as CloakModuleData;

                if (index == 0)
                {
                    name = "Duration";
                    valueAsString = moduleData.CloakDuration.ToString();
                }
                else if (index == 1)
                {
                    name = "Extra evasion";
                    valueAsString = "+" + moduleData.Evasion;
                }
                else if (index == 2)
                {
                    name = "Recharge time";
                    valueAsString = moduleData.RechargeRate.ToString();
                }
            }
            else if (t == ModuleData.ENGINE_MODULE)
            {
                EngineModuleData moduleData = Data as EngineModuleData;

                if (index == 0)
                {
                    name = "Evasion";
                    valueAsString = "+" + moduleData.EvasionBonus;
                }
                else if (index == 1)
                {
                    name = "Jump charge rate";
                    valueAsString = (moduleData.ChargingRate * 100) + "%";
                }
                else if (index == 2)
                {
                    name = "Cargo slot";
                    valueAsString = moduleData.CargoSizeBonus.ToString();
                }
            }
            else if (t == ModuleData.ENGINEERING_MODULE)
            {
                EngineeringModuleData moduleData = Data as EngineeringModuleData;
                
                if (index == 0)
                {
                    name = "Extinguish";
                    valueAsString = moduleData.ExtinguishRate.ToString();
                }
                else if (index == 1)
                {
                    name = "Repair rate";
                    valueAsString = moduleData.ModuleHealthRepairRate.ToString();
                }
                else if (index == 2)
                {
                    name = "Hull";
                    valueAsString = moduleData.ShipHealthBonus.ToString();
                }
            }
            else if (t == ModuleData.FOUNDRY_MODULE)
            {
                FoundryModuleData moduleData = Data as FoundryModuleData;

                if (index == 0)
                {
                    name = "Ammo refill";
                    valueAsString = moduleData.AfterBattleMissileBonus.ToString();
                }
            }
            else if (t == ModuleData.INFIRMARY_MODULE)
            {
                InfirmaryModuleData moduleData = Data as InfirmaryModuleData;

                if (index == 0)
                {
                    name = "Heal rate";
                    valueAsString = moduleData.HealRate.ToString();
                }
                else if (index == 1)
                {
                    name = "Mass heal rate";
                    valueAsString = moduleData.ShipHealRate.ToString();
                }
                else if (index == 2)
                {
                    name = "Revival chance";
                    valueAsString = moduleData.ReviveChance.ToString();
                }
            }
            else if (t == ModuleData.LIBRARY_MODULE)
            {
                // Library is the only listed type with no rows at all, which matches the 0 from
                // GetTotalAttributes, so even index 0 returns false here.
                return false;
            }
            else if (t == ModuleData.PRISON_MODULE)
            {
                PrisonModuleData moduleData = Data as PrisonModuleData;

                if (index == 0)
                {
                    name = "Security";
                    valueAsString = moduleData.SecurityLevel.ToString();
                }
            }
            else if (t == ModuleData.RADAR_MODULE)
            {
                RadarModuleData moduleData = Data as RadarModuleData;

                if (index == 0)
                {
                    name = "Passive Accuracy";
                    valueAsString = "+" + moduleData.ShipAccuracyBonus;
                }
                else if (index == 1)
                {
                    name = "Manned Accuracy";
                    valueAsString = "+" + moduleData.ShipAccuracyBonusWhenManned;
                }
            }
            else if (t == ModuleData.RESEARCH_MODULE)
            {
                ResearchModuleData moduleData = Data as ResearchModuleData;

                if (index == 0)
                {
                    name = "Archive research";
                    valueAsString = "+" + moduleData.ArchiveResearchBonus;
                }
                else if (index == 1)
                {
                    name = "Engineering research";
                    valueAsString = "+" + moduleData.EngineeringResearchBonus;
                }
                else if (index == 2)
                {
                    name = "Foundry research";
                    valueAsString = "+" + moduleData.FoundryResearchBonus;
                }
            }
            else if (t == ModuleData.SHIELD_MODULE)
            {
                ShieldModuleData moduleData = Data as ShieldModuleData;

                if (index == 0)
                {
                    name = "Capacity";
                    valueAsString = moduleData.ShieldBonus.ToString();
                }
                else if (index == 1)
                {
                    name = "Reboot time";
                    valueAsString = moduleData.ShieldRebootRate.ToString();
                }
                else if (index == 2)
                {
                    name = "Recharge time";
                    valueAsString = moduleData.GetMannedRechargeRate_as_SecondPerUnit().ToString("#.##");
                }
                else if (index == 3)
                {
                    name = "Auto Recharge time";
                    valueAsString = moduleData.GetUnmannedRechargeRate_as_SecondPerUnit().ToString("#.##");
                }
            }
            else if (t == ModuleData.TRAINING_MODULE)
            {
                TrainingModuleData moduleData = Data as TrainingModuleData;

                if (index == 0)
                {
                    name = "Crew Exp. bonus(%)";
                    valueAsString = string.Format("{0}", moduleData.CrewExperienceBonus);
                }
            }
            else if (t == ModuleData.VIP_MODULE)
            {
                VIPModuleData moduleData = Data as VIPModuleData;

                if (index == 0)
                {
                    name = "Luxury";
                    valueAsString = "+" + moduleData.Luxury;
                }
                else if (index == 1)
                {
                    name = "Gold chance(%)";
                    valueAsString = string.Format("{0}", moduleData.GoldChance * 100);
                }
            }
            else if (t == ModuleData.WEAPON_MODULE) // In case of weapons
            {
                // Rows 0 to 3 are shared by all weapons. Row 4 exists only for electric, fire, gas
                // and ice, matching the extra element row counted by GetTotalAttributes.
                WeaponModuleData moduleData = Data as WeaponModuleData;

                // Ordinary weapons properties
                if (index == 0)
                {
                    name = "Accuracy";
                    valueAsString = moduleData.BaseAccuracy.ToString();
                }
                if (index == 1)
                {
                    name = "Recharge time";
                    valueAsString = moduleData.RechargeRate.ToString();
                }
                if (index == 2)
                {
                    name = "Hull damage";
                    valueAsString = moduleData.HullDamagesPerShot.ToString();
                }
                if (index == 3)
                {
                    name = "Crew damage";
                    valueAsString = moduleData.CrewDamagesPerShot.ToString();
                }

                // Element weapons have difference weapon properties
                if (moduleData.ElementType == WeaponModuleData.ELEMENT_ELECTRIC)
                {
                    if (index == 4)
                    {
                        name = "Electric Duration";
                        valueAsString = string.Format("{0}", moduleData.ElectricDamageDurationPerShot);
                    }
                }
                else if (moduleData.ElementType == WeaponModuleData.ELEMENT_FIRE)
                {
                    if (index == 4)
                    {
                        name = "Fire Chance(%)";
                        valueAsString = string.Format("{0}", moduleData.FireChance);
                    }
                }
                else if (moduleData.ElementType == WeaponModuleData.ELEMENT_GAS)
                {
                    if (index == 4)
                    {
                        name = "Gas Duration(sec)";
                        valueAsString = string.Format("{0}", moduleData.GasDamageDurationPerShot);
                    }
                }
                else if (moduleData.ElementType == WeaponModuleData.ELEMENT_ICE)
                {
                    if (index == 4)
                    {
                        name = "Ice Duration(sec)";
                        valueAsString = string.Format("{0}", moduleData.IceDamageDurationPerShot);
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Orders by module type, then, for weapons, by bullet type and then by element. Other
        /// modules of the same type compare equal. Anything that is not a ModuleItem, null
        /// included, also compares equal. Weapon items must carry WeaponModuleData, because the
        /// cast results are dereferenced.
        /// </summary>
        public override int CompareTo(object obj)
        {
            ModuleItem otherItem = obj as ModuleItem;
            
            if (otherItem == null) return 0;

            byte t1 = GetModuleType();
            byte t2 = otherItem.GetModuleType();

            // The type bytes are compared numerically, so lower type numbers come first.
            int result = t1.CompareTo(t2);

            if(result != 0) return result;

            if (t1 == ModuleData.WEAPON_MODULE)
            {
                byte b1 = (Data as WeaponModuleData).BulletType;
                byte b2 = (otherItem.Data as WeaponModuleData).BulletType;

                result = b1.CompareTo(b2);

                if(result != 0) return result;
                
                byte e1 = (Data as WeaponModuleData).ElementType;
                byte e2 = (otherItem.Data as WeaponModuleData).ElementType;

                return e1.CompareTo(e2);
            }

            return 0;
        }

        /// <summary>
        /// Reads Data.Rarity, so Data must be set. A rarity outside the seven levels keeps the
        /// "Normal" label.
        /// </summary>
        public string GetRarityLabel()
        {
            string label = "Normal";

            switch (Data.Rarity)
            {
                case ModuleData.RARITY_LEVEL_1: label = "Prototype"; break;
                case ModuleData.RARITY_LEVEL_2: label = "Normal"; break;
                case ModuleData.RARITY_LEVEL_3: label = "Uncommon"; break;
                case ModuleData.RARITY_LEVEL_4: label = "Rare"; break;
                case ModuleData.RARITY_LEVEL_5: label = "Super Rare"; break;
                case ModuleData.RARITY_LEVEL_6: label = "Ultra Rare"; break;
                case ModuleData.RARITY_LEVEL_7: label = "Unique"; break;
            }

            return label;
        }
    }

    /// <summary>
    /// Sorts module items by the single integer from MakeOrderingKeyFrom. Like CompareTo, it ranks
    /// weapons of one type by bullet type first; it then uses OrderingKey where CompareTo uses the
    /// element.
    /// </summary>
    public class ModuleItemComparer : IComparer<ModuleItem>
    {
        public ModuleItemComparer()
        {
        }

        /// <summary>
        /// Neither argument may be null, since the key builder reads from the item.
        /// </summary>
        public int Compare(ModuleItem x, ModuleItem y)
        {
            int xKey = MakeOrderingKeyFrom(x);
            int yKey = MakeOrderingKeyFrom(y);

            return xKey.CompareTo(yKey);
        }

        /// <summary>
        /// Packs module type, bullet type and OrderingKey into decimal fields: 100000 per type and
        /// 1000 per bullet type. Example: a weapon with bullet type 2 and OrderingKey 15 gets
        /// 100000 times its type plus 2015. The fields stay separate only while OrderingKey is 0 to
        /// 999 and the bullet type is below 100. The largest byte type, 255, gives 25,500,000,
        /// which fits in an int.
        /// </summary>
        public static int MakeOrderingKeyFrom(ModuleItem item)
        {
            // module
            int key = 100000 * item.GetModuleType();

            // bullet type
            if (item.GetModuleType() == ModuleData.WEAPON_MODULE)
            {
                byte bulletType = (item.Data as WeaponModuleData).BulletType;
                key += (1000 * bulletType);
            }

            // ordering key(bullet power level)
            key += item.OrderingKey;

            return key;
        }
    }
}
