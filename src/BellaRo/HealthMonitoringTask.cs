/*
 * Sends badly hurt crew to the ship's infirmary and holds them there until healed. Initialize
 * turns each infirmary into two slots; InCharge hands a slot to a crew, and Dismiss, DismissByCrew
 * and Update give slots back. Update runs a per-crew state machine (send, travel with a
 * four-second limit, heal) and moves crew that are done, asleep or unconscious into a finished
 * list, which ReleaseFinishTaskCrew must drain. With no infirmary, Initialize returns false and
 * most other methods return early.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BellaRo
{
	public class HealthMonitoringTask : Task
	{
		private List<Crew> monitoringCrews;

		private List<Crew> needsHealingCrews;

		private const float lowHealthThreshold = 0.3f;

		private List<Crew> mCrews;

		/// <summary>
		/// Free infirmary slots; an infirmary appears once per free slot, so a crew takes one entry
		/// and gives it back on release.
		/// </summary>
		private List<InfirmaryModule> mWaitingInfirmaryModulesForCrew;

		private bool mHasInfirmaryModule;

		private Dictionary<Crew, InfirmaryModule> mCrewInfirmaryMapping;

		/// <summary>
		/// Per-crew state: 0 not yet sent, 1 travelling, 2 inside the infirmary.
		/// </summary>
		private Dictionary<Crew, int> mCrewState;

		/// <summary>
		/// Seconds left to reach the infirmary while in state 1.
		/// </summary>
		private Dictionary<Crew, float> mCrewTimer;

		/// <summary>
		/// Crews done with this task; Update has already removed them from the other collections,
		/// and they stay here until ReleaseFinishTaskCrew copies them out.
		/// </summary>
		private List<Crew> mFinishTaskCrews;

		public override bool Initialize(Ship ship, TaskBasedCaptain captain)
		{
			base.Initialize(ship, captain);
			this.mWaitingInfirmaryModulesForCrew = new List<InfirmaryModule>(2);
			// Index 0 of ship.Modules is never checked, so an infirmary room in that slot is not
			// used as an infirmary.
			for (int i = 1; i < ship.Modules.Count; i++)
			{
				if (ship.Modules[i].RoomType == Room.TYPE_INFIRMARY)
				{
					// Added twice so each infirmary offers two slots, matching the two room blocks
					// Update accepts as arrival.
					this.mWaitingInfirmaryModulesForCrew.Add(ship.Modules[i] as InfirmaryModule);
					this.mWaitingInfirmaryModulesForCrew.Add(ship.Modules[i] as InfirmaryModule);
				}
			}
			this.mHasInfirmaryModule = (this.mWaitingInfirmaryModulesForCrew.Count > 0);
			if (this.mHasInfirmaryModule)
			{
				this.needsHealingCrews = new List<Crew>(6);
				this.monitoringCrews = ship.Team.CrewsOnBoard;
				this.mCrews = new List<Crew>(this.mWaitingInfirmaryModulesForCrew.Count);
				this.mCrewInfirmaryMapping = new Dictionary<Crew, InfirmaryModule>(this.mWaitingInfirmaryModulesForCrew.Count);
				// mCrews is still empty, so these capacities are zero; the collections grow as
				// crews are added.
				this.mCrewState = new Dictionary<Crew, int>(this.mCrews.Count);
				this.mCrewTimer = new Dictionary<Crew, float>(this.mCrews.Count);
				this.mFinishTaskCrews = new List<Crew>(this.mCrews.Count);
			}
			return this.mHasInfirmaryModule;
		}

		public override bool InCharge(Crew crew)
		{
			if (!this.mHasInfirmaryModule)
			{
				return false;
			}
			// A crew standing inside a free infirmary keeps that one, otherwise it gets the first
			// free slot; Remove below takes out a single entry, leaving that infirmary's other
			// slot free.
			if (this.mWaitingInfirmaryModulesForCrew.Count > 0)
			{
				InfirmaryModule infirmaryModule = null;
				for (int i = 0; i < this.mWaitingInfirmaryModulesForCrew.Count; i++)
				{
					if (crew.Block.Module == this.mWaitingInfirmaryModulesForCrew[i])
					{
						infirmaryModule = this.mWaitingInfirmaryModulesForCrew[i];
						break;
					}
				}
				if (infirmaryModule == null)
				{
					infirmaryModule = this.mWaitingInfirmaryModulesForCrew[0];
				}
				this.mCrews.Add(crew);
				this.mCrewState.Add(crew, 0);
				this.mCrewTimer.Add(crew, 0f);
				this.mCrewInfirmaryMapping.Add(crew, infirmaryModule);
				this.mWaitingInfirmaryModulesForCrew.Remove(infirmaryModule);
				crew.AssignedTask = this;
				crew.AssignedTaskType = typeof(HealthMonitoringTask);
				crew.AssignedTaskBlock = infirmaryModule.Room.Blocks[0];
				return true;
			}
			return false;
		}

		public override Crew[] Dismiss(int amount)
		{
			if (!this.mHasInfirmaryModule)
			{
				return null;
			}
			// Dismisses from the front of mCrews, oldest assignment first; asking for more than
			// are held returns only those held, and zero gives null rather than an empty array.
			int count = Mathf.Min(amount, this.mCrews.Count);
			if (count == 0)
			{
				return null;
			}
			Crew[] dismissedCrews = new Crew[count];
			for (int i = 0; i < count; i++)
			{
				Crew crew = this.mCrews[0];
				this.mWaitingInfirmaryModulesForCrew.Add(this.mCrewInfirmaryMapping[crew]);
				this.mCrewInfirmaryMapping.Remove(crew);
				this.mCrewState.Remove(crew);
				this.mCrewTimer.Remove(crew);
				this.mCrews.Remove(crew);
				dismissedCrews[i] = crew;
			}
			return dismissedCrews;
		}

		public override Crew DismissByCrew(Crew crew)
		{
			if (!this.mHasInfirmaryModule)
			{
				return null;
			}
			Crew result = crew;
			// The crew must currently be held by this task; the indexer throws otherwise.
			this.mWaitingInfirmaryModulesForCrew.Add(this.mCrewInfirmaryMapping[crew]);
			this.mCrewInfirmaryMapping.Remove(crew);
			this.mCrewState.Remove(crew);
			this.mCrewTimer.Remove(crew);
			this.mCrews.Remove(crew);
			return result;
		}

		public override bool IsRequireMoreCrew(out int amount)
		{
			amount = this.InjuredCrew().Count;
			return amount > 0;
		}

		/// <summary>
		/// Returns the same reused list on each call, so a caller's reference changes on the next
		/// call. Crews asleep, unconscious or already healing are skipped.
		/// </summary>
		public List<Crew> InjuredCrew()
		{
			if (!this.mHasInfirmaryModule)
			{
				return null;
			}
			this.needsHealingCrews.Clear();
			foreach (Crew current in this.monitoringCrews)
			{
				if (!current.IsUnconcious() && !current.IsSleep())
				{
					// Compares remaining health over Health with 0.3, the same figure as
					// lowHealthThreshold.
					if ((current.Health - current.HealthDamages) / current.Health < 0.3f && !current.IsHealing)
					{
						this.needsHealingCrews.Add(current);
					}
				}
			}
			return this.needsHealingCrews;
		}

		public override void Update(float deltaTime)
		{
			if (!this.mHasInfirmaryModule)
			{
				return;
			}
			for (int i = 0; i < this.mCrews.Count; i++)
			{
				Crew crew = this.mCrews[i];
				if (crew.IsUnconcious() || crew.IsSleep())
				{
					if (!this.mFinishTaskCrews.Contains(crew))
					{
						this.mFinishTaskCrews.Add(crew);
					}
				}
				else
				{
					InfirmaryModule infirmaryModule = this.mCrewInfirmaryMapping[crew];
					int state = this.mCrewState[crew];
					float timer = this.mCrewTimer[crew];
					if (state == 0)
					{
						if (crew.Block.Module != infirmaryModule)
						{
							crew.MoveTo(infirmaryModule.Room.Blocks[0]);
						}
						state = 1;
						// With deltaTime 0.5 the timer reaches 0 after eight updates and drops
						// below zero on the ninth, which finishes a crew still not in the room.
						timer = 4f;
					}
					else if (state == 1)
					{
						// Either of the room's first two blocks counts as arrival.
						if (crew.Block == infirmaryModule.Room.Blocks[0] || crew.Block == infirmaryModule.Room.Blocks[1])
						{
							state = 2;
						}
						else
						{
							timer -= deltaTime;
							if (timer < 0f)
							{
								this.mFinishTaskCrews.Add(crew);
								timer = 0f;
							}
						}
					}
					else if (state == 2 && crew.HealthDamages <= 0f && !this.mFinishTaskCrews.Contains(crew))
					{
						this.mFinishTaskCrews.Add(crew);
					}
					this.mCrewState[crew] = state;
					this.mCrewTimer[crew] = timer;
					if (crew.IsUnconcious() || crew.IsSleep())
					{
						if (!this.mFinishTaskCrews.Contains(crew))
						{
							this.mFinishTaskCrews.Add(crew);
						}
					}
				}
			}
			// Releases happen after the loop so mCrews is not shrunk while it is being indexed.
			// Each listed crew is looked up in mCrewInfirmaryMapping, so ReleaseFinishTaskCrew
			// must empty the list before the next Update.
			for (int j = 0; j < this.mFinishTaskCrews.Count; j++)
			{
				Crew crew2 = this.mFinishTaskCrews[j];
				this.mWaitingInfirmaryModulesForCrew.Add(this.mCrewInfirmaryMapping[crew2]);
				this.mCrewInfirmaryMapping.Remove(crew2);
				this.mCrewState.Remove(crew2);
				this.mCrewTimer.Remove(crew2);
				this.mCrews.Remove(crew2);
			}
		}

		public override bool HaveFinishTaskCrews()
		{
			return this.mHasInfirmaryModule && this.mFinishTaskCrews.Count > 0;
		}

		/// <summary>
		/// canBeReleasedCrews needs room for every finished crew starting at index; index is left
		/// just past the last written entry.
		/// </summary>
		public override void ReleaseFinishTaskCrew(Crew[] canBeReleasedCrews, ref int index)
		{
			if (!this.mHasInfirmaryModule)
			{
				return;
			}
			for (int i = 0; i < this.mFinishTaskCrews.Count; i++)
			{
				canBeReleasedCrews[index] = this.mFinishTaskCrews[i];
				index++;
			}
			this.mFinishTaskCrews.Clear();
		}

		/// <summary>
		/// Block distance to the nearest reachable free slot, or int.MaxValue when no slot is free
		/// or reachable.
		/// </summary>
		public override int DistanceToTask(Crew crew)
		{
			int minDistance = int.MaxValue;
			for (int i = 0; i < this.mWaitingInfirmaryModulesForCrew.Count; i++)
			{
				if (crew.CanMoveTo(this.mWaitingInfirmaryModulesForCrew[i].Room.Blocks[0]))
				{
					int distance = crew.DistanceToBlock(this.mWaitingInfirmaryModulesForCrew[i].Room.Blocks[0]);
					if (minDistance > distance)
					{
						minDistance = distance;
					}
				}
			}
			return minDistance;
		}

		public override void ReportDebugStatus(out string highlighted, out string normal)
		{
			highlighted = base.GetType().Name;
			if (!this.mHasInfirmaryModule)
			{
				normal = "No infirmary on this ship.";
				return;
			}
			normal = base.GenerateDebugString("Crews : " + this.mCrews.Count, string.Empty, "Healing", this.mCrews.Count != 0);
		}
	}
}
