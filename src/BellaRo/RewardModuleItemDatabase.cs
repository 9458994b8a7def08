/*
 * Lazily creates one shared wrapper around a ModuleItemDB holding reward module items. The items
 * are loaded on demand from tier files and queried by name or by module type. Dispose clears the
 * database and drops the shared instance, so the next GetInstance builds a fresh, unloaded one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BellaRo.Utilities;
using System.IO;

namespace BellaRo
{
	public class RewardModuleItemDatabase : IDisposable
	{
		private static RewardModuleItemDatabase mInstance;
		
		private bool mIsLoaded;
		private ModuleItemDB mDatabase;
		
		private RewardModuleItemDatabase()
		{
			mDatabase = new ModuleItemDB();
			mIsLoaded = false;
		}
		
		public static RewardModuleItemDatabase GetInstance()
		{
			if(mInstance == null)
			{
				mInstance = new RewardModuleItemDatabase();
			}
			return mInstance;
		}
		
		public bool IsLoaded
		{
			get { return this.mIsLoaded; }
		}
		
		public void Load()
		{
			string dbPath = FileManager.GetGameDataModuleItemDBFolder();
			
			mDatabase.Clear();
			
			// load module items from each ModuleItemsTier file
			for (int i = 0; i < 7; i++) {
				// Reads ModuleItemsTier0.dat through ModuleItemsTier6.dat from the module item
				// folder, after Clear has emptied the database.
				string path = string.Format("ModuleItemsTier{0}.dat", i);
			
				mDatabase.LoadFromFile(Path.Combine(dbPath, path), true);	
			}
			
			mIsLoaded = true;
		}
		
		public ModuleItem GetModuleItem(string name)
		{
			return mDatabase.QueryByName(name);
		}
		
		public ModuleItem GetAvailableModuleItemByType(byte moduleType)
		{
			List<ModuleItem> moduleItems = mDatabase.QueryOnlyUnlockedModuleItems(moduleType);
			if(moduleItems != null && moduleItems.Count  > 0)
			{
				// Shuffling then taking the first element picks one unlocked item of the type at
				// random; null when none qualifies.
				Utility.ShuffleList(moduleItems);
				return moduleItems[0];
			}
			return null;
		}
		
		public void Dispose()
		{
			mIsLoaded = false;
			mDatabase.Clear();
			// Any reference still held to this instance fails on queries from here on, since
			// mDatabase is now null.
			mDatabase = null;
			mInstance = null;
		}
	}
}
