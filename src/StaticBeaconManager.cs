/*
 * Lazily created singleton that serves static beacon lookups for the current sector and galaxy,
 * and for other galaxies on demand. LoadCurrentGalaxyStaticBeacons must run first: until then
 * mCurrentGalaxyStaticBeacons is null, and the members that read it throw NullReferenceException.
 * Other galaxies are loaded from Resources into a list cache the first time they are asked for. A
 * shared name-mapping asset resolves a mapping name to its sector and galaxy IDs.
 */
using System.Collections.Generic;
using BellaRo;
using BellaRo.Universe.Data;
using UnityEngine;

public class StaticBeaconManager
{

    private static StaticBeaconManager mInstance;
    private GalaxyStaticBeacons mCurrentGalaxyStaticBeacons;

    /// <summary>
    /// Cache for cross-galaxy lookups; entries are never removed, and
    /// LoadCurrentGalaxyStaticBeacons does not add to it.
    /// </summary>
    private List<GalaxyStaticBeacons> mLoadedGalaxyStaticBeacons;
    private CacheNameMappingBeaconsDataScriptableObject mCacheNameMapping;


    /// <summary>
    /// Default ctor
    /// </summary>
    private StaticBeaconManager()
    {
        mCurrentGalaxyStaticBeacons = null;
        mLoadedGalaxyStaticBeacons = new List<GalaxyStaticBeacons>(4);
    }

    public static StaticBeaconManager Current
    {
        get
        {
            if (mInstance == null) {
                mInstance = new StaticBeaconManager();
            }

            return mInstance;
        }
    }

    /// <summary>
    /// Both stay 0 until LoadCurrentGalaxyStaticBeacons sets them.
    /// </summary>
    public int CurrentSectorID { get; private set; }

    public int CurrentGalaxyID { get; private set; }

    public int TotalNodeCount
    {
        get
        {
            return mCurrentGalaxyStaticBeacons.TotalNodeCount;
        }
    }

    public int HangarNodeCount
    {
        get
        {
            return mCurrentGalaxyStaticBeacons.HangarNodeCount;    
        }
    }

    public int ArenaNodeCount
    {
        get
        {
            return mCurrentGalaxyStaticBeacons.ArenaNodeCount;    
        }
    }

    public int ShopNodeCount
    {
        get
        {
            return mCurrentGalaxyStaticBeacons.ShopNodeCount;    
        }
    }

    public int StargateNodeCount
    {
        get
        {
            return mCurrentGalaxyStaticBeacons.StargateNodeCount;    
        }
    }

    /// <summary>
    /// Builds a new instance from Resources but leaves CurrentSectorID and CurrentGalaxyID as they
    /// were, so FindLoadedStaticBeacons keeps matching on the old IDs.
    /// </summary>
    public void HardReloadCurrentGalaxyStaticBeacons(int sectorID, int galaxyID)
    {
        mCurrentGalaxyStaticBeacons = LoadGalaxyStaticBeaconsFromResource(sectorID, galaxyID);
    }

    public void LoadCurrentGalaxyStaticBeacons(int sectorID, int galaxyID)
    {
        // Reuses the current instance when the IDs match, or one cached by a cross-galaxy lookup;
        // otherwise it loads a new one without adding it to the cache.
        GalaxyStaticBeacons loadedGalaxyStaticBeacons = FindLoadedStaticBeacons(sectorID, galaxyID);

        if (loadedGalaxyStaticBeacons == null) {
            loadedGalaxyStaticBeacons = LoadGalaxyStaticBeaconsFromResource(sectorID, galaxyID);
        }

        CurrentSectorID = sectorID;
        CurrentGalaxyID = galaxyID;
        mCurrentGalaxyStaticBeacons = loadedGalaxyStaticBeacons;
    }

    private GalaxyStaticBeacons LoadGalaxyStaticBeaconsFromResource(int sectorID, int galaxyID)
    {
        GalaxyStaticBeacons galaxyStaticBeacons = new GalaxyStaticBeacons();
        galaxyStaticBeacons.SectorID = sectorID;
        galaxyStaticBeacons.GalaxyID = galaxyID;

        galaxyStaticBeacons.Reload();

        return galaxyStaticBeacons;
    }

    private GalaxyStaticBeacons FindLoadedStaticBeacons(int sectorID, int galaxyID)
    {
        // Before any load the current IDs are 0, so a request for sector 0, galaxy 0 returns the
        // current instance, which is still null.
        if (sectorID == CurrentSectorID && galaxyID == CurrentGalaxyID) {
            return mCurrentGalaxyStaticBeacons;
        } else {
            // Linear scan in which the first entry with matching IDs wins.
            int count = mLoadedGalaxyStaticBeacons.Count;

            for (int i = 0; i < count; i++) {
                GalaxyStaticBeacons loadedGalaxyStaticBeacons = mLoadedGalaxyStaticBeacons[i];
                if (loadedGalaxyStaticBeacons.SectorID == sectorID && loadedGalaxyStaticBeacons.GalaxyID == galaxyID) {
                    return loadedGalaxyStaticBeacons;
                }
            }

            return null;
        }
    }

    public bool TryGetStaticBeacon(string name, out Beacon beacon)
    {
        return mCurrentGalaxyStaticBeacons.TryGetStaticBeacon(name, out beacon);
    }

    public bool TryGetMappingNameByBeacon(Beacon beacon, out string name)
    {
        return mCurrentGalaxyStaticBeacons.TryGetMappingNameByBeacon(beacon, out name);
    }

    /// <summary>
    /// Get all static beacons
    /// </summary>
    /// <returns></returns>
    public string[] GetAllStaticBeaconKeys()
    {
        return mCurrentGalaxyStaticBeacons.GetAllStaticBeaconKeys();
    }

    /// <summary>
    /// Remove all static beacons.
    /// This will invalid all other beacons reference to their static beacon.
    /// </summary>
    public void RemoveAllStaticBeacons()
    {
        // Clears the name map of the current instance, which is also what a cross-galaxy lookup
        // gets for the current IDs.
        mCurrentGalaxyStaticBeacons.RemoveAllStaticBeacons();
    }

    public List<int> GetAllCellIDs()
    {
        return mCurrentGalaxyStaticBeacons.GetAllCellIDs();
    }

    public List<Beacon> GetAdditionalBeacons(int cellID)
    {
        return mCurrentGalaxyStaticBeacons.GetAdditionalBeacons(cellID);
    }

    /// <summary>
    /// Remove all beacon cell additional
    /// </summary>
    public bool RemoveAllCellAdditionalBeacons()
    {
        // Forwards to the current galaxy, which clears its cell map and always returns true.
        return mCurrentGalaxyStaticBeacons.RemoveAllCellAdditionalBeacons();
    }

    public void CountCurrentBeacon()
    {
        // Needed after any change to the beacon data so that the node count properties reflect it.
        mCurrentGalaxyStaticBeacons.CountCurrentBeacon();
    }

    public bool TryGetStaticBeaconFromOtherSectorGalaxy(int sectorID, int galaxyID, string name, out Beacon beacon)
    {
        // When the IDs equal the current ones, this reads the current galaxy's data; any galaxy
        // loaded here is cached for later calls.
        GalaxyStaticBeacons findResult = FindLoadedStaticBeacons(sectorID, galaxyID);
        if (findResult == null) {
            findResult = LoadGalaxyStaticBeaconsFromResource(sectorID, galaxyID);
            mLoadedGalaxyStaticBeacons.Add(findResult);
        }

        return findResult.TryGetStaticBeacon(name, out beacon);
    }

    public bool TryGetMappingNameByBeaconFromOtherSectorGalaxy(int sectorID, int galaxyID, Beacon beacon, out string name)
    {
        // Same lookup and caching as TryGetStaticBeaconFromOtherSectorGalaxy, followed by a
        // reverse search by beacon.
        GalaxyStaticBeacons findResult = FindLoadedStaticBeacons(sectorID, galaxyID);
        if (findResult == null) {
            findResult = LoadGalaxyStaticBeaconsFromResource(sectorID, galaxyID);
            mLoadedGalaxyStaticBeacons.Add(findResult);
        }

        return findResult.TryGetMappingNameByBeacon(beacon, out name);
    }

    public bool TryGetSectorAndGalaxyIDFromNameMappping(string nameMapping, out int sectorID, out int galaxyID)
    {
        // Loaded and rebuilt once, on first use, then kept for the singleton's lifetime.
        if (mCacheNameMapping == null) {
            string path = CacheNameMappingBeaconsDataScriptableObject.GetResourceDirectoryPath() + "CachedNameMappingBeacons";
            mCacheNameMapping = Resources.Load(path) as CacheNameMappingBeaconsDataScriptableObject;
            
            mCacheNameMapping.Rebuild();
            
        }

        return mCacheNameMapping.TryGetSectorIDAndGalaxyIDFromNameMapping(nameMapping, out sectorID, out galaxyID);
    }
}
