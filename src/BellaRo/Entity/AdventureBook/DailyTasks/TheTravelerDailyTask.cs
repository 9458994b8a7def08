/*
 * Tracks a daily task that counts distinct planets visited, each identified by sector, galaxy and
 * beacon. AddPlanetHaveBeenVisited records a location only if it is not already listed, and the
 * counter rises with each new one, so list and counter stay in step. The counter also tells
 * WriteData and RestoreData how many locations are saved. That is why ForceCompleted refills the
 * list with placeholder entries when it moves the counter ahead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BellaRo;
using BellaRo.Entity.AdventureBook.DailyTasks.InternalDataStructure;
using BellaRo.Entity.AdventureBook.Data;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public class TheTravelerDailyTask : BaseDailyTask
    {
        private byte mNumberOfPlanetsMustBeVisited;
        private byte mNumberOfPlanetsHaveBeenVisited;
        private List<EncapsulateBeaconLocation> mVisitedPlanets;

        public TheTravelerDailyTask()
        {
            mVisitedPlanets = new List<EncapsulateBeaconLocation>();
        }

        public TheTravelerDailyTask(DailyTaskTierMatrixTierInfo tierInfo)
            : this()
        {
            mNumberOfPlanetsHaveBeenVisited = 0;
            // The tier's requirement is cast to a byte, so only values from 0 to 255 are kept as
            // given.
            mNumberOfPlanetsMustBeVisited = (byte) tierInfo.Requirement;
            mReward = tierInfo.Reward;
        }


        public override AdventureBookDailyTaskTypeEnum TaskType
        {
            get { return AdventureBookDailyTaskTypeEnum.TheTraveler; }
        }

        public byte NumberOfPlanetsMustBeVisited
        {
            get { return mNumberOfPlanetsMustBeVisited; }
        }

        public byte NumberOfPlanetsHaveBeenVisited
        {
            get { return mNumberOfPlanetsHaveBeenVisited; }
        }

        /// <summary>
        /// Percent of the required planets visited: 3 of 5 gives 60.
        /// </summary>
        public override float GetProgressInPercent()
        {
            return (float) mNumberOfPlanetsHaveBeenVisited/(float) mNumberOfPlanetsMustBeVisited*100.0f;
        }

        /// <summary>
        /// Return true if the task is valid, means there is a chance that it's get completed today
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            return true;
        }

        public override bool IsCompleted()
        {
            return mNumberOfPlanetsHaveBeenVisited >= mNumberOfPlanetsMustBeVisited;
        }

        public override void ForceCompleted()
        {
            if (!IsCompleted())
            {
                mNumberOfPlanetsHaveBeenVisited = mNumberOfPlanetsMustBeVisited;
                // The list is rebuilt to exactly the new counter so that WriteData, which writes
                // one location per counted visit, has an entry for each.
                mVisitedPlanets.Clear();

                for (int i = 0; i < mNumberOfPlanetsHaveBeenVisited; i++)
                {
                    // Save pseudo fake data 
                    mVisitedPlanets.Add(new EncapsulateBeaconLocation(1, 1, Beacon.Empty));
                }
            }
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
        }

        internal override void WriteData(BinaryWriter writer)
        {
            // Writes base data, visited count, required count, then one location per counted
            // visit; RestoreData reads the count first and uses it to know how many locations
            // follow.
            base.WriteData(writer);
            writer.Write(mNumberOfPlanetsHaveBeenVisited);
            writer.Write(mNumberOfPlanetsMustBeVisited);

            // Save all visited planets
            for (int i = 0; i < mNumberOfPlanetsHaveBeenVisited; i++)
            {
                mVisitedPlanets[i].WriteData(writer);
            }
        }

        internal override void RestoreData(BinaryReader reader, int version)
        {
            base.RestoreData(reader, version);

            mNumberOfPlanetsHaveBeenVisited = reader.ReadByte();
            mNumberOfPlanetsMustBeVisited = reader.ReadByte();


            // Restore all visited planets
            mVisitedPlanets.Clear();
            // One location is read per counted visit, matching what WriteData wrote; the list was
            // cleared just above so that earlier entries do not linger.
            for (int i = 0; i < mNumberOfPlanetsHaveBeenVisited; i++)
            {
                EncapsulateBeaconLocation target;
                target = new EncapsulateBeaconLocation();
                target.RestoreData(reader, version);
                mVisitedPlanets.Add(target);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the same sector, galaxy and beacon is already
        /// recorded; otherwise it adds the location, raises the counter (stopping at 255) and
        /// returns true. Visiting sector 2, galaxy 4, same beacon twice counts once.
        /// </summary>
        public bool AddPlanetHaveBeenVisited(int sector, int galaxy, Beacon beacon)
        {
            for (int i = 0; i < mVisitedPlanets.Count; i++)
            {
                if (mVisitedPlanets[i].Sector == sector)
                {
                    if (mVisitedPlanets[i].Galaxy == galaxy)
                    {
                        if (mVisitedPlanets[i].Beacon == beacon)
                        {
                            return false;
                        }
                    }
                }
            }

            var location = new EncapsulateBeaconLocation(sector, galaxy, beacon);
            mVisitedPlanets.Add(location);

            int oldNumberOfPlanetsHaveBeenVisited = mNumberOfPlanetsHaveBeenVisited;

            if (mNumberOfPlanetsHaveBeenVisited < Byte.MaxValue)
            {
                this.mNumberOfPlanetsHaveBeenVisited += 1;
            }

            Debug.Log(string.Format("Increase number of visited planets from {0} to {1}", 
                oldNumberOfPlanetsHaveBeenVisited, mNumberOfPlanetsHaveBeenVisited));

            return true;
        }
    }
}
