/*
 * Runs an enemy ship's crew AI during battle by handing crew members to a priority-ordered list of
 * tasks. OnBattleStart must run first: it records the enemy team, copies the roster into the free
 * pool, sizes the release buffer, builds the health-monitoring task and the subclass's task list,
 * and orders the two hull checks. While hostile, OnUpdate calls ManageAI each frame and tests the
 * hull for escape or surrender; once the escape flag is set, it keeps trying to jump away. The
 * free pool, the tasks and each crew's Assigned fields are shared state that ManageAI keeps in
 * step as crews move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BellaRo {
    public abstract class TaskBasedCaptain : Captain {
        private Team mEnemyTeam;
        /// <summary>
        /// Two hull checks run one at a time, indexed by mCheckHullState; the one with the higher
        /// threshold goes first.
        /// </summary>
        protected Action<float>[] mCheckHullToEscapeOrSurrender;
        /// <summary>
        /// 0 or 1 selects the active hull check; 2 means both have fired and checking stops.
        /// </summary>
        protected int mCheckHullState;
        protected bool mIsBattleStarted;
        /// <summary>
        /// Set one second after WillEscape; from then on, OnUpdate attempts the jump every frame.
        /// </summary>
        protected bool mWillEscape;

        // for tasks
        protected List<Crew> mAvailableCrews;
        /// <summary>
        /// Tasks in priority order: a lower index is served first and may take crew from any higher
        /// index.
        /// </summary>
        protected List<Task> mTasks;
        /// <summary>
        /// Runs outside mTasks, and only when its Initialize succeeded, as recorded in
        /// isHealthModulePresent.
        /// </summary>
        protected HealthMonitoringTask healthMonitoringTask;
        protected bool isHealthModulePresent;

        // check if crew finish his task in an iteration
        // because there is a chance that a crew may be used in multiple task but only complete 1 task
        protected Crew[] mFinishTaskCrews;

        /// <summary>
        /// Null until OnBattleStart runs.
        /// </summary>
        public Team EnemyTeam { get { return mEnemyTeam; } }

        internal TaskBasedCaptain() {
            mEnemyTeam = null;
            mWillEscape = false;
            mCheckHullState = 0;
            mCheckHullToEscapeOrSurrender = new Action<float>[2];
            mIsBattleStarted = false;
            mFocusedAttackModules = new List<Module>(3);
        }

        /// <summary>
        /// Nothing happens before OnBattleStart or after OnBattleEnd, and ManageAI and the hull
        /// checks run only while hostile.
        /// </summary>
        public override void OnUpdate(float deltaTime) {
            if (mIsBattleStarted) {
                switch (State) {
                    case BattleState.NEUTRAL:
                    case BattleState.READY_TO_ESCAPE:
                    case BattleState.SURRENDER:
                        // yeah... do nothing
                        break;

                    case BattleState.HOSTILE:
                        if (mIsBattleStarted) {
                            ManageAI(deltaTime);
                            // check if ship willl Escape or Surrender
                            var remainHullPercent = (Team.Ship.Health - Team.Ship.HealthDamages) / (float)Team.Ship.Health * 100f;
                            // Only the current check runs each frame; when it fires it advances
                            // mCheckHullState, and at 2 both are done.
                            if (mCheckHullState < 2) {
                                mCheckHullToEscapeOrSurrender[mCheckHullState](remainHullPercent);
                            }
                        }
                        break;

                    default:
                        // yeah... do nothing
                        break;
                }

                // if captain marks for escape, perform that now
                if (State != BattleState.ESCAPED && State != BattleState.NEUTRAL && mWillEscape) {
                    var bridge = Team.Ship.FindModule(2) as BridgeModule;
                    var numberOfJumperCanJump = 0;
                    // Each condition is retried every frame until all hold; setting State to
                    // ESCAPED then stops further attempts.
                    if (bridge != null && Team.Ship.IsEngineReady() && bridge.CanDoJumping(out numberOfJumperCanJump, false)) {
                        mEscapeCountdownTimer = 0f;
                        State = BattleState.ESCAPED;
                        this.DidEscape();
                        RaiseEventOnDidEscape();
                    }
                }
            }
        }

        /// <summary>
        /// Fires once the hull is below EscapeHullPercent, with Mathf.Epsilon covering exact
        /// equality. A threshold of 0 or less, or a hull at 0, never fires; mCheckHullState then
        /// stays put and the other check never gets its turn.
        /// </summary>
        private void CheckHullToEscape(float remainHullPercent) {
            if (EscapeHullPercent > 0f && remainHullPercent > 0f) {
                bool isDone = false;
                if (remainHullPercent < EscapeHullPercent) {
                    isDone = true;
                } else if (Mathf.Abs(remainHullPercent - EscapeHullPercent) <= Mathf.Epsilon) {
                    isDone = true;
                }

                if (isDone) {
                    WillEscape();
                    RaiseEventOnWillEscape();
                    mCheckHullState++;
                }
            }
        }

        /// <summary>
        /// Same test against SurrenderHullPercent; Surrender as defined in this class does nothing,
        /// so only the event is raised.
        /// </summary>
        private void CheckHullToSurrender(float remainHullPercent) {
            if (SurrenderHullPercent > 0f && remainHullPercent > 0f) {
                bool isDone = false;
                if (remainHullPercent < SurrenderHullPercent) {
                    isDone = true;
                } else if (Mathf.Abs(remainHullPercent - SurrenderHullPercent) <= Mathf.Epsilon) {
                    isDone = true;
                }

                if (isDone) {
                    Surrender();
                    RaiseEventOnSurrender();
                    mCheckHullState++;
                }
            }
        }

        /// <summary>
        /// Ignores a module that is already listed, so each module appears once.
        /// </summary>
        public void AddFocusedAttackModule(Module module) {
            if (mFocusedAttackModules.Contains(module)) {
                return;
            }

            mFocusedAttackModules.Add(module);
        }

        public void RemoveFocusedAttackModule(Module module) {
            if (mFocusedAttackModules.Contains(module)) {
                mFocusedAttackModules.Remove(module);
            }
        }

        /// <summary>
        /// Starts a coroutine on the ship, so the one-second delay runs in Unity's coroutine
        /// scheduler rather than in OnUpdate.
        /// </summary>
        protected override void WillEscape() {
            this.Team.Ship.StartCoroutine(this.__WillEscape());
        }

        IEnumerator __WillEscape() {
            const float WAIT_FOR_ESCAPE = 1f;
            yield return new WaitForSeconds(WAIT_FOR_ESCAPE);
            mWillEscape = true;
        }

        // we don't need to give a crew to help during escape
        protected override void DidEscape() {}

        // we don't need to surrender for now
        protected override void Surrender() {}

        /// <summary>
        /// Only the HOSTILE state lets OnUpdate run ManageAI and the hull checks.
        /// </summary>
        public override void MakeHostile() {
            this.State = BattleState.HOSTILE;
            // Setup UI in BattleUI to Hostile
            BattleUI.Current.SetEnemyHostile();
        }

        public override void MakeNeutral() {
            this.State = BattleState.NEUTRAL;
            BattleUI.Current.SetEnemyNeutral();
        }

        /// <summary>
        /// Unsubscribes itself on the first death event of a crew from this team.
        /// </summary>
        void Crew_OnDie(Crew crew) {
            if (crew.Team == this.Team) {
                crew.OnDie -= Crew_OnDie;
            }
        }

        /// <summary>
        /// Copies the roster so tasks can take crews out of mAvailableCrews without touching
        /// Team.CrewsOnBoard.
        /// </summary>
        public override void OnBattleStart() {
            mEnemyTeam = this.Team.EnemyTeam;

            mAvailableCrews = new List<Crew>(this.Team.CrewsOnBoard.Count);
            for (int i = 0; i < this.Team.CrewsOnBoard.Count; i++) {
                mAvailableCrews.Add(this.Team.CrewsOnBoard[i]);
            }

            // Sized to the crew count at battle start; ManageAI writes every crew released in one
            // frame here, so at most one slot per crew is needed.
            mFinishTaskCrews = new Crew[this.Team.CrewsOnBoard.Count];

            healthMonitoringTask = new HealthMonitoringTask();
            isHealthModulePresent = healthMonitoringTask.Initialize(this.Team.Ship, this);
            // Called before InitializeTaskHierarchy, so the WeaponTasks created there are
            // initialized after the clear.
            WeaponTask.ClearWeaponModuleCache();

            mTasks = new List<Task>();
            InitializeTaskHierarchy();

            mCheckHullState = 0;
            // Example: escape at 40 and surrender at 20 checks escape first; on a tie, surrender
            // goes first.
            if (EscapeHullPercent > SurrenderHullPercent) {
                mCheckHullToEscapeOrSurrender[0] = CheckHullToEscape;
                mCheckHullToEscapeOrSurrender[1] = CheckHullToSurrender;
            } else {
                mCheckHullToEscapeOrSurrender[0] = CheckHullToSurrender;
                mCheckHullToEscapeOrSurrender[1] = CheckHullToEscape;
            }
            // OnUpdate does nothing until this flag is set.
            mIsBattleStarted = true;
        }

        protected abstract void InitializeTaskHierarchy();

        /// <summary>
        /// WeaponTask receives arg as its preferred weapon type, and every other type ignores arg.
        /// The task is returned even when its Initialize refused it and it was not added to mTasks.
        /// </summary>
        protected T AddTask<T>(byte arg = 0) where T: Task, new() {
            T task = new T();
            if (typeof(WeaponTask) == typeof(T)) {
                var weaponTask = task as WeaponTask;
                AddWeaponTaskToList(weaponTask, arg);
            } else {
                AddTaskToList(task);
            }
            return task;
        }

        void AddTaskToList(Task task) {
            bool ret = task.Initialize(this.Team.Ship, this);
            if (ret) {
                mTasks.Add(task);
            }
        }

        void AddWeaponTaskToList(WeaponTask weaponTask, byte preferredWeaponType) {
            bool ret = weaponTask.InitializeWeaponTask(this.Team.Ship, this, preferredWeaponType);
            if (ret) {
                mTasks.Add(weaponTask);
            }
        }

        /// <summary>
        /// Removing a handler that isn't subscribed has no effect in C#, so every crew can be
        /// unsubscribed without a check.
        /// </summary>
        public override void OnBattleEnd() {
            for (int i = this.Team.CrewsOnBoard.Count - 1; i >= 0; i--) {
                if (i < this.Team.CrewsOnBoard.Count) {
                    this.Team.CrewsOnBoard[i].OnDie -= Crew_OnDie;
                }
            }
            mIsBattleStarted = false;
        }

        /// <summary>
        /// The lowest Capability wins and the strict comparison keeps the first module on ties;
        /// returns null when the ship has no modules.
        /// </summary>
        internal static Module FindWeakestModule(Ship ship) {
            Module weakestModule = null;

            for (int i = 0; i < ship.Modules.Count; i++) {
                Module module = ship.Modules[i];
                if (weakestModule == null) {
                    weakestModule = module;
                } else if (module.Capability < weakestModule.Capability) {
                    weakestModule = module;
                }
            }

            return weakestModule;
        }

        /// <summary>
        /// Mirrors FindWeakestModule: the highest Capability wins, the first module wins ties, and
        /// no modules gives null.
        /// </summary>
        internal static Module FindStrongestModule(Ship ship) {
            Module strongestModule = null;

            for (int i = 0; i < ship.Modules.Count; i++) {
                Module module = ship.Modules[i];
                if (strongestModule == null) {
                    strongestModule = module;
                } else if (module.Capability > strongestModule.Capability) {
                    strongestModule = module;
                }
            }

            return strongestModule;
        }

        /// <summary>
        /// Picks one crew member at random, so repeated calls can return different modules; returns
        /// null when there is no crew or the chosen crew stands on no block.
        /// </summary>
        internal static Module FindMannedModule(Ship ship) {
            if (ship.Team.CrewsOnBoard.Count <= 0) {
                return null;
            }

            int randomCrew = Random.Range(0, ship.Team.CrewsOnBoard.Count);
            var crew = ship.Team.CrewsOnBoard[randomCrew];
            if (crew.Block == null) {
                return null;
            }

            return ship.Team.CrewsOnBoard[randomCrew].Block.Module;
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the index is always valid,
        /// but the ship needs at least one module.
        /// </summary>
        internal static Module FindRandomModule(Ship ship) {
            return ship.Modules[Random.Range(0, ship.Modules.Count)];
        }

        /// <summary>
        /// Order per frame: update all tasks, release finished crews into the pool, move injured
        /// crews to the health task, then fill tasks in priority order.
        /// </summary>
        protected virtual void ManageAI(float deltaTime) {
            if (isHealthModulePresent) {
                healthMonitoringTask.Update(deltaTime);
            }

            // All tasks update before any release, so each task's finished list is complete for
            // this frame; the loop index also selects the debugger row.
            for (int i = 0; i < mTasks.Count; i++) {
                Task task = mTasks[i];
                task.Update(deltaTime);
                GUIDebugTask(task, i);
            }

            // first, check if there is any crew who finish the task
            // then put them to mAvailableCrews list
            int index = 0;
            for (int i = 0; i < mTasks.Count; i++) {
                var task = mTasks[i];
                if (task.HaveFinishTaskCrews()) {
                    task.ReleaseFinishTaskCrew(mFinishTaskCrews, ref index);
                }
            }

            if (isHealthModulePresent && healthMonitoringTask.HaveFinishTaskCrews()) {
                healthMonitoringTask.ReleaseFinishTaskCrew(mFinishTaskCrews, ref index);
            }

            // Clears each released crew's assignment. Unconscious crews are not returned to the
            // pool, and each slot is nulled for reuse next frame.
            for (int i = 0; i < index; i++) {
                if (mFinishTaskCrews[i] != null) {
                    mFinishTaskCrews[i].AssignedTaskType = null;
                    mFinishTaskCrews[i].AssignedTaskBlock = null;
                    mFinishTaskCrews[i].AssignedTask = null;
                    if (!mFinishTaskCrews[i].IsUnconcious()) {
                        mAvailableCrews.Add(mFinishTaskCrews[i]);
                    }
                    mFinishTaskCrews[i] = null;
                }
            }

            // Check if there is any injured crew
            // Only Health Monitoring Task can do it, if module is present on ship
            if (isHealthModulePresent) {
                // An injured crew is first pulled out of its current task; the Add followed by
                // Remove leaves mAvailableCrews correct whether the crew was assigned or idle.
                var injuredCrews = healthMonitoringTask.InjuredCrew();
                foreach (var crew in injuredCrews) {
                    if (crew.AssignedTask != null) {
                        crew.AssignedTask.DismissByCrew(crew);
                        mAvailableCrews.Add(crew);
                        crew.AssignedTask       = null;
                        crew.AssignedTaskType   = null;
                        crew.AssignedTaskBlock  = null;
                    }
                    healthMonitoringTask.InCharge(crew);
                    mAvailableCrews.Remove(crew);
                }
            }


            // check available crew
            // if crew didn't reach task position, don't put them in
            // remove from available crew

            for (int i = 0; i < mTasks.Count; i++) {
                Task task = mTasks[i];
                int amount = 0;
                // Tasks are visited in priority order, so earlier tasks get the pool first.
                if (task.IsRequireMoreCrew(out amount)) {
                    int availableCrews = mAvailableCrews.Count;
                    if (availableCrews < amount) {
                        // check task have priority lower than this task to see if we can take crew from them
                        for (int j = mTasks.Count-1; j > i; j--) {
                            var lowerTask = mTasks[j];
                            // Asks only for the shortfall, starting from the lowest-priority task.
                            // Example: amount 3 with 1 free crew asks the last task for 2; if it
                            // returns 1, the next task up is asked for 1.
                            var dismissCrews = lowerTask.Dismiss(amount - availableCrews);
                            if (dismissCrews != null) {
                                for (int k = 0; k < dismissCrews.Length; k++) {
                                    Debug.LogFormat("[ManageAI] dismiss crew {0} from task {1}", dismissCrews[k].CrewName, task.GetType().ToString());
                                    availableCrews++;
                                    mAvailableCrews.Add(dismissCrews[k]);
                                    // Dismissed crews are cleared here because
                                    // FireExtinguishTask.Dismiss, for one, leaves these fields
                                    // set.
                                    dismissCrews[k].AssignedTaskType = null;
                                    dismissCrews[k].AssignedTaskBlock = null;
                                    dismissCrews[k].AssignedTask = null;
                                }

                                if (amount - availableCrews <= 0) {
                                    break;
                                }
                            }
                        }
                    }

                    // look for crew that near that task to put into
                    int limit = Mathf.Min(availableCrews, amount);
                    // Each round gives the task the pool crew with the smallest DistanceToTask,
                    // and the strict comparison keeps the earlier crew on ties.
                    for (int j = 0; j < limit; j++) {
                        Crew availableCrew = null;
                        int minDistance = int.MaxValue;
                        foreach (var crew in mAvailableCrews) {
                            int distance = task.DistanceToTask(crew);
                            if (minDistance > distance) {
                                minDistance = distance;
                                availableCrew = crew;
                            }
                        }
                        // No pool crew can reach the task, so this round is skipped.
                        if (minDistance == int.MaxValue) {
                            continue;
                        }
                        if (availableCrew == null) {
                            // availableCrew is set whenever minDistance drops below int.MaxValue,
                            // so this throw only guards an impossible state.
                            throw new System.Exception("Should not happen at all!");
                        }
                        bool ret = task.InCharge(availableCrew);
                        // A refused crew stays in the pool for later tasks.
                        if (ret) {
                            mAvailableCrews.Remove(availableCrew);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The row index equals the task's position in mTasks, so the debugger lists tasks in
        /// priority order.
        /// </summary>
        private void GUIDebugTask(Task task, int index) {
            string highlighted;
            string normal;
            task.ReportDebugStatus(out highlighted, out normal);

            var captainDebug = CaptainDebugger.Instance;
            DebugOnInspector debugger = captainDebug.Debugger;

            debugger.ReplaceLine(index, highlighted, normal);
        }
    }
}
