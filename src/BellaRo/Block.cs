/*
 * One cell of a ship's grid, holding its room type, ladder and door flags and door damage, and
 * finding its neighbours through its owning Ship. Position converts LocalPosition through that
 * ship, so Ship must be set before either is read. Each shared door is stored once. A block owns
 * its left door and its hatch to the block below, while its right and roof doors are the
 * neighbours' left and hatch flags.
 */
using System.IO;
using UnityEngine;

namespace BellaRo
{
	public class Block
	{
		public const float WIDTH = Settings.BLOCK_WIDTH;
		public const float HEIGHT = Settings.BLOCK_HEIGHT;

		public int Row;
		public int Column;
		public int Index;
		public Ship Ship;
		private Room mRoom;
		
		public byte RoomType;
		public bool HasLadder;
		public bool HasLeftDoor;
		public bool HasHatchDoor;
		public float LeftDoorDamages;
		public float HatchDoorDamages;
		public bool IsOnFire;
		public FireDamage FireDamage;
		public bool IsFreezed;
		public Vector3 LocalPosition;
		public bool HasConsole;
		
		public Block()
		{
		}

		public Room Room
		{
			get
			{
				return mRoom;
			}
			set
			{
				mRoom = value;
			}
		}

		public Module Module
		{
			get
			{
				if (Room == null)
				{
					return null;
				}
				return Room.Module;
			}
		}

		public Vector3 Position
		{
			get
			{
				return Ship.ShipToWorldPosition(LocalPosition);
			}
		}

		public Vector3 GetWorldCenter()
		{
			return Ship.ShipToWorldPosition(GetLocalCenter());
		}

		public Vector3 GetLocalCenter()
		{
			Vector3 localPos = Vector3.zero;
			localPos.x = LocalPosition.x;
			localPos.y = LocalPosition.y;
			// Example: local (2, 3) gives (2.5, 3.48, -10).
			localPos = new Vector3(localPos.x + 0.5f, localPos.y + 0.58f - 0.1f, -10f);
			return localPos;
		}

		/// <summary>
		/// Layout: a room type byte, then a flag byte (1 ladder, 2 left door, 4 hatch), then a
		/// float damage for each door present, then a console bool from version 19 on. WriteData
		/// always writes the console bool, and ladder plus hatch packs to 1 + 4 = 5.
		/// </summary>
		public void RestoreData(BinaryReader reader, int version)
		{
			RoomType = reader.ReadByte();
			byte b = reader.ReadByte();
			HasLadder = (b & 1) > 0;
			HasLeftDoor = (b & 2) > 0;
			HasHatchDoor = (b & 4) > 0;
			LeftDoorDamages = ((!HasLeftDoor) ? 0f : reader.ReadSingle());
			HatchDoorDamages = ((!HasHatchDoor) ? 0f : reader.ReadSingle());
			
			if (version >= 19) {
				HasConsole = reader.ReadBoolean();
			}
		}

		public void WriteData(BinaryWriter writer)
		{
			writer.Write(RoomType);
			byte value = (byte)(((!HasLadder) ? 0 : 1) + ((!HasLeftDoor) ? 0 : 2) + ((!HasHatchDoor) ? 0 : 4));
			writer.Write(value);
			if (HasLeftDoor)
			{
				writer.Write(LeftDoorDamages);
			}
			if (HasHatchDoor)
			{
				writer.Write(HatchDoorDamages);
			}
			
			//store door console info
			writer.Write(HasConsole);
		}

		public bool HasRightDoor
		{
			get
			{
				return RightBlock != null && RightBlock.HasLeftDoor;
			}
			set
			{
				if (RightBlock != null)
				{
					RightBlock.HasLeftDoor = value;
				}
			}
		}

		public bool HasRoofDoor
		{
			get
			{
				return UpBlock != null && UpBlock.HasHatchDoor;
			}
			set
			{
				if (UpBlock != null)
				{
					UpBlock.HasHatchDoor = value;
				}
			}
		}

		public Block LeftBlock
		{
			get
			{
				// Left and right neighbours are found by Index ± 1, which relies on rows of 10
				// blocks stored in order. Column 0 has no left neighbour and column 9 no right.
				if (Column <= 0)
				{
					return null;
				}
				return Ship.Blocks[Index - 1];
			}
		}

		public Block RightBlock
		{
			get
			{
				if (Column + 1 >= 10)
				{
					return null;
				}
				return Ship.Blocks[Index + 1];
			}
		}

		public Block UpBlock
		{
			get
			{
				return Ship.BlockAt(Row + 1, Column);
			}
		}

		public Block DownBlock
		{
			get
			{
				return Ship.BlockAt(Row - 1, Column);
			}
		}

		public bool HasDoor(byte direction)
		{
			switch(direction)
			{
			case 0:
				return HasLeftDoor;
			case 1:
				return HasRightDoor;
			case 3:
				return HasRoofDoor;
			case 2:
				return HasHatchDoor;
			}
			return false;
		}

		public Block Neighbour(byte direction)
		{
			// Codes 0–3 are left, right, down and up, matching HasDoor. Codes 4–7 are the
			// diagonals down-left, up-left, down-right and up-right.
			switch(direction)
			{
			case 0:
				return LeftBlock;
			case 1:
				return RightBlock;
			case 2:
				return DownBlock;
			case 3:
				return UpBlock;
			case 4:
				return Ship.BlockAt(Row - 1, Column - 1);
			case 5:
				return Ship.BlockAt(Row + 1, Column - 1);
			case 6:
				return Ship.BlockAt(Row - 1, Column + 1);
			case 7:
				return Ship.BlockAt(Row + 1, Column + 1);
			}
			return null;
		}
	}
}
