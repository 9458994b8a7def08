/*
 * Keeps a player's adventure book missions in sync with a Parse "AdventureBook" record that is
 * keyed by username. Ancient location, treasure and bounty progress is read from
 * AdventureBookManager and written as one JSON array of three objects. Restoring reads that same
 * array back into the manager. ReportClaim picks one of three reply paths based on overall
 * progress, mission type and whether gems are rewarded. The gem path waits for GemBackupManager's
 * update event before answering. The Parse methods are coroutines that poll their task once per
 * frame, so they must be run through StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiniJSON;
using Parse;
using UnityEngine;
using BellaRo.Utilities;
using BellaRo.Entity.AdventureBook;
using BellaRo;

public class AdventureBookBackupManager : MonoBehaviour
{
    private const string PARSE_CLOUD_FUNCTION_REPORT_CLAIMED = "reportMissionClaim";
    /// <summary>
    /// Set by the first instance to run Awake; every later copy of this component destroys itself.
    /// </summary>
    public static AdventureBookBackupManager Instance;
    
    public enum MissionType
    {
        Ancient = 0,
        Treasure = 1,
        Bounty = 2,
        Daily = 3,
    }
    
    /// <summary>
    /// These numeric values are stored as integers in the backup JSON, so changing them would
    /// misread data that is already saved.
    /// </summary>
    public enum MissionProgress {
        Not_finish = 0,
        Finished = 1,
        Claimed = 2,
    }

    /// <summary>
    /// These fields hold the details of the claim that is being reported. Only one claim is held at
    /// a time, so a second call to ReportClaim before the first one answers replaces the stored
    /// callback.
    /// </summary>
    private MissionType _missionType;
    private string _missionKey;
    private MissionProgress _missionProgress;
    private bool _isRewardGem;
    private int _rewardGemAmount;
    private Action<bool, string> _OnReportClaimCallback;

    void Awake () {
        if (Instance != null){
            Debug.LogWarning("Adventure BookBackup Manager already exist, destroy this one.");
            GameObject.Destroy(gameObject);
        } else {
            Instance = this;
            // Keeping the object across scene loads lets the Instance reference stay valid for the
            // whole session.
            GameObject.DontDestroyOnLoad(gameObject);
        }
    }

    public void __test__serialize_adventurebook_data()
    {
        Debug.Log("AdventureBook Data:\n" + SerializeAdventureBookData());
    }

    /// <summary>
    /// Builds the array by joining three JSON strings in a fixed order: ancients, treasures, then
    /// bounties. DeserializeAdventureBookData reads the array by index 0, 1 and 2, so this order
    /// must match. Daily missions are not included.
    /// </summary>
    private string SerializeAdventureBookData()
    {
        string serializeString = 
            "[" + 
                Serialize_AncientLocationMission() + "," +
                Serialize_TreasureMission() + "," + 
                Serialize_BountyMission() + 
            "]";
        return serializeString;
    }

    private string Serialize_AncientLocationMission()
    {
        Dictionary<string, object> serializeDict = new Dictionary<string, object>();
        List<AncientLocation> ancientLocations = AdventureBookManager.Instance.GetAncientLocationList();
        for (int i = 0; i < ancientLocations.Count; i++)
        {
            AncientLocation value = ancientLocations[i];
            string key = value.Key;
            int status = -1;
            // The claimed check comes first, so a mission that is both completed and claimed is
            // stored as Claimed (2) and not Finished (1).
            if (ancientLocations[i].WasClaimed()) {
                status = (int)MissionProgress.Claimed;
            } else if (ancientLocations[i].IsCompleted()) {
                status = (int)MissionProgress.Finished;
            } else {
                status = (int)MissionProgress.Not_finish;
            }
            // Each mission becomes key → [status, count]. For example, a claimed location with 3
            // discovered planets is written as [2, 3].
            serializeDict[value.Key] = new object[2] {status, value.NumberOfDiscoveredPlanet};
        }

        return MiniJSON.Json.Serialize(serializeDict);
    }

    private string Serialize_TreasureMission()
    {
        Dictionary<string, object> serializeDict = new Dictionary<string, object>();
        List<Treasure> treasures = AdventureBookManager.Instance.GetTreasureList();
        for (int i = 0; i < treasures.Count; i++)
        {
            Treasure value = treasures[i];
            string key = value.Key;
            int status = -1;
            if (treasures[i].WasClaimed()) {
                status = (int)MissionProgress.Claimed;
            } else if (treasures[i].IsCompleted()) {
                status = (int)MissionProgress.Finished;
            } else {
                status = (int)MissionProgress.Not_finish;
            }
            // Same layout as the ancient entries, with the count of collected pieces in the second
            // slot.
            serializeDict[value.Key] = new object[2] {status, value.NumberOfCollectedPeices};
        }

        return MiniJSON.Json.Serialize(serializeDict);
    }

    private string Serialize_BountyMission()
    {
        Dictionary<string, object> serializeDict = new Dictionary<string, object>();
        List<BountyHunter> bountyHunters = AdventureBookManager.Instance.GetBountyHunterList();
        for (int i = 0; i < bountyHunters.Count; i++)
        {
            BountyHunter value = bountyHunters[i];
            string key = value.Key;
            int status = -1;
            if (bountyHunters[i].WasClaimed()) {
                status = (int)MissionProgress.Claimed;
            } else if (bountyHunters[i].IsCompleted()) {
                status = (int)MissionProgress.Finished;
            } else {
                status = (int)MissionProgress.Not_finish;
            }
            // Same layout, with the number of captures in the second slot.
            serializeDict[value.Key] = new object[2] {status, value.NumberOfCaptures};
        }

        return MiniJSON.Json.Serialize(serializeDict);
    }

    /// <summary>
    /// Expects the exact shape written by SerializeAdventureBookData. A missing array slot or an
    /// entry that is not a two-item list throws, and this happens before any later category is
    /// applied. Numbers are read with Convert.ToInt32 because the JSON parser can return them as
    /// other numeric types.
    /// </summary>
    private void DeserializeAdventureBookData(string jsonString)
    {
        List<object> items = (List<object>)Json.Deserialize(jsonString);

        Dictionary<string, object> ancients = (Dictionary<string, object>)items[0];
        Dictionary<string, object> treasures = (Dictionary<string, object>)items[1];
        Dictionary<string, object> bounties = (Dictionary<string, object>)items[2];
        Debug.Log("Restore ... " + ancients.Count + " ancients, " + 
            treasures.Count + " treasure, " + 
            bounties.Count + " bounty");

        foreach (KeyValuePair<string, object> entry in ancients)
        {
            string key = entry.Key;

            List<object> ancientData = (List<object>)entry.Value;
            // For example, an entry [1, 4] sets that mission to Finished with a count of 4.
            MissionProgress status = (MissionProgress)Convert.ToInt32(ancientData[0]);
            int patchesOwn = Convert.ToInt32(ancientData[1]);

            AdventureBookManager.Instance.SetAncientLocationMission(entry.Key, status, patchesOwn);
        }

        foreach (KeyValuePair<string, object> entry in treasures)
        {
            string key = entry.Key;

            List<object> treasureData = (List<object>)entry.Value;
            MissionProgress status = (MissionProgress)Convert.ToInt32(treasureData[0]);
            int piecesOwn = Convert.ToInt32(treasureData[1]);

            AdventureBookManager.Instance.SetTreasureMission(entry.Key, status, piecesOwn);
        }

        foreach (KeyValuePair<string, object> entry in bounties)
        {
            string key = entry.Key;

            List<object> bountyData = (List<object>)entry.Value;
            MissionProgress status = (MissionProgress)Convert.ToInt32(bountyData[0]);
            int catchOwn = Convert.ToInt32(bountyData[1]);

            AdventureBookManager.Instance.SetBountyMission(entry.Key, status, catchOwn);
        }
    }

    /// <summary>
    /// There are three paths. If overall progress is at least 5.5 and the mission is not Daily, the
    /// details are stored and the claim coroutine runs. Otherwise, if gems are rewarded, the gem
    /// total is updated on Parse and the reply waits for OnGemUpdate. In any other case the
    /// callback succeeds at once.
    /// </summary>
    public void ReportClaim(MissionType missionType, string missionKey, MissionProgress progress, bool isRewardGem, int rewardGemAmount, Action<bool, string> Callback)
    {
        if(Game.Current.CurrentPlayerProfile.OverallProgress >= 5.5 && missionType != MissionType.Daily)
        {
            this._missionType = missionType;
            this._missionKey = missionKey;
            this._missionProgress = progress;
            this._isRewardGem = isRewardGem;
            this._rewardGemAmount = rewardGemAmount;
            this._OnReportClaimCallback = Callback;
            StartCoroutine(_ReportClaim());            
        }else if(isRewardGem)
        {
            this._OnReportClaimCallback = Callback;
            this._rewardGemAmount = rewardGemAmount;
            // The handler is subscribed before the update call, so a result raised during that
            // call still reaches OnGemUpdate.
            GemBackupManager.OnGemUpdated += OnGemUpdate;
            // The new total is the current gems plus the reward. For example, 100 gems with a
            // reward of 20 sends 120.
            GemBackupManager.Instance.UpdateGemOnParse(Game.Current.CurrentPlayerProfile.Gem + this._rewardGemAmount, string.Empty);
        }
        else
        {
            Callback(true, "Reported");
        }
    }

    /// <summary>
    /// Logs the Settings marker and invokes the stored callback with success without contacting the
    /// server.
    /// </summary>
    private IEnumerator _ReportClaim()
    {
        Debug.LogFormat("[AdventureBookBackupManager::_ReportClaim] {0} -- bypass server connection...", Settings.OBSOLETE_FEATURE_SINCE_V_1_6);

        _OnReportClaimCallback.Invoke(true, "Reported");
        yield break;
    }

    /// <summary>
    /// Reports true to the callback only when at least one AdventureBook row has this username. A
    /// faulted or canceled count passes false together with the task's exception.
    /// </summary>
    public IEnumerator CheckAdventureBookRecord(Action<bool, Exception> callback)
    {
        string username = Game.Current.CurrentRemoteUser.Username;

        ParseQuery<ParseObject> query = ParseObject.GetQuery("AdventureBook").WhereEqualTo("username", username);
        Task<int> queryTask = query.CountAsync();

        // Yielding once per frame keeps the main thread free while the Parse task runs.
        while (!(queryTask.IsCompleted))
        {
            yield return null;
        }

        if (queryTask.IsFaulted || queryTask.IsCanceled)
        {
            string errMsg = string.Format("Adventure Book query failed!! Due to exception: {0}", Utility.ExtractParseExceptionMessage(queryTask.Exception));
            Debug.LogError(errMsg);

            callback(false, queryTask.Exception);
            yield break;
        }

        Debug.LogFormat("Found Adventure Book record: {0}", queryTask.Result);
        callback(queryTask.Result > 0, null);
    }

    /// <summary>
    /// Updates the user's existing row, or creates a new one when the query finds nothing. The data
    /// field is then always replaced with the current local state. A failed query or save is only
    /// logged, and no caller is told about it.
    /// </summary>
    public IEnumerator BackupAdventureBookToServer()
    {
        string username = Game.Current.CurrentRemoteUser.Username;
        // Backup logic
        ParseObject adventureBookBackup = null;

        ParseQuery<ParseObject> query = ParseObject.GetQuery("AdventureBook").WhereEqualTo("username", username);
        // FirstOrDefaultAsync gives null when no row matches, and that null leads to the create
        // branch below.
        Task<ParseObject> queryTask = query.FirstOrDefaultAsync();
        
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }
        
        if (queryTask.IsFaulted || queryTask.IsCanceled)
        {
            string errMsg = string.Format("Adventure Book query failed!! Due to exception: {0}", queryTask.Exception.Message);
            Debug.LogError(errMsg);
            Debug.LogError("Cannot continue to upload Adventure Book data.");
            yield break;
        }
        
        if (queryTask.Result == null)
        {
            Debug.Log(string.Format("Adventure Book data for user {0} does not exist.", username));
            // Create new one
            adventureBookBackup = null;
        }
        else
        {
            Debug.Log(string.Format("Found {0} Adventure Book data.", username));
            adventureBookBackup = queryTask.Result;
        }

        if (adventureBookBackup == null)
        {
            Debug.Log(string.Format("Adventure Book data for User {0} is not exist. Create a new one.", username));
            adventureBookBackup = new ParseObject("AdventureBook");
            adventureBookBackup["username"] = username;
            adventureBookBackup["data"] = null;
        }

        adventureBookBackup["data"] = SerializeAdventureBookData();
        System.Threading.Tasks.Task saveTask = adventureBookBackup.SaveAsync();

        while (!saveTask.IsCompleted)
        {
            yield return null;
        }

        if (saveTask.IsCanceled || saveTask.IsFaulted)
        {
            string errMsg = "Save Adventure Book data failed!!";
            Debug.LogError(errMsg);
            yield break;
        }

        Debug.Log(string.Format("Save Adventure Book data for User {0} ... success!!", username));
        Debug.Log(string.Format("Adventure Book data ObjectID: {0}", adventureBookBackup.ObjectId));
    }

    /// <summary>
    /// Writes the stored data field over the local adventure book. It returns early, after logging,
    /// if the query faults or is canceled.
    /// </summary>
    public IEnumerator RestoreAdventureBookFromServer()
    {
        string username = Game.Current.CurrentRemoteUser.Username;
        ParseObject adventureBookBackup = null;

        ParseQuery<ParseObject> query = ParseObject.GetQuery("AdventureBook").WhereEqualTo("username", username);
        Task<ParseObject> queryTask = query.FirstAsync();
        
        while (!queryTask.IsCompleted)
        {
            yield return null;
        }
        
        if (queryTask.IsFaulted || queryTask.IsCanceled)
        {
            string errMsg = string.Format("Adventure Book query failed!! Due to exception: {0}", queryTask.Exception.Message);
            Debug.LogError(errMsg);
            Debug.LogError("Cannot continue to upload Adventure Book data.");
            yield break;
        }
        
        if (queryTask.Result == null)
        {
            Debug.Log(string.Format("Adventure Book data for user {0} does not exist.", username));
            adventureBookBackup = null;
        }
        else
        {
            Debug.Log(string.Format("Found {0} Adventure Book data.", username));
            adventureBookBackup = queryTask.Result;
        }

        // With no stored row, the new object is filled from the current local data. Applying it
        // then writes the same local state back, so nothing changes locally.
        if (adventureBookBackup == null)
        {
            Debug.Log(string.Format("Adventure Book data for User {0} is not exist.", username));
            adventureBookBackup = new ParseObject("AdventureBook");
            adventureBookBackup["username"] = username;
            adventureBookBackup["data"] = SerializeAdventureBookData();
        }
        
        Debug.Log("Force apply Adventure Book Data to Local");
        // This needs "data" to hold the serialized string. A null field would throw here.
        DeserializeAdventureBookData(adventureBookBackup["data"].ToString());
        Debug.Log("Restore Adventure Book Data Completed!");
    }

    /// <summary>
    /// Unsubscribes first so that each gem-path claim answers at most once. It then answers the
    /// callback that ReportClaim stored.
    /// </summary>
    void OnGemUpdate(bool success, string errMsg, string iapProductID)
    {
        if(GemBackupManager.Instance != null)
        {
            GemBackupManager.OnGemUpdated -= OnGemUpdate;
        }
        
        if(success)
        {
            _OnReportClaimCallback.Invoke(true, "Reported");
        }else{
            _OnReportClaimCallback.Invoke(false, string.Format("Can't update {0} on parse", "Catmium"));
        }
    }
}
