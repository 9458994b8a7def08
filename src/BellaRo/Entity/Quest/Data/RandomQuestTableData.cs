/*
 * Holds an editable, serializable table that picks random quests for a sector and beacon planet
 * group. The table nests sectors, each with planet-type entries, each with quest groups carrying a
 * percentage chance and conditions, each with quests that carry their own conditions, plus a flat
 * fallback list. RandomQuestTable's add, remove and change methods edit this tree and set a dirty
 * flag that IsDirty reports and MarkAsClean resets. GetRandomQuest finds the sector and planet
 * type, keeps groups whose conditions all pass, and rolls one weighted by chance. It then picks
 * uniformly among that group's quests whose conditions pass, using a fallback quest whenever a
 * step finds nothing.
 */
using UnityEngine;
using BellaRo.Entity.AdventureBook;


namespace BellaRo.Entity.Quest.Data{
	/// <summary>
	/// One quest entry: its name, the "Mission/Quest/" resource path it was checked against when
	/// added through RandomQuestTable, and conditions that must all pass for GetRandomQuest to
	/// offer it.
	/// </summary>
	[System.Serializable]
	public class RQuestInfo
	{
		[SerializeField]
		public string QuestName;
		
		[SerializeField]
		public string ResourcePath;
		
		[SerializeField]
		public System.Collections.Generic.List<RQuestBaseCondition> Conditions;
		
		public RQuestInfo()
		{
			QuestName = string.Empty;
			ResourcePath = string.Empty;
			Conditions = new System.Collections.Generic.List<RQuestBaseCondition>();
		}
	}
	
	/// <summary>
	/// A sector number plus per-planet-group settings; AddNewSector fills PlanetTypeInfoList with
	/// four entries.
	/// </summary>
	[System.Serializable]
	public class RQuestSectorInfo
	{
		[SerializeField]
		public int Sector;
		[SerializeField]
		public System.Collections.Generic.List<RQuestPlanetTypeInfo> PlanetTypeInfoList;
		
		public RQuestSectorInfo(int sector)
		{
			this.Sector = sector;
			this.PlanetTypeInfoList = new System.Collections.Generic.List<RQuestPlanetTypeInfo>();
		}
	}

	/// <summary>
	/// Quest groups for one beacon planet group within a sector; their ChanceInPercent values share
	/// a 100 percent budget.
	/// </summary>
	[System.Serializable]
	public class RQuestPlanetTypeInfo
	{
		[SerializeField]
		public Beacon.BeaconBlankPlanetGroupEnum PlanetType;
		
		[SerializeField]
		public System.Collections.Generic.List<RQuestGroupInfo> QuestGroupInfoList;
		
		public RQuestPlanetTypeInfo(Beacon.BeaconBlankPlanetGroupEnum planetType)
		{
			this.PlanetType = planetType;
			this.QuestGroupInfoList = new System.Collections.Generic.List<RQuestGroupInfo>();
		}
		
		public float GetChanceLeftInPercent()
		{
			// Returns 100 minus the sum of all group chances; e.g. groups at 30 and 50 leave 20.
			// Nothing here clamps it, so groups totalling more than 100 give a negative value.
			float value = 100.0f;
			
			if(this.QuestGroupInfoList != null)
			{
				for (int i = 0; i < this.QuestGroupInfoList.Count; i++) {
					
					value -= this.QuestGroupInfoList[i].ChanceInPercent;
					
				}
			}
			
			return value;
		}
	}
	
	/// <summary>
	/// A group is eligible only when all its Conditions pass; ChanceInPercent is its weight in
	/// GetRandomQuest's roll.
	/// </summary>
	[System.Serializable]
	public class RQuestGroupInfo
	{		
		[SerializeField]
		public string Name;
		
		[SerializeField]
		public float ChanceInPercent;
		
		[SerializeField]
		public System.Collections.Generic.List<RQuestBaseCondition> Conditions;
		
		[SerializeField]
		public System.Collections.Generic.List<RQuestInfo> QuestInfoList;
		
		/// <summary>
		/// New groups start at chance 0 with empty lists; AddNewQuestGroup then assigns the
		/// remaining budget.
		/// </summary>
		public RQuestGroupInfo()
		{
			Name = string.Empty;
			ChanceInPercent = 0.0f;
			Conditions = new System.Collections.Generic.List<RQuestBaseCondition>();		
			QuestInfoList = new System.Collections.Generic.List<RQuestInfo>();		
		}
		
		public bool EvaluateAllConditions()
		{
			// Starts true so an empty condition list passes; &= still calls Evaluate on every
			// condition after one has failed.
			bool met = true;
			
			foreach (var item in this.Conditions) {
				met &= item.Evaluate();
			}
			
			return met;
		}
	}
	
	/// <summary>
	/// One condition checked against the current game state. ConditionType chooses which Param
	/// field Evaluate reads: ParamString for adventure book keys, module types, weapon kinds and
	/// module names, ParamCrewRace for crew, ParamByte for faction and ParamFloat for story
	/// progress.
	/// </summary>
	[System.Serializable]
	public class RQuestBaseCondition
	{
		public enum ConditionTypeEnum : int
		{
			Undefined	= 0,
			HasModuleType	,
			HasCrewRace,
			StoryProgress,
			ShipFaction ,
			AdventurebookCompletion,
			HasWeaponType,
			HasModuleName,
			AdventurebookNotComplete
		}
		
		/// <summary>
		/// These strings are the values ParamString must hold for HasModuleType and HasWeaponType;
		/// Evaluate matches them exactly, case included.
		/// </summary>
		private const string MODULE_TYPE_PARAM_BARRACK 	  = "Barrack";
		private const string MODULE_TYPE_PARAM_BRIDGE 	  = "Bridge";
		private const string MODULE_TYPE_PARAM_WEAPON 	  = "Weapon";
		private const string MODULE_TYPE_PARAM_ENGINE	  = "Engine";
		private const string MODULE_TYPE_PARAM_CANTEEN	  = "Canteen";
		private const string MODULE_TYPE_PARAM_ENGINEERING= "Engineering";
		private const string MODULE_TYPE_PARAM_CARGO	  = "Cargo";
		private const string MODULE_TYPE_PARAM_SHIELD 	  = "Shield";
		private const string MODULE_TYPE_PARAM_RADAR 	  = "Radar";
		private const string MODULE_TYPE_PARAM_CLOAK 	  = "Cloak";
		private const string MODULE_TYPE_PARAM_TRAINING 	  = "Training";
		private const string MODULE_TYPE_PARAM_LIBRARY 	  = "Library";
		private const string MODULE_TYPE_PARAM_INFIRMARY 	  = "Infirmary";
		private const string MODULE_TYPE_PARAM_PRISON 	  = "Prison";
		private const string MODULE_TYPE_PARAM_VIP 	  = "VIP";
		private const string MODULE_TYPE_PARAM_RESEARCH 	  = "Research";
		private const string MODULE_TYPE_PARAM_FOUNDRY 	  = "Foundry";
		private const string MODULE_TYPE_PARAM_ARTILLERY 	  = "Artillery";
		private const string WEAPON_KIND_GUN		  = "Gun";
		private const string WEAPON_KIND_MISSILE		  = "Missile";
		private const string WEAPON_KIND_BEAM		  = "Beam";		
		private const string WEAPON_KIND_BOMB		  = "Bomb";
		private const string WEAPON_KIND_CLUSTER_MISSILE  = "Cluster Missile";		


		[SerializeField]           
		public byte ParamByte;
		
		
		[SerializeField]           
		public string ParamString;
		
		[SerializeField]           
		public CrewRaceEnum ParamCrewRace;
		
		[SerializeField]           
		public float ParamFloat;
		
		[SerializeField]           
		public RQuestBaseCondition.ConditionTypeEnum ConditionType;
		
		/// <summary>
		/// Only the Param field the chosen type uses gets a default here; the other fields keep
		/// their language defaults.
		/// </summary>
		public RQuestBaseCondition( RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			ConditionType = conditionType;
			
			switch(conditionType)
			{
				case RQuestBaseCondition.ConditionTypeEnum.AdventurebookCompletion:						
					this.ParamString = string.Empty;
					break;
				
				case RQuestBaseCondition.ConditionTypeEnum.HasCrewRace:
					this.ParamCrewRace = CrewRaceEnum.Cat;
					break;
			
				case RQuestBaseCondition.ConditionTypeEnum.HasModuleType:
					this.ParamString = RQuestBaseCondition.MODULE_TYPE_PARAM_WEAPON;
					break;
									
				case RQuestBaseCondition.ConditionTypeEnum.ShipFaction:
					this.ParamByte = 4;
					break;
				
				case RQuestBaseCondition.ConditionTypeEnum.StoryProgress:
					this.ParamFloat = 0;
					break;
				
				case RQuestBaseCondition.ConditionTypeEnum.HasWeaponType:
					this.ParamString = RQuestBaseCondition.WEAPON_KIND_GUN;
					break;
								
				case RQuestBaseCondition.ConditionTypeEnum.HasModuleName:
					// Creating a HasModuleName condition reads the first item of
					// ModuleItemDB.CachedAllModuleItemsDB, so that database must hold an item at
					// index 0 at this point.
					this.ParamString = ModuleItemDB.CachedAllModuleItemsDB.GetModuleItemAtIndex(0).Name;
					break;			
				case RQuestBaseCondition.ConditionTypeEnum.AdventurebookNotComplete:					
					this.ParamString = string.Empty;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// The 18 module-type names that Evaluate's HasModuleType switch recognises, in the same
		/// order as the constants.
		/// </summary>
		public static string[] AvaialbleModuleTypesParam = new string[]
		{
			MODULE_TYPE_PARAM_BARRACK 	, 
			MODULE_TYPE_PARAM_BRIDGE 	, 
			MODULE_TYPE_PARAM_WEAPON 	, 
			MODULE_TYPE_PARAM_ENGINE	, 
			MODULE_TYPE_PARAM_CANTEEN	, 
			MODULE_TYPE_PARAM_ENGINEERING, 
			MODULE_TYPE_PARAM_CARGO	, 
			MODULE_TYPE_PARAM_SHIELD 	, 
			MODULE_TYPE_PARAM_RADAR 	, 
			MODULE_TYPE_PARAM_CLOAK 	, 
			MODULE_TYPE_PARAM_TRAINING 	, 
			MODULE_TYPE_PARAM_LIBRARY 	, 
			MODULE_TYPE_PARAM_INFIRMARY 	, 
			MODULE_TYPE_PARAM_PRISON 	, 
			MODULE_TYPE_PARAM_VIP 	, 
			MODULE_TYPE_PARAM_RESEARCH 	, 
			MODULE_TYPE_PARAM_FOUNDRY 	, 
			MODULE_TYPE_PARAM_ARTILLERY 	            
		};
		
		/// <summary>
		/// The five weapon kinds that Evaluate's HasWeaponType switch recognises.
		/// </summary>
		public static string[] AvailableWeaponKindsParam = new string[]
		{
			RQuestBaseCondition.WEAPON_KIND_GUN,
			RQuestBaseCondition.WEAPON_KIND_MISSILE,
			RQuestBaseCondition.WEAPON_KIND_BOMB,
			RQuestBaseCondition.WEAPON_KIND_BEAM			,
			RQuestBaseCondition.WEAPON_KIND_CLUSTER_MISSILE			
		};
		
		/// <summary>
		/// Returns whether this condition holds now; Undefined, or any type without a branch below,
		/// gives false.
		/// </summary>
		public bool Evaluate()
		{
			// The key is tried as an ancient location, then a treasure, then a bounty hunter; the
			// first kind that knows it decides, and a key found in none gives false.
			if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.AdventurebookCompletion)
			{
				AncientLocation ancientLocation = null;
				if(AdventureBookManager.Instance.AncientLocation_TryGetLocationByKey(this.ParamString, out ancientLocation))
				{
					return ancientLocation.IsCompleted();					
				}
				
				Treasure treasure = null;
				if(AdventureBookManager.Instance.Treasure_TryGetTreasureByKey(this.ParamString, out treasure))
				{
					return treasure.IsCompleted();		
				}
				
				BountyHunter bountyHunter = null;
				if(AdventureBookManager.Instance.BountyHunter_TryGetBountyHunterByKey(this.ParamString, out bountyHunter))
				{
					return bountyHunter.IsCompleted();		
				}
				
				return false;
			}
			else if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.HasCrewRace)
			{
				// True as soon as any crew member on board has the wanted race; no team or no crew
				// gives false.
				if(Game.Current.Team == null )
				{
					return false;
				}
				Team team = Game.Current.Team;
				foreach (var crew in team.CrewsOnBoard) {
					if(crew.GetCrewRace() == this.ParamCrewRace)
					{
						return true;
					}
				}
				return false;
			}
			else if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.HasModuleType)
			{
				if(Game.Current.Team == null )
				{
					return false;
				}
				
				if(Game.Current.Team.Ship == null )
				{
					return false;
				}
				
				
				byte moduleType = 0;
				// Maps each name to a room type byte from 1 to 18, and anything else falls back to
				// ROOM_ENGINE, the same value Engine gives.
				switch(this.ParamString)
				{
					case RQuestBaseCondition.MODULE_TYPE_PARAM_BARRACK 	:	
						moduleType = Settings.ROOM_BARRACK;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_BRIDGE 	:	
						moduleType = Settings.ROOM_BRIDGE;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_WEAPON 	:	
						moduleType = Settings.ROOM_WEAPON;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_ENGINE	:	
						moduleType = Settings.ROOM_ENGINE;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_CANTEEN	:	
						moduleType = Settings.ROOM_CANTEEN;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_ENGINEERING: 
						moduleType = Settings.ROOM_ENGINEERING;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_CARGO	:	
						moduleType = Settings.ROOM_CARGO;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_SHIELD 	:	
						moduleType = Settings.ROOM_SHIELD;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_RADAR 	:	
						moduleType = Settings.ROOM_RADAR;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_CLOAK 	:	
						moduleType = Settings.ROOM_CLOAK;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_TRAINING 	:	
						moduleType = Settings.ROOM_TRAINING;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_LIBRARY 	:	
						moduleType = Settings.ROOM_LIBRARY;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_INFIRMARY 	:	
						moduleType = Settings.ROOM_INFIRMARY;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_PRISON 	:	
						moduleType = Settings.ROOM_PRISON;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_VIP 	:	
						moduleType = Settings.ROOM_VIP;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_RESEARCH 	:	
						moduleType = Settings.ROOM_RESEARCH;
						 break;					
					case RQuestBaseCondition.MODULE_TYPE_PARAM_FOUNDRY 	:	
						moduleType = Settings.ROOM_FOUNDRY;
						 break;
					case RQuestBaseCondition.MODULE_TYPE_PARAM_ARTILLERY 	:	
						moduleType = Settings.ROOM_ARTILLERY;
						 break;	
					default:
						moduleType = Settings.ROOM_ENGINE;
						break;
				}
				
				// The condition holds when FindRoom reports at least one room of the mapped type
				// on the ship.
				Ship currentShip = Game.Current.Team.Ship;
				Room currentShipRoom = currentShip.FindRoom (moduleType);
				
				
				

				return (currentShipRoom != null);
			}
			else if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.ShipFaction)
			{
				if(Game.Current.Team == null )
				{
					return false;
				}
				
				if(Game.Current.Team.Ship == null )
				{
					return false;
				}			
			
				// Compares the stored faction byte with the ship's faction byte exactly.
				byte factionInRandomQuest = this.ParamByte;
				Ship currentShip = Game.Current.Team.Ship;
				
				return (currentShip.GetFactionAsByte() == factionInRandomQuest);
			}
			else if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.HasWeaponType)
			{
				if(Game.Current.Team == null )
				{
					return false;
				}
				
				if(Game.Current.Team.Ship == null )
				{
					return false;
				}
				
				// Unknown kind strings keep this Gun default, since the switch default leaves it
				// unchanged.
				byte weaponBulletType = Settings.BULLET_TYPE_GUN;
				
				switch(ParamString)
				{
					case RQuestBaseCondition.WEAPON_KIND_GUN:
						weaponBulletType = Settings.BULLET_TYPE_GUN;
						break;
					case RQuestBaseCondition.WEAPON_KIND_MISSILE:
						weaponBulletType = Settings.BULLET_TYPE_MISSILE;
						break;
					case RQuestBaseCondition.WEAPON_KIND_BEAM:
						weaponBulletType = Settings.BULLET_TYPE_BEAM;
						break;
					case RQuestBaseCondition.WEAPON_KIND_BOMB:
						weaponBulletType = Settings.BULLET_TYPE_BOMB;
						break;
					case RQuestBaseCondition.WEAPON_KIND_CLUSTER_MISSILE:
						weaponBulletType = Settings.BULLET_TYPE_CLUSTER_MISSILE;
						break;
					default:break;
						
				}
				
				// Only modules whose RoomType is ROOM_WEAPON are checked, and the first matching
				// BulletType ends the loop.
				bool met = false;
				for (int i = 0; i < Game.Current.Team.Ship.Modules.Count; i++) {
					Module moduleItem = Game.Current.Team.Ship.Modules[i];
					// ROOM_WEAPON is the one Weapon maps to above, and such modules are cast to
					// WeaponModule.
					if(moduleItem.RoomType == Settings.ROOM_WEAPON)
					{
						WeaponModule weaponModule = moduleItem as WeaponModule;
						
						if(weaponModule.BulletType == weaponBulletType)
						{
							met = true;
							break;
						}
					}
				}
				
				return met;
			}
			else if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.HasModuleName)
			{
				if(Game.Current.Team == null )
				{
					return false;
				}
				
				if(Game.Current.Team.Ship == null )
				{
					return false;
				}
				
				
				// Exact string match against each module's ItemName; the first match ends the
				// scan.
				string moduleNameToMet = this.ParamString;
				bool met = false;
				for (int i = 0; i < Game.Current.Team.Ship.Modules.Count; i++) {
					Module moduleItem = Game.Current.Team.Ship.Modules[i];
					if(moduleItem.ItemName == moduleNameToMet)
					{
						met = true;
						break;
					}
				}
				
				return met;
			}
			else if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.StoryProgress)
			{
				// The comparison is inclusive, so the constructor default of 0 passes whenever
				// progress is at least 0.
				return Game.Current.CurrentPlayerProfile.OverallProgress >= this.ParamFloat;
			}			
			else if(this.ConditionType == RQuestBaseCondition.ConditionTypeEnum.AdventurebookNotComplete)
			{
				// Unlike AdventurebookCompletion, only treasures and bounty hunters are looked up,
				// and a key matching neither gives true.
				string dataLibKey = this.ParamString;
				
				
				Treasure treasure = null;
				if(AdventureBookManager.Instance.Treasure_TryGetTreasureByKey(dataLibKey, out treasure))
				{
					return !treasure.IsCompleted();		
				}
				
				BountyHunter bountyHunter = null;
				if(AdventureBookManager.Instance.BountyHunter_TryGetBountyHunterByKey(dataLibKey, out bountyHunter))
				{
					return !bountyHunter.IsCompleted();		
				}
				
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Root of the quest tree. mIsDirty is private without SerializeField, so Unity does not store
	/// it and it starts false on each new or loaded instance.
	/// </summary>
	[System.Serializable]
	public class RandomQuestTable
	{
		[SerializeField]
		public System.Collections.Generic.List<RQuestSectorInfo> SectorInfoList;
		
		[SerializeField]
		public System.Collections.Generic.List<RQuestInfo> FallbackQuestInfoList ;
		
		private bool mIsDirty;
		
		public RandomQuestTable()
		{
			SectorInfoList = new System.Collections.Generic.List<RQuestSectorInfo>();
			FallbackQuestInfoList = new System.Collections.Generic.List<RQuestInfo>();
		}
		
		public bool AddNewSector(int sector)
		{
			// Sector numbers stay unique in the table; a duplicate is logged and rejected without
			// change.
			for (int i = 0; i < this.SectorInfoList.Count; i++) {
				if(this.SectorInfoList[i].Sector == sector)
				{
					Debug.Log("Already has sector: "+sector);
					return false;
				}
			}
			
			RQuestSectorInfo newSector = new RQuestSectorInfo(sector); 
			
			
			// Each new sector gets exactly these four planet groups, each with no quest groups. A
			// beacon in any other group finds no entry, and GetRandomQuest uses a fallback quest.
			foreach (Beacon.BeaconBlankPlanetGroupEnum enumType in new Beacon.BeaconBlankPlanetGroupEnum[]
			{
				Beacon.BeaconBlankPlanetGroupEnum.AbandonedSpaceStation,
				Beacon.BeaconBlankPlanetGroupEnum.Asteroids,
				Beacon.BeaconBlankPlanetGroupEnum.NewEarth,
				Beacon.BeaconBlankPlanetGroupEnum.Normal
			})
			{
				RQuestPlanetTypeInfo newType = new RQuestPlanetTypeInfo(enumType);
				newSector.PlanetTypeInfoList.Add(newType);
			}
			
			this.SectorInfoList.Add(newSector);			

			this.MarkAsDirty();
			return true;
		}
		
		public bool RemoveSector(RQuestSectorInfo sectorInfo)
		{
			if(this.SectorInfoList.Contains(sectorInfo))
			{
				this.SectorInfoList.Remove(sectorInfo);
				this.MarkAsDirty();
				return true;
			}
			
			return false;
		}
		
		public RQuestGroupInfo AddNewQuestGroup(RQuestPlanetTypeInfo planetTypeInfo, string questGroupName)
		{
			RQuestGroupInfo newQuestGroup = new RQuestGroupInfo();
			
			newQuestGroup.Name = questGroupName;
			// The new group takes whatever chance is still unassigned: with groups at 30 and 50 it
			// starts at 20, and with the budget used up it starts at 0.
			newQuestGroup.ChanceInPercent = planetTypeInfo.GetChanceLeftInPercent();
			
			planetTypeInfo.QuestGroupInfoList.Add(newQuestGroup);
			this.MarkAsDirty();
			
			return newQuestGroup;
		}

		public bool RemoveQuestGroup(RQuestPlanetTypeInfo planetTypeInfo, RQuestGroupInfo questGroupToBeDeleted)
		{
			// Removing a group returns its chance to the unassigned budget reported by
			// GetChanceLeftInPercent.
			if(planetTypeInfo.QuestGroupInfoList.Contains(questGroupToBeDeleted))
			{
				planetTypeInfo.QuestGroupInfoList.Remove(questGroupToBeDeleted);
				this.MarkAsDirty();
				return true;
			}
			return false;
		}
		
		
		public RQuestInfo AddNewQuest(RQuestGroupInfo questGroup, string questName)
		{
			// The quest is added only if a Resources asset exists at "Mission/Quest/" plus the
			// name; otherwise null is returned and the table is left unchanged.
			string resourcePath = "Mission/Quest/"+questName;
			Object resource = Resources.Load(resourcePath);
			
			if(resource == null)
			{
				return null;
			}
			
			RQuestInfo newQuest = new RQuestInfo();
			newQuest.QuestName = questName;
			newQuest.ResourcePath = resourcePath;
			
			questGroup.QuestInfoList.Add(newQuest);
			this.MarkAsDirty();
			
			return newQuest;
		}
		
		public bool RemoveQuest(RQuestGroupInfo questGroup, RQuestInfo questToBeDeleted)
		{
			if(questGroup.QuestInfoList.Contains(questToBeDeleted))
			{
				questGroup.QuestInfoList.Remove(questToBeDeleted);
				this.MarkAsDirty();
				return true;
			}
			return false;
		}
		
		
		
		
		/// <summary>
		/// Returns the first condition of the given type, or null; AddConditionToList uses it to
		/// keep single-instance types unique.
		/// </summary>
		private static RQuestBaseCondition FindConditionOfType(System.Collections.Generic.List<RQuestBaseCondition> conditions, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			foreach (RQuestBaseCondition condition in conditions) {
				if(condition.ConditionType == conditionType)
				{
					return condition;
				}
			}
			
			return null;
		}
		
		public RQuestBaseCondition AddNewConditionToQuestGroup(RQuestGroupInfo questGroup, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			// The condition gets its type's defaults from the constructor; the caller sets its
			// Param fields afterwards through the returned reference.
			RQuestBaseCondition newCondition = new RQuestBaseCondition(conditionType);
			
			if(this.AddConditionToList(questGroup.Conditions, newCondition))
			{
				this.MarkAsDirty();
				return newCondition;	
			}
			
			return null;
		}
		
		public bool RemoveConditionFromQuestGroup(RQuestGroupInfo questGroup, RQuestBaseCondition condition)
		{
			if(questGroup.Conditions.Contains(condition))
			{
				questGroup.Conditions.Remove(condition);
				this.MarkAsDirty();
				return true;
			}
			
			return false;
		}
		
		public RQuestBaseCondition AddNewConditionToQuest(RQuestInfo quest, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			RQuestBaseCondition newCondition = new RQuestBaseCondition(conditionType);
			
			if(this.AddConditionToList(quest.Conditions, newCondition))
			{
				this.MarkAsDirty();
				return newCondition;	
			}
			
			return null;
		}
		
		public bool RemoveConditionFromQuest(RQuestInfo quest, RQuestBaseCondition condition)
		{
			if(quest.Conditions.Contains(condition))
			{
				quest.Conditions.Remove(condition);
				this.MarkAsDirty();
				return true;
			}
			
			return false;
		}
		
		private bool AddConditionToList(System.Collections.Generic.List<RQuestBaseCondition> conditionList, RQuestBaseCondition condition)
		{
			RQuestBaseCondition.ConditionTypeEnum type = condition.ConditionType;
			// A list may hold at most one StoryProgress and one ShipFaction condition; other types
			// may repeat.
			if(type == RQuestBaseCondition.ConditionTypeEnum.StoryProgress ||
				type == RQuestBaseCondition.ConditionTypeEnum.ShipFaction)
			{
					if(RandomQuestTable.FindConditionOfType(conditionList, type) != null)
				{
					Debug.Log("Already has this condition type.");
					return false;
				}
			}
			
			if(condition != null)
			{
				conditionList.Add(condition);
				return true;	
			}
			
			return false;
		}
		
		public bool ChangeQuestGroupName(RQuestGroupInfo questGroupInfo, string newName)
		{
			if(questGroupInfo.Name != newName)
			{
				questGroupInfo.Name = newName;
				this.MarkAsDirty();
				return true;
			}
			
			return false;
		}
		
		public bool ChangeQuestGroupChance(RQuestPlanetTypeInfo planetTypeInfo, RQuestGroupInfo questGroupInfo, float newChanceInPercent)
		{
			// Negative chances are rejected. A raise is capped by the unassigned budget, while a
			// cut is applied in full. With groups at 30 and 50 (20 left), asking 60 for the first
			// gives +30 capped to +20, so 50. Asking 10 instead gives −20, so 10.
			if(newChanceInPercent >=0.0f)
			{
				if(questGroupInfo.ChanceInPercent != newChanceInPercent)
				{
					float chanceLeftInPercent = planetTypeInfo.GetChanceLeftInPercent();
					
					float chanceChange = newChanceInPercent - questGroupInfo.ChanceInPercent;
					chanceChange = Mathf.Min(chanceLeftInPercent, chanceChange);
					
					questGroupInfo.ChanceInPercent += chanceChange;
					this.MarkAsDirty();
					return true;
				}
			}
			
			return false;
		}
		
		public RQuestInfo AddNewFallbackQuest( string questName)
		{
			// Same resource check as AddNewQuest, but the quest goes into the sector-independent
			// fallback list.
			string resourcePath = "Mission/Quest/"+questName;
			Object resource = Resources.Load(resourcePath);
			
			if(resource == null)
			{
				return null;
			}
			
			RQuestInfo newQuest = new RQuestInfo();
			newQuest.QuestName = questName;
			newQuest.ResourcePath = resourcePath;
			
			this.FallbackQuestInfoList.Add(newQuest);
			this.MarkAsDirty();
			
			return newQuest;
		}
		
		public bool RemoveFallbackQuest(RQuestInfo questToBeDeleted)
		{
			if(this.FallbackQuestInfoList.Contains(questToBeDeleted))
			{
				this.FallbackQuestInfoList.Remove(questToBeDeleted);
				this.MarkAsDirty();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns a quest name, or string.Empty when the fallback list it ends in is empty. Any of
		/// these leads to the fallback list: a missing sector or planet type, no eligible group, no
		/// group rolled, an empty rolled group, or no eligible quest in it.
		/// </summary>
		public string GetRandomQuest(int sector, Beacon beacon)
		
		{
			Beacon.BeaconBlankPlanetGroupEnum beaconGroup = beacon.BeaconBlankPlanetGroup;
			
			RQuestSectorInfo sectorInfo = null;			
			// Takes the first entry with this number; AddNewSector keeps numbers unique.
			foreach (RQuestSectorInfo item in  this.SectorInfoList)
			{
				if(item.Sector == sector)
				{
					sectorInfo = item;
					break;
				}
			}
			
			if(sectorInfo == null)
			{
				return this.RandomQuestFromFallbackQuests();
			}
			
			RQuestPlanetTypeInfo planetTypeInfo = null;
			foreach (RQuestPlanetTypeInfo item in sectorInfo.PlanetTypeInfoList) {
				if(item.PlanetType == beaconGroup)
				{
					planetTypeInfo = item;
					break;
				}
			}
			
			if(planetTypeInfo == null)
			{
				return this.RandomQuestFromFallbackQuests();
			}
			
			
			// Group conditions are checked on each call, so eligibility follows the current team,
			// ship and progress.
			System.Collections.Generic.List<RQuestGroupInfo> selectableGroups = new System.Collections.Generic.List<RQuestGroupInfo>();
			foreach (RQuestGroupInfo item in planetTypeInfo.QuestGroupInfoList) {
				if(item.EvaluateAllConditions())
				{
					selectableGroups.Add(item);
				}
			}
			
			if(selectableGroups.Count == 0)
			{
				return this.RandomQuestFromFallbackQuests();
			}
			
			// Only eligible groups count toward the total, so skipped groups' share goes to the
			// rest in proportion to their chances.
			float totalChance = 0.0f;
			foreach (RQuestGroupInfo item in selectableGroups) {
				
				totalChance += item.ChanceInPercent;
				
			}
			
			
			
			
			// Random.value can return exactly 1, which makes k equal totalChance.
			float k = UnityEngine.Random.value * totalChance;
			
			//roll 100% edge case (rare)
			if(k == totalChance && totalChance > 0.0f)
			{
				// Pulls k just below the end so the strict comparison below can still select the
				// last group, whose range ends at totalChance.
				k -= 0.01f;
			}
			
			RQuestGroupInfo rolledInfo = null;
			// Walks cumulative ranges. With eligible groups at 20 and 30 (total 50) and k = 25,
			// the first test fails (25 ≥ 20), k becomes 5, and 5 < 30 picks the second group. When
			// every chance is 0, k stays 0, no test passes and rolledInfo remains null.
			for (int i = 0; i < selectableGroups.Count; i++) {
				if(k < selectableGroups[i].ChanceInPercent)
				{
					rolledInfo = selectableGroups[i];
					break;
				}
				k -= selectableGroups[i].ChanceInPercent;
			}
			
			if(rolledInfo == null)
			{
				return this.RandomQuestFromFallbackQuests();
			}
			
			if(rolledInfo.QuestInfoList.Count == 0)
			{
				return this.RandomQuestFromFallbackQuests();
			}
			System.Collections.Generic.List<RQuestInfo> selectableQuests = new System.Collections.Generic.List<RQuestInfo>();
			for (int i = 0; i < rolledInfo.QuestInfoList.Count; i++) {
				RQuestInfo questInfo = rolledInfo.QuestInfoList[i];
				
				// Unlike the group check, quest conditions stop at the first failure.
				bool met = true;
				foreach (RQuestBaseCondition condition in questInfo.Conditions) {
					if(condition.Evaluate() == false)
					{
						met = false;
						break;
					}
				}
				
				if(met)
				{
					selectableQuests.Add(questInfo);
				}
			}
			
			if(selectableQuests.Count == 0)
			{
				return this.RandomQuestFromFallbackQuests();
			}
		
			// Integer Random.Range excludes the maximum, so each eligible quest is equally likely.
			int indexInRange = UnityEngine.Random.Range(0, selectableQuests.Count);		
			return selectableQuests[indexInRange].QuestName;
			
		}
		
		public string RandomQuestFromFallbackQuests()
		{
			
			// On an empty list, Random.Range(0, 0) returns 0, which fails the bounds check and
			// gives string.Empty.
			int indexInRange = UnityEngine.Random.Range(0, this.FallbackQuestInfoList.Count);		
			if(indexInRange >= 0 && indexInRange < this.FallbackQuestInfoList.Count)
			{
				return this.FallbackQuestInfoList[indexInRange].QuestName;	
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// Public way to flag the table as changed when edits bypass the methods above; a warning
		/// is logged.
		/// </summary>
		public void ForceMarkAsDirty()
		{
			this.mIsDirty = true;
			Debug.LogWarning("Random Quest Table has been forced as Dirty!");
		}
		
		private void MarkAsDirty()
		{
			this.mIsDirty = true;
		}
		
		public bool IsDirty()
		{
			return mIsDirty;
		}
		
		/// <summary>
		/// No method in this class calls this, so the flag stays set until a caller resets it.
		/// </summary>
		public void MarkAsClean()
		{
			this.mIsDirty = false;
		}		
	}
}
