/*
 * Counts destroyed pirate ships toward a daily goal. It reuses the requirement, progress,
 * completion and save logic of DestroyShipsDailyTask and changes only the reported task type and
 * the log text of the increment, which still stops at 255.
 */
using UnityEngine;

using BellaRo.Entity.AdventureBook.Data;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class DestroyPirateShipsDailyTask : DestroyShipsDailyTask{
    public DestroyPirateShipsDailyTask() {
    }
    public DestroyPirateShipsDailyTask(DailyTaskTierMatrixTierInfo tierInfo) : base(tierInfo) {
    }
    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.DestroyPirateShip;
      }
    }

    public override void IncreaseNumberOfDestroyedShip() {
      int old = this.mNumberOfShipsHaveBeenDestroyed;
      if (this.mNumberOfShipsHaveBeenDestroyed < 255) {
        this.mNumberOfShipsHaveBeenDestroyed ++;
      }
      Debug.Log(string.Format("Increase number of destroyed Pirate ships from {0} to {1}", old, this.mNumberOfShipsHaveBeenDestroyed));
    }
  }
}
