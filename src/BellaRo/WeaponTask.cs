/*
 * Ties one weapon module of the ship to each WeaponTask, mans it with one crew and fires it at
 * enemy modules whenever it is ready. InitializeWeaponTask claims a weapon through the static
 * takenWeaponModules list shared by every instance, preferring the requested bullet type, so
 * separate tasks end up on separate weapons until ClearWeaponModuleCache empties the list. The
 * crew bookkeeping mirrors RoomOperateTask: InCharge moves the weapon from the waiting list into
 * mCrewWeaponMapping, Update walks the crew through move, arrival within 4 seconds and manning,
 * and finished crew are handed back through ReleaseFinishTaskCrew. Targets come from the captain's
 * focused modules when any exist, otherwise from a manned, random, weakest or strongest enemy
 * module.
 */
namespace BellaRo
{
    using System.Collections.Generic;

    using UnityEngine;

    public class WeaponTask : Task
    {
        private static byte[] weaponTypePriority = new byte[]
            {1, 2, 4, 5, 3};

        /// <summary>
        /// Weapons already claimed by any WeaponTask; an entry stays until ClearWeaponModuleCache
        /// runs, even after the task drops its crew.
        /// </summary>
        private static List<WeaponModule> takenWeaponModules = new List<WeaponModule>();

        private List<Crew> mCrews;

        private List<WeaponModule> mWaitingWeaponModulesForCrew;

        /// <summary>
        /// The claimed weapon, kept after it leaves the waiting list so ReportDebugStatus can still
        /// name it.
        /// </summary>
        private WeaponModule registeredWeaponModule;

        private bool mHasWeaponModule;

        private Dictionary<Crew, WeaponModule> mCrewWeaponMapping;

        // 0: start walking, 1:walking, 2: manning
        private Dictionary<Crew, int> mCrewState;

        private Dictionary<Crew, float> mCrewTimer;

        private List<Crew> mFinishTaskCrews;

        /// <summary>
        /// Must run before a fresh set of WeaponTasks initializes; otherwise weapons claimed
        /// earlier are skipped and tasks may find nothing free.
        /// </summary>
        public static void ClearWeaponModuleCache()
        {
            WeaponTask.takenWeaponModules.Clear();
        }

        public bool InitializeWeaponTask(Ship ship, TaskBasedCaptain captain, byte preferredWeaponType)
        {
            base.Initialize(ship, captain);
            this.mWaitingWeaponModulesForCrew = new List<WeaponModule>(1);

            List<WeaponModule> availableWeapons = new List<WeaponModule>();
            WeaponModule preferredWeapon = null;

            for (int i = 0; i < ship.Modules.Count; ++i)
            {
                // The cast assumes every module with the weapon room type is a WeaponModule and
                // throws InvalidCastException otherwise.
                if (ship.Modules[i].RoomType == Settings.ROOM_WEAPON)
                {
                    WeaponModule weapon = (WeaponModule) ship.Modules[i];

                    // The first untaken weapon of the preferred bullet type is claimed and ends
                    // the scan; every other weapon seen before it, taken or not, is kept as a
                    // fallback candidate.
                    if (weapon.BulletType == preferredWeaponType && !WeaponTask.takenWeaponModules.Contains(weapon))
                    {
                        preferredWeapon = weapon;
                        WeaponTask.takenWeaponModules.Add(weapon);
                        break;
                    }
                    else
                    {
                        availableWeapons.Add((WeaponModule) ship.Modules[i]);
                    }
                }
            }

            if (preferredWeapon == null)
            {
                if (availableWeapons.Count > 0)
                {
                    // the crew will get other weapon which not belonging to it's preferre weapon type 
                    foreach (WeaponModule weapon in availableWeapons)
                    {
                        // Example: weapons [W1 of type 2, W2 of type 1] with preferred type 3 and
                        // W1 already taken: nothing matches, W1 is skipped as taken and W2 is
                        // claimed.
                        if (!WeaponTask.takenWeaponModules.Contains(weapon))
                        {
                            this.mWaitingWeaponModulesForCrew.Add(weapon);
                            WeaponTask.takenWeaponModules.Add(weapon);
                            break;
                        }
                    }
                }
            }
            else
            {
                this.mWaitingWeaponModulesForCrew.Add(preferredWeapon);
            }

            // Each branch adds at most one weapon, so a task holds zero or one; the exception
            // guards that rule.
            if (this.mWaitingWeaponModulesForCrew.Count > 1)
            {
                throw new System.Exception("Multiple modules in one WeaponTask. This should not happen!");
            }

            // False when every weapon is taken or the ship has none; the crew collections exist
            // only after a true result.
            this.mHasWeaponModule = this.mWaitingWeaponModulesForCrew.Count > 0;
            if (this.mHasWeaponModule)
            {
                this.registeredWeaponModule = this.mWaitingWeaponModulesForCrew[0];

                this.mCrews = new List<Crew>(this.mWaitingWeaponModulesForCrew.Count);
                this.mCrewWeaponMapping = new Dictionary<Crew, WeaponModule>(this.mWaitingWeaponModulesForCrew.Count);
                this.mCrewState = new Dictionary<Crew, int>(this.mCrews.Count);
                this.mCrewTimer = new Dictionary<Crew, float>(this.mCrews.Count);
                this.mFinishTaskCrews = new List<Crew>();
            }

            return this.mHasWeaponModule;
        }

        public override bool InCharge(Crew crew)
        {
            if (!this.mHasWeaponModule)
            {
                return false;
            }

            if (this.mWaitingWeaponModulesForCrew.Count > 0)
            {
                WeaponModule module = null;
                for (int i = 0; i < this.mWaitingWeaponModulesForCrew.Count; ++i)
                {
                    // A crew already standing in the waiting weapon takes it; with one weapon per
                    // task the fallback to index 0 picks the same module anyway.
                    if (crew.Block != null && crew.Block.Module != null &&
                        crew.Block.Module == this.mWaitingWeaponModulesForCrew[i])
                    {
                        module = this.mWaitingWeaponModulesForCrew[i];
                        break;
                    }
                }

                if (module == null)
                {
                    module = this.mWaitingWeaponModulesForCrew[0];
                }

                this.mCrews.Add(crew);
                this.mCrewState.Add(crew, 0);
                this.mCrewTimer.Add(crew, 0f);
                this.mCrewWeaponMapping.Add(crew, module);
                this.mWaitingWeaponModulesForCrew.Remove(module);

                crew.AssignedTask = this;
                crew.AssignedTaskType = typeof(WeaponTask);
                crew.AssignedTaskBlock = module.Room.Blocks[0];

                return true;
            }
            return false;
        }

        public override Crew[] Dismiss(int amount)
        {
            // Example: amount 3 with one crew dismisses that crew and returns its weapon to the
            // waiting list; amount 0 or no crews returns null.
            int dropCount = Mathf.Min(amount, this.mCrews.Count);

            if (dropCount == 0)
            {
                return null;
            }

            Crew[] dismissedCrew = new Crew[dropCount];
            for (int i = 0; i < dropCount; ++i)
            {
                Crew crew = this.mCrews[0];

                this.mWaitingWeaponModulesForCrew.Add(this.mCrewWeaponMapping[crew]);
                this.mCrewWeaponMapping.Remove(crew);
                this.mCrewState.Remove(crew);
                this.mCrewTimer.Remove(crew);
                this.mCrews.Remove(crew);
                dismissedCrew[i] = crew;
            }

            return dismissedCrew;
        }

        public override Crew DismissByCrew(Crew crew)
        {
            if (this.mCrews.Contains(crew))
            {
                Crew dismissedCrew = crew;

                this.mWaitingWeaponModulesForCrew.Add(this.mCrewWeaponMapping[crew]);
                this.mCrewWeaponMapping.Remove(crew);
                this.mCrewState.Remove(crew);
                this.mCrewTimer.Remove(crew);
                this.mCrews.Remove(crew);

                return dismissedCrew;
            }
            return null;
        }


        public override bool IsRequireMoreCrew(out int amount)
        {
            // Asks for one crew per waiting weapon, which is never more than one.
            int count = this.mWaitingWeaponModulesForCrew.Count;
            if (count > 0)
            {
                amount = count;
                return true;
            }
            else
            {
                amount = 0;
                return false;
            }
        }

        public override void Update(float deltaTime)
        {
            if (!this.mHasWeaponModule)
            {
                return;
            }

            for (int i = 0; i < this.mCrews.Count; ++i)
            {
                Crew crew = this.mCrews[i];
                WeaponModule weapons = this.mCrewWeaponMapping[crew];
                int state = this.mCrewState[crew];
                float timer = this.mCrewTimer[crew];

                if (state == 0)
                {
                    // Skips MoveTo when the crew is already in the weapon room.
                    if (crew.Block != null && (crew.Block.Module != weapons) &&
                        (weapons != null))
                    {
                        crew.MoveTo(weapons.Room.Blocks[0]);
                    }

                    state = 1;
                    timer = 4f; // finish task if take 4 second to the weapon
                }
                else if (state == 1)
                {
                    // Arrival here counts on any block of the weapon module, not only the room's
                    // first block.
                    if (crew.Block != null && (crew.Block.Module == weapons) && (crew.Block.Module != null) &&
                        (weapons != null))
                    {
                        state = 2;
                        timer = 1f;
                    }
                    else
                    {
                        // Example: with deltaTime 0.5 the timer goes from 4 to 0 on the eighth
                        // frame, which meets the <= 0 test and marks the crew finished.
                        timer -= deltaTime;
                        if (timer <= 0)
                        {
                            if (!this.mFinishTaskCrews.Contains(crew))
                            {
                                this.mFinishTaskCrews.Add(crew);
                            }
                            timer = 0;
                        }
                    }
                }
                else if (state == 2)
                {
                    // Fires in every frame the weapon reports ready, choosing a fresh target each
                    // time.
                    if ((weapons != null) && weapons.IsReady)
                    {
                        Module enemyModule = null;

                        // Firing the weapon on enemy module
                        if (this.mCaptain.mFocusedAttackModules.Count > 0)
                        {
                            // Random.Range with int arguments excludes the upper bound, so every
                            // focused module can be picked and none past the end.
                            int randIndex = Random.Range(0, this.mCaptain.mFocusedAttackModules.Count);
                            enemyModule = this.mCaptain.mFocusedAttackModules[randIndex];
                        }
                        else
                        {
                            // If this is ion weapon, aim at the room which has crew if exists
                            if (weapons.BulletType == WeaponModuleData.BULLET_TYPE_BOMB)
                            {
                                enemyModule = TaskBasedCaptain.FindMannedModule(this.mCaptain.EnemyTeam.Ship);
                            }

                            // Reached when no focused targets exist and either the bullet type is
                            // not the bomb type or no manned module was found.
                            if (enemyModule == null)
                            {
                                // Random.value lies in 0 to 1: below 0.4 picks a random module,
                                // 0.4 up to 0.7 the weakest, the rest the strongest. Example: 0.55
                                // picks the weakest.
                                float chance = Random.value;
                                if (chance >= 0f && chance < 0.4f)
                                {
                                    enemyModule = TaskBasedCaptain.FindRandomModule(this.mCaptain.EnemyTeam.Ship);
                                }
                                else if (chance >= 0.4f && chance < 0.7f)
                                {
                                    enemyModule = TaskBasedCaptain.FindWeakestModule(this.mCaptain.EnemyTeam.Ship);
                                }
                                else
                                {
                                    enemyModule = TaskBasedCaptain.FindStrongestModule(this.mCaptain.EnemyTeam.Ship);
                                }
                            }
                        }

                        // Aims at the first block of the target module's room, so whichever finder
                        // ran has to have returned a module.
                        weapons.Fire(enemyModule.Room.Blocks[0]);
                    }
                }

                this.mCrewState[crew] = state;
                this.mCrewTimer[crew] = timer;

                // Unlike RoomOperateTask, unconsciousness is checked after the state step, so a
                // crew can still fire in the frame it goes down.
                if (crew.IsUnconcious() && !this.mFinishTaskCrews.Contains(crew))
                {
                    // finish task: crew is dead
                    this.mFinishTaskCrews.Add(crew);
                }
            }

            // Finished crew return the weapon to the waiting list but stay in mFinishTaskCrews
            // until ReleaseFinishTaskCrew; this loop reads mCrewWeaponMapping for every entry, so
            // that release has to happen before the next Update.
            if (this.mFinishTaskCrews.Count > 0)
            {
                for (int i = 0; i < this.mFinishTaskCrews.Count; ++i)
                {
                    Crew crew = this.mFinishTaskCrews[i];
                    this.mWaitingWeaponModulesForCrew.Add(this.mCrewWeaponMapping[crew]);
                    this.mCrewWeaponMapping.Remove(crew);
                    this.mCrewState.Remove(crew);
                    this.mCrewTimer.Remove(crew);
                    this.mCrews.Remove(crew);
                }
            }
        }

        public override bool HaveFinishTaskCrews()
        {
            return this.mFinishTaskCrews.Count > 0;
        }

        public override void ReleaseFinishTaskCrew(Crew[] canBeReleasedCrews, ref int index)
        {
            // Copies finished crew into the caller's array from index on, advancing index past
            // each one, then empties the list.
            for (int i = 0; i < this.mFinishTaskCrews.Count; ++i)
            {
                canBeReleasedCrews[index] = this.mFinishTaskCrews[i];
                index = index + 1;
            }

            this.mFinishTaskCrews.Clear();
        }

        public override int DistanceToTask(Crew crew)
        {
            int distance = int.MaxValue;
            for (int i = 0; i < this.mWaitingWeaponModulesForCrew.Count; ++i)
            {
                if (!crew.CanMoveTo(this.mWaitingWeaponModulesForCrew[i].Room.Blocks[0]))
                {
                    continue;
                }

                int curDistance = crew.DistanceToBlock(this.mWaitingWeaponModulesForCrew[i].Room.Blocks[0]);
                if (distance > curDistance)
                {
                    distance = curDistance;
                }
            }

            return distance;
        }

        public override void ReportDebugStatus(out string highlighted, out string normal)
        {
            string weaponName = string.Empty;
            {
                // Reads registeredWeaponModule, so this assumes InitializeWeaponTask returned
                // true.
                WeaponModule weapon = this.registeredWeaponModule;
                weaponName = weapon.BulletTypeShortName;
            }
            highlighted = GenerateHeadingDebugString("Weapon", weaponName);
            normal = GenerateDebugString(string.Empty, string.Empty, "In Charge", this.mCrews.Count != 0);
        }
    }
}
