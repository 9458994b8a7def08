using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace BellaRo
{
	/// <summary>
	/// Catalogue of module items kept in load order. A ModuleItem may appear more than once, since
	/// LoadFromFile does no duplicate check.
	/// </summary>
	public class ModuleItemDB
	{
		public string Name;

		private List<ModuleItem> mModuleItems;
		private string mLastReferenceFileName;

		private List<ModuleItem> mCachedQueryList;

		public ModuleItemDB()
		{
			mModuleItems = new List<ModuleItem>();
			mCachedQueryList = new List<ModuleItem>(10);
		}

		/// <summary>
		/// Shared instance, built on first access. Callers get the live object, so changes they
		/// make reach every other reader.
		/// </summary>
		private static ModuleItemDB mCachedAllModuleItemsDB;
		/// <summary>
		/// Only return read-only data!
		/// </summary>
		/// <value>The cached all module items DB.</value>
		public static ModuleItemDB CachedAllModuleItemsDB
		{
			get
			{
				if (mCachedAllModuleItemsDB == null)
				{
					RebuildCachedAllModuleItemsDB();
				}
				return mCachedAllModuleItemsDB;
			}
		}

		/// <summary>
		/// Warning!!!! CachedModuleItemDB is read-only data, you should not attempt to add new data to it.
		/// </summary>
		public static void RebuildCachedAllModuleItemsDB()
		{
			if (mCachedAllModuleItemsDB == null)
			{
				mCachedAllModuleItemsDB = new ModuleItemDB();
			}
			// Clear keeps the same instance, so any reference handed out earlier still points at
			// the rebuilt data.
			mCachedAllModuleItemsDB.Clear();

			const int totalModuleItemDBFile = 7; // Item Tier 0 - 6

			string uri = FileManager.GetGameDataModuleItemDBFolder();
			// Files are appended in tier order 0 to 6. A missing file makes File.Open throw
			// partway through, leaving the tiers read so far in place.
			for (int i = 0; i < totalModuleItemDBFile; ++i)
			{
				mCachedAllModuleItemsDB.LoadFromFile(Path.Combine(uri, string.Format("ModuleItemsTier{0}.dat", i)), true);
			}
		}

		/// <summary>
		/// Get the number of total item in the db
		/// </summary>
		/// <returns>The number of total item.</returns>
		public int GetNumberOfTotalItem()
		{
			return mModuleItems.Count;
		}

		/// <summary>
		/// Gets the module item at index. Return null if index out of range
		/// </summary>
		/// <returns>The module item at index.</returns>
		/// <param name="index">Index.</param>
		public ModuleItem GetModuleItemAtIndex(int index)
		{
			if (index < 0 || index >= mModuleItems.Count)
				return null;
			return mModuleItems[index];
		}

		/// <summary>
		/// Adds the module item to the db. Return false if the item is already in the db
		/// </summary>
		/// <returns><c>true</c>, if module item was added, <c>false</c> otherwise.</returns>
		/// <param name="item">Item.</param>
		public bool AddModuleItem(ModuleItem item)
		{
			if (mModuleItems.Contains(item))
				return false;
			
			mModuleItems.Add(item);

			return true;
		}

		/// <summary>
		/// Removes the module item. Return false if the item is not in the db
		/// </summary>
		/// <returns><c>true</c>, if module item was removed, <c>false</c> otherwise.</returns>
		/// <param name="item">Item.</param>
		public bool RemoveModuleItem(ModuleItem item)
		{
			if (!mModuleItems.Contains(item))
				return false;

			mModuleItems.Remove(item);

			return true;
		}

		/// <summary>
		/// Clear this instance.
		/// </summary>
		public void Clear()
		{
			mModuleItems.Clear();
		}

		/// <summary>
		/// Reads a version int, a count, then per item its ItemType followed by data that
		/// RestoreData parses according to that version. Always returns true, and read failures
		/// surface as exceptions.
		/// </summary>
		public bool LoadFromFile(string fileName, bool isAppend)
		{
			// When isAppend is true, existing items stay and duplicates are not filtered.
			if (!isAppend)
				mModuleItems.Clear();

			using (BinaryReader dataInput = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
			{
				int version = dataInput.ReadInt32();

				int numModule = dataInput.ReadInt32();
				for (int x = 0; x < numModule; x++)
				{
					ModuleItem module = null;

					int itemType = dataInput.ReadInt32();
					int itemFamily = Item.ExtractItemFamilyFromItemType(itemType);
					byte moduleType = ModuleItem.ExtractModuleTypeFromItemType(itemType);

					ModuleData data = ModuleData.CreateModuleData(moduleType);

					// Create and restore data
					module = ModuleItem.CreateFromModuleData(moduleType, data);
					module.RestoreData(dataInput, version);

					// Add the module to the list
					mModuleItems.Add(module);
				}
			}

			return true;
		}

		/// <summary>
		/// Writes the same layout LoadFromFile reads. The version number written here must match
		/// what RestoreData expects for the WriteData format.
		/// </summary>
		public bool SaveToFile(string fileName)
		{
			using (BinaryWriter dataOutput = new BinaryWriter(File.Open(fileName, FileMode.Create)))
			{
				int numModuleItems = GetNumberOfTotalItem();

				dataOutput.Write(74); // Version
				dataOutput.Write(numModuleItems);

				for (int x = 0; x < numModuleItems; x++)
				{
					dataOutput.Write(mModuleItems[x].ItemType);
					mModuleItems[x].WriteData(dataOutput);
				}
			}

			return true;
		}

		/// <summary>
		/// Both unlocked queries fill a shared scratch list and then return a copy, so callers may
		/// keep or change the result without touching the next query's buffer.
		/// </summary>
		public List<ModuleItem> QueryOnlyUnlockedModuleITems()
		{
			mCachedQueryList.Clear();
			for (int i = 0; i < mModuleItems.Count; ++i) 
			{
				int progressRequired = mModuleItems[i].RequiredBeaconShopUnlockKey;
				// Items whose unlock key is at or below the player's overall progress count as
				// unlocked. Needs Game.Current and its profile to be set.
				if (Game.Current.CurrentPlayerProfile.OverallProgress >= progressRequired) 
				{
					mCachedQueryList.Add(mModuleItems[i]);
				}
			}
			return new List<ModuleItem>(mCachedQueryList);
		}

		public List<ModuleItem> QueryOnlyUnlockedModuleItems(byte queryModuleType)
		{
			mCachedQueryList.Clear();
			for (int i = 0; i < mModuleItems.Count; ++i) 
			{
				int progressRequired = mModuleItems[i].RequiredBeaconShopUnlockKey;
				byte moduleType = mModuleItems[i].GetModuleType();
				if (Game.Current.CurrentPlayerProfile.OverallProgress >= progressRequired && moduleType == queryModuleType) 
				{
					mCachedQueryList.Add(mModuleItems[i]);
				}
			}
			return new List<ModuleItem>(mCachedQueryList);
		}

		public List<ModuleItem> QueryModuleItemsByType(byte queryModuleType) 
		{
			List<ModuleItem> toReturn = new List<ModuleItem>();
			for (int i = 0; i < mModuleItems.Count; ++i) 
			{
				if (mModuleItems[i].GetModuleType() == queryModuleType) 
				{
					toReturn.Add(mModuleItems[i]);
				}
			}
			return toReturn;
		}

		public List<ModuleItem> QueryAllWeaponItems()
		{
			return QueryModuleItemsByType(3);

		}

		public List<ModuleItem> QueryAll()
		{
			List<ModuleItem> toReturn = new List<ModuleItem>();
			for (int i = 0; i < mModuleItems.Count; ++i) 
			{
				toReturn.Add(mModuleItems[i]);
			}
			return toReturn;
		}

		public ModuleItem QueryByName(string name)
		{
			for (int i = 0; i < mModuleItems.Count; ++i)
				if (mModuleItems[i].Name == name)
					return mModuleItems[i];

			return null;
		}

		/// <summary>
		/// Throws when the DB is empty, because Range(0, 0) returns 0 and indexing an empty list
		/// fails.
		/// </summary>
		public ModuleItem GetModuleByRandom()
		{
			int index = UnityEngine.Random.Range(0, GetNumberOfTotalItem());

			return mModuleItems[index];
		}

		/// <summary>
		/// Uses ModuleItem's default ordering.
		/// </summary>
		public void Sort()
		{
			mModuleItems.Sort();
		}

		/// <summary>
		/// Removes every item whose required story progress is above the given value. Items are
		/// collected first so the list isn't changed while it is being scanned.
		/// </summary>
		public void FilterItemByPlayerProgress(float progress)
		{
			List<ModuleItem> itemToBeRemoved = new List<ModuleItem>();

			for (int i = 0; i < mModuleItems.Count; ++i)
				if (mModuleItems[i].RequiredStoryProgress > progress)
					itemToBeRemoved.Add(mModuleItems[i]);
			
			for (int i = 0; i < itemToBeRemoved.Count; ++i)
			{
				if (!mModuleItems.Contains(itemToBeRemoved[i]))
				{
					Debug.Log("Trying to remove " + itemToBeRemoved[i].Name + " but it not in mModuleItems");
					continue;
				}

				mModuleItems.Remove(itemToBeRemoved[i]);
			}

			Debug.LogFormat("Filtered ModuleItemDB: {0} by progress: {1}", Name, progress);
			for (int i = 0; i < mModuleItems.Count; ++i)
				Debug.LogFormat("Item: {0}", mModuleItems[i].Name);
		}
	}
}
