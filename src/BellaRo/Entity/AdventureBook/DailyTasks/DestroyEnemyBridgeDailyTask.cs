/*
 * Daily task that counts reported actions against a byte requirement; it is always valid, and a
 * failed flag from the base class blocks completion. IncreaseNumberOfActionDone raises the done
 * count, which stops at 255. Save data is the base task's reward and flags followed by the done
 * and required bytes.
 */
using System;
using System.IO;

namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public class DestroyEnemyBridgeDailyTask : BaseDailyTask
    {
        private byte mNumberOfActionRequire;
        private byte mNumberOfActionDone;

        /// <summary>
        /// The requirement starts at 0 and the reward is empty. CreateDailyTaskByType uses this
        /// form, and RestoreData overwrites both counts.
        /// </summary>
        public DestroyEnemyBridgeDailyTask()
        {
            mNumberOfActionDone = 0;
            mNumberOfActionRequire = 0;
            mReward = new AdventureBookReward();
        }

        /// <summary>
        /// tierInfo.Reward is stored as is, so the task shares that reward object with the tier
        /// info; the reward created by this() is discarded.
        /// </summary>
        public DestroyEnemyBridgeDailyTask(Data.DailyTaskTierMatrixTierInfo tierInfo)
            : this()
        {
            mNumberOfActionDone = 0;
            mNumberOfActionRequire = (byte)tierInfo.Requirement;
            mReward = tierInfo.Reward;
        }

        /// <summary>
        /// In the default unchecked context (byte) keeps only the low 8 bits; for example, 260
        /// becomes 4. The reward is copied field by field, and a null reward keeps the default one.
        /// </summary>
        public DestroyEnemyBridgeDailyTask(int requirement, AdventureBookReward reward)
        {
            mNumberOfActionDone = 0;
            mNumberOfActionRequire = (byte)requirement;
            mReward = new AdventureBookReward();
            mReward.CopyFrom(reward);
        }

        #region Properties
        public override AdventureBookDailyTaskTypeEnum TaskType
        {
            get
            {
                return AdventureBookDailyTaskTypeEnum.DestroyEnemyBridge;
            }
        }

        public byte NumberOfActionRequired
        {
            get
            {
                return mNumberOfActionRequire;
            }
        }

        public byte NumberOfActionDone
        {
            get
            {
                return mNumberOfActionDone;
            }
        }
        #endregion

        #region Overriding methods
        /// <summary>
        /// For example, 2 done of 4 required gives 2 / 4 * 100 = 50.
        /// </summary>
        public override float GetProgressInPercent()
        {
            return ((float)mNumberOfActionDone / (float)mNumberOfActionRequire) * 100f;
        }

        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Failure wins over the count: a failed task stays incomplete even with all actions done.
        /// </summary>
        public override bool IsCompleted()
        {
            if (IsTaskFail())
            {
                return false;
            }
            return mNumberOfActionDone >= mNumberOfActionRequire;
        }

        /// <summary>
        /// On a failed task the count is still raised to the requirement, but the failed flag keeps
        /// IsCompleted false.
        /// </summary>
        public override void ForceCompleted()
        {
            if (!IsCompleted())
            {
                mNumberOfActionDone = mNumberOfActionRequire;
            }
        }
        #endregion

        #region Custom methods
        /// <summary>
        /// Resets only the count; the reward and the claimed and failed flags stay as they are.
        /// </summary>
        public void Reset()
        {
            mNumberOfActionDone = 0;
        }
        #endregion

        #region Data IO operration methods
        internal override void WriteData(BinaryWriter writer)
        {
            base.WriteData(writer);

            // The order must match RestoreData: done count, then required count, after the base
            // data.
            writer.Write(mNumberOfActionDone);
            writer.Write(mNumberOfActionRequire);
        }

        internal override void RestoreData(BinaryReader reader, int version)
        {
            base.RestoreData(reader, version);

            mNumberOfActionDone = reader.ReadByte();
            mNumberOfActionRequire = reader.ReadByte();
        }
        #endregion

        #region Interactive methods
        public void IncreaseNumberOfActionDone()
        {
            int old = mNumberOfActionDone;
            // The guard keeps the byte at 255 instead of wrapping to 0; the old value is logged
            // next to the new one.
            if (mNumberOfActionDone < byte.MaxValue)
            {
                mNumberOfActionDone++;
            }
            UnityEngine.Debug.Log(string.Format("Increase number of Action done from {0} to {1}", old, mNumberOfActionDone));
        }
        #endregion
    }
}
