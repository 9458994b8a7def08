/*
 * Keeps an in-memory index of opponent team files on disk and loads those teams on demand. Two
 * folders are scanned: cached remote teams as .dat files under the game root folder and bot teams
 * as .team files under the game data folder, each indexed by file name without extension with its
 * name and last write time. The lazy singleton builds both indexes once in its constructor, and
 * SaveRemoteTeam writes only to disk, so a newly saved team enters the index only after
 * RebuildCachedMetaData runs. Random and indexed lookups draw usernames from these indexes, while
 * LoadRemoteTeam reads a cached file and falls back to bot files.
 */
using BellaRo.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BellaRo.Entity.Online
{
	public class CacheRemoteTeamStorage
	{
		/// <summary>
		/// One index entry per team file; the rebuild methods fill Name and UpdatedOn but never
		/// DisplayName.
		/// </summary>
		public struct CachedTeamMetaData
		{
			public string Name;

			public string DisplayName;

			public DateTime UpdatedOn;
		}

		private const string PARSE_CLOUD_FUNCTION_GET_RANDOM_REMOTE_USERNAME = "getRandomRemoteUsernames";

		private static CacheRemoteTeamStorage mInstance;

		private Dictionary<string, CachedTeamMetaData> mCachedTeamMetaDataDict;

		private Dictionary<string, CachedTeamMetaData> mBotTeamMetaDataDict;

		private DateTime mServerTime;

		private bool mIsTodayUpdated;

		private CacheRemoteTeamStorage()
		{
			mCachedTeamMetaDataDict = new Dictionary<string, CachedTeamMetaData>();
			mBotTeamMetaDataDict = new Dictionary<string, CachedTeamMetaData>();
			RebuildCachedMetaData();
			RebuildBotMetaData();
		}

		public static CacheRemoteTeamStorage Instance {
			get {
				if (mInstance == null) {
					mInstance = new CacheRemoteTeamStorage();
				}
				return mInstance;
			}
		}

		public string GetCachedRemoteTeamStorageDirectoryPath()
		{
			return Path.Combine(FileManager.GetGameRootFolder(), "CachedRemoteTeams");
		}

		public string GetCachedRemoteTeamFilePath(string username)
		{
			return Path.Combine(GetCachedRemoteTeamStorageDirectoryPath(), $"{username}.dat");
		}

		public string GetBotTeamStorageDirectoryPath()
		{
			return Path.Combine(FileManager.GetGameDataFolder(), "CachedBotTeams");
		}

		public string GetBotTeamFilePath(string username)
		{
			return Path.Combine(GetBotTeamStorageDirectoryPath(), $"{username}.team");
		}

		public int GetBotTeamAvailable()
		{
			return mBotTeamMetaDataDict.Count;
		}

		public int GetNumberOfAvailableRemoteTeams()
		{
			return mCachedTeamMetaDataDict.Count;
		}

		public DateTime ServerTime {
			get {
				return mServerTime;
			}
		}

		public bool IsTodayUpdated {
			get {
				return mIsTodayUpdated;
			}
		}

		/// <summary>
		/// Clears and refills the cached index from disk; a missing folder leaves it empty. Only
		/// the leading int and the name string of each file are read, matching the layout
		/// SaveRemoteTeam writes.
		/// </summary>
		public void RebuildCachedMetaData()
		{
			if (this.mCachedTeamMetaDataDict == null) {
				this.mCachedTeamMetaDataDict = new Dictionary<string, CachedTeamMetaData>();
			}
			this.mCachedTeamMetaDataDict.Clear();
			string dirPath = this.GetCachedRemoteTeamStorageDirectoryPath();
			if (!Directory.Exists(dirPath)) {
				UnityEngine.Debug.LogWarning("Cannot Rebuild Cache Remote User Data. Due to Directory is not exist.");
				return;
			}
			string[] files = Directory.GetFiles(dirPath);
			for (int i = 0; i < files.Length; i++) {
				string username = Path.GetFileNameWithoutExtension(files[i]);
				CachedTeamMetaData data;
				data = new CachedTeamMetaData();
				data.UpdatedOn = File.GetLastWriteTime(files[i]);
				using (BinaryReader br = new BinaryReader(File.Open(files[i], FileMode.Open))) {
					// The int header is read only to step past it to the name.
					int val = br.ReadInt32();
					data.Name = br.ReadString();
				}
				mCachedTeamMetaDataDict.Add(username, data);
			}
		}

		/// <summary>
		/// Same scan as RebuildCachedMetaData, over the bot folder and its own index.
		/// </summary>
		public void RebuildBotMetaData()
		{
			if (this.mBotTeamMetaDataDict == null) {
				this.mBotTeamMetaDataDict = new Dictionary<string, CachedTeamMetaData>();
			}
			this.mBotTeamMetaDataDict.Clear();
			string dirPath = this.GetBotTeamStorageDirectoryPath();
			if (!Directory.Exists(dirPath)) {
				UnityEngine.Debug.LogWarning("Cannot Rebuild Bot Data. Due to Directory is not exist.");
				return;
			}
			string[] files = Directory.GetFiles(dirPath);
			for (int i = 0; i < files.Length; i++) {
				string username = Path.GetFileNameWithoutExtension(files[i]);
				CachedTeamMetaData data;
				data = new CachedTeamMetaData();
				data.UpdatedOn = File.GetLastWriteTime(files[i]);
				using (BinaryReader br = new BinaryReader(File.Open(files[i], FileMode.Open))) {
					int val = br.ReadInt32();
					data.Name = br.ReadString();
				}
				mBotTeamMetaDataDict.Add(username, data);
			}
		}

		/// <summary>
		/// Clamps amount to the index size. Asking for all or more returns every key in dictionary
		/// order without shuffling; asking for fewer shuffles a copy of the keys and takes the
		/// first amount, so 3 of 10 gives 3 distinct random names.
		/// </summary>
		public string[] GetRandomTeamUsernames(int amount)
		{
			if (amount > this.mCachedTeamMetaDataDict.Count) {
				amount = this.mCachedTeamMetaDataDict.Count;
			}
			string[] result = new string[amount];
			if (amount == this.mCachedTeamMetaDataDict.Count) {
				this.mCachedTeamMetaDataDict.Keys.CopyTo(result, 0);
			}
			else {
				string[] temp = new string[this.mCachedTeamMetaDataDict.Count];
				this.mCachedTeamMetaDataDict.Keys.CopyTo(temp, 0);
				List<string> tempList = new List<string>(temp);
				BellaRo.Utilities.Utility.ShuffleList<string>(tempList);
				for (int i = 0; i < amount; i++) {
					result[i] = tempList[i];
				}
			}
			return result;
		}

		public string GetDisplayName(string username)
		{
			RemoteTeam team = LoadRemoteTeam(username);
			return team != null ? team.Name : Settings.DEFAULT_CACHE_REMOTE_TEAM_NAME_IF_NAME_IS_EMPTY;
		}

		/// <summary>
		/// Copies the keys on each call, so index i follows the dictionary's enumeration order; an
		/// index at or past the count returns null.
		/// </summary>
		public string GetRemoteUserAt(int index)
		{
			if (index >= this.mCachedTeamMetaDataDict.Count) {
				return null;
			}
			string[] result = new string[this.mCachedTeamMetaDataDict.Count];
			this.mCachedTeamMetaDataDict.Keys.CopyTo(result, 0);
			return result[index];
		}

		/// <summary>
		/// Same selection rule as GetRandomTeamUsernames, applied to bot teams.
		/// </summary>
		public string[] GetRandomBotTeamUsernames(int amount)
		{
			if (amount > this.mBotTeamMetaDataDict.Count) {
				amount = this.mBotTeamMetaDataDict.Count;
			}
			string[] result = new string[amount];
			if (amount == this.mBotTeamMetaDataDict.Count) {
				this.mBotTeamMetaDataDict.Keys.CopyTo(result, 0);
			}
			else {
				string[] temp = new string[this.mBotTeamMetaDataDict.Count];
				this.mBotTeamMetaDataDict.Keys.CopyTo(temp, 0);
				List<string> tempList = new List<string>(temp);
				BellaRo.Utilities.Utility.ShuffleList<string>(tempList);
				for (int i = 0; i < amount; i++) {
					result[i] = tempList[i];
				}
			}
			return result;
		}

		public string GetBotAt(int index)
		{
			UnityEngine.Debug.Log("GetBotAt " + index);
			if (index >= this.mBotTeamMetaDataDict.Count) {
				UnityEngine.Debug.Log("Index >= Count");
				return null;
			}
			string[] result = new string[this.mBotTeamMetaDataDict.Count];
			this.mBotTeamMetaDataDict.Keys.CopyTo(result, 0);
			return result[index];
		}

		/// <summary>
		/// Overwrites the file for remoteTeam.Username with an int header, the team name or the
		/// default name when it is empty, the RawData length, and RawData only when it is not
		/// empty.
		/// </summary>
		public void SaveRemoteTeam(RemoteTeam remoteTeam)
		{
			string dirPath = GetCachedRemoteTeamStorageDirectoryPath();
			if (!Directory.Exists(dirPath)) {
				Directory.CreateDirectory(dirPath);
			}
			string filePath = GetCachedRemoteTeamFilePath(remoteTeam.Username);
			using (BinaryWriter bw = new BinaryWriter(File.Open(filePath, FileMode.Create))) {
				string crewName = Settings.DEFAULT_CACHE_REMOTE_TEAM_NAME_IF_NAME_IS_EMPTY;
				if (!string.IsNullOrEmpty(remoteTeam.Name)) {
					crewName = remoteTeam.Name;
				}
				bw.Write(74);
				bw.Write(crewName);
				bw.Write(remoteTeam.RawData.Length);
				if (remoteTeam.RawData.Length > 0) {
					bw.Write(remoteTeam.RawData);
				}
			}
		}

		/// <summary>
		/// Tries the cached file first, then a bot file with the same name, then the first bot in
		/// index order; the two bot paths go through LoadBotTeam, which returns null when its file
		/// is missing.
		/// </summary>
		public RemoteTeam LoadRemoteTeam(string username)
		{
			string filePath = GetCachedRemoteTeamFilePath(username);
			Debug.Log(filePath);
			if (!File.Exists(filePath)) {
				filePath = GetBotTeamFilePath(username);
				if (!File.Exists(filePath)) {
					var bot = GetBotAt(0);
					Debug.LogError(string.Format("Cannot find team file for {0} fallback to bot: {1}", username, bot));
					username = bot;
				}
				return LoadBotTeam(username);
			}
			RemoteTeam result = new RemoteTeam();
			result.Username = username;
			using(BinaryReader br = new BinaryReader(File.Open(filePath, FileMode.Open))) {
				int crc = br.ReadInt32(); 
				result.Name = br.ReadString();
				// The stored length only decides whether a string follows; BinaryWriter already
				// gave that string its own length prefix.
				int rawDataLength = br.ReadInt32();
				if (rawDataLength > 0) {
					result.RawData = br.ReadString();
				} else {
					result.RawData = string.Empty;
				}
			}
			UnityEngine.Debug.Log(result.Name);
			return result;
		}

		[Obsolete("Not support since version 1.6.0")]
		public IEnumerator DownloadRandomRemoteUserFromServer(int amount, string username)
		{
			Debug.LogWarning(Settings.OBSOLETE_FEATURE_SINCE_V_1_6);
			PreparationUI.Current.AddProgress(10);
			yield break;
		}

		/// <summary>
		/// Reads the whole bot file as RawData and picks a random crew name on every load, so two
		/// loads of one bot can differ in Name.
		/// </summary>
		public RemoteTeam LoadBotTeam(string username)
		{
			string filePath = GetBotTeamFilePath(username);
			if (!File.Exists(filePath)) {
				Debug.LogError(string.Format("Cannot find bot team file for {0} \n {1}", username, filePath));
				return null;
			}
			RemoteTeam result = new RemoteTeam();
			result.Username = username;
			using(BinaryReader br = new BinaryReader(File.Open(filePath, FileMode.Open))) {
				result.Name = BellaRo.Utilities.Utility.GetRandomCrewNameFromAllAvailable();
				result.RawData = BellaRo.Utilities.Utility.ConvertByteArrayToStringWithoutEncoding(br.ReadBytes((int)br.BaseStream.Length));
			}
			return result;
		}

		public void PrintAllCacheMetaData()
		{
			string content = string.Empty;
			foreach (var item in this.mCachedTeamMetaDataDict) {
				content += item.Key + " - " + item.Value.Name + " - " + item.Value.UpdatedOn.ToString() + "\n";
			}
			Debug.Log("All cache remote team: \n" + content);
		}

		/// <summary>
		/// Checks only the in-memory index, not the disk.
		/// </summary>
		public bool IsContainTeamInCache(string username)
		{
			return mCachedTeamMetaDataDict.ContainsKey(username);
		}
	}
}
