/*
 * Sends one crew member to each burning block that has no crew yet, and releases the crew once the
 * fire is out or a time limit runs out. InCharge pairs a crew with the oldest waiting block.
 * Update moves each pair through a small state machine, moves finished crews into a release list,
 * and rescans the ship's fire damages to refill the waiting list. The captain must call
 * ReleaseFinishTaskCrew after each Update. Update's release loop looks up every crew in the
 * finished list in the crew-to-block map, and those entries are already gone after one pass.
 */
using System.Collections.Generic;
using UnityEngine;


namespace BellaRo {
    public class FireExtinguishTask : Task {
        /// <summary>
        /// Crews currently assigned, in assignment order; Dismiss takes from the front.
        /// </summary>
        private List<Crew>                  mCrews;
        /// <summary>
        /// Crews whose work ended; Update has already removed them from every other collection, and
        /// ReleaseFinishTaskCrew hands them back.
        /// </summary>
        private List<Crew>                  mFinishedExtinguishCrews;
        /// <summary>
        /// Burning blocks with no assigned crew, in the order Update found them; IsRequireMoreCrew
        /// asks for one crew per entry.
        /// </summary>
        private List<Block>                 mFireDamageBlocksWaitForCrew;

        private Dictionary<Crew, Block>     mCrewFireDamageBlockMapping;
        /// <summary>
        /// Per-crew step: 0 just assigned, 1 walking to the block, 2 fighting the fire, 3 done and
        /// waiting for release.
        /// </summary>
        private Dictionary<Crew, int>       mCrewState;
        /// <summary>
        /// Per-crew countdown in seconds: 4 for the walk, 5 for the fire.
        /// </summary>
        private Dictionary<Crew, float>     mCrewTimer;
        /// <summary>
        /// Used only by Initialize to decide whether this task stays active.
        /// </summary>
        private EngineeringModule           mEngineeringModule;

        public FireExtinguishTask() : base() {}

        #region Override Functions
        /// <summary>
        /// Takes the front waiting block, which is not necessarily the one DistanceToTask found
        /// nearest, so the list must be non-empty. ManageAI keeps that rule by calling this at most
        /// as many times as IsRequireMoreCrew reported. Dictionary.Add throws if the crew is
        /// already mapped.
        /// </summary>
        public override bool InCharge(Crew crew) {
            var block = mFireDamageBlocksWaitForCrew[0];
            mFireDamageBlocksWaitForCrew.RemoveAt(0);

            mCrewFireDamageBlockMapping.Add(crew, block);
            mCrewState.Add(crew, 0);
            mCrewTimer.Add(crew, 0f);
            mCrews.Add(crew);
            crew.AssignedTask = this;
            crew.AssignedTaskType = typeof(FireExtinguishTask);
            crew.AssignedTaskBlock = block;

            return true;
        }

        /// <summary>
        /// Hands back up to amount crews, oldest first, or null when there are no crews or amount
        /// is zero. Their blocks are not put back in the waiting list here; the scan at the end of
        /// the next Update finds them untended and queues them again. The crews' Assigned fields
        /// stay set for the caller to clear.
        /// </summary>
        public override Crew[] Dismiss(int amount) {
            int min = Mathf.Min(mCrews.Count, amount);
            if (min == 0) {
                return null;
            }
            var crewsToBeTakenOut = new Crew[min];
            for (int i = 0; i < min; i++) {
                var crew = mCrews[0];
                var block = mCrewFireDamageBlockMapping[crew];
                mCrewFireDamageBlockMapping.Remove(crew);
                mCrewState.Remove(crew);
                mCrewTimer.Remove(crew);
                mCrews.Remove(crew);
                crewsToBeTakenOut[i] = crew;
            }

            return crewsToBeTakenOut;
        }

        /// <summary>
        /// Removes one crew from every per-crew collection and returns it, or returns null when the
        /// crew isn't assigned here. Like Dismiss, it leaves the block for Update's scan to
        /// requeue.
        /// </summary>
        public override Crew DismissByCrew(Crew crew) {
            if (mCrews.Contains(crew)) {
                Crew crewToBeTakenOut = crew;
                mCrewFireDamageBlockMapping.Remove(crew);
                mCrewState.Remove(crew);
                mCrewTimer.Remove(crew);
                mCrews.Remove(crew);
                return crewToBeTakenOut;
            }
            return null;
        }

        /// <summary>
        /// Each crew advances at most one state per call, so on its first frame a new crew only
        /// decides in state 0 whether to walk.
        /// </summary>
        public override void Update(float deltaTime) {
            for (int i = 0; i < mCrews.Count; i++) {
                var crew = mCrews[i];
                var block = mCrewFireDamageBlockMapping[crew];
                var currState = mCrewState[crew];
                var timer = mCrewTimer[crew];

                if (currState == 0) {
                    // An unreachable block goes straight to state 3, so the crew is released on
                    // the next Update and the block returns to waiting.
                    if (crew.CanMoveTo(block)) {
                        if (crew.Block != block) {
                            crew.MoveTo(block);
                        }
                        currState = 1;
                        // Example: at 0.5 seconds per frame, the crew has 8 frames to arrive
                        // before it is given up.
                        timer = 4f;
                    } else {
                        currState = 3;
                        timer = 0f;
                    }
                } else if (currState == 1) {
                    if (crew.Block == block) {
                        currState = 2;
                        timer = 5f;
                    } else {
                        // spend time here
                        timer -= deltaTime;
                        // When the walk times out, the crew joins the finished list while its
                        // state stays 1; the loop below then drops it from this task in the same
                        // call.
                        if (timer <= 0f) {
                            if (!mFinishedExtinguishCrews.Contains(crew)) {
                                mFinishedExtinguishCrews.Add(crew);
                            }
                            timer = 0f;
                        }
                    }
                } else if (currState == 2) {
                    // An extinguished block ends the work early. Otherwise the crew stays at most
                    // 5 seconds and is released even if the fire still burns, leaving the block
                    // for the rescan.
                    if (!block.IsOnFire) {
                        if (!mFinishedExtinguishCrews.Contains(crew)) {
                            currState = 3;
                        }
                    } else {
                        timer -= deltaTime;
                        if (timer <= 0f) {
                            currState = 3;
                            timer = 0f;
                        }
                    }
                } else if (currState == 3) {
                    if (!mFinishedExtinguishCrews.Contains(crew)) {
                        mFinishedExtinguishCrews.Add(crew);
                    }
                }

                // State and timer are value copies, so they must be written back for the change to
                // last.
                mCrewState[crew] = currState;
                mCrewTimer[crew] = timer;
            }

            // Removing from mCrews only after the state loop keeps that loop's indexes from
            // shifting under it.
            for (int i = 0; i < mFinishedExtinguishCrews.Count; i++) {
                var crew = mFinishedExtinguishCrews[i];
                var block = mCrewFireDamageBlockMapping[crew];
                mCrewFireDamageBlockMapping.Remove(crew);
                mCrewState.Remove(crew);
                mCrewTimer.Remove(crew);

                mCrews.Remove(crew);
            }

            // check if there is any burning block didn't have crew to take care
            for (int i = 0; i < mShip.mFireDamages.Count; i++) {
                var block = mShip.mFireDamages[i].Block;
                // A block counts as tended while any crew maps to it, so blocks of crews released
                // above are requeued in this same call; the Contains check stops a block being
                // queued twice.
                bool isBlockTakenCareByCrew = mCrewFireDamageBlockMapping.ContainsValue(block);

                if (!isBlockTakenCareByCrew && !mFireDamageBlocksWaitForCrew.Contains(block)) {
                    mFireDamageBlocksWaitForCrew.Add(block);
                }
            }
        }

        /// <summary>
        /// The null check covers a task whose Initialize returned false before creating the lists.
        /// </summary>
        public override bool IsRequireMoreCrew(out int amount) {
            if (mFireDamageBlocksWaitForCrew != null && mFireDamageBlocksWaitForCrew.Count > 0) {
                amount = mFireDamageBlocksWaitForCrew.Count;
                return true;
            }
            amount = 0;
            return false;
        }

        /// <summary>
        /// Returns the distance to the nearest reachable waiting block, or int.MaxValue when
        /// nothing waits or nothing is reachable, which ManageAI treats as no candidate. Every
        /// measured distance is logged.
        /// </summary>
        public override int DistanceToTask(Crew crew) {
            int minDistance = int.MaxValue;
            for (int i = 0; i < mFireDamageBlocksWaitForCrew.Count; i++) {
                if (!crew.CanMoveTo(mFireDamageBlocksWaitForCrew[i])) {
                    continue;
                }

                int distance = crew.DistanceToBlock(mFireDamageBlocksWaitForCrew[i]);
                Debug.LogFormat("[FireExtinguishTask] Distance to block: {0}", distance);
                if (minDistance > distance) {
                    minDistance = distance;
                }
            }
            return minDistance;
        }

        public override bool HaveFinishTaskCrews() {
            return mFinishedExtinguishCrews.Count > 0;
        }

        /// <summary>
        /// Writes the finished crews into the caller's array from index onward, advances index past
        /// them, then clears the list; the array must have room for all of them.
        /// </summary>
        public override void ReleaseFinishTaskCrew(Crew[] canBeReleasedCrews, ref int index) {
            for (int i = 0; i < mFinishedExtinguishCrews.Count; i++) {
                var finishCrew = mFinishedExtinguishCrews[i];
                canBeReleasedCrews[index] = finishCrew;
                index++;
            }
            mFinishedExtinguishCrews.Clear();
        }
        #endregion

        #region Activate this task by certain condition if possible
        /// <summary>
        /// The base call runs first, so mShip and mCaptain are set either way. Returning false
        /// makes AddTaskToList leave the task out, and the lists below are then never created.
        /// </summary>
        public override bool Initialize(Ship ship, TaskBasedCaptain captain) {
            base.Initialize(ship, captain);

            mEngineeringModule = ship.FindModule(6) as EngineeringModule;
            // disable this task, if engineering module is present
            if (mEngineeringModule != null) {
                return false;
            }

            // 6 is only the starting capacity; these lists and maps grow as needed.
            mCrews = new List<Crew>(6);
            mFinishedExtinguishCrews = new List<Crew>(6);
            mFireDamageBlocksWaitForCrew = new List<Block>(6);

            mCrewFireDamageBlockMapping = new Dictionary<Crew, Block>(6);
            mCrewState = new Dictionary<Crew, int>(6);
            mCrewTimer = new Dictionary<Crew, float>(6);

            return true;
        }
        #endregion

        #region Debugging
        /// <summary>
        /// With two crews and one waiting block this gives the heading "(FireExtinguishTask)" and
        /// the line "Crews 2 / Waiting for 1&lt;Extinguishing&gt;"; the tag drops out when no crew
        /// is assigned.
        /// </summary>
        public override void ReportDebugStatus(out string highlighted, out string normal) {
            highlighted = GenerateHeadingDebugString(this.GetType().Name, string.Empty);
            normal = GenerateDebugString("Crews " + mCrews.Count, "Waiting for " + mFireDamageBlocksWaitForCrew.Count, "Extinguishing", mCrews.Count > 0);
        }
        #endregion
    }
}
