/*
 * Daily task that counts arena wins against a required number and fails for good once
 * PlayHasLoseTheBattle is called. It is valid only while ArenaManager reports an arena round
 * available. IncreaseNumberOfWin raises the win count up to 255. The won and required counts are
 * saved as bytes after the base task's data.
 */
using System.IO;

namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public class ArenaWinDailyTask : BaseDailyTask
    {
        private byte mNumberOfArenaMustBeWon;
        private byte mNumberOfArenaHaveBeenWon;

        /// <summary>
        /// The requirement is truncated to a byte. A null reward leaves the default reward, because
        /// CopyFrom returns early on null.
        /// </summary>
        public ArenaWinDailyTask(int requirement, AdventureBookReward reward)
        {
            mNumberOfArenaHaveBeenWon = 0;
            mNumberOfArenaMustBeWon = (byte)requirement;
            mReward = new AdventureBookReward();
            mReward.CopyFrom(reward);
        }
        #region Properties
        public override AdventureBookDailyTaskTypeEnum TaskType
        {
            get
            {
                return AdventureBookDailyTaskTypeEnum.ArenaWin;
            }
        }

        public byte NumberOfArenaMustBeWon
        {
            get
            {
                return mNumberOfArenaMustBeWon;
            }
        }

        public byte NumberOfArenaHaveBeenWon
        {
            get
            {
                return mNumberOfArenaHaveBeenWon;
            }
        }
        #endregion

        #region Overriding methods
        public override float GetProgressInPercent()
        {
            return ((float)mNumberOfArenaHaveBeenWon / (float)mNumberOfArenaMustBeWon) * 100f;
        }

        public override bool IsValid()
        {
            return ArenaManager.Instance.IsArenaRoundAvailableNow();
        }

        public override bool IsCompleted()
        {
            // A failed task is never complete, whatever the win count.
            if (IsTaskFail())
            {
                return false;
            }
            return mNumberOfArenaHaveBeenWon >= mNumberOfArenaMustBeWon;
        }

        /// <summary>
        /// On a failed task this still raises the win count to the requirement. IsCompleted keeps
        /// returning false, though, because the failed flag stays set.
        /// </summary>
        public override void ForceCompleted()
        {
            if (!IsCompleted())
            {
                mNumberOfArenaHaveBeenWon = mNumberOfArenaMustBeWon;
            }
        }
        #endregion

        #region Custom methods
        /// <summary>
        /// Clears the win count only; the failed and claimed flags kept by the base class stay as
        /// they are.
        /// </summary>
        public void Reset()
        {
            mNumberOfArenaHaveBeenWon = 0;
        }
        #endregion

        #region Data IO operration methods
        internal override void WriteData(BinaryWriter writer)
        {
            base.WriteData(writer);

            writer.Write(mNumberOfArenaHaveBeenWon);
            writer.Write(mNumberOfArenaMustBeWon);

        }

        internal override void RestoreData(BinaryReader reader, int version)
        {
            base.RestoreData(reader, version);

            mNumberOfArenaHaveBeenWon = reader.ReadByte();
            mNumberOfArenaMustBeWon = reader.ReadByte();
            
        }
        #endregion

        #region Interactive methods
        public void IncreaseNumberOfWin()
        {
            int old = mNumberOfArenaHaveBeenWon;
            // Capped at byte.MaxValue so the count cannot wrap to 0; the int copy lets the log
            // show the value before the change.
            if (mNumberOfArenaHaveBeenWon < byte.MaxValue)
            {
                mNumberOfArenaHaveBeenWon++;
            }
            UnityEngine.Debug.Log(string.Format("Increase number of visited Area Battle from {0} to {1}", old, mNumberOfArenaHaveBeenWon));
        }

        /// <summary>
        /// Sets the base class failed flag, which makes IsCompleted return false from then on.
        /// </summary>
        public void PlayHasLoseTheBattle()
        {
            UnityEngine.Debug.Log("Arena Win Daily Task is failed.");
            TaskIsFail();
        }
        #endregion
    }
}
