/*
 * Sends one crew member to the module of the room FindRoom(6) returns while any room's module has
 * HealthDamages above zero. IsRequireMoreCrew scans every room for damage and asks for one crew
 * only if none is held and the module is not already manned. Update drives that crew through state
 * 0 (order the move), 1 (wait for arrival, up to 10 seconds) and 2 (wait until the module is
 * manned and the ship shows no damage). Timeout or a damage-free ship sets a finish flag that
 * HaveFinishTaskCrews reports and ReleaseFinishTaskCrew clears while handing the crew back.
 */
namespace BellaRo
{
    using UnityEngine;

    public class EngineeringTask : Task
    {
        private Crew mCrew;

        private EngineeringModule mEngineeringModule;

        private int mState;

        private float mTimer;

        private bool hasFinishEngineering;

        public override bool Initialize(Ship ship, TaskBasedCaptain captain)
        {
            base.Initialize(ship, captain);
            this.mCrew = null;

            // Initialization succeeds only when the room exists, has a console block and its
            // module is an EngineeringModule; otherwise the task reports failure.
            Room room = ship.FindRoom(6);
            if (room != null && room.GetConsoleBlock() != null)
            {
                this.mEngineeringModule = room.Module as EngineeringModule;
            }

            return this.mEngineeringModule != null;
        }

        public override bool IsRequireMoreCrew(out int amount)
        {
            amount = 0;

            bool isRoomDamaged = false;
            // Stops at the first room whose module has HealthDamages above zero; every room's
            // Module is dereferenced, so each room is expected to carry one.
            for (int i = 0; i < this.mShip.Rooms.Count; ++i)
            {
                Room room = this.mShip.Rooms[i];
                if ((room.Module.HealthDamages > 0))
                {
                    isRoomDamaged = true;
                    break;
                }
            }

            if ((this.mCrew != null) || !isRoomDamaged || this.mEngineeringModule.IsManned)
            {
                return false;
            }

            // Example: with no crew held, one damaged room and an unmanned module, amount becomes
            // 1; if the module is already manned, nothing is requested.
            if ((this.mCrew == null) && isRoomDamaged && (!this.mEngineeringModule.IsManned))
            {
                amount = 1;
                return true;
            }

            return false;
        }

        public override bool InCharge(Crew crew)
        {
            if (this.mEngineeringModule == null)
            {
                return false;
            }

            this.mCrew = crew;
            this.mState = 0;

            crew.AssignedTask = this;
            crew.AssignedTaskType = typeof(EngineeringModule);
            crew.AssignedTaskBlock = this.mEngineeringModule.Room.Blocks[0];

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
            if ((this.mCrew == null) || this.mEngineeringModule == null || this.mCrew.Block == null)
            {
                return;
            }

            if (mState == 0)
            {
                if (this.mCrew.Block.Module != this.mEngineeringModule)
                {
                    this.mCrew.MoveTo(this.mEngineeringModule.Room.Blocks[0]);
                }

                mState = 1;
                this.mTimer = 0;
            }
            else if (mState == 1)
            {
                if (this.mCrew.Block.Module == this.mEngineeringModule)
                {
                    mState = 2;
                }
                else
                {
                    // Counts up from the 0 set in state 0; after more than 10 seconds without
                    // arriving the task is flagged finished and the crew is released with mState
                    // left at 1.
                    this.mTimer += deltaTime;

                    if (mTimer > 10)
                    {
                        this.hasFinishEngineering = true;
                    }
                }
            }
            else if (mState == 2)
            {
                // Finishing waits for the module to be manned; then the same damage scan as
                // IsRequireMoreCrew runs each frame until no room shows HealthDamages above zero.
                if (this.mEngineeringModule.IsManned)
                {
                    bool isRoomDamaged = false;
                    for (int i = 0; i < this.mShip.Rooms.Count; ++i)
                    {
                        Room room = this.mShip.Rooms[i];
                        if (room.Module.HealthDamages > 0)
                        {
                            isRoomDamaged = true;
                            break;
                        }
                    }

                    if (!isRoomDamaged)
                    {
                        this.hasFinishEngineering = true;
                    }
                }
            }
        }

        public override bool HaveFinishTaskCrews()
        {
            return this.hasFinishEngineering;
        }

        public override void ReleaseFinishTaskCrew(Crew[] canBeReleasedCrews, ref int index)
        {
            // Puts the held crew into the caller's array at index and moves index on by one;
            // clearing the flag lets a later damage scan request crew again.
            Debug.Log("Finish Task cloak");
            canBeReleasedCrews[index] = this.mCrew;
            this.mCrew = null;

            this.hasFinishEngineering = false;
            index = index + 1;
        }

        public override int DistanceToTask(Crew crew)
        {
            // int.MaxValue marks an unreachable module and is larger than any real distance.
            if (!crew.CanMoveTo(this.mEngineeringModule.Room.Blocks[0]))
            {
                return int.MaxValue;
            }

            return crew.DistanceToBlock(this.mEngineeringModule.Room.Blocks[0]);
        }

        public override void ReportDebugStatus(out string highlighted, out string normal)
        {
            highlighted = GenerateHeadingDebugString("Engineering", string.Empty);
            if (this.mCrew != null)
            {
                normal = "<In Charge> " + ((this.mState == 2) ? "Engineering room is repairing all damage room" : "Waiting...");
            }
            else
            {
                normal = "Idle";
            }
        }
    }
}
