/*
 * Keeps the static beacon data of one sector and galaxy: a map from name to beacon, and lists of
 * additional beacons keyed by cell ID. Reload fills both from Resources assets found by SectorID
 * and GalaxyID, which default to 1 and so must be set before it runs. CountCurrentBeacon tallies
 * the additional beacons by planet type into the counters behind the count properties. Those
 * counts stay stale until it is called again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BellaRo;
using BellaRo.Universe.Data;
using UnityEngine;

public class GalaxyStaticBeacons
{
    public int SectorID;

    public int GalaxyID;

    /// <summary>
    /// Keys are beacon names; the reverse lookup in TryGetMappingNameByBeacon scans the values
    /// linearly.
    /// </summary>
    Dictionary<string, Beacon> mNameMappingBeacons;
    Dictionary<int, List<Beacon>> mCellAdditionalBeacons;

    /// <summary>
    /// Set from the asset's reported total in Reload and zeroed by RemoveAllStaticBeacons; it can
    /// exceed the map's count when some names resolve to no beacon.
    /// </summary>
    public int NumberOfTotalNameMappingBeacons
    {
        get;
        private set;
    }

    int mTotalNodeCount;
    int mHangarNodeCount;
    int mArenaNodeCount;
    int mShopNodeCount;
    int mStargateNodeCount;

    public GalaxyStaticBeacons()
    {
        mNameMappingBeacons = new Dictionary<string, Beacon>(10);
        mCellAdditionalBeacons = new Dictionary<int, List<Beacon>>(10);
        SectorID = 1;
        GalaxyID = 1;
    }

    public int TotalNodeCount
    {
        get
        {
            return mTotalNodeCount;
        }
    }

    public int HangarNodeCount
    {
        get
        {
            return mHangarNodeCount;    
        }
    }

    public int ArenaNodeCount
    {
        get
        {
            return mArenaNodeCount;    
        }
    }

    public int ShopNodeCount
    {
        get
        {
            return mShopNodeCount;    
        }
    }

    public int StargateNodeCount
    {
        get
        {
            return mStargateNodeCount;    
        }
    }

    public bool TryGetStaticBeacon(string name, out Beacon beacon)
    {
        beacon = Beacon.Empty;

        if (mNameMappingBeacons.ContainsKey(name)) {
            beacon = mNameMappingBeacons[name];
            return true;
        }

        return false;
    }

    public bool TryGetMappingNameByBeacon(Beacon beacon, out string name)
    {
        name = string.Empty;
        // Walks every pair, so the cost grows with the map size; if the same beacon appears under
        // several names, the first in enumeration order wins.
        foreach (KeyValuePair<string, Beacon> pair in mNameMappingBeacons) {
            if (pair.Value == beacon) {
                name = pair.Key;
                return true;
            }
        }

        return false;
    }

    public string[] GetAllStaticBeaconKeys()
    {
        string[] keys = new string[mNameMappingBeacons.Count];

        mNameMappingBeacons.Keys.CopyTo(keys, 0);

        return keys;
    }

    /// <summary>
    /// Remove all static beacons.
    /// This will invalid all other beacons reference to their static beacon.
    /// </summary>
    public void RemoveAllStaticBeacons()
    {
        mNameMappingBeacons.Clear();
        NumberOfTotalNameMappingBeacons = 0;
    }

    public List<int> GetAllCellIDs()
    {
        List<int> cellIDs = new List<int>();

        // Dictionary keys are already unique, so every key is added; the result is a new list the
        // caller may change.
        foreach (KeyValuePair<int, List<Beacon>> pair in mCellAdditionalBeacons) {
            if (!cellIDs.Contains(pair.Key)) {
                cellIDs.Add(pair.Key);
            }
        }

        return cellIDs;
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller alter this object's data; an
    /// unknown cell gives null.
    /// </summary>
    public List<Beacon> GetAdditionalBeacons(int cellID)
    {
        if (mCellAdditionalBeacons.ContainsKey(cellID)) {
            return mCellAdditionalBeacons[cellID];
        }

        return null;
    }

    /// <summary>
    /// Remove all beacon cell additional
    /// </summary>
    public bool RemoveAllCellAdditionalBeacons()
    {
        mCellAdditionalBeacons.Clear();

        return true;
    }

    /// <summary>
    /// Resets all five counters, then adds every additional beacon to the total and to at most one
    /// type counter. Named beacons are not counted, and other planet types count only in the total.
    /// For example, a cell with a hangar, a shop and one other type gives total 3, hangar 1, shop
    /// 1.
    /// </summary>
    public void CountCurrentBeacon()
    {
        mTotalNodeCount = 0;
        mHangarNodeCount = 0;
        mArenaNodeCount = 0;
        mShopNodeCount = 0;
        mStargateNodeCount = 0;

        foreach (KeyValuePair<int, List<Beacon>> pair in mCellAdditionalBeacons) {
            mTotalNodeCount += pair.Value.Count;

            for (int i = 0; i < pair.Value.Count; i++) {
                Beacon beacon = pair.Value[i];

                if (beacon.GetPlanetType() == Settings.PLANET_HANGAR) {
                    mHangarNodeCount++;
                }
                else
                    if (beacon.GetPlanetType() == Settings.PLANET_ARENA) {
                        mArenaNodeCount++;
                    }
                    else
                        if (beacon.GetPlanetType() == Settings.PLANET_SHOP) {
                            mShopNodeCount++;
                        }
                        else
                            if (beacon.GetPlanetType() == Settings.PLANET_STARGATE) {
                                mStargateNodeCount++;
                            }

            }
        }
    }

    public void Reload()
    {
        string path = AdditionalBeaconsDataScriptableObject.GetResourceDirectoryPath(SectorID, GalaxyID) + "AdditionalBeacons";
        AdditionalBeaconsDataScriptableObject additionalBeaconDataScriptableObject = Resources.Load(path) as AdditionalBeaconsDataScriptableObject;

        path = NameMappingBeaconsDataScriptableObject.GetResourceDirectoryPath(SectorID, GalaxyID) + "NameMappingBeacons";
        NameMappingBeaconsDataScriptableObject nameMappingScriptableObject = Resources.Load(path) as NameMappingBeaconsDataScriptableObject;

        // A missing asset leaves the existing map untouched instead of clearing it.
        if (nameMappingScriptableObject != null) {
            nameMappingScriptableObject.RebuildCaches();
            mNameMappingBeacons.Clear();
            NumberOfTotalNameMappingBeacons = nameMappingScriptableObject.GetNumberOfTotalNameMappingBeacons();
            List<string> nameMappingList = nameMappingScriptableObject.GetNameList();

            // Loops up to the reported total and indexes the name list, so the list must hold at
            // least that many names; names whose beacon is not found are skipped.
            for (int i = 0; i < NumberOfTotalNameMappingBeacons; i++) {
                Beacon b;
                if (nameMappingScriptableObject.TryGetBeaconByName(nameMappingList[i], out b)) {
                    // Dictionary.Add throws if the list repeats a name.
                    mNameMappingBeacons.Add(nameMappingList[i], b);
                }
            }
        }

        if (additionalBeaconDataScriptableObject != null) {
            additionalBeaconDataScriptableObject.RebuildCaches();

            mCellAdditionalBeacons.Clear();

            List<int> cellIDList = additionalBeaconDataScriptableObject.GetCellIDList();

            for (int i = 0; i < cellIDList.Count; i++) {
                int cellID = cellIDList[i];
                // Adds an entry for every listed cell even when its beacon list is null, so
                // GetAdditionalBeacons then returns an empty list; Add throws on a repeated cell
                // ID.
                mCellAdditionalBeacons.Add(cellID, new List<Beacon>());
                List<Beacon> beacons = additionalBeaconDataScriptableObject.GetBeaconsByCellID(cellID);

                if (beacons != null) {
                    for (int j = 0; j < beacons.Count; j++) {
                        mCellAdditionalBeacons[cellID].Add(beacons[j]);
                    }
                }
            }
        }
    }
}
