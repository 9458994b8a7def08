/*
 * Value type for one map beacon: grid position, level, a byte index whose values 250 to 254 mark
 * special planets, and an integer key. The key drives the constructor's generated name, the
 * blank-planet layout, the rarity and shop hiding. GetPlanetType turns the index into a planet
 * type and falls back to blank for ordinary indexes or locked features. BeaconBlankPlanetKey and
 * its group helpers choose how a blank planet looks. WriteData and RestoreData store the five
 * numeric fields in one fixed order.
 */
using System;
using BellaRo.Universe;
using BellaRo.Universe.Data;
using UnityEngine;
using System.IO;

namespace BellaRo
{
    public struct Beacon
    {
        public const byte SPECIAL_BEACON_INDEX_PLANET_BLANK = 250;
        public const byte SPECIAL_BEACON_INDEX_PLANET_SHOP = 251;
        public const byte SPECIAL_BEACON_INDEX_PLANET_HANGAR = 252;
        public const byte SPECIAL_BEACON_INDEX_PLANET_STARGATE = 253;
        public const byte SPECIAL_BEACON_INDEX_PLANET_ARENA = 254;

        /// <summary>
        /// Planet types as GetPlanetType returns them (Settings.PLANET_*). Every ordinary beacon is a
        /// blank planet, where quests, tokens and bookmarks play.
        /// </summary>
        public const int TYPE_ANCIENT = Settings.PLANET_BLANK;
        public const int TYPE_SHOP = Settings.PLANET_SHOP;
        public const int TYPE_HANGAR = Settings.PLANET_HANGAR;
        public const int TYPE_STARGATE = Settings.PLANET_STARGATE;
        public const int TYPE_ARENA = Settings.PLANET_ARENA;

        /// <summary>
        /// All-zero beacon that IsEmpty recognises. Building it calls StarNameGenerator when the
        /// type is initialised.
        /// </summary>
        public static readonly Beacon Empty = new Beacon(0, 0, 0, 0, 0);

        public int x;
        public int y;
        public int level;
        public byte index;
        public int key;
        public string name;

        public Beacon(int x, int y, int level, int index, int key)
        {
            this.x = x;
            this.y = y;
            this.level = level;
            this.index = (byte)index;
            this.key = key;
            
			this.name = StarNameGenerator.Instance.Generate(key);
        }

		/// <summary>
		/// Maps key % 100 to a layout number from 0 to 8. Examples: key 1234 gives 34, then 1234 %
		/// 3 = 1. Key 1260 gives 60, then 3. Key 1275 gives 75, then 7. Key 1290 gives 90, then 8.
		/// </summary>
		public int BeaconBlankPlanetKey
		{
            get
			{
				int key2 = key % 100;
				
				if(key2 <= 55) { // 55% chance got normal plane
					return key % 3;
				} else if(key2 <= 70) { // 15% chance for abandoned station
					return 3 + (key % 3);
				} else if(key2 <= 85) { // 15% chance for new earth
					return 6 + (key % 2);
				} else if(key2 <= 100) { // 15% chance for asteroids
					return 8;
				} else {
					return 0;
				}
			}
		}

		/// <summary>
		/// Gives the key's position within its group. Example: key 4 is an abandoned station and
		/// gives 1, and key 7 also gives 1. Asteroids always give 0.
		/// </summary>
		public int GetNormailzedBeaconBlankPlanetKeyByGroup(){
			int key = BeaconBlankPlanetKey;

			switch(BeaconBlankPlanetGroup)
			{
			    case BeaconBlankPlanetGroupEnum.Normal:
				return key;

			    case BeaconBlankPlanetGroupEnum.AbandonedSpaceStation:
			    return key - 3;

			    case BeaconBlankPlanetGroupEnum.NewEarth:
			    return key - 6;

				case BeaconBlankPlanetGroupEnum.Asteroids:
			    return 0;
				
			    default:
				return key;
			}
		}

		public enum BeaconBlankPlanetGroupEnum {
			Normal,
			AbandonedSpaceStation,
			NewEarth,
			Asteroids
		}

		public BeaconBlankPlanetGroupEnum BeaconBlankPlanetGroup
		{
			get
			{
			    int key = BeaconBlankPlanetKey;

				if(key >= 0 && key <= 2) {
					return BeaconBlankPlanetGroupEnum.Normal;
				} else if (key >= 3 && key <= 5) {
					return BeaconBlankPlanetGroupEnum.AbandonedSpaceStation;
				} else if(key >= 6 && key <= 7) {
					return BeaconBlankPlanetGroupEnum.NewEarth;
				} else if (key == 8) {
					return BeaconBlankPlanetGroupEnum.Asteroids;
				} else {
					return BeaconBlankPlanetGroupEnum.Normal;
				}

			}
		}

        public static bool IsEmpty(Beacon beacon) {
            return beacon.x == 0 && beacon.y == 0 && beacon.level == 0 && beacon.index == 0 && beacon.key == 0;
        }
		
		/// <summary>
		/// Reads unlocks and progress from Game.Current's player profile, so that profile must
		/// exist before this is called.
		/// </summary>
		public int GetPlanetType() 
		{
			if(index == SPECIAL_BEACON_INDEX_PLANET_BLANK) {
				return Settings.PLANET_BLANK;
			} else if(index == SPECIAL_BEACON_INDEX_PLANET_SHOP && Game.Current.CurrentPlayerProfile.IsUnlockShop) {
				return Settings.PLANET_SHOP;
			} else if(index == SPECIAL_BEACON_INDEX_PLANET_HANGAR && Game.Current.CurrentPlayerProfile.IsUnlockHangar) {
				return Settings.PLANET_HANGAR;
			} else if(index == SPECIAL_BEACON_INDEX_PLANET_STARGATE && Game.Current.CurrentPlayerProfile.IsUnlockStarGate) {
				return Settings.PLANET_STARGATE;
			} else if(index == SPECIAL_BEACON_INDEX_PLANET_ARENA && Game.Current.CurrentPlayerProfile.OverallProgress >= 5f) {
				return Settings.PLANET_ARENA;
			}

			return Settings.PLANET_BLANK;
		}

		/// <summary>
		/// Example: key 33 gives 33 % 16 = 1, so it returns 2. Only one key value in sixteen is
		/// rare.
		/// </summary>
		public int GetBeaconType()
		{
			int type = key % 16;

			if(type == 0) {
				return 1; // rare
			} if(type < 3) {
				return 2; // uncommon
			} else {
				return 3; // common
			}
		}

		/// <summary>
		/// The multiply is done in long so a large y does not overflow int. IDs stay distinct only
		/// while x stays within 0 to 1499. Example: x 20 and y 3 give 4520.
		/// </summary>
		public long GetBeaconID()
		{
			long bid = (long)y * 1500 + x;
			return bid;
		}

        /// <summary>
        /// Uses the default struct constructor, so the name comes from data and not from
        /// StarNameGenerator.
        /// </summary>
        public static Beacon CreateFromBeaconData(BeaconData data)
        {
            return new Beacon { x = data.x, y = data.y, level = data.level, index = data.index, name = data.name, key = data.key };
        }

        /// <summary>
        /// The name is not written. RestoreData must read the fields in this same order, and it
        /// leaves name unchanged.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(x);
            writer.Write(y);
            writer.Write(level);
            writer.Write(index);
            writer.Write(key);
        }

        public void RestoreData(BinaryReader reader, int version)
        {
            x = reader.ReadInt32();
            y = reader.ReadInt32();
            level = reader.ReadInt32();
            index = reader.ReadByte();
            key = reader.ReadInt32();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// == and != compare only x, y and key, while Equals uses ValueType.Equals, which compares
        /// every field.
        /// </summary>
        public static bool operator ==(Beacon b1, Beacon b2)
        {
            return b1.x == b2.x && b1.y == b2.y && b1.key == b2.key;
        }

        public static bool operator !=(Beacon b1, Beacon b2)
        {
            return b1.x != b2.x || b1.y != b2.y || b1.key != b2.key;
        }

        /// <summary>
        /// Example: returns true for key 12 and false for key 15.
        /// </summary>
        public static bool HideShopBeaconCondition(Beacon beaconShop)
        {
            return beaconShop.key % 5 > 0;
        }
    }
}
