/*
 * Keeps the player's fleet on disk: an ordered list of team guids, each saved as its own
 * <guid>.team file, plus a pool of stored crew data limited by CrewSlots and a cargo store. Two
 * lazily built instances share this code. One reads and writes the current user's hangar folder,
 * the other the game-data hangar folder, and most file methods pick their directory from that
 * mode. Load reads the meta file and then the cargo file, Save writes both, and the team order and
 * crew pool persist only through Save. Team files are written by SaveTeam and AddNewTeam and read
 * by LoadTeam into an existing Team object.
 */
using System.IO;
using BellaRo.Utilities;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace BellaRo
{
    public class Hangar
    {

        /// <summary>
        /// Holds the slot counts, the team guid list and the stored crew records; the cargo lives
        /// in a separate file.
        /// </summary>
        public const string HANGAR_META_FILENAME = "Hanger.meta";

        private enum OpenMode
        {
            UserData,
            GameData,
        }

        /// <summary>
        /// Created by Current on first use; mGameDataInstance is created by CurrentAsGameData, and
        /// the two keep separate state.
        /// </summary>
        private static Hangar mInstance;
        private static Hangar mGameDataInstance;
        /// <summary>
        /// Chooses the folder that file operations use; it is set once when the instance is
        /// created.
        /// </summary>
        private Hangar.OpenMode mOpenMode;
        private List<Guid> mTeamGuids;
        private List<CrewData> mCrewData;
        public int ShipSlots;
        public int CrewSlots;
        public HangarCargo Cargo { get; private set; }
        /// <summary>
        /// Meant to match mTeamGuids.Count and mCrewData.Count: Save loops by these counters and
        /// GetCrewDataAt bounds-checks against one, rather than using the lists.
        /// </summary>
        public int NumberOfTotalTeams;
        public int NumberOfTotalCrews;

        private Hangar()
        {
            this.NumberOfTotalTeams = 0;
            this.ShipSlots = 1;
            this.mTeamGuids = new List<Guid>(4);
            this.CrewSlots = 20;
            this.NumberOfTotalCrews = 0;
            this.mCrewData = new List<CrewData>(4);
            this.Cargo = new HangarCargo();
        }

        public static Hangar Current
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new Hangar();
                    mInstance.mOpenMode = Hangar.OpenMode.UserData;
                }
                return mInstance;
            }
        }

        public static Hangar CurrentAsGameData
        {
            get
            {
                if (mGameDataInstance == null)
                {
                    mGameDataInstance = new Hangar();
                    mGameDataInstance.mOpenMode = Hangar.OpenMode.GameData;
                }
                return mGameDataInstance;
            }
        }

        /// <summary>
        /// Moves the player onto another saved team and carries crew across. The currentTeam object
        /// is reused: it is saved under its own guid, then overwritten with newTeam's saved data.
        /// newTeam itself supplies only its guid, its ship's crew slots and its aboard count.
        /// </summary>
        public void TransferToNewTeam(Team currentTeam, Team newTeam, Guid newTeamGuid)
        {
            List<CrewData> OnTeamCrewData = new List<CrewData>();
            List<Crew> OnTeamCrew = new List<Crew>();
            // Only crew that fit the new ship's free slots or the hangar's free crew slots move;
            // the rest stay aboard the old ship.
            int freeCrewSlots = (newTeam.Ship.CrewSlot - newTeam.CrewsOnBoard.Count) + (this.CrewSlots - this.NumberOfTotalCrews);
            // Example: a new ship with 4 slots and 1 crew aboard, plus a hangar at 18 of 20, gives
            // 3 + 2 = 5, so at most 5 crew are taken. Each crew member is first written into its
            // CrewData so the data carries its current state.
            for (int i = 0; i < currentTeam.CrewsOnBoard.Count && OnTeamCrew.Count < freeCrewSlots; i++)
            {
                Crew crew = currentTeam.CrewsOnBoard[i];
                crew.UpdateToCrewData(crew.Data);
                OnTeamCrewData.Add(crew.Data);
                OnTeamCrew.Add(crew);
            }

            // Carried crew leave the running game before the swap; they return later as new Crew
            // objects or as stored crew data.
            for (int i = 0; i < OnTeamCrew.Count; i++)
            {
                Game.Current.RemoveAgent(OnTeamCrew[i]);
            }
            OnTeamCrew.Clear();

            // Saving must come before LoadTeam, which resets currentTeam and fills it from
            // newTeam's file; Save then stores the hangar meta and cargo.
            this.SaveTeam(currentTeam, currentTeam.ReferenceGuid);
            this.LoadTeam(currentTeam, newTeam.ReferenceGuid);
            this.Save();

            // Carried-over crew fill the new ship's free slots in order; the rest go to hangar
            // storage.
            while (currentTeam.CrewsOnBoard.Count < newTeam.Ship.CrewSlot && OnTeamCrewData.Count > 0)
            {
                // New crew are built from the data for Game.Current.Team and put aboard. The data
                // list shrinks from the front, so leftovers keep their order.
                Crew crew = Game.Current.CreateAndAddCrewFromCrewData(OnTeamCrewData[0], Game.Current.Team);
                currentTeam.AddOnBoardCrew(crew);
                OnTeamCrewData.RemoveAt(0);
            }

            if (OnTeamCrewData.Count > 0)
            {
                for (int i = 0; i < OnTeamCrewData.Count; i++)
                {
                    // Overflow goes to Hangar.Current, the user-data instance, whatever this
                    // instance's mode is.
                    Hangar.Current.AddCrewData(OnTeamCrewData[i]);
                }
            }
            OnTeamCrewData.Clear();
            // Saves again under the now-current guid so the team file includes the carried crew,
            // then deactivates the ship object.
            this.SaveTeam(currentTeam, currentTeam.ReferenceGuid);
            currentTeam.Ship.gameObject.SetActive(false);
            OnTeamCrewData = null;
            GC.Collect();
        }

        /// <summary>
        /// There is no bounds check; an index outside the list throws.
        /// </summary>
        public Guid GetTeamGuids(int index)
        {
            return this.mTeamGuids[index];
        }

        /// <summary>
        /// Unknown guids are ignored.
        /// </summary>
        public void MoveTeamToFirstIndex(Guid guid)
        {
            if (!this.mTeamGuids.Contains(guid))
            {
                return ;
            }
            this.mTeamGuids.Remove(guid);
            this.mTeamGuids.Insert(0, guid);
        }

        /// <summary>
        /// Removes the guid, then reinserts it one place later, clamped to the end. For [A,B,C],
        /// moving A gives [B,A,C]. Moving C leaves two items, clamps 3 to 2 and puts C back last.
        /// </summary>
        public void MoveTeamDown(Guid guid)
        {
            if (!this.mTeamGuids.Contains(guid))
            {
                return ;
            }
            int teamPos = this.mTeamGuids.IndexOf(guid);
            this.mTeamGuids.RemoveAt(teamPos);

            teamPos++;
            if (teamPos > this.mTeamGuids.Count)
            {
                teamPos = this.mTeamGuids.Count;
            }
            this.mTeamGuids.Insert(teamPos, guid);
        }

        /// <summary>
        /// Mirror of MoveTeamDown, clamped at the front, so the first team stays first.
        /// </summary>
        public void MoveTeamUp(Guid guid)
        {
            if (!this.mTeamGuids.Contains(guid))
            {
                return ;
            }
            int teamPos = this.mTeamGuids.IndexOf(guid);
            this.mTeamGuids.RemoveAt(teamPos);

            teamPos--;
            if (teamPos < 0)
            {
                teamPos = 0;
            }
            this.mTeamGuids.Insert(teamPos , guid);
        }
        /// <summary>
        /// The guid must already be listed. The team is reset with ResetData before the file is
        /// read into it, and its ship modules are then resynced with the cached module database.
        /// </summary>
        public bool LoadTeam(Team team, Guid guid)
        {
            Debug.Log("[Hangar] LoadTeam");
            if (!this.mTeamGuids.Contains(guid))
            {
                Debug.LogError(string.Format("[Hangar] Guid {0} is not found" , guid));
                return false;
            }


            string hangarDirectory = string.Empty;
            if (this.mOpenMode == Hangar.OpenMode.UserData)
            {
                hangarDirectory = Hangar.GetSaveUserDataHangarDirectory();
            }
            else if (this.mOpenMode == Hangar.OpenMode.GameData)
            {
                hangarDirectory = BellaRo.FileManager.GetGameDataHangarFolder();
            }

            string filename = Path.Combine(hangarDirectory, string.Format("{0}.team", guid.ToString()));
            team.ResetData();
            Utility.LoadTeam(team, filename);
            Utility.SyncShipModulesAttributesWithDatabase(team.Ship, ModuleItemDB.CachedAllModuleItemsDB);
            team.ReferenceGuid = guid;
            return true;
        }

        /// <summary>
        /// Returns false without writing when the game forbids saving, the guid is unknown, or the
        /// team has no ship.
        /// </summary>
        public bool SaveTeam(Team team, Guid guid)
        {
            Debug.Log("[Hangar] SaveTeam");
            if (Game.Current != null && !Game.Current.IsAllowSaveData)
            {
                return false;
            }

            if (!this.mTeamGuids.Contains(guid))
            {
                Debug.LogError(string.Format("Guid {0} is not found" , guid));
                return false;
            }
            if (team.Ship == null)
            {
                Debug.LogError("Team's ship is null, Cannot saved");
                return false;
            }


            string hangarDirectory = string.Empty;
            if (this.mOpenMode == Hangar.OpenMode.UserData)
            {
                hangarDirectory = Hangar.GetSaveUserDataHangarDirectory();
            }
            else if (this.mOpenMode == Hangar.OpenMode.GameData)
            {
                hangarDirectory = BellaRo.FileManager.GetGameDataHangarFolder();
            }
            string filename = Path.Combine(hangarDirectory, string.Format("{0}.team", guid.ToString()));
            Utility.SaveTeam(team, filename);
            return true;
        }

        public void IncreaseShipSlots(int amount)
        {
            this.ShipSlots += amount;
        }

        /// <summary>
        /// Writes the team file under a fresh guid and appends that guid at the end of the order;
        /// the guid reaches the meta file only on the next Save.
        /// </summary>
        public bool AddNewTeam(Team team)
        {
            if (team.Ship == null)
            {
                Debug.LogError("Cannot add: Team does not contain ship.");
                return false;
            }
            Guid guid = Guid.NewGuid();

            string hangarDirectory = string.Empty;
            if (this.mOpenMode == Hangar.OpenMode.UserData)
            {
                hangarDirectory = Hangar.GetSaveUserDataHangarDirectory();
            }
            else if (this.mOpenMode == Hangar.OpenMode.GameData)
            {
                hangarDirectory = BellaRo.FileManager.GetGameDataHangarFolder();
            }
            string filename = Path.Combine(hangarDirectory, string.Format("{0}.team", guid.ToString()));
            Utility.SaveTeam(team, filename);
            team.ReferenceGuid = guid;
            this.mTeamGuids.Add(guid);
            this.NumberOfTotalTeams = this.mTeamGuids.Count;
            return true;
        }

        /// <summary>
        /// A missing team file is logged, but the guid is still dropped and true is returned.
        /// </summary>
        public bool RemoveTeam(Guid guid)
        {
            if (!this.mTeamGuids.Contains(guid))
            {
                return false;
            }

            string hangarDirectory = string.Empty;
            if (this.mOpenMode == Hangar.OpenMode.UserData)
            {
                hangarDirectory = Hangar.GetSaveUserDataHangarDirectory();
            }
            else if (this.mOpenMode == Hangar.OpenMode.GameData)
            {
                hangarDirectory = BellaRo.FileManager.GetGameDataHangarFolder();
            }

            string filename = Path.Combine(hangarDirectory, string.Format("{0}.team", guid.ToString()));
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            else
            {
                Debug.LogError("Team file is not exist in Hangar directory");
            }

            this.mTeamGuids.Remove(guid);
            this.NumberOfTotalTeams = this.mTeamGuids.Count;
            return true;
        }
        /// <summary>
        /// Full once NumberOfTotalCrews reaches CrewSlots, for example 20 of 20.
        /// </summary>
        public bool CanAddCrew()
        {
            if (this.NumberOfTotalCrews >= this.CrewSlots)
            {
                UnityEngine.Debug.Log(string.Format("Hangar - NumberOfTotal Crew: {0} CrewSlots: {1}", NumberOfTotalCrews, CrewSlots));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Refused when the hangar is full or the same data is already stored; on success the
        /// counter grows with the list.
        /// </summary>
        public bool AddCrewData(CrewData crewData)
        {
            if (!this.CanAddCrew())
            {
                return false;
            }
            if (this.mCrewData.Contains(crewData))
            {
                return false;
            }

            this.mCrewData.Add(crewData);
            this.NumberOfTotalCrews++;
            return true;
        }
        /// <summary>
        /// The counter is kept from going below zero.
        /// </summary>
        public bool RemoveCrewData(CrewData crewData)
        {
            if (!this.mCrewData.Contains(crewData))
            {
                return false;
            }
            this.mCrewData.Remove(crewData);
            this.NumberOfTotalCrews--;
            if (this.NumberOfTotalCrews < 0)
            {
                this.NumberOfTotalCrews = 0;
            }
            return true;
        }
        /// <summary>
        /// Returns null, rather than throwing, for an index outside 0 to NumberOfTotalCrews minus
        /// one.
        /// </summary>
        public CrewData GetCrewDataAt(int index)
        {
            if (index < 0 || index >= this.NumberOfTotalCrews)
            {
                return null;
            }
            return this.mCrewData[index];
        }

        public void IncreaseCrewSlot(int amount)
        {
            this.CrewSlots += amount;
        }

        /// <summary>
        /// The version read first gates later fields and is passed to every crew record and to the
        /// cargo. A missing meta file makes File.Open throw.
        /// </summary>
        public void Load()
        {
            int version = -1;


            string hangarDirectory = string.Empty;
            if (this.mOpenMode == Hangar.OpenMode.UserData)
            {
                hangarDirectory = Hangar.GetSaveUserDataHangarDirectory();
            }
            else if (this.mOpenMode == Hangar.OpenMode.GameData)
            {
                hangarDirectory = BellaRo.FileManager.GetGameDataHangarFolder();
            }
            // An absent folder leaves the current state untouched.
            if (!Directory.Exists(hangarDirectory))
            {
                Debug.LogError(string.Format("Cannot load Hangar: {0} not found.", hangarDirectory));
                return ;
            }

            string hangarMetaFile = Path.Combine(hangarDirectory, HANGAR_META_FILENAME);



            using (BinaryReader reader = new BinaryReader(File.Open(hangarMetaFile, FileMode.Open)))
            {
                version = reader.ReadInt32();

                this.ShipSlots = reader.ReadInt32();

                this.NumberOfTotalTeams = reader.ReadInt32();
                this.mTeamGuids.Clear();
                for (int i = 0; i < this.NumberOfTotalTeams; i++)
                {
                    byte[] _guidBytes = reader.ReadBytes(16);
                    this.mTeamGuids.Add(new Guid(_guidBytes));
                }

                // CrewSlots is stored only from version 51 on; older files keep the value already
                // in memory.
                if (version >= 51)
                {
                    this.CrewSlots = reader.ReadInt32();
                }

                this.NumberOfTotalCrews = reader.ReadInt32();
                this.mCrewData.Clear();
                for (int i = 0; i < this.NumberOfTotalCrews; i++)
                {
                    CrewData data = new CrewData();
                    data.RestoreData(reader, version);
                    // Each stored crew record is resynced with the cached crew database right
                    // after reading.
                    Utility.SyncCrewDataAttributeWithDatabase(data, CrewDataDB.CachedCrewDataDB , true);
                    this.mCrewData.Add(data);
                }
                reader.Close();
            }

            string cargoPath = Path.Combine(hangarDirectory, this.GetCargoSaveFileName());
            // Without a cargo file, the existing Cargo contents stay as they are.
            if (File.Exists(cargoPath))
            {
                using (BinaryReader reader = new BinaryReader(File.Open(cargoPath, FileMode.Open)))
                {
                    this.Cargo.RestoreData(reader, version);
                }
                Utility.SyncCargoModuleItemsWithDatabase(this.Cargo, ModuleItemDB.CachedAllModuleItemsDB);
            }
        }

        /// <summary>
        /// Skipped entirely when the game forbids saving. FileMode.Create recreates both files from
        /// scratch.
        /// </summary>
        public void Save()
        {
            if (Game.Current != null && !Game.Current.IsAllowSaveData)
            {
                return;
            }

            string hangarDirectory = string.Empty;
            if (this.mOpenMode == Hangar.OpenMode.UserData)
            {
                hangarDirectory = Hangar.GetSaveUserDataHangarDirectory();
            }
            else if (this.mOpenMode == Hangar.OpenMode.GameData)
            {
                hangarDirectory = BellaRo.FileManager.GetGameDataHangarFolder();
            }
            if (!Directory.Exists(hangarDirectory))
            {
                Directory.CreateDirectory(hangarDirectory);
            }

            //  Save meta
            string hangarMetaFile = Path.Combine(hangarDirectory, HANGAR_META_FILENAME);
            using (BinaryWriter writer = new BinaryWriter(File.Open(hangarMetaFile, FileMode.Create)))
            {
                // Format version, written as the first int. Because 74 is at least 51, Load reads
                // back the CrewSlots field written below.
                writer.Write(74);

                writer.Write(ShipSlots);

                writer.Write(NumberOfTotalTeams);
                // Loops by the counters, so they must not exceed the list lengths.
                for (int i = 0; i < NumberOfTotalTeams; i++)
                {
                    writer.Write(this.mTeamGuids[i].ToByteArray(), 0, 16);
                }
                writer.Write(this.CrewSlots);

                writer.Write(NumberOfTotalCrews);
                for (int i = 0; i < NumberOfTotalCrews; i++)
                {
                    this.mCrewData[i].WriteData(writer);
                }
            }

            //  Save item
            string cargoPath = Path.Combine(hangarDirectory, GetCargoSaveFileName());
            using (BinaryWriter writer = new BinaryWriter(File.Open(cargoPath, FileMode.Create)))
            {
                this.Cargo.WriteData(writer);
            }
        }

        /// <summary>
        /// Needs Game.Current to be set, since the folder depends on its current remote user.
        /// </summary>
        private static string GetSaveUserDataHangarDirectory()
        {
            return FileManager.GetUserDataHagarDataFolder(Game.Current.CurrentRemoteUser);
        }

        /// <summary>
        /// Always builds the path in the user-data folder, whatever the mode.
        /// </summary>
        public string GetTeamFileName(int index)
        {
            Guid guid = GetTeamGuids(index);
            string hangarDirectory = GetSaveUserDataHangarDirectory();
            string fileName = Path.Combine(hangarDirectory, string.Format("{0}.team", guid.ToString()));
            return fileName;
        }
        public string GetCargoSaveFileName()
        {
            return "Cargo.dat";
        }
    }
}
