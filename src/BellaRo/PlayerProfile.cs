/*
 * Holds one player's saved progress: currencies, map position as beacons, menu unlock switches,
 * settings, play counters, a bit set of one-time UI flags and the list of unlocked sectors.
 * WriteData emits every field in a fixed order, and RestoreData reads that order back. RestoreData
 * skips any field newer than the save's version, so older saves keep whatever values the profile
 * already held, such as the constructor defaults. The gem and gold methods change balances and
 * also report each change to stat, backup and analytics singletons.
 */
using UnityEngine;

namespace BellaRo
{
    public class PlayerProfile
    {

        public string Name;
        public int Gold;
        public int Gem;
        public System.Guid CurrentTeamGuid;

        public Beacon CurrentBeacon;
        public Beacon LastHangarBeacon;

        public Beacon LastStargateBeacon;
        public Beacon CheckpointBeacon;
        public float OverallProgress;


        //Record current beacon sector
        public int Sector;
        public int Galaxy;

        //Record last beacon sector
        public int LastHangarBeaconSector;
        public int LastHangarBeaconGalaxy;

        //For menu unlock
        public bool IsUnlockShop;
        public bool IsUnlockHangar;
        public bool IsUnlockStarGate;
        public bool IsUnlockMaintenanceMenu;
        public bool IsUnlockCargoMenu;
        public bool IsUnlockModuleInstallMenu;
        public bool IsUnlockCrewManagementMenu;
        public bool IsUnlockCashStoreMenu;
        public bool IsUnlockBankMenu;

        //For player stat
        //For if user is satisfy
        private int mNumberOfTotalJump;
        private int mNumberOfEventEncounter;
        private int mNumberOfEnemiesDefeated;

        /// <summary>
        /// One switch per beacon shop key, sized by Settings.NUMBER_OF_BEACON_SHOP_UNLOCK_KEYS; the
        /// unlock, reset and query methods below ignore out-of-range keys.
        /// </summary>
        public bool[] BeaconShopUnlockKeys;

        public bool IsMuteBGM;
        public bool IsMuteSoundEffect;
        public bool IsEnablePhoneVibrate;

        //for cut scene
        public bool HasPlayedOpeningCutScene;

        //Flags
        private ulong mGeneralFlags;
        /// <summary>
        /// Bit masks for mGeneralFlags, one bit each, passed to SetGeneralFlag, UnsetGeneralFlag
        /// and IsGeneralFlagSet; the whole bit set is saved, so changing a bit value reinterprets
        /// flags already stored in saves.
        /// </summary>
        public const long GENERAL_FLAG_ALREADY_VIEW_CASH_STORE_MODULES_TAB = 1 << 0;
        public const long GENERAL_FLAG_ALREADY_VIEW_CASH_STORE_WEAPONS_TAB = 1 << 1;
        public const long GENERAL_FLAG_ALREADY_VIEW_MAINMENU_CASH_STORE = 1 << 2;
        public const long GENERAL_FLAG_CLICKED_ADD_CREW_SLOT = 1 << 3;

        //Facebook social
        public string DefaultFacebookPostMessage;

        //user backup
        public bool HasAlreadyBackup;
        public System.DateTime LastBackupTime;

        private bool mHasAlreadyBoughtGem;
        /// <summary>
        /// Derived, not stored: true once the overall progress of Game.Current.CurrentPlayerProfile
        /// reaches 5.25, so 5.25 unlocks and 5.24 does not.
        /// </summary>
        public bool IsUnlockArena { get
            {
                if( Game.Current.CurrentPlayerProfile.OverallProgress >= 5.25f)
                {
                    return true;
                }
                return false;
            }
        }

        //users' first play time, suppose to be same as date install, but user may reinstall app
        public System.DateTime StartPlayDate;
        public System.Collections.Generic.List<object> SpecialOfferBought;
        public bool VisitedArena;


        //galaxy unlock
        public System.Collections.Generic.List<byte> mUnlockedSectors;
        public int NumberOfTotalJump { get { return mNumberOfTotalJump; } }
        public int NumberOfEventEncounter { get { return mNumberOfEventEncounter; } }
        public int NumberOfEnemiesDefeated { get { return mNumberOfEnemiesDefeated; } }

        public bool HasAlreadyBoughtGem { get { return mHasAlreadyBoughtGem; } }

        /// <summary>
        /// Starts a fresh profile at sector 1 of galaxy 1 with no currency and nothing unlocked;
        /// these values remain for any field that a later RestoreData skips because the save is
        /// older.
        /// </summary>
        public PlayerProfile()
        {
            CurrentBeacon = Beacon.Empty;
            LastHangarBeacon = Beacon.Empty;

            IsUnlockShop = false;
            IsUnlockHangar = false;
            IsUnlockStarGate = false;

            BeaconShopUnlockKeys = new bool[Settings.NUMBER_OF_BEACON_SHOP_UNLOCK_KEYS];

            IsMuteBGM = false;
            IsMuteSoundEffect = false;
            IsEnablePhoneVibrate = false;

            IsUnlockMaintenanceMenu = false;
            IsUnlockCargoMenu = false;
            IsUnlockModuleInstallMenu = false;
            IsUnlockCrewManagementMenu = false;
            IsUnlockCashStoreMenu = false;
            IsUnlockBankMenu = false;

            Gem = 0;
            Gold = 0;

            OverallProgress = 0;

            Sector = 1;
            Galaxy = 1;

            mNumberOfTotalJump = 0;
            mNumberOfEventEncounter = 0;
            mNumberOfEnemiesDefeated = 0;

            DefaultFacebookPostMessage = "YEAH !!";
            HasPlayedOpeningCutScene = false;
            mGeneralFlags = 0;

            HasAlreadyBackup = false;
            LastBackupTime = System.DateTime.MinValue;
            mHasAlreadyBoughtGem = false;

            // Taken at construction and replaced by the saved value only for saves of version 59
            // or newer.
            StartPlayDate = System.DateTime.Now;

            SpecialOfferBought = new System.Collections.Generic.List<object>();

            //Galaxy unlock
            mUnlockedSectors = new System.Collections.Generic.List<byte>();
        }



        /// <summary>
        /// Returns the progress fields to their starting values but leaves name, team, checkpoint
        /// and stargate beacons, the other menu unlocks, settings, counters, general flags and
        /// backup data as they are.
        /// </summary>
        public void Reset()
        {
            CurrentBeacon = Beacon.Empty;
            LastHangarBeacon = Beacon.Empty;
            Gem = 0;
            Gold = 0;
            OverallProgress = 0;
            Sector = 1;
            Galaxy = 1;

            IsUnlockShop = false;
            IsUnlockHangar = false;

            // A new array rather than a cleared one, so its length follows the current setting.
            BeaconShopUnlockKeys = new bool[Settings.NUMBER_OF_BEACON_SHOP_UNLOCK_KEYS];

            HasPlayedOpeningCutScene = false;
            mHasAlreadyBoughtGem = false;
            SpecialOfferBought.Clear();

            mUnlockedSectors.Clear();
        }



        /// <summary>
        /// Reads fields in exactly the order WriteData writes them; version is the save format
        /// number, and each if block reads only fields that format contains, so fields added later
        /// stay untouched for older saves. Any new field in WriteData needs a matching
        /// version-gated read here, or every following read is misaligned.
        /// </summary>
        public void RestoreData(System.IO.BinaryReader reader, int version)
        {
            Name = reader.ReadString();
            Gold = reader.ReadInt32();
            Gem = reader.ReadInt32();
            // The team id is 16 raw bytes, as written by Guid.ToByteArray in WriteData.
            byte[] teamGuidContent = reader.ReadBytes(16);
            CurrentTeamGuid = new System.Guid(teamGuidContent);
            CurrentBeacon.RestoreData(reader, version);
            LastHangarBeacon.RestoreData(reader, version);

            if (version >= 38)
            {
                CheckpointBeacon.RestoreData(reader, version);
            }

            OverallProgress = reader.ReadSingle();

            // The saved count can differ from the current setting: extra keys are still read to
            // keep the stream aligned but dropped, e.g. 12 saved with a setting of 10 reads all 12
            // and keeps the first 10, while keys beyond a smaller saved count keep their current
            // values.
            int beaconShopUnlockKeyCount = reader.ReadInt32();
            for (int i = 0; i < beaconShopUnlockKeyCount; ++i)
            {
                bool key = reader.ReadBoolean();
                if (i < Settings.NUMBER_OF_BEACON_SHOP_UNLOCK_KEYS) BeaconShopUnlockKeys[i] = key;
            }

            IsUnlockHangar = reader.ReadBoolean();
            IsUnlockShop = reader.ReadBoolean();

            // Before version 39 only the hangar and shop unlocks were saved, so the other menu
            // switches keep their prior values.
            if (version >= 39)
            {
                IsUnlockStarGate = reader.ReadBoolean();
                IsUnlockMaintenanceMenu = reader.ReadBoolean();
                IsUnlockCargoMenu = reader.ReadBoolean();
                IsUnlockModuleInstallMenu = reader.ReadBoolean();
                IsUnlockCrewManagementMenu = reader.ReadBoolean();
                IsUnlockCashStoreMenu = reader.ReadBoolean();
                IsUnlockBankMenu = reader.ReadBoolean();
            }

            IsMuteBGM = reader.ReadBoolean();
            IsMuteSoundEffect = reader.ReadBoolean();
            IsEnablePhoneVibrate = reader.ReadBoolean();

            if (version >= 40)
            {
                mNumberOfEnemiesDefeated = reader.ReadInt32();
                mNumberOfEventEncounter = reader.ReadInt32();
                mNumberOfTotalJump = reader.ReadInt32();
                DefaultFacebookPostMessage = reader.ReadString();
            }

            if (version >= 41)
            {
                HasPlayedOpeningCutScene = reader.ReadBoolean();
            }

            if (version >= 42)
            {
                mGeneralFlags = reader.ReadUInt64();
            }

            if (version >= 47)
            {
                Sector = reader.ReadInt32();
                Galaxy = reader.ReadInt32();
            }

            if (version >= 53)
            {
                LastHangarBeaconSector = reader.ReadInt32();
                LastHangarBeaconGalaxy = reader.ReadInt32();
            }

            if (version >= 55)
            {
                HasAlreadyBackup = reader.ReadBoolean();
                long lastBackupTimestamp = reader.ReadInt64();
                // FromBinary reverses DateTime.ToBinary, which stores the DateTime kind along with
                // the ticks.
                LastBackupTime = System.DateTime.FromBinary(lastBackupTimestamp);
            }

            if (version >= 56)
            {
                LastStargateBeacon.RestoreData(reader, version);
            }

            if (version >= 58)
            {
                mHasAlreadyBoughtGem = reader.ReadBoolean();
            }

            if (version >= 59)
            {
                long startPlayTimestamp = reader.ReadInt64();
                StartPlayDate = System.DateTime.FromBinary(startPlayTimestamp);
            }

            if (version >= 60)
            {
                string sbo = reader.ReadString();
                // Parses the JSON string written by WriteData; the cast expects the top-level
                // value to be a JSON array, which MiniJSON returns as List<object>.
                SpecialOfferBought = (System.Collections.Generic.List<object>)MiniJSON.Json.Deserialize(sbo);
            }

            if( version >= 65)
            {
                VisitedArena = reader.ReadBoolean();
            }

            if (version >= 71)
            {
                // Cleared first so reading into an existing profile replaces the list instead of
                // appending to it.
                mUnlockedSectors.Clear();
                int unlockedSectorCount = reader.ReadInt32();
                for (int i = 0; i < unlockedSectorCount; ++i)
                {
                    mUnlockedSectors.Add(reader.ReadByte());
                }
            }
        }

        /// <summary>
        /// Always writes the newest layout, with every field unconditional and no version number of
        /// its own; RestoreData reads it back correctly only when given a version of at least 71.
        /// </summary>
        public void WriteData(System.IO.BinaryWriter writer)
        {
            // BinaryWriter.Write(string) throws on null, so a missing or empty name is replaced
            // with "Default", and the profile keeps that name afterwards.
            if (string.IsNullOrEmpty(Name))
            {
                Name = "Default";
            }

            writer.Write(Name);
            writer.Write(Gold);
            writer.Write(Gem);
            writer.Write(CurrentTeamGuid.ToByteArray(), 0, 16);

            CurrentBeacon.WriteData(writer);
            LastHangarBeacon.WriteData(writer);
            CheckpointBeacon.WriteData(writer);

            writer.Write(OverallProgress);

            // The key count goes first so a build with a different count can still step through
            // this save.
            writer.Write( Settings.NUMBER_OF_BEACON_SHOP_UNLOCK_KEYS);
            for(int i = 0; i < Settings.NUMBER_OF_BEACON_SHOP_UNLOCK_KEYS; ++i)
            {
                writer.Write(BeaconShopUnlockKeys[i]);
            }

            writer.Write(IsUnlockHangar);
            writer.Write(IsUnlockShop);
            writer.Write(IsUnlockStarGate);
            writer.Write(IsUnlockMaintenanceMenu);
            writer.Write(IsUnlockCargoMenu);
            writer.Write(IsUnlockModuleInstallMenu);
            writer.Write(IsUnlockCrewManagementMenu);
            writer.Write(IsUnlockCashStoreMenu);
            writer.Write(IsUnlockBankMenu);

            writer.Write(IsMuteBGM);
            writer.Write(IsMuteSoundEffect);
            writer.Write(IsEnablePhoneVibrate);

            writer.Write(NumberOfEnemiesDefeated);
            writer.Write(NumberOfEventEncounter);
            writer.Write(NumberOfTotalJump);

            writer.Write(DefaultFacebookPostMessage);
            writer.Write(HasPlayedOpeningCutScene);

            writer.Write(mGeneralFlags);

            writer.Write(Sector);
            writer.Write(Galaxy);

            writer.Write(LastHangarBeaconSector);
            writer.Write(LastHangarBeaconGalaxy);

            writer.Write(HasAlreadyBackup);
            // ToBinary packs ticks and kind into one long; a LastBackupTime that was never set is
            // DateTime.MinValue.
            long ticks = LastBackupTime.ToBinary();
            writer.Write(ticks);

            LastStargateBeacon.WriteData(writer);

            writer.Write(HasAlreadyBoughtGem);

            long claimedTime = StartPlayDate.ToBinary();
            writer.Write(claimedTime);

            writer.Write(MiniJSON.Json.Serialize(SpecialOfferBought));
            writer.Write(VisitedArena);

            // The count is written as an int and each sector as a single byte, matching the reads
            // in RestoreData.
            writer.Write(mUnlockedSectors.Count);
            for(int i = 0; i < mUnlockedSectors.Count; ++i)
            {
                writer.Write(mUnlockedSectors[i]);
            }

            Debug.Log(string.Format("Save current beacon: {0} {1} {2} {3}", CurrentBeacon.x, CurrentBeacon.y, CurrentBeacon.key, CurrentBeacon.index));
        }

        public void ArenaFirstVisit()
        {
            VisitedArena = true;
        }
        /// <summary>
        /// Returns false and changes nothing for a key outside 0 to length minus 1;
        /// IsBeaconShopKeyUnlock reports such keys as locked.
        /// </summary>
        public bool UnlockBeaconShopKey(int key)
        {
            if (key < 0 || key >= BeaconShopUnlockKeys.Length) return false;
            BeaconShopUnlockKeys[key] = true;
            return true;
        }

        public bool ResetUnlockBeaconShopKey(int key)
        {
            if (key < 0 || key >= BeaconShopUnlockKeys.Length) return false;
            BeaconShopUnlockKeys[key] = false;
            return true;
        }

        public bool IsBeaconShopKeyUnlock(int key)
        {
            if (key < 0 || key >= BeaconShopUnlockKeys.Length) return false;
            return BeaconShopUnlockKeys[key];
        }

        /// <summary>
        /// Progress only rises: with OverallProgress at 3.0, a call with 2.0 changes nothing and a
        /// call with 4.5 sets it to 4.5.
        /// </summary>
        public void SetOverallProgress(float progress)
        {
            if (OverallProgress < progress) OverallProgress = progress;
        }

        /// <summary>
        /// No balance check is made, so Gem drops below zero when amount exceeds it; the backup
        /// manager is told of the spend only when its instance exists.
        /// </summary>
        public void PayGem(int amount)
        {
            Gem -= amount;
            if( GemBackupManager.Instance != null)
            {
                GemBackupManager.Instance.MinusUnFulfilledGem(amount);
            }
        }

        /// <summary>
        /// Adds the gems and reports the gain to UserStatRecorder, to the backup manager when
        /// present, and to GoogleAnalyticManager.
        /// </summary>
        public void EarnGem(int amount)
        {
            Gem += amount;
            UserStatRecorder.Instance.ReportGemGained(amount);

            if( GemBackupManager.Instance != null)
            {
                GemBackupManager.Instance.AddUnFulfilledGem(amount);
            }

            GoogleAnalyticManager.current.TrackGemEarn(amount);
        }

        public void PayGold(int amount)
        {
            Gold -= amount;

            UserStatRecorder.Instance.ReportPlayerSpendGold(amount);
        }

        /// <summary>
        /// Besides adding gold, reports the amount to the AdventureBookManager daily task, to
        /// UserStatRecorder and to GoogleAnalyticManager.
        /// </summary>
        public void EarnGold(int amount)
        {
            Gold += amount;

            BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.DailyTask_ReportPlayerEarnGold(amount);

            UserStatRecorder.Instance.ReportPlayerGainGold(amount);
            GoogleAnalyticManager.current.TrackGemEarn(amount);
        }

        public void IncreaseNumberOfEventEncounter()
        {
            mNumberOfEventEncounter += 1;
        }

        public void IncreaseNumberOfEnemiesDefeated()
        {
            mNumberOfEnemiesDefeated += 1;
        }

        public void IncreaseNumberOfTotalJump()
        {
            mNumberOfTotalJump += 1;
        }

        /// <summary>
        /// ORs the mask in, so setting a flag twice is harmless; e.g. flags 0 with mask 1 &lt;&lt;
        /// 3 become 8, and UnsetGeneralFlag with the same mask returns them to 0.
        /// </summary>
        public void SetGeneralFlag(ulong flag)
        {
            mGeneralFlags |= flag;
        }

        public void UnsetGeneralFlag(ulong flag)
        {
            mGeneralFlags &= ~flag;
        }

        /// <summary>
        /// True if any bit of the mask is set, so a mask of several bits reports true when just one
        /// of them is on.
        /// </summary>
        public bool IsGeneralFlagSet(ulong flag)
        {
            return (mGeneralFlags & flag) != 0;
        }

        /// <summary>
        /// Marks the player as a buyer and tags them premium in analytics; only Reset turns the
        /// flag back to false.
        /// </summary>
        public void PlayerAlreadyBoughtGem()
        {
            mHasAlreadyBoughtGem = true;
            GoogleAnalyticManager.current.SetPlayerDimensionToPremium();
            Debug.Log("Player bought gems for the first time. Set HasAlreadyBoughtGem flag to True.");
        }

        /// <summary>
        /// Linear scan; the argument is cast to byte before comparing, so 256 becomes 0 and matches
        /// an unlocked sector 0.
        /// </summary>
        public bool IsSectorUnlocked(int sector)
        {
            for(int i = 0; i < mUnlockedSectors.Count; ++i)
            {
                if(mUnlockedSectors[i] == (byte)sector)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts 0 through 254, throwing InvalidDataException otherwise, and adds a sector only
        /// if it is not already listed, so repeated unlocks keep one entry.
        /// </summary>
        public void UnlockSector(int sector)
        {
            if(sector < 0 || sector >= 255)
            {
                throw new System.IO.InvalidDataException("sector must in range [0, 255]");
            }

            if(!IsSectorUnlocked(sector))
            {
                mUnlockedSectors.Add((byte)sector);
            }
        }
    }
}
