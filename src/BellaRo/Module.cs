/*
 * Abstract base for every ship room module, attached to a Unity object and linked through its Room
 * to a Ship and Team. It keeps the module's stats in public fields and mirrors them into a
 * ModuleData object that is read from and written to binary saves. OnShipUpdate runs each tick: it
 * expires the manned and repair timers, derives IsBroken and IsOperating from Capability and any
 * short circuit, and fires the damage, repair and operating hooks on transitions. Subclasses
 * override the data type, operating rule, bonus reload callbacks and task queries.
 */
using System;
using System.IO;

using UnityEngine;

namespace BellaRo
{
    public abstract class Module : MonoBehaviour
    {
        /// <summary>
        /// Capability at or below this fraction counts as broken, so a module with Health 10 breaks
        /// at 7 damage, since 3/10 equals 0.30.
        /// </summary>
        public const float MINIMUM_CAPABILITY_TO_OPERATE = 0.30f;

        public Transform Chassis;

        internal int Index;
        /// <summary>
        /// Must be assigned before Ship, Team, EnemyTeam, EnemyShip or any block-based method is
        /// used, as all of them go through it.
        /// </summary>
        internal Room Room;

        public byte Health;
        public byte HealthDamages;
        public byte BaseOptions;
        public byte Option;
        public byte Style;
        public byte TutorialReferID;
        public string ItemName;
        public int RedemptionPrice;
        public int Rarity;
        public string ShortBriefText;
        public string LongBriefText;

        private SFXPlayer sfxPlayer;

        /// <summary>
        /// Carries the fractional repair remainder between OnReceiveRepair calls; after each call
        /// it holds less than one point.
        /// </summary>
        private float mAccumulateRepairPoint;

        private bool mIsBroken;

        /// <summary>
        /// Refreshed by Manned and Repaired and counted down in OnShipUpdate; a positive value
        /// means the status is still on.
        /// </summary>
        private float mMannedTimer;
        private float mRepairedTimer;

        private bool mIsOperating;
        /// <summary>
        /// Positive while a short circuit lasts; IsShortCircuit reads it and OnShipUpdate counts it
        /// down.
        /// </summary>
        protected float mShortCircuitCountdownTimer;

        /// <summary>
        /// Static, so one prefab reference is shared by all modules and loaded on the first short
        /// circuit of any of them.
        /// </summary>
        private static GameObject mElectricShortCircuitPrefab;
        /// <summary>
        /// One spark per room block, created on this module's first short circuit and reused
        /// afterwards.
        /// </summary>
        private GameObject[] mElectricShortCircuits;

        public const int MSG_SET_MANNED = 1;
        public const int MSG_SET_DAMAGES = 2;

        public abstract byte RoomType { get; }

        /// <summary>
        /// Looks up the SFXPlayer component on first access and caches it.
        /// </summary>
        public SFXPlayer SfxPlayer
        {
            get
            {
                if (sfxPlayer == null)
                {
                    sfxPlayer = GetComponent<SFXPlayer>();
                }
                return sfxPlayer;
            }
        }

        public Ship Ship
        {
            get
            {
                return Room.Ship;
            }
        }

        public Team Team
        {
            get
            {
                return Ship.Team;
            }
        }

        public Team EnemyTeam
        {
            get
            {
                return Team.EnemyTeam;
            }
        }

        public ModuleData Data { get; protected set; }

        public Ship EnemyShip
        {
            get
            {
                return Ship.EnemyShip;
            }
        }

        protected Crew mMannedCrew;

        public Transform ConsoleMountPoint;

        public ModuleDrawer Drawer { get; protected set; }

        public bool DebugIsManned;
        public bool DebugFireDamage;
        public bool DebugIceDamage;
        public float DebugFreezeTime = 60f;
        public bool DebugShortCircuit;
        public float DebugShortCircuitTime = 60f;

        /// <summary>
        /// Subclasses override this to create their own ModuleData subtype, which their
        /// CopyFromModuleData and UpdateToModuleData cast to; an existing Data is kept.
        /// </summary>
        protected virtual void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new ModuleData();
            }
        }

        protected virtual void AfterRestoreData()
        {

        }

        public void ForceDoAfterRestoreData()
        {
            AfterRestoreData();
        }

        /// <summary>
        /// Order matters: ensure Data exists, read it from the stream, push it into the fields,
        /// then run the subclass hook. Data itself is passed to CopyFromModuleData here, so its
        /// closing CopyFrom copies the object onto itself.
        /// </summary>
        public void RestoreData(BinaryReader reader, int version)
        {
            CreateIFNotExistData();
            Data.RestoreData(reader, version);
            CopyFromModuleData(Data);
            AfterRestoreData();
        }

        /// <summary>
        /// The fields hold the live state, so they are copied into Data before it is serialized;
        /// without that, edits since the last sync would not be written.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            CreateIFNotExistData();
            UpdateToModuleData(Data);
            Data.WriteData(writer);
        }

        /// <summary>
        /// Besides setting the fields, also copies the given data into this module's own Data, so
        /// both match when the source is a different object.
        /// </summary>
        public virtual void CopyFromModuleData(ModuleData data)
        {
            Health = data.Health;
            HealthDamages = data.HealthDamages;
            BaseOptions = data.BaseOptions;
            Option = data.Option;
            Style = data.Style;
            TutorialReferID = data.TutorialReferID;
            ItemName = data.ItemName;
            RedemptionPrice = data.RedemptionPrice;
            Rarity = data.Rarity;
            ShortBriefText = data.ShortBriefText;
            LongBriefText = data.LongBriefText;

            CreateIFNotExistData();

            Data.CopyFrom(data);
        }

        public void UpdateToSelfModuleData()
        {
            CreateIFNotExistData();

            UpdateToModuleData(Data);
        }

        public virtual void UpdateToModuleData(ModuleData data)
        {
            data.Health = Health;
            data.HealthDamages = HealthDamages;
            data.BaseOptions = BaseOptions;
            data.Option = Option;
            data.Style = Style;
            data.TutorialReferID = TutorialReferID;
            data.ItemName = ItemName;
            data.RedemptionPrice = RedemptionPrice;
            data.Rarity = Rarity;
            data.ShortBriefText = ShortBriefText;
            data.LongBriefText = LongBriefText;
        }

        /// <summary>
        /// Replaces Data without touching the fields; CopyFromModuleData is needed afterwards if
        /// they must match.
        /// </summary>
        public void ForceSetData(ModuleData data)
        {
            Data = data;
        }

        /// <summary>
        /// Fraction of health still intact: Health 10 with 4 damage gives 0.6. Zero Health counts
        /// as fully capable and returns 1.
        /// </summary>
        public float Capability
        {
            get
            {
                if (Health <= 0)
                    return 1f;

                return (float)(Health - HealthDamages) / (float)Health;
            }
        }

        public bool IsBroken
        {
            get
            {
                return mIsBroken;
            }
            // OnDamaged or OnRepaired run only on an actual change, so setting the same value
            // every tick triggers nothing.
            set
            {
                if (value != mIsBroken)
                {
                    if (value)
                    {
                        OnDamaged();
                    }
                    else
                    {
                        OnRepaired();
                    }
                }

                mIsBroken = value;
            }
        }

        public bool IsManned { get; protected set; }

        public bool IsBeingRepaired { get; protected set; }

        public bool IsBeingExtinguished { get; set; }

        public bool IsOperating
        {
            get
            {
                return mIsOperating;
            }
            // OnOperated and OnInOperated fire only when the value changes; Start writes the
            // backing field directly, so no hook runs at startup.
            protected set
            {
                bool isOperating = value;
                if (mIsOperating != isOperating)
                {
                    mIsOperating = isOperating;
                    if (mIsOperating)
                    {
                        OnOperated();
                    }
                    else
                    {
                        OnInOperated();
                    }
                }
            }
        }

        public bool IsDisable { get; protected set; }

        public bool IsShortCircuit
        {
            get
            {
                return mShortCircuitCountdownTimer > 0f;
            }
        }

        public bool HasConsole
        {
            get
            {
                return ConsoleMountPoint != null;
            }
        }

        /// <summary>
        /// A crew keeps the module manned by calling this again before the timer lapses; the timer
        /// is 0.5 scaled by Time.timeScale, and OnShipUpdate counts it down by deltaTime and clears
        /// the crew once it runs out.
        /// </summary>
        public void Manned(Crew crew)
        {
            mMannedTimer = 0.5f * Time.timeScale;
            mMannedCrew = crew;
        }

        /// <summary>
        /// Same scheme as Manned with a 0.2 window; OnShipUpdate turns it into IsBeingRepaired.
        /// </summary>
        public void Repaired()
        {
            mRepairedTimer = 0.2f * Time.timeScale;
        }

        protected virtual void Awake()
        {
            SFXPlayer.AddSFXPlayerToGameObject(gameObject, AudioPriority.HighIfNotPlaying, AudioCurve.Logarithmic, false);

            Drawer = gameObject.GetComponent<ModuleDrawer>();
            
            if(Drawer != null)
            {
                Drawer.Module = this;
            }
        }

        /// <summary>
        /// Sets the broken flag through the backing field rather than the setter, so no ship
        /// reloads run; the drawer is switched with true here, while OnDamaged and OnRepaired pass
        /// false.
        /// </summary>
        void Start()
        {
            mIsOperating = false;

            if (Capability <= MINIMUM_CAPABILITY_TO_OPERATE)
            {
                mIsBroken = true;
            }
            else
            {
                mIsBroken = false;
            }

            if (Drawer != null)
            {
                if (!mIsBroken)
                {
                    Drawer.ChangeToNormal(true);
                }
                else
                {
                    Drawer.ChangeToDamaged(true);
                }
            }
        }

        /// <summary>
        /// Per-tick order: manning, repair status, broken and operating state, then debug toggles.
        /// Operating is evaluated after manning, so subclasses that operate only while manned see
        /// this tick's value.
        /// </summary>
        public virtual void OnShipUpdate(float deltaTime)
        {
            // Checking manning status
            if (mMannedTimer > 0f)
            {
                mMannedTimer -= deltaTime;
            }

            // The debug mirror is copied before the update, so it shows the previous tick's manned
            // state.
            DebugIsManned = IsManned;
            IsManned = mMannedTimer > 0f;

            if (!IsManned)
            {
                mMannedCrew = null;
            }

            // Checking repairing status
            if (mRepairedTimer > 0f)
            {
                mRepairedTimer -= deltaTime;
            }

            // Acts only on transitions: a starting repair shows the repair icon, and a repair that
            // ends outside battle with no damage left saves the player's team.
            if (IsBeingRepaired != mRepairedTimer > 0f)
            {
                IsBeingRepaired = mRepairedTimer > 0f;

                if (IsBeingRepaired)
                {
                    Battle.Current.ShowRepairIcon(this);
                }
                else if (!Battle.Current.IsInBattle() && HealthDamages <= 0)
                {
                    Hangar.Current.SaveTeam(Game.Current.Team, Game.Current.Team.ReferenceGuid);
                }
            }

            // Checking crew operating status
            if (Capability <= MINIMUM_CAPABILITY_TO_OPERATE)
            {
                // OnBecomeBroken runs before the setter, so it still sees IsBroken false; the
                // setter then triggers OnDamaged.
                if (!IsBroken)
                {
                    OnBecomeBroken();
                }

                IsBroken = true;
                IsOperating = false;
            }
            else
            {
                IsBroken = false;

                // A short circuit blocks operation; once the timer reaches zero it is clamped,
                // every spark is hidden, and operating is evaluated again on the next tick.
                if (mShortCircuitCountdownTimer > 0f)
                {
                    IsOperating = false;
                    mShortCircuitCountdownTimer -= deltaTime;

                    if (mShortCircuitCountdownTimer <= 0f)
                    {
                        mShortCircuitCountdownTimer = 0f;

                        for (int i = 0; i < Room.Blocks.Count; ++i)
                        {
                            mElectricShortCircuits[i].SetActive(false);
                        }
                    }
                }
                else
                {
                    UpdateIsOperatingStatus();
                }
            }

            UpdateEachDebugging();
        }

        protected void UpdateEachDebugging()
        {
            UpdateDebugFireDamage();
            UpdateDebugIceDamage();
            UpdateDebugShortCircuit();
        }

        public void EnableModule()
        {
            IsDisable = false;
        }

        public void DisableModule()
        {
            IsDisable = true;
        }

        protected virtual void UpdateIsOperatingStatus()
        {
            IsOperating = true;
        }

        /// <summary>
        /// Adds damage clamped so HealthDamages never exceeds Health: 8 damage plus 5 with Health
        /// 10 stores 10. The disabled sound plays when this hit brings capability to the threshold
        /// or below on a module not yet marked broken; IsBroken itself changes on the next
        /// OnShipUpdate or ForceCheckCapability.
        /// </summary>
        public virtual void OnReceiveDamage(byte damage)
        {
            Debug.Log("Module damaged: " + damage);
            bool wasBroken = IsBroken;

            int h = HealthDamages + damage;
            if (h >= Health)
            {
                h = Health;
            }

            HealthDamages = (byte)h;

            if (Capability <= MINIMUM_CAPABILITY_TO_OPERATE && !wasBroken)
            {
                CommonAudio.Instance.RoomDisabled(SfxPlayer);
            }
        }

        /// <summary>
        /// Adds to the existing damage with the same clamp as OnReceiveDamage, but plays no sound.
        /// </summary>
        public virtual void SetDamage(byte damage)
        {
            Debug.Log("Set damaged: " + damage);

            int h = HealthDamages + damage;
            if (h >= Health)
            {
                h = Health;
            }

            HealthDamages = (byte)h;
        }

        /// <summary>
        /// Applies the broken and operating rules of OnShipUpdate at once, without advancing any
        /// timer.
        /// </summary>
        public virtual void ForceCheckCapability()
        {
            if (Capability <= MINIMUM_CAPABILITY_TO_OPERATE)
            {
                if (!IsBroken)
                {
                    OnBecomeBroken();
                }

                IsBroken = true;
                IsOperating = false;
            }
            else
            {
                IsBroken = false;

                if (mShortCircuitCountdownTimer > 0f)
                {
                    IsOperating = false;
                }
                else
                {
                    UpdateIsOperatingStatus();
                }
            }
        }

        /// <summary>
        /// Accumulates fractional repair and removes only whole points: three calls of 0.4 reach
        /// 1.2, removing 1 damage and keeping 0.2. The operate sound plays when a module that was
        /// broken rises above the threshold in this call.
        /// </summary>
        public virtual void OnReceiveRepair(float repair)
        {
            float oriC = Capability;
            bool oriBroken = IsBroken;

            mAccumulateRepairPoint += repair;
            byte p = (byte)Mathf.FloorToInt(mAccumulateRepairPoint);
            mAccumulateRepairPoint -= p;

            int hd = HealthDamages - p;
            if (hd < 0)
            {
                hd = 0;
            }

            HealthDamages = (byte)hd;

            if (Capability > MINIMUM_CAPABILITY_TO_OPERATE && oriBroken && oriC < Capability)
            {
                CommonAudio.Instance.RoomOperate(SfxPlayer);
            }
        }

        public virtual void OnBattleStart()
        {

        }

        public virtual void OnBattleEnd()
        {

        }

        public virtual void OnReloadBonus(int iteration)
        {
        
        }

        public virtual void OnReloadShield()
        {

        }

        public virtual void OnReloadEvasion()
        {

        }

        public virtual void OnReloadAccuracy()
        {

        }

        public virtual void OnBeginMission(Mission mission)
        {
        
        }

        /// <summary>
        /// Subclass overrides call this base so the ship recomputes shield, evasion and accuracy on
        /// every operating change.
        /// </summary>
        protected virtual void OnOperated()
        {
            Ship.ReloadShield();
            Ship.ReloadEvasion();
            Ship.ReloadAccuracy();
        }

        protected virtual void OnInOperated()
        {
            Ship.ReloadShield();
            Ship.ReloadEvasion();
            Ship.ReloadAccuracy();
        }

        /// <summary>
        /// Invoked only by the IsBroken setter on a false-to-true change; OnRepaired mirrors it for
        /// the reverse change.
        /// </summary>
        protected void OnDamaged()
        {
            if (Drawer != null)
            {
                Drawer.ChangeToDamaged(false);
            }

            Ship.ReloadShield();
            Ship.ReloadEvasion();
            Ship.ReloadAccuracy();
        }

        protected void OnRepaired()
        {
            if (Drawer != null)
            {
                Drawer.ChangeToNormal(false);
            }

            Ship.ReloadShield();
            Ship.ReloadEvasion();
            Ship.ReloadAccuracy();
        }

        protected virtual void OnBecomeBroken()
        {
            Debug.Log("Broken became true");
        }

        /// <summary>
        /// Starts or restarts the outage with the given duration; the sparks are repositioned and
        /// shown on every call.
        /// </summary>
        public void ShortCircuit(float duration)
        {
            OnBeginShortCircuit();

            mShortCircuitCountdownTimer = duration;

            if (mElectricShortCircuitPrefab == null)
            {
                mElectricShortCircuitPrefab = Resources.Load("Prefab/Entity/ElectricShortCircuitSpark") as GameObject;
            }

            int count = Room.Blocks.Count;
            if (mElectricShortCircuits == null)
            {
                // The array size comes from the block count at the first call only.
                mElectricShortCircuits = new GameObject[count];

                for (int i = 0; i < count; ++i)
                {
                    mElectricShortCircuits[i] = GameObject.Instantiate(mElectricShortCircuitPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                    mElectricShortCircuits[i].transform.parent = Ship.transform;
                }
            }

            for (int i = 0; i < count; ++i)
            {
                // Places each spark over its block with the same 0.5 and 0.58 offsets that
                // GetLocalCenter uses, shifted by -5 in z.
                mElectricShortCircuits[i].transform.position = Room.Blocks[i].Position + new Vector3(0.5f, 0.58f, -5f);
                mElectricShortCircuits[i].SetActive(true);
            }
        }

        protected virtual void OnBeginShortCircuit()
        {

        }

        public virtual void UpdateModuleAppearance()
        {

        }

        public virtual bool HasTask()
        {
            return false;
        }

        public virtual int GetTaskPictureID()
        {
            return -1;
        }

        public virtual string GetTaskSpriteName()
        {
            return string.Empty;
        }

        public virtual string GetTaskName()
        {
            return null;
        }

        public virtual float GetTaskCooldown()
        {
            return 0f;
        }

        public virtual float GetTaskCoolDownTotal()
        {
            return 0f;
        }

        public virtual void ExecuteTask()
        {

        }

        public virtual float GetTaskDurationTime()
        {
            return 0f;
        }

        public virtual float GetTaskDurationLeftTime()
        {
            return 0f;
        }

        /// <summary>
        /// Horizontal midpoint of the room's blocks plus the block offsets: blocks at x 2, 3 and 4
        /// give 3.5. The y value comes from the first block plus 0.58, so the room needs at least
        /// one block.
        /// </summary>
        public Vector3 GetLocalCenter()
        {
            Vector3 localCenter = Vector3.zero;

            Room room = Room;

            float minX = float.MaxValue, maxX = float.MinValue;
            for (int l = room.Blocks.Count, j = 0; j < l; ++j)
            {
                float modBlockXPos = room.Blocks[j].LocalPosition.x;
                if (modBlockXPos >= maxX)
                {
                    maxX = modBlockXPos;
                }

                if (modBlockXPos <= minX)
                {
                    minX = modBlockXPos;
                }
            }

            localCenter.x = (maxX + minX) * 0.5f;
            localCenter.y = room.Blocks[0].LocalPosition.y;
            localCenter = new Vector3(localCenter.x + 0.5f, localCenter.y + 0.58f, 0f);

            return localCenter;
        }

        public Vector3 GetWorldCenter()
        {
            // Converts the ship-local centre with the ship's own transform helper.
            return Ship.ShipToWorldPosition(GetLocalCenter());
        }

        /// <summary>
        /// True when at most one block of the room has a console.
        /// </summary>
        public bool __VerifyInstalledConsoles__()
        {
            int count = 0;
            for (int i = 0; i < Room.Blocks.Count; ++i)
            {
                if (Room.Blocks[i].HasConsole)
                {
                    ++count;
                }
            }

            return count <= 1;
        }

        public virtual void FlipMannedEffect()
        {

        }

        /// <summary>
        /// Debug toggles are one-shot: each applies once, to the room's first block or to the
        /// module, then resets itself.
        /// </summary>
        private void UpdateDebugFireDamage()
        {
            if (DebugFireDamage)
            {
                Ship.AddFireDamage(Room.Blocks[0], 1);
                DebugFireDamage = false;
            }
        }

        private void UpdateDebugIceDamage()
        {
            if (DebugIceDamage)
            {
                Ship.AddIceDamage(Room.Blocks[0], DebugFreezeTime);
                DebugIceDamage = false;
            }
        }

        private void UpdateDebugShortCircuit()
        {
            if (DebugShortCircuit)
            {
                ShortCircuit(DebugShortCircuitTime);
                DebugShortCircuit = false;
            }
        }
    }
}
