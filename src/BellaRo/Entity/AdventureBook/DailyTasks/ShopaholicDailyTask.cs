/*
 * Counts distinct shops entered toward a daily target, identifying each shop by its sector, galaxy
 * and beacon. AddShopHasBeenEntered rejects a location already in the list; otherwise it stores
 * the location and raises a byte counter capped at 255. The counter and the list grow together,
 * and the save format depends on that. WriteData writes the counter and then that many list
 * entries, and RestoreData reads the same number back.
 */
using System.IO;
using System.Collections.Generic;
using BellaRo.Entity.AdventureBook.DailyTasks.InternalDataStructure;
using BellaRo.Entity.AdventureBook.Data;
using UnityEngine;

namespace BellaRo.Entity.AdventureBook.DailyTasks {
  public class ShopaholicDailyTask : BaseDailyTask {
    private byte mNumberOfShopMustBeEntered;
    /// <summary>
    /// Expected to match the number of entries in mEnteredShopBeacons, because WriteData indexes
    /// the list from 0 up to this value.
    /// </summary>
    private byte mNumberOfShopHasBeenEntered;

    /// <summary>
    /// Created in the parameterless constructor, which the tier constructor chains to, so it is
    /// never null after construction.
    /// </summary>
    private List<EncapsulateBeaconLocation> mEnteredShopBeacons;

    public ShopaholicDailyTask() {
      this.mEnteredShopBeacons = new List<EncapsulateBeaconLocation>();
    }
    public ShopaholicDailyTask(DailyTaskTierMatrixTierInfo tierInfo) : this() {
      this.mNumberOfShopHasBeenEntered = 0;
      this.mNumberOfShopMustBeEntered = (byte)tierInfo.Requirement;
      this.mReward = tierInfo.Reward;
    }

    public override AdventureBookDailyTaskTypeEnum TaskType {
      get {
        return AdventureBookDailyTaskTypeEnum.Shopaholic;
      }
    }

    public byte NumberOfShopMustBeEntered {
      get { return this.mNumberOfShopMustBeEntered; }
    }
    public byte NumberOfShopHasBeenEntered {
      get { return this.mNumberOfShopHasBeenEntered; }
    }

    /// <summary>
    /// Example: 1 shop of 3 required gives about 33.3.
    /// </summary>
    public override float GetProgressInPercent() {
      return (float)this.mNumberOfShopHasBeenEntered / (float)this.mNumberOfShopMustBeEntered * 100f;
    }

    public override bool IsValid() {
      return true;
    }

    public override bool IsCompleted() {
      return this.mNumberOfShopHasBeenEntered >= this.mNumberOfShopMustBeEntered;
    }

    public override void ForceCompleted() {
      if (!IsCompleted()) {
        this.mNumberOfShopHasBeenEntered = this.mNumberOfShopMustBeEntered;
        // Rebuilds the list with one entry per counted shop, each built from sector 1, galaxy 1
        // and Beacon.Empty, so that WriteData has an entry for every index it writes.
        this.mEnteredShopBeacons.Clear();
        for (int i = 0; i < this.mNumberOfShopHasBeenEntered; i ++) {
          this.mEnteredShopBeacons.Add(new EncapsulateBeaconLocation(1, 1, Beacon.Empty));
        }
      }
    }

    public override void Update(float deltaTime) {
      base.Update(deltaTime);
    }

    internal override void WriteData(BinaryWriter writer) {
      base.WriteData(writer);
      writer.Write(this.mNumberOfShopHasBeenEntered);
      writer.Write(this.mNumberOfShopMustBeEntered);

      for (int i = 0; i < this.mNumberOfShopHasBeenEntered; i ++) {
        this.mEnteredShopBeacons[i].WriteData(writer);
      }
    }

    internal override void RestoreData(BinaryReader reader, int version) {
      base.RestoreData(reader, version);
      this.mNumberOfShopHasBeenEntered = reader.ReadByte();
      this.mNumberOfShopMustBeEntered = reader.ReadByte();

      // Clearing first stops the restored entries from being added to any entries already held.
      this.mEnteredShopBeacons.Clear();
      for (int i = 0; i < this.mNumberOfShopHasBeenEntered; i ++) {
        EncapsulateBeaconLocation item = new EncapsulateBeaconLocation();
        item.RestoreData(reader, version);
        this.mEnteredShopBeacons.Add(item);
      }
    }

    /// <summary>
    /// Returns false for a repeat visit, leaving the counter and the list unchanged. Otherwise it
    /// returns true, even when the counter is already at 255 and only the list grows.
    /// </summary>
    public bool AddShopHasBeenEntered(int sector, int galaxy, Beacon beacon) {
      for (int i = 0; i < this.mEnteredShopBeacons.Count; i ++) {
        if (this.mEnteredShopBeacons[i].Sector == sector) {
          if (this.mEnteredShopBeacons[i].Galaxy == galaxy) {
            if (this.mEnteredShopBeacons[i].Beacon == beacon) {
              return false;
            }
          }
        }
      }

      EncapsulateBeaconLocation newShop = new EncapsulateBeaconLocation(sector, galaxy, beacon);
      this.mEnteredShopBeacons.Add(newShop);

      int old = this.mNumberOfShopHasBeenEntered;
      if (this.mNumberOfShopHasBeenEntered < byte.MaxValue) {
        this.mNumberOfShopHasBeenEntered ++;
      }
      Debug.Log(string.Format("Increase number of entered shop from {0} to {1}", old, this.mNumberOfShopHasBeenEntered));
      return true;
    }
  }
}
