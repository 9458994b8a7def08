/*
 * Tracks progress toward an ancient location. The location's planets, built from
 * AncientLocationData by CreateFromAncientLocationData, are the target set, and MarkAsDiscovered
 * adds each newly found planet to DiscoveredPlanets while raising a separate counter. Progress and
 * completion compare that counter with the planet count, and the Set methods can move the counter
 * without touching the list. WriteData saves the claim flag and the discovered planets as sector,
 * galaxy and beacon records, and RestoreData reads them back in the same order. Claim marks the
 * entry claimed and saves the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BellaRo.Entity.AdventureBook.Data;
using UnityEngine;
namespace BellaRo.Entity.AdventureBook
{
    /// <summary>
    /// One planet of a location, identified by sector, galaxy and beacon; all three together are
    /// what HasLocationInPlanet and HasAlreadyDiscovered match on.
    /// </summary>
    [Serializable]
    public class AncientLocationPlanet
    {
        [SerializeField]
        public int SectorID;

        [SerializeField]
        public int GalaxyID;

        [SerializeField]
        public Beacon PlanetBeacon;

        #region Data IO operation.
        /// <summary>
        /// Writes SectorID, GalaxyID and then the beacon's own data; RestoreData must read them in
        /// this same order.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(SectorID);
            writer.Write(GalaxyID);
            PlanetBeacon.WriteData(writer);
        }

        /// <summary>
        /// Reads fields in the order WriteData wrote them and passes the version on to the beacon.
        /// </summary>
        public void RestoreData(BinaryReader reader, int version)
        {
            SectorID = reader.ReadInt32();
            GalaxyID = reader.ReadInt32();
            PlanetBeacon.RestoreData(reader, version);
        }
        #endregion
    }

    /// <summary>
    /// Any planet that has Ancient Loacation in it must have this entry to keep its progress.
    /// </summary>
    public class AncientLocation : IAdventureBookEntry
    {
        public string Key;
        public string ThumbnailSpriteName;
        public string Name;
        public string Sector;
        public AdventureBookReward Reward;

        public String QuestName;

        /// <summary>
        /// Count of discovered planets used for progress. It matches DiscoveredPlanets.Count after
        /// MarkAsDiscovered and RestoreData, but SetDiscoveredPlanet and SetDiscoveredPlanetsToMax
        /// change it alone.
        /// </summary>
        public int mNumberOfDisconveredPlanet;
        public List<AncientLocationPlanet> Planets;

        public List<AncientLocationPlanet> DiscoveredPlanets;

        /// <summary>
        /// Set by Claim, cleared by ResetClaim, and saved as the first value in WriteData.
        /// </summary>
        private bool mWasClaimed;

        #region Constructors
        public AncientLocation() : base()
        {
            Reward = new AdventureBookReward();
            Planets = new List<AncientLocationPlanet>();
            DiscoveredPlanets = new List<AncientLocationPlanet>();

            mNumberOfDisconveredPlanet = DiscoveredPlanets.Count;
            mWasClaimed = false;
        }

        public AncientLocation(string key, string name, string questName)
            : this()
        {
            Key = key;
            Name = name;
            QuestName = questName;
        }
        #endregion

        #region Properties
        public int NumberOfDiscoveredPlanet
        {
            get
            {
                return mNumberOfDisconveredPlanet;
            }
        }

        public int NumberOfTotalPlanet
        {
            get
            {
                return Planets.Count;
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Copies the static data into a fresh entry: the reward is copied field by field, and each
        /// planet gets a new record with a beacon built by Beacon.CreateFromBeaconData. Discovery
        /// and claim state start empty. If LocationPlanets is null, Planets stays the empty list
        /// from the constructor.
        /// </summary>
        public static AncientLocation CreateFromAncientLocationData(AncientLocationData data)
        {
            string aKey = data.Key;
            string aName = data.Name;
            string aQuestName = data.QuestName;

            AncientLocation e = new AncientLocation(aKey, aName, aQuestName);
            e.Sector = data.Sector;
            e.ThumbnailSpriteName = data.ThumbnailSpriteName;

            if (data.Reward != null)
            {
                e.Reward.CopyFrom(data.Reward);
            }

            if (data.LocationPlanets != null)
            {
                e.Planets = new List<AncientLocationPlanet>();
                for (int k = 0; k < data.LocationPlanets.Count; k++)
                {
                    AncientLocationPlanet p = new AncientLocationPlanet();
                    p.SectorID = data.LocationPlanets[k].SectorID;
                    p.GalaxyID = data.LocationPlanets[k].GalaxyID;
                    p.PlanetBeacon = Beacon.CreateFromBeaconData(data.LocationPlanets[k].PlanetBeacon);

                    e.Planets.Add(p);
                }
            }

            return e;
        }
        #endregion

        #region Methods

        /// <summary>
        /// With no planets it reports 100 percent. Otherwise, for example, 2 discovered of 5 gives
        /// 2 / 5 * 100 = 40.
        /// </summary>
        public float GetProgressInPercent()
        {
            if (NumberOfTotalPlanet == 0)
                return 100f;

            return ((float)NumberOfDiscoveredPlanet / (float)NumberOfTotalPlanet) * 100f;
        }

        /// <summary>
        /// Because of &gt;=, an entry with no planets counts as completed straight away, and a
        /// counter past the total also counts as completed.
        /// </summary>
        public bool IsCompleted()
        {
            return NumberOfDiscoveredPlanet >= NumberOfTotalPlanet;
        }

        /// <summary>
        /// Clears discovery progress only; the claim flag is left as it is until ResetClaim.
        /// </summary>
        public void Reset()
        {
            DiscoveredPlanets.Clear();
            mNumberOfDisconveredPlanet = 0;
        }
        #endregion

        #region Data IO
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(mWasClaimed);

            // SetDiscoveredPlanet or SetDiscoveredPlanetsToMax can move the counter past
            // DiscoveredPlanets.Count; only the planets in the list can be written.
            int count = Math.Min(mNumberOfDisconveredPlanet, DiscoveredPlanets.Count);
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                DiscoveredPlanets[i].WriteData(writer);
            }
        }

        /// <summary>
        /// Reads the claim flag, then the count, then that many planet records; a count of zero or
        /// below leaves the list empty.
        /// </summary>
        public void RestoreData(BinaryReader reader, int version)
        {
            mWasClaimed = reader.ReadBoolean();

            DiscoveredPlanets.Clear();
            mNumberOfDisconveredPlanet = reader.ReadInt32();

            if (mNumberOfDisconveredPlanet > 0)
            {
                for (int i = 0; i < mNumberOfDisconveredPlanet; i++)
                {
                    AncientLocationPlanet p = new AncientLocationPlanet();
                    p.RestoreData(reader, version);
                    DiscoveredPlanets.Add(p);
                }
            }
        }
        #endregion

        #region Map interactive methods.
        /// <summary>
        /// Searches the location's target planets. All three parts must match, with the beacon
        /// compared by Beacon's == operator.
        /// </summary>
        public bool HasLocationInPlanet(int sectorID, int galaxyID, Beacon beacon)
        {
            for (int i = 0; i < Planets.Count; i++)
            {
                if (Planets[i].SectorID == sectorID
                    && Planets[i].GalaxyID == galaxyID
                    && Planets[i].PlanetBeacon == beacon)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for a planet already in DiscoveredPlanets, so repeated calls for one
        /// planet raise the counter only once. Only DiscoveredPlanets is searched here.
        /// </summary>
        public bool MarkAsDiscovered(int sectorID, int galaxyID, Beacon beacon)
        {
            if (HasAlreadyDiscovered(sectorID, galaxyID, beacon))
            {
                return false;
            }

            // Add to DiscoveredPlanets. Increase one step!
            AncientLocationPlanet newPlanet = new AncientLocationPlanet();
            newPlanet.SectorID = sectorID;
            newPlanet.GalaxyID = galaxyID;
            newPlanet.PlanetBeacon = beacon;

            DiscoveredPlanets.Add(newPlanet);
            mNumberOfDisconveredPlanet++;

            return true;
        }

        public bool HasAlreadyDiscovered(int sectorID, int galaxyID, Beacon beacon)
        {
            for (int i = 0; i < DiscoveredPlanets.Count; i++)
            {
                if (DiscoveredPlanets[i].SectorID == sectorID
                    && DiscoveredPlanets[i].GalaxyID == galaxyID
                    && DiscoveredPlanets[i].PlanetBeacon == beacon)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Clamps to the planet count: with 5 planets, 7 gives 5 and 3 gives 3. Values below the
        /// total, negative ones included, are stored as given, and DiscoveredPlanets is not
        /// changed.
        /// </summary>
        public void SetDiscoveredPlanet(int setTo)
        {
            if (setTo >= NumberOfTotalPlanet)
            {
                mNumberOfDisconveredPlanet = NumberOfTotalPlanet;
            }
            else
            {
                mNumberOfDisconveredPlanet = setTo;
            }
        }

        public void SetDiscoveredPlanetsToMax()
        {
            mNumberOfDisconveredPlanet = NumberOfTotalPlanet;
        }
        #endregion

        #region IBookEntry interface iplementation
        public bool WasClaimed()
        {
            return mWasClaimed;
        }

        public void ResetClaim()
        {
            mWasClaimed = false;
        }

        /// <summary>
        /// Just mark as claimed, you have to implement this method to giving reward to the player and save data
        /// when it is completed.
        /// </summary>
        public void Claim()
        {
            // Claiming an incomplete entry only logs a warning. The flag is still set, and the
            // game is saved through Game.Current.SaveData.
            if (!IsCompleted())
            {
                UnityEngine.Debug.LogWarning("Request to claim Ancient location, while it still not complete.");
            }

            mWasClaimed = true;

            Game.Current.SaveData();
        }
        #endregion
    }
}
