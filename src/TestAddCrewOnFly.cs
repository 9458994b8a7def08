/*
 * When the AddNewCrew flag is ticked, adds one random crew member to the current battle and then
 * clears the flag.
 */
using UnityEngine;
using BellaRo;

public class TestAddCrewOnFly : MonoBehaviour {

	public bool AddNewCrew;

	void Update() 
	{
		if( AddNewCrew ) 
		{
			// Clearing first leaves only this new crew data pending when the commit runs.
			Battle.Current.ClearCrewDataToBeAdded();	
			Battle.Current.AddNewCrewDataToBeAdded(CrewData.CreateRandomData());
			Battle.Current.CommitAddingCrew();
			AddNewCrew= false;			
		}
	}
	
}
