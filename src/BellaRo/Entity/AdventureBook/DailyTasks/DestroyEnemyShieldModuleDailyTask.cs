/*
 * Tracks a daily task that is met once a required number of actions is reached; here the actions
 * are reported through IncreaseNumberOfActionDone. Both counts are bytes, and the done count stops
 * at 255 rather than wrapping. IsCompleted compares done against required, but returns false
 * whenever the base class reports the task as failed. WriteData and RestoreData append the done
 * count and then the required count after the base record, so the two methods must keep the same
 * field order.
 */
using System;
using System.IO;

using UnityEngine;

using BellaRo.Entity.AdventureBook.Data;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class DestroyEnemyShieldModuleDailyTask : BaseDailyTask{
    /// <summary>
    /// Target count. The constructors take an int and cast it to byte, which keeps only the low
    /// eight bits, so a requirement of 300 is stored as 44.
    /// </summary>
    private byte mNumberOfActionRequire;
    private byte mNumberOfActionDone;

    public DestroyEnemyShieldModuleDailyTask() {
      this.mNumberOfActionDone = 0;
      this.mNumberOfActionRequire = 0;
      this.mReward = new AdventureBookReward();
    }
    /// <summary>
    /// Chains to the parameterless constructor, so a new reward is built first and then replaced by
    /// tierInfo.Reward.
    /// </summary>
    public DestroyEnemyShieldModuleDailyTask(DailyTaskTierMatrixTierInfo tierInfo) : this() {
      this.mNumberOfActionDone = 0;
      this.mNumberOfActionRequire = (byte)tierInfo.Requirement;
      this.mReward = tierInfo.Reward;
    }
    /// <summary>
    /// Unlike the tier overload, this one copies the given reward into a new instance with
    /// CopyFrom.
    /// </summary>
    public DestroyEnemyShieldModuleDailyTask(int requirement, AdventureBookReward reward) {
      this.mNumberOfActionDone = 0;
      this.mNumberOfActionRequire = (byte)requirement;
      this.mReward = new AdventureBookReward();
      this.mReward.CopyFrom(reward);
    }

    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.DestroyEnemyShield;
      }
    }

    public byte NumberOfActionRequired {
      get { return this.mNumberOfActionRequire; }
    }

    public byte NumberOfActionDone {
      get { return this.mNumberOfActionDone; }
    }

    /// <summary>
    /// Example: 3 done of 5 required gives 60. Increments can carry the count past the requirement,
    /// so 7 of 5 gives 140.
    /// </summary>
    public override float GetProgressInPercent() {
      return (float)this.mNumberOfActionDone / (float)this.mNumberOfActionRequire * 100f;
    }

    public override bool IsValid() {
      return true;
    }

    public override bool IsCompleted() {
      if (IsTaskFail()) {
        return false;
      }
      return this.mNumberOfActionDone >= this.mNumberOfActionRequire;
    }

    /// <summary>
    /// Only raises the counter when the task is not already complete, so a count above the
    /// requirement is left as it is.
    /// </summary>
    public override void ForceCompleted() {
      if (!IsCompleted()) {
        this.mNumberOfActionDone = this.mNumberOfActionRequire;
      }
    }

    public void Reset() {
      this.mNumberOfActionDone = 0;
    }

    internal override void WriteData(BinaryWriter writer) {
      base.WriteData(writer);
      writer.Write(this.mNumberOfActionDone);
      writer.Write(this.mNumberOfActionRequire);
    }

    internal override void RestoreData(BinaryReader reader, int version) {
      base.RestoreData(reader, version);
      this.mNumberOfActionDone = reader.ReadByte();
      this.mNumberOfActionRequire = reader.ReadByte();
    }

    public void IncreaseNumberOfActionDone() {
      int old = this.mNumberOfActionDone;
      if (this.mNumberOfActionDone < byte.MaxValue) {
        this.mNumberOfActionDone++;
      }
      Debug.Log(string.Format("Increase number of Action done from {0} to {1}", old, this.mNumberOfActionDone));
    }
  }
}
