/*
 * Radar room module that adds its accuracy bonus to the ship on each bonus reload and operates
 * only while manned, showing its manned effect while operating. Both accuracy values persist
 * through RadarModuleData.
 */
using UnityEngine;

namespace BellaRo
{
    public class RadarModule : Module
    {
        public GameObject MannedEffect;
        public byte ShipAccuracyBonus;
        public byte ShipAccuracyBonusWhenManned;

        public override byte RoomType
        {
            get
            {
                return 9;
            }
        }

        public override void OnReloadBonus(int iteration)
        {
            base.OnReloadBonus(iteration);

            // Adds to the ship's running accuracy total; no cap is applied here.
            Ship.Accuracy += ShipAccuracyBonus;
        }

        protected override void UpdateIsOperatingStatus()
        {
            // Replaces the base rule of always operating, so the radar switches off as soon as
            // manning lapses.
            IsOperating = IsManned;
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
        /// Negating x scale each call means two calls restore the facing, while local x is set to
        /// 1.455 whichever way it faces.
        /// </summary>
        public override void FlipMannedEffect()
        {
            base.FlipMannedEffect();

            Transform t = MannedEffect.transform;
            Vector3 localScale = t.localScale;
            localScale.x *= -1f;
            t.localScale = localScale;

            Vector3 localPosition = t.localPosition;
            localPosition.x = 1.455f;
            t.localPosition = localPosition;
        }

        protected override void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new RadarModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
            // Requires RadarModuleData; CreateIFNotExistData gives the module's own Data that
            // type.
            var computerData = data as RadarModuleData;

            ShipAccuracyBonus = computerData.ShipAccuracyBonus;
            ShipAccuracyBonusWhenManned = computerData.ShipAccuracyBonusWhenManned;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            var computerData = data as RadarModuleData;

            computerData.ShipAccuracyBonus = ShipAccuracyBonus;
            computerData.ShipAccuracyBonusWhenManned = ShipAccuracyBonusWhenManned;
        }
    }
}
