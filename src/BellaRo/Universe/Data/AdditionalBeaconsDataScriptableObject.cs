/*
 * Holds extra beacons for each map cell as a serialized list of cell ID and BeaconData pairs, plus
 * caches that are not serialized. The add, remove and clear methods change only that list.
 * RebuildCaches groups the list into a dictionary of Beacon lists keyed by cell and a list of cell
 * IDs, and the count and lookup methods read those caches, so they reflect the last rebuild.
 * Static helpers build the asset and Resources directory paths for a sector and galaxy.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BellaRo.Universe.Data
{
	[System.Serializable]
	public class BeaconData
	{
		public int x;
		public int y;
		public int level;
		public byte index;
		public int key;
		public string name;
		
		public BeaconData() {}
		
		public static BeaconData CreateFromBeacon (Beacon beacon)
		{
			return new BeaconData(){x = beacon.x, y = beacon.y, name = beacon.name, index = beacon.index, level = beacon.level, key = beacon.key};
		}

		public override bool Equals(object obj)
		{
			Beacon beacon = (Beacon)obj;
			return this.x == beacon.x && this.y == beacon.y && this.key == beacon.key;
		}
		/// <summary>
		/// Equality uses only x, y and key, so entries whose level, index or name differ still
		/// match. The duplicate check and the removal in the list both depend on this.
		/// </summary>
		public static bool operator == (BeaconData b1, BeaconData b2)
		{
			return b1.x == b2.x && b1.y == b2.y && b1.key == b2.key;
		}
		public static bool operator != (BeaconData b1, BeaconData b2)
		{
			return b1.x != b2.x || b1.y != b2.y || b1.key != b2.key;
		}
	}
	
	[System.Serializable]
	public class AdditionalBeaconData
	{
		public int CellID;
		public BeaconData BeaconData;
	}

	public class AdditionalBeaconsDataScriptableObject : ScriptableObject
	{
		public const string AdditionalBeaconFileName = "AdditionalBeacons";
		public const string AdditionalBeaconFileNameWithExt = "AdditionalBeacons.asset";
		
		[SerializeField]
		List<AdditionalBeaconData> mCellAdditionalBeaconDatas;

		Dictionary<int, List<Beacon>> mCachedCellAdditionalBeacons;		
		List<int> mCellIDList;
		
		/// <summary>
		/// The caches start empty here, and after the serialized list is loaded they stay empty
		/// until RebuildCaches runs.
		/// </summary>
		public AdditionalBeaconsDataScriptableObject()
		{
			mCellAdditionalBeaconDatas = new List<AdditionalBeaconData>();
			
			mCachedCellAdditionalBeacons = new Dictionary<int, List<Beacon>>();
			
			mCellIDList = new List<int>();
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
		
		/// <summary>
		/// For example, sectorID 3 and galaxyID 7 give "UniverseData/s_3/g_7/", and
		/// GetAssetDirectoryPath turns that into "Assets/Resources/UniverseData/s_3/g_7/".
		/// </summary>
		public static string GetResourceDirectoryPath (int sectorID, int galaxyID)
		{
			string result = @"UniverseData/" + string.Format("s_{0}", sectorID) + "/";
			result += string.Format("g_{0}", galaxyID) + "/";
			
			return result;
		}

		public int GetNUmberOfTotalCells()
		{
			return mCachedCellAdditionalBeacons.Count;
		}

		public List<int> GetCellIDList()
		{
			return mCellIDList;
		}

		/// <summary>
		/// This indexes the cache directly, so a cell ID missing from the last rebuild throws
		/// KeyNotFoundException instead of returning zero, while GetBeaconsByCellID returns null in
		/// that case.
		/// </summary>
		public int GetNumberOfTotalBeaconByCellID (int cellID)
		{
			return mCachedCellAdditionalBeacons[cellID].Count;
		}

		public int GetNumberOfAllBeacons()
		{
			int count = 0;
			foreach(KeyValuePair<int, List<Beacon>> pair in mCachedCellAdditionalBeacons)
			{
				count += pair.Value.Count;
			}

			return count;
		}
		
		public void RebuildCaches()
		{
			// The caches are not serialized, so they are recreated here if null before being
			// cleared and refilled.
			if (mCachedCellAdditionalBeacons == null)
				mCachedCellAdditionalBeacons = new Dictionary<int, List<Beacon>>();
				
			if (mCellIDList == null)
				mCellIDList = new List<int>();

			mCachedCellAdditionalBeacons.Clear();
			mCellIDList.Clear();
						
			for (int i = 0; i < mCellAdditionalBeaconDatas.Count; i++)
			{
				int cellID = mCellAdditionalBeaconDatas[i].CellID;
				List<Beacon> beaconList = null;

				// The first time a cell ID appears it gets a new list and is added to mCellIDList,
				// so each cell appears once, in first-seen order. For example, entries for cells
				// 5, 2, 5 give lists of 2 and 1 beacons and the ID list [5, 2].
				if (!mCachedCellAdditionalBeacons.ContainsKey(cellID))
				{
					beaconList = new List<Beacon>();
					mCachedCellAdditionalBeacons[cellID] = beaconList;
					mCellIDList.Add(cellID);
				}
				else
				{
					beaconList = mCachedCellAdditionalBeacons[cellID];
				}

				beaconList.Add(Beacon.CreateFromBeaconData(mCellAdditionalBeaconDatas[i].BeaconData));
			}
		}
		
		public List<Beacon> GetBeaconsByCellID(int cellID)
		{
			if (mCachedCellAdditionalBeacons == null)
				return null;
			
			if (mCachedCellAdditionalBeacons.ContainsKey(cellID))
				return mCachedCellAdditionalBeacons[cellID];
			
			return null;
		}
		
		public bool AddCellAdditionalBeacon(int cellID, Beacon beacon)
		{			
			BeaconData beaconData = BeaconData.CreateFromBeacon(beacon);
			// A beacon already listed for this cell with the same x, y and key is rejected with
			// false, while the same beacon under a different cell is accepted.
			if (this.ContainsBeaconDataWithCellID(cellID, beaconData))
			{
				return false;				
			}
			
			AdditionalBeaconData result = new AdditionalBeaconData();
			result.CellID = cellID;
			result.BeaconData = beaconData;
			
			mCellAdditionalBeaconDatas.Add(result);
			
			return true;
		}
		
		public bool RemoveWholeCellAdditionalBeacon(int cellID)
		{
			// Walks backwards so that RemoveAt never shifts an unvisited entry into the current
			// index, and it returns true even when nothing matched.
			for (int i = this.mCellAdditionalBeaconDatas.Count - 1; i >= 0; i--)
			{
				if (this.mCellAdditionalBeaconDatas[i].CellID == cellID)
				{
					mCellAdditionalBeaconDatas.RemoveAt(i);
				}
			}			
			
			return true;
		}
		
		public bool RemoveCellAdditionalBeacon(int cellID, Beacon beacon)
		{
			BeaconData beaconData = BeaconData.CreateFromBeacon(beacon);
			
			int deleteIndex = -1;
			// Only the first entry that matches both the cell and x, y and key is removed.
			for (int i = 0; i < mCellAdditionalBeaconDatas.Count; i++)
			{
				if (mCellAdditionalBeaconDatas[i].CellID == cellID && mCellAdditionalBeaconDatas[i].BeaconData == beaconData)
				{
					deleteIndex = i;
					break;
				}
			}
			
			if (deleteIndex >= 0)
			{
				mCellAdditionalBeaconDatas.RemoveAt(deleteIndex);
				return true;
			}
			
			return false;
		}
		
		bool ContainsBeaconDataWithCellID (int cellID, BeaconData beaconData)
		{
			for (int i = 0; i < mCellAdditionalBeaconDatas.Count; i++)
			{
				if (mCellAdditionalBeaconDatas[i].CellID == cellID && mCellAdditionalBeaconDatas[i].BeaconData == beaconData)
				{
					return true;
				}
			}
			
			return false;
		}
		
		public bool ClearAllCellAdditionalBeacons()
		{
			mCellAdditionalBeaconDatas.Clear();
			
			return true;
		}
	}
}
