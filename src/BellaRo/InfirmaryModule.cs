/*
 * Infirmary room module that holds heal rate, ship heal rate and revive chance and round-trips
 * them through InfirmaryModuleData. In this file the values are only stored and persisted. It
 * reports no task, with a task name of Healing and a zero cooldown, and its reload, picture and
 * execute overrides defer to the base class.
 */
using UnityEngine;

namespace BellaRo
{
    public class InfirmaryModule : Module
    {
        /// <summary>
        /// Defaults to 2 until CopyFromModuleData replaces it with the stored value.
        /// </summary>
        public float HealRate = 2f;
        public float ShipHealRate;
        public float ReviveChance;

        public override byte RoomType
        {
            get
            {
                return 13;
            }
        }

        public override void OnReloadBonus(int iteration)
        {
            base.OnReloadBonus(iteration);
        }

        protected override void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new InfirmaryModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
            var computerData = data as InfirmaryModuleData;

            HealRate = computerData.HealRate;
            ShipHealRate = computerData.ShipHealRate;
            ReviveChance = computerData.ReviveChance;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            var computerData = data as InfirmaryModuleData;

            computerData.HealRate = HealRate;
            computerData.ShipHealRate = ShipHealRate;
            computerData.ReviveChance = ReviveChance;
        }

        public override bool HasTask()
        {
            return false;
        }

        public override string GetTaskName()
        {
            return "Healing";
        }

        public override float GetTaskCooldown()
        {
            return 0f;
        }

        public override int GetTaskPictureID()
        {
            return base.GetTaskPictureID();
        }

        public override void ExecuteTask()
        {
            base.ExecuteTask();
        }
    }
}
