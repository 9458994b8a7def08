/*
 * Training room module (type 11) with a single crew experience bonus. The bonus round-trips
 * through TrainingModuleData and is added to the ship's CrewExperienceBonus on each OnReloadBonus
 * call.
 */
using UnityEngine;

namespace BellaRo
{
    public class TrainingModule : Module
    {
        public byte CrewExperienceBonus = 0;

        public TrainingModule()
        {
        }

        protected override void CreateIFNotExistData()
        {
            if (this.Data == null)
            {
                this.Data = new TrainingModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);

            var moduleData = data as TrainingModuleData;
            this.CrewExperienceBonus = moduleData.CrewExperienceBonus;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            var moduleData = data as TrainingModuleData;
            moduleData.CrewExperienceBonus = this.CrewExperienceBonus;
        }

        public override byte RoomType
        {
            get
            {
                return 11;
            }
        }

        public override void OnReloadBonus(int iteration)
        {
            base.OnReloadBonus(iteration);
            // Accumulates rather than assigns, so with two training modules of bonus 3, one reload
            // pass adds 6 to the ship's total.
            this.Ship.CrewExperienceBonus += this.CrewExperienceBonus;
        }
    }
}
