/*
 * Keeps one crew member on the module of the room that FindRoom(10) returns and calls ExecuteTask
 * on it once the crew is there and the module is manned and ready. IsRequireMoreCrew asks for that
 * crew only while no crew is held, the module is not cloaking and GetRemainRechargeInPercent() is
 * below 10. InCharge records the crew, and Update walks it through state 0 (order the move), 1
 * (wait for arrival, up to 10 seconds) and 2 (wait to execute). Either arrival timeout or
 * execution sets a finish flag, and only ReleaseFinishTaskCrew clears it while handing the crew
 * back.
 */
namespace BellaRo
{
    using UnityEngine;

    public class CloakTask : Task
    {
        private Crew mCrew;

        private CloakModule mCloakModule;

        private int mState;

        private float mTimer;

        /// <summary>
        /// Set by Update on arrival timeout or after ExecuteTask and read by HaveFinishTaskCrews;
        /// only ReleaseFinishTaskCrew clears it.
        /// </summary>
        private bool hasFinishCloak;

        public override bool Initialize(Ship ship, TaskBasedCaptain captain)
        {
            base.Initialize(ship, captain);
            this.mCrew = null;

            // The module is taken only when the room also has a console block; otherwise
            // mCloakModule stays null and IsRequireMoreCrew, InCharge and Update do nothing.
            Room room = ship.FindRoom(10);
            if (room != null && room.GetConsoleBlock() != null)
            {
                this.mCloakModule = room.Module as CloakModule;
            }

            return room != null;
        }

        public override bool IsRequireMoreCrew(out int amount)
        {
            amount = 0;

            if ((this.mCrew != null) || (this.mCloakModule == null) || this.mCloakModule.IsCloaking)
            {
                return false;
            }

            // Example: with no crew held, the module not cloaking and GetRemainRechargeInPercent()
            // returning 5, one crew is requested; at 50 nothing is.
            if ((this.mCrew == null) && (!this.mCloakModule.IsCloaking) &&
                (this.mCloakModule.GetRemainRechargeInPercent() < 10))
            {
                amount = 1;
                return true;
            }

            return false;
        }

        public override bool InCharge(Crew crew)
        {
            if (this.mCloakModule == null)
            {
                return false;
            }

            this.mCrew = crew;
            this.mState = 0;

            crew.AssignedTask = this;
            crew.AssignedTaskType = typeof(CloakTask);
            crew.AssignedTaskBlock = this.mCloakModule.Room.Blocks[0];

            return true;
        }

        public override Crew[] Dismiss(int amount)
        {
            Crew[] dismissedCrew = null;
            if (this.mCrew != null)
            {
                dismissedCrew = new Crew[] { this.mCrew };
                this.mCrew = null;
            }

            return dismissedCrew;
        }

        public override Crew DismissByCrew(Crew crew)
        {
            crew = this.mCrew;
            this.mCrew = null;
            return crew;
        }

        public override void Update(float deltaTime)
        {
            if ((this.mCrew == null) || this.mCloakModule == null || this.mCrew.Block == null)
            {
                return;
            }

            if (mState == 0)
            {
                if (this.mCrew.Block.Module != this.mCloakModule)
                {
                    // The move is ordered only once; state 1 then just checks whether the crew has
                    // reached the module.
                    this.mCrew.MoveTo(this.mCloakModule.Room.Blocks[0]);
                }

                mState = 1;
                this.mTimer = 0;
            }
            else if (mState == 1)
            {
                if (this.mCrew.Block.Module == this.mCloakModule)
                {
                    mState = 2;
                }
                else
                {
                    // mTimer counts up from the 0 set in state 0; once it passes 10 seconds the
                    // task is flagged finished so the crew gets released, while mState stays at 1.
                    this.mTimer += deltaTime;

                    if (mTimer > 10)
                    {
                        this.hasFinishCloak = true;
                    }
                }
            }
            else if (mState == 2)
            {
                if (this.mCloakModule.IsManned)
                {
                    if (this.mCloakModule.IsReady)
                    {
                        this.mCloakModule.ExecuteTask();
                        this.hasFinishCloak = true;
                    }
                }
            }
        }

        public override bool HaveFinishTaskCrews()
        {
            return this.hasFinishCloak;
        }

        /// <summary>
        /// Writes the single held crew into the caller's array at index and advances index by one,
        /// so the array needs a free slot there; clearing the flag lets the task request crew
        /// again.
        /// </summary>
        public override void ReleaseFinishTaskCrew(Crew[] canBeReleasedCrews, ref int index)
        {
            Debug.Log("Finish Task cloak");
            canBeReleasedCrews[index] = this.mCrew;
            this.mCrew = null;

            this.hasFinishCloak = false;
            index = index + 1;
        }

        public override int DistanceToTask(Crew crew)
        {
            return crew.DistanceToBlock(this.mCloakModule.Room.Blocks[0]);
        }

        public override void ReportDebugStatus(out string highlighted, out string normal)
        {
            highlighted = GenerateHeadingDebugString("Cloak", string.Empty);
            if (this.mCrew != null)
            {
                normal = "<In Charge> " + ((this.mState == 2) ? "Ready to execute" : "Waiting...");
            }
            else
            {
                normal = "Idle";
            }
        }
    }
}
