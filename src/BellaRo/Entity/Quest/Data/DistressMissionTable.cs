/*
 * Holds editable data for choosing a distress quest. The data is a list of sectors, each with
 * planet-type entries that hold weighted quest groups, and each group holds quests and conditions;
 * there is also a fallback quest list. The add, remove and change methods edit these nested lists
 * and set a dirty flag when they succeed, which callers read with IsDirty and reset with
 * MarkAsClean. GetRandomQuest walks the same structure: it finds the sector and the beacon's
 * planet type, keeps the groups whose conditions pass, picks one by weight and then picks a quest
 * inside it uniformly. Whenever a step finds nothing, it returns a random name from the fallback
 * list instead.
 */
using System.Collections.Generic;
using static BellaRo.Beacon;
using UnityEngine;

namespace BellaRo.Entity.Quest.Data
{
	[System.Serializable]
	public class DistressMissionTable
	{
		/// <summary>
		/// AddNewSector refuses a sector number that is already present, and GetRandomQuest takes
		/// the first entry whose Sector matches.
		/// </summary>
		[SerializeField]
		public List<RQuestSectorInfo> SectorInfoList;

		/// <summary>
		/// Used whenever the sector, planet type, eligible group or quest lookup in GetRandomQuest
		/// comes up empty.
		/// </summary>
		[SerializeField]
		public List<RQuestInfo> FallbackQuestInfoList;
		
		/// <summary>
		/// Set by every successful edit and by ForceMarkAsDirty. It has no SerializeField
		/// attribute, so Unity does not store it with the lists.
		/// </summary>
		private bool mIsDirty;

		/// <summary>
		/// Starts both lists empty so the add methods can append without null checks.
		/// </summary>
		public DistressMissionTable()
		{
			SectorInfoList = new List<RQuestSectorInfo>();
			FallbackQuestInfoList = new List<RQuestInfo>();
		}

		public bool AddNewSector(int sector)
		{
			// Linear scan for an entry with the same sector number; a match returns false and
			// leaves both the table and the dirty flag unchanged.
			for (int i = 0; i < SectorInfoList.Count; ++i)
			{
				if (SectorInfoList[i].Sector == sector)
				{
					Debug.Log("Already has sector: " + sector);
					return false;
				}
			}

			var sectorInfo = new RQuestSectorInfo(sector);
			// A newly created array holds default values, so this loop adds exactly one
			// planet-type entry using the enum's default value.
			var planetTypes = new BeaconBlankPlanetGroupEnum[1];
			foreach (var type in planetTypes)
			{
				var planetTypeInfo = new RQuestPlanetTypeInfo(type);
				sectorInfo.PlanetTypeInfoList.Add(planetTypeInfo);
			}
			SectorInfoList.Add(sectorInfo);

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

		public RQuestGroupInfo AddNewQuestGroup(RQuestPlanetTypeInfo planetTypeInfo, string questGroupName)
		{
			// The new group's chance is set to whatever GetChanceLeftInPercent reports for the
			// planet type before the group is appended.
			var questGroup = new RQuestGroupInfo();
			questGroup.Name = questGroupName;
			questGroup.ChanceInPercent = planetTypeInfo.GetChanceLeftInPercent();
			planetTypeInfo.QuestGroupInfoList.Add(questGroup);

			MarkAsDirty();
			return questGroup;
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

		public RQuestInfo AddNewQuest(RQuestGroupInfo questGroup, string questName)
		{
			// The name must match an asset under Mission/Quest/ in a Resources folder;
			// Resources.Load returns null when none exists, and then nothing is added and the flag
			// is not touched. No duplicate check is made, so the same name can be added more than
			// once.
			var resource = "Mission/Quest/" + questName;
			Object unityObj = Resources.Load(resource);
			if (unityObj == null)
			{
				//Invalid quest name.
				return null;
			}
			var quest = new RQuestInfo();
			quest.QuestName = questName;
			quest.ResourcePath = resource;
			questGroup.QuestInfoList.Add(quest);
			
			MarkAsDirty();
			return quest;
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
		/// Returns the first condition with the given type, or null when none matches or the list
		/// is empty.
		/// </summary>
		private static RQuestBaseCondition FindConditionOfType(List<RQuestBaseCondition> conditions, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			foreach (var condition in conditions)
			{
				if (condition.ConditionType == conditionType)
					return condition;
			}
			return null;
		}

		public RQuestBaseCondition AddNewConditionToQuestGroup(RQuestGroupInfo questGroup, RQuestBaseCondition.ConditionTypeEnum conditionType)
		{
			// Returns null without marking dirty when AddConditionToList refuses the condition.
			var condition = new RQuestBaseCondition(conditionType);
			if (AddConditionToList(questGroup.Conditions, condition))
			{
				MarkAsDirty();
				return condition;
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
			var condition = new RQuestBaseCondition(conditionType);
			if (AddConditionToList(quest.Conditions, condition))
			{
				MarkAsDirty();
				return condition;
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
		/// StoryProgress and ShipFaction may appear at most once per list, while other types can
		/// repeat; both the quest and quest group add methods go through here.
		/// </summary>
		private bool AddConditionToList(List<RQuestBaseCondition> conditionList, RQuestBaseCondition condition)
		{
			var conditionType = condition.ConditionType;
			if (conditionType == RQuestBaseCondition.ConditionTypeEnum.StoryProgress
			    || conditionType == RQuestBaseCondition.ConditionTypeEnum.ShipFaction)
			{
				if (FindConditionOfType(conditionList, conditionType) != null)
				{
					//Already has this condition type.
					Debug.Log("Already has this condition type.");
					return false;
				}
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
		/// Negative targets are rejected, and an unchanged value returns false. A rise is capped by
		/// the chance left on the planet type, while a drop applies in full because Mathf.Min keeps
		/// the negative difference. Example: with current 30, new 60 and 20 left, the difference of
		/// 30 is capped to 20, so the group ends at 50; with new 10 the difference is -20 and the
		/// group ends at 10.
		/// </summary>
		public bool ChangeQuestGroupChance(RQuestPlanetTypeInfo planetTypeInfo, RQuestGroupInfo questGroupInfo, float newChanceInPercent)
		{
			if (newChanceInPercent < 0)
				return false;

			if (questGroupInfo.ChanceInPercent != newChanceInPercent)
			{
				var chanceLeft = planetTypeInfo.GetChanceLeftInPercent();
				var chanceToSubstract = newChanceInPercent - questGroupInfo.ChanceInPercent;
				chanceToSubstract = Mathf.Min(chanceLeft, chanceToSubstract);
				questGroupInfo.ChanceInPercent += chanceToSubstract;
				MarkAsDirty();
				return true;
			}
			return false;
		}

		public RQuestInfo AddNewFallbackQuest(string questName)
		{
			// Same resource check as AddNewQuest, but the quest goes to the fallback list instead
			// of a group.
			var resource = "Mission/Quest/" + questName;
			Object unityObj = Resources.Load(resource);
			if (unityObj == null)
			{
				//Invalid quest name.
				return null;
			}
			var quest = new RQuestInfo();
			quest.QuestName = questName;
			quest.ResourcePath = resource;
			FallbackQuestInfoList.Add(quest);

			MarkAsDirty();
			return quest;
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

		public string GetRandomQuest(int sector, Beacon beacon)
		{
			// The sector is matched against the argument and the planet type against the beacon's
			// BeaconBlankPlanetGroup; both lookups take the first match.
			var planetType = beacon.BeaconBlankPlanetGroup;
			RQuestSectorInfo sectorInfo = null;
			foreach (var currentSectorInfo in SectorInfoList)
			{
				if (currentSectorInfo.Sector == sector)
				{
					sectorInfo = currentSectorInfo;
					break;
				}
			}
			if (sectorInfo == null)
			{
				//Return random from fallback list
				return RandomQuestFromFallbackQuests();
			}

			RQuestPlanetTypeInfo planetTypeInfo = null;
			foreach (var currentTypeInfo in sectorInfo.PlanetTypeInfoList)
			{
				if (currentTypeInfo.PlanetType == planetType)
				{
					planetTypeInfo = currentTypeInfo;
					break;
				}
			}
			if (planetTypeInfo == null)
			{
				//Return random from fallback list
				return RandomQuestFromFallbackQuests();
			}

			//Evaluate conditions
			var eligibleQuestGroups = new List<RQuestGroupInfo>();
			// A group is eligible only if EvaluateAllConditions returns true. The chances of
			// excluded groups are dropped, not redistributed, so the draw is relative to the
			// eligible total.
			foreach (var questGroup in planetTypeInfo.QuestGroupInfoList)
			{
				if (questGroup.EvaluateAllConditions())
				{
					eligibleQuestGroups.Add(questGroup);
				}
			}
			if (eligibleQuestGroups.Count == 0)
			{
				//Return random from fallback list
				return RandomQuestFromFallbackQuests();
			}

			//Random Quest Group
			float chanceTotal = 0;
			// Only eligible groups are summed, so the weights need not add up to 100.
			foreach (var eligibleQuestGroup in eligibleQuestGroups)
			{
				chanceTotal += eligibleQuestGroup.ChanceInPercent;
			}
			
			float chanceRandom = Random.value * chanceTotal;		// Random.Range(0, chanceTotal); is inclusive (min and max) *
			// Random.value can return exactly 1, which would put chanceRandom at the total and
			// past every slice; nudging it down keeps it inside the last group. When the total is
			// zero the draw stays 0, no group passes the strict comparison below, and the fallback
			// list is used.
			if (chanceRandom == chanceTotal && chanceTotal > 0)		// but random.value is from [0.0, 1.0] inclusive
			{
				chanceRandom -= 0.01f;
			}

			RQuestGroupInfo chosenQuestGroup = null;
			// Cumulative walk in which each group owns a slice as wide as its chance. Example:
			// with chances 30 and 70 and a draw of 45, the first is skipped because 45 is not
			// below 30, leaving 15, and the second is picked because 15 is below 70.
			for (int i = 0; i < eligibleQuestGroups.Count; ++i)
			{
				if (chanceRandom < eligibleQuestGroups[i].ChanceInPercent)
				{
					chosenQuestGroup = eligibleQuestGroups[i];
					break;
				}
				chanceRandom -= eligibleQuestGroups[i].ChanceInPercent;
			}
			if (chosenQuestGroup == null)
			{
				//Return random from fallback list
				return RandomQuestFromFallbackQuests();
			}

			int questCount = chosenQuestGroup.QuestInfoList.Count;
			if (questCount == 0)
			{
				//Return random from fallback list
				return RandomQuestFromFallbackQuests();
			}

			// Unity's integer Random.Range excludes the maximum, so the index stays in range and
			// quests within a group are picked uniformly.
			int indexRandom = Random.Range(0, questCount);
			return chosenQuestGroup.QuestInfoList[indexRandom].QuestName;
		}

		public string RandomQuestFromFallbackQuests()
		{
			// With an empty list Random.Range(0, 0) returns 0, which fails the bounds check, so an
			// empty string comes back instead of an exception.
			int indexRandom = Random.Range(0, FallbackQuestInfoList.Count);
			if (indexRandom >= 0 && indexRandom < FallbackQuestInfoList.Count)
				return FallbackQuestInfoList[indexRandom].QuestName;
			else
				return string.Empty;
		}

		/// <summary>
		/// Sets the flag without any edit made through this class, and logs a warning so the forced
		/// state shows in the console.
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
		/// Only resets the flag; nothing is written here.
		/// </summary>
		public void MarkAsClean()
		{
			mIsDirty = false;
		}
	}
}
