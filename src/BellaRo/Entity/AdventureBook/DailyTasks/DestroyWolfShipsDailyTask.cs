/*
 * Counts destroyed wolf ships toward a daily goal. All counting, completion and save behaviour
 * comes from DestroyShipsDailyTask; only the task type and the log message of the capped increment
 * differ.
 */
using UnityEngine;

using BellaRo.Entity.AdventureBook.Data;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class DestroyWolfShipsDailyTask : DestroyShipsDailyTask {
    public DestroyWolfShipsDailyTask() {
    }
    public DestroyWolfShipsDailyTask(DailyTaskTierMatrixTierInfo tierInfo) : base(tierInfo) {
    }
    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.DestroyWolfShip;
      }
    }

    public override void IncreaseNumberOfDestroyedShip() {
      int old = this.mNumberOfShipsHaveBeenDestroyed;
      if (this.mNumberOfShipsHaveBeenDestroyed < 255) {
        this.mNumberOfShipsHaveBeenDestroyed ++;
      }
      Debug.Log(string.Format("Increase number of destroyed Wolf ships from {0} to {1}", old, this.mNumberOfShipsHaveBeenDestroyed));
    }
  }
}
