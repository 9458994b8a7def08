/*
 * Sets this captain's task priorities, served by ManageAI in the order added, with crew borrowed
 * from later tasks for earlier ones. After fire fighting and cloaking it repairs bridge, shield
 * and engine, then runs the five weapon tasks, the remaining repairs and engineering, and finally
 * room operations.
 */
using UnityEngine;

namespace BellaRo {
    public class WolfCaptain : TaskBasedCaptain {
        public WolfCaptain() {}

        protected override void InitializeTaskHierarchy() {
            this.AddTask<FireExtinguishWithEngineeringModule>();
            this.AddTask<FireExtinguishTask>();
            this.AddTask<CloakTask>();

            this.AddTask<RepairTask<BridgeModule>>();
            this.AddTask<RepairTask<ShieldModule>>();
            this.AddTask<RepairTask<EngineModule>>();

            // Each byte is passed on as the WeaponTask's preferred weapon type; listing it earlier
            // gives that weapon first claim on crew.
            this.AddTask<WeaponTask>(5);
            this.AddTask<WeaponTask>(3);
            this.AddTask<WeaponTask>(4);
            this.AddTask<WeaponTask>(2);
            this.AddTask<WeaponTask>(1);

            this.AddTask<RepairTask<RadarModule>>();
            this.AddTask<RepairTask<EngineeringModule>>();
            this.AddTask<EngineeringTask>();

            this.AddTask<RoomOperateTask<BridgeModule>>();
            this.AddTask<RoomOperateTask<ShieldModule>>();
            this.AddTask<RoomOperateTask<RadarModule>>();
            this.AddTask<RoomOperateTask<CloakModule>>();
        }
    }
}
