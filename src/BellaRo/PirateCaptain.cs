/*
 * Sets this captain's task priorities. ManageAI serves tasks in the order added and can take crew
 * from later tasks for earlier ones. Fire fighting comes first, then engine, bridge and shield
 * repairs and cloaking, the five weapon tasks, engineering, and finally the remaining repairs and
 * room operations.
 */
using UnityEngine;

namespace BellaRo {
    public class PirateCaptain : TaskBasedCaptain {
        public PirateCaptain() {}

        protected override void InitializeTaskHierarchy() {
            // FireExtinguishTask drops itself when the ship has an EngineeringModule, so that case
            // is left to the task above it.
            this.AddTask<FireExtinguishWithEngineeringModule>();
            this.AddTask<FireExtinguishTask>();

            this.AddTask<RepairTask<EngineModule>>();
            this.AddTask<RepairTask<BridgeModule>>();
            this.AddTask<RepairTask<ShieldModule>>();
            this.AddTask<CloakTask>();

            this.AddTask<WeaponTask>(1);
            this.AddTask<WeaponTask>(2);
            this.AddTask<WeaponTask>(4);
            this.AddTask<WeaponTask>(3);
            this.AddTask<WeaponTask>(5);

            this.AddTask<EngineeringTask>();

            this.AddTask<RoomOperateTask<BridgeModule>>();
            this.AddTask<RepairTask<RadarModule>>();
            this.AddTask<RepairTask<EngineeringModule>>();

            this.AddTask<RoomOperateTask<ShieldModule>>();
            this.AddTask<RoomOperateTask<RadarModule>>();
            this.AddTask<RoomOperateTask<CloakModule>>();
        }
    }
}
