/*
 * VIP room module (type 15) that carries a guest tied to a Mission and pays out gold while the
 * guest is aboard. AddVIP and RemoveVIP set or clear the guest, its name and its mission together.
 * While HasVIP is true, OnShipUpdate counts down from DROP_GOLD_INTERVAL seconds; at each expiry
 * it rolls GoldChance to earn one gold, then restarts the countdown. Damage that brings Health
 * equal to HealthDamages raises OnLostVIP, and OnBeginMission swaps in the new mission object for
 * the same quest.
 */
using System;
using UnityEngine;

namespace BellaRo
{
    public class VIPModule : Module
    {
        public const float DROP_GOLD_INTERVAL = 10f;

        public Mission Mission;

        public byte Luxury = 0;
        public float GoldChance = 0;
        public float GoldBonus = 0;

        /// <summary>
        /// Seconds left until the next gold roll. The countdown pauses whenever no VIP is aboard
        /// and keeps its remaining value.
        /// </summary>
        private float mDropGoldCountdown;

        public VIPModule()
        {
            HasVIP = false;

            mDropGoldCountdown = DROP_GOLD_INTERVAL;
        }

        public override byte RoomType
        {
            get
            {
                return 15;
            }
        }

        #region Module Contents

        public bool HasVIP { get; private set; }

        public string VIPName { get; private set; }

        public event Action<VIPModule> OnLostVIP;

        #endregion

        protected override void CreateIFNotExistData()
        {
            if ( Data == null )
            {
                Data = new VIPModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
            VIPModuleData vipData = data as VIPModuleData;
            Luxury = vipData.Luxury;
            GoldChance = vipData.GoldChance;
            GoldBonus = vipData.GoldBonus;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            VIPModuleData vipData = data as VIPModuleData;
            vipData.Luxury = Luxury;
            vipData.GoldChance = GoldChance;
            vipData.GoldBonus = GoldBonus;
        }

        public override void OnShipUpdate(float deltaTime)
        {
            base.OnShipUpdate(deltaTime);

            if(HasVIP && mDropGoldCountdown > 0)
            {
                mDropGoldCountdown -= deltaTime;
                // Random.value lies in [0,1], so the roll passes with probability of about
                // GoldChance. With 0.25, values above 0.75 win, and with 0 it never passes.
                if(mDropGoldCountdown <= 0)
                {
                    // Drop gold
                    if(UnityEngine.Random.value > (1-GoldChance))
                    {
                        DropGold();
                    }
                    mDropGoldCountdown = DROP_GOLD_INTERVAL;
                }
            }
        }

        public void DropGold()
        {
            Game.Current.CurrentPlayerProfile.EarnGold(1);
        }

        public override void OnReceiveDamage(byte damage)
        {
            base.OnReceiveDamage(damage);
            // Checked after the base applies the damage. The event fires only while a VIP is
            // aboard, and this method does not clear the VIP itself.
            if (Health == HealthDamages && HasVIP && OnLostVIP != null)
            {
                OnLostVIP.Invoke(this);
            }
        }

        public void AddVIP(Mission mission, string vipName)
        {
            HasVIP = true;
            VIPName = vipName;
            this.Mission = mission;
        }

        public void RemoveVIP()
        {
            HasVIP = false;
            VIPName = string.Empty;
            this.Mission = null;
        }

        public override void OnBeginMission(Mission mission)
        {
            base.OnBeginMission(mission);
            if(this.HasVIP)
            {
                if(this.Mission == null)
                {
                    Debug.LogError("Mission cannot be null when module has VIP");
                }
                else if(this.Mission.QuestReferenceGuid == mission.QuestReferenceGuid && mission.GuestLostScene != null)
                {
                    // Rebinds to the new mission object only when it refers to the same quest and
                    // has a GuestLostScene; otherwise the stored mission stays.
                    this.Mission = mission;
                }
            }
        }
    }
}
