/*
 * Keeps a queue of timed maintenance jobs, one per team, and finishes each job whose time has run
 * out by repairing and refilling that team's saved data. CreateNewTeamMaintenanceJob builds a job,
 * EnqueueMaintenanceJob adds it, and Update, called repeatedly, finishes expired jobs through
 * FinishAndDequeueJob and then saves. Load and Save persist the queue to a per-user binary file as
 * a version number, a job count and each job's own data. DoMigrationIfNeed rewrites files older
 * than version 45 so that every stored appointment lies in the past. The public
 * NumberOfJobsInQueues counter is what every loop uses as the queue length, so it must move in
 * step with mJobs.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BellaRo;
using BellaRo.Utilities;

namespace BellaRo
{
/// <summary>
/// Maintenance Manager.
/// This class responsible for managing maintenance queue
/// and schedule when team needs to be maintenance.
/// </summary>
public class MaintenanceManager
{
	#region Constants

    public const int MIGRATION_01_SAVE_VERSION = 0x02D; // save version: 45
	private const string MAINTENANCE_FILE_NAME = "Maintenance.dat";

	#endregion

	#region Static Variables

	private static MaintenanceManager mInstance;

	#endregion

	#region Public Variables

    /// <summary>
    /// Loops over mJobs use this counter as the queue length, not mJobs.Count, so every add or
    /// remove must also change it by one.
    /// </summary>
    public int NumberOfJobsInQueues;
	public bool IsPaused { get { return this.mIsPaused; } }

	#endregion

	#region Member Variables

    /// <summary>
    /// Queued jobs in the order they were added, with at most one job per team Guid because
    /// EnqueueMaintenanceJob rejects duplicates.
    /// </summary>
    private List<TeamMaintenanceJob> mJobs;
    /// <summary>
    /// Reused by each Update call to hold the expired jobs, so a new list is not built every time.
    /// </summary>
    private List<TeamMaintenanceJob> mCachedToBeRemovedJobs;

	private Team mTempTeam;

	private bool mIsPaused;

	#endregion

	#region Constructor

	/// <summary>
	/// Initializes a new instance of the <see cref="MaintenanceManager"/> class.
	/// </summary>
	private MaintenanceManager()
	{
		this.mJobs = new List<TeamMaintenanceJob>();
        this.mCachedToBeRemovedJobs = new List<TeamMaintenanceJob>(5);

		this.NumberOfJobsInQueues = 0;

		this.mTempTeam = new Team();
	}

	#endregion

    #region Properties

    /// <summary>
    /// Gets the current.
    /// </summary>
    /// <value>The current.</value>
    public static MaintenanceManager Current
    {
        // Lazily creates the single instance on first access; the constructor is private, so this
        // is the only way to get one.
        get 
        {
            if (mInstance == null)
            {
                mInstance = new MaintenanceManager();
            }

            return mInstance;
        }
    }

    #endregion

	#region Static Methods

	/// <summary>
	/// Calculates the maintenance missile time.
	/// </summary>
	/// <returns>The maintenance missile time.</returns>
	/// <param name="team">Team.</param>
	public static float CalculateMaintenanceMissileTime(Team team)
	{
		return 20f;
	}

	/// <summary>
	/// Calculates the maintenance hull time.
	/// </summary>
	/// <returns>The maintenance hull time.</returns>
	/// <param name="team">Team.</param>
	public static float CalculateMaintenanceHullTime(Team team)
	{
		return 20f;
	}

	#endregion

    #region Methods

    /// <summary>
    /// Gets the maintenance job by team unique identifier.
    /// </summary>
    /// <returns>The maintenance job by team unique identifier.</returns>
    /// <param name="teamGuid">Team unique identifier.</param>
    public TeamMaintenanceJob GetMaintenanceJobByTeamGuid(Guid teamGuid)
    {
        for (int i = 0; i < this.NumberOfJobsInQueues; i++)
        {
            if (this.mJobs[i].TeamGuid == teamGuid)
            {
                return this.mJobs[i];
            }
        }

        return null;
    }

    public bool IsTeamInMaintenance(Guid teamGuid)
    {
        var job = this.GetMaintenanceJobByTeamGuid(teamGuid);
        if (job == null)
        {
            return false;
        }

        // A job whose time has run out but that Update has not yet finished counts as not in
        // maintenance.
        return job.GetTimeLeft().TotalSeconds > 0;
    }

	/// <summary>
	/// Does the migration if need.
	/// </summary>
	/// <returns><c>true</c>, if migration if need was done, <c>false</c> otherwise.</returns>
	public bool DoMigrationIfNeed(bool verbose=false)
	{
		// Stays -1 when no file exists, which takes the up-to-date branch below because there is
		// nothing to migrate.
		int saveVersion = -1;
        string fullPath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), MAINTENANCE_FILE_NAME);
		

		if (System.IO.File.Exists(fullPath))
		{
			using (FileStream fileStream = System.IO.File.Open(fullPath, System.IO.FileMode.Open))
			using (BinaryReader reader = new BinaryReader(fileStream))
			{
				// Only the leading version int is read here; the jobs are read in a second pass
				// below, once migration is known to be needed.
				saveVersion = reader.ReadInt32();
			}
		}

		// For example, a stored version of 44 falls through to migration, while 45 or the 74 that
		// Save writes returns true at once.
		if (saveVersion < 0 || saveVersion >= MIGRATION_01_SAVE_VERSION)
		{
			if (verbose) Debug.Log("Maintenance Data scheme is up-to-date");
			return true;
		}
		else
		{
			if (verbose)  Debug.Log("Maintenance Data scheme is outdate.\nMigration process ... Start");
		}

		List<TeamMaintenanceJob> tempMaintenanceJobs = new List<TeamMaintenanceJob>();
		try {
			if (System.IO.File.Exists(fullPath))
			{
				using (FileStream fileStream = System.IO.File.Open(fullPath, System.IO.FileMode.Open))
				using (BinaryReader reader = new BinaryReader(fileStream))
				{
					tempMaintenanceJobs.Clear();
					
					int saveVer = reader.ReadInt32();
					// Reads the file in the layout Save writes: version, count, then each job,
					// with the version passed so RestoreData can read older job layouts.
					this.NumberOfJobsInQueues = reader.ReadInt32();
					for (int i = 0; i < this.NumberOfJobsInQueues; i++)
					{
						var job = new TeamMaintenanceJob();
						job.RestoreData(reader, saveVer);
						if (verbose)  Debug.Log("Load job for team: " + job.TeamGuid.ToString());
						tempMaintenanceJobs.Add(job);
					}
				}
			}
		}
		catch(System.Exception exp)
		{
			if (verbose)    Debug.LogError("Step-1 of Migration failed: Error while loading file, Unhandle exception: " + exp.Message);
			// Returns false before the file is reopened for writing, so a failed read leaves the
			// file as it was.
			return false;
		}

		try {
			for (int i = 0; i < tempMaintenanceJobs.Count; i++)
			{
				if (verbose)    Debug.Log(string.Format(
					"Change Appointment date from {0} to {1}",
					tempMaintenanceJobs[i].AppointmentDate,
					DateTime.MinValue
					));
				// DateTime.MinValue is the earliest possible date, so every migrated appointment
				// lies in the past.
				tempMaintenanceJobs[i].AppointmentDate = DateTime.MinValue;
			}
		}
		catch(System.Exception exp)
		{
			if (verbose)    Debug.LogError("Step-2 of Migration failed: Error while forcing to finish each maintenance job, Unhandle exception: " + exp.Message);
			return false;
		}


		try {
			// FileMode.Create truncates the existing file, so it is rewritten from scratch with
			// the migrated jobs.
			using (FileStream fileStream = System.IO.File.Open(fullPath, System.IO.FileMode.Create))
			using (BinaryWriter writer = new BinaryWriter(fileStream))
			{
				// Writing the same version header as Save makes later calls see at least version
				// 45 and skip migration.
				writer.Write(74);
				writer.Write(tempMaintenanceJobs.Count);
				for (int i = 0; i < tempMaintenanceJobs.Count; i++)
				{
					tempMaintenanceJobs[i].WriteData(writer);
					if (verbose)  Debug.Log("Save job for team: " + tempMaintenanceJobs[i].TeamGuid.ToString());
				}
			}
		}
		catch(System.Exception exp)
		{
			if (verbose)    Debug.LogError("Step-3 of Migration failed: Error while saving all migrated jobs, Unhandle exception: " + exp.Message);
			return false;
		}

		if (verbose)    Debug.Log("Migration process ... Done");

		return true; // completed migration
	}

    /// <summary>
    /// Loads this instance of Maintenance Data.
    /// </summary>
    public void Load()
    {
      string fullPath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), MAINTENANCE_FILE_NAME);
      

	  if (System.IO.File.Exists(fullPath))
	  {
		  using (FileStream fileStream = System.IO.File.Open(fullPath, System.IO.FileMode.Open))
          using (BinaryReader reader = new BinaryReader(fileStream))
          {
              // The queue is cleared only when a file exists; with no file, whatever jobs are
              // already in memory stay.
              this.mJobs.Clear();
              
              int saveVer = reader.ReadInt32();
              this.NumberOfJobsInQueues = reader.ReadInt32();
              Debug.Log("Load Maintenance total jobs: " + this.NumberOfJobsInQueues);
              for (int i = 0; i < this.NumberOfJobsInQueues; i++)
              {
                  var job = new TeamMaintenanceJob();
                  // The stored version is handed to each job so it can read data written in an
                  // older layout.
                  job.RestoreData(reader, saveVer);
                  Debug.Log("Load Job for team: " + job.TeamGuid.ToString());
                  this.mJobs.Add(job);
              }
          }
	  }
    }

    /// <summary>
    /// Save this instance of Maintenance data.
    /// </summary>
    public void Save()
    {
        // When saving is not allowed, the file on disk is left as it was.
        if (!Game.Current.IsAllowSaveData)
        {
            return;
        }

        string fullPath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), MAINTENANCE_FILE_NAME);
        
        using (FileStream fileStream = System.IO.File.Open(fullPath, System.IO.FileMode.Create))
        using (BinaryWriter writer = new BinaryWriter(fileStream))
        {
            // Layout must match Load and DoMigrationIfNeed: int version, int job count, then each
            // job's WriteData in queue order.
            writer.Write(74);
            writer.Write(this.NumberOfJobsInQueues);
            for (int i = 0; i < this.NumberOfJobsInQueues; i++)
            {
              this.mJobs[i].WriteData(writer);
            }
        }
    }

	/// <summary>
	/// Creates the new team maintenance job.
	/// </summary>
	/// <returns>The new team maintenance job.</returns>
	/// <param name="teamGuid">Team guid.</param>
	/// <param name="isMaintenanceFuel">If set to <c>true</c> is maintenance fuel.</param>
	/// <param name="isMaintenanceHull">If set to <c>true</c> is maintenance hull.</param>
	/// <param name="isMaintenanceMissile">If set to <c>true</c> is maintenance missile.</param>
    /// <param name="totalMinutesRequired">Total minutes required.</param>
    /// <param name="goldRequiredForInstantMaintence">Gold required for instant maintence.</param>
	public TeamMaintenanceJob CreateNewTeamMaintenanceJob(
        Guid teamGuid, 
		bool isMaintenanceFuel, 
		bool isMaintenanceHull, 
		bool isMaintenanceMissile,
        int totalMinutesRequired,
        int goldRequiredForInstantMaintence
		)
	{
		// An empty Guid gets no job; callers must handle null.
		if (teamGuid == Guid.Empty)
		{
			Debug.LogError("Try to create maintenance job with empty Team Guid");
			return null;
		}

		// The job is only built here; it joins the queue only when passed to
		// EnqueueMaintenanceJob.
		var newJob = new TeamMaintenanceJob();

		if (isMaintenanceFuel) newJob.Options |= TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_FUEL;
		if (isMaintenanceHull) newJob.Options |= TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_HULL;
		if (isMaintenanceMissile) newJob.Options |= TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_MISSILE;

        // Due time is counted from the local clock, e.g. 30 minutes at 10:00 gives an appointment
        // at 10:30.
        newJob.AppointmentDate = System.DateTime.Now.AddMinutes((double)totalMinutesRequired);
		newJob.TeamGuid = teamGuid;
        newJob.GoldRequireForInstantMaintenance = goldRequiredForInstantMaintence;

		return newJob;
	}

	/// <summary>
	/// Enqueues the maintenance job.
	/// </summary>
	/// <returns>Result: true if enqueue successfully, otherwise return false</returns>
	/// <param name="job">Job.</param>
	public bool EnqueueMaintenanceJob(TeamMaintenanceJob job)
	{
		// A team that already has a queued job is rejected and the queue is left unchanged.
		for (int i = 0; i < this.NumberOfJobsInQueues; i++)
		{
			if (this.mJobs[i].TeamGuid == job.TeamGuid)
			{
				return false;
			}
		}

        // Picks a single tracking event: hull and missile together send the combined event,
        // otherwise missile or hull alone; fuel is ignored, so a fuel-only job sends none.
        if ( ( (job.Options & TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_HULL) > 0 ) 
            && ( (job.Options & TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_MISSILE) > 0 ) )
        {
            JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_START_HULL_MISSILE(null);
        }
        else if ( (job.Options & TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_MISSILE) > 0)            
        {
            JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_START_MISSILE(null);
        }
        else if ((job.Options & TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_HULL) > 0)
        {
            JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_START_HULL(null);
        }

		// -- add to queue
		this.mJobs.Add(job);
		this.NumberOfJobsInQueues++;

		return true;
	}

    public void ScheduleLocalNotificationsForAllQueuedMaintenanceJobs()
    {
        for (int i = 0; i < this.mJobs.Count; i++)
        {
        }
    }

	/// <summary>
	/// Googles the analytics send event confirm repair.
	/// </summary>
	/// <param name="job">Job.</param>
	public void GoogleAnalyticsSendEventConfirmRepair(TeamMaintenanceJob job)
	{
        // Option names are appended in a fixed order, e.g. fuel plus missile gives "FuelMissile";
        // with no options the label stays empty.
        string label = string.Empty;
        if ((job.Options & TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_FUEL) > 0) label += "Fuel";
        if ((job.Options & TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_HULL) > 0) label += "Hull";
        if ((job.Options & TeamMaintenanceJob.OPTION_MASK_IS_MAINTENANCE_MISSILE) > 0) label += "Missile";

        WP8StaticInterop.GoogleAnalyticSendEvent("Maintenance", "ConfirmRepairNow", label, 1);

	}
	
	/// <summary>
	/// Dequeues the maintenance job by team unique identifier.
	/// </summary>
	/// <returns><c>true</c>, if maintenance job by team unique identifier was dequeued, <c>false</c> otherwise.</returns>
	/// <param name="teamGuid">Team unique identifier.</param>
	public bool DequeueMaintenanceJobByTeamGuid(Guid teamGuid)
	{
		int index = -1;

		for (int i = 0; i < this.NumberOfJobsInQueues; i++)
		{
			if (this.mJobs[i].TeamGuid == teamGuid)
			{
				index = i;
				// Only the first job for the Guid is removed; the break stops the search there.
				break;
			}
		}

		if (index >= 0)
		{
			this.mJobs.RemoveAt(index);
			this.NumberOfJobsInQueues--;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Finishs the and dequeue job.
	/// </summary>
	/// <param name="job">Job.</param>
	/// <param name="isNormalJob">If set to <c>true</c> is normal job.</param>
	public void FinishAndDequeueJob(TeamMaintenanceJob job, bool isNormalJob)
	{
        // A job with an empty Guid is returned from without being dequeued.
        if (job.TeamGuid == Guid.Empty)
        {
            return;
        }

      this.mTempTeam = null;
		this.mTempTeam = new Team();
        
      // Repairs are applied to a fresh copy of the team loaded from the hangar and then saved
      // back, so the stored team reflects the finished job.
      if (Hangar.Current.LoadTeam(this.mTempTeam, job.TeamGuid))
        {
            Debug.Log("Finish maintenance: " + job.TeamGuid);
            this.mTempTeam.Ship.ReloadBonus();
            this.mTempTeam.Ship.gameObject.name = "Ship-Maintenance";
            this.mTempTeam.Ship.gameObject.SetActive(false);

            if (job.IsMaintenanceHull())
            {
                // Hull maintenance clears both hull and shield damage.
                this.mTempTeam.Ship.HealthDamages = 0;
                this.mTempTeam.Ship.ShieldDamages = 0f;
                Debug.Log("Finish maintenance hull and shield");
            }

            if (job.IsMaintenanceFuel())
            {
                // Fuel and missiles are refilled to the ship's tank and magazine capacity rather
                // than by a set amount.
                this.mTempTeam.Fuel = this.mTempTeam.Ship.FuelTank;
                Debug.Log("Finish maintenance fuel: " + this.mTempTeam.Ship.FuelTank);
            }
            
            if (job.IsMaintenanceMissile())
            {
                this.mTempTeam.Missiles = this.mTempTeam.Ship.MagazineSize;
                Debug.Log("Finish maintenance missile: " + this.mTempTeam.Ship.MagazineSize);
            }

            Hangar.Current.SaveTeam(this.mTempTeam, job.TeamGuid);

            this.mTempTeam.ResetData();
            this.mTempTeam = null;

            System.GC.Collect();

            // if this team is same one that used now, then update Game Player's team
            if (job.TeamGuid == Game.Current.Team.ReferenceGuid)
            {
                Debug.Log("Same team as the one using");
                Team playerTeam = Game.Current.Team;
                if (job.IsMaintenanceHull())
                {
                    playerTeam.Ship.HealthDamages = 0;
                    playerTeam.Ship.ShieldDamages = 0f;
                }

                if (job.IsMaintenanceFuel())
                {
                    playerTeam.Fuel = playerTeam.Ship.FuelTank;
                }

                if (job.IsMaintenanceMissile())
                {
                    playerTeam.Missiles = playerTeam.Ship.MagazineSize;
                }

                if (Battle.Current != null)
                {
                    // Update passes true here; other callers can pass false to tell the battle
                    // that the job did not run its normal course.
                    Battle.Current.NotifyMaintainanceComplete(isNormalJob);
                }
            }

			// Only normal completions are counted in user statistics.
			if (isNormalJob)
			{   
                UserStatRecorder.Instance.ReportMaintenanceCompleted();
			}
        }
        
        // Runs whether or not LoadTeam succeeded, so a job for a team that cannot be loaded leaves
        // the queue without any repair.
        this.DequeueMaintenanceJobByTeamGuid(job.TeamGuid);
	}

	/// <summary>
	/// Pause this instance.
	/// </summary>
	public void Pause()
	{
		// While paused, Update returns at once; job dates keep running, so jobs that expire during
		// the pause are finished on the first Update after Resume.
		this.mIsPaused = true;
	}

	/// <summary>
	/// Resume this instance.
	/// </summary>
	public void Resume()
	{
		this.mIsPaused = false;
	}

	/// <summary>
	/// Update the specified deltaTime.
	/// </summary>
	/// <returns>The update.</returns>
	/// <param name="deltaTime">Delta time.</param>
	public void Update(float deltaTime)
	{
		if (this.mIsPaused)
		{
			return;
		}

		// Expired jobs are gathered first and finished in a second loop because
		// FinishAndDequeueJob removes items from mJobs, which would shift the indices this loop
		// walks.
		this.mCachedToBeRemovedJobs.Clear();

		for (int i = 0; i < this.NumberOfJobsInQueues; i++)
		{
			if (this.mJobs[i].GetTimeLeft().TotalSeconds <= 0.0)
			{
                this.mCachedToBeRemovedJobs.Add(this.mJobs[i]);
			}
		}

		for (int i = 0; i < this.mCachedToBeRemovedJobs.Count; i++)
		{
            this.FinishAndDequeueJob(this.mCachedToBeRemovedJobs[i], true);
		}
        
        // The file is written only when at least one job finished, not on every call.
        if (this.mCachedToBeRemovedJobs.Count > 0)
        {
            this.Save();   
        }
	}

    #endregion
}
}
