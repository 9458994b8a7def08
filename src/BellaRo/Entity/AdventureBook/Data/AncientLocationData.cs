/*
 * Defines editable data for an ancient-location entry: display fields, a reward, a planet count
 * and a list of planets, each given by sector, galaxy and beacon. The entry class finds, adds and
 * removes planets by matching all three parts. Clone builds a separate copy with its own planet
 * objects. A ScriptableObject holds the list of entries and is loaded by path from a Resources
 * folder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BellaRo.Universe.Data;

namespace BellaRo.Entity.AdventureBook.Data
{
    [System.Serializable]
    public class AncientLocationPlanetData
    {
        [SerializeField]
        public int SectorID = 0;
        [SerializeField]
        public int GalaxyID = 0;
        [SerializeField]
        public BeaconData PlanetBeacon;
    }

    [System.Serializable]
    public class AncientLocationData
    {
        public string Key;
        public string ThumbnailSpriteName;
        public string Name;
        public string Sector;
        public AdventureBookReward Reward;
        public string QuestName;
        public int NumberOfTotalPlanet;

        public List<AncientLocationPlanetData> LocationPlanets;

        public AncientLocationData()
        {
            // Each new entry gets a short key from the first five characters of a new GUID, so
            // keys are random, not ordered.
            this.Key = System.Guid.NewGuid().ToString().Substring(0, 5);
            this.LocationPlanets = new List<AncientLocationPlanetData>();
            this.Reward = new AdventureBookReward();
            this.Name = "Untitle";
        }

        public AncientLocationData Clone()
        {
            // Clone goes through the constructor and never copies Key, so the copy receives its
            // own new key.
            AncientLocationData clone = new AncientLocationData();
            clone.ThumbnailSpriteName = ThumbnailSpriteName;
            clone.Name = this.Name;
            clone.Sector = this.Sector;
            clone.ThumbnailSpriteName = this.ThumbnailSpriteName;
            // Without a source reward, the clone keeps the empty reward its constructor made.
            if (this.Reward != null)
            {
                clone.Reward.CopyFrom(this.Reward);
            }
            clone.QuestName = this.QuestName;
            clone.NumberOfTotalPlanet = this.NumberOfTotalPlanet;

            // clone location
            if (this.LocationPlanets != null)
            {
                // Each planet gets a new object with the same sector, galaxy and beacon, so
                // changing a cloned planet's sector or galaxy leaves the source alone; if the
                // source list is null, the clone keeps its empty list.
                clone.LocationPlanets = new List<AncientLocationPlanetData>();
                for (int i = 0; i < this.LocationPlanets.Count; i++)
                {
                    clone.LocationPlanets.Add(new AncientLocationPlanetData());
                    clone.LocationPlanets[i].SectorID = LocationPlanets[i].SectorID;
                    clone.LocationPlanets[i].GalaxyID = LocationPlanets[i].GalaxyID;
                    clone.LocationPlanets[i].PlanetBeacon = LocationPlanets[i].PlanetBeacon;
                }
            }

            return clone;
        }

        /// <summary>
        /// True when any planet matches the given sector, galaxy and beacon together; an empty list
        /// gives false.
        /// </summary>
        public bool HasLocationInPlanet(AncientLocationPlanetData locationPlanetData)
        {
            var targetSector = locationPlanetData.SectorID;
            var targetGalaxy = locationPlanetData.GalaxyID;
            var targetBeacon = locationPlanetData.PlanetBeacon;

            for (int i = 0; i < LocationPlanets.Count; i++)
            {
                if (LocationPlanets[i].SectorID == targetSector)
                {
                    if (LocationPlanets[i].GalaxyID == targetGalaxy)
                    {
                        if (LocationPlanets[i].PlanetBeacon == targetBeacon)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool AddLocationPlanet(AncientLocationPlanetData locationPlanetData)
        {
            // No duplicate check is made here, so the same planet can be added twice; the method
            // always returns true.
            this.LocationPlanets.Add(locationPlanetData);
            return true;
        }

        /// <summary>
        /// Removes only the first planet matching all three parts and returns true, or returns
        /// false when none matches.
        /// </summary>
        public bool RemoveLocationPlanet(AncientLocationPlanetData locationPlanetData)
        {
            var targetSector = locationPlanetData.SectorID;
            var targetGalaxy = locationPlanetData.GalaxyID;
            var targetBeacon = locationPlanetData.PlanetBeacon;

            for (int i = 0; i < LocationPlanets.Count; i++)
            {
                if (LocationPlanets[i].SectorID == targetSector)
                {
                    if (LocationPlanets[i].GalaxyID == targetGalaxy)
                    {
                        if (LocationPlanets[i].PlanetBeacon == targetBeacon)
                        {
                            this.LocationPlanets.RemoveAt(i);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool RemoveAllLocationPlanets()
        {
            LocationPlanets.Clear();
            return true;
        }
    }

    public class AncientLocationScriptableObject : ScriptableObject
    {
        public List<AncientLocationData> Locations;

        public AncientLocationScriptableObject()
        {
            Locations = new List<AncientLocationData>();
        }

        #region Helper methods

        public static string GetResourcePath()
        {
            return "AdventureBook/AncientLocation";
        }

        /// <summary>
        /// Load the config file in Resources directory
        /// </summary>
        /// <returns></returns>
        public static AncientLocationScriptableObject LoadFromResouresFolder()
        {
            // Resources.Load returns null when nothing is at the path, and the cast gives null
            // when the asset is of another type.
            var path = AncientLocationScriptableObject.GetResourcePath();
            return Resources.Load(path) as AncientLocationScriptableObject;
        }

        #endregion
    }
}
