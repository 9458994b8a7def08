/*
 * Tracks a daily task that counts repeated actions, each followed by a one-hour wait before the
 * next is allowed. Every call to IncreaseNumberOfActionDone grants the task's reward at once,
 * through the player profile or the ship cargo, and shows it in the reward panel. It then moves
 * the next allowed time an hour ahead and raises the counter. CanWatch and GetTimeLeft read that
 * stored time, and WriteData and RestoreData save the counters and the time after the base task's
 * data, in the same order.
 */
using System;
using UnityEngine;
using System.IO;

using BellaRo.Entity.AdventureBook.Data;

namespace BellaRo.Entity.AdventureBook.DailyTasks
{
    public class SupportDeveloperDailyTask : BaseDailyTask
    {
        public bool VideoAvailable = false;

        byte mNumberOfActionRequire;
        byte mNumberOfActionDone;

        /// <summary>
        /// Time stamp point to the time when the next watch is available
        /// </summary>
        DateTime mTimeToNewWatch;

        float mSavedBGMVolume;

        public SupportDeveloperDailyTask()
        {
            {
                this.mNumberOfActionDone = 0;
                this.mNumberOfActionRequire = 0;
                this.mReward = new AdventureBookReward();
                // Starting the wait at the current time makes CanWatch true straight away for a
                // fresh task.
                mTimeToNewWatch = DateTime.Now;
            }
        }

        public SupportDeveloperDailyTask(int requirement, AdventureBookReward reward)
        {
            this.mNumberOfActionDone = 0;
            this.mNumberOfActionRequire = (byte) requirement;
            // A fresh reward object is filled through CopyFrom instead of keeping the caller's
            // instance.
            this.mReward = new AdventureBookReward();
            this.mReward.CopyFrom(reward);
            mTimeToNewWatch = DateTime.Now;
        }

        public override AdventureBookDailyTaskTypeEnum TaskType
        {
            get
            {
                return AdventureBookDailyTaskTypeEnum.SupportDeveloper;
            }
        }

        public byte NumberOfActionRequired
        {
            get { return this.mNumberOfActionRequire; }
        }

        public byte NumberOfActionDone
        {
            get { return this.mNumberOfActionDone; }
        }

        /// <summary>
        /// Returns how long until the next action is allowed, clamped to zero once that time has
        /// passed; with the next time at 14:30 and now 14:10 it returns 20 minutes, and at 14:45 it
        /// returns zero.
        /// </summary>
        public TimeSpan GetTimeLeft()
        {
            TimeSpan timeElapse = mTimeToNewWatch.Subtract(DateTime.Now);

            if (timeElapse.TotalMilliseconds < 0)
            {
                timeElapse = new TimeSpan(0, 0, 0);
            }

            return timeElapse;
        }

        public DateTime TimeUntilCanWatchAgain()
        {
            return mTimeToNewWatch;
        }

        /// <summary>
        /// True once the current time reaches or passes the stored next time, the same moment
        /// GetTimeLeft first returns zero.
        /// </summary>
        public bool CanWatch()
        {
            double timeOut = this.mTimeToNewWatch.Subtract(DateTime.Now).TotalMilliseconds;

            if (timeOut <= 0) return true;

            return false;
        }

        public override float GetProgressInPercent()
        {
            return (float)mNumberOfActionDone / (float)mNumberOfActionRequire * 100.0f;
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
        /// Return true if enough actions have been done as requirement
        /// </summary>
        /// <returns></returns>
        public override bool IsCompleted()
        {
            // A task the base class reports as failed never counts as complete, however many
            // actions were done.
            if (IsTaskFail())
            {
                return false;
            }
            return mNumberOfActionDone >= mNumberOfActionRequire;
        }

        public override void ForceCompleted()
        {
            if (!IsCompleted())
            {
                this.mNumberOfActionDone = this.mNumberOfActionRequire;
            }
        }

        /// <summary>
        /// Clears only the action counter; the requirement and the next allowed time stay as they
        /// are.
        /// </summary>
        public void Reset()
        {
            mNumberOfActionDone = 0;
        }

        internal override void WriteData(System.IO.BinaryWriter writer)
        {
            // Order is base data, actions done, actions required, then the next allowed time;
            // RestoreData reads them back in exactly this order.
            base.WriteData(writer);
            writer.Write(this.mNumberOfActionDone);
            writer.Write(this.mNumberOfActionRequire);

            // ToBinary keeps the DateTime kind, so the local time written here comes back as local
            // time through FromBinary.
            long timeStamp = this.mTimeToNewWatch.ToBinary();
            writer.Write(timeStamp);
        }

        internal override void RestoreData(System.IO.BinaryReader reader, int version)
        {
            base.RestoreData(reader, version);

            mNumberOfActionDone = reader.ReadByte();
            mNumberOfActionRequire = reader.ReadByte();

            long timeStamp = reader.ReadInt64();
            mTimeToNewWatch = DateTime.FromBinary(timeStamp);
        }

        public void IncreaseNumberOfActionDone()
        {
            // The reward is granted on every action, before the counter changes, not only when the
            // task completes.
            GiveReward(this.mReward);

            var currentAmountKilled = mNumberOfActionDone;

            // Each action starts a fresh one-hour wait, which CanWatch and GetTimeLeft check.
            mTimeToNewWatch = DateTime.Now.AddHours(1);

            // The byte counter stops at 255 instead of wrapping back to zero.
            if (this.mNumberOfActionDone < byte.MaxValue)
            {
                this.mNumberOfActionDone++;
            }

            Debug.Log(string.Format("Increase number of Action done from {0} to {1}", currentAmountKilled, mNumberOfActionDone));
        }

        /// <summary>
        /// Gold and gems go to the player profile, a module is added to the ship cargo, and a ship
        /// reward throws before any panel is shown; any other type grants nothing here but still
        /// reaches the reward panel with the item made by CreateItemFromAdventureBookReward.
        /// </summary>
        public void GiveReward(AdventureBookReward reward)
        {
            if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GOLD)
            {
                Game.Current.CurrentPlayerProfile.EarnGold(reward.Amount);
            }
            else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GEM)
            {
                Game.Current.CurrentPlayerProfile.EarnGem(reward.Amount);
            }
            else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_SHIP)
            {
                throw new System.NotImplementedException("Give reward as Ship did not implement");
            }
            else if (reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE)
            {
                // The reward module database is loaded on first use, before the module is looked
                // up by name.
                if (!RewardModuleItemDatabase.GetInstance().IsLoaded)
                {
                    RewardModuleItemDatabase.GetInstance().Load();
                }

                var module = ModuleItemDB.CachedAllModuleItemsDB.QueryByName(reward.ModuleOrShipName);

                if (module == null)
                {
                    Debug.LogError("AdventureBookManager: Cannot found Reward item: " + reward.ModuleOrShipName);
                }

                // Allowing extra items lets the module into the cargo even when it is full; the
                // flag is set back to false right after the add.
                Game.Current.Team.Ship.Cargo.IsAllowExceedItems = true;

                Game.Current.Team.Ship.Cargo.AddItem(module);

                Game.Current.Team.Ship.Cargo.IsAllowExceedItems = false;
            }

            var rewardItem = CreateItemFromAdventureBookReward(reward);
            RewardPanelUI.Current.AddRewardItem(rewardItem);
            RewardPanelUI.Current.ShowWithDarkBackground(null);
        }

        /// <summary>
        /// Builds the item shown in the reward panel: gems and gold become a GameResourceItem with
        /// their resource code and amount, a module is looked up by name, and any other type gives
        /// null.
        /// </summary>
        private Item CreateItemFromAdventureBookReward(AdventureBookReward reward)
        {
            // Create reward information
            if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GEM)
            {
                const byte itemCode = Settings.GAME_RESOURCE_TYPE_GEMS;
                int amount = reward.Amount;

                GameResourceItem gameResourceItem = new GameResourceItem(itemCode, amount);

                return gameResourceItem;
            }

            if (reward.RewardType == AdventureBookReward.REWARD_TYPE_GOLD)
            {
                const byte itemCode = Settings.GAME_RESOURCE_TYPE_GOLD;
                int amount = reward.Amount;

                GameResourceItem gameResourceItem = new GameResourceItem(itemCode, amount);

                return gameResourceItem;
            }

            if (reward.RewardType == AdventureBookReward.REWARD_TYPE_MODULE)
            {
                var module = ModuleItemDB.CachedAllModuleItemsDB.QueryByName(reward.ModuleOrShipName);
                return module;
            }

            return null;
        }
    }
}
