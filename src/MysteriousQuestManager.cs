using UnityEngine;
using BellaRo.Entity.Online;
using System;
using System.IO;

/// <summary>
/// Singleton that refreshes mysterious-ship quests once per local day and persists the next refresh
/// time.
/// </summary>
public class MysteriousQuestManager
{
	private static MysteriousQuestManager mInstance = null;

	private DateTime mTimeUntilNextFetch;
	private TimeSpan mTimeSpanUntilNextFetch;
	private int mNumberOfCachedRemoteTeam;
	private bool shouldRespawn = false;

	private MysteriousQuestManager()
	{
		// Starts at the current time so the first Update after the progress gate passes sees no
		// time left and respawns.
		mTimeUntilNextFetch = DateTime.Now;
	}

	public static MysteriousQuestManager Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new MysteriousQuestManager();
			}

			return mInstance;
		}
	}

	private void SpawnMysteriousQuests()
	{
		Debug.Log("[MysteriousQuestManager] SpawnMysteriousQuests");

		// Next refresh is local midnight tomorrow, not 24 hours from now; a spawn at 23:59 lasts
		// one minute.
		mTimeUntilNextFetch = DateTime.Now.Date.AddDays(1);

		// Spawn All Mysterious Quest based on bot and also from remote quest.
		BellaRo.MissionManager.Current.RemoveAllMysteriousShipQuest();

		// spawn base on bot
		for (int i = 0; i < 3; i++)
		{
			// Clears existing mysterious quests first, so every refresh replaces the whole set
			// with three bot-based quests.
			SpawnMysteriousQuestFromBot();
			Debug.LogFormat("[MysteriousQuestManager::SpawnMysteriousQuest] spawn bot: {0}", i);
		}

		// spawn based on remote user
		if (CacheRemoteTeamStorage.Instance.GetNumberOfAvailableRemoteTeams() > 0)
		{
			// With an upper bound of 0 this loop body never runs, so no remote-team quests are
			// spawned.
			for (int i = 0; i < 0; i++)
			{
				SpawnMysteriousQuestFromRemote(i);
				Debug.LogFormat("[MysteriousQuestManager::SpawnMysteriousQuest] spawn remote team: {0}", i);
			}
		}

		Debug.Log("[MysteriousQuestManager] Next Spawn time will be in " + mTimeUntilNextFetch);
	}

	private void SpawnMysteriousQuestFromRemote(int remoteIndex)
	{
		Debug.Log("[MysteriousQuestManager] Spawn 1 Mysterious Quest From Remote user");

		// From RemotePlayer index filter by index
		if (BellaRo.MissionManager.Current.AddMysteriousShipQuestByRandom(1440, false, remoteIndex) == null)
		{
			Debug.Log("[MysteriousQuestManager] Can't spawn mysterious ship quest by random.");
			return;
		}
	}

	private void SpawnMysteriousQuestFromBot()
	{
		Debug.Log("[MysteriousQuestManager] Spawn 1 Mysterious Quest from bot");

		// From LocalTable index filter by faction
		if (BellaRo.MissionManager.Current.AddMysteriousShipQuestByRandom(1440, true, 0) == null)
		{
			Debug.Log("[MysteriousQuestManager] Can't spawn mysterious ship quest by random.");
			return;
		}
	}

	/// <summary>
	/// Per-frame check; respawns when no mysterious quest is active, when the refresh time has
	/// passed, or when it lies more than 1.5 days ahead.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (Game.Current != null && GalaxyController.Current != null)
		{
			// Check overall progress is past sector 5
			if (Game.Current.CurrentPlayerProfile.OverallProgress <= 5.25f)
			{
				// Nothing spawns until overall progress exceeds 5.25; at exactly 5.25 this still
				// returns.
				return;
			}

			shouldRespawn = false;

			int numActiveQuest = BellaRo.MissionManager.Current.GetTotalMysteriousShipActive();
			if (numActiveQuest <= 0)
			{
				Debug.Log("[MysteriousQuestManager] There no Active Mysterious Quest, so dicide to spawn");
				shouldRespawn = true;
			}
			else
			{
				mTimeSpanUntilNextFetch = GetTimeLeft();

				// or has no time until next fetch. must respawn
				if (mTimeSpanUntilNextFetch.TotalSeconds <= 0)
				{
					shouldRespawn = true;
				}
				else if (mTimeSpanUntilNextFetch.TotalDays > 1.5)
				{
					// A refresh time beyond 1.5 days can only come from a clock change or a bad
					// save, since a spawn sets at most one day ahead.
					Debug.Log("[MysteriousQuestManager] Something wrong in Time settings of Distress Mission");
					shouldRespawn = true;
				}
			}

			if (shouldRespawn)
			{
				// reload galaxy and remote user ship
				StarMapController.Instance.ReloadGalaxy(Game.Current.CurrentPlayerProfile.Sector, Game.Current.CurrentPlayerProfile.Galaxy);

				// and spawn Mysterious and Distress Quest
				SpawnMysteriousQuests();

				// Sync Beacon in bookmart and update label
				if (Battle.Current.Mode == Battle.SceneMode.StarMap)
				{
					// Beacon bookmarks and labels are synced only while the star map is shown.
					GalaxyController.Current.SyncNavigatorWithBeaconBookmarks();

					StarMapUI.Current.SyncNavigatorControllerLabels();
				}
			}
		}
	}

	/// <summary>
	/// Time until the next refresh, clamped to zero once passed.
	/// </summary>
	private TimeSpan GetTimeLeft()
	{
		TimeSpan left = mTimeUntilNextFetch.Subtract(DateTime.Now);

		if (left.TotalMilliseconds < 0)
		{
			left = new TimeSpan(0, 0, 0);
		}

		return left;
	}

	/// <summary>
	/// File layout: Int32 version, then Int64 refresh time from DateTime.ToBinary. Load reads the
	/// same order.
	/// </summary>
	public void Save()
	{
		string fileName = BellaRo.FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);
		fileName = Path.Combine(fileName, "MysteriousManager.dat");

		using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create)))
		{
			// 4 bytes : Version
			int version = 74;
			writer.Write(version);

			// time left
			long timeInBinary = mTimeUntilNextFetch.ToBinary();
			writer.Write(timeInBinary);
		}
	}

	/// <summary>
	/// A missing file leaves the refresh time at construction time, so the next Update respawns.
	/// </summary>
	public void Load()
	{
		// If there is no file to load, 
		// it will not change default value in Initialize function but stay as default value.
		string fileName = string.Empty;
		fileName = BellaRo.FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);
		fileName = Path.Combine(fileName, "MysteriousManager.dat");
		if (File.Exists(fileName))
		{
			using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
			{
				// Version
				int version = reader.ReadInt32();

				// The version is read but not checked; any file is read as version plus one Int64.
				long tempTime = reader.ReadInt64();
				mTimeUntilNextFetch = DateTime.FromBinary(tempTime);
			}
		}
	}

}
