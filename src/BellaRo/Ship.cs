/*
 * Models a ship as a 6 by 10 grid of blocks, with rooms and modules laid out on it, and runs its
 * battle state: hull health, shield damage and reboot, engine energy, evasion, accuracy, and fire
 * and ice hazards. ReloadModules builds the grid from the child Module, LadderController and
 * console mount transforms, snapping each one to a cell. ReloadShip and its parts then reset
 * attributes to their Base values and let every module add its bonuses. OnUpdate, given a delta
 * time, ticks the modules, shield recharge, engine charge and infirmary heal rate, and raises
 * OnDestroyed once when damage reaches health. Bullet hits go through OnBulletHit into module,
 * crew, fire, ice, gas and short-circuit effects, and WriteData and RestoreData persist the drawer
 * and then the cargo in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace BellaRo
{
	public class Ship : Agent
	{
		/// <summary>
		/// Flat row-major grid of 60 blocks, created once by ReloadModules. The block at row r,
		/// column c sits at index r * 10 + c, so row 2, column 3 is index 23.
		/// </summary>
		internal Block[] Blocks;
		/// <summary>
		/// Rebuilt by ReloadModules with one room per child module. FindRoom and FindRooms search
		/// it from the end.
		/// </summary>
		internal List<Room> Rooms;
		/// <summary>
		/// Module.Index holds each module's position in this list. AddModule ignores duplicates,
		/// and ReplaceModule swaps an entry in place so indices stay the same.
		/// </summary>
		internal List<Module> Modules;

		/// <summary>
		/// Base values copied into CrewSlot, CargoSize and MagazineSize whenever attributes are
		/// reset.
		/// </summary>
		public byte BaseCrewSlot = 4;
		public byte BaseCargoSize = 6;
		public byte BaseMagazineSize = 8;

		public Team Team;
		public byte Style;
		/// <summary>
		/// Multiplier on the energy gained per update in OnUpdate; at 1 the summed engine charge
		/// rate is used as is.
		/// </summary>
		public float QUICK_FIX_ENERGY_RECHARGE_FACTOR = 1f;

		/// <summary>
		/// Filled only by ReloadCachedModules. While it is null, OnUpdate adds no engine charge and
		/// never forces Energy down.
		/// </summary>
		private EngineModule[] mCachedEngineModules;

		public float Energy;			// maximum is 1, for charging engine
		public byte Health;				// maximum ship health
		public byte HealthDamages;		// damages being sustained
		public int Shield;				// maximum shield
		/// <summary>
		/// Fractional. ReceiveShieldDamage caps it at ActiveShield, and OnUpdate drains it once per
		/// second while the shield is not rebooting.
		/// </summary>
		public float ShieldDamages;		// damage being sustained on the shield
		public int ActiveShield;		// the actual shield in use after considering all the bonus
		public byte Accuracy;			// ship accuracy
		public byte Evasion;			// ship evasion
		public int FuelTank;            // fuel tank capacity
		public int MagazineSize;        // magazine size
		public int CargoSize;			// cargo size
		public byte CrewSlot;               // how many crew can be had in the ship
		public int CrewHealthBonus;
		public byte CrewExperienceBonus;
		
		public byte BaseShield;			// base attribute unaffected by item
		public byte BaseHealth;
		public byte BaseEvasion;
		public byte BaseAccuracy;
		public byte BaseCrewExperienceBonus;
		public byte BaseCrewHealthBonus;

		public byte BaseFuelTank;
		
		#region "Repair and Shipyard"
		public bool IsMaintenanceInProgress = false;
		public DateTime MaintenanceCompleteTime;
		#endregion

		public string ShipName;
		public string Description;
		public int Price;
		public byte PriceUnit; //1-Gold, 2-Platinum

		/// <summary>
		/// Added to the transform position to give the origin of the block grid. Every conversion
		/// between world and ship coordinates, and every cell snap in ReloadModules and
		/// ReplaceModule, goes through it.
		/// </summary>
		internal Vector3 Offset = new Vector3(-5, -3.48f, 0);

		public byte Direction = 1;

		/// <summary>
		/// Set by CalculateBoundingSphere in grid coordinates without Offset. The radius equals the
		/// larger of the x and y spans between block centres.
		/// </summary>
		internal Vector3 mLocalCenter;
		internal float mBoundingSphereRadius;
		internal float mBoundingSphereSquaredRadius;

		/// <summary>
		/// Each holds an extreme of block centres along one axis. Only the y of mTop and mBottom
		/// and the x of mLeft and mRight are used.
		/// </summary>
		private Vector3 mTop;
		private Vector3 mBottom;
		private Vector3 mLeft;
		private Vector3 mRight;

		/// <summary>
		/// Raised once by OnUpdate when HealthDamages reaches Health. The handler list is then
		/// cleared, so later updates do not raise it again.
		/// </summary>
		public event Action<Ship> OnDestroyed;

		/// <summary>
		/// Null when the ship has no team or its team has no enemy team.
		/// </summary>
		internal Ship EnemyShip
		{
			get
			{
				if (Team == null)
				{
					return null;
				}
				if (Team.EnemyTeam == null)
				{
					return null;
				}
				return Team.EnemyTeam.Ship;
			}
		}
		/// <summary>
		/// World position of the bounds centre. It is stale until CalculateBoundingSphere has run.
		/// </summary>
		public Vector3 Center
		{
			get
			{
				return ShipToWorldPosition(mLocalCenter);
			}
		}
		/// <summary>
		/// These four bounds add Offset to the stored centre extremes, which gives values relative
		/// to the transform position instead of the grid origin.
		/// </summary>
		public float LocalTop
		{
			get
			{
				return mTop.y + Offset.y;
			}
		}
		public float LocalBottom
		{
			get
			{
				return mBottom.y + Offset.y;
			}
		}
		public float LocalLeft
		{
			get
			{
				return mLeft.x + Offset.x;
			}
		}
		public float LocalRight
		{
			get
			{
				return mRight.x + Offset.x;
			}
		}
		private Transform mBody
		{
			get
			{
				return this.transform;
			}
		}
		/// <summary>
		/// Shield modules found by ReloadCachedModules or ReplaceModule. OnUpdate sums their
		/// recharge, and OnBattleEnd inspects the first entry.
		/// </summary>
		private ShieldModule[] mCachedShieldModules;
		/// <summary>
		/// Seconds gathered towards the next one-second shield recharge step. Every shield hit
		/// resets it to zero.
		/// </summary>
		private float mShieldRechargeTimer;
		/// <summary>
		/// Positive while the shield reboots, and it counts down only while the shield module
		/// operates; GetRemainShield reports zero during that time. It is set to -1 when the
		/// module's reboot rate is zero or less, and the update treats that like no reboot.
		/// </summary>
		private float mShieldRebootTime;

		//For testing
		public float ForceSetShieldWhenBattleStart;
		/// <summary>
		/// When set, OnBattleStart overrides the starting shield with
		/// ForceSetShieldWhenBattleStart. The value is read as an absolute amount or, with the
		/// percent flag, as a percentage of ActiveShield.
		/// </summary>
		public bool IsForceSetShieldWhenBattleStart;
		public bool IsForceSetShieldWhenBattleStartInPercent;

		/// <summary>
		/// One active fire agent per burning block on this ship. The list is created in Awake.
		/// </summary>
		internal List<FireDamage> mFireDamages;
		/// <summary>
		/// Active ice agents. Each is matched to blocks through the module it freezes.
		/// </summary>
		private List<IceDamage> mIceDamages;
		private InfirmaryModule[] mCachedInfirmaryModules;

		/// <summary>
		/// Recomputed from zero on every OnUpdate as the sum, over operating infirmaries, of
		/// capability times heal rate.
		/// </summary>
		public float CacheShipHealRate;
		public ShipCargo Cargo;

		public string BridgeModule;
		public string EngineModule;
		public string ShieldModule;
		public string InfirmaryModule;
		public string CloakModule;
		public string CanteenModule;
		public string RadarModule;
		public string SupportModule;
		public string WeaponModule1;
		public string WeaponModule2;
		public string WeaponModule3;
		public string WeaponModule4;

		[Obsolete("Will not be considered in Random ship algorithm")]
		public string RequiredStoryProgression;
		[Obsolete("Will not be considered in Random ship algorithm")]
		public string EncounterChance;

		public string Faction;
		public string Difficulty;
		public string S1;
		public string S2;
		public string S3;
		public string S4;
		public string S5;

		public ShipDrawer Drawer;
		private GameObject mFireDamagePrefab;
		private GameObject mIceDamagePrefab;
		public bool DebugFireDamages;

		[SerializeField]
		private SFXPlayer sfxPlayer = null;
		/// <summary>
		/// Uses the serialized reference when it is set; otherwise it looks the component up and
		/// keeps it.
		/// </summary>
		public SFXPlayer SfxPlayer
		{
			get
			{
				if(sfxPlayer == null)
				{
					sfxPlayer = GetComponent<SFXPlayer>();
				}
				return sfxPlayer;
			}
		}

		/// <summary>
		/// Maps the Faction string to a number. Any unmatched name, null included, gives the same 4
		/// as "Panthera".
		/// </summary>
		public byte GetFactionAsByte()
		{
			if (Faction == "Panthera")
				return 4;
			else if (Faction == "Pirate")
				return 2;
			else if (Faction == "Wolf")
				return 3;
			else if (Faction == "Rebel")
				return 1;
			return 4;
		}

		/// <summary>
		/// The grid and modules come first so attributes and cargo can be set up afterwards. The
		/// reset runs before the cargo is built, so a new cargo is sized from BaseCargoSize.
		/// </summary>
		public void Awake()
		{
			ReloadModules();

			ResetAttributeToBaseValue();

			if (Cargo == null) {
				Cargo = new ShipCargo (CargoSize);
			}
			// The fire and ice lists are created here, so the fire and ice methods depend on Awake
			// having run.
			mFireDamages = new List<FireDamage> (8);
			mIceDamages = new List<IceDamage> (8);

			if(this.gameObject.GetComponent<SFXPlayer>() == null)
			{
				SFXPlayer.AddSFXPlayerToGameObject(this.gameObject,AudioPriority.Level1,AudioCurve.Exponential, false);
			}
		}

		/// <summary>
		/// Copies every Base value into its live attribute and drops module and item bonuses.
		/// ActiveShield is left alone; ReloadShield sets it.
		/// </summary>
		private void ResetAttributeToBaseValue()
		{
			Shield = BaseShield;
			Health = BaseHealth;
			Evasion = BaseEvasion;
			Accuracy = BaseAccuracy;

			CargoSize = BaseCargoSize;
			CrewHealthBonus = BaseCrewHealthBonus;
			CrewExperienceBonus = BaseCrewExperienceBonus;
			FuelTank = BaseFuelTank;
			MagazineSize = BaseMagazineSize;
			CrewSlot = BaseCrewSlot;
		}

		/// <summary>
		/// Ship coordinates have their origin at the transform position plus Offset.
		/// WorldToShipPosition is the exact inverse.
		/// </summary>
		public Vector3 ShipToWorldPosition(Vector3 position)
		{
			return mBody.position + Offset + position;
		}
		public Vector3 WorldToShipPosition(Vector3 position)
		{
			return position - mBody.position - Offset;
		}

		/// <summary>
		/// Can be called again after module changes. Blocks are created only once, but their
		/// ladder, door, hatch and console flags are cleared, and all rooms and module entries are
		/// rebuilt from the current children.
		/// </summary>
		public void ReloadModules()
		{
			if (Blocks == null)
			{
				// 6 rows by 10 columns. Each block's local position is its column times
				// Block.WIDTH and its row times Block.HEIGHT.
				Blocks = new Block[6 * 10];

				Rooms = new List<Room>();
				Modules = new List<Module>();

				int count = 0;
				for (int row = 0; row < 6; row++)
				{
					for (int column = 0; column < 10; column++)
					{
						Block block = new Block();
						block.LocalPosition = new Vector3(column * Block.WIDTH, row * Block.HEIGHT, 0);
						block.Ship = this;
						block.Row = row;
						block.Column = column;
						block.Index = count;
						Blocks[block.Index] = block;
						count++;
					}
				}
			}

			for (int i = Blocks.Length - 1; i >= 0; i--)
			{
				Block block = Blocks[i];
				block.HasLadder = false;
				block.HasLeftDoor = false;
				block.HasHatchDoor = false;
				block.HasConsole = false;
			}

			Rooms.Clear();
			Modules.Clear();

			// Modules are walked from the end, so the Modules list and each Module.Index follow
			// the reverse of the child order.
			Module[] modules = this.GetComponentsInChildren<Module>();
			for (int i = modules.Length - 1; i >= 0; i--)
			{
				Module module = modules[i];
				byte roomType = module.RoomType;
				Vector3 position = module.transform.position - this.transform.position - Offset;

				// The module position is snapped to the nearest grid cell relative to the ship position plus Offset. The
				// room then spans GetRoomSize blocks to the right of that cell, and any block that
				// falls off the grid is skipped.
				int column = Mathf.RoundToInt(position.x / Block.WIDTH);
				int row = Mathf.RoundToInt(position.y / Block.HEIGHT);

				Room room = new Room(roomType, this);
				int numberOfBlocks = GetRoomSize(roomType, module.Style);
				for (int k = 0; k < numberOfBlocks; k++)
				{
					Block block = BlockAt(row, column + k);
					if (block != null)
					{
						room.AddBlock(block);
					}
				}

				Rooms.Add(room);
				AddModule(module);

				// Room and module reference each other, so either one can be reached from a block
				// or from a module.
				room.Module = module;
				module.Room = room;
			}

			// Each ladder marks the single block nearest to its position.
			LadderController[] ladders = this.GetComponentsInChildren<LadderController>();
			for (int i = ladders.Length - 1; i >= 0; i--)
			{
				LadderController ladder = ladders[i];
				Vector3 position = ladder.transform.position - this.transform.position - Offset;

				int column = Mathf.RoundToInt(position.x / Block.WIDTH);
				int row = Mathf.RoundToInt(position.y / Block.HEIGHT);
				Block block = BlockAt (row, column);
				block.HasLadder = true;
			}

			//consoles
			for (int i = modules.Length - 1; i >= 0; i--)
			{
				// Consoles are marked after all rooms exist. Each goes on the block nearest the
				// module's ConsoleMountPoint, which may differ from the module's own cell.
				if (modules[i].HasConsole) {
					Vector3 position = modules [i].ConsoleMountPoint.position - this.transform.position - Offset;
					int column = Mathf.RoundToInt (position.x / Block.WIDTH);
					int row = Mathf.RoundToInt (position.y / Block.HEIGHT);
					Block block = BlockAt (row, column);
					block.HasConsole = true;
				}
			}
		}

		/// <summary>
		/// For an empty-space module, the style stands in for the room type. Barrack, engine,
		/// library, prison and weapon rooms take one block, and every other type takes two, so a
		/// two-block room covers its cell and the one to its right.
		/// </summary>
		public int GetRoomSize(byte roomType, byte roomStyle)
		{
			if(roomType == EmptySpaceModule.UNIVERSAL_ROOM_TYPE) roomType = roomStyle;
			switch(roomType){
			case Settings.ROOM_BARRACK: return 1;
			case Settings.ROOM_ENGINE: return 1;
			case Settings.ROOM_LIBRARY: return 1;
			case Settings.ROOM_PRISON: return 1;
			case Settings.ROOM_WEAPON: return 1;
			default: return 2;
			}
		}

		/// <summary>
		/// Ignores a module that is already listed. Otherwise its Index becomes its list position,
		/// so the first module added gets 0.
		/// </summary>
		public void AddModule(Module module)
		{
			if (Modules.Contains(module)) return;
			module.Index = Modules.Count;
			Modules.Add(module);
		}

		/// <summary>
		/// Puts newModule in existingModule's place with the same Index, Room, list slot, transform
		/// and parent. It logs an error and changes nothing when existingModule is not on this
		/// ship, or when it is an empty-space module whose substitute type differs from the new
		/// room type.
		/// </summary>
		public bool ReplaceModule(Module existingModule, Module newModule)
		{
			if (!Modules.Contains(existingModule))
			{
				Debug.LogError("Room to be replaced does not belong to this ship");
				return false;
			}
			else if(existingModule.RoomType == EmptySpaceModule.UNIVERSAL_ROOM_TYPE && (existingModule as EmptySpaceModule).SubtitueRoomType != newModule.RoomType)
			{
				Debug.LogError("Cannot replace with the different type room");
				return false;
			}
			newModule.Index = existingModule.Index;

			// The room keeps its blocks and only its type and module change. The blocks' console
			// flags are cleared before the new module's console, if any, is marked.
			newModule.Room = existingModule.Room;
			newModule.Room.Module = newModule;
			newModule.Room.RoomType = newModule.RoomType;
			for (int i = 0; i < newModule.Room.Blocks.Count; i++)
			{
				newModule.Room.Blocks[i].RoomType = newModule.RoomType;
				newModule.Room.Blocks[i].HasConsole = false;
			}
			newModule.transform.position = existingModule.transform.position;
			newModule.transform.rotation = existingModule.transform.rotation;

			// Taking the old module out of the ship hierarchy keeps later GetComponentsInChildren
			// calls, such as the cache refresh below, from finding it.
			newModule.transform.parent = existingModule.transform.parent;
			existingModule.transform.parent = null;

			newModule.HealthDamages = 0;
			int moduleIndex = Modules.IndexOf(existingModule);
			Modules[moduleIndex] = newModule;

			if (newModule.HasConsole)
			{
				Vector3 position = newModule.ConsoleMountPoint.position - Offset;
				// ConsoleMountPoint is a world position, so the ship position is also taken off
				// here to get a local cell, as ReloadModules does for module positions.
				position.x -= this.transform.position.x;
				position.y -= this.transform.position.y;
				int column = Mathf.RoundToInt(position.x / Block.WIDTH);
				int row = Mathf.RoundToInt(position.y / Block.HEIGHT);
				Block block = BlockAt(row, column);
				block.HasConsole = true;
			}

			if (newModule.RoomType != EmptySpaceModule.UNIVERSAL_ROOM_TYPE)
			{
				newModule.HealthDamages = 0;
			}
			// A new shield room starts with the shield fully restored.
			if (newModule.RoomType == Settings.ROOM_SHIELD)
			{
				ShieldDamages = 0.0f;
			}

			//ok, let reload what we can
			bool bReloadShield = false;
			bool bReloadInfirmary = false;

			// Only the caches that the new room type affects are refreshed, and an empty-space
			// module counts by its substitute type. The engine cache is not touched here.
			if (newModule.RoomType == Settings.ROOM_SHIELD)
			{
				bReloadShield = true;
			}
			else if (newModule.RoomType == Settings.ROOM_INFIRMARY)
			{
				bReloadInfirmary = true;
			}
			else if (newModule.RoomType == EmptySpaceModule.UNIVERSAL_ROOM_TYPE)
			{
				EmptySpaceModule emptyModule = newModule as EmptySpaceModule;
				if (emptyModule.SubtitueRoomType == Settings.ROOM_SHIELD)
				{
					bReloadShield = true;
				}
				else if (emptyModule.SubtitueRoomType == Settings.ROOM_INFIRMARY)
				{
					bReloadInfirmary = true;
				}
			}
			if (bReloadShield)
			{
				mCachedShieldModules = GetComponentsInChildren<ShieldModule>();
			}
			if(bReloadInfirmary)
			{
				mCachedInfirmaryModules = GetComponentsInChildren<InfirmaryModule>();
			}
			return true;
		}

		/// <summary>
		/// Gives 0 unless the first type 2 room holds an operating BridgeModule and at least one
		/// type 4 room has an operating EngineModule. Otherwise the result is Evasion plus the
		/// bridge bonus, each operating engine's bonus, and the cloak's evasion while it cloaks;
		/// for example 10 + 5 + 3 + 20 = 38.
		/// </summary>
		public int GetActiveEvasion()
		{
			bool bEngineActive = false;
			bool bBridgeActive = true;
			byte activeEvasion = 0;

			List<Room> rooms = FindRooms(2);
			if (rooms.Count > 0)
			{
				BridgeModule module = rooms[0].Module as BridgeModule;
				if (!module.IsOperating)
				{
					bBridgeActive = false;
				}
				else
				{
					// A manned bridge adds its manned bonus. An unmanned bridge adds its bonus
					// only under autopilot, and otherwise adds nothing.
					if (module.IsManned)
					{
						activeEvasion += module.ActiveMannedShipEvasion;
					}
					else if (module.IsAutoPilot())
					{
						activeEvasion += module.UnmannedShipEvasion;
					}
				}
			}
			else
			{
				bBridgeActive = false;
			}

			rooms = FindRooms(4);
			for (int i = 0; i < rooms.Count; i++)
			{
				EngineModule module = rooms[i].Module as EngineModule;
				if (module.IsOperating)
				{
					bEngineActive = true;
					activeEvasion += module.EvasionBonus;
				}
			}

			if (!bBridgeActive || !bEngineActive)
			{
				return 0;
			}
			byte cloakBonus = 0;
			CloakModule cloak = FindModule(10) as CloakModule;
			if (cloak != null)
			{
				if (cloak.IsCloaking)
				{
					cloakBonus = cloak.Evasion;
				}
			}

			int evasion = Evasion + activeEvasion + cloakBonus;

			return evasion;
		}

		/// <summary>
		/// Looks only at the first type 10 room, and gives false when that room has no CloakModule.
		/// </summary>
		public bool IsCloakBonusActive()
		{
			CloakModule cloak = FindModule(10) as CloakModule;
			if(cloak != null)
			{
				return cloak.IsCloaking;
			}
			return false;
		}

		/// <summary>
		/// Returns false, meaning a hit, when the roll falls below (accuracy + 50 - active evasion)
		/// percent. Accuracy 30 against evasion 20 gives 0.6, so rolls under 0.6 hit. Evaluator
		/// runs fix the roll at 0.5, so their outcomes repeat.
		/// </summary>
		internal bool CanDodgeBullet(Bullet bullet)
		{
			float chanceToDodge = 0.01f * (bullet.Accuracy + 50 - GetActiveEvasion());
			float rand = UnityEngine.Random.value;
			if (Game.Current.IsShipEvaluatorInProgress)
			{
				rand = 0.5f;
			}
			else
			{
				rand = UnityEngine.Random.value;
			}
			if (chanceToDodge > rand)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Until this runs, the shield, engine and infirmary logic sees no modules. OnUpdate skips
		/// null caches, but OnBattleEnd reads the shield cache directly.
		/// </summary>
		public void ReloadCachedModules()
		{
			mCachedShieldModules = GetComponentsInChildren<ShieldModule>();
			mCachedEngineModules = GetComponentsInChildren<EngineModule>();
			mCachedInfirmaryModules = GetComponentsInChildren<InfirmaryModule>();
		}

		/// <summary>
		/// After each module's start hook, the test override can set the starting shield. In
		/// percent mode, a value of 50 with ActiveShield 8 gives 4, which leaves ShieldDamages at
		/// 4.
		/// </summary>
		public void OnBattleStart()
		{
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnBattleStart();
			}

			if (IsForceSetShieldWhenBattleStart)
			{
				float forceValue = ForceSetShieldWhenBattleStart;
				if (IsForceSetShieldWhenBattleStartInPercent)
				{
					forceValue = ForceSetShieldWhenBattleStart * 0.01f * ActiveShield;
				}
				ShieldDamages = ActiveShield - forceValue;
			}
		}

		/// <summary>
		/// Ends each module's battle state and sets Energy to 0.99. Shield damage is cleared only
		/// when the first cached shield module exists and is not broken.
		/// </summary>
		public void OnBattleEnd()
		{
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnBattleEnd();
			}
			FullChargingEngineImmediately();
			if (mCachedShieldModules.Length > 0 && !mCachedShieldModules[0].IsBroken)
			{
				ShieldDamages = 0;
			}
		}

		/// <summary>
		/// Room damage applies only to plain and fire bullets. A beam hurts crew standing on the
		/// hit block, other bullets hurt all crew in its room, and then the element adds its
		/// effect.
		/// </summary>
		public void OnBulletHit(Bullet bullet, Block block)
		{
			if (bullet.ElementType == WeaponModuleData.ELEMENT_NONE || bullet.ElementType == WeaponModuleData.ELEMENT_FIRE)
			{
				if (block.Module != null)
				{
					block.Module.OnReceiveDamage(bullet.RoomDamage);
				}
			}

			if (bullet.BulletType == WeaponModuleData.BULLET_TYPE_BEAM)
			{
				for (int i = 0; i < Team.CrewsOnBoard.Count; i++)
				{
					Crew item = Team.CrewsOnBoard[i];
					if (item.Block == block)
					{
						item.OnReceiveDamage(bullet.CrewDamage, 1);
					}
				}
			}
			else
			{
				//all crews in the same room received damage
				for (int i = 0; i < Team.CrewsOnBoard.Count ; i++)
				{
					Crew item = Team.CrewsOnBoard[i];
					if (item.Block.Room == block.Room)
					{
						item.OnReceiveDamage(bullet.CrewDamage, 1);
					}
				}
			}


			// The roll runs from 0 to 99, so a FireChance of 30 lights a fire on rolls 0 to 29,
			// which is 30 percent. Any ice on the block's module is removed before the fire is
			// added.
			if(bullet.ElementType == WeaponModuleData.ELEMENT_FIRE)
			{
				int randNum = 0;
				randNum = UnityEngine.Random.Range(0,100);
				if(bullet.FireChance > randNum )
				{
					if(block.IsFreezed)
					{
						for(int i = mIceDamages.Count - 1; i >= 0 ; i--)
						{
							if (mIceDamages[i].TargetModule == block.Module)
							{
								RemoveIceDamage(mIceDamages[i]);
								break;
							}
						}
					}
					AddFireDamage(block, bullet.InitialHeatStrength);
				}
			} 
			else if(bullet.ElementType == WeaponModuleData.ELEMENT_GAS)
			{
				//put everyone to sleep
				for (int i = Team.CrewsOnBoard.Count - 1; i >= 0; i--)
				{
					// Crew outside the hit room, standing in fire, or with damage already at their
					// health are left awake.
					Crew crewOnBoard = Team.CrewsOnBoard[i];
					if (crewOnBoard == null)
					{
						continue;
					}
					if (crewOnBoard.Block.Room != block.Room)
					{
						continue;
					}
					if (crewOnBoard.Block.IsOnFire)
					{
						continue;
					}
					if(crewOnBoard.HealthDamages >= crewOnBoard.Health)
					{
						continue;
					}
					crewOnBoard.Sleep(bullet.GasDamageDuration);
				}

				//cloud splash
				if(bullet.GasEffect != null)
				{
					// Cloud effects and sound spawn only when the game allows effects, with one
					// cloud per block of the room.
					if (Game.Current.IsAllowDisplayEffect)
					{
						for (int i = block.Room.Blocks.Count - 1; i >= 0; i--)
						{
							Instantiate(bullet.GasEffect, block.Room.Blocks[i].Position + new Vector3(0.5f, 0.58f, -2.5f), Quaternion.identity);
						}
						CommonAudio.Instance.GasEmit(SfxPlayer);
					}
				}
			}
			else if (bullet.ElementType == WeaponModuleData.ELEMENT_ICE)
			{
				//start the ice and remove all fires
				for (int i = (block.Module.Room.Blocks.Count - 1); i >= 0; i--)
				{
					// Ice first puts out every fire in the hit module's room, then freezes that
					// module.
					Block targetBlock = block.Module.Room.Blocks[i];
					if (targetBlock.IsOnFire)
					{
						RemoveFireDamage(targetBlock);
					}
				}
				AddIceDamage(block, bullet.IceDamageDuration);
			}
			else if (bullet.ElementType == WeaponModuleData.ELEMENT_ELECTRIC)
			{
				// Empty-space modules never short-circuit.
				if (block.Module.RoomType != EmptySpaceModule.UNIVERSAL_ROOM_TYPE)
				{
					block.Module.ShortCircuit(bullet.ElectricDamageDuration);
				}
			}
		}

		/// <summary>
		/// Sums in int before storing, so damage is capped at Health and the byte never wraps: 8 +
		/// 5 with Health 10 stores 10. An invincible team is held one short of Health but never
		/// below 1, so 10 becomes 9.
		/// </summary>
		public void ReceiveDamage(byte damage)
		{
			int totalDamages = HealthDamages + damage;
			if (totalDamages > Health)
			{
				totalDamages = Health;
			}
			this.HealthDamages = (byte)totalDamages;

			if(Team != null && Team.IsInvincible() && HealthDamages >= Health)
			{
				this.HealthDamages = (byte)Mathf.Max(1, Health - 1);
			}
		}

		/// <summary>
		/// Adds the radar bonus only while the module of the first type 9 room is an operating
		/// RadarModule.
		/// </summary>
		public int GetActiveAccuracy()
		{
			int accuracy = Accuracy;

			RadarModule radar = FindModule(9) as RadarModule;
			if (radar != null)
			{
				if (radar.IsOperating)
				{
					accuracy += radar.ShipAccuracyBonusWhenManned;
				}
			}
			return accuracy;
		}

		/// <summary>
		/// Gives whole points left, so 10 - 3.5 gives 6. The result is zero while a reboot
		/// countdown is positive, and it is never negative.
		/// </summary>
		public float GetRemainShield()
		{
		    float remainShield = ActiveShield - ShieldDamages;
		    if(remainShield < 0) remainShield = 0;
		    if(mShieldRebootTime > 0) remainShield = 0;
		    return Mathf.FloorToInt(remainShield);
		}

		/// <summary>
		/// Caps total damage at ActiveShield and restarts the one-second recharge wait. When
		/// nothing is left, a reboot countdown starts from the module of the first type 8 room. A
		/// rate of zero or less stores -1, which the update neither counts down nor treats as
		/// rebooting.
		/// </summary>
		public void ReceiveShieldDamage(float damage)
		{
			float totalDamages = ShieldDamages + damage;
			if (totalDamages > ActiveShield)
			{
				totalDamages = ActiveShield;
			}

			mShieldRechargeTimer = 0;
			this.ShieldDamages = totalDamages;

			float remainShield = GetRemainShield();
			if (remainShield <= 0)
			{
				ShieldModule shield = FindModule(8) as ShieldModule;
				if(shield != null)
				{
					if(shield.ShieldRebootRate <= 0)
					{
						mShieldRebootTime = -1;
					}
					else
					{
						mShieldRebootTime = shield.ShieldRebootRate;
					}
				}
				//Shield being destroyed
			}
		}

		/// <summary>
		/// Lowers hull damage and stops at zero.
		/// </summary>
		public void RepairDamage(byte point)
		{
			int totalDamages = HealthDamages - point;
			if (totalDamages < 0)
			{
				totalDamages = 0;
			}
			this.HealthDamages = (byte)totalDamages;
		}

		/// <summary>
		/// Drops the fractional part of the damage before subtracting, then stores the result
		/// through a byte: 5.7 with 2 repaired leaves 3.
		/// </summary>
		public void RepairShieldDamage(float point)
		{
			float totalDamages = Mathf.FloorToInt(ShieldDamages) - point;
			if (totalDamages < 0)
			{
				totalDamages = 0;
			}
			this.ShieldDamages = (byte)totalDamages;
		}

		/// <summary>
		/// Clears the damage of every listed module. Hull and shield damage are not touched.
		/// </summary>
		public void RepairAllModule()
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				if (Modules[i].HealthDamages > 0)
				{
					Modules[i].HealthDamages = 0;
				}
			}
		}

		/// <summary>
		/// Uses the centre of each block in every module's room. With centres spanning x 1 to 7 and
		/// y 1 to 3, the centre is (4, 2, 0), the radius is 6 and the squared radius is 36. With no
		/// modules, the extremes stay at float.MaxValue and float.MinValue.
		/// </summary>
		public void CalculateBoundingSphere()
		{
			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			float minY = float.MaxValue;
			for (int i = 0; i < Modules.Count; i++)
			{
				for (int j = 0; j < Modules[i].Room.Blocks.Count; j++)
				{
					Block block = Modules[i].Room.Blocks[j];
					float x = block.LocalPosition.x + Block.WIDTH * 0.5f;
					float y = block.LocalPosition.y + Block.HEIGHT * 0.5f;

					if (x <= minX)
					{
						minX = x;
					}
					if (x >= maxX)
					{
						maxX = x;
					}

					if (y <= minY)
					{
						minY = y;
					}
					if (y >= maxY)
					{
						maxY = y;
					}
				}
			}
			mTop = new Vector3(0, maxY, 0);
			mBottom = new Vector3(0, minY, 0);
			mLeft = new Vector3(minX, 0, 0);
			mRight = new Vector3(maxX, 0, 0);

			mLocalCenter = new Vector3((maxX + minX) / 2, (maxY + minY) / 2, 0);
			mBoundingSphereRadius = Mathf.Max(maxX - minX, maxY - minY);
			mBoundingSphereSquaredRadius = mBoundingSphereRadius * mBoundingSphereRadius;
		}

		public void GetShipBoundingRectangle(out Vector3 topLeft, out Vector3 bottomRight)
		{
			// Pushes the centre extremes out by half a block on each side, so the corners are the
			// outer edges of the occupied blocks, then converts them to world space.
			topLeft = ShipToWorldPosition(new Vector3(mLeft.x - Block.WIDTH * 0.5f, mTop.y + Block.HEIGHT * 0.5f, 0));
			bottomRight = ShipToWorldPosition(new Vector3(mRight.x + Block.WIDTH * 0.5f, mBottom.y - Block.HEIGHT * 0.5f, 0));
		}

		//modules
		public Block FindBlock(Vector3 localPosition)
		{
			// Column floors x. Row floors y too, except that a fraction within float tolerance of
			// 1, such as 2.9999999, rounds up to 3, so a position a hair below a row boundary
			// lands in the upper row.
			int c = Mathf.FloorToInt(localPosition.x / Block.WIDTH);
			float r = localPosition.y / Block.HEIGHT;
			float remainder = Mathf.FloorToInt(r);
			remainder = r - remainder;
			if (Mathf.Approximately(remainder, 1))
			{
				r = Mathf.CeilToInt(r);
			}
			else
			{
				r = Mathf.FloorToInt(r);
			}
			int row = Mathf.FloorToInt(r);
			return BlockAt(row, c);
		}

		/// <summary>
		/// Null for any cell outside the 6 by 10 grid; otherwise returns the row-major entry.
		/// </summary>
		public Block BlockAt(int row, int column)
		{
			if (row < 0) return null;
			if (column < 0) return null;
			if (row >= 6) return null;
			if (column >= 10) return null;
			return Blocks[row * 10 + column];
		}

		/// <summary>
		/// Collects rooms of the given type from the end of Rooms, so results come in reverse list
		/// order. The list is empty when none match.
		/// </summary>
		public List<Room> FindRooms(byte roomType)
		{
			List<Room> results = new List<Room>();
			for (int i = Rooms.Count - 1; i >= 0; i--)
			{
				Room room = Rooms[i];
				if (room.RoomType == roomType)
				{
					results.Add(room);
				}
			}
			return results;
		}

		/// <summary>
		/// Returns the last matching room in Rooms, or null.
		/// </summary>
		public Room FindRoom(byte roomType)
		{
			for (int i = Rooms.Count - 1; i >= 0; i--)
			{
				Room room = Rooms[i];
				if (room.RoomType == roomType)
				{
					return room;
				}
			}
			return null;
		}

		/// <summary>
		/// Null when no room has the type. The module is not cast, so callers that use as get null
		/// for another class.
		/// </summary>
		public Module FindModule(byte roomType)
		{
			Room room = FindRoom(roomType);
			if (room == null)
			{
				return null;
			}
			return room.Module;
		}

		/// <summary>
		/// True when any module has the type, with an empty-space module counting by its substitute
		/// type.
		/// </summary>
		public bool IsAcceptRoomType(byte roomType)
		{
			for (int i = 0; i < this.Modules.Count; i++)
			{
				Module activeModule = this.Modules[i];
				if (activeModule.RoomType == EmptySpaceModule.UNIVERSAL_ROOM_TYPE)
				{
					if ((activeModule as EmptySpaceModule).SubtitueRoomType == roomType)
					{
						return true;
					}
				}
				else if (activeModule.RoomType == roomType)
				{
					return true;
				}
			}
			return false;
		}

		//engine
		public bool IsChargingEngine()
		{
			// This and IsEngineReady are both true at exactly 1. Above 1 only IsEngineReady holds,
			// and OnUpdate can push Energy past 1 with a large step.
			return Energy <= 1f;
		}

		public bool IsEngineReady()
		{
			return Energy >= 1f;
		}

		public void ResetChargingEngine(float value)
		{
			Energy = Mathf.Clamp01(value);
		}

		/// <summary>
		/// Sets Energy to 0.99 and leaves the last part to OnUpdate's charge; the engine is not
		/// ready until then.
		/// </summary>
		public void FullChargingEngineImmediately()
		{
			ResetChargingEngine(0.99f);
		}

		private float mChargingEngineTimeLeft;
		private float mChargingEngineTimeTotal;
		public float GetChargingEngineTimeLeft()
		{
			// Reports 0 in an arena battle. Otherwise it returns the value OnUpdate last computed,
			// which is -1 when no engine was charging.
			if (Battle.Current.IsInArenaBattle())
			{
				return 0;
			}
			return mChargingEngineTimeLeft;
		}
		public float GetChargingEngineTimeTotal()
		{
			return mChargingEngineTimeTotal;
		}

		//ship
		public void ReloadShip()
		{
			// Bonuses go first, then shield and evasion, and each starts again from its Base
			// value.
			ReloadBonus();
			ReloadShield();
			ReloadEvasion();
		}

		/// <summary>
		/// Needs Team to be set, because its crew are reloaded here. Modules apply bonuses after
		/// the reset, the cargo is resized to the result, and CrewSlot is finally capped at 6.
		/// </summary>
		public void ReloadBonus()	//adjust ship's status after module change
		{
			ResetAttributeToBaseValue();
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnReloadBonus(1);
			}

			Cargo.ChangeSize(CargoSize);

			for (int i = 0; i < Team.CrewsOnBoard.Count; i++)
			{
				Team.CrewsOnBoard[i].OnReloadBonus();
			}

			if (CrewSlot > 6) {
				CrewSlot = 6;
			}
		}

		public void ReloadShield()
		{
			// ActiveShield restarts at BaseShield, and each module adds its part.
			ActiveShield = BaseShield;
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnReloadShield();
			}
		}

		public void ReloadEvasion()
		{
			Evasion = BaseEvasion;
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnReloadEvasion();
			}
		}

		/// <summary>
		/// Counts every bridge's MannedShipEvasion and every engine's bonus whether or not they
		/// operate, and leaves out the cloak, so the result can differ from GetActiveEvasion.
		/// </summary>
		public int GetPossibleMaxEvasion()
		{
			int evasion = Evasion;
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				if (Modules[i].RoomType == Settings.ROOM_BRIDGE)
				{
					evasion += (Modules[i] as BridgeModule).MannedShipEvasion;
				}
				else if (Modules[i].RoomType == Settings.ROOM_ENGINE)
				{
					evasion += (Modules[i] as EngineModule).EvasionBonus;
				}
			}
			return evasion;
		}

		public void ReloadAccuracy()
		{
			Accuracy = BaseAccuracy;
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnReloadAccuracy();
			}
		}

		public override void OnUpdate(float deltaTime)
		{
			// Once damage reaches a positive Health, OnDestroyed is raised and cleared and the
			// method returns without updating anything else.
			if (HealthDamages >= Health && Health > 0)
			{
				if (OnDestroyed != null)
				{
					OnDestroyed(this);
					OnDestroyed = null;
				}
				return;
			}

			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnShipUpdate(deltaTime);
			}

			//shield
			if (mShieldRebootTime > 0)
			{
				// The reboot counts down only while the module of the first type 8 room operates,
				// and recharge waits until the countdown ends.
				ShieldModule shield = FindModule(8) as ShieldModule;
				if (shield != null)
				{
					if (shield.IsOperating)
					{
						mShieldRebootTime -= deltaTime;
						if (mShieldRebootTime <= 0)
						{
							mShieldRebootTime = 0;
						}
					}
				}
			}
			else if (ShieldDamages > 0)
			{
				// Recharge is applied in whole one-second steps. Operating shields add their
				// manned or unmanned rate, so rates of 1.5 and 1 remove 2.5 damage each second.
				mShieldRechargeTimer += deltaTime;
				if (mShieldRechargeTimer >= 1.0f)
				{
					mShieldRechargeTimer = 0;

					float chargePoint = 0;
					if (mCachedShieldModules != null)
					{
						for (int i = 0; i < mCachedShieldModules.Length; i++)
						{
							ShieldModule shield = mCachedShieldModules[i];
							if (shield.IsOperating)
							{
								chargePoint += shield.IsManned ? shield.ActiveMannedRechargeRate : shield.UnmannedRechargeRate;
							}
						}
					}

					float totalDamages = ShieldDamages - chargePoint;
					if (totalDamages < 0)
					{
						totalDamages = 0;
					}
					this.ShieldDamages = totalDamages;
				}
			}

			//energy
			float chargingPoint = 0;
			if(mCachedEngineModules != null)
			{
				EngineModule engine = null;
				bool stopCharging = true;
				for(int i = mCachedEngineModules.Length - 1; i >= 0 ; i--)
				{
					engine = mCachedEngineModules[i];
					if(engine.IsOperating)
					{
						stopCharging = false;
						chargingPoint += engine.Capability * engine.ChargingRate;
					}
				}
				// In a battle with no operating engine, Energy is set back to 0.01 on every
				// update.
				if(Battle.Current != null && Battle.Current.IsInBattle() && stopCharging)
				{
					Energy = 0.01f;
				}
			}
			if(Energy < 1.0f)
			{
				Energy += QUICK_FIX_ENERGY_RECHARGE_FACTOR * chargingPoint * deltaTime;
				if (chargingPoint > 0)
				{
					// Time left and time total use the same units as deltaTime: a rate of 0.1 at
					// Energy 0.4 gives 6 left out of 10 total.
					mChargingEngineTimeLeft = (1.0f - Energy) / chargingPoint;
					mChargingEngineTimeTotal = 1.0f / chargingPoint;
				}
				else
				{
					mChargingEngineTimeLeft = -1;
					mChargingEngineTimeTotal = 1.0f;
				}
			}

			CacheShipHealRate = 0;

			//Repair
			if (mCachedInfirmaryModules != null)
			{
				for (int i = 0; i < mCachedInfirmaryModules.Length; i++)
				{
					InfirmaryModule infirmary = mCachedInfirmaryModules[i];
					if (infirmary.IsOperating)
					{
						CacheShipHealRate += infirmary.Capability * infirmary.ShipHealRate;
					}
				}
			}

			//fire
			UpdateDebugFireDamages ();
		}

		/// <summary>
		/// True means the shield stops the bullet. The roll is rounded to 0 through 100, so a
		/// BreachChance of 30 breaches on rolls 0 to 30, and a chance of zero or less never
		/// breaches.
		/// </summary>
		internal bool CanShieldAgaintsBullet(Bullet bullet)
		{
			if (bullet.BreachChance <= 0)
			{
				return true;
			}
			int randNum = 0;
			randNum = Mathf.RoundToInt (100f * UnityEngine.Random.value);
			if (randNum <= bullet.BreachChance)
			{
				return false;
			}
			return true;
		}

		public void WriteData(BinaryWriter writer)
		{
			// Writes the drawer data before the cargo, the same order RestoreData reads them in. A
			// missing drawer or cargo is fetched or created first.
			if (Drawer == null)
			{
				Drawer = GetComponent<ShipDrawer>();
			}
			Drawer.WriteData(writer);
			if (Cargo == null) {
				Cargo = new ShipCargo (CargoSize);
			}
			Cargo.WriteData(writer);
		}

		public void RestoreData(BinaryReader reader, int version)
		{
			if (Drawer == null)
			{
				Drawer = GetComponent<ShipDrawer>();
			}
			// The save version is passed on to both readers.
			Drawer.RestoreData(reader, version);
			if (Cargo == null) {
				Cargo = new ShipCargo (CargoSize);
			}
			Cargo.RestoreData(reader, version);
		}

		//register itself
		public override void OnRegister ()
		{
			// An Id of 0 means none has been given yet, so a fresh unique one is taken before the
			// ship is added to the game's ship table.
			if (Id == 0)
			{
				Id = Game.Current.GetUniqueId (1);
			}
			Game.Current.Ships.Add (Id, this);

			AttachRoomGuageToAllModules ();
		}

		public override void OnUnregister ()
		{
			// Removes its fire and ice agents from the game before leaving the ship table.
			if (mFireDamages.Count > 0 ) {
				RemoveAllFireDamages ();
			}
			if (mIceDamages.Count > 0) {
				RemoveAllIceDamages ();
			}

			Game.Current.Ships.Remove (Id);
		}

		public void OnBeginMission(Mission mission)
		{
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Modules[i].OnBeginMission(mission);
			}
		}

		/// <summary>
		/// Every room other than an empty-space one gets a gauge that watches it.
		/// </summary>
		private void AttachRoomGuageToAllModules ()
		{
			for (int i = Modules.Count - 1; i >= 0; i--)
			{
				Module module = Modules[i];
				Room room = module.Room;
				if (room.RoomType == EmptySpaceModule.UNIVERSAL_ROOM_TYPE)
				{
					continue;
				}
				RoomGuageController guage = RoomGuageController.Create ();
				guage.Watch (room);
			}
		}

		/// <summary>
		/// True while any fire or ice is active or any module is short-circuited.
		/// </summary>
		public bool IsShipEncounterThreat ()
		{
			bool flag = false;
			flag |= mFireDamages.Count > 0;
			flag |= mIceDamages.Count > 0;
			for (int i = 0; i < Modules.Count; i++) {
				if (Modules [i].IsShortCircuit) {
					flag = true;
					break;
				}
			}
			return flag;
		}

		/// <summary>
		/// A burning block only has its heat raised, never lowered. Otherwise a fire agent from the
		/// prefab is placed at the block centre, registered with the game and this ship, and linked
		/// to the block, and the battle UI is told which side is burning. The prefab is loaded only
		/// once.
		/// </summary>
		public void AddFireDamage(Block block, int initialHeatStrength)
		{
			if (block.IsOnFire)
			{
				if (block.FireDamage != null)
				{
					if (block.FireDamage.HeatStrength < initialHeatStrength)
					{
						block.FireDamage.HeatStrength = initialHeatStrength;
					}
				}
				return;
			}

			if (mFireDamagePrefab == null)
			{
				mFireDamagePrefab = Resources.Load("Prefab/Entity/FireDamage") as GameObject;
			}

			Vector3 position = block.Position + new Vector3(Block.WIDTH * 0.5f, Block.HEIGHT * 0.5f, 0);
			position.z -= 2.5f;
			GameObject obj = (GameObject.Instantiate (mFireDamagePrefab, Vector3.zero, Quaternion.identity) as GameObject);
			obj.transform.position = position;
			FireDamage fire = obj.GetComponent<FireDamage> ();
			fire.Block = block;
			fire.HeatStrength = initialHeatStrength;

			Game.Current.AddAgent (fire);
			mFireDamages.Add (fire);

			block.IsOnFire = true;
			block.FireDamage = fire;

			if (this.Team == Game.Current.Team)
			{
				BattleUI.Current.SetPlayerOnFire ();
			}
			else if (this.Team == Game.Current.EnemyTeam)
			{
				BattleUI.Current.SetEnemyOnFire ();
			}
		}

		public void RemoveFireDamage(Block block)
		{
			// The UI is told the fire is out only when the last fire on this ship is removed.
			if (!block.IsOnFire)
			{
				return;
			}

			Game.Current.RemoveAgent (block.FireDamage);
			mFireDamages.Remove (block.FireDamage);

			block.IsOnFire = false;
			block.FireDamage = null;

			if (mFireDamages.Count == 0)
			{
				if (this.Team == Game.Current.Team)
				{
					BattleUI.Current.SetPlayerOffFire ();
				}
				else if (this.Team == Game.Current.EnemyTeam)
				{
					BattleUI.Current.SetEnemyOffFire ();
				}
			}
		}

		public void RemoveAllFireDamages()
		{
			// Unlinks every block and agent, then tells the UI this side is off fire even if
			// nothing was burning.
			if (mFireDamages != null)
			{
				for (int i = 0; i < mFireDamages.Count; i++)
				{
					mFireDamages[i].Block.IsOnFire = false;
					mFireDamages[i].Block.FireDamage = null;
					Game.Current.RemoveAgent(mFireDamages[i]);
				}
				mFireDamages.Clear();

				if (this.Team == Game.Current.Team)
				{
					BattleUI.Current.SetPlayerOffFire ();
				}
				else if (this.Team == Game.Current.EnemyTeam)
				{
					BattleUI.Current.SetEnemyOffFire ();
				}
			}
		} 

		public void AddIceDamage(Block block, float freezeTime)
		{
			// A zero or negative time does nothing. A frozen block only lengthens the ice on its
			// module when the new time is greater. Otherwise a new ice agent is registered and
			// activated on the block's module.
			if (freezeTime <= 0) 
			{
				return;
			}

			if (block.IsFreezed)
			{
				for (int i = 0; i < mIceDamages.Count; i++)
				{
					IceDamage iceDamage = mIceDamages[i];
					if (iceDamage.TargetModule != block.Module)
					{
						continue;
					}
					iceDamage.ForceSetFreezeTimeIfGreater (freezeTime);
					break;
				}
				return;
			}

			if (mIceDamagePrefab == null)
			{
				mIceDamagePrefab = Resources.Load("Prefab/Entity/IceDamage") as GameObject;
			}

			GameObject obj = (GameObject.Instantiate (mIceDamagePrefab, Vector3.zero, Quaternion.identity) as GameObject);
			IceDamage ice = obj.GetComponent<IceDamage> ();

			Game.Current.AddAgent (ice);
			mIceDamages.Add (ice);

			ice.Activate (block.Module, freezeTime);
		}

		public void RemoveIceDamage(IceDamage ice)
		{
			// Deactivates the ice before removing the agent and dropping it from the list.
			ice.Deactivate ();
			Game.Current.RemoveAgent (ice);
			mIceDamages.Remove (ice);
		}

		public void RemoveAllIceDamages()
		{
			if (mIceDamages != null)
			{
				for (int i = 0; i < mIceDamages.Count; i++)
				{
					mIceDamages[i].Deactivate ();
					Game.Current.RemoveAgent (mIceDamages[i]);
				}
				mIceDamages.Clear();
			}
		} 

		public void RemoveAllCrosshair()
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				if (Modules[i] is WeaponModule)
				{
					(Modules [i] as WeaponModule).RemoveAllCrosshairs ();
				}
			}
		}

		/// <summary>
		/// Picks weapons by class. ClearAutoTarget below picks them by weapon room type and also
		/// removes their crosshairs.
		/// </summary>
		public void ClearAllAutoTarget()
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				if (Modules[i] is WeaponModule)
				{
					(Modules [i] as WeaponModule).ClearAutoTarget ();
				}
			}
		}

		public void ClearAutoTarget()
		{
			for (int i = 0; i < Modules.Count; i++)
			{
				if (Modules[i].RoomType == Settings.ROOM_WEAPON)
				{
					(Modules[i] as WeaponModule).RemoveAllCrosshairs();
					(Modules[i] as WeaponModule).ClearAutoTarget();
				}
			}
		}

		public int GetSellingPriceInGoldUnit(bool includeInstalledModules, bool includeModulesInCargo)
		{
			// Price counts 200 times more when PriceUnit is 2. Installed and cargo items add their
			// redemption prices, and the result is a fifth rounded up: 10 at unit 2 plus 500 gives
			// 2500, then 500.
			int finalPrice = Price;
			if(PriceUnit == 2)
			{
				finalPrice *= 200;
			}
			//Modules
			if (includeInstalledModules)
			{
				for (int i = 0; i < Modules.Count; i++)
				{
					finalPrice += Modules[i].RedemptionPrice;
				}
			}
			if (includeModulesInCargo)
			{
				for (int i = 0; i < Cargo.GetNumberOfTotalItems(); i++)
				{
					finalPrice += Cargo.GetItemAt (i).RedemptionPrice;
				}
			}
			return Mathf.CeilToInt(finalPrice * 0.2f);
		}

	    private void UpdateDebugFireDamages()
	    {
	        // Runs once per request. With the flag set, each block that belongs to a room and is
	        // not burning catches fire at strength 8 on a coin flip, and then the flag is cleared.
	        if (DebugFireDamages)
	        {
	            //loop all blocks to enable fire at 50% initial chance every block.
	            for (int i = 0; i < Blocks.Length; i++)
	            {
	                if (!Blocks[i].IsOnFire)
	                {
	                    if (Blocks[i].RoomType != Settings.ROOM_NONE)
	                    {
	                        float rand = UnityEngine.Random.value;
	                        if (rand > 0.5f)
	                        {
	                            AddFireDamage(Blocks[i], 8);
	                        }
	                    }
	                }
	            }
	            DebugFireDamages = false;
	        }
	    }
	}
}
