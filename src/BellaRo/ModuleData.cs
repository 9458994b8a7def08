/*
 * Base record for ship modules. It holds shared health, option and catalogue fields, defines the
 * binary format they share, and provides a factory from room-type code to subclass. Loading goes
 * through CreateModuleData, then RestoreData with the stream's format version. Each subclass
 * override calls the base first, so base fields always precede its own. WriteData always writes
 * the newest layout, and CopyFrom copies base state before subclass fields.
 */
using System.IO;
using UnityEngine;
using BellaRo;

namespace BellaRo
{
	public class ModuleData
	{
		/// <summary>
		/// The only key GetAttributeInfo recognizes at this level; the method is virtual, so
		/// subclasses can add keys.
		/// </summary>
		public const int ATTRKEY_HP = 1;

		// Module types are the room codes (Settings.ROOM_*).
		public const byte BARRACK_MODULE = Settings.ROOM_BARRACK;
		public const byte BRIDGE_MODULE = Settings.ROOM_BRIDGE;
		public const byte WEAPON_MODULE = Settings.ROOM_WEAPON;
		public const byte ENGINE_MODULE = Settings.ROOM_ENGINE;
		public const byte CANTEEN_MODULE = Settings.ROOM_CANTEEN;
		public const byte ENGINEERING_MODULE = Settings.ROOM_ENGINEERING;
		public const byte CARGO_MODULE = Settings.ROOM_CARGO;
		public const byte SHIELD_MODULE = Settings.ROOM_SHIELD;
		public const byte RADAR_MODULE = Settings.ROOM_RADAR;
		public const byte CLOAK_MODULE = Settings.ROOM_CLOAK;
		public const byte TRAINING_MODULE = Settings.ROOM_TRAINING;
		public const byte LIBRARY_MODULE = Settings.ROOM_LIBRARY;
		public const byte INFIRMARY_MODULE = Settings.ROOM_INFIRMARY;
		public const byte PRISON_MODULE = Settings.ROOM_PRISON;
		public const byte VIP_MODULE = Settings.ROOM_VIP;
		public const byte RESEARCH_MODULE = Settings.ROOM_RESEARCH;
		public const byte FOUNDRY_MODULE = Settings.ROOM_FOUNDRY;
		public const byte EMPTY_MODULE = Settings.ROOM_EMPTY;

		/// <summary>
		/// Rarity levels 1 (Prototype) to 7 (Unique), Settings.MODULE_ITEM_NUMBER_OF_TOTAL_RARITY_LEVELS in all;
		/// 0 reads as Normal.
		/// </summary>
		public const int RARITY_LEVEL_1 = 1;
		public const int RARITY_LEVEL_2 = 2;
		public const int RARITY_LEVEL_3 = 3;
		public const int RARITY_LEVEL_4 = 4;
		public const int RARITY_LEVEL_5 = 5;
		public const int RARITY_LEVEL_6 = 6;
		public const int RARITY_LEVEL_7 = 7;

		/// <summary>
		/// EmptySpaceModuleData reuses this byte to hold its substitute room type.
		/// </summary>
		public byte Style; //OPTIONS 
		public byte BaseOptions;
		public byte Option; //option that modulemanager sets
		public byte Health;
		public byte HealthDamages;
		public byte TutorialReferID;


		/// <summary>
		/// Starts empty rather than null; WriteData substitutes "Unnamed" for null or empty values.
		/// </summary>
		public string ItemName = string.Empty;
		public int RedemptionPrice;
		public string ShortBriefText;
		public string LongBriefText;
		public int OrderingKey;
		public int Rarity;

		public ModuleData() { }

		/// <summary>
		/// Reads in the fixed order WriteData writes; each version gate adds fields that exist only
		/// from that version on, and fields behind a closed gate keep their current values.
		/// Example: version 30 reads the five bytes, TutorialReferID, ItemName and RedemptionPrice,
		/// then stops, leaving the brief texts, OrderingKey and Rarity untouched.
		/// </summary>
		public virtual void RestoreData(System.IO.BinaryReader reader, int version)
		{
			Health = reader.ReadByte();
			HealthDamages = reader.ReadByte();
			BaseOptions = reader.ReadByte();
			Option = reader.ReadByte();
			Style = reader.ReadByte();
			if (version >= 20)
			{
				TutorialReferID = reader.ReadByte();
			}
			if (version >= 26)
			{
				ItemName = reader.ReadString();
				RedemptionPrice = reader.ReadInt32();
			}
			if (version >= 36)
			{
				ShortBriefText = reader.ReadString();
				LongBriefText = reader.ReadString();
			}
			if (version >= 51)
			{
				OrderingKey = reader.ReadInt32();
			}
			if (version >= 52)
			{
				Rarity = reader.ReadInt32();
			}
		}

		/// <summary>
		/// Writes every field with no version gates, so its output lines up with RestoreData only
		/// when read back with version 52 or later.
		/// </summary>
		public virtual void WriteData(System.IO.BinaryWriter writer)
		{
			writer.Write(Health);
			writer.Write(HealthDamages);
			writer.Write(BaseOptions);
			writer.Write(Option);
			writer.Write(Style);
			writer.Write(TutorialReferID);
			// BinaryWriter.Write(string) throws on null, so placeholders replace null or empty
			// strings; they read back as ordinary text, so an empty name round-trips as "Unnamed".
			var itemName = ItemName;
			if (string.IsNullOrEmpty(itemName)) itemName = "Unnamed";
			writer.Write(itemName);
			writer.Write(RedemptionPrice);
			var shortBriefText = ShortBriefText;
			if (string.IsNullOrEmpty(shortBriefText)) shortBriefText = "-";
			writer.Write(shortBriefText);
			var longBriefText = LongBriefText;
			if (string.IsNullOrEmpty(longBriefText)) longBriefText = "-";
			writer.Write(longBriefText);
			writer.Write(OrderingKey);
			writer.Write(Rarity);
		}

		/// <summary>
		/// Maps a room-type code to a fresh, default-valued subclass for RestoreData to fill. Codes
		/// with no branch log an error and return null, so callers must check the result. Some
		/// names differ from the room name: HealingZone gives InfirmaryModuleData and ShieldRoom
		/// gives ShieldModuleData.
		/// </summary>
		public static ModuleData CreateModuleData(byte moduleType)
		{
			ModuleData moduleData = null;

			if (moduleType == (byte)RoomType.Barrack)
			{
				moduleData = new BarrackModuleData();
			}
			else if (moduleType == (byte)RoomType.Bridge)
			{
				moduleData = new BridgeModuleData();
			}
			else if (moduleType == (byte)RoomType.Canteen)
			{
				moduleData = new CanteenModuleData();
			}
			else if (moduleType == (byte)RoomType.Cargo)
			{
				moduleData = new CargoModuleData();
			}
			else if (moduleType == (byte)RoomType.Cloak)
			{
				moduleData = new CloakModuleData();
			}
			else if (moduleType == (byte)RoomType.Engine)
			{
				moduleData = new EngineModuleData();
			}
			else if (moduleType == (byte)RoomType.Engineering)
			{
				moduleData = new EngineeringModuleData();
			}
			else if (moduleType == (byte)RoomType.Foundry)
			{
				moduleData = new FoundryModuleData();
			}
			else if (moduleType == (byte)RoomType.HealingZone)
			{
				moduleData = new InfirmaryModuleData();
			}
			else if (moduleType == (byte)RoomType.Library)
			{
				moduleData = new LibraryModuleData();
			}
			else if (moduleType == (byte)RoomType.Prison)
			{
				moduleData = new PrisonModuleData();
			}
			else if (moduleType == (byte)RoomType.Radar)
			{
				moduleData = new RadarModuleData();
			}
			else if (moduleType == (byte)RoomType.Research)
			{
				moduleData = new ResearchModuleData();
			}
			else if (moduleType == (byte)RoomType.ShieldRoom)
			{
				moduleData = new ShieldModuleData();
			}
			else if (moduleType == (byte)RoomType.Training)
			{
				moduleData = new TrainingModuleData();
			}
			else if (moduleType == (byte)RoomType.VIPRoom)
			{
				moduleData = new VIPModuleData();
			}
			else if (moduleType == (byte)RoomType.Weapon)
			{
				moduleData = new WeaponModuleData();
			}
			else if (moduleType == (byte)RoomType.Artillery)
			{
				moduleData = new ArtilleryModuleData();
			}
			else if (moduleType == (byte)RoomType.EmptySpace)
			{
				moduleData = new EmptySpaceModuleData();
			}
			else
			{
				Debug.LogError("Unsupported module data: " + moduleType);
			}

			return moduleData;
		}

		/// <summary>
		/// Copies the base bytes plus OrderingKey and Rarity; ItemName, RedemptionPrice and the
		/// brief texts stay as they are on this instance.
		/// </summary>
		public virtual void CopyFrom(ModuleData other)
		{
			this.Style = other.Style;
			this.BaseOptions = other.BaseOptions;
			this.Option = other.Option;
			this.Health = other.Health;
			this.HealthDamages = other.HealthDamages;
			this.TutorialReferID = other.TutorialReferID;

			OrderingKey = other.OrderingKey;
			Rarity = other.Rarity;
		}

		/// <summary>
		/// Both outputs start empty so every path assigns them; returns true with "HP" and Health
		/// as text for ATTRKEY_HP, for example Health 12 gives "12", and false for any other key.
		/// </summary>
		public virtual bool GetAttributeInfo(int attrKey, out string attrName, out string attrValueAsString)
		{
			attrName = string.Empty;
			attrValueAsString = string.Empty;
			switch (attrKey)
			{
				case ATTRKEY_HP:
					attrName = "HP";
					attrValueAsString = Health.ToString();
					return true;
			}
			return false;
		}
	}
}
