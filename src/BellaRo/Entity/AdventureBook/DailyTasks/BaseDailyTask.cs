/*
 * Base for all daily tasks. It holds the reward, the claimed flag and the failed flag, and gives
 * default answers (no progress, not valid, not complete) that each task type overrides. Subclasses
 * write these shared fields first through base.WriteData and read them through base.RestoreData
 * before their own counters. Static helpers map each task type to a fixed byte code and back, and
 * CreateDailyTaskByType builds a task of a given type with default requirements. Time left comes
 * from AdventureBookManager and is the same for every task unless a subclass overrides
 * GetTimeLeft.
 */
using System;
using System.IO;

namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public abstract class BaseDailyTask : IAdventureBookEntry
    {
        /// <summary>
        /// Protected so each subclass constructor can set it. It may be null, which WriteData
        /// records with a false flag.
        /// </summary>
        protected AdventureBookReward mReward;
        private bool mIsClaimed;
        /// <summary>
        /// Set by TaskIsFail; in this class only RestoreData can clear it, by reading a saved
        /// false. Subclasses such as ArenaWinDailyTask check it in IsCompleted.
        /// </summary>
        private bool mIsTaskFail;

        #region Constructors
        protected BaseDailyTask() : base() { }
        #endregion

        #region Properties
        /// <summary>
        /// The base type returns Unidentified, which TaskTypeToByte maps to 0.
        /// </summary>
        public virtual AdventureBookDailyTaskTypeEnum TaskType
        {
            get
            {
                return AdventureBookDailyTaskTypeEnum.Unidentified;
            }
        }
        #endregion

        #region Overriding methods
        /// <summary>
        /// Default of 0; the counting subclasses return done / required * 100.
        /// </summary>
        public virtual float GetProgressInPercent()
        {
            return 0f;
        }

        /// <summary>
        /// Defaults to false, so a task type that does not override this is treated as not valid.
        /// </summary>
        public virtual bool IsValid()
        {
            return false;
        }

        public virtual bool IsCompleted()
        {
            return false;
        }

        /// <summary>
        /// Only reports the flag; whether failure blocks completion is up to each subclass's
        /// IsCompleted.
        /// </summary>
        public virtual bool IsTaskFail()
        {
            return mIsTaskFail;
        }

        /// <summary>
        /// Does nothing here, so a type without an override cannot be forced complete.
        /// </summary>
        public virtual void ForceCompleted()
        {
        }

        public bool WasClaimed()
        {
            return mIsClaimed;
        }

        /// <summary>
        /// Empty hook that receives elapsed time; it does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void Update(float deltaTime) { }

        /// <summary>
        /// Delegates to AdventureBookManager, so tasks share one common countdown unless a subclass
        /// overrides this.
        /// </summary>
        public virtual TimeSpan GetTimeLeft()
        {
            return AdventureBookManager.Instance.DailyTask_GetCommonTimeLeft();
        }

        /// <summary>
        /// Returns the held object rather than a copy, so changes made by a caller show in the
        /// task.
        /// </summary>
        public virtual AdventureBookReward Reward
        {
            get
            {
                return mReward;
            }
        }
        #endregion

        #region Data IO operration methods
        /// <summary>
        /// Method for save data.
        /// </summary>
        internal virtual void WriteData(BinaryWriter writer)
        {
            // Layout: a bool saying whether a reward follows, then the reward itself (type,
            // amount, name), then the claimed and failed flags. Subclass data comes after this.
            if (mReward == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                mReward.WriteData(writer);
            }

            writer.Write(mIsClaimed);
            writer.Write(mIsTaskFail);
        }

        /// <summary>
        /// Method for restore data.
        /// </summary>
        internal virtual void RestoreData(BinaryReader reader, int version)
        {
            // When no reward was saved, mReward keeps whatever the constructor set, so a restored
            // task can still hold a default reward.
            bool hasReward = reader.ReadBoolean();
            if (hasReward)
            {
                mReward = new AdventureBookReward();
                mReward.RestoreData(reader, version);
            }

            mIsClaimed = reader.ReadBoolean();
            mIsTaskFail = reader.ReadBoolean();
        }
        #endregion

        #region Iteractive methods
        /// <summary>
        /// Sets the flag only; unlike AncientLocation.Claim, it neither checks completion nor saves
        /// the game.
        /// </summary>
        public void Claim()
        {
            mIsClaimed = true;
        }

        /// <summary>
        /// One-way. Nothing in this class clears the flag except RestoreData reading a saved false.
        /// </summary>
        public void TaskIsFail()
        {
            mIsTaskFail = true;
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Codes 1 to 20 map one to one with ByteToTaskType, so a type stored as a byte decodes
        /// back to the same value. Changing a number here needs the same change there. Any other
        /// type, including Unidentified, gives 0.
        /// </summary>
        public static byte TaskTypeToByte(AdventureBookDailyTaskTypeEnum taskType)
        {
            switch (taskType)
            {
                case AdventureBookDailyTaskTypeEnum.ArenaVisit:
                    {
                        return 1;
                    }
                case AdventureBookDailyTaskTypeEnum.BattleWithFriend:
                    {
                        return 2;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyAnyShip:
                    {
                        return 3;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyPirateShip:
                    {
                        return 4;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyRebelShip:
                    {
                        return 5;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyWolfShip:
                    {
                        return 6;
                    }
                case AdventureBookDailyTaskTypeEnum.DistressSignal:
                    {
                        return 7;
                    }
                case AdventureBookDailyTaskTypeEnum.GoldCollector:
                    {
                        return 8;
                    }
                case AdventureBookDailyTaskTypeEnum.Shopaholic:
                    {
                        return 9;
                    }
                case AdventureBookDailyTaskTypeEnum.TheTraveler:
                    {
                        return 10;
                    }
                case AdventureBookDailyTaskTypeEnum.VisitOther:
                    {
                        return 11;
                    }
                case AdventureBookDailyTaskTypeEnum.ArenaWin:
                    {
                        return 12;
                    }
                case AdventureBookDailyTaskTypeEnum.AttackEnemy:
                    {
                        return 13;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyEnemyBridge:
                    {
                        return 14;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyEnemyShield:
                    {
                        return 15;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyEnemyWeapon:
                    {
                        return 16;
                    }
                case AdventureBookDailyTaskTypeEnum.EscapeBattle:
                    {
                        return 17;
                    }
                case AdventureBookDailyTaskTypeEnum.MissileFire:
                    {
                        return 18;
                    }
                case AdventureBookDailyTaskTypeEnum.KillEnemyCrew:
                    {
                        return 19;
                    }
                case AdventureBookDailyTaskTypeEnum.SupportDeveloper:
                    {
                        return 20;
                    }
                default:
                    {
                        return 0;  // Zero mean unidentify
                    }
            }
        }

        /// <summary>
        /// Inverse of TaskTypeToByte. A byte of 0 or any byte above 20, such as 21, gives
        /// Unidentified.
        /// </summary>
        public static AdventureBookDailyTaskTypeEnum ByteToTaskType(byte taskTypeAsByte)
        {
            switch (taskTypeAsByte)
            {

                case 1:
                    {
                        return AdventureBookDailyTaskTypeEnum.ArenaVisit;
                    }
                case 2:
                    {
                        return AdventureBookDailyTaskTypeEnum.BattleWithFriend;
                    }
                case 3:
                    {
                        return AdventureBookDailyTaskTypeEnum.DestroyAnyShip;
                    }
                case 4:
                    {
                        return AdventureBookDailyTaskTypeEnum.DestroyPirateShip;
                    }
                case 5:
                    {
                        return AdventureBookDailyTaskTypeEnum.DestroyRebelShip;
                    }
                case 6:
                    {
                        return AdventureBookDailyTaskTypeEnum.DestroyWolfShip;
                    }
                case 7:
                    {
                        return AdventureBookDailyTaskTypeEnum.DistressSignal;
                    }
                case 8:
                    {
                        return AdventureBookDailyTaskTypeEnum.GoldCollector;
                    }
                case 9:
                    {
                        return AdventureBookDailyTaskTypeEnum.Shopaholic;
                    }
                case 10:
                    {
                        return AdventureBookDailyTaskTypeEnum.TheTraveler;
                    }
                case 11:
                    {
                        return AdventureBookDailyTaskTypeEnum.VisitOther;
                    }
                case 12:
                    {
                        return AdventureBookDailyTaskTypeEnum.ArenaWin;
                    }
                case 13:
                    {
                        return AdventureBookDailyTaskTypeEnum.AttackEnemy;
                    }
                case 14:
                    {
                        return AdventureBookDailyTaskTypeEnum.DestroyEnemyBridge;
                    }
                case 15:
                    {
                        return AdventureBookDailyTaskTypeEnum.DestroyEnemyShield;
                    }
                case 16:
                    {
                        return AdventureBookDailyTaskTypeEnum.DestroyEnemyWeapon;
                    }
                case 17:
                    {
                        return AdventureBookDailyTaskTypeEnum.EscapeBattle;
                    }
                case 18:
                    {
                        return AdventureBookDailyTaskTypeEnum.MissileFire;
                    }
                case 19:
                    {
                        return AdventureBookDailyTaskTypeEnum.KillEnemyCrew;
                    }
                case 20:
                    {
                        return AdventureBookDailyTaskTypeEnum.SupportDeveloper;
                    }
                default:
                    {
                        return AdventureBookDailyTaskTypeEnum.Unidentified;
                    }
            }
        }

        /// <summary>
        /// Builds a task of the given type with default requirements: ArenaVisit and ArenaWin need
        /// 1, VisitOther needs 3, and the rest use their parameterless constructors. Returns null
        /// for BattleWithFriend, Unidentified and any unknown type, so callers must handle null.
        /// </summary>
        public static BaseDailyTask CreateDailyTaskByType(AdventureBookDailyTaskTypeEnum taskType)
        {
            switch (taskType)
            {
                case AdventureBookDailyTaskTypeEnum.ArenaVisit:
                    {
                        // Passing a null reward makes the constructor keep a default reward with
                        // type 0, amount 0 and an empty name.
                        return new ArenaVisitDailyTask(1, null);
                    }
                case AdventureBookDailyTaskTypeEnum.BattleWithFriend:
                    {
                        // No task is built for BattleWithFriend, even though it has byte code 2.
                        return null;
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyAnyShip:
                    {
                        return new DestroyShipsDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyPirateShip:
                    {
                        return new DestroyPirateShipsDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyRebelShip:
                    {
                        return new DestroyRebelShipsDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyWolfShip:
                    {
                        return new DestroyWolfShipsDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.DistressSignal:
                    {
                        return new DistressSignalDailyTask(null);
                    }
                case AdventureBookDailyTaskTypeEnum.GoldCollector:
                    {
                        return new GoldCollectorDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.Shopaholic:
                    {
                        return new ShopaholicDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.TheTraveler:
                    {
                        return new TheTravelerDailyTask();
                    }

                case AdventureBookDailyTaskTypeEnum.VisitOther:
                    {
                        return new VisitOtherUserDailyTask(3, null);
                    }

                case AdventureBookDailyTaskTypeEnum.ArenaWin:
                    {
                        return new ArenaWinDailyTask(1, null);
                    }
                case AdventureBookDailyTaskTypeEnum.AttackEnemy:
                    {
                        return new AttackEnemyDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyEnemyBridge:
                    {
                        return new DestroyEnemyBridgeDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyEnemyShield:
                    {
                        return new DestroyEnemyShieldModuleDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.DestroyEnemyWeapon:
                    {
                        return new DestroyEnemyWeaponDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.EscapeBattle:
                    {
                        return new EscapeBattleDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.MissileFire:
                    {
                        return new MissileFireDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.KillEnemyCrew:
                    {
                        return new KillEnemyCrewDailyTask();
                    }
                case AdventureBookDailyTaskTypeEnum.SupportDeveloper:
                    {
                        return new SupportDeveloperDailyTask();
                    }
                default:
                    {
                        return null;
                    }
            }
        }
        #endregion
    }
}
