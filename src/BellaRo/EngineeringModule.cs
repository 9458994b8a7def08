/*
 * Engineering room module that, while manned, extinguishes every fire on its ship and repairs
 * every damaged module on each ship update. Its operating state follows manning, and the manned
 * effect object is shown or hidden on the operating transitions. The repair rate, extinguish rate
 * and ship health bonus persist through EngineeringModuleData.
 */
using UnityEngine;

namespace BellaRo
{
    public class EngineeringModule : Module
    {
        public GameObject MannedEffect;
        public byte ShipHealthBonus;
        public float ModuleHealthRepairRate = 0.25f;
        public float ExtinguishRate = 0.25f;

        public override byte RoomType
        {
            get
            {
                return 6;
            }
        }

        public override void OnReloadBonus(int iteration)
        {
            base.OnReloadBonus(iteration);

            // Adds the bonus to the ship's current health total; no cap is applied here.
            Ship.Health += ShipHealthBonus;
        }

        protected override void UpdateIsOperatingStatus()
        {
            IsOperating = IsManned;
        }

        public override void OnShipUpdate(float deltaTime)
        {
            base.OnShipUpdate(deltaTime);

            if (IsManned)
            {
                // Each fire receives deltaTime times ExtinguishRate of extinguishing on every tick
                // and is flagged as being extinguished.
                for (int i = Ship.mFireDamages.Count - 1; i >= 0; --i)
                {
                    Ship.mFireDamages[i].OnExtinguish(deltaTime * ExtinguishRate);

                    Ship.mFireDamages[i].IsBeingExtinguished = true;
                }

                for (int i = Ship.Modules.Count - 1; i >= 0; --i)
                {
                    var module = Ship.Modules[i];

                    // Repaired refreshes the target's short repair timer so it reads as being
                    // repaired. The amount scales with the target's own Health: Health 20,
                    // deltaTime 0.1 and rate 0.25 give 0.5 points, which OnReceiveRepair
                    // accumulates until a whole point is reached.
                    if (module.HealthDamages > 0)
                    {
                        module.Repaired();
                        module.OnReceiveRepair(deltaTime * ModuleHealthRepairRate * module.Health);
                    }
                }
            }
        }

        protected override void OnOperated()
        {
            MannedEffect.SetActive(true);
            base.OnOperated();
        }

        protected override void OnInOperated()
        {
            MannedEffect.SetActive(false);
            base.OnInOperated();
        }

        /// <summary>
        /// Negating x scale mirrors the effect, so each call reverses the facing again, while local
        /// x is set to 0.745 either way.
        /// </summary>
        public override void FlipMannedEffect()
        {
            base.FlipMannedEffect();

            Transform t = MannedEffect.transform;
            Vector3 localScale = t.localScale;
            localScale.x *= -1f;
            t.localScale = localScale;

            Vector3 localPosition = t.localPosition;
            localPosition.x = 0.745f;
            t.localPosition = localPosition;
        }

        protected override void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new EngineeringModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
            var computerData = data as EngineeringModuleData;

            ModuleHealthRepairRate = computerData.ModuleHealthRepairRate;
            ExtinguishRate = computerData.ExtinguishRate;
            ShipHealthBonus = computerData.ShipHealthBonus;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            var computerData = data as EngineeringModuleData;

            computerData.ModuleHealthRepairRate = ModuleHealthRepairRate;
            computerData.ExtinguishRate = ExtinguishRate;
            computerData.ShipHealthBonus = ShipHealthBonus;
        }
    }
}
