/*
 * Counts gold collected toward a daily target taken from a tier entry. Unlike the byte-based
 * tasks, the counters are ints. IncreaseNumberOfCollectedGold clamps the collected total to the
 * target once it is reached, so progress raised that way does not exceed 100 percent. Save data
 * appends the collected amount and then the target as 32-bit integers after the base record.
 */
using System.IO;

using UnityEngine;

using BellaRo.Entity.AdventureBook.Data;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class GoldCollectorDailyTask : BaseDailyTask {
    private int mNumberOfGoldHasBeenCollected;
    private int mNumberOfGoldMustBeCollected;

    /// <summary>
    /// Leaves both counters at zero and does not assign mReward.
    /// </summary>
    public GoldCollectorDailyTask() {
    }
    public GoldCollectorDailyTask(DailyTaskTierMatrixTierInfo tierInfo) : this() {
      this.mNumberOfGoldHasBeenCollected = 0;
      this.mNumberOfGoldMustBeCollected = tierInfo.Requirement;
      this.mReward = tierInfo.Reward;
    }

    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.GoldCollector;
      }
    }

    public int NumberOfGoldHasBeenCollected {
      get { return this.mNumberOfGoldHasBeenCollected; }
    }
    public int NumberOfGoldMustBeCollected {
      get { return this.mNumberOfGoldMustBeCollected; }
    }

    public override float GetProgressInPercent() {
      return (float)this.mNumberOfGoldHasBeenCollected / (float)this.mNumberOfGoldMustBeCollected * 100f;
    }

    public override bool IsValid() {
      return true;
    }

    public override void ForceCompleted() {
      if (!IsCompleted()) {
        this.mNumberOfGoldHasBeenCollected = this.mNumberOfGoldMustBeCollected;
      }
    }

    /// <summary>
    /// There is no IsTaskFail check, so reaching the target is the only condition.
    /// </summary>
    public override bool IsCompleted() {
      return this.mNumberOfGoldHasBeenCollected >= this.mNumberOfGoldMustBeCollected;
    }

    /// <summary>
    /// Adds the amount first, then clamps. With a target of 500, collected at 450 and an amount of
    /// 100, the sum is 550, which counts as complete, so the total is set to 500.
    /// </summary>
    public void IncreaseNumberOfCollectedGold(int amount) {
      int old = this.mNumberOfGoldHasBeenCollected;
      this.mNumberOfGoldHasBeenCollected += amount;
      this.mNumberOfGoldHasBeenCollected = IsCompleted() ? this.mNumberOfGoldMustBeCollected : this.mNumberOfGoldHasBeenCollected;
      Debug.Log(string.Format("Increase number of Collected Gold from {0} to {1}", old, this.mNumberOfGoldHasBeenCollected));
    }

    internal override void WriteData(BinaryWriter writer) {
      base.WriteData(writer);
      writer.Write(this.mNumberOfGoldHasBeenCollected);
      writer.Write(this.mNumberOfGoldMustBeCollected);
    }

    internal override void RestoreData(BinaryReader reader, int version) {
      base.RestoreData(reader, version);
      this.mNumberOfGoldHasBeenCollected = reader.ReadInt32();
      this.mNumberOfGoldMustBeCollected = reader.ReadInt32();
    }
  }
}
