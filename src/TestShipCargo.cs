/*
 * Provides an inspector-driven test harness for the cargo of a Ship on the same GameObject. Each
 * frame it checks four one-shot flags in order: add a randomly built weapon module, remove the
 * first item, log every item, and log cargo size and free slots. All four flags are cleared at the
 * end of every Update, so each ticked flag acts once. Without a Ship component, the script logs
 * once in Awake and does nothing afterwards.
 */
using UnityEngine;
using BellaRo;

public class TestShipCargo : MonoBehaviour {

    private Ship mShip;
    private ShipCargo mCargo;

    public bool DebugAddItemToCargo = false;
    public bool DebugRemoveItemToCargo = false;
    public bool DebugPrintAllItemsInCargo = false;
    public bool DebugPrintCargoInfo = false;

    /// <summary>
    /// Counter appended to generated item names, giving module_1, module_2 and so on.
    /// </summary>
    private int mTempInt;

    void Awake() {
        mShip = GetComponent<Ship>();

        if (mShip == null) {
            Debug.Log("Ship is not exist");
            return;
        }

        mCargo = mShip.Cargo;
    }

    // Update is called once per frame
    void Update () {
        if (mShip == null) {
            return;
        }

        if (DebugAddItemToCargo) {
            mTempInt++;
            // Integer Random.Range excludes its maximum, so this yields 3 and the weapon branch
            // below runs.
            int moduleTypeNum = Random.Range(3, 4);
            ModuleData data = ModuleData.CreateModuleData((byte) moduleTypeNum);
            data.ItemName = "module_" + mTempInt;

            ModuleItem item = ModuleItem.CreateFromModuleData((byte)moduleTypeNum, data, Random.Range(100, 200));

            if (moduleTypeNum == 3) {
                WeaponModuleData weaponData = (item.Data as WeaponModuleData);
                // Integer ranges here exclude their maximum (ElementType runs 0 to 3), while float
                // ranges such as BurstRate include it.
                weaponData.BaseAccuracy = (byte) Random.Range(10, 100);
                weaponData.ElementType = (byte) Random.Range(0, 4);
                weaponData.BulletType = (byte) Random.Range(1, 6);
                weaponData.BulletStyle = (byte) 0;
                weaponData.WeaponLevel = 1;
                weaponData.BulletSpeed = Random.Range(10, 30);
                weaponData.BulletSpeed = Random.Range(1, 3);
                weaponData.BurstRate = Random.Range(0.5f, 2f);
                weaponData.RechargeTimer = Random.Range(0.5f, 5f);
                weaponData.RoomDamagesPerShot = (byte) Random.Range(1, 10);
                weaponData.HullDamagesPerShot = (byte) Random.Range(1, 10);
                weaponData.CrewDamagesPerShot = (byte) Random.Range(1, 10);
                weaponData.GasDamageDurationPerShot = (byte) Random.Range(1, 10);
                weaponData.IceDamageDurationPerShot = (byte) Random.Range(1, 10);
                weaponData.ElectricDamageDurationPerShot = (byte) Random.Range(1, 10);
                weaponData.ShieldDamagesPerShot = (byte) Random.Range(1, 10);
                weaponData.BreachChance = (byte) Random.Range(60, 100);
                weaponData.FireChance = (byte) Random.Range(60, 100);
                weaponData.BaseAccuracy = (byte) Random.Range(10, 50);
                weaponData.BeamChargeTime = Random.Range(0.5f, 5.0f);
            }
            else if (moduleTypeNum == 8) {
                ShieldModuleData shieldData = (item.Data as ShieldModuleData);
                shieldData.ShieldBonus = Random.Range(4, 50);
                shieldData.ShieldRebootRate = Random.Range(5, 10);
            }

            // Items with null Data are logged as errors and not added. AddItem's return value
            // decides which outcome is logged.
            if (item.Data != null) {
                if (mCargo.AddItem(item)) {
                    Debug.Log("Add success");
                }
                else {
                    Debug.Log("Add fail");
                }
            }
            else {
                Debug.LogError("Cannot create item");
            }
        }

        // The item-count check ensures GetItemAt(0) is only called on a non-empty cargo.
        if (DebugRemoveItemToCargo && mCargo.GetNumberOfTotalItems() > 0) {
            Item item = mCargo.GetItemAt(0);

            if (mCargo.RemoveItem(item)) {
                Debug.Log("Remove success");
            }
            else {
                Debug.Log("Remove fail");
            }
        }

        if (DebugPrintAllItemsInCargo) {
            int numItems = mCargo.GetNumberOfTotalItems();

            Debug.Log("Total items: " + numItems);

            // Walks indices 0 to count minus one and logs the name, type and price of each item.
            for (int i = 0; i < numItems; i++) {
                Item item = mCargo.GetItemAt(i);

                Debug.Log(string.Format("Item {0}: {1} {2}", item.Name, item.ItemType, item.Price));
            }
        }

        if (DebugPrintCargoInfo) {
            Debug.Log(string.Format("Cargo size: {0}, available: {1}", mCargo.GetSize(), mCargo.GetNumberOfAvailableSlots()));
        }

        // Reset unconditionally, so every flag fires at most once per time it is ticked.
        DebugAddItemToCargo = false;
        DebugRemoveItemToCargo = false;
        DebugPrintAllItemsInCargo = false;
        DebugPrintCargoInfo = false;
    }
}
