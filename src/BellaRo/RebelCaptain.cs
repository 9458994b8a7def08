/*
 * Sets this captain's task priorities, served by ManageAI in the order added, with crew borrowed
 * from later tasks for earlier ones. After fire fighting it favors the engineering repair,
 * cloaking and the engineering task, then other repairs, the weapons and, last, room operations.
 */
using UnityEngine;

namespace BellaRo {
    public class RebelCaptain : TaskBasedCaptain {
        public RebelCaptain() {}

        protected override void InitializeTaskHierarchy() {
            this.AddTask<FireExtinguishWithEngineeringModule>();
            this.AddTask<FireExtinguishTask>();

            this.AddTask<RepairTask<EngineeringModule>>();
            this.AddTask<CloakTask>();
            this.AddTask<EngineeringTask>();

            this.AddTask<RepairTask<EngineModule>>();
            this.AddTask<RepairTask<BridgeModule>>();
            this.AddTask<RepairTask<ShieldModule>>();
            this.AddTask<RepairTask<RadarModule>>();

            // Each byte becomes the WeaponTask's preferred weapon type, and the order here decides
            // which weapon is crewed first.
            this.AddTask<WeaponTask>(4);
            this.AddTask<WeaponTask>(5);
            this.AddTask<WeaponTask>(2);
            this.AddTask<WeaponTask>(1);
            this.AddTask<WeaponTask>(3);

            this.AddTask<RoomOperateTask<ShieldModule>>();
            this.AddTask<RoomOperateTask<BridgeModule>>();
            this.AddTask<RoomOperateTask<RadarModule>>();
            this.AddTask<RoomOperateTask<CloakModule>>();
        }
    }
}
