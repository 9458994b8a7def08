/*
 * Maps a name to the sector and galaxy IDs it belongs to. Unity does not serialize the Dictionary,
 * so the pairs persist only through the public list mCacheList. Rebuild must run after loading to
 * refill the dictionary that AddNameMapping checks and the lookup reads.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BellaRo.Universe.Data
{
	public class CacheNameMappingBeaconsDataScriptableObject : ScriptableObject
	{
		[System.Serializable]
		public struct SectorGalaxyPair
		{
			public int SectorID;
			public int GalaxyID;
			public string NameMapping;
		}

		public string UpdatedOn;
		public const string NameMappingBeaconFileName = "CachedNameMappingBeacons";
		public const string NameMappingBeaconFileNameWithExt = "CachedNameMappingBeacons.asset";

		[SerializeField]
		Dictionary<string, SectorGalaxyPair> Cache = new Dictionary<string, SectorGalaxyPair>();

		public List<SectorGalaxyPair> mCacheList = new List<SectorGalaxyPair>();

		public CacheNameMappingBeaconsDataScriptableObject()
		{

		}
		
		public static string GetAssetDirectoryActualPath ()
		{
			string result = Path.Combine(Application.dataPath, "Resources");
			result = Path.Combine(result, GetResourceDirectoryPath());
			
			return result;
		}
		
		public static string GetAssetDirectoryPath ()
		{
			string result = @"Assets/Resources/";
			result = Path.Combine(result, GetResourceDirectoryPath());
			
			return result;
		}
		
		/// <summary>
		/// Unlike the per-galaxy data paths, this path has no sector or galaxy folder, so one asset
		/// covers all of them.
		/// </summary>
		public static string GetResourceDirectoryPath ()
		{
			string result = @"UniverseData/";
			
			return result;
		}

		public bool AddNameMapping(string name, int sectorID, int galaxyID)
		{
			// Names are unique: a name already in the dictionary returns false, and neither
			// collection changes.
			if (this.Cache.ContainsKey(name))
			{
				return false;
			}
			
			SectorGalaxyPair pair = new SectorGalaxyPair();
			pair.SectorID = sectorID;
			pair.GalaxyID = galaxyID;
			pair.NameMapping = name;
			
			this.Cache.Add(name, pair);
			this.mCacheList.Add(pair);

			return true;
		}

		public void Clear()
		{
			this.mCacheList.Clear();
			this.Cache.Clear();
		}

		public void Rebuild()
		{
			// Only names missing from the dictionary are added, so existing entries and the first
			// of any duplicate names in the list win.
			foreach (SectorGalaxyPair pair in this.mCacheList)
			{
				if (!this.Cache.ContainsKey(pair.NameMapping))
				{
					this.Cache.Add(pair.NameMapping, pair);
				}
			}
		}

		public bool TryGetSectorIDAndGalaxyIDFromNameMapping(string name, out int sectorID, out int galaxyID)
		{			
			// Both outputs are -1 when the name is not found.
			sectorID = -1;
			galaxyID = -1;
			
			if (this.Cache.ContainsKey(name))
			{
				SectorGalaxyPair pair = this.Cache[name];
				
				sectorID = pair.SectorID;
				galaxyID = pair.GalaxyID;
			
				return true;
			}
			
			return false;
		}
	}
}
