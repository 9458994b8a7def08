/*
 * Counts enemy crew kills toward a daily byte requirement, raised one at a time by
 * IncreaseNumberOfActionDone and capped at 255. Completion needs the count to reach the
 * requirement and the task not to be failed according to IsTaskFail. Save data is the base record
 * followed by the done byte and the required byte, and restore reads them back in that same order.
 */
using System.IO;
using BellaRo.Entity.AdventureBook.Data;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class KillEnemyCrewDailyTask : BaseDailyTask{
    /// <summary>
    /// Comes from an int by a byte cast, keeping only the low eight bits; for example, 300 becomes
    /// 44.
    /// </summary>
    private byte mNumberOfActionRequire;
    private byte mNumberOfActionDone;

    public KillEnemyCrewDailyTask() {
      this.mNumberOfActionDone = 0;
      this.mNumberOfActionRequire = 0;
      this.mReward = new AdventureBookReward();
    }
    /// <summary>
    /// Chains to this(), so the new reward made there is replaced by the tier's reward.
    /// </summary>
    public KillEnemyCrewDailyTask(DailyTaskTierMatrixTierInfo tierInfo) : this() {
      this.mNumberOfActionDone = 0;
      this.mNumberOfActionRequire = (byte)tierInfo.Requirement;
      this.mReward = tierInfo.Reward;
    }
    /// <summary>
    /// Copies the reward with CopyFrom into a new instance instead of keeping the argument.
    /// </summary>
    public KillEnemyCrewDailyTask(int requirement, AdventureBookReward reward) {
      this.mNumberOfActionDone = 0;
      this.mNumberOfActionRequire = (byte)requirement;
      this.mReward = new AdventureBookReward();
      this.mReward.CopyFrom(reward);
    }

    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.KillEnemyCrew;
      }
    }

    public byte NumberOfActionRequired {
      get { return this.mNumberOfActionRequire; }
    }

    public byte NumberOfActionDone {
      get { return this.mNumberOfActionDone; }
    }

    /// <summary>
    /// Example: 4 kills of 8 required gives 50. Kills past the requirement push the value above
    /// 100.
    /// </summary>
    public override float GetProgressInPercent() {
      return (float)this.mNumberOfActionDone / (float)this.mNumberOfActionRequire * 100f;
    }

    public override bool IsValid() {
      return true;
    }

    /// <summary>
    /// Failure wins over the count, so a failed task reads as incomplete.
    /// </summary>
    public override bool IsCompleted() {
      if (IsTaskFail()) {
        return false;
      }
      return this.mNumberOfActionDone >= this.mNumberOfActionRequire;
    }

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

    /// <summary>
    /// At 255 the increment is skipped, and the log then reports equal old and new values.
    /// </summary>
    public void IncreaseNumberOfActionDone() {
      int old = this.mNumberOfActionDone;
      if (this.mNumberOfActionDone < byte.MaxValue) {
        this.mNumberOfActionDone++;
      }
      Debug.Log(string.Format("Increase number of enemy crew killed from {0} to {1}", old, this.mNumberOfActionDone));
    }
  }
}
