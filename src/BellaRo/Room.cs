/*
 * Represents one room of a ship: a type code, the blocks it occupies, an optional module and a
 * left and right door. Static helpers map type codes to display names, sizes in blocks and UV
 * values, and map names back to codes. `WriteData` and `RestoreData` use a matching binary layout:
 * a block count, each block's ship index and data, then a one-byte module flag. The restore step
 * looks blocks up in `Ship.Blocks`, so those blocks must exist before a room is restored.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BellaRo
{

	public class Room
	{
		// Room type codes (Settings.ROOM_*) under the names the callers use.
		public const byte TYPE_NONE = Settings.ROOM_NONE;
		/// <summary>
		/// Several names share one code: `TYPE_ENERGY_CANON`, `ROOMTYPE_WEAPON` and `Turret` all
		/// equal `ROOM_WEAPON`, so they compare equal wherever room types are checked.
		/// </summary>
		public const byte TYPE_BRIDGE = Settings.ROOM_BRIDGE;
		public const byte TYPE_ENERGY_CANON = Settings.ROOM_WEAPON;
		public const byte TYPE_ENGINE = Settings.ROOM_ENGINE;
		public const byte TYPE_INFIRMARY = Settings.ROOM_INFIRMARY;
		public const byte TYPE_EMPTY_SPACE = Settings.ROOM_EMPTY;
		public const byte ROOMTYPE_BARRACK = Settings.ROOM_BARRACK;
		public const byte ROOMTYPE_WEAPON = Settings.ROOM_WEAPON;
		public const byte ROOMTYPE_ENGINE = Settings.ROOM_ENGINE;
		public const byte ROOMTYPE_CARGO = Settings.ROOM_CARGO;
		public const byte ROOMTYPE_EMPTY = Settings.ROOM_EMPTY;
		public const byte Barrack = Settings.ROOM_BARRACK;
		public const byte Bridge = Settings.ROOM_BRIDGE;
		public const byte Turret = Settings.ROOM_WEAPON;
		public const byte Engine = Settings.ROOM_ENGINE;
		public const byte Engineering = Settings.ROOM_ENGINEERING;
		public const byte Cargo = Settings.ROOM_CARGO;
		public const byte Shield = Settings.ROOM_SHIELD;
		public const byte Radar = Settings.ROOM_RADAR;
		public const byte Cloak = Settings.ROOM_CLOAK;
		public const byte Prison = Settings.ROOM_PRISON;
		public const byte VIP = Settings.ROOM_VIP;
		public const byte EmptySpace = Settings.ROOM_EMPTY;

		public Module			Module;
		public List<Block>		Blocks;
		public byte				RoomType;
		public DoorController	LeftDoor;
		public DoorController	RightDoor;

		/// <summary>
		/// `Module` and both doors start as null and are assigned by other code.
		/// </summary>
		public Room(byte roomType, Ship ship)
		{
			RoomType = roomType;
			Blocks = new List<Block>();

			Ship = ship;
		}

		public Ship				Ship			{ get; private set; }

		/// <summary>
		/// Uses literal codes rather than the `Settings` constants; unlisted codes return an empty
		/// string.
		/// </summary>
		public static string GetRoomTypeAsString(byte roomType)
		{
			switch(roomType)
			{
			case 1:
				return "Barrack";
			case 2:
				return "Bridge";
			case 3:
				return "Weapon";
			case 4:
				return "Engine";
			case 5:
				return "Canteen";
			case 6:
				return "Engineering";
			case 7:
				return "Cargo";
			case 8:
				return "Shield";
			case 9:
				return "Radar";
			case 10:
				return "Cloak";
			case 11:
				return "Training";
			case 12:
				return "Library";
			case 13:
				return "Infirmary";
			case 14:
				return "Prison";
			case 15:
				return "VIP";
			case 16:
				return "Research";
			case 17:
				return "Foundry";
			case 18:
				return "Artillery";
			case 90:
				return "Empty";
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the size of the room, determines how many Blocks must be available to build this room
		/// </summary>
		/// <returns>The room size.</returns>
		/// <param name="roomType">Room type.</param>
		public static int GetRoomSize(byte roomType)
		{
			// Unlisted codes, including 90, fall through to a size of 1. Codes 1, 3, 4 and 14 take
			// one block, and the other listed codes take two.
			switch(roomType)
			{
			case 1:			// 兵營
				return 1;

			case 2:			// 艦橋
				return 2;

			case 3:			// 武器
				return 1;

			case 4:			// 引擎
				return 1;

			case 5:			// 餐廳
				return 2;

			case 6:			// 工程室
				return 2;

			case 7:			// 貨艙
				return 2;

			case 8:			// 護盾
				return 2;

			case 9:			// 同溫層
				return 2;

			case 10:		// 隱形
				return 2;

			case 11:		// 訓練室
				return 2;

			case 12:		// 藏書閣
				return 2;

			case 13:		// 醫務室
				return 2;

			case 14:		// 監獄
				return 1;

			case 15:		// VIP室
				return 2;

			case 16:		// 研究室
				return 2;

			case 17:		// 鑄造工坊
				return 2;

			case 18:		// 充能武器
				return 2;
			}
			return 1;
		}

		public static byte GetRoomType(string name)
		{
			// Matching is case-insensitive through `ToLower`. Any text not listed, such as
			// "empty", returns 0.
			name = name.ToLower();
			if(name == "barrack")
			{
				return 1;
			}
			if(name == "bridge")
			{
				return 2;
			}
			if(name == "weapon")
			{
				return 3;
			}
			if(name == "engine")
			{
				return 4;
			}
			if(name == "canteen")
			{
				return 5;
			}
			if(name == "engineering")
			{
				return 6;
			}
			if(name == "cargo")
			{
				return 7;
			}
			if(name == "shield")
			{
				return 8;
			}
			if(name == "radar")
			{
				return 9;
			}
			if(name == "cloak")
			{
				return 10;
			}
			if(name == "training")
			{
				return 11;
			}
			if(name == "library")
			{
				return 12;
			}
			if(name == "infirmary")
			{
				return 13;
			}
			if(name == "prison")
			{
				return 14;
			}
			if(name == "vip")
			{
				return 15;
			}
			if(name == "research")
			{
				return 16;
			}
			if(name == "foundary")
			{
				return 17;
			}
			if(name == "artillery")
			{
				return 18;
			}

			return 0;
		}

		public static Vector4 GetUV(byte roomType)
		{
			// Returns four UV values per room type; unlisted codes, including 90, get the same
			// values as code 1.
			switch(roomType)
			{
			case 1:			// 兵營
				return new Vector4(0.303125f, 0.815625f, 0.446875f, 0.971875f);

			case 2:			// 艦橋
				return new Vector4(0.615625f, 0.490625f, 0.915625f, 0.646875f);

			case 3:			// 武器
				return new Vector4(0.609375f, 0.653125f, 0.753125f, 0.809375f);

			case 4:			// 引擎
				return new Vector4(0.153125f, 0.815625f, 0.296875f, 0.971875f);

			case 5:			// 餐廳
				return new Vector4(0.309375f, 0.490625f, 0.609375f, 0.646875f);

			case 6:			// 工程室
				return new Vector4(0.309375f, 0.328125f, 0.609375f, 0.484375f);

			case 7:			// 貨艙
				return new Vector4(0.003125f, 0.490625f, 0.303125f, 0.646875f);

			case 8:			// 護盾
				return new Vector4(0.615625f, 0.003125f, 0.915625f, 0.159375f);

			case 9:			// 同溫層
				return new Vector4(0.309375f, 0.165625f, 0.609375f, 0.321875f);

			case 10:		// 隱形
				return new Vector4(0.615625f, 0.328125f, 0.915625f, 0.484375f);

			case 11:		// 訓練室
				return new Vector4(0.309375f, 0.003125f, 0.609375f, 0.159375f);

			case 12:		// 藏書閣
				return new Vector4(0.759375f, 0.653125f, 0.903125f, 0.809375f);

			case 13:		// 醫務室
				return new Vector4(0.615625f, 0.165625f, 0.915625f, 0.321875f);

			case 14:		// 監獄
				return new Vector4(0.003125f, 0.815625f, 0.146875f, 0.971875f);

			case 15:		// VIP室
				return new Vector4(0.003125f, 0.003125f, 0.303125f, 0.159375f);

			case 16:		// 研究室
				return new Vector4(0.003125f, 0.165625f, 0.303125f, 0.321875f);

			case 17:		// 鑄造工坊
				return new Vector4(0.003125f, 0.328125f, 0.303125f, 0.484375f);

			case 18:		// 充能武器
				return new Vector4(0.003125f, 0.653125f, 0.303125f, 0.809375f);
			}
			return new Vector4(0.303125f, 0.815625f, 0.446875f, 0.971875f);
		}

		public void RestoreData(BinaryReader reader, int version)
		{
			// The block count and each block's index must be in the order `WriteData` writes them.
			// Each index refers to a position in `Ship.Blocks`.
			int blockCount = reader.ReadInt32();
			for(int i = 0; i < blockCount; i++)
			{
				int blockIndex = reader.ReadInt32();
				Block block = Ship.Blocks[blockIndex];
				block.RestoreData(reader, version);

				block.RoomType = this.RoomType;	// alway override the block roomType with current, ship data might be changed
				// `AddBlock` also sets the block's `Room` back-reference, so restored blocks point
				// at this room.
				AddBlock(block);
			}

			// 人為上色的平整方塊 是沒有依附在 room（牆壁）上的模組
			if(version >= 2)
			{
				byte hasModule = reader.ReadByte();
				if(hasModule > 0)
				{
					// A non-zero flag needs `Module` to be assigned before this call. The module's
					// `Room` is set before its own data is restored.
					this.Module.Room = this;
					this.Module.RestoreData(reader, version);
				}
			}
		}

		public void WriteData(BinaryWriter writer)
		{
			int blockCount = Blocks.Count;
			writer.Write(blockCount);
			for(int i = 0; i < blockCount; i++)
			{
				Block block = Blocks[i];
				// Writes the block's `Index`, which `RestoreData` uses to look the block up in
				// `Ship.Blocks`.
				writer.Write(block.Index);
				block.WriteData(writer);
			}

			// 人為上色的平整方塊 是沒有依附在 room（牆壁）上的模組
			if(Module != null)
			{
				writer.Write((byte)1);
				Module.WriteData(writer);
			}
			else
			{
				writer.Write((byte)0);
			}
		}

		/// <summary>
		/// Adding the same block twice leaves one list entry; the `Room` back-reference is set
		/// either way.
		/// </summary>
		public void AddBlock(Block block)
		{
			if(!Blocks.Contains(block))
			{
				Blocks.Add(block);
			}
			block.Room = this;
		}

		public void RemoveBlock(Block block)
		{
			if(Blocks.Contains(block))
			{
				Blocks.Remove(block);
			}
			// The back-reference is cleared even when the block was not in this room's list.
			block.Room = null;
		}

		public void OpenDoor(byte direction)
		{
			// Direction 0 opens the left door and 1 the right; any other value, or a missing door,
			// does nothing.
			if(direction == 0)
			{
				if(LeftDoor != null)
				{
					LeftDoor.OpenDoor();
				}
			}
			else if(direction == 1)
			{
				if(RightDoor != null)
				{
					RightDoor.OpenDoor();
				}
			}
		}

		/// <summary>
		/// Returns the block to show the equipment anchor
		/// </summary>
		/// <returns>The console block.</returns>
		public Block GetConsoleBlock()
		{
			if(Blocks != null)
			{
				// Scans from the end, so the block added last that has a console is returned;
				// returns null when no block has one.
				for(int i = Blocks.Count - 1; i >= 0; i--)
				{
					if(Blocks[i].HasConsole)
					{
						return Blocks[i];
					}
				}
			}
			return null;
		}
	}

}
