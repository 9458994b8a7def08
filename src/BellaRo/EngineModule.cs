/*
 * Engine room module that adds fuel-tank and cargo bonuses to its ship and drives a jet particle
 * effect. Its four stat fields round-trip through EngineModuleData in CopyFromModuleData and
 * UpdateToModuleData, which the base class calls when restoring or writing save data. When the
 * base IsOperating setter switches on, OnOperated loads the prefab on first use, instantiates the
 * jet under JetMount and starts it; switching off asks the jet to shut down.
 * TemporaryStopJetParticle and RestoreFromTemporaryStopJetParticle work as a pair through
 * mTemporarySavedIsJetParticleEnabled.
 */
using System;
using UnityEngine;

namespace BellaRo
{
    public class EngineModule : Module
    {
        public byte EvasionBonus;
        public byte FuelTankBonus;
        public float ChargingRate;
        public byte CargoSizeBonus;

        public Transform JetMount;
        /// <summary>
        /// Loaded once per engine on its first operation; which prefab is loaded depends on
        /// Ship.Direction at that moment.
        /// </summary>
        private GameObject mJetParticlePrefab;
        private GameObject mJetParticle;
        /// <summary>
        /// Records whether the jet was active when TemporaryStopJetParticle ran, so the matching
        /// restore reactivates only a jet that was showing.
        /// </summary>
        private bool mTemporarySavedIsJetParticleEnabled;

        public override byte RoomType
        {
            get
            {
                return 4;
            }
        }

        protected override void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new EngineModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
            // The as-cast yields null for any other ModuleData type, so callers must pass
            // EngineModuleData; CreateIFNotExistData ensures the module's own Data has that type.
            var engineData = data as EngineModuleData;
            EvasionBonus = engineData.EvasionBonus;

            FuelTankBonus = engineData.FuelTankBonus;
            ChargingRate = engineData.ChargingRate;
            CargoSizeBonus = engineData.CargoSizeBonus;
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
            var engineData = data as EngineModuleData;
            engineData.EvasionBonus = EvasionBonus;

            engineData.FuelTankBonus = FuelTankBonus;
            engineData.ChargingRate = ChargingRate;
            engineData.CargoSizeBonus = CargoSizeBonus;
        }

        /// <summary>
        /// Adds this engine's bonuses on top of the ship's current totals, then caps them: FuelTank
        /// 95 plus a bonus of 10 gives 105, clamped to 100, and CargoSize is capped at 255.
        /// </summary>
        public override void OnReloadBonus(int iteration)
        {
            base.OnReloadBonus(iteration);

            Ship.FuelTank += FuelTankBonus;
            Ship.FuelTank = Math.Min(Ship.FuelTank, 100);

            Ship.CargoSize += CargoSizeBonus;
            Ship.CargoSize = Math.Min(Ship.CargoSize, 255);
        }

        public override void OnShipUpdate(float deltaTime)
        {
            base.OnShipUpdate(deltaTime);
        }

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

        public override void OnBattleStart()
        {
            base.OnBattleStart();
        }

        public override void OnBattleEnd()
        {
            base.OnBattleEnd();
        }

        /// <summary>
        /// Runs from the base IsOperating setter only on a false-to-true change. The jet is created
        /// once; later operations only start it again when it is inactive.
        /// </summary>
        protected override void OnOperated()
        {
            base.OnOperated();

            if (mJetParticlePrefab == null)
            {
                // Direction 1 loads the regular jet prefab; any other direction value loads the
                // enemy variant.
                if (Ship.Direction == 1)
                {
                    mJetParticlePrefab = Resources.Load("Prefab/Particles/JetParticle") as GameObject;
                }
                else
                {
                    mJetParticlePrefab = Resources.Load("Prefab/Particles/JetParticle Enemy") as GameObject;
                }
            }

            if (mJetParticle == null && mJetParticlePrefab != null)
            {
                mJetParticle = MonoBehaviour.Instantiate(mJetParticlePrefab, Vector3.zero, Quaternion.identity);
                mJetParticle.transform.parent = JetMount;
                mJetParticle.transform.localPosition = Vector3.zero;
                mJetParticle.transform.rotation = Quaternion.identity;

                // moves the jet mount point slightly along z so the particles do not stack with the ship
                Vector3 v = Vector3.zero;
                // Direction 0 also moves the mount to x 1.3, while direction 1 keeps its x; any
                // other direction leaves the mount where it is.
                if (Ship.Direction == 0)
                {
                    v = JetMount.localPosition;
                    v.x = 1.3f;
                    v.z = 0.5f;
                    JetMount.localPosition = v;
                }
                else if (Ship.Direction == 1)
                {
                    v = JetMount.localPosition;
                    v.z = 0.5f;
                    JetMount.localPosition = v;
                }

                // fine tunes the jet mount point to match the engine of the ship more accurately
                if (Ship.Direction == 0)
                {
                    v = new Vector3(0.1f, -0.05f, 0f);
                }
                else if (Ship.Direction == 1)
                {
                    v = new Vector3(0.05f, 0.1f, 0f);
                }
                // Replaces the zero local position set above with a per-direction offset from the
                // adjusted mount; other directions keep zero.
                mJetParticle.transform.localPosition = v;
            }

            if (!mJetParticle.activeSelf)
            {
                StartJetParticle();
            }
        }

        /// <summary>
        /// Only sends the shutdown message; the jet object stays active unless a Shutdown receiver
        /// deactivates it, and StartJetParticle acts only on an inactive object.
        /// </summary>
        protected override void OnInOperated()
        {
            base.OnInOperated();

            if (mJetParticle != null)
            {
                if (mJetParticle.activeSelf)
                {
                    StopJetParticle();
                }
            }
        }

        private void StopJetParticle()
        {
            if (mJetParticle != null && mJetParticle.activeSelf)
            {
                // DontRequireReceiver stops SendMessage from logging an error when the particle
                // object has no Shutdown handler.
                mJetParticle.SendMessage("Shutdown", SendMessageOptions.DontRequireReceiver);
            }
        }

        private void StartJetParticle()
        {
            if (mJetParticle != null && !mJetParticle.activeSelf)
            {
                mJetParticle.SetActive(true);
                mJetParticle.SendMessage("Unleash", SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Saves the current active state before hiding the jet, so the restore brings back the
        /// prior visibility; a missing or inactive jet saves false.
        /// </summary>
        public void TemporaryStopJetParticle()
        {
            if (mJetParticle != null && mJetParticle.activeSelf)
            {
                mTemporarySavedIsJetParticleEnabled = true;
                mJetParticle.SetActive(false);
                StopJetParticle();
            }
            else
            {
                mTemporarySavedIsJetParticleEnabled = false;
            }
        }

        /// <summary>
        /// Does nothing unless the last TemporaryStopJetParticle found the jet active, and then
        /// reactivates it only if it is still inactive.
        /// </summary>
        public void RestoreFromTemporaryStopJetParticle()
        {
            if (mTemporarySavedIsJetParticleEnabled && mJetParticle != null)
            {
                if (!mJetParticle.activeSelf)
                {
                    mJetParticle.SetActive(true);
                    StartJetParticle();
                }
            }
        }
    }
}
