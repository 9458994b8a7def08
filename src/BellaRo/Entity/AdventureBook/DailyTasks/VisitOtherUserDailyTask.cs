/*
 * Counts visits to other users toward a required number, reports progress and completion from
 * those two byte counters, and saves them after the base task's data.
 */
using System;
using BellaRo;
using UnityEngine;
using System.IO;

namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public class VisitOtherUserDailyTask : BaseDailyTask
    {
        private byte mNumberOfUsersMustBeVisited;
        private byte mNumberOfUserHaveBeenVisited;

        public VisitOtherUserDailyTask(int requirement, AdventureBookReward reward)
        {
            this.mNumberOfUserHaveBeenVisited = 0;
            // The requirement is cast to a byte, so only values from 0 to 255 are kept as given.
            this.mNumberOfUsersMustBeVisited = (byte)requirement;
            this.mReward = new AdventureBookReward();
            this.mReward.CopyFrom(reward);

        }

        public override AdventureBookDailyTaskTypeEnum TaskType
        {
            get
            {
                return AdventureBookDailyTaskTypeEnum.VisitOther;
            }
        }

        public byte NumberOfUsersMustBeVisited
        {
            get { return mNumberOfUsersMustBeVisited; }
        }

        public byte NumberOfUserHaveBeenVisited
        {
            get { return mNumberOfUserHaveBeenVisited; }
        }

        /// <summary>
        /// Return the progress in the task as a percent completed
        /// </summary>
        /// <returns></returns>
        public override float GetProgressInPercent()
        {
            // For example, 2 visits of a required 4 gives 50.
            return (float)mNumberOfUserHaveBeenVisited / (float)mNumberOfUsersMustBeVisited * 100.0f;
        }

        /// <summary>
        /// Clears only the visit counter; the requirement stays.
        /// </summary>
        public void Reset()
        {
            mNumberOfUserHaveBeenVisited = 0;
        }

        /// <summary>
        /// Return true if the task is valid, means there is a chance that it's get completed today
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Return true if there are enough user have been visited as requirement
        /// </summary>
        /// <returns></returns>
        public override bool IsCompleted()
        {
            return mNumberOfUserHaveBeenVisited >= mNumberOfUsersMustBeVisited;
        }

        public override void ForceCompleted()
        {
            // Setting the counter equal to the requirement is the smallest value IsCompleted
            // accepts.
            if (!IsCompleted())
            {
                this.mNumberOfUserHaveBeenVisited = this.mNumberOfUsersMustBeVisited;
            }
        }

        internal override void WriteData(System.IO.BinaryWriter writer)
        {
            // Order is base data, visited count, then required count; RestoreData reads them back
            // in that same order.
            base.WriteData(writer);
            writer.Write(this.mNumberOfUserHaveBeenVisited);
            writer.Write(this.mNumberOfUsersMustBeVisited);

        }

        internal override void RestoreData(System.IO.BinaryReader reader, int version)
        {
            base.RestoreData(reader, version);

            mNumberOfUserHaveBeenVisited = reader.ReadByte();
            mNumberOfUsersMustBeVisited = reader.ReadByte();

        }

        /// <summary>
        /// Adds one visit, stopping at 255 so the byte counter never wraps to zero; visits beyond
        /// the requirement still count.
        /// </summary>
        public void IncreaseNumberOfVisitedUsers()
        {
            int oldNumVisitedUsers = mNumberOfUserHaveBeenVisited;

            if (mNumberOfUserHaveBeenVisited < Byte.MaxValue)
            {
                this.mNumberOfUserHaveBeenVisited += 1;
            }

            Debug.Log(string.Format("Increase number of visited user from {0} to {1}", oldNumVisitedUsers,
                mNumberOfUserHaveBeenVisited));
        }
    }
}
