/*
 * Runs a pool of modules of type T, each manned by at most one crew: modules without crew sit in
 * mWaitingModulesForCrew, and InCharge moves one of them into mCrewModuleMapping for the crew it
 * is given. Update walks each crew from state 0 (order the move) through 1 (arrive within 4
 * seconds) to 2 (man the module until CheckExitCondition says to leave). Timed-out, unconscious or
 * exiting crew go to mFinishTaskCrews and their modules return to the waiting list, the same undo
 * that Dismiss and DismissByCrew perform. RepairTask narrows this through the two virtual
 * conditions, so crew goes only to broken modules not under repair and only while the module
 * FindModule(6) returns is unmanned.
 */
namespace BellaRo
{
    using System.Collections.Generic;

    using UnityEngine;

    public class RoomOperateTask<T> : Task where T : Module
    {
        // Describe data structure:
        // We use this strucure to organize crew for assigning job
        // e.g.
        // in shield operation, if there are 3 crews,
        // mCrews[0]--------mCrewModuleMapping[0]--------mWaitingModulesForCrew[0]

        // mWaitingModulesForCrew: pending modules:this list contains modules that do not have crew.
        protected List<Crew> mCrews;

        // pending modules
        protected List<T> mWaitingModulesForCrew;

        /// <summary>
        /// True when Initialize found at least one T module; the collections below are created only
        /// then, so members that skip this check assume Initialize succeeded.
        /// </summary>
        protected bool mHasModule;

        // mCrew and module availiable
        protected Dictionary<Crew, T> mCrewModuleMapping;

        // 0: start walking, 1:walking, 2: manning
        protected Dictionary<Crew, int> mCrewState;

        /// <summary>
        /// Per-crew seconds left to reach the module's first block while in state 1.
        /// </summary>
        protected Dictionary<Crew, float> mCrewTimer;

        // crew which have finish their mission.
        protected List<Crew> mFinishTaskCrews;

        public override bool Initialize(Ship ship, TaskBasedCaptain captain)
        {
            base.Initialize(ship, captain);
            this.mWaitingModulesForCrew = new List<T>(2);

            // Every module of type T whose room has a first block joins the waiting list; the list
            // size caps how many crew the task can hold at once.
            for (int i = 0; i < ship.Modules.Count; ++i)
            {
                // check Task Type.
                if (ship.Modules[i] is T)
                {
                    Block block = ship.Modules[i].Room.Blocks[0];
                    if (block != null)
                    {
                        this.mWaitingModulesForCrew.Add(ship.Modules[i] as T);
                    }
                }
            }

            this.mHasModule = this.mWaitingModulesForCrew.Count > 0;
            if (this.mHasModule)
            {
                this.mCrews = new List<Crew>(this.mWaitingModulesForCrew.Count);
                this.mCrewModuleMapping = new Dictionary<Crew, T>(this.mWaitingModulesForCrew.Count);
                this.mCrewState = new Dictionary<Crew, int>(this.mCrews.Count);
                this.mCrewTimer = new Dictionary<Crew, float>(this.mCrews.Count);
                this.mFinishTaskCrews = new List<Crew>(this.mCrews.Count);
            }

            return this.mHasModule;
        }

        /// <summary>
        /// Called for each waiting module; returning false stops new crew being requested for that
        /// module.
        /// </summary>
        protected virtual bool CheckEnterCondition(Module module)
        {
            return true;
        }

        /// <summary>
        /// Hands out one waiting module per call, preferring modules that pass the enter condition;
        /// a crew already standing in such a waiting module is given that one.
        /// </summary>
        public override bool InCharge(Crew crew)
        {
            if (!this.mHasModule)
            {
                return false;
            }

            // Assign the pending module to the crew.
            if (this.mWaitingModulesForCrew.Count > 0)
            {
                T module = null;
                // First pass: a crew already standing in a waiting module that passes
                // CheckEnterCondition keeps that module and needs no walk.
                for (int i = 0; i < this.mWaitingModulesForCrew.Count; ++i)
                {
                    // If crew was assigned to the module before, the crew will return to the module.
                    if (crew.Block.Module == this.mWaitingModulesForCrew[i] && this.CheckEnterCondition(this.mWaitingModulesForCrew[i]))
                    {
                        module = this.mWaitingModulesForCrew[i];
                        break;
                    }
                }

                // Runs only if the first pass found nothing and takes the first passing module; if
                // none passes, index 0 is used regardless. Example: waiting [A, B] both passing, a
                // crew in B gets B, a crew elsewhere gets A; with neither passing, the crew gets
                // A.
                for (int i = 0; module == null && i < this.mWaitingModulesForCrew.Count; ++i)
                {
                    if (this.CheckEnterCondition(this.mWaitingModulesForCrew[i]))
                    {
                        module = this.mWaitingModulesForCrew[i];
                    }
                }

                if (module == null)
                {
                    module = this.mWaitingModulesForCrew[0];
                }

                // All four records are added together; Dictionary.Add throws if the crew is
                // already a key, so a crew must be dismissed before being put in charge again.
                this.mCrews.Add(crew);
                this.mCrewState.Add(crew, 0);
                this.mCrewTimer.Add(crew, 0f);
                this.mCrewModuleMapping.Add(crew, module);
                this.mWaitingModulesForCrew.Remove(module);

                crew.AssignedTask = this;
                crew.AssignedTaskType = typeof(RoomOperateTask<T>);
                crew.AssignedTaskBlock = module.Room.Blocks[0];

                return true;
            }
            return false;
        }

        public override Crew[] Dismiss(int amount)
        {
            if (!this.mHasModule)
            {
                return null;
            }

            // Crews are dropped from the front of mCrews, earliest assigned first. Example: amount
            // 5 with 2 crews drops both; amount 0 or no crews returns null.
            int dropCount = Mathf.Min(amount, this.mCrews.Count);

            if (dropCount == 0)
            {
                return null;
            }

            Crew[] dismissedCrew = new Crew[dropCount];
            for (int i = 0; i < dropCount; ++i)
            {
                Crew crew = this.mCrews[0];

                // The crew's module goes back to the waiting list as its mapping entry is removed,
                // so each module sits in exactly one of the two places.
                this.mWaitingModulesForCrew.Add(this.mCrewModuleMapping[crew]);
                this.mCrewModuleMapping.Remove(crew);
                this.mCrewState.Remove(crew);
                this.mCrewTimer.Remove(crew);
                this.mCrews.Remove(crew);
                dismissedCrew[i] = crew;

                Debug.LogFormat("[{0}] {1} dismissed", this.GetType().ToString(), crew.CrewName);
            }

            return dismissedCrew;
        }

        public override Crew DismissByCrew(Crew crew)
        {
            // A crew this task does not hold gets null and leaves every record untouched.
            if (this.mCrews.Contains(crew))
            {
                Crew dismissedCrew = crew;

                this.mWaitingModulesForCrew.Add(this.mCrewModuleMapping[crew]);
                this.mCrewModuleMapping.Remove(crew);
                this.mCrewState.Remove(crew);
                this.mCrewTimer.Remove(crew);
                this.mCrews.Remove(crew);

                Debug.LogFormat("[{0}] {1} dismissed specific", this.GetType().ToString(), crew.CrewName);

                return dismissedCrew;
            }
            return null;
        }

        public override bool IsRequireMoreCrew(out int amount)
        {
            // The amount can be smaller than the waiting list when some modules fail
            // CheckEnterCondition, though InCharge still hands out a failing module when nothing
            // passes.
            int count = 0;
            // Only waiting modules that pass the enter condition ask for crew.
            for (int i = 0; i < this.mWaitingModulesForCrew.Count; ++i)
            {
                if (this.CheckEnterCondition(this.mWaitingModulesForCrew[i]))
                {
                    count = count + 1;
                }
            }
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
            if (!this.mHasModule)
            {
                return;
            }

            for (int i = 0; i < this.mCrews.Count; ++i)
            {
                Crew crew = this.mCrews[i];
                // Unconscious crew are marked finished before any state handling and skip the rest
                // of the loop body.
                if (crew.IsUnconcious())
                {
                    if (!this.mFinishTaskCrews.Contains(crew))
                    {
                        this.mFinishTaskCrews.Add(crew);
                    }
                    continue;
                }
                T module = this.mCrewModuleMapping[crew];
                int state = this.mCrewState[crew];
                float timer = this.mCrewTimer[crew];

                // Assign crew to the module
                if (state == 0)
                {
                    if (crew.Block.Module != module)
                    {
                        Debug.LogFormat("[{0}] Move {1} to target block", this.GetType().ToString(), crew.CrewName);
                        crew.MoveTo(module.Room.Blocks[0]);
                    }

                    state = 1;
                    timer = 4f; // finish task if take 4 second to the module
                }
                else if (state == 1)
                {
                    // Arrival means standing on the room's first block exactly, not merely
                    // anywhere inside the module.
                    if (crew.Block == module.Room.Blocks[0])
                    {
                        Debug.LogFormat("[{0}] {1} reach target block", this.GetType().ToString(), crew.CrewName);
                        state = 2;
                    }
                    else
                    {
                        // Example: with deltaTime 0.5 the timer goes from 4 to 0 after eight
                        // frames, which is not below 0, so the crew is marked finished on the
                        // ninth.
                        timer -= deltaTime;
                        if (timer < 0)
                        {
                            this.mFinishTaskCrews.Add(crew);
                            timer = 0;
                        }
                    }
                }
                else if (state == 2)
                {
                    // The base CheckExitCondition always returns false, so unless a subclass
                    // overrides it the crew keeps manning until dismissed or unconscious.
                    if (this.CheckExitCondition(crew))
                    {
                        this.mFinishTaskCrews.Add(crew);
                    }
                }

                this.mCrewState[crew] = state;
                this.mCrewTimer[crew] = timer;
            }

            // Finished crew leave every record and their modules return to the waiting list, but
            // they stay in mFinishTaskCrews until ReleaseFinishTaskCrew clears it; this loop reads
            // mCrewModuleMapping for every entry, so the list must be released before the next
            // Update.
            if (this.mFinishTaskCrews.Count > 0)
            {
                for (int i = 0; i < this.mFinishTaskCrews.Count; ++i)
                {
                    Crew crew = this.mFinishTaskCrews[i];
                    this.mWaitingModulesForCrew.Add(this.mCrewModuleMapping[crew]);
                    this.mCrewModuleMapping.Remove(crew);
                    this.mCrewState.Remove(crew);
                    this.mCrewTimer.Remove(crew);
                    this.mCrews.Remove(crew);
                    Debug.LogFormat("[{0}] {1} finish task", this.GetType().ToString(), crew.CrewName);
                }
            }
        }

        protected virtual bool CheckExitCondition(Crew crew)
        {
            return false;
        }

        public override bool HaveFinishTaskCrews()
        {
            return this.mFinishTaskCrews.Count > 0;
        }

        public override int DistanceToTask(Crew crew)
        {
            // Returns the shortest distance to any reachable waiting module, or int.MaxValue when
            // no module is waiting or none is reachable.
            int distance = int.MaxValue;
            for (int i = 0; i < this.mWaitingModulesForCrew.Count; ++i)
            {
                if (!crew.CanMoveTo(this.mWaitingModulesForCrew[i].Room.Blocks[0]))
                {
                    continue;
                }

                int curDistance = crew.DistanceToBlock(this.mWaitingModulesForCrew[i].Room.Blocks[0]);
                if (distance > curDistance)
                {
                    distance = curDistance;
                }
            }

            return distance;
        }

        public override void ReleaseFinishTaskCrew(Crew[] canBeReleasedCrews, ref int index)
        {
            // Writes each finished crew from index onward, so the caller's array needs room for
            // all of them; index ends one past the last written entry.
            for (int i = 0; i < this.mFinishTaskCrews.Count; ++i)
            {
                canBeReleasedCrews[index] = this.mFinishTaskCrews[i];
                index = index + 1;
            }

            this.mFinishTaskCrews.Clear();
        }

        public override void ReportDebugStatus(out string highlighted, out string normal)
        {
            highlighted = GenerateHeadingDebugString("Operate", typeof(T).Name);
            normal = GenerateDebugString(string.Empty, string.Empty, "In Charge", this.mCrews.Count != 0);
        }
    }

    public class RepairTask<T> : RoomOperateTask<T> where T : Module
    {
        /// <summary>
        /// Filled lazily on the first CheckEnterCondition call, and read by CheckExitCondition.
        /// </summary>
        private EngineeringModule mCachedEngineeringModule;

        /// <summary>
        /// Makes the FindModule(6) lookup happen once even when it returns null, so a ship without
        /// that module is not searched every call.
        /// </summary>
        private bool mFindEngineeringModuleOnce;

        protected override bool CheckEnterCondition(Module module)
        {
            if (!this.mFindEngineeringModuleOnce && this.mCachedEngineeringModule == null)
            {
                Module engineeringRoom = this.mShip.FindModule(6);
                if (engineeringRoom != null)
                {
                    this.mCachedEngineeringModule = engineeringRoom as EngineeringModule;
                }
                this.mFindEngineeringModuleOnce = true;
            }

            // While that module is manned, no module asks for repair crew at all.
            if (this.mCachedEngineeringModule != null && this.mCachedEngineeringModule.IsManned)
            {
                return false;
            }

            // Only broken modules not already being repaired take crew.
            if (module.IsBroken && (!module.IsBeingRepaired))
            {
                return true;
            }
            return false;
        }

        protected override bool CheckExitCondition(Crew crew)
        {
            // Crew leaves as soon as the cached module becomes manned, or when the module it
            // stands in has no HealthDamages left; the cache was filled by CheckEnterCondition,
            // which InCharge runs before any crew gets here.
            if (this.mCachedEngineeringModule != null && this.mCachedEngineeringModule.IsManned)
            {
                return true;
            }

            if (crew.Block.Module.HealthDamages <= 0)
            {
                return true;
            }

            return false;
        }

        public override int DistanceToTask(Crew crew)
        {
            int distance = int.MaxValue;
            for (int i = 0; i < this.mWaitingModulesForCrew.Count; ++i)
            {
                if (!crew.CanMoveTo(this.mWaitingModulesForCrew[i].Room.Blocks[0]))
                {
                    continue;
                }

                int curDistance = crew.DistanceToBlock(this.mWaitingModulesForCrew[i].Room.Blocks[0]);
                if (distance > curDistance)
                {
                    distance = curDistance;
                }
            }

            return distance;
        }

        public override void ReportDebugStatus(out string highlighted, out string normal)
        {
            highlighted = GenerateHeadingDebugString("Repair", typeof(T).Name);
            normal = GenerateDebugString(string.Empty, string.Empty, "Repairing", this.mCrews.Count != 0);
        }
    }
}
