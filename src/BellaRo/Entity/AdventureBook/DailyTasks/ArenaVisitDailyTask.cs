/*
 * Daily task that counts arena visits against a required number, both held as bytes. It is valid
 * only while ArenaManager reports an arena round available. IncreaseNumberOfVisit raises the count
 * up to 255, and progress, completion and ForceCompleted compare the count with the requirement.
 * The two counts are saved after the base task's reward and flags.
 */
using System.IO;

namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public class ArenaVisitDailyTask : BaseDailyTask
    {
        private byte mNumberOfArenaMustBeVisited;
        private byte mNumberOfArenaHaveBeenVisited;

        /// <summary>
        /// The requirement is cast to byte, so in the default unchecked context values above 255
        /// wrap; for example, 300 becomes 44. A null reward leaves a default reward, since CopyFrom
        /// returns early on null.
        /// </summary>
        public ArenaVisitDailyTask(int requirement, AdventureBookReward reward)
        {
            mNumberOfArenaHaveBeenVisited = 0;
            mNumberOfArenaMustBeVisited = (byte)requirement;

            mReward = new AdventureBookReward();
            mReward.CopyFrom(reward);
        }

        #region Properties
        public override AdventureBookDailyTaskTypeEnum TaskType
        {
            get
            {
                return AdventureBookDailyTaskTypeEnum.ArenaVisit;
            }
        }

        public byte NumberOfArenaMustBeVisited
        {
            get
            {
                return mNumberOfArenaMustBeVisited;
            }
        }

        public byte NumberOfArenaHaveBeenVisited
        {
            get
            {
                return mNumberOfArenaHaveBeenVisited;
            }
        }
        #endregion

        #region Overriding methods
        /// <summary>
        /// For example, 1 visit of 3 required gives 1 / 3 * 100, about 33.3.
        /// </summary>
        public override float GetProgressInPercent()
        {
            return ((float)mNumberOfArenaHaveBeenVisited / mNumberOfArenaMustBeVisited) * 100f;
        }

        public override bool IsValid()
        {
            return ArenaManager.Instance.IsArenaRoundAvailableNow();
        }

        /// <summary>
        /// Unlike ArenaWinDailyTask, this does not check the failed flag kept by the base class.
        /// </summary>
        public override bool IsCompleted()
        {
            return mNumberOfArenaHaveBeenVisited >= mNumberOfArenaMustBeVisited;
        }

        public override void ForceCompleted()
        {
            if (!IsCompleted())
            {
                mNumberOfArenaHaveBeenVisited = mNumberOfArenaMustBeVisited;
            }
        }
        #endregion

        #region Custom methods
        public void Reset()
        {
            mNumberOfArenaHaveBeenVisited = 0;
        }
        #endregion

        #region Data IO operration methods
        internal override void WriteData(BinaryWriter writer)
        {
            base.WriteData(writer);

            // Order is the visited count, then the required count; RestoreData reads them back in
            // the same order after the base data.
            writer.Write(mNumberOfArenaHaveBeenVisited);
            writer.Write(mNumberOfArenaMustBeVisited);
        }

        internal override void RestoreData(BinaryReader reader, int version)
        {
            base.RestoreData(reader, version);

            mNumberOfArenaHaveBeenVisited = reader.ReadByte();
            mNumberOfArenaMustBeVisited = reader.ReadByte();
        }
        #endregion

        #region Interactive methods
        public void IncreaseNumberOfVisit()
        {
            int old = mNumberOfArenaHaveBeenVisited;
            // Stops at byte.MaxValue so the counter cannot wrap to 0.
            if (mNumberOfArenaHaveBeenVisited < byte.MaxValue)
            {
                mNumberOfArenaHaveBeenVisited++;
            }
            UnityEngine.Debug.Log(string.Format("Increase number of visited Area Battle from {0} to {1}", old, mNumberOfArenaHaveBeenVisited));
        }
        #endregion
    }
}
