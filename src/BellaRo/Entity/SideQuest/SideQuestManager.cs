/*
 * Loads the configured side-quest table from a Resources asset and keeps each player's side-quest
 * status and progress in a JSON save file. `SideQuestManager` keeps the configuration and the save
 * as static state, so `Initialize` must run before any other call; otherwise both fields are still
 * null. `Load` then replaces the empty save with the stored one, or writes a new file if none
 * exists. The update methods create a save entry on first use, and only for IDs that appear in the
 * table. `Save` writes the whole save back to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BellaRo.Entity.SideQuest
{
	public class SideQuestTableScriptableObject : ScriptableObject
	{
		/// <summary>
		/// `Initialize` passes this path to `Resources.Load`, so the asset must sit at this path
		/// inside a Resources folder.
		/// </summary>
		public const string kResoucePath = "SideQuests/table";
		#region Serializable Fille

		[SerializeField]
		public SideQuestTable table;

		#endregion

		/// <summary>
		/// Gives a newly created asset an empty but non-null table, so editors and loaders can
		/// append entries straight away.
		/// </summary>
		public SideQuestTableScriptableObject()
		{
			table = new SideQuestTable();
		}

	}

	#region SideQuestTable

	[Serializable]
	public class SideQuestTable
	{
		[SerializeField]
		public List<SideQuestTableEntry> entries;

		public SideQuestTable()
		{
			entries = new List<SideQuestTableEntry>();
		}

		public int NumberOfSideQuests()
		{
			return entries.Count;
		}

		/// <summary>
		/// Indexes the list directly, so an index outside 0 to Count-1 throws
		/// `ArgumentOutOfRangeException`.
		/// </summary>
		public SideQuestTableEntry GetSideQuestAt(int index)
		{
			return entries[index];
		}

		/// <summary>
		/// Scans the list in order with ordinal string equality and returns the first entry whose
		/// id matches; it returns null when there is no match.
		/// </summary>
		public SideQuestTableEntry GetSideQuestByID(string id)
		{
			for (int i = 0; i < entries.Count; i++)
			{
				if(entries[i].id == id)
				{
					return entries[i];
				}
			}
			return null;
		}

	}

	[Serializable]
	public class SideQuestRequirement
	{
		/// <summary>
		/// `EvaluateSideQuestRequirement` compares this value with the profile's `OverallProgress`;
		/// a quest passes when that progress is at least this value.
		/// </summary>
		public float minimumStoryProgress;

		public SideQuestRequirement()
		{
			minimumStoryProgress = 0;
		}
	}

	[Serializable]
	public class SideQuestTableEntry
	{
		#region Serializable Field

		[SerializeField]
		public string id;
		[SerializeField]
		public string aliasName;
		[SerializeField]
		public string questName;
		[SerializeField]
		public SideQuestRequirement requirement;
		[SerializeField]
		public string availableInAndroidVersion;
		[SerializeField]
		public string availableIniOSVersion;

		#endregion
	}

	#endregion

	#region SideQuestTableSave

	/// <summary>
	/// Holds records only for quests that have been touched; a quest with no record reads as
	/// `Unseen` with progress 0.
	/// </summary>
	[Serializable]
	public class SideQuestTableSave
	{
		public List<SideQuestEntrySave> entries;

		public SideQuestTableSave()
		{
			entries = new List<SideQuestEntrySave>();
		}
	}

	[Serializable]
	public class SideQuestEntrySave
	{
		public string sideQuestID;
		public SideQuestStatusEnum status;
		public float progress;

		public SideQuestEntrySave()
		{
		}
	}

	#endregion

	public class SideQuestManager
	{
		/// <summary>
		/// Set by `Initialize` from the loaded asset and read by
		/// `CreateAndAppendNewSideQuestEntrySave` to reject unknown IDs.
		/// </summary>
		private static SideQuestTable mTable;
		private static SideQuestTableSave mTableSave;

		public SideQuestManager()
		{
		}

		public static SideQuestTable Table()
		{
			return mTable;
		}

		/// <summary>
		/// Throws rather than continuing with a null table. It also resets the save to empty, so
		/// calling it after `Load` discards any progress that has not been saved.
		/// </summary>
		public static void Initialize()
		{
			SideQuestTableScriptableObject tableAsset =
				Resources.Load(SideQuestTableScriptableObject.kResoucePath) as SideQuestTableScriptableObject;
			if(tableAsset == null)
			{
				throw new System.InvalidOperationException("failed to load resource side quest table");
			}
			mTable = tableAsset.table;
			mTableSave = new SideQuestTableSave();
		}

		/// <summary>
		/// With no file, `Save` writes the current (empty) save so that later loads find a file.
		/// Otherwise one length-prefixed string is read and parsed as JSON, replacing the save held
		/// in memory.
		/// </summary>
		public static void Load()
		{
			string path = GetSaveFilePath();
			if(File.Exists(path) == false)
			{
				Save();
				return;
			}
			using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
			{
				string content = reader.ReadString();
				mTableSave = JsonUtility.FromJson<SideQuestTableSave>(content);
			}
		}

		public static void Save()
		{
			string path = GetSaveFilePath();
			// `FileMode.Create` truncates an existing file. The JSON is written as a single
			// `BinaryWriter` length-prefixed string, which is the form `Load` reads back.
			using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
			{
				string content = JsonUtility.ToJson(mTableSave);
				writer.Write(content);
			}
		}

		#region Public Interface

		/// <summary>
		/// Example: with `minimumStoryProgress` 0.5, a profile progress of 0.4 returns false, while
		/// 0.5 or more returns true.
		/// </summary>
		public static bool EvaluateSideQuestRequirement(SideQuestTableEntry entry)
		{
			SideQuestRequirement req = entry.requirement;
			if(Game.Current.CurrentPlayerProfile.OverallProgress < req.minimumStoryProgress)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Read-only: a quest with no save record reports `Unseen` and no entry is created.
		/// </summary>
		public static SideQuestStatusEnum GetSideQuestStatus(string sideQuestID)
		{
			SideQuestEntrySave entry = GetSideQuestEntrySaveByID(sideQuestID);
			if(entry == null)
			{
				return SideQuestStatusEnum.Unseen;
			}
			return entry.status;
		}

		public static float GetSideQuestProgress(string sideQuestID)
		{
			SideQuestEntrySave entry = GetSideQuestEntrySaveByID(sideQuestID);
			if(entry == null)
			{
				return 0.0f;
			}

			return entry.progress;
		}

		/// <summary>
		/// Updates the side quest status.
		/// NOTE 若指定SideQuestID在存檔中尚沒有記錄，則自動整理出新的SideQuestSaveEntry並加入存檔中
		/// </summary>
		/// <param name="sideQuestID">Side quest I.</param>
		/// <param name="status">Status.</param>
		public static void UpdateSideQuestStatus(string sideQuestID, SideQuestStatusEnum status)
		{
			SideQuestEntrySave entry = GetSideQuestEntrySaveByID(sideQuestID);
			if(entry == null)
			{
				entry = CreateAndAppendNewSideQuestEntrySave(sideQuestID);
			}
			entry.status = status;
		}

		/// <summary>
		/// Updates the side quest progress.
		/// NOTE 若指定SideQuestID在存檔中尚沒有記錄，則自動整理出新的SideQuestSaveEntry並加入存檔中
		/// </summary>
		/// <param name="sideQuestID">Side quest I.</param>
		/// <param name="progress">Progress.</param>
		public static void UpdateSideQuestProgress(string sideQuestID, float progress)
		{
			SideQuestEntrySave entry = GetSideQuestEntrySaveByID(sideQuestID);
			if(entry == null)
			{
				entry = CreateAndAppendNewSideQuestEntrySave(sideQuestID);
			}
			entry.progress = progress;
		}

		#endregion

		#region Private Method

		/// <summary>
		/// Throws if the ID is not in the configured table, so save records exist only for
		/// configured quests. New records start as `Unseen` with progress 0 before the caller
		/// applies its value.
		/// </summary>
		private static SideQuestEntrySave CreateAndAppendNewSideQuestEntrySave(string sideQuestID)
		{
			bool isValidSideQuestID = false;
			for(int i = 0; i < mTable.entries.Count; i++)
			{
				SideQuestTableEntry entry = mTable.entries[i];
				if(entry.id == sideQuestID)
				{
					isValidSideQuestID = true;
					break;
				}
			}

			if(!isValidSideQuestID)
			{
				throw new System.InvalidOperationException(string.Format("invalid sideQuestID:{0} is not configured", sideQuestID));
			}

			// The update methods call this only after the lookup returns null, so this throw fires
			// only when another caller adds an existing ID.
			for(int i = 0; i < mTableSave.entries.Count; i++)
			{
				SideQuestEntrySave entry = mTableSave.entries[i];
				if(entry.sideQuestID == sideQuestID)
				{
					throw new System.InvalidOperationException("duplicate sideQuestID, there is an exist SideQuestEntrySave that uses the same ID");					
				}
			}

			SideQuestEntrySave newEntry = new SideQuestEntrySave();
			newEntry.sideQuestID = sideQuestID;
			newEntry.status = SideQuestStatusEnum.Unseen;
			newEntry.progress = 0;

			mTableSave.entries.Add(newEntry);
			return newEntry;
		}

		private static SideQuestEntrySave GetSideQuestEntrySaveByID(string sideQuestID)
		{
			for(int i = 0; i < mTableSave.entries.Count; i++)
			{
				SideQuestEntrySave entry = mTableSave.entries[i];
				if(entry.sideQuestID == sideQuestID)
				{
					return entry;
				}
			}
			return null;
		}

		private static string GetSaveFilePath()
		{
			// The file name is fixed, and the folder depends on the current remote user, so each
			// user gets a separate save.
			string userDataForlder = FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);
			string path = Path.Combine(userDataForlder, "sidequest.dat");
			return path;
		}

		#endregion
	}
}
