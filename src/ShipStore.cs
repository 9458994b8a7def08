/*
 * Tracks the ships offered in the store and the blueprints the player has unlocked, through a
 * lazily created singleton. Three lists kept at the same indexes (team guids, ship names and
 * blueprint names) are written to and read from a meta file in the ship store folder. Each team's
 * data lives in its own "<guid>.team" file in that folder. A separate per-user blueprint file
 * holds the unlocked ship names. Name and index lookups load the meta file on first use, and
 * GetTeamGuidAtPage links the two sets by mapping an unlocked name to a ship index and then to a
 * guid.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;

using BellaRo;
using BellaRo.Utilities;

public class ShipStore
{
    /// <summary>
    /// Must equal the length of all three parallel lists, because Save loops over this count and
    /// indexes each list with it.
    /// </summary>
    public int NumberOfTeams;

    /// <summary>
    /// Written as the count header of the blueprint file; UnlockBluePrintByName resets it from
    /// mBluePrintUnLockedList.Count before each save.
    /// </summary>
    private int mNumberOfUnLockBluePrint;
    private const string SHIP_STORE_META_FILENAME = "ShipStore.meta";
    private const string BLUEPRINT_FILE_NAME = "Blueprint.dat";

    List<Guid> mTeamGuids; // No need to save each store ship to clientside
    private List<string> mShipNameList;
    private List<string> mBluePrintUnLockedList;
    private List<string> mBluePrintNameList;
    /// <summary>
    /// Lazy-load guards: the meta file and the blueprint file are each read at most once unless
    /// Load or LoadBluePrint is called again directly.
    /// </summary>
    private bool mIsLoaded = false;
    private bool mIsBluePrintLoaded = false;

    private static ShipStore mInstance;

    private ShipStore()
    {        
        mIsLoaded = false;

        NumberOfTeams = 0;
        mTeamGuids = new List<Guid>();
        mBluePrintUnLockedList = new List<string>();
        mShipNameList = new List<string>();
        mBluePrintNameList = new List<string>();
    }

    /// <summary>
    /// Created on the first access; every later access returns the same instance.
    /// </summary>
    public static ShipStore Current
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new ShipStore();
            }
            return mInstance;
        }
    }

    public void Save()
    {
        string shipStoreMetaFilePath = Path.Combine(GetSaveDataShipStoreDirectory(), SHIP_STORE_META_FILENAME);

        // File layout: an int that Load reads back as a version, the team count, 16 bytes for each
        // guid, then all ship names, then all blueprint names. Load reads the same sequence.
        using (BinaryWriter writer = new BinaryWriter(File.Open(shipStoreMetaFilePath, FileMode.Create)))
        {
            writer.Write(74);

            writer.Write(NumberOfTeams);

            for (int i = 0; i < NumberOfTeams; ++i)
            {
                // ToByteArray always gives 16 bytes, and Load rebuilds each guid from exactly 16
                // bytes with new Guid(byte[]).
                writer.Write(mTeamGuids[i].ToByteArray(), 0, 16);
            }

            for (int i = 0; i < NumberOfTeams; ++i)
            {
                writer.Write(mShipNameList[i]);
            }
            for(int i=0; i< NumberOfTeams; i++)
            {
                writer.Write(mBluePrintNameList[i]);
            }
        }
    }
    
    public void Load()
    {
        string shipStoreMetaFilePath = Path.Combine(GetSaveDataShipStoreDirectory(), SHIP_STORE_META_FILENAME);

        // FileMode.Open throws when the meta file is missing, and Load does not check for it, so
        // the lazy lookups below need the file to exist.
        using (BinaryReader reader = new BinaryReader(File.Open(shipStoreMetaFilePath, FileMode.Open)))
        {
            int version  = reader.ReadInt32();
            NumberOfTeams = reader.ReadInt32();

            // Each list is cleared before it is filled, so a repeated Load replaces the entries
            // instead of appending to them.
            mTeamGuids.Clear();

            for (int i = 0; i < NumberOfTeams; ++i)
            {
                byte[] guid_bytes = reader.ReadBytes(16);

                mTeamGuids.Add(new Guid(guid_bytes));
            }

            mShipNameList.Clear();
            for (int i = 0; i < NumberOfTeams; ++i)
            {
                mShipNameList.Add(reader.ReadString());
            }

            mBluePrintNameList.Clear();
            for (int i = 0; i < NumberOfTeams; ++i)
            {
                mBluePrintNameList.Add(reader.ReadString());
            }
        }
        // Set only after a full read, so an exception leaves the flag false and the next lookup
        // tries again.
        mIsLoaded = true;
    }

    public void SaveBluePrint()
    {
        // The folder depends on the current remote user, so unlocks are kept per user, while the
        // meta file's folder call takes no user.
        string path = FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);
        path = Path.Combine(path, BLUEPRINT_FILE_NAME);
        using (FileStream stream = File.Open(path, FileMode.Create))
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(74);
            writer.Write(mNumberOfUnLockBluePrint);
            for (int i = 0; i < mNumberOfUnLockBluePrint; ++i)
            {
                writer.Write(mBluePrintUnLockedList[i]);
            }
            writer.Close();
        }
    }

    public void LoadBluePrint()
    {
        string path = FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);
        path = Path.Combine(path, BLUEPRINT_FILE_NAME);
        Debug.Log(string.Format("Start Loading Player profile path is [{0}]", path));

        // On a first run the file is written with the current in-memory count and names, which is
        // 0 and empty on a fresh instance, so later loads find it.
        if (!File.Exists(path))
        {
            SaveBluePrint();
        }
        else
        {
            using (FileStream stream = File.Open(path, FileMode.Open))
            {
                BinaryReader reader = new BinaryReader(stream);
                int version = reader.ReadInt32();
                mNumberOfUnLockBluePrint = reader.ReadInt32();
                mBluePrintUnLockedList.Clear();
                for (int i = 0; i < mNumberOfUnLockBluePrint; ++i)
                {
                    mBluePrintUnLockedList.Add(reader.ReadString());
                }
                reader.Close();
            }
        }
        mIsBluePrintLoaded = true;
    }

    public bool LoadTeam(Team team, Guid guid)
    {
        if (!mTeamGuids.Contains(guid))
        {
            Debug.LogError(string.Format("[ShipStore] Guid {0} is not found", guid));
            return false;
        }

        string teamForlder = GetFullPathSavedTeamFileName(guid);

        // Data is reset before loading so no stale values survive; ReferenceGuid is set afterwards
        // so the team points back to its store entry.
        team.ResetData();
        Utility.LoadTeam(team, teamForlder);
        team.ReferenceGuid = guid;

        return true;
    }

    /// <summary>
    /// Returns the live list and not a copy, so a caller's changes reach the store and are written
    /// by the next SaveBluePrint.
    /// </summary>
    public List<string> GetBluePrintUnLockedList
    {
        get
        {
            return mBluePrintUnLockedList;
        }
    }

    public void UnLockStoreShipByName(string name)
    {
        // Loading before the check and the add keeps unlocks already on disk from being lost or
        // added twice when the list is saved again.
        if (!mIsBluePrintLoaded) {
            LoadBluePrint();
        }
        // A name that is already unlocked is neither added twice nor saved again.
        if (mBluePrintUnLockedList.Contains(name))
        {
            return;//already unlock
        }

        UnlockBluePrintByName(name);
    }

    private void UnlockBluePrintByName(string name)
    {
        mBluePrintUnLockedList.Add(name);
        // The count is refreshed before saving because SaveBluePrint writes it and then loops over
        // it to index the list.
        mNumberOfUnLockBluePrint = mBluePrintUnLockedList.Count;
        SaveBluePrint();
    }

    public Guid GetTeamGuidAt(int index)
    {
        if (index < 0 ||
            index >= mTeamGuids.Count)
        {
            // An out-of-range index gives Guid.Empty, which LoadTeam then rejects unless that
            // value happens to be stored.
            return Guid.Empty;
        }
        return mTeamGuids[index];
    }

    public string GetBluePrintNameAt(int index)
    {
        if (!mIsLoaded) {
            Load();
        }
        if (index < 0 ||
            index >= mBluePrintNameList.Count)
        {
            // The fallback label when no stored blueprint name exists for the index.
            return "Anonymous";
        }
        
        return mBluePrintNameList[index];
    }

    public string GetBluePrintNameByShipName(string shipName) {
        if (!mIsLoaded) {
            Load();
        }

        if (shipName == string.Empty || !mShipNameList.Contains(shipName)) {
            return "Anonymous";
        }
        else {
            // IndexOf returns the first match, so duplicate ship names always map to the first
            // entry.
            int indexOfName = mShipNameList.IndexOf(shipName);
            return mBluePrintNameList[indexOfName];
        }
    }

    public int GetShipIndexByShipName(string shipName) {
        if (!mIsLoaded) {
            Load();
        }

        if (shipName == string.Empty || !mShipNameList.Contains(shipName)) {
            // An unknown or empty name gives 0, the same result as the first ship.
            return 0;
        }
        else {
            int indexOfName = mShipNameList.IndexOf(shipName);
            return indexOfName;
        }
    }

    /// <summary>
    /// A page indexes the unlocked list, not the store. For example, unlocked ["B"], ship names
    /// ["A","B"] and guids [g0,g1] give page 0 → "B" → index 1 → g1. This method loads neither file
    /// itself; with empty lists every page gives Guid.Empty.
    /// </summary>
    public Guid GetTeamGuidAtPage(int page)
    {
        if (page < 0 ||
            page >= mBluePrintUnLockedList.Count)
        {
            return Guid.Empty;
        }

        string shipName = mBluePrintUnLockedList[page];
        int index = mShipNameList.IndexOf(shipName);

        if (index < 0 ||
            index >= mTeamGuids.Count)
        {
            return Guid.Empty;
        }
        return mTeamGuids[index];
    }

    public bool AddNewTeamFromFile(string sourceTeamFileName, string shipName, string bluePrintName)
    {
        Guid newGuid = Guid.NewGuid();

        string shipStoreDirectory = GetSaveDataShipStoreDirectory();
        string destFileName = Path.Combine(shipStoreDirectory, string.Format("{0}.team", newGuid.ToString()));
        // File.Copy throws if the target exists; the lists change only after the copy succeeds,
        // and the meta file changes only when Save is called.
        File.Copy(sourceTeamFileName, destFileName);

        mTeamGuids.Add(newGuid);
        mShipNameList.Add(shipName);
        mBluePrintNameList.Add(bluePrintName);
        NumberOfTeams = mTeamGuids.Count;
        return true;
    }

    public bool RemoveTeamGuid(Guid guid)
    {
        if (!mTeamGuids.Contains(guid))
        {
            return false;
        }

        string shipStoreDirectory = GetSaveDataShipStoreDirectory();
        string teamFileName = Path.Combine(shipStoreDirectory, string.Format("{0}.team", guid.ToString()));
        // A missing team file is only logged, and the entry is removed from the lists anyway.
        if (File.Exists(teamFileName))
        {
            File.Delete(teamFileName);
        }
        else
        {
            Debug.LogError("Team file is not exist in Ship store directory");
        }

        // The same index is removed from all three lists so they stay aligned.
        int index = mTeamGuids.IndexOf(guid);
        mTeamGuids.RemoveAt(index);
        mShipNameList.RemoveAt(index);
        mBluePrintNameList.RemoveAt(index);
        NumberOfTeams = mTeamGuids.Count;

        return true;
    }

    public string GetFullPathSavedTeamFileName(Guid teamGuid)
    {
        string shipStoreDirectory = GetSaveDataShipStoreDirectory();
        // Uses the same "<guid>.team" naming as AddNewTeamFromFile and RemoveTeamGuid.
        string fileName = Path.Combine(shipStoreDirectory, string.Format("{0}.team", teamGuid.ToString()));
        return fileName;
    }

    private static string GetSaveDataShipStoreDirectory()
    {
        return FileManager.GetGameDataShipStoreDataFolder();
    }
}
