/*
 * Staffs the EngineeringModule room through the RoomOperateTask base while the ship has fires. It
 * asks for crew when any fire damage exists and the room is unmanned, and lets crew go once fire
 * damages reach zero. Candidates are ranked by walking distance plus a health penalty.
 */
using UnityEngine;

namespace BellaRo {
    /// <summary>
    /// Task for extinguish fire on board
    /// </summary>
    public class FireExtinguishWithEngineeringModule : RoomOperateTask<EngineeringModule> {
        public FireExtinguishWithEngineeringModule() {}

        public override bool Initialize(Ship ship, TaskBasedCaptain captain) {
            return base.Initialize(ship, captain);
        }

        protected override bool CheckEnterCondition(Module module) {
            EngineeringModule eModule = module as EngineeringModule;
            if (mShip.mFireDamages.Count > 0 && !eModule.IsManned) {
                return true;
            }
            return false;
        }

        protected override bool CheckExitCondition(Crew crew) {
            if (mShip.mFireDamages.Count == 0) {
                return true;
            }
            return false;
        }

        public override int DistanceToTask(Crew crew) {
            // Example: a crew 10 steps away with 30 damage on 100 health scores 10 + 30 = 40, so
            // it ranks behind a healthy crew up to 30 steps farther. Unreachable crews get
            // int.MaxValue.
            var module = mWaitingModulesForCrew[0];

            if (!crew.CanMoveTo(module.Room.Blocks[0])) {
                return int.MaxValue;
            }

            int distance = crew.DistanceToBlock(module.Room.Blocks[0]);
            return distance + Mathf.FloorToInt(100f*crew.HealthDamages/crew.Health);
        }

        public override void ReportDebugStatus(out string highlighted, out string normal) {
            highlighted = GenerateHeadingDebugString("FireExtinguishByEngineeringTask", string.Empty);
            normal = GenerateDebugString(string.Empty, string.Empty, "Fire extinguish by Engineering room", mCrews.Count > 0);
        }
    }
}
