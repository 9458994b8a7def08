/*
 * Sets this captain's task priorities: fire fighting, cloaking, bridge, shield and engine repairs,
 * the five weapon tasks, the remaining repairs and engineering, then room operations. At battle
 * start it also marks one enemy module for focused attack.
 */
using UnityEngine;

namespace BellaRo {
    public class ShipEvaluateCaptain : TaskBasedCaptain {

        public ShipEvaluateCaptain() {}

        protected override void InitializeTaskHierarchy() {
            this.AddTask<FireExtinguishWithEngineeringModule>();
            this.AddTask<FireExtinguishTask>();
            this.AddTask<CloakTask>();

            this.AddTask<RepairTask<BridgeModule>>();
            this.AddTask<RepairTask<ShieldModule>>();
            this.AddTask<RepairTask<EngineModule>>();

            this.AddTask<WeaponTask>(2);
            this.AddTask<WeaponTask>(3);
            this.AddTask<WeaponTask>(1);
            this.AddTask<WeaponTask>(5);
            this.AddTask<WeaponTask>(4);

            this.AddTask<RepairTask<RadarModule>>();
            this.AddTask<RepairTask<EngineeringModule>>();
            this.AddTask<EngineeringTask>();

            this.AddTask<RoomOperateTask<BridgeModule>>();
            this.AddTask<RoomOperateTask<ShieldModule>>();
            this.AddTask<RoomOperateTask<RadarModule>>();
            this.AddTask<RoomOperateTask<CloakModule>>();
        }

        public override void OnBattleStart() {
            // base.OnBattleStart must run first because it assigns the enemy team that EnemyTeam
            // returns, which is null before then.
            base.OnBattleStart();
            Module bridgeModule = EnemyTeam.Ship.FindModule(2);
            AddFocusedAttackModule(bridgeModule);
        }
    }
}
