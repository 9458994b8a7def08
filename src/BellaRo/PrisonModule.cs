/*
 * Prison room module that holds one prisoner tied to a mission and raises OnPrisonBreak when
 * damage wrecks it while occupied. AddPrisoner and RemovePrisoner set and clear the prisoner state
 * together. OnBeginMission can swap the stored mission for a newer one from the same quest, and
 * SecurityLevel persists through PrisonModuleData.
 */
using System;

using UnityEngine;

namespace BellaRo
{
    public class PrisonModule : Module
    {
        public byte SecurityLevel;

        public Mission Mission;

        public override byte RoomType
        {
            get
            {
                return 14;
            }
        }

        public bool HasPrisoner { get; private set; }
        public string PrisonerName { get; private set; }

        public event Action<PrisonModule> OnPrisonBreak;

        /// <summary>
        /// Overwrites any prisoner already held; there is no check for occupancy.
        /// </summary>
        public void AddPrisoner(Mission mission, string prisonName)
        {
            HasPrisoner = true;

            PrisonerName = prisonName;
            Mission = mission;
        }

        public void RemovePrisoner()
        {
            HasPrisoner = false;
            PrisonerName = string.Empty;
            Mission = null;
        }

        public override void OnReceiveDamage(byte damage)
        {
            base.OnReceiveDamage(damage);

            // Base clamping makes HealthDamages equal Health once damage reaches full health, so
            // every further hit on a wrecked, occupied prison raises the event again.
            if (Health == HealthDamages && HasPrisoner)
            {
                if (OnPrisonBreak != null)
                {
                    OnPrisonBreak.Invoke(this);
                }
            }
        }

        public override void OnBeginMission(Mission mission)
        {
            base.OnBeginMission(mission);

            if (HasPrisoner)
            {
                if (Mission == null)
                {
                    Debug.LogError("Mission cannot be null when module has prisoner");
                }

                // Replaces the stored mission only when the new one belongs to the same quest and
                // has a guest lost scene; otherwise the old reference stays.
                if (Mission.QuestReferenceGuid == mission.QuestReferenceGuid)
                {
                    if (mission.GuestLostScene != null)
                    {
                        Mission = mission;
                    }
                }
            }
        }

        protected override void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new PrisonModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
            var computerData = data as PrisonModuleData;

            SecurityLevel = computerData.SecurityLevel;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            var computerData = data as PrisonModuleData;

            computerData.SecurityLevel = SecurityLevel;
        }
    }
}
