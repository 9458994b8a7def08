/*
 * Lays out the game's folders under Unity's persistent data path: a StarCat root holding GameData,
 * a per-username UserData folder and a __temp__ folder, and prepares them. CheckAndInitialData
 * runs once per process. It extracts the bundled InitialData zip into GameData when no installed
 * hangar meta file is present, and wipes and re-extracts GameData when the recorded data version
 * is missing or below 12. A player's folder is then seeded by copying GameData's HangarData into
 * it. Zip helpers pack a user's folder into one archive or unpack an archive, and recursive
 * helpers list and copy directory trees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using BellaRo.Entity.Online;

namespace BellaRo
{
    public class FileManager 
    {
        /// <summary>
        /// Fixed file names used inside the data folders. The two format strings take one argument
        /// through string.Format, so sector 3 gives RandomShipTable_Sector3.dat and tier 2 gives
        /// ModuleItemsTier2.dat.
        /// </summary>
        public const string CREW_DATA_DB_FILE_NAME              = "CrewData.dat";
        public const string RANDOMSHIPTABLE_SAVE_FILENAME_FORMAT  = "RandomShipTable_Sector{0}.dat";
        public const string MODULE_ITEM_TIER_DB_FILENAME_FORMAT = "ModuleItemsTier{0}.dat";
        /// <summary>
        /// Its first line must hold the installed data version as a plain integer, which
        /// CheckAndInitialData compares with 12.
        /// </summary>
        public const string GAME_DATA_INFO_META_FILENAME        = "game_data_info.meta";

        /// <summary>
        /// Process-wide guard for CheckAndInitialData. It is set only after a run completes, so a
        /// run that throws is tried again on the next call.
        /// </summary>
        private static bool mHasInitialAllData = false;

        /// <summary>
        /// Makes sure GameData exists and is current before other code reads from it; later calls
        /// in the same process return at once.
        /// </summary>
        public static void CheckAndInitialData()
        {
            if (mHasInitialAllData)
            {
                return;
            }

            string currentGameDataFolder = FileManager.GetGameDataFolder();
            // The hangar meta file is taken as proof of an earlier extraction. Without it,
            // everything is extracted fresh and no version check is made.
            string installedHangarMetaFile = Path.Combine(Path.Combine(currentGameDataFolder, "HangarData"), "Hanger.meta");
            if (!File.Exists(installedHangarMetaFile))
            {
                Debug.Log("Save data folder not found. Initial all new data.");
                InitialGameDataFromZipFile();
            }
            else
            { 
                Debug.Log("Save data found. Check wheter data is up-to-date or not.");
                bool needToUpdateData = false;
                string gameDataMetaFile = Path.Combine(currentGameDataFolder, GAME_DATA_INFO_META_FILENAME);
                if (File.Exists(gameDataMetaFile))
                {
                    using (FileStream fileStream = File.Open(gameDataMetaFile, FileMode.Open)) {
                        var streamreader = new StreamReader(fileStream);
                        string firstLine = streamreader.ReadLine();
                        // int.Parse throws on an empty file or a non-numeric first line, and that
                        // exception leaves mHasInitialAllData false. Example: a first line of 9
                        // gives 9 < 12, so the data is rebuilt; 12 or higher keeps it.
                        int installVersion = int.Parse(firstLine);
                        streamreader.Close();

                        Debug.Log(string.Format("Installed save data version: {0} => Current Saved data version: {1}", installVersion, 12));
                        if (installVersion < 12)
                        {
                            needToUpdateData = true;
                        }
                    }
                }
                else
                {
                    // A hangar with no version file next to it counts as outdated.
                    needToUpdateData = true;
                }

                if (needToUpdateData)
                {
                    Debug.Log("Data is outdate. Begin update Data");

                    // Delete Old GameData dierctory
                    var folder = new DirectoryInfo(FileManager.GetGameDataFolder());
                    // Deletes only StarCat/GameData, recursively; the sibling UserData folder with
                    // each player's files is left in place.
                    folder.Delete(true);
                    Debug.Log("Deleted Old GameData folder");

                    // Update
                    InitialGameDataFromZipFile();

                    Debug.Log("Finish update Data");
                }
            }

            
            mHasInitialAllData = true;
        }

        /// <summary>
        /// Every game path hangs off Application.persistentDataPath plus StarCat, so GameData sits
        /// at persistentDataPath/StarCat/GameData.
        /// </summary>
        public static string GetGameRootFolder()
        {
            string rootFolderPath = string.Empty;

            rootFolderPath = Application.persistentDataPath;
            rootFolderPath = Path.Combine(rootFolderPath, "StarCat");

            return rootFolderPath;
        }

        public static string GetGameDataFolder()
        {
            var parentFolder = GetGameRootFolder();
            var dataFolder = Path.Combine(parentFolder, "GameData");

            return dataFolder;
        }

        public static string GetGameDataModuleItemDBFolder()
        {
            return Path.Combine(GetGameDataFolder(), "ModuleItemsDB");
        }

        public static string GetGameDataShipDataFolder()
        {
            return Path.Combine(GetGameDataFolder(), "ShipData");
        }

        public static string GetGameDataShipStoreDataFolder()
        {
            return Path.Combine(GetGameDataFolder(), "ShipStoreData");
        }

        /// <summary>
        /// Same HangarData path that CheckAndInitialData probes and
        /// CreateBlankUserDataForRemoteUserIfNotExist copies from.
        /// </summary>
        public static string GetGameDataHangarFolder()
        {
            return Path.Combine(GetGameDataFolder(), "HangarData");
        }


        public static bool IsUserDataFolderAlreadyExist(RemoteUser user)
        {
            string userDataPath = GetUserDataFolder(user);
            return Directory.Exists(userDataPath);
        }

        /// <summary>
        /// Each player gets StarCat/UserData/Username, so two users with the same Username share
        /// one folder; user must not be null.
        /// </summary>
        public static string GetUserDataFolder(RemoteUser user)
        {
            var parentFolder = GetGameRootFolder();

            var userDataFolder = Path.Combine(parentFolder, "UserData");
            userDataFolder = Path.Combine(userDataFolder, user.Username);

            return userDataFolder;
        }

        public static string GetUserDataIAPFolder(RemoteUser user)
        {
            string userDataFolder = GetUserDataFolder(user);

            userDataFolder = Path.Combine(userDataFolder, "IAP");
            
            return userDataFolder;
        }

        public static string GetUserDataHagarDataFolder(RemoteUser user)
        {
            string userDataFolder = GetUserDataFolder(user);

            userDataFolder = Path.Combine(userDataFolder, "HangarData");

            return userDataFolder;
        }

        /// <summary>
        /// The folder is created only when asked. Callers that write into it, such as
        /// InitialGameDataFromZipFile, pass true.
        /// </summary>
        public static string GetGameTempFolder(bool createDirectoryIfNotExist = false)
        {
            string tempFolder = Path.Combine(GetGameRootFolder(), "__temp__");
            if (createDirectoryIfNotExist && (!Directory.Exists(tempFolder)))
                Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        public static string GetFullPathFileNameForRandomShipTable(int sector)
        {
            return Path.Combine(GetGameDataFolder(), string.Format(RANDOMSHIPTABLE_SAVE_FILENAME_FORMAT, sector));
        }

        /// <summary>
        /// Loads the zip shipped as the Resources text asset InitialData/InitialData and writes its
        /// raw bytes to __temp__/initialDataFile.zip, where FileMode.Create replaces any older
        /// copy. It then unzips that file into GameData. GameData is created first because the
        /// caller may just have deleted it.
        /// </summary>
        private static void InitialGameDataFromZipFile()
        {
            var rootFolder = GetGameDataFolder();
            if (!Directory.Exists(rootFolder))
            {
                Directory.CreateDirectory(rootFolder);
            }

            Debug.Log("Initial all data from zip file");
            TextAsset initialData = Resources.Load("InitialData/InitialData", typeof(TextAsset)) as TextAsset;
            var tempInitialFilePath = Path.Combine(GetGameTempFolder(true), "initialDataFile.zip");
            using (var writer = new BinaryWriter(File.Open(tempInitialFilePath, FileMode.Create)))
            {
                var length = initialData.bytes.Length;
                writer.Write(initialData.bytes, 0, length);
            }
            // DecomporessZipFile works from a file path, so the archive is unpacked from the temp
            // copy rather than from memory.
            DecomporessZipFile(tempInitialFilePath, rootFolder);
        }

        /// <summary>
        /// Creates the user's folder and, if the user has no HangarData yet, seeds it with a full
        /// copy of GameData/HangarData. CheckAndInitialData must have run first so the source
        /// exists; otherwise the copy throws. An existing user hangar is never overwritten.
        /// </summary>
        public static void CreateBlankUserDataForRemoteUserIfNotExist(RemoteUser user)
        {
            string userDataPath = GetUserDataFolder(user);
            if (!Directory.Exists(userDataPath))
            {
                Directory.CreateDirectory(userDataPath);
            }

            var userDataHangarPath = GetUserDataHagarDataFolder(user);
            var gameDataHangarPath = Path.Combine(GetGameDataFolder(), "HangarData");
            if (!Directory.Exists(userDataHangarPath))
            {
                DirectoryCopy(gameDataHangarPath, userDataHangarPath, true);
            }
        }

        /// <summary>
        /// Deletes the current remote user's whole folder recursively, then re-extracts the bundled
        /// zip into GameData over the files already there. The user folder is not recreated here;
        /// CreateBlankUserDataForRemoteUserIfNotExist does that when it is called.
        /// </summary>
        public static void ResetAllProgress() { 
            // Get current user data folder
            string dir = GetUserDataFolder(Game.Current.CurrentRemoteUser);
            
            // Delete User_data folder
            var folder = new DirectoryInfo(dir);
            folder.Delete(true);
            
            // Recreate game data
            InitialGameDataFromZipFile();
        }
        
        /// <summary>
        /// Writes every file under srcDirectory into zipStream, the files of each folder before its
        /// subfolders, recursing depth-first. folderOffset is the count of leading characters cut
        /// from each full path to form the entry name. For example, an offset of 20 turns
        /// /a/StarCat/UserData/bob/HangarData/Hanger.meta into bob/HangarData/Hanger.meta.
        /// </summary>
        private static void _CompressDirectory(string srcDirectory, ZipOutputStream zipStream,int folderOffset)
        {
            string[] allfiles = Directory.GetFiles(srcDirectory);
            foreach (string fileName in allfiles)
            {
                Debug.Log(string.Format("Zip file - {0}",fileName));
                FileInfo fi = new FileInfo(fileName);
                
                string entryName = fileName.Substring(folderOffset); // Makes the name in zip based on the folder
                entryName = ZipEntry.CleanName(entryName);// Removes drive from name and fixes slash direction
                ZipEntry newEntry = new ZipEntry(entryName);
                newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity

                // Setting Size before PutNextEntry lets the entry header record the file length up
                // front.
                newEntry.Size = fi.Length;
                zipStream.PutNextEntry(newEntry);

                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(fileName))
                {
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                // Each entry is closed before the next PutNextEntry starts another.
                zipStream.CloseEntry();
            }
            string[] allfolders = Directory.GetDirectories(srcDirectory);
            foreach (string allfolder in allfolders)
            {
                _CompressDirectory(allfolder, zipStream, folderOffset);
            }
        }

        /// <summary>
        /// Lists every file below srcDirectory and hands all the paths to ZipUtil.Zip in one call.
        /// True is returned whenever Zip returns without throwing, so any failure arrives as an
        /// exception.
        /// </summary>
        public static bool CompressDirectory(string srcDirectory, string outputZipFilePath)
        {
            List<String> allFiles = new List<string>(10);
            GetAllFilesNameInDirectory(srcDirectory, allFiles);

            String[] allFilesArray = allFiles.ToArray();
            ZipUtil.Zip(outputZipFilePath, allFilesArray);
            return true;
        }

        /// <summary>
        /// Returns true once ZipUtil.Unzip returns; any failure surfaces as an exception from that
        /// call.
        /// </summary>
        public static bool DecomporessZipFile(string srcZipFilePath, string targetDirectory)
        {
            ZipUtil.Unzip(srcZipFilePath, targetDirectory);
            Debug.Log("unzip success!");
            return true;
        }

        /// <summary>
        /// Packs the whole StarCat/UserData/Username tree into targetFilePath.
        /// </summary>
        public static bool CompressUserDataFolderForRemoteUser(RemoteUser user, string targetFilePath)
        {
            string userFolder = GetUserDataFolder(user);
            return CompressDirectory(userFolder, targetFilePath);

        }

        /// <summary>
        /// Appends and never clears: the caller's list grows by the files of directory, then by the
        /// files of each subfolder in turn, depth-first.
        /// </summary>
        public static void GetAllFilesNameInDirectory(string directory, List<string> allFileNames)
        {
            var files = Directory.GetFiles(directory);
            foreach (var file in files)
            {
                allFileNames.Add(Path.Combine(directory, file));
            }

            var folders = Directory.GetDirectories(directory);
            foreach (var folder in folders)
            {
                GetAllFilesNameInDirectory(folder, allFileNames);
            }
        }

        /// <summary>
        /// Recursive copy of sourceDirName into destDirName, creating destination folders as
        /// needed. A file that already exists at the destination makes CopyTo throw, because
        /// overwrite is false. With copySubDirs false, only the top-level files are copied.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);

            }

            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
