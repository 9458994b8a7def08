/*
 * When the AddDailyQuest flag is set, adds a daily quest at the beacon nearest the player's token,
 * or logs a warning if none is found.
 */
using UnityEngine;
using BellaRo;

public class TestAddDailyQuest : MonoBehaviour {
	
	public bool AddDailyQuest;
	
	// Update is called once per frame
	void Update () 
	{
		if( AddDailyQuest ) 
		{
			AddDailyQuest = false;
			// The search returns a nullable Beacon, so HasValue decides between adding the quest
			// and warning.
			Beacon? closestBeacon = 
				GalaxyController.Current.Galaxy.FindNearestBeacon( Game.Current.PlayerToken.Beacon, 200f, true );
			
			if( closestBeacon.HasValue )
			{
				MissionManager.Current.AddDailyQuest( closestBeacon.Value, "DesertedMilitaryBaseB", 1 );
			}
			else
			{
				Debug.LogWarning( "There is no Beacon available" );
			}
		}
	}
}
