/*
 * Debug keys for AdventureBookBackupManager. B starts a server backup, R starts a restore, S
 * reports a finished bounty claim, and K runs the manager's test serialisation. The object is kept
 * across scene loads so the keys keep working in every scene.
 */
using UnityEngine;

public class TestAdventureBookBackup : MonoBehaviour {

	void Start () {
		DontDestroyOnLoad(gameObject);
	}
	
	void Update () 
	{
		// Backup to Parse if User press 'B' value Debug Input Panel
		if(Input.GetKeyUp(KeyCode.B)) 
		{
			BackupToParse();
		}

		// Restore from Parse if User press 'R' value Debug Input Panel
		if(Input.GetKeyUp(KeyCode.R))
		{
			RestoreFromParse();
		}

		if(Input.GetKeyUp(KeyCode.S))
		{
			UpdateMissionClaim();
		}

		if(Input.GetKeyUp(KeyCode.K)) {
			AdventureBookBackupManager.Instance.__test__serialize_adventurebook_data();
		}
	}

	public void BackupToParse()
	{
		// Backup and restore are the manager's coroutines, but they run on this MonoBehaviour, so
		// they stop if this object is destroyed.
		StartCoroutine(AdventureBookBackupManager.Instance.BackupAdventureBookToServer());
	}

	public void RestoreFromParse()
	{
		StartCoroutine(AdventureBookBackupManager.Instance.RestoreAdventureBookFromServer());
	}

	public void UpdateMissionClaim()
	{
		// Reports a Bounty claim with an empty string, Finished progress, false and 0; the outcome
		// is only logged, in OnClaimDone.
		AdventureBookBackupManager.Instance.ReportClaim(
			AdventureBookBackupManager.MissionType.Bounty, 
			string.Empty, 
			AdventureBookBackupManager.MissionProgress.Finished,
			false, 0, OnClaimDone
			);
	}

	void OnClaimDone(bool success, string message)
	{
		if(success) {
			Debug.Log("Claim Success");
		} else {
			Debug.Log("Claim Fail");
		}
	}
}
