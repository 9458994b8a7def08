/*
 * Stores a name for each beacon as a serialized list of name and BeaconData pairs, and builds a
 * name-to-Beacon dictionary and a name list from it. SetNameMapping, RemoveNameMapping,
 * ContainsName and Clear work on the serialized list only. The lookup and count methods read the
 * caches, so edits do not show up in lookups until RebuildCaches runs. The path helpers give one
 * directory for each sector and galaxy.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BellaRo.Universe.Data
{
	// This is used for generating the beacons list reference file
	[System.Serializable]
	public class NameMappingBeaconData
	{
		public string Name;
		public BeaconData BeaconData;
	}

	// this is generate the BeaconName Data in beacons serialize file
	[System.Serializable]
	public class BeaconSerializeData
	{
		public int x;
		public int y;
		public int level;
		public byte index;
		public int key;
		public string name;
	}

	public class NameMappingBeaconsDataScriptableObject : ScriptableObject
	{
		public const string NameMappingBeaconFileName = "NameMappingBeacons";
		public const string NameMappingBeaconFileNameWithExt = "NameMappingBeacons.asset";

		#region Called Lists
		[SerializeField]
		List<NameMappingBeaconData> mNameMappingBeaconDatas;

		Dictionary<string, Beacon> mCachedNameMappingBeacons;		
		List<string> mNameList;
		#endregion
	
		public NameMappingBeaconsDataScriptableObject()
		{
			mNameMappingBeaconDatas = new List<NameMappingBeaconData>();

			mCachedNameMappingBeacons = new Dictionary<string, Beacon>();
			
			mNameList = new List<string>();
		}
		
		public static string GetAssetDirectoryActualPath (int sectorID, int galaxyID)
		{
			string result = Path.Combine(Application.dataPath, "Resources");
			result = Path.Combine(result, GetResourceDirectoryPath(sectorID, galaxyID));
			
			return result;
		}
		
		public static string GetAssetDirectoryPath (int sectorID, int galaxyID)
		{
			string result = @"Assets/Resources/";
			result = Path.Combine(result, GetResourceDirectoryPath(sectorID, galaxyID));
			
			return result;
		}
		
		public static string GetResourceDirectoryPath (int sectorID, int galaxyID)
		{
			string result = @"UniverseData/" + string.Format("s_{0}", sectorID) + "/";
			result += string.Format("g_{0}", galaxyID) + "/";
			
			return result;
		}
		
		public int GetNumberOfTotalNameMappingBeacons()
		{
			return mCachedNameMappingBeacons.Count;
		}

		public List<string> GetNameList()
		{
			return this.mNameList;
		}
		
		public void RebuildCaches()
		{
			if (mCachedNameMappingBeacons == null)
				mCachedNameMappingBeacons = new Dictionary<string, Beacon>();
				
			if (mNameList == null)
				mNameList = new List<string>();

			mCachedNameMappingBeacons.Clear();
			mNameList.Clear();
						
			for (int i = 0; i < mNameMappingBeaconDatas.Count; i++)
			{
				// If the list holds a name twice, the later entry overwrites the dictionary value
				// but the name goes into mNameList both times, so that list can be longer than
				// GetNumberOfTotalNameMappingBeacons.
				string name = mNameMappingBeaconDatas[i].Name;				
				Beacon beacon = Beacon.CreateFromBeaconData(mNameMappingBeaconDatas[i].BeaconData);
				
				mCachedNameMappingBeacons[name] = beacon;
				mNameList.Add(name);
			}
		}
		
		/// <summary>
		/// Searches the cache one entry at a time using Beacon equality. If several names share an
		/// equal beacon, the one returned depends on the dictionary's enumeration order.
		/// TryGetMappingNameByBeacon runs the same search and differs only in setting the empty
		/// name before it starts.
		/// </summary>
		public bool FindNameByBeacon(Beacon beacon, out string mappingName)
		{
			foreach (KeyValuePair<string, Beacon> pair in mCachedNameMappingBeacons)
			{
				if (pair.Value == beacon)
				{
					mappingName = pair.Key;
					return true;
				}
			}
			
			mappingName = string.Empty;
			return false;
		}

		public bool TryGetMappingNameByBeacon(Beacon beacon, out string name)
		{
			name = string.Empty;
			
			foreach (KeyValuePair<string, Beacon> pair in mCachedNameMappingBeacons)
			{
				if (pair.Value == beacon)
				{
					name = pair.Key;
					return true;
				}
			}

			return false;
		}
		
		public bool TryGetBeaconByName(string name, out Beacon beacon)
		{
			// On a miss the output is Beacon.Empty and the method returns false.
			beacon = Beacon.Empty;
			
			if (mCachedNameMappingBeacons.ContainsKey(name))
			{
				beacon = mCachedNameMappingBeacons[name];
				return true;
			}
			
			return false;
		}
		
		public void SetNameMapping(string name, Beacon beacon)
		{
			// Replaces the data of the first entry with this name, or appends a new entry if there
			// is none, so calling it again for the same name adds no entry.
			BeaconData data = BeaconData.CreateFromBeacon(beacon);
			
			bool isFound = false;
			for (int i = 0; i < mNameMappingBeaconDatas.Count; i++)
			{
				if (mNameMappingBeaconDatas[i].Name == name)
				{
					mNameMappingBeaconDatas[i].BeaconData = data;
					isFound = true;
					break;
				}
			}
				
			if (!isFound)
			{
				// name not found yet, add a new entry
				mNameMappingBeaconDatas.Add (new NameMappingBeaconData()
				{
					Name = name,
					BeaconData = data
				});
			}
		}
		
		public bool RemoveNameMapping(string name)
		{
			// Scans from the end, removes only the last entry with this name and then returns at
			// once.
			for (int i = mNameMappingBeaconDatas.Count - 1; i >= 0; i--)
			{
				if (mNameMappingBeaconDatas[i].Name == name)
				{
					mNameMappingBeaconDatas.RemoveAt(i);
					return true;
				}
			}
			
			return false;
		}
		
		public bool ContainsName(string name)
		{
			for (int i = 0; i < mNameMappingBeaconDatas.Count; i++)
			{
				if (mNameMappingBeaconDatas[i].Name == name)
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Clears only the serialized list, and the caches keep their contents until RebuildCaches
		/// runs.
		/// </summary>
		public void Clear()
		{
			mNameMappingBeaconDatas.Clear();
		}
	}
}
