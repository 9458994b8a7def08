// The InitialData zip: the game's data folder written through the game's own classes and writers, then zipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;

public static partial class Program
{
	// Module items by tier file (ModuleItemsTier0..6): name, room type, rarity, price. The starter ship is built of tier 0.
	static readonly (string Name, byte Type, int Rarity, int Price)[][] TIERS =
	{
		new[] { ("Bridge Mk1", Settings.ROOM_BRIDGE, 1, 100), ("Engine Mk1", Settings.ROOM_ENGINE, 1, 100), ("Laser Mk1", Settings.ROOM_WEAPON, 1, 150), ("Shield Mk1", Settings.ROOM_SHIELD, 1, 150) },
		new[] { ("Laser Mk2", Settings.ROOM_WEAPON, 2, 300), ("Infirmary Mk1", Settings.ROOM_INFIRMARY, 2, 300) },
		new[] { ("Laser Mk3", Settings.ROOM_WEAPON, 3, 600), ("Cloak Mk1", Settings.ROOM_CLOAK, 3, 600) },
		new[] { ("Laser Mk4", Settings.ROOM_WEAPON, 4, 1000), ("Shield Mk2", Settings.ROOM_SHIELD, 4, 1000) },
		new[] { ("Engine Mk2", Settings.ROOM_ENGINE, 5, 1500) },
		new[] { ("Bridge Mk2", Settings.ROOM_BRIDGE, 6, 2000) },
		new[] { ("Laser Mk5", Settings.ROOM_WEAPON, 7, 3000) },
	};

	// Crew database: key, name, character type. The first two man the starter ship.
	static readonly (string Key, string Name, CharacterType Type)[] CREW =
	{
		("CommonM01", "Jack", CharacterType.CommonM), ("CommonF01", "Anna", CharacterType.CommonF), ("Lynx01", "Rika", CharacterType.Lynx), ("Leo01", "Leon", CharacterType.Leo),
	};

	// Enemy ships the code and the scripts name, each the same small ship (ShipData/<name>.team).
	static readonly string[] ENEMIES =
	{
		"RD-RS-103", "Wolf01", "RD-PM-101", "RD-RL-103", "RD-PS-104", "RD-RS-102", "RD-WS-101", "RD-WS-104", "RD-PS-103", "RD-WS-105", "RD-PM-103", "RD-RM-102",
		"RD-WM-105", "RD-PM-105", "RD-RS-105", "RD-WL-101", "RD-PL-102", "RD-RL-101", "RD-WL-105", "RD-PL-105", "RD-RL-104",
		"playercontest06", "playercontest07", "playercontest08", "playercontest09", "playercontest10",
	};

	// The game writes its data folder under persistentDataPath; a fresh one is zipped whole.
	static partial void WriteInitialData(string resources)
	{
		string root = Path.Combine(Path.GetTempPath(), "DataBuilder-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", root);
		WriteGameData();
		Directory.CreateDirectory(Path.Combine(resources, "InitialData"));
		string zip = Path.Combine(resources, "InitialData", "InitialData.bytes");
		File.Delete(zip);
		ZipUtil.Zip(zip, Directory.GetFiles(FileManager.GetGameDataFolder(), "*", SearchOption.AllDirectories));
		Directory.Delete(root, true);
	}

	static void WriteGameData()
	{
		string data = FileManager.GetGameDataFolder();
		foreach (string folder in new[] { FileManager.GetGameDataModuleItemDBFolder(), FileManager.GetGameDataShipDataFolder(), FileManager.GetGameDataShipStoreDataFolder(),
			FileManager.GetGameDataHangarFolder(), Path.Combine(data, "CashStoreData"), Path.Combine(data, "CachedBotTeams") })
		{
			Directory.CreateDirectory(folder);
		}
		File.WriteAllText(Path.Combine(data, "game_data_info.meta"), Settings.SAVE_DATA_VERSION + "\n");

		List<ModuleItem> items = new List<ModuleItem>();
		for (int tier = 0; tier < TIERS.Length; tier++)
		{
			ModuleItemDB db = new ModuleItemDB();
			foreach (var row in TIERS[tier]) db.AddModuleItem(Item(row.Name, row.Type, row.Rarity, row.Price));
			db.SaveToFile(Path.Combine(FileManager.GetGameDataModuleItemDBFolder(), string.Format(FileManager.MODULE_ITEM_TIER_DB_FILENAME_FORMAT, tier)));
			for (int i = 0; i < db.GetNumberOfTotalItem(); i++) items.Add(db.GetModuleItemAtIndex(i));
		}
		foreach ((string file, string name) in new[] { ("ModuleItemData.dat", "Shield Mk2"), ("WeaponModuleItemData.dat", "Laser Mk4") })
		{
			ModuleItemDB db = new ModuleItemDB();
			db.AddModuleItem(items.First(item => item.Name == name));
			db.SaveToFile(Path.Combine(data, "CashStoreData", file));
		}

		CrewDataDB crews = new CrewDataDB();
		foreach (var row in CREW)
		{
			crews.AddCrewData(new CrewData { DatabaseKey = row.Key, CrewName = row.Name, Style = (byte)row.Type, BaseHealth = 60, BaseRepairRate = 2, PilotSkillLevel = 1,
				EngineeringSkillLevel = 1, WeaponSkillLevel = 1, ScienceSkillLevel = 1, RedemptionPrice = 100, SurviveRate = 50, MoveSpeed = 50 }, row.Key);
		}
		crews.SaveToFile(Path.Combine(data, "CrewData.dat"));

		for (int sector = 1; sector <= 5; sector++)
		{
			RandomShipTable table = new RandomShipTable();
			foreach ((string name, byte faction) in new[] { ("RD-RS-102", Faction.Rebel), ("RD-PS-104", Faction.Pirate), ("RD-WS-101", Faction.Wolf) })
			{
				table.AddRow(new RandomShipTableRow { TeamName = name, RequiredStoryProgress = 0, Weight = 1, Faction = faction, Difficulty = sector });
			}
			table.Save(FileManager.GetFullPathFileNameForRandomShipTable(sector));
		}

		new GameObject("Game").AddComponent<Game>();
		foreach (string name in ENEMIES) Utility.SaveTeam(BuildTeam(name, items), Path.Combine(FileManager.GetGameDataShipDataFolder(), name + ".team"));
		Utility.SaveTeam(BuildTeam("Drifter", items), Path.Combine(data, "CachedBotTeams", "Drifter.team"));

		string storeTeam = Path.Combine(FileManager.GetGameTempFolder(true), "store.team");
		Utility.SaveTeam(BuildTeam("Swift", items), storeTeam);
		ShipStore.Current.AddNewTeamFromFile(storeTeam, "Swift", "Swift");
		ShipStore.Current.Save();

		Hangar.CurrentAsGameData.AddNewTeam(BuildTeam("Starcat", items));
		Hangar.CurrentAsGameData.Save();
	}

	static ModuleItem Item(string name, byte type, int rarity, int price)
	{
		ModuleData data = ModuleData.CreateModuleData(type);
		data.ItemName = name;
		data.Rarity = rarity;
		data.Health = 4;
		data.RedemptionPrice = price / 5;
		if (data is EngineModuleData) ((EngineModuleData)data).ChargingRate = 1;
		return ModuleItem.CreateFromModuleData(type, data, price);
	}

	// A one-deck ship built as the ship editor builds one: room prefabs (bridge, engine, weapon,
	// shield, an empty room) placed on the block grid and read back by the ship's drawer; with two crew.
	static Team BuildTeam(string name, List<ModuleItem> items)
	{
		Team team = new Team();
		Ship ship = Game.Current.CreateShip(Vector3.zero, Quaternion.identity);
		// Wired as in the ship prefab, which the engine stand-in's placeholder does not do yet.
		ship.Drawer = ship.GetComponent<ShipDrawer>();
		team.Ship = ship;
		ship.Team = team;
		ship.ShipName = name;
		ship.Faction = name.StartsWith("RD-P") ? "Pirate" : name.StartsWith("RD-R") ? "Rebel" : name.StartsWith("RD-W") || name.StartsWith("Wolf") ? "Wolf" : string.Empty;
		ship.Style = 1;
		ship.BaseHealth = ship.Health = 20;
		Vector3 offset = (Vector3)typeof(Ship).GetField("Offset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ship);
		int column = 0;
		foreach (string item in new[] { "Bridge Mk1", "Engine Mk1", "Laser Mk1", "Shield Mk1", null })
		{
			ModuleData data = item != null ? items.First(i => i.Name == item).Data : ModuleData.CreateModuleData(Settings.ROOM_EMPTY);
			if (item == null) data.Style = Settings.ROOM_SHIELD;
			string prefab = item != null ? "Prefab/Room/" + Room.GetRoomTypeAsString(items.First(i => i.Name == item).GetModuleType()) : "Prefab/EmptyRoom/" + Room.GetRoomTypeAsString(data.Style);
			Module module = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab))).GetComponent<Module>();
			module.transform.parent = ship.transform;
			module.transform.position = offset + new Vector3(column * Block.WIDTH, 2 * Block.HEIGHT, 0);
			module.CopyFromModuleData(data);
			column += ship.GetRoomSize(module.RoomType, module.Style);
		}
		ship.GetComponent<ShipDrawer>().ReloadModulesFromGameObject();
		foreach (var row in CREW.Take(2)) Game.Current.CreateAndAddCrewFromCrewData(CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey(row.Key), team);
		return team;
	}
}
