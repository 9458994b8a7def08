/*
 * Foundry room module that adds its missile bonus to the team's missiles at the end of every
 * battle and persists that bonus through FoundryModuleData.
 */
using UnityEngine;

namespace BellaRo
{
    public class FoundryModule : Module
    {
        public byte AfterBattleMissileBonus;

        public override byte RoomType
        {
            get
            {
                return 17;
            }
        }

        public override void OnBattleEnd()
        {
            base.OnBattleEnd();

            // The sum is clamped to the ship's magazine: 8 missiles plus a bonus of 3 with
            // MagazineSize 10 leaves 10.
            int missileCount = Team.Missiles + AfterBattleMissileBonus;
            Team.Missiles = Mathf.Clamp(missileCount, 0, Ship.MagazineSize);
        }

        protected override void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new FoundryModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
            var computerData = data as FoundryModuleData;

            AfterBattleMissileBonus = computerData.AfterBattleMissileBonus;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            var computerData = data as FoundryModuleData;

            computerData.AfterBattleMissileBonus = AfterBattleMissileBonus;
        }
    }
}
