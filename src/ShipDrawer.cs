/*
 * Rebuilds a ship's scene objects from a binary stream and writes the same data back out.
 * RestoreData first clears the old children through ResetShip, then reads the rooms. It places
 * each room's module prefab on a 10-column by 6-row grid under the Interior transform, and when
 * the ship's Direction is not 1 it mirrors the grid data and the visuals. It then adds ladder and
 * wall objects, reads the ship stats and loads the body prefab. The prefab caches are static, so
 * all ShipDrawer instances share them. WriteData writes every field, including those that older
 * stream versions lack.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

using BellaRo;

[RequireComponent (typeof (Ship))]
public class ShipDrawer : MonoBehaviour
{
	/// <summary>
	/// World-space size of one grid cell. With a row height of 1.16, six rows span 6.96 units, the
	/// height OnDrawGizmos uses.
	/// </summary>
	private const float DRAWER_COLUMN_DISTANCE = 1f;
	private const float DRAWER_ROW_DISTANCE = 1.16f;
	private const float LADDER_DRAW_DISTANCE_Z = -0.5f;
	private const float DRAWER_DOOR_TIGHTENING_SPACE = 0.08f;
	private const float DRAWER_DOOR_DISTANCE = 0.5f;

	/// <summary>
	/// Maps roomType * 10 + roomStyle to a loaded prefab. It stays null until RestoreData creates
	/// it, so GetRoomPrefab must not run before that.
	/// </summary>
	private static Dictionary<int, GameObject> mRoomPrefabs = null;
	private static GameObject mBlockPrefab = null;
	private static GameObject mWallPrefab = null;
	private static GameObject mLadderPrefab = null;

	public string FileName = "";
	public bool IsInteriorVisible { get; private set; }
	public bool IsShipBodyVisible { get; private set; }

	private BellaRo.Ship mShip;
	private Transform mBody;
	public Transform mInterior;

	public GameObject ShipBody = null;
	public List<GameObject> Ladders;
	public List<GameObject> Doors;

	public void Awake()
	{
		mBody = transform;
		mShip = GetComponent<Ship>();

		Ladders = new List<GameObject>();
		Doors = new List<GameObject>();
	}

	/// <summary>
	/// Looks up or loads a room prefab and caches it by a combined key. For example, type 3 with
	/// style 2 gives key 32. A failed load caches null, so the same lookup is not retried.
	/// </summary>
	public static GameObject GetRoomPrefab(byte roomType, byte roomStyle)
	{
		int _roomStyleAndType = roomType * 10 + roomStyle;
		GameObject _gameObject;
		if (!mRoomPrefabs.TryGetValue(_roomStyleAndType, out _gameObject))
		{
			string _prebafName = string.Empty;
			// Empty-space rooms pick their prefab by style instead, loaded from the EmptyRoom folder.
			if (roomType == Room.ROOMTYPE_EMPTY)
			{
				string _roomTypeString = Room.GetRoomTypeAsString(roomStyle);
				_prebafName = string.Format("Prefab/EmptyRoom/{0}", _roomTypeString);
			}
			else
			{
				string _roomTypeString = Room.GetRoomTypeAsString(roomType);
				_prebafName = string.Format("Prefab/Room/{0}", _roomTypeString);
			}

			_gameObject = Resources.Load(_prebafName) as GameObject;
			mRoomPrefabs[_roomStyleAndType] = _gameObject;
		}

		return _gameObject;
	}

	public static string GetShipBodyPrefabName(byte shipStyle)
	{
		return string.Format("Prefab/Ship/ShipBody{0}", shipStyle);
	}

	/// <summary>
	/// Removes everything built under this object and clears the Ladders and Doors lists, which
	/// Awake must already have created.
	/// </summary>
	public void ResetShip()
	{
		if (mBody == null)
		{
			mBody = transform;
		}
		if (mShip == null)
		{
			mShip = GetComponent<Ship>();
		}

		// Children are copied to a list first, because destroying them while enumerating the
		// transform would change the sequence being walked.
		List<GameObject> _cachedChildren = new List<GameObject>();
		foreach (Transform _child in mBody)
		{
			_cachedChildren.Add(_child.gameObject);
		}

		for (int i = _cachedChildren.Count - 1; i >= 0; i--)
		{
			DestroyImmediate(_cachedChildren[i]);
		}
		_cachedChildren.Clear();

		// If the previous Interior was a child here, the loop above destroyed it. A destroyed
		// Unity object compares equal to null, so a fresh Interior is built.
		if (mInterior == null)
		{
			GameObject _interior = new GameObject("Interior");
			mInterior = _interior.transform;
			mInterior.parent = transform;
			mInterior.localPosition = Vector3.zero;
			mInterior.localScale = Vector3.one;
		}

		mShip.ReloadModules();

		Ladders.Clear();
		Doors.Clear();
	}

	/// <summary>
	/// Fetches the references itself, so it also works when Awake has not run.
	/// </summary>
	public void ReloadModulesFromGameObject()
	{
		if (mBody == null)
		{
			mBody = transform;
		}
		if (mShip == null)
		{
			mShip = GetComponent<Ship>();
		}

		mShip.ReloadModules();
	}

	/// <summary>
	/// Pass force to apply the state even when the cached flag already matches, for example after
	/// the object was toggled elsewhere.
	/// </summary>
	public void SetInteriorVisible(bool isVisible, bool force = false)
	{
		if (!force && IsInteriorVisible == isVisible)
		{
			return;
		}
		IsInteriorVisible = isVisible;
		mInterior.gameObject.SetActive(IsInteriorVisible);
	}

	public void SetShipBodyVisible(bool isVisible, bool force)
	{
		if (!force && IsShipBodyVisible == isVisible)
		{
			return;
		}
		IsShipBodyVisible = isVisible;
		ShipBody.SetActive(IsShipBodyVisible);
	}

	/// <summary>
	/// Mirrors the grid data left to right, using the column mapping 9 - column.
	/// </summary>
	private void FlipShipData()
	{
		for (int roomIndex = mShip.Rooms.Count - 1; roomIndex >= 0; roomIndex--)
		{
			Room _room = mShip.Rooms[roomIndex];

			// Reversing before mirroring keeps the list's direction. A room on columns [2, 3]
			// becomes [3, 2] and then maps to [6, 7].
			_room.Blocks.Reverse();
			for (int _roomBlockIndex = _room.Blocks.Count - 1; _roomBlockIndex >= 0; _roomBlockIndex--)
			{
				Block _block = _room.Blocks[_roomBlockIndex];
				_room.Blocks[_roomBlockIndex] = mShip.BlockAt(_block.Row, 10 - _block.Column - 1);
			}
		}

		// Room membership is cleared on every block before reassignment, so blocks left uncovered
		// after mirroring keep no stale room.
		for (int blockIndex = mShip.Blocks.Length - 1; blockIndex >= 0; blockIndex--)
		{
			Block _block = mShip.Blocks[blockIndex];
			_block.Room = null;
			_block.RoomType = Settings.ROOM_NONE;
		}

		for (int roomIndex = mShip.Rooms.Count - 1; roomIndex >= 0; roomIndex--)
		{
			Room _room = mShip.Rooms[roomIndex];

			for (int _roomBlockIndex = _room.Blocks.Count - 1; _roomBlockIndex >= 0; _roomBlockIndex--)
			{
				Block _block = _room.Blocks[_roomBlockIndex];

				_block.Room = _room;
				_block.RoomType = _room.RoomType;
			}
		}

		for (int row = 6 - 1; row >= 0; row--)
		{
			for (int column = 10 - 1; column >= 0; column--)
			{
				// Only columns 9 to 5 are paired with 0 to 4. At column 4 the partner is 5, so the
				// loop breaks and each pair is swapped exactly once.
				int _secondColumn = 10 - column - 1;
				if (_secondColumn >= column)
				{
					break;
				}
				Block _block1 = mShip.BlockAt(row, column);
				Block _block2 = mShip.BlockAt(row, _secondColumn);
				bool _hasLadder = _block2.HasLadder;
				_block2.HasLadder = _block1.HasLadder;
				_block1.HasLadder = _hasLadder;

				bool _hasConsole = _block2.HasConsole;
				_block2.HasConsole = _block1.HasConsole;
				_block1.HasConsole = _hasConsole;
			}
		}
	}

	/// <summary>
	/// Loads the shared block, wall and ladder prefabs once for all instances.
	/// </summary>
	private void InitiateAllPrefabsIfNeeds()
	{
		if (mBlockPrefab == null)
		{
			mBlockPrefab = Resources.Load("Prefab/Room/Block") as GameObject;
		}
		if (mWallPrefab == null)
		{
			mWallPrefab = Resources.Load("Prefab/Room/WallScrollable") as GameObject;
		}
		if (mLadderPrefab == null)
		{
			mLadderPrefab = Resources.Load("Prefab/Room/Ladder") as GameObject;
		}
	}

	/// <summary>
	/// Reads a stream in the layout WriteData produces. Fields added in later formats are read only
	/// when version meets each threshold: 10, 27, 32, 36 and 49.
	/// </summary>
	public void RestoreData(BinaryReader reader, int version)
	{
		ResetShip();
		if (mRoomPrefabs == null)
		{
			mRoomPrefabs = new Dictionary<int, GameObject>();
		}
		InitiateAllPrefabsIfNeeds();

		// Every Direction value other than 1 mirrors the ship.
		bool _willFlip = !(mShip.Direction == 1);
		int _numRoom = reader.ReadInt32();
		for (int i = 0; i < _numRoom; i++)
		{
			byte _roomType = reader.ReadByte();
			// Streams older than version 10 carry no style byte, so style 0 is used.
			byte _roomStyle = 0;
			if (version >= 10)
			{
				_roomStyle = reader.ReadByte();
			}

			Room _room = new Room(_roomType, mShip);
			Module _module = null;
			GameObject _roomGameObject = null;

			GameObject _roomPrefab = GetRoomPrefab(_roomType, _roomStyle);
			// A room without a prefab still reads its data and joins Rooms, but it has no Module,
			// and the positioning loop below skips it.
			if (_roomPrefab != null)
			{
				_roomGameObject = Instantiate(_roomPrefab, mBody.position, mBody.rotation) as GameObject;
				_roomGameObject.transform.parent = mInterior;
				_module = _roomGameObject.GetComponent<Module>();
				_room.Module = _module;

				mShip.AddModule(_module);
			}


			// The room reads its own payload here. This must stay right after the type and style
			// bytes to keep the stream aligned.
			_room.RestoreData(reader, version);
			mShip.Rooms.Add(_room);
		}

		if (_willFlip)
		{
			FlipShipData();
		}

		for (int _roomIndex = mShip.Rooms.Count - 1; _roomIndex >= 0; _roomIndex--)
		{
			Room _room = mShip.Rooms[_roomIndex];
			if (_room.Module == null)
			{
				continue;
			}

			Module _module = _room.Module;
			// A module is anchored at its room's first block. For column 3 and row 2 it sits at x
			// = 3 + Offset.x and y = 2.32 + Offset.y, with z = 1 behind the overlays.
			Block _firstBlock = _room.Blocks[0];
			if (_willFlip)
			{
				// A negative X scale on the chassis mirrors the art to match the flipped grid
				// data.
				_module.Chassis.localScale = new Vector3(-1f, 1f, 1f);
				_module.FlipMannedEffect();
			}
			float _x = (_firstBlock.Column * DRAWER_COLUMN_DISTANCE) + mShip.Offset.x;
			float _y = (_firstBlock.Row * DRAWER_ROW_DISTANCE) + mShip.Offset.y;
			_module.transform.parent = mInterior;
			_module.transform.localRotation = Quaternion.identity;
			_module.transform.localPosition = new Vector3(_x, _y, 1f);
		}

		// ResetShip already emptied these lists. This loop only acts if objects were added since.
		if (Ladders.Count > 0)
		{
			for (int ladderIndex = 0; ladderIndex < Ladders.Count; ladderIndex++)
			{
				Destroy(Ladders[ladderIndex]);
			}
			Ladders.Clear();
		}
		if (Doors.Count > 0)
		{
			for (int doorIndex = 0; doorIndex < Doors.Count; doorIndex++)
			{
				Destroy(Doors[doorIndex]);
			}
			Doors.Clear();
		}
		int _rowCount = 6;
		int _columnCount = 10;
		for (int row = 0; row < _rowCount; row++)
		{
			// The room of the previous block in this row. An empty block resets it, so no wall is
			// placed across a gap.
			Room _preBlockRoom = null;
			for (int column = 0; column < _columnCount; column++)
			{
				Block _block = mShip.BlockAt(row, column);
				
				// NO NEED TO DRAW EMPTY SPACE
				if (_block.RoomType == Settings.ROOM_NONE)
				{
					_preBlockRoom = null;
					continue;
				}

				float _x = (column * DRAWER_COLUMN_DISTANCE) + mShip.Offset.x;
				float _y = (row * DRAWER_ROW_DISTANCE) + mShip.Offset.y;
				// LADDER OVERLAY
				if (_block.HasLadder)
				{
					GameObject _gameObject = Instantiate(mLadderPrefab, mBody.position, mBody.rotation) as GameObject;
					_gameObject.transform.parent = mInterior;
					_gameObject.transform.localPosition = new Vector3(_x, _y, LADDER_DRAW_DISTANCE_Z);
					_gameObject.transform.localRotation = Quaternion.identity;
					Ladders.Add(_gameObject);
				}

				// A wall goes where two horizontally adjacent blocks belong to different rooms. It
				// is shifted 0.08 left of the right block's origin. It becomes the left room's
				// RightDoor and the right room's LeftDoor. If a room spans several rows, later
				// rows overwrite these links.
				if (_preBlockRoom != null && _block.Room != null && _preBlockRoom != _block.Room)
				{
					GameObject _doorGameObject = Instantiate(mWallPrefab, mBody.position, mBody.rotation) as GameObject;
					_doorGameObject.transform.parent = mInterior;
					_doorGameObject.transform.localPosition = new Vector3(_x - (DRAWER_DOOR_TIGHTENING_SPACE), _y, DRAWER_DOOR_DISTANCE);
					_doorGameObject.transform.localRotation = Quaternion.identity;
					_preBlockRoom.RightDoor = _doorGameObject.GetComponent<DoorController>();
					_block.Room.LeftDoor = _doorGameObject.GetComponent<DoorController>();
					Doors.Add(_doorGameObject);
				}

				_preBlockRoom = _block.Room;
			}
		}

		mShip.Health = reader.ReadByte();
		mShip.HealthDamages = reader.ReadByte();
		mShip.Shield = reader.ReadByte();
		mShip.ShieldDamages = reader.ReadByte();
		mShip.Evasion = reader.ReadByte();

		mShip.BaseShield = reader.ReadByte();
		mShip.BaseHealth = reader.ReadByte();
		// The stored evasion and accuracy bytes are read only to keep the stream aligned. The base
		// values are forced to 0.
		mShip.BaseEvasion = 0;
		reader.ReadByte();
		mShip.BaseAccuracy = 0;
		reader.ReadByte();
		mShip.BaseCrewExperienceBonus = reader.ReadByte();
		mShip.BaseCrewHealthBonus = reader.ReadByte();
		mShip.BaseFuelTank = reader.ReadByte();
		mShip.BaseCargoSize = reader.ReadByte();
		mShip.BaseCrewSlot = reader.ReadByte();
		mShip.BaseMagazineSize = reader.ReadByte();
		mShip.Style = reader.ReadByte();

		if (version >= 10)
		{
			float _localX = reader.ReadSingle();
			float _localY = reader.ReadSingle();
			// Bounding data is stored precomputed by WriteData, so it is not recalculated here.
			mShip.mLocalCenter = new Vector3(_localX, _localY);
			mShip.mBoundingSphereRadius = reader.ReadSingle();
			mShip.mBoundingSphereSquaredRadius = reader.ReadSingle();
		}

		if (version >= 27)
		{
			mShip.IsMaintenanceInProgress = reader.ReadBoolean();
			Int64 _maintenanceCompleteTimeAsBinary = reader.ReadInt64();
			// The time is stored in DateTime.ToBinary form, which keeps the DateTimeKind.
			mShip.MaintenanceCompleteTime = DateTime.FromBinary(_maintenanceCompleteTimeAsBinary);
		}

		if (version >= 32)
		{
			mShip.ShipName = reader.ReadString();
		}

		if (version >= 36)
		{
			mShip.Description = reader.ReadString();
			mShip.Price = reader.ReadInt32();
			mShip.PriceUnit = reader.ReadByte();
		}

		if (version >= 49)
		{
			mShip.Faction = reader.ReadString();
		}

		// The body prefab name comes from the style, so style 2 loads "Prefab/Ship/ShipBody2". If
		// no prefab is found, an empty placeholder stands in so later SetActive calls still work.
		GameObject _bodyPrefab = Resources.Load(GetShipBodyPrefabName(mShip.Style)) as GameObject;
		if (_bodyPrefab != null)
		{
			if (ShipBody != null)
			{
				Destroy(ShipBody);
				ShipBody = null;
			}
			ShipBody = Instantiate(_bodyPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			ShipBody.transform.parent = mBody;
		}
		else
		{
			ShipBody = new GameObject("ShipBody");
			ShipBody.transform.parent = mBody;
		}
		ShipBody.transform.localPosition = Vector3.zero;
		ShipBody.transform.localRotation = Quaternion.identity;
		if (_willFlip)
		{
			ShipBody.transform.localScale = new Vector3(-1f, 1f, 1f);
		}

		mShip.ReloadCachedModules();

		// The cached flags are synced with the real active state, so the early returns in the
		// Set*Visible methods compare against what is actually shown.
		IsInteriorVisible = mInterior.gameObject.activeSelf;
		IsShipBodyVisible = ShipBody.activeSelf;
	}

	/// <summary>
	/// Always writes the full layout, including the style byte and every versioned field. The
	/// version number itself is not written here.
	/// </summary>
	public void WriteData(BinaryWriter writer)
	{
		int _numRoom = mShip.Rooms.Count;
		writer.Write(_numRoom);
		for (int i = 0; i < _numRoom; i++)
		{
			Room _room = mShip.Rooms[i];
			byte _roomType = _room.RoomType;
			byte _roomStyle = 0;
			// Rooms without a module are written with style 0.
			if (_room.Module != null)
			{
				_roomStyle = _room.Module.Style;
			}

			writer.Write(_roomType);
			writer.Write(_roomStyle);
			_room.WriteData(writer);
		}

		writer.Write(mShip.Health);
		writer.Write(mShip.HealthDamages);
		writer.Write((byte)mShip.Shield);
		writer.Write((byte)mShip.ShieldDamages);
		writer.Write(mShip.Evasion);

		writer.Write(mShip.BaseShield);
		writer.Write(mShip.BaseHealth);
		writer.Write(mShip.BaseEvasion);
		writer.Write(mShip.BaseAccuracy);
		writer.Write(mShip.BaseCrewExperienceBonus);
		writer.Write(mShip.BaseCrewHealthBonus);
		writer.Write(mShip.BaseFuelTank);
		writer.Write(mShip.BaseCargoSize);
		writer.Write(mShip.BaseCrewSlot);
		writer.Write(mShip.BaseMagazineSize);
		writer.Write(mShip.Style);
		// Recomputed before writing so the stored center and radii match the current rooms.
		mShip.CalculateBoundingSphere();
		writer.Write(mShip.mLocalCenter.x);
		writer.Write(mShip.mLocalCenter.y);
		writer.Write(mShip.mBoundingSphereRadius);
		writer.Write(mShip.mBoundingSphereSquaredRadius);
		writer.Write(mShip.IsMaintenanceInProgress);
		Int64 _maintenanceCompleteTimeAsBinary = mShip.MaintenanceCompleteTime.ToBinary();
		writer.Write(_maintenanceCompleteTimeAsBinary);
		writer.Write(mShip.ShipName);
		string _description = mShip.Description;
		// An empty or null description is replaced, so a string is always written.
		if (string.IsNullOrEmpty(_description))
		{
			_description = "Unidentified.";
		}
		writer.Write(_description);
		writer.Write(mShip.Price);
		writer.Write(mShip.PriceUnit);
		writer.Write(mShip.Faction);
	}

	/// <summary>
	/// Draws the 10-by-6 cell grid in the editor as semi-transparent gray lines, starting at the
	/// ship's offset. It uses 7 horizontal and 11 vertical lines.
	/// </summary>
	public void OnDrawGizmos()
	{
		// Unity's bool conversion also treats destroyed objects as missing, so the references are
		// fetched again.
		if (!mBody)
		{
			mBody = transform;
		}
		if (!mShip)
		{
			mShip = GetComponent<Ship>();
		}

		Color _color = Color.gray;
		_color = new Color(_color.r, _color.g, _color.b, 0.3f);
		Gizmos.color = _color;

		Vector3 _origin = mBody.position + mShip.Offset;
		float _startY = _origin.y;
		float _startX = _origin.x;
		float _maxY = _origin.y + 6.96f;
		float _maxX = _origin.x + DRAWER_COLUMN_DISTANCE * 10f;
		Vector3 _startPos;
		Vector3 _endPos;
		for (int i = 0; i <= 6; i++)
		{
			_startPos = new Vector3(_startX, _startY + (DRAWER_ROW_DISTANCE * i), 0f);
			_endPos = new Vector3(_maxX, _startY + (DRAWER_ROW_DISTANCE * i), 0f);
			Gizmos.DrawLine(_startPos, _endPos);
		}

		for (int i = 0; i <= 10; i++)
		{
			_startPos = new Vector3(_startX + (DRAWER_COLUMN_DISTANCE * i), _startY, 0f);
			_endPos = new Vector3(_startX + (DRAWER_COLUMN_DISTANCE * i), _maxY, 0f);
			Gizmos.DrawLine(_startPos, _endPos);
		}

	}

}
