/*
 * Holds one side of a battle: its ship, captain, on-board crews, knocked-out crews, other agents,
 * and fuel and missile counts, kept in step with the Game's agent registry. Crews join through
 * AddOnBoardCrew, which hooks their OnDie. When a crew dies, Crew_OnDie moves it to the
 * knocked-out list and fires OnAllCrewsDie if it was the last one aboard; ReviveUnconciousCrew
 * brings crews back. WriteData and RestoreData serialize the team in one fixed field order, with
 * RestoreData skipping fields that older save versions lack. Battle and mission calls are
 * forwarded to the ship, captain and crews.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace BellaRo
{
    public class Team
    {
        public Team EnemyTeam;
        public Ship Ship;
        public Captain Captain;
        /// <summary>
        /// Stored as a byte of Enums.TeamDirection. Left makes restored crews mirror their x
        /// position and face left.
        /// </summary>
        public byte Direction = (byte)(Enums.TeamDirection.Right);
        public List<Crew> CrewsOnBoard;
        /// <summary>
        /// Crews knocked out through Crew_OnDie, held off CrewsOnBoard until they are revived or
        /// permanently removed; this list is saved with the team.
        /// </summary>
        private List<Crew> mUnconciousCrews;
        public List<Agent> Agents;
        public int Fuel;
        public int Missiles;

        public Guid ReferenceGuid;

        public Team()
        {
            Ship = null;
            Captain = null;
            CrewsOnBoard = new List<Crew>();
            mUnconciousCrews = new List<Crew>();
            Agents = new List<Agent>();
            // Fuel 5 and Missiles 20 are also what a save older than version 28 leaves in place,
            // since RestoreData reads these two fields only from that version on.
            Fuel = 5;
            Missiles = 20;
            ReferenceGuid = Guid.Empty;
            IsReviveAllCrewsWhenBattleEnd = false;
            IsUnlimitMissile = false;
            mIsInvincible = false;
        }

        /// <summary>
        /// Raised from Crew_OnDie when the last crew on board dies. Handlers are dropped after it
        /// fires, so each subscription fires at most once.
        /// </summary>
        public event Action<Team> OnAllCrewsDie;

        /// <summary>
        /// Starts false, so SetAllCrewVisible(false, false) on a fresh team changes nothing; pass
        /// force to apply it.
        /// </summary>
        public bool IsAllCrewsVisible { get; private set; }
        public bool IsReviveAllCrewsWhenBattleEnd;
        public bool IsUnlimitMissile;
        public float HealingBonusFromCrew;

        private bool mIsInvincible;
        
        /// <summary>
        /// Empties the team. Every on-board crew, knocked-out crew and agent, plus the ship, is
        /// removed from Game.Current's registry and from this team, and invincibility is cleared.
        /// Fuel, missiles, captain and direction keep their values.
        /// </summary>
        public void ResetData()
        {
            for (var i = CrewsOnBoard.Count - 1; i >= 0; i--)
            {
                Game.Current.RemoveAgent(CrewsOnBoard[i]);
            }
            CrewsOnBoard.Clear();
            PermanentRemoveAllUnconciousCrew();
            for (var i = Agents.Count - 1; i >= 0; i--)
            {
                Game.Current.RemoveAgent(Agents[i]);
            }
            Agents.Clear();

            if (Ship != null)
            {
                Game.Current.RemoveAgent(Ship);
                Ship = null;
            }

            mIsInvincible = false;
        }

        /// <summary>
        /// Builds one crew from the stream and places it on Ship, which must already exist. The
        /// stored style is reduced modulo the count of CharacterType names to pick the type to
        /// create, while the crew keeps the raw style. For example, with four names a style of 6
        /// creates type 2, but Style stays 6.
        /// </summary>
        public Crew RestoreCrew(byte crewStyle, BinaryReader reader, int version)
        {   
            bool willFlipToRight = (Direction == (byte)Enums.TeamDirection.Left);

            var crewStyleResult = (byte)(crewStyle % (Enum.GetNames(typeof(CharacterType)).Length));
            var crew = Game.Current.CreateCrew(crewStyleResult, Vector3.zero, Quaternion.identity);
            crew.Style = crewStyle;
            crew.Team = this;
            crew.transform.parent = Ship.transform;
            // The crew's own data sets its local position, which is then mirrored in x for a
            // Left-facing team.
            crew.RestoreData(reader, version);
            var crewPosition = crew.transform.localPosition;
            if (willFlipToRight)
            {
                crewPosition.x = -crewPosition.x;
                crew.transform.localPosition = crewPosition;
            }

            if (Direction == (byte)Enums.TeamDirection.Left)
            {
                crew.clip.Facing = (Facing.Left);
            }
            else if (Direction == (byte)Enums.TeamDirection.Right)
            {
                crew.clip.Facing = (Facing.Right);
            }

            // The raised y is used only to look up the block. The crew is then snapped to that
            // block's position plus half a unit in x.
            crewPosition.y += 0.29f;
            crew.Block = Ship.FindBlock(crewPosition - Ship.Offset);
            crew.transform.position = crew.Block.Position + new Vector3(0.5f, 0f, 0f);

            return crew;
        }

        /// <summary>
        /// Reads a team in the order WriteData writes it, gated by save version: the leading byte
        /// from version 11, ship data always, on-board crews from 2, the agent count from 7,
        /// missiles and fuel from 28, and knocked-out crews from 68. Fields absent in older
        /// versions keep their current values.
        /// </summary>
        public void RestoreData(BinaryReader reader, int version)
        {
            int crewStyle = 0;
            if (version >= 11)
            {
                crewStyle = reader.ReadByte();
            }

            // An attached ship is reused and restored in place; a new one is created only when
            // none exists.
            if (Ship == null)
            {
                Ship = Game.Current.CreateShip(Vector3.zero, Quaternion.identity);
            }
            Ship.Team = this;
            Ship.Direction = Direction;

            Ship.RestoreData(reader, version);

            bool willFlipToRight = (Direction == (byte)Enums.TeamDirection.Left);

            if (version >= 2)
            {
                int numberOfCrews = reader.ReadInt32();
                // Restored crews go onto CrewsOnBoard with OnDie hooked. From version 11, each
                // entry is preceded by its style byte.
                for (int i = 0; i < numberOfCrews; ++i)
                {
                    byte style = 0;
                    if (version >= 11)
                    {
                        style = reader.ReadByte();
                    }

                    var crew = RestoreCrew(style, reader, version);
                    AddOnBoardCrew(crew);
                }
            }
            

            if (version >= 7)
            {
                int numberOfAgents = reader.ReadInt32();
                for (int i = 0; i < numberOfAgents; ++i)
                {
                }
            }
            
            // Restore Missile & Fuel
            if (version >= 28)
            {
                Missiles = reader.ReadInt32();
                Fuel = reader.ReadInt32();
            }

            if (version >= 68)
            {
                int numberOfUnCounsious = reader.ReadInt32();
                for (int i = 0; i < numberOfUnCounsious; ++i)
                {
                    byte style = 0;
                    if (version >= 11)
                    {
                        style = reader.ReadByte();
                    }

                    var crew = RestoreCrew(style, reader, version);
                    // Knocked-out crew go back into the knocked-out list, not on board.
                    mUnconciousCrews.Add(crew);
                }
            }

            // After loading, any on-board crew whose block belongs to no room is moved to the
            // first free block found by FindAvailableBlockForCrew. Crews with no block at all are
            // left where they are.
            for (int i = 0; i < CrewsOnBoard.Count; ++i)
            {
                var crew = CrewsOnBoard[i];
                // Crew or Crew at prison room
                if (crew.Block != null && crew.Block.Room == null)
                {
                    var block = FindAvailableBlockForCrew();
                    crew.Block = block;
                    crew.transform.position = block.Position + new Vector3(0.5f, 0f, 0f);
                }
            }
        }

        /// <summary>
        /// Writes the current layout in full every time. The order is ship style and data, then
        /// on-board crews as a style byte plus data, then the agent count followed by data for
        /// agents implementing ISaveable. After that come missiles and fuel, then knocked-out crews
        /// in the same style-plus-data form. This order must match RestoreData.
        /// </summary>
        public void WriteData(BinaryWriter writer)
        {
            writer.Write(Ship.Style);
            Ship.WriteData(writer);

            int numberOfCrews = CrewsOnBoard.Count;
            writer.Write(numberOfCrews);
            for (int i = 0; i < numberOfCrews; ++i)
            {
                var crew = CrewsOnBoard[i];
                writer.Write(crew.Style);
                crew.WriteData(writer);
            }

            int numberOfAgents = Agents.Count;
            writer.Write(numberOfAgents);
            for (int i = 0; i < numberOfAgents; ++i)
            {
                var agent = Agents[i];
                if (agent is ISaveable)
                {
                    (agent as ISaveable).WriteData(writer);
                }
            }

            writer.Write(Missiles);
            writer.Write(Fuel);

            int numberOfUnCounsious = mUnconciousCrews.Count;
            writer.Write(numberOfUnCounsious);
            for (int i = 0; i < numberOfUnCounsious; ++i)
            {
                var crew = mUnconciousCrews[i];
                writer.Write(crew.Style);
                crew.WriteData(writer);
            }
        }

        public void SetInvincible(bool isInvincible)
        {
            mIsInvincible = isInvincible;
        }

        public bool IsInvincible()
        {
            return mIsInvincible;
        }

        /// <summary>
        /// Records each on-board crew's current block as its marker, which ResetCrewPositionsAt
        /// later returns that crew to.
        /// </summary>
        public void MarkAllCrewPositions()
        {
            for (int i = 0; i < CrewsOnBoard.Count; ++i)
            {
                CrewsOnBoard[i].SaveCurrentPositionToBlockMarker();
            }
        }

        /// <summary>
        /// index must be a valid position in CrewsOnBoard; the result is whatever that crew's
        /// MoveToBlockMarker reports.
        /// </summary>
        public bool ResetCrewPositionsAt(int index)
        {
            return CrewsOnBoard[index].MoveToBlockMarker();
        }

        /// <summary>
        /// Activates or deactivates every on-board crew's GameObject; knocked-out crews are not
        /// touched.
        /// </summary>
        public void SetAllCrewVisible(bool isVisible, bool force)
        {
            if (!force && isVisible == IsAllCrewsVisible)
            {
                return;
            }

            IsAllCrewsVisible = isVisible;
            if (CrewsOnBoard != null)
            {
                for (int i = CrewsOnBoard.Count - 1; i >= 0; --i)
                {
                    CrewsOnBoard[i].gameObject.SetActive(isVisible);
                }
            }
        }

        /// <summary>
        /// The Contains check keeps a crew from being listed twice and its OnDie from being hooked
        /// twice.
        /// </summary>
        public void AddOnBoardCrew(Crew crew)
        {
            if (!CrewsOnBoard.Contains(crew))
            {
                crew.OnDie += Crew_OnDie;
                CrewsOnBoard.Add(crew);
            }
        }

        /// <summary>
        /// Unhooks OnDie so a removed crew's death no longer reaches this team.
        /// </summary>
        public void RemoveOnBoardCrew(Crew crew)
        {
            if (CrewsOnBoard.Contains(crew))
            {
                crew.OnDie -= Crew_OnDie;
                CrewsOnBoard.Remove(crew);
            }
        }

        /// <summary>
        /// Unhooks every crew's OnDie before clearing the list.
        /// </summary>
        public void ClearOnBoardCrews()
        {
            for (int i = 0; i < CrewsOnBoard.Count; ++i)
            {
                CrewsOnBoard[i].OnDie -= Crew_OnDie;
            }
            CrewsOnBoard.Clear();
        }

        /// <summary>
        /// True only when strictly more crews are aboard than Ship.CrewSlot allows: with 4 slots, 5
        /// crews gives true and 4 gives false.
        /// </summary>
        public bool IsOnBoardCrewsExceed()
        {
            if (CrewsOnBoard.Count > Ship.CrewSlot)
            {
                return true;
            }
            return false;
        }

        public void RemoveAllBubble()
        {
        }

        /// <summary>
        /// Returns null rather than an empty list when no crew is knocked out. Otherwise it returns
        /// a new list, so callers can change it without touching the team's own list.
        /// </summary>
        public List<Crew> GetAllUnConciousCrews()
        {
            if (mUnconciousCrews == null)
            {
                return null;
            }

            if (mUnconciousCrews.Count == 0)
            {
                return null;
            }

            return mUnconciousCrews.ToList<Crew>();
        }

        public int GetNumberOfUnConciousCrews()
        {
            if (mUnconciousCrews == null)
            {
                return 0;
            }
            return mUnconciousCrews.Count;
        }

        /// <summary>
        /// Joins names with a comma and space, with none after the last: crews A, B and C give "A,
        /// B, C".
        /// </summary>
        public string GetUnConciousCrewsNameString()
        {
            if (mUnconciousCrews == null)
            {
                return string.Empty;
            }

            if (mUnconciousCrews.Count == 0)
            {
                return string.Empty;
            }

            string result = string.Empty;
            for (int i = 0; i < mUnconciousCrews.Count; ++i)
            {
                result += mUnconciousCrews[i].CrewName;
                if (i < mUnconciousCrews.Count - 1)
                {
                    result += ", ";
                }
            }


            return result;
        }

        /// <summary>
        /// Only crews in the Sleep state are woken; knocked-out crews are not visited.
        /// </summary>
        public void WakeupAllCrews()
        {
            foreach (Crew crew in CrewsOnBoard)
            {
                if (crew.State == CrewState.Sleep)
                {
                    crew.WakeUp();
                }
            }
        }

        /// <summary>
        /// An item counts as owned when a fitted module or a ModuleItem in cargo has the same name.
        /// Other cargo item types with that name don't count.
        /// </summary>
        public bool IsItemAlreadOwn(ModuleItem item)
        {
            for (int i = 0; i < Ship.Modules.Count; ++i)
            {
                if (Ship.Modules[i].ItemName == item.Name)
                {
                    return true;
                }
            }

            for (int i = 0; i < Ship.Cargo.GetNumberOfTotalItems(); ++i)
            {
                var existingItem = Ship.Cargo.GetItemAt(i);
                if (existingItem is ModuleItem && existingItem.Name == item.Name)
                {
                    return true;
                }
            }

            return false;
        }

        public event Action<int> OnMissileUsed;

        public void NotifyWhenMissileWasUsed(int numberOfMissiles)
        {
            if (OnMissileUsed != null)
            {
                OnMissileUsed(numberOfMissiles);
            }
        }


        /// <summary>
        /// Brings back only those listed crews that are in the knocked-out list; others are
        /// ignored. Each gets HealthDamages of Health minus one, so Health 100 gives 99. It is
        /// moved to a free block if its own block is taken, or revived in place otherwise. It then
        /// rejoins CrewsOnBoard with OnDie hooked again, is re-registered with Game.Current, and
        /// ends awake and Idle.
        /// </summary>
        public void ReviveUnconciousCrew(List<Crew> crews)
        {
            for (int i = 0; i < crews.Count; ++i)
            {
                var crew = crews[i];
                if (mUnconciousCrews.Contains(crew))
                {
                    crew.HealthDamages = crew.Health - 1;
                    if (crew.IsCrewBlockHasOccupied())
                    {
                        Block block = FindAvailableBlockForCrew();
                        crew.Block = block;
                        crew.transform.position = block.Position + new Vector3(0.5f, 0f, 0f);
                    }
                    else
                    {
                        crew.ReviveCrewOnCurrentPosition();
                    }
                    AddOnBoardCrew(crew);
                    Game.Current.AddAgent(crew);
                    mUnconciousCrews.Remove(crew);
                    if (crew.State == CrewState.Sleep)
                    {
                        crew.WakeUp();
                    }
                    crew.RemoveAllBubble();
                    crew.State = CrewState.Idle;
                }
            }
        }
        
        /// <summary>
        /// A copy is passed because ReviveUnconciousCrew removes each revived crew from
        /// mUnconciousCrews; looping over that same list while removing would skip entries.
        /// </summary>
        public void ReviveAllUnconciousCrews()
        {
            ReviveUnconciousCrew(mUnconciousCrews.ToList<Crew>());
        }

        /// <summary>
        /// Takes knocked-out crews out of Game.Current's registry for good; on-board crews are not
        /// affected.
        /// </summary>
        public void PermanentRemoveAllUnconciousCrew()
        {
            for (int i = 0; i < mUnconciousCrews.Count; i++)
            {
                Game.Current.RemoveAgent(mUnconciousCrews[i]);
            }
            mUnconciousCrews.Clear();
        }

        /// <summary>
        /// Runs on each on-board crew's OnDie. The last-crew test happens before removal, so it
        /// holds when the dying crew is the only one aboard: a count of 1 whose element is this
        /// crew. The crew then leaves CrewsOnBoard, which also unhooks this handler, and joins the
        /// knocked-out list.
        /// </summary>
        private void Crew_OnDie(Crew crew)
        {
            if (CrewsOnBoard.Count == 1 &&
                CrewsOnBoard[0] == crew)
            {
                if (OnAllCrewsDie != null)
                {
                    OnAllCrewsDie(this);
                    // Cleared so the event cannot fire again for this team until handlers
                    // subscribe anew.
                    OnAllCrewsDie = null;
                }
            }
            RemoveOnBoardCrew(crew);
            mUnconciousCrews.Add(crew);
            crew.OnReloadBonus();
        }

        /// <summary>
        /// Applies the death penalty only to crews still on board; knocked-out crews are skipped.
        /// </summary>
        public void ApplyPenaltySkillExpToAllCrew()
        {
            Debug.LogError("ApplyPenaltySkillExpToAllCrew : " + CrewsOnBoard.Count);
            for (int i = 0; i < CrewsOnBoard.Count; ++i)
            {
                CrewsOnBoard[i].ApplyPenaltySkillExpWhenDie();
            }
        }

        /// <summary>
        /// Scans rooms in order, skipping Hull rooms, and returns the first block that no on-board
        /// crew stands on. Knocked-out crews don't count as occupying a block. Returns null when
        /// every such block is taken.
        /// </summary>
        public Block FindAvailableBlockForCrew()
        {
            Block result = null;
            for (int i = 0; i < Ship.Rooms.Count; ++i)
            {
                var room = Ship.Rooms[i];
                if (room.RoomType == Enums.RoomType.Hull)
                {
                    continue;
                }

                for (int j = 0; j < room.Blocks.Count; ++j)
                {
                    var block = room.Blocks[j];
                    bool isFound = false;
                    for (int k = 0; k < CrewsOnBoard.Count; ++k)
                    {
                        var crew = CrewsOnBoard[k];
                        if (crew.Block == block)
                        {
                            isFound = true;
                            break;
                        }
                    }

                    // Crew already somewhere on this block
                    if (isFound)
                    {
                        continue;
                    }

                    result = block;

                    break;
                }


                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The captain is updated only while a ship is attached.
        /// </summary>
        public void OnUpdate(float deltaTime)
        {
            if (Ship != null && Captain != null)
            {
                Captain.OnUpdate(deltaTime);
            }
        }

        /// <summary>
        /// Links captain and team both ways; captain must not be null.
        /// </summary>
        public void SetCaptain(Captain captain)
        {
            this.Captain = captain;
            captain.Team = this;
        }

        /// <summary>
        /// Forwards in a fixed order: ship, then captain, then each on-board crew; knocked-out
        /// crews get no call.
        /// </summary>
        public void OnBattleStart()
        {
            if (Ship != null)
            {
                Ship.OnBattleStart();
            }

            if (Captain != null)
            {
                Captain.OnBattleStart();
            }

            if (CrewsOnBoard != null)
            {
                for (int i = 0; i < CrewsOnBoard.Count; ++i)
                {
                    CrewsOnBoard[i].OnBattleStart();
                }
            }
        }

        /// <summary>
        /// Same order as OnBattleStart: ship, captain, then on-board crews.
        /// </summary>
        public void OnBattleEnd()
        {
            if (Ship != null)
            {
                Ship.OnBattleEnd();
            }

            if (Captain != null)
            {
                Captain.OnBattleEnd();
            }

            if (CrewsOnBoard != null)
            {
                for (int i = 0; i < CrewsOnBoard.Count; ++i)
                {
                    CrewsOnBoard[i].OnBattleEnd();
                }
            }
        }

        public void OnBeginMission(Mission mission)
        {
            if (Ship != null)
            {
                Ship.OnBeginMission(mission);
            }
        }

        /// <summary>
        /// Places the prisoner in the first empty PrisonModule under the ship. False means every
        /// prison is full or the ship has none.
        /// </summary>
        public bool AddPrisoner(Mission mission, string prisonerName)
        {
            var prisons = Ship.GetComponentsInChildren<PrisonModule>();
            for (int i = 0; i < prisons.Length; ++i)
            {
                if (prisons[i].HasPrisoner == true)
                {
                    continue;
                }
                prisons[i].AddPrisoner(mission, prisonerName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Frees only the first prison whose mission has the same quest guid and whose prisoner has
        /// the same name.
        /// </summary>
        public void RemovePrisoner(Mission mission, string prisonerName)
        {
            var prisons = Ship.GetComponentsInChildren<PrisonModule>();
            for (int i = 0; i < prisons.Length; ++i)
            {
                if (prisons[i].Mission == null)
                {
                    continue;
                }

                if (prisons[i].Mission.QuestReferenceGuid == mission.QuestReferenceGuid &&
                    prisons[i].PrisonerName == prisonerName)
                {
                    prisons[i].RemovePrisoner();
                    break;
                }
            }
        }

        /// <summary>
        /// Places the VIP in the first empty VIPModule under the ship. False means every such
        /// module is occupied or the ship has none.
        /// </summary>
        public bool AddVIP(Mission mission, string vipName)
        {
            var vips = Ship.GetComponentsInChildren<VIPModule>();
            for (int i = 0; i < vips.Length; ++i)
            {
                if (vips[i].HasVIP == true)
                {
                    continue;
                }
                vips[i].AddVIP(mission, vipName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike RemovePrisoner, this keeps looking after a match, so every VIP module with the
        /// same quest guid and VIP name is emptied.
        /// </summary>
        public void RemoveVIP(Mission mission, string vipName)
        {
            var vips = Ship.GetComponentsInChildren<VIPModule>();
            for (int i = 0; i < vips.Length; ++i)
            {
                if (vips[i].Mission == null)
                {
                    continue;
                }

                if (vips[i].Mission.QuestReferenceGuid == mission.QuestReferenceGuid &&
                    vips[i].VIPName == vipName)
                {
                    vips[i].RemoveVIP();
                }
            }
        }
    }
}
