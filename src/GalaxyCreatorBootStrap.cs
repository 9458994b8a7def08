/*
 * On start and after every galaxy load, waits a second and shows the star map. It then places the
 * player token on a start beacon and moves the camera to it.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using BellaRo.Utilities;
using BellaRo;

public class GalaxyCreatorBootStrap : MonoBehaviour
{
	public StarMapController StarMapController;
	
	// Use this for initialization
	void Start ()
	{
	    

        StartCoroutine(AfterGalaxyWasCreated());

	    StarMapController.OnAfterGalaxyLoaded += StarMapController_OnAfterGalaxyLoaded;
	}

    void StarMapController_OnAfterGalaxyLoaded()
    {
        StartCoroutine(AfterGalaxyWasCreated());
    }

    IEnumerator AfterGalaxyWasCreated()
    {
        
        yield return new WaitForSeconds(1.0f);
        StarMapController.gameObject.SetActive(true);
        // Get start beacon
        var startBeacon = Beacon.Empty; 
        // The start beacon is the static beacon named Quest1-1 if there is one, else the galaxy's
        // star gate, else beacon 10 of cell 0 in the first grid.
        if (!StaticBeaconManager.Current.TryGetStaticBeacon("Quest1-1", out startBeacon))
        {
            if (!GalaxyController.Current.Galaxy.TryGetStarGateBeacon(out startBeacon))
            {
                startBeacon = GalaxyController.Current.Galaxy.Grids[0].GetCellBeacon(0,10);
            }    
        }

        int sector = GalaxyController.Current.Galaxy.sectorId;
        int galaxy = GalaxyController.Current.Galaxy.galaxyId;

        StarMapController.PlayerToken.SetStartBeacon(sector, galaxy, startBeacon);
        // Place player token
        var pos = new Vector2(startBeacon.x*0.03f, startBeacon.y*0.03f);

        GalaxyController.Current.MoveCameraToTarget(pos,2);
        
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        // 45 is the 1500-unit galaxy side times 0.03.
        float wsize = 45;
        Gizmos.DrawWireCube(new Vector3(wsize/2, wsize/2), new Vector3(wsize, wsize, 0.1f));
    }
}
