/*
 * Shield room module (type 8) that adds shield points to its ship and shows a manned effect while
 * operating. The base Module drives it through overridden hooks. OnReloadBonus raises Ship.Shield
 * by ShieldBonus on every call, while OnReloadShield adds the same amount to Ship.ActiveShield
 * only while the module is operating. OnOperated and OnInOperated toggle MannedEffect, and the
 * recharge and bonus settings round-trip through ShieldModuleData.
 */
using UnityEngine;

namespace BellaRo
{
    public class ShieldModule : Module
    {
        public GameObject MannedEffect;
        public float MannedRechargeRate = 1f;
        public float UnmannedRechargeRate = 0.5f;
        public float DebugActiveMannedRechargeRate = 0f;
        public int ShieldBonus = 1;
        public float ShieldRebootRate = 0;

        public ShieldModule(){ }

        public override byte RoomType
        {
            get
            {
                return 8;
            }
        }

        #region MODULE CONTENTS

        /// <summary>
        /// Scales MannedRechargeRate by one plus the manning crew's ShieldMannedRechargeBonus when
        /// the room is manned and the crew is known. For example, rate 1 and bonus 0.5 give 1.5,
        /// and unmanned the rate stays 1. Each read also stores the result in
        /// DebugActiveMannedRechargeRate.
        /// </summary>
        public float ActiveMannedRechargeRate
        {
            get
            {
                float mannedRate = MannedRechargeRate;
                if (this.IsManned && mMannedCrew != null)
                {
                    mannedRate *= mMannedCrew.ShieldMannedRechargeBonus + 1f;
                }

                DebugActiveMannedRechargeRate = mannedRate;
                return mannedRate;
            }
        }
        
        #endregion //MODULE CONTENTS

        protected override void CreateIFNotExistData()
        {
            if (this.Data == null)
            {
                this.Data = new ShieldModuleData ();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);

            ShieldModuleData shData = data as ShieldModuleData;
            this.MannedRechargeRate = shData.MannedRechargeRate;
            this.UnmannedRechargeRate = shData.UnmannedRechargeRate;
            this.ShieldBonus = shData.ShieldBonus;
            this.ShieldRebootRate = shData.ShieldRebootRate;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            ShieldModuleData shData = data as ShieldModuleData;
            shData.MannedRechargeRate = this.MannedRechargeRate;
            shData.UnmannedRechargeRate = this.UnmannedRechargeRate;
            shData.ShieldBonus = this.ShieldBonus;
            shData.ShieldRebootRate = this.ShieldRebootRate;
        }

        public override void OnShipUpdate(float deltaTime)
        {
            base.OnShipUpdate(deltaTime);

            if (this.IsBroken)
            {
                return;
            }
        }

        public override void OnReloadShield()
        {
            base.OnReloadShield();
			if (this.IsOperating)
			{
				// Adds to the active shield only while operating, unlike OnReloadBonus below,
				// which raises the shield total whatever the state.
				this.Ship.ActiveShield += this.ShieldBonus;
			}
		}

        public override void OnReloadBonus(int iteration)
        {
            base.OnReloadBonus(iteration);
            this.Ship.Shield += this.ShieldBonus;
        }

        protected override void OnOperated()
        {
            // MannedEffect must be assigned, since it is dereferenced before the base hook runs;
            // the same holds for OnInOperated.
            this.MannedEffect.SetActive(true);
            base.OnOperated();
        }

        protected override void OnInOperated()
        {
            this.MannedEffect.SetActive(false);
            base.OnInOperated();
        }

        protected override void OnBecomeBroken()
        {
            // daily task set : report destroy enemy shield
            if (this.Ship == Battle.Current.EnemyTeam.Ship)
            {
                // Counts toward the daily task only when the broken shield belongs to the current
                // battle's enemy ship; breaking the player's own shield reports nothing.
                BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.DailyTask_ReportDestroyEnemyShieldModule();
            }
        }

        protected override void UpdateIsOperatingStatus()
        {
            base.UpdateIsOperatingStatus();
        }

        public override void FlipMannedEffect()
        {
            base.FlipMannedEffect();

            var go = this.MannedEffect;
            var tf = go.transform;
            var vec = go.transform.localScale;

            // Mirrors the effect horizontally, so calling this twice restores the scale, while the
            // local x position is set to 1.32 either way.
            vec.x *= -1;
            tf.localScale = vec;

            var pos = tf.localPosition;
            pos.x = 1.32f;
            tf.localPosition = pos;
        }

        /// <summary>
        /// The shield room exposes no task of its own: it returns a placeholder name here and a
        /// zero cooldown below.
        /// </summary>
        public override string GetTaskName()
        {
            return "-";
        }

        public override int GetTaskPictureID()
        {
            return base.GetTaskPictureID();
        }

        public override float GetTaskCooldown()
        {
            return 0f;
        }

        public override void ExecuteTask ()
        {
            base.ExecuteTask ();
        }
    }
}
