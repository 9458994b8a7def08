// Writes the game's binary data under src/Resources: the mission scripts, encoded in the format
// BellaRo.Mission reads, and the InitialData zip, built through the game's own classes and writers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;

public static class Program
{
	// Mission script version: 8 and up carry each answer's conditions.
	const int MISSION_VERSION = 8;

	// One scene a line, one space of indent per level. "= Quest" starts a quest's bootstrap mission
	// (Mission/Quest/<Quest>), "= Quest/Mission" a mission of it (Mission/<Quest>/<Mission>).
	// T text · Q question, its answers one level deeper · A answer, its branch one level deeper ·
	// C code [x=int] [y=int] [z=float] [|Text[|Text2]] · R type [type...], its chain one level deeper · + Name: the SHARED lines of that name, at its indent.
	const string SCRIPTS = @"
= MainStory
C 310 |FirstTutorial
C 8 |pilot
T Captain, an unknown ship is closing in on us. It does not answer our calls.
Q What are your orders?
 A Battle stations!
  C 1 |RD-RS-103
  C 9
  C 4
 A Raise the shields, then engage.
  C 1 |RD-RS-103
  C 9
  C 4
 A Offer them 3000 gold to leave.
  C 651 z=3000 |min_gold
  C 172 x=-3000
  T They take the gold and leave. There is a station at the edge of this galaxy, let us head there.
  C 183 |Bridge
  + ToStation
  C 21
  C -2
R 14 15 13
 C 8 |pilot
 T The pirates are done for. There is a station at the edge of this galaxy, let us head there.
 C 21
 C 23 |gold low
 + ToStation
 C -2
 C 310 |UseBridgeTutorial
= MainStory/Mission1-2
C 8 |operator
T Welcome to the station, captain. Our shop, hangar and star gate are open to you.
C 501
C 502
C 505
C 1001 |Swift
C 504 z=2
C 16 |Mission1-2
C 2 |Mission1-3@Quest1-3
C 241 x=100 |PirateAttack
C 310 |StargateTutorial
C 21
C -2
C 310 |UseMaintenanceTutorial
= MainStory/Mission1-3
C 8 |pirate
T So you are the captain who chased off our friends. Now you will pay for it!
C 1 |RD-RS-103
C 9
C 253 z=75
C 251 |hostile
C 4
R 14 15
 + LeaderBeaten
R 13
 C 5
 + LeaderBeaten
= MainStory/Mission1-4
C 8 |operator
T Welcome to the hangar, captain. Here your ships, crews and cargo are kept, and the arena nearby is open to you now.
C 310 |UseHangarTutorial
C 504 z=5.25
C 16 |Mission1-4
C 2 |Mission1-5@Colosseum
C 21
C -2
= MainStory/Mission1-5
C 8 |operator
T Welcome to the arena, captain.
C 330
C 310 |ArenaTutorial
C 504 z=5.5
C 16 |Mission1-5
C 21
C -2
= AllCrewDie
C 8 |pilot
T Our whole crew is down. The ship drifts away...
C 8001
= ArenaBattle
C 921
C 251 |hostile
C 4
R 14 15 13
 C 21
 C 31
 C -2
= ArenaLoseCutscene
C 8 |operator
T You lost this round of the arena. Come back tomorrow.
C -1
= peaceful
C 8 |pilot
T Nothing but quiet space here.
C -1
= PirateAttack
C 8 |pirate
T Hand over your cargo!
C 12 |pirate
C 252 z=50
C 251 |hostile
C 4
R 14 15 13
 C 21
 C 23 |gold low
 C -2
R 12
 C 8 |pilot
 T They fled. Not worth the chase.
 C -1
= DistressSignal
C 8 |civilian
T Mayday! Pirates are boarding us!
C 13 x=1 y=1 |pirate
C 1021
C 1022 x=90 |Boarding
C 4
R 14 15 13
 C 1025
 C 21
 C 23 |gold med
 C -2
R 45
 C 5
 C 8 |civilian
 T Too late... they have taken our ship.
 C -1
 C 21
 C -2
R 40
 C 8 |civilian
 T They will be through our airlock in ninety seconds!
 C -1
= MysteriousShip
C 8 |pilot
T A ship without a flag hails us. Its captain wants a duel.
C 922
C 251 |hostile
C 4
R 14 15 13
 C 21
 C 23 |gold low
 C -2
= SideQuest1
C 1052 |SideQuest1
C 8 |civilian
T Thank you for stopping by, captain. Take this for your trouble, and one of ours who wants to see the galaxy.
C 21
C 23 |module Missile Mk1
C 141
C 142 |Lynx01
C 149
C 1053 |SideQuest1
C -2
C 310 |ModuleInstallTutorial
= AncientRuins1
C 8 |pilot
T These ruins are older than any chart of this sector.
C 901
C 21
C -2
= DesertedMilitaryBaseB
C 8 |pilot
T This military base is deserted. Nobody answers our calls.
= BountyRebelShipA
C 8 |government
T A rebel ship with a bounty on its captain hides near this planet.
C 13 x=1 y=1 |rebel
C 4
R 14 15 13
 C 21
 C 23 |gold med
 C -2
";

	// Lines that several scripts share: the first mission's ends unlock the menus (511-516), set progress 1 and bookmark the station mission;
	// the third mission's ends (its enemy destroyed, or surrendered and the battle ended) pan back to the player's ship, set progress 3,
	// pay and ask for a rating.
	static readonly Dictionary<string, string[]> SHARED = new Dictionary<string, string[]>
	{
		["ToStation"] = new[] { "C 511", "C 512", "C 513", "C 514", "C 515", "C 516", "C 504 z=1", "C 2 |Mission1-2@Quest1-2" },
		["LeaderBeaten"] = new[] { "C 8 |pilot", "T Their leader is beaten. Word of this will travel fast.", "C -1", "C 504 z=3", "C 16 |Mission1-3", "C 2 |Mission1-4@Dock",
			"C 21", "C 23 |gold med", "C -2", "C 755" },
	};

	public static void Main(string[] args)
	{
		string resources = Path.GetFullPath(args.Length > 0 ? args[0] : "src/Resources");
		WriteScripts(Path.Combine(resources, "Mission"));
		WriteInitialData(resources);
	}

	// Module items by tier file (ModuleItemsTier0..6): name, room type, rarity, price. The starter ship is built of tier 0.
	static readonly (string Name, byte Type, int Rarity, int Price)[][] TIERS =
	{
		new[] { ("Bridge Mk1", Settings.ROOM_BRIDGE, 1, 100), ("Engine Mk1", Settings.ROOM_ENGINE, 1, 100), ("Laser Mk1", Settings.ROOM_WEAPON, 1, 150), ("Shield Mk1", Settings.ROOM_SHIELD, 1, 150) },
		// The shop restocks four different items from tier 1 when tier 2 runs out, so tier 1 holds four.
		new[] { ("Laser Mk2", Settings.ROOM_WEAPON, 2, 300), ("Infirmary Mk1", Settings.ROOM_INFIRMARY, 2, 300), ("Engine Mk1 Plus", Settings.ROOM_ENGINE, 2, 300), ("Shield Mk1 Plus", Settings.ROOM_SHIELD, 2, 300) },
		new[] { ("Laser Mk3", Settings.ROOM_WEAPON, 3, 600), ("Cloak Mk1", Settings.ROOM_CLOAK, 3, 600) },
		new[] { ("Laser Mk4", Settings.ROOM_WEAPON, 4, 1000), ("Shield Mk2", Settings.ROOM_SHIELD, 4, 1000) },
		new[] { ("Engine Mk2", Settings.ROOM_ENGINE, 5, 1500), ("Missile Mk1", Settings.ROOM_WEAPON, 5, 1500), ("Bomb Mk1", Settings.ROOM_WEAPON, 5, 1500) },
		new[] { ("Bridge Mk2", Settings.ROOM_BRIDGE, 6, 2000), ("Beam Mk1", Settings.ROOM_WEAPON, 6, 2000), ("Cluster Missile Mk1", Settings.ROOM_WEAPON, 6, 2000) },
		new[] { ("Laser Mk5", Settings.ROOM_WEAPON, 7, 3000), ("Fire Laser", Settings.ROOM_WEAPON, 7, 3000), ("Ice Laser", Settings.ROOM_WEAPON, 7, 3000),
			("Gas Laser", Settings.ROOM_WEAPON, 7, 3000), ("Ion Laser", Settings.ROOM_WEAPON, 7, 3000) },
	};

	// Weapons other than plain lasers: bullet type and element.
	static readonly Dictionary<string, (byte Bullet, byte Element)> WEAPONS = new Dictionary<string, (byte, byte)>
	{
		["Missile Mk1"] = (Settings.BULLET_TYPE_MISSILE, Settings.WEAPON_ELEMENT_TYPE_NONE), ["Bomb Mk1"] = (Settings.BULLET_TYPE_BOMB, Settings.WEAPON_ELEMENT_TYPE_NONE),
		["Beam Mk1"] = (Settings.BULLET_TYPE_BEAM, Settings.WEAPON_ELEMENT_TYPE_NONE), ["Cluster Missile Mk1"] = (Settings.BULLET_TYPE_CLUSTER_MISSILE, Settings.WEAPON_ELEMENT_TYPE_NONE),
		["Fire Laser"] = (Settings.BULLET_TYPE_GUN, Settings.WEAPON_ELEMENT_TYPE_FIRE), ["Ice Laser"] = (Settings.BULLET_TYPE_GUN, Settings.WEAPON_ELEMENT_TYPE_ICE),
		["Gas Laser"] = (Settings.BULLET_TYPE_GUN, Settings.WEAPON_ELEMENT_TYPE_GAS), ["Ion Laser"] = (Settings.BULLET_TYPE_GUN, Settings.WEAPON_ELEMENT_TYPE_ELECTRIC),
	};

	// Crew database: key, name, character type. The first two man every ship.
	static readonly (string Key, string Name, CharacterType Type)[] CREW =
	{
		("CommonM01", "Jack", CharacterType.CommonM), ("CommonF01", "Anna", CharacterType.CommonF), ("Lynx01", "Rika", CharacterType.Lynx), ("Leo01", "Leon", CharacterType.Leo),
	};

	// Enemy ships the code and the scripts name, each the same small ship (ShipData/<name>.team).
	static readonly string[] ENEMIES =
	{
		"RD-RS-103", "Wolf01", "RD-PM-101", "RD-RL-103", "RD-PS-104", "RD-RS-102", "RD-WS-101", "RD-WS-104", "RD-PS-103", "RD-WS-105", "RD-PM-103", "RD-RM-102",
		"RD-WM-105", "RD-PM-105", "RD-RS-105", "RD-WL-101", "RD-PL-102", "RD-RL-101", "RD-WL-105", "RD-PL-105", "RD-RL-104",
		"playercontest06", "playercontest07", "playercontest08", "playercontest09", "playercontest10", "E-1-6", "E-1-7",
	};

	// The game writes its data folder under persistentDataPath; a fresh one is zipped whole.
	static void WriteInitialData(string resources)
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

		// Every skill at level 1, with that level's experience as the cash store gives its crew theirs.
		CrewDataDB crews = new CrewDataDB();
		int experience = CrewData.CalculateRequiredExperienceForLevel(1);
		foreach (var row in CREW)
		{
			crews.AddCrewData(new CrewData { DatabaseKey = row.Key, CrewName = row.Name, Style = (byte)row.Type, BaseHealth = 60, BaseRepairRate = 2, PilotSkillLevel = 1,
				EngineeringSkillLevel = 1, WeaponSkillLevel = 1, ScienceSkillLevel = 1, PilotSkillExperience = experience, EngineeringSkillExperience = experience,
				WeaponSkillExperience = experience, ScienceSkillExperience = experience, RedemptionPrice = 100, SurviveRate = 50, MoveSpeed = 50 }, row.Key);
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
		// The store's ships, one priced in gold and one in gems.
		foreach ((string name, int price, byte unit) in new[] { ("Swift", 3000, Settings.PRICE_UNIT_GOLD), ("Comet", 100, Settings.PRICE_UNIT_GEM) })
		{
			Team team = BuildTeam(name, items);
			team.Ship.Price = price;
			team.Ship.PriceUnit = unit;
			Utility.SaveTeam(team, storeTeam);
			ShipStore.Current.AddNewTeamFromFile(storeTeam, name, name);
		}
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
		// A cloak hides the ship for 5 seconds, adds 50 to its evasion and recharges in 10.
		if (data is CloakModuleData) { ((CloakModuleData)data).CloakDuration = 5; ((CloakModuleData)data).RechargeRate = 10; ((CloakModuleData)data).Evasion = 50; }
		// A weapon of its tier's level, aimed at 80 %: a laser is a gun, one shot a charge. Missiles and bombs go through shields,
		// a cluster missile splits in three, a fire weapon sets the room it hits on fire.
		if (data is WeaponModuleData weapon)
		{
			(weapon.BulletType, weapon.ElementType) = WEAPONS.TryGetValue(name, out var kind) ? kind : (Settings.BULLET_TYPE_GUN, Settings.WEAPON_ELEMENT_TYPE_NONE);
			weapon.WeaponLevel = (byte)rarity;
			weapon.BaseAccuracy = 80;
			weapon.BreachChance = (byte)(weapon.BulletType == Settings.BULLET_TYPE_MISSILE || weapon.BulletType == Settings.BULLET_TYPE_BOMB || weapon.BulletType == Settings.BULLET_TYPE_CLUSTER_MISSILE ? 100 : 0);
			weapon.ShotPerCharge = weapon.BulletType == Settings.BULLET_TYPE_CLUSTER_MISSILE ? 3 : 1;
			weapon.FireChance = (byte)(weapon.ElementType == Settings.WEAPON_ELEMENT_TYPE_FIRE ? 100 : 0);
			weapon.InitialHeatStrength = weapon.FireChance > 0 ? 1 : 0;
		}
		return ModuleItem.CreateFromModuleData(type, data, price);
	}

	// A one-deck ship built as the ship editor builds one: room prefabs (bridge, engine, weapon,
	// shield, an empty room; the starter ship two empty weapon rooms and an infirmary) placed on the block grid and read back by the ship's drawer;
	// with two crew, the tutorials' crew 1 and 2.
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
		// The first mission's ship is a light one: a thinner hull and no shield.
		bool light = name == "RD-RS-103";
		ship.BaseHealth = ship.Health = (byte)(light ? 4 : 20);
		Vector3 offset = (Vector3)typeof(Ship).GetField("Offset", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ship);
		int column = 0;
		bool starter = name == "Starcat";
		foreach (string item in new[] { "Bridge Mk1", "Engine Mk1", "Laser Mk1", light ? null : "Shield Mk1", null }.Concat(starter ? new[] { null, "Infirmary Mk1" } : new string[0]))
		{
			ModuleData data = item != null ? items.First(i => i.Name == item).Data : ModuleData.CreateModuleData(Settings.ROOM_EMPTY);
			// An empty slot stands for the room that fits there: the shield's, and after it a cloak's; the starter
			// ship's two stand for weapon rooms, the first the module install tutorial's (refer ID 1).
			if (item == null) data.Style = starter ? Settings.ROOM_WEAPON : column > 4 ? Settings.ROOM_CLOAK : Settings.ROOM_SHIELD;
			if (item == null && starter && column == 6) data.TutorialReferID = 1;
			string prefab = item != null ? "Prefab/Room/" + Room.GetRoomTypeAsString(items.First(i => i.Name == item).GetModuleType()) : "Prefab/EmptyRoom/" + Room.GetRoomTypeAsString(data.Style);
			Module module = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab))).GetComponent<Module>();
			module.transform.parent = ship.transform;
			module.transform.position = offset + new Vector3(column * Block.WIDTH, 2 * Block.HEIGHT, 0);
			module.CopyFromModuleData(data);
			column += ship.GetRoomSize(module.RoomType, module.Style);
		}
		ship.GetComponent<ShipDrawer>().ReloadModulesFromGameObject();
		byte refer = 0;
		foreach (var row in CREW.Take(2)) Game.Current.CreateAndAddCrewFromCrewData(CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey(row.Key), team).TutorialReferID = ++refer;
		return team;
	}
	class Line { public int Depth; public char Kind; public string Rest; public List<Line> Children = new List<Line>(); }

	static void WriteScripts(string folder)
	{
		foreach (string block in SCRIPTS.Split("\n= ", StringSplitOptions.RemoveEmptyEntries))
		{
			string[] lines = block.Split('\n').SelectMany(l => l.TrimStart(' ').StartsWith("+ ") ? SHARED[l.Trim().Substring(2)].Select(shared => l.Substring(0, l.IndexOf('+')) + shared) : new[] { l }).ToArray();
			string[] name = lines[0].Trim().Split('/');
			List<Line> top = Tree(lines.Skip(1).Where(l => l.Trim().Length > 0).Select(l => new Line { Depth = l.Length - l.TrimStart(' ').Length, Kind = l.TrimStart(' ')[0], Rest = l.TrimStart(' ').Substring(1).Trim() }).ToList());
			string path = name.Length == 1 ? Path.Combine(folder, "Quest", name[0] + ".bytes") : Path.Combine(folder, name[0], name[1] + ".bytes");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (BinaryWriter w = new BinaryWriter(File.Open(path, FileMode.Create), Encoding.UTF8))
			{
				w.Write(MISSION_VERSION);
				w.Write(name[0]);
				w.Write(name.Length == 1 ? Settings.BOOTSTRAP_MISSION_NAME : name[1]);
				Scenes(w, top.Where(l => l.Kind != 'R').ToList());
				List<(byte type, Line chain)> reactions = top.Where(l => l.Kind == 'R').SelectMany(l => l.Rest.Split(' ').Select(t => (byte.Parse(t), l))).ToList();
				w.Write(reactions.Count);
				foreach ((byte type, Line chain) in reactions)
				{
					w.Write(type);
					Scenes(w, chain.Children);
				}
			}
		}
	}

	// Nests each line under the nearest line above it with less indent.
	static List<Line> Tree(List<Line> lines)
	{
		List<Line> top = new List<Line>();
		Stack<Line> open = new Stack<Line>();
		foreach (Line line in lines)
		{
			while (open.Count > 0 && open.Peek().Depth >= line.Depth) open.Pop();
			(open.Count > 0 ? open.Peek().Children : top).Add(line);
			open.Push(line);
		}
		return top;
	}

	static void Scenes(BinaryWriter w, List<Line> scenes)
	{
		w.Write(scenes.Count);
		foreach (Line scene in scenes)
		{
			if (scene.Kind == 'T')
			{
				w.Write(GameConstant.SceneType.TextScene);
				w.Write(scene.Rest);
			}
			else if (scene.Kind == 'Q')
			{
				w.Write(GameConstant.SceneType.QuestionScene);
				w.Write(scene.Rest);
				w.Write(scene.Children.Count);
				foreach (Line answer in scene.Children)
				{
					w.Write(answer.Rest);
					Scenes(w, answer.Children);
					w.Write(0);
				}
			}
			else
			{
				w.Write(GameConstant.SceneType.CommandScene);
				string[] texts = scene.Rest.Split('|');
				string[] words = texts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Func<string, string> arg = key => words.Skip(1).Where(word => word.StartsWith(key + "=")).Select(word => word.Substring(2)).FirstOrDefault();
				w.Write(int.Parse(words[0]));
				w.Write((byte)((arg("x") != null ? 1 : 0) | (arg("y") != null ? 2 : 0) | (arg("z") != null ? 4 : 0) | (texts.Length > 1 ? 8 : 0) | (texts.Length > 2 ? 16 : 0)));
				if (arg("x") != null) w.Write(int.Parse(arg("x")));
				if (arg("y") != null) w.Write(int.Parse(arg("y")));
				if (arg("z") != null) w.Write(float.Parse(arg("z"), System.Globalization.CultureInfo.InvariantCulture));
				foreach (string text in texts.Skip(1)) w.Write(text);
			}
		}
	}
}
