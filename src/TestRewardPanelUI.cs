/*
 * Drives a reward panel on the same GameObject for debugging. When DebugShow is set, it clears the
 * panel, builds four resource items and five module items, adds a random subset of them, shows the
 * panel and resets the flag.
 */
using UnityEngine;
using BellaRo;

public class TestRewardPanelUI : MonoBehaviour {

    public bool DebugShow = false;

    private RewardPanelUI mRewardPanelUI;

    void Awake() {
        // The panel must be on this GameObject, or mRewardPanelUI stays null when Update is
        // triggered.
        mRewardPanelUI = gameObject.GetComponent<RewardPanelUI>();
    }

    // Update is called once per frame
    void Update () {
        if (DebugShow) {
            // Cleared first so rewards from earlier triggers don't pile up.
            mRewardPanelUI.ClearRewardItems();

            //Create items

            GameResourceItem fuelItem = new GameResourceItem(1, 10);
            GameResourceItem scrapItem = new GameResourceItem(3, 5);
            GameResourceItem foodItem = new GameResourceItem(2, 3);
            GameResourceItem creditItem = new GameResourceItem(4, 32);

            ModuleItem item_1 = ModuleItem.CreateFromModuleData(3, ModuleData.CreateModuleData(3), 1);
            ModuleItem item_2 = ModuleItem.CreateFromModuleData(3, ModuleData.CreateModuleData(3), 1);
            ModuleItem item_3 = ModuleItem.CreateFromModuleData(3, ModuleData.CreateModuleData(3), 1);
            ModuleItem item_4 = ModuleItem.CreateFromModuleData(3, ModuleData.CreateModuleData(3), 1);
            ModuleItem item_5 = ModuleItem.CreateFromModuleData(3, ModuleData.CreateModuleData(3), 1);

            // Random.value lies in [0, 1], so this is false only when it returns exactly 0. Fuel
            // is therefore almost always added, while each other item appears about half the time.
            if (Random.value > 0.0f) {
                mRewardPanelUI.AddRewardItem(fuelItem);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(scrapItem);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(foodItem);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(creditItem);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(item_1);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(item_2);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(item_3);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(item_4);
            }

            if (Random.value > 0.5f) {
                mRewardPanelUI.AddRewardItem(item_5);
            }

            mRewardPanelUI.Show(null);

            // Reset so the panel is rebuilt only once per toggle.
            DebugShow = false;
        }
    }
}
