/*
 * Acts as the base for daily tasks that count destroyed ships against a byte target taken from a
 * tier entry. The counters are protected so that subclasses can override
 * IncreaseNumberOfDestroyedShip and TaskType while keeping everything else. IsCompleted compares
 * the counts directly and does not consult IsTaskFail. WriteData and RestoreData append the
 * destroyed count and then the required count after the base record.
 */
using System.IO;

using UnityEngine;

using BellaRo.Entity.AdventureBook.Data;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class DestroyShipsDailyTask : BaseDailyTask{
    /// <summary>
    /// Set by a byte cast of tierInfo.Requirement, which keeps only the low eight bits; values
    /// above 255 wrap around.
    /// </summary>
    protected byte mNumberOfShipsMustBeDestroyed;
    protected byte mNumberOfShipsHaveBeenDestroyed;

    /// <summary>
    /// Leaves both counters at their default of zero and does not assign mReward.
    /// </summary>
    public DestroyShipsDailyTask() {}
    public DestroyShipsDailyTask(DailyTaskTierMatrixTierInfo tierInfo) : this() {
      this.mNumberOfShipsHaveBeenDestroyed = 0;
      this.mNumberOfShipsMustBeDestroyed = (byte)tierInfo.Requirement;
      this.mReward = tierInfo.Reward;
    }

    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.DestroyAnyShip;
      }
    }

    public byte NumberOfShipsMustBeDestroyed {
      get { return this.mNumberOfShipsMustBeDestroyed; }
    }
    public byte NumberOfShipsHaveBeenDestroyed {
      get { return this.mNumberOfShipsHaveBeenDestroyed; }
    }

    /// <summary>
    /// Example: 2 destroyed of 4 required gives 50.
    /// </summary>
    public override float GetProgressInPercent() {
      return (float)this.mNumberOfShipsHaveBeenDestroyed / (float)this.mNumberOfShipsMustBeDestroyed * 100f;
    }

    public override bool IsValid() {
      return true;
    }

    public override bool IsCompleted() {
      return this.mNumberOfShipsHaveBeenDestroyed >= this.mNumberOfShipsMustBeDestroyed;
    }

    public override void ForceCompleted() {
      // Fills the counter up to the target only when it is below the target, so a higher count is
      // kept.
      if (!IsCompleted()) {
        this.mNumberOfShipsHaveBeenDestroyed = this.mNumberOfShipsMustBeDestroyed;
      }
    }

    public override void Update(float deltaTime) {
      base.Update(deltaTime);
    }

    internal override void WriteData(BinaryWriter writer) {
      base.WriteData(writer);
      writer.Write(this.mNumberOfShipsHaveBeenDestroyed);
      writer.Write(this.mNumberOfShipsMustBeDestroyed);
    }

    internal override void RestoreData(BinaryReader reader, int version) {
      base.RestoreData(reader, version);
      this.mNumberOfShipsHaveBeenDestroyed = reader.ReadByte();
      this.mNumberOfShipsMustBeDestroyed = reader.ReadByte();
    }

    /// <summary>
    /// Virtual so that subclasses can change the log line. The counter stops at 255 instead of
    /// wrapping back to 0.
    /// </summary>
    public virtual void IncreaseNumberOfDestroyedShip() {
      int old = this.mNumberOfShipsHaveBeenDestroyed;
      if (this.mNumberOfShipsHaveBeenDestroyed < 255) {
        this.mNumberOfShipsHaveBeenDestroyed ++;
      }
      Debug.Log(string.Format("Increase number of destroyed ships from {0} to {1}", old, this.mNumberOfShipsHaveBeenDestroyed));
    }
  }
}
