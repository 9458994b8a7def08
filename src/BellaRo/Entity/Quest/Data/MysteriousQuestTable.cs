/*
 * Holds an editable, Unity-serializable table that picks a random quest name. The table nests from
 * sectors, to planet types, to quest groups, to quests. Each group has a percent chance and a
 * condition list, and a separate fallback quest list sits beside them. Every editing method that
 * changes something sets a dirty flag, which callers read with IsDirty and reset with MarkAsClean.
 * GetRandomQuest walks the nesting: it finds the sector, then the Normal planet type, then the
 * groups whose conditions pass. It then picks a group by weighted chance and a quest in that group
 * uniformly. Any step that finds nothing returns a fallback quest instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo.Entity.Quest.Data
{
	[Serializable]
	public class MysteriousQuestTable
	{
		[SerializeField]
		public List<RQuestSectorInfo> SectorInfoList;

		[SerializeField]
		public List<RQuestInfo> FallbackQuestInfoList;

		/// <summary>
		/// This field is private and has no SerializeField attribute, so Unity does not serialize
		/// it. The dirty state exists only while the game runs.
		/// </summary>
		private bool mIsDirty;

		public MysteriousQuestTable()
		{
			SectorInfoList = new List<RQuestSectorInfo>();
			FallbackQuestInfoList = new List<RQuestInfo>();
		}

		/// <summary>
		/// Returns false and adds nothing when the sector number already exists. A new sector gets
		/// one planet-type entry for each value in typeList.
		/// </summary>
		public bool AddNewSector(int sector)
		{
			for (int i = 0; i < SectorInfoList.Count; i++)
			{
				if (SectorInfoList[i].Sector == sector)
				{
					Debug.Log("Already has sector: " + sector);
					return false;
				}
			}

			RQuestSectorInfo newSectorInfo = new RQuestSectorInfo(sector);
			// Normal is the only planet type seeded. It is also the only key GetRandomQuest looks
			// up.
			Beacon.BeaconBlankPlanetGroupEnum[] typeList = new Beacon.BeaconBlankPlanetGroupEnum[]
			{
				Beacon.BeaconBlankPlanetGroupEnum.Normal,
			};
			foreach (var type in typeList)
			{
				RQuestPlanetTypeInfo newPlanetTypeInfo = new RQuestPlanetTypeInfo(type);
				newSectorInfo.PlanetTypeInfoList.Add(newPlanetTypeInfo);
			}

			SectorInfoList.Add(newSectorInfo);

			MarkAsDirty();

			return true;
		}

		public bool RemoveSector(RQuestSectorInfo sectorInfo)
		{
			if (SectorInfoList.Contains(sectorInfo))
			{
				SectorInfoList.Remove(sectorInfo);
				MarkAsDirty();
				return true;
			}

			return false;
		}

		/// <summary>
		/// The new group's starting chance is whatever planetTypeInfo.GetChanceLeftInPercent()
		/// reports before the group is added to the list.
		/// </summary>
		public RQuestGroupInfo AddNewQuestGroup(RQuestPlanetTypeInfo planetTypeInfo, string questGroupName)
		{
			RQuestGroupInfo questGroupInfo = new RQuestGroupInfo();
			questGroupInfo.Name = questGroupName;
			questGroupInfo.ChanceInPercent = planetTypeInfo.GetChanceLeftInPercent();
			planetTypeInfo.QuestGroupInfoList.Add(questGroupInfo);

			MarkAsDirty();

			return questGroupInfo;
		}

		public bool RemoveQuestGroup(RQuestPlanetTypeInfo planetTypeInfo, RQuestGroupInfo questGroupToBeDeleted)
		{
			if (planetTypeInfo.QuestGroupInfoList.Contains(questGroupToBeDeleted))
			{
				planetTypeInfo.QuestGroupInfoList.Remove(questGroupToBeDeleted);

				MarkAsDirty();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Adds the quest only if Resources.Load finds an asset at
		/// "Mission/Quest/&lt;questName&gt;". Otherwise it returns null and leaves the table
		/// unchanged. The same name can be added twice.
		/// </summary>
		public RQuestInfo AddNewQuest(RQuestGroupInfo questGroup, string questName)
		{
			string resourcePath = "Mission/Quest/" + questName;
			UnityEngine.Object obj = Resources.Load(resourcePath);
			if (obj == null)
			{
				return null;
			}

			RQuestInfo newQuest = new RQuestInfo();
			newQuest.QuestName = questName;
			newQuest.ResourcePath = resourcePath;
			questGroup.QuestInfoList.Add(newQuest);

			MarkAsDirty();

			return newQuest;
		}

		public bool RemoveQuest(RQuestGroupInfo questGroup, RQuestInfo questToBeDeleted)
		{
			if (questGroup.QuestInfoList.Contains(questToBeDeleted))
			{
				questGroup.QuestInfoList.Remove(questToBeDeleted);

				MarkAsDirty();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the first condition with a matching type, or null.
		/// </summary>
		private static RQuestBaseCondition FindConditionOfType(List<RQuestBaseCondition> conditions, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			foreach (var condition in conditions)
			{
				if (condition.ConditionType == conditionType)
				{
					return condition;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null when AddConditionToList rejects the condition. In that case the table is
		/// not marked dirty.
		/// </summary>
		public RQuestBaseCondition AddNewConditionToQuestGroup(RQuestGroupInfo questGroup, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			var candidate = new RQuestBaseCondition(conditionType);
			if (AddConditionToList(questGroup.Conditions, candidate))
			{
				MarkAsDirty();

				return candidate;
			}

			return null;
		}

		public bool RemoveConditionFromQuestGroup(RQuestGroupInfo questGroup, RQuestBaseCondition condition)
		{
			if (questGroup.Conditions.Contains(condition))
			{
				questGroup.Conditions.Remove(condition);

				MarkAsDirty();

				return true;
			}

			return false;
		}

		public RQuestBaseCondition AddNewConditionToQuest(RQuestInfo quest, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			var candidate = new RQuestBaseCondition(conditionType);
			if (AddConditionToList(quest.Conditions, candidate))
			{
				MarkAsDirty();

				return candidate;
			}

			return null;
		}

		public bool RemoveConditionFromQuest(RQuestInfo quest, RQuestBaseCondition condition)
		{
			if (quest.Conditions.Contains(condition))
			{
				quest.Conditions.Remove(condition);

				MarkAsDirty();

				return true;
			}

			return false;
		}

		/// <summary>
		/// StoryProgress and ShipFaction may appear only once in each list. Every other condition
		/// type can repeat.
		/// </summary>
		private bool AddConditionToList(List<RQuestBaseCondition> conditionList, RQuestBaseCondition condition)
		{
			RQuestBaseCondition.ConditionTypeEnum conditionType = condition.ConditionType;

			// some type must not have multiple instance, so must check existing
			switch (conditionType)
			{
				case RQuestBaseCondition.ConditionTypeEnum.StoryProgress:
				case RQuestBaseCondition.ConditionTypeEnum.ShipFaction:
					var existingCondtion = FindConditionOfType(conditionList, conditionType);
					if (existingCondtion != null)
					{
						Debug.Log("Already has this condition type.");
						return false;
					}
					break;
			}

			if (condition != null)
			{
				conditionList.Add(condition);
				return true;
			}

			return false;
		}

		public bool ChangeQuestGroupName(RQuestGroupInfo questGroupInfo, string newName)
		{
			if (questGroupInfo.Name != newName)
			{
				questGroupInfo.Name = newName;
				MarkAsDirty();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only increases are capped by the remaining chance, because Min takes the smaller value.
		/// For example, with 20 current, 10 left and 50 requested: delta 30 becomes min(10, 30) =
		/// 10, giving 30. Requesting 5 instead gives delta -15, which stays -15, giving 5. Negative
		/// requests are rejected. A request capped to a delta of 0 still returns true and marks the
		/// table dirty.
		/// </summary>
		public bool ChangeQuestGroupChance(RQuestPlanetTypeInfo planetTypeInfo, RQuestGroupInfo questGroupInfo, float newChanceInPercent)
		{
			if (newChanceInPercent >= 0 && questGroupInfo.ChanceInPercent != newChanceInPercent)
			{
				float chanceLeftInPercent = planetTypeInfo.GetChanceLeftInPercent();

				float deltaOfInput = newChanceInPercent - questGroupInfo.ChanceInPercent;

				deltaOfInput = Mathf.Min(chanceLeftInPercent, deltaOfInput);

				questGroupInfo.ChanceInPercent += deltaOfInput;

				MarkAsDirty();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the same resource check as AddNewQuest, but appends to FallbackQuestInfoList.
		/// </summary>
		public RQuestInfo AddNewFallbackQuest(string questName)
		{
			string resourcePath = "Mission/Quest/" + questName;
			UnityEngine.Object obj = Resources.Load(resourcePath);
			if (obj == null)
			{
				return null;
			}

			RQuestInfo newQuest = new RQuestInfo();
			newQuest.QuestName = questName;
			newQuest.ResourcePath = resourcePath;
			FallbackQuestInfoList.Add(newQuest);

			MarkAsDirty();

			return newQuest;
		}

		public bool RemoveFallbackQuest(RQuestInfo questToBeDeleted)
		{
			if (FallbackQuestInfoList.Contains(questToBeDeleted))
			{
				FallbackQuestInfoList.Remove(questToBeDeleted);

				MarkAsDirty();

				return true;
			}

			return false;
		}

		/// <summary>
		/// The planet type is fixed to Normal whatever beacon is passed in.
		/// </summary>
		public string GetRandomQuest(int sector, Beacon beacon)
		{
			// For now MysteriousQuest always use 'Normal' as key
			Beacon.BeaconBlankPlanetGroupEnum beaconType = Beacon.BeaconBlankPlanetGroupEnum.Normal; 

			// 1. Find sector
			RQuestSectorInfo sectorInfo = null;
			foreach (RQuestSectorInfo item in SectorInfoList)
			{
				if (item.Sector == sector)
				{
					sectorInfo = item;
					break; // break foreach loop
				}
			}

			// if  not found, random from fallback database and return
			if (sectorInfo == null)
			{
				return RandomQuestFromFallbackQuests();
			}

			// 2. Find planet type
			RQuestPlanetTypeInfo questPlanetInfo = null;
			foreach (RQuestPlanetTypeInfo item in sectorInfo.PlanetTypeInfoList)
			{
				if (item.PlanetType == beaconType)
				{
					questPlanetInfo = item;
					break; // break foreach loop
				}
			}

			// if not found, random from fallback database and return
			if (questPlanetInfo == null)
			{
				return RandomQuestFromFallbackQuests();
			}

			// 3. Filter only conditional quest group
			List<RQuestGroupInfo> validQuestGroupList = new List<RQuestGroupInfo>();
			// Only groups whose EvaluateAllConditions returns true take part in the weighted pick.
			foreach (RQuestGroupInfo item in questPlanetInfo.QuestGroupInfoList)
			{
				if (item.EvaluateAllConditions())
				{
					validQuestGroupList.Add(item);
				}
			}

			// if there is no valid quest group left, randomn from fallback database and return
			if (validQuestGroupList.Count == 0)
			{
				return RandomQuestFromFallbackQuests();
			}

			// 4. Random from quest group base on chance

			// 4.1 calculate total weight of all valid group
			float totalChanceInPercent = 0;
			// Weights are relative to the sum over valid groups only. For example, valid groups of
			// 30 and 10 give a total of 40, whatever the invalid groups hold.
			foreach (RQuestGroupInfo item in validQuestGroupList)
			{
				totalChanceInPercent += item.ChanceInPercent;
			}

			// Random percentage
			float rnd = UnityEngine.Random.value * totalChanceInPercent;

			// Random.value may return exactly 1
			if (rnd == totalChanceInPercent && totalChanceInPercent > 0)
			{
				// Pulls rnd just below the total so that the last group still matches. With groups
				// of 30 and 10, a value of 1 gives rnd 40, which becomes 39.99. That passes the 30
				// group, leaving 9.99, and 9.99 < 10 selects the second group.
				rnd -= 0.01f;
			}

			RQuestGroupInfo selectedQuestGroup = null;
			// Subtracts each group's chance until rnd falls inside one. For example, rnd 35 is not
			// below 30, becomes 5, and 5 < 10 picks the second group.
			for (int i = 0; i < validQuestGroupList.Count; i++)
			{
				if (rnd < validQuestGroupList[i].ChanceInPercent)
				{
					selectedQuestGroup = validQuestGroupList[i];
					break; // break for loop
				}
				else
				{
					rnd -= validQuestGroupList[i].ChanceInPercent;
				}
			}

			// Nothing is selected when the total is 0. In that case rnd is 0 and 0 < 0 fails for
			// every group, so the fallback list is used.
			if (selectedQuestGroup == null)
			{
				return RandomQuestFromFallbackQuests();
			}

			// if selected Quest Group has no assigned quest then randomn from fallback database and return
			if (selectedQuestGroup.QuestInfoList.Count == 0)
			{
				return RandomQuestFromFallbackQuests();
			}

			// The int overload of Random.Range excludes its maximum, so the index falls in [0,
			// Count).
			int randomQuestIndex = UnityEngine.Random.Range(0, selectedQuestGroup.QuestInfoList.Count);
			string selectedQuestName = selectedQuestGroup.QuestInfoList[randomQuestIndex].QuestName;

			return selectedQuestName;

		}

		public string RandomQuestFromFallbackQuests()
		{
			// An empty fallback list gives Range(0, 0) = 0. That fails the bounds check below, so
			// string.Empty is returned.
			int randomQuestIndex = UnityEngine.Random.Range(0, FallbackQuestInfoList.Count);
			if (randomQuestIndex >= 0 && randomQuestIndex < FallbackQuestInfoList.Count)
			{
				return FallbackQuestInfoList[randomQuestIndex].QuestName;
			}

			return string.Empty;
		}

		/// <summary>
		/// Same effect as MarkAsDirty, but public and logged, so changes made outside these methods
		/// can be flagged.
		/// </summary>
		public void ForceMarkAsDirty()
		{
			mIsDirty = true;

			Debug.LogWarning("Random Quest Table has been forced as Dirty!");
		}

		private void MarkAsDirty()
		{
			mIsDirty = true;
		}

		public bool IsDirty()
		{
			return mIsDirty;
		}

		/// <summary>
		/// This is the only way the dirty flag is reset to false.
		/// </summary>
		public void MarkAsClean()
		{
			mIsDirty = false;
		}
	}

}
