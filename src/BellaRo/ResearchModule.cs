/*
 * Holds three research bonus values on a room module of type 16 and moves them between the module
 * and its ResearchModuleData. CreateIFNotExistData supplies the data object when none exists.
 * CopyFromModuleData loads the bonuses after the base fields, and UpdateToModuleData writes them
 * back in the same way.
 */
using UnityEngine;

namespace BellaRo
{
    public class ResearchModule : Module
    {
        public float FoundryResearchBonus;
        public float ArchiveResearchBonus;
        public float EngineeringResearchBonus;

        public ResearchModule()
        {
        }

        public override byte RoomType
        {
            get
            {
                return 16;
            }
        }

        protected override void CreateIFNotExistData()
        {
            if (this.Data == null)
            {
                this.Data = new ResearchModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);

            // The data passed in must be a ResearchModuleData, because the as-cast yields null for
            // any other type and its fields are read straight after.
            ResearchModuleData resData = data as ResearchModuleData;
            this.FoundryResearchBonus = resData.FoundryResearchBonus;
            this.ArchiveResearchBonus = resData.ArchiveResearchBonus;
            this.EngineeringResearchBonus = resData.EngineeringResearchBonus;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            ResearchModuleData resData = data as ResearchModuleData;
            resData.FoundryResearchBonus = this.FoundryResearchBonus;
            resData.ArchiveResearchBonus = this.ArchiveResearchBonus;
            resData.EngineeringResearchBonus = this.EngineeringResearchBonus;
        }
    }
}
