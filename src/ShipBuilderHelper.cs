/*
 * Saves each ship in the scene to a .ship and a .team file when the SaveAllShipsInScene box is
 * ticked. Update starts the SaveAllShip coroutine unless one is running; it hides all ships, then
 * shows them one at a time, waiting a frame before saving and half a second after, so only one
 * ship is active while it saves. AutomatedSaveShip builds or updates the ship's team from its
 * drawer and child crews, writes both files into the ship data folder under the drawer's file
 * name, and reloads the team when a game is current.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using BellaRo;
using BellaRo.Utilities;

public class ShipBuilderHelper : MonoBehaviour
{
    public bool SaveAllShipsInScene;

    bool mIsInProgress = false;

	// Use this for initialization
	void Awake () 
    {
        // Loads the shared module materials in Awake, before any Start or Update.
        ModuleDrawer.LoadSharedMaterials();
	}
	
    void Start()
    {
        // Clears the flag at start, so a value set beforehand does not trigger a save when play
        // begins.
        SaveAllShipsInScene = false;
    }

	// Update is called once per frame
	void Update () 
    {
	    if( SaveAllShipsInScene)
        {
            if(! mIsInProgress)
                StartCoroutine(SaveAllShip());
            // The flag is reset even while a save is running, so a request made during one is
            // dropped.
            SaveAllShipsInScene = false;
        }
	}

    IEnumerator SaveAllShip()
    {
        mIsInProgress = true;

        //Get an array of all gameObjects
        Object[] allGameObjects = GameObject.FindObjectsOfType (typeof(GameObject));
        Debug.Log("objects count: " + allGameObjects.Length);
        
        //Loop through all found game objects and collect the ship drawers
        List<ShipDrawer> drawers = new List<ShipDrawer>();
        for (int j = 0; j < allGameObjects.Length; j++)	
        {
            //Cast it as gameobject
            GameObject go = allGameObjects[j] as GameObject;
            
            var drawer = go.GetComponent<ShipDrawer>(); 
            if(drawer != null)
            {
                Debug.Log("Found ship !");
                drawers.Add(drawer);
                go.SetActive(false);
            }
        }

        yield return null;

        //Loop through all found game objects and save it
        for (int j = 0; j < drawers.Count; j++)	
        {
            GameObject go = drawers[j].gameObject;
            go.SetActive(true);
            yield return null;

            Debug.Log("Begin save ... " + go.name);
            ShipBuilderHelper.AutomatedSaveShip(drawers[j]);
            yield return new WaitForSeconds(0.5f);
            Debug.Log("Finish save ...");
           
            go.SetActive(false);
        }

        // Every ship found was active before the save, so show them all again.
        for (int j = 0; j < drawers.Count; j++)
            drawers[j].gameObject.SetActive(true);

        mIsInProgress = false;
    }

    public static void AutomatedSaveShip(ShipDrawer mDrawer)
    {
        Ship mShip = mDrawer.GetComponent<Ship>();

        mDrawer.ReloadModulesFromGameObject();
        Team team = mShip.Team;
        // A ship with no team gets a new one bound to it; otherwise the existing team is updated
        // in place.
        if (team == null)
        {
            team = new Team();
            team.Ship = mShip;
        }
        team.Direction = mShip.Direction;
        Crew[] crews = mDrawer.GetComponentsInChildren<Crew>();
        List<Crew> crewList = new List<Crew>(crews);

        team.CrewsOnBoard = crewList;

        // Only a null name is replaced; e.g. a drawer without a name writes Default.team and
        // Default.ship.
        if (mDrawer.FileName == null)
            mDrawer.FileName = "Default";

        string directoryName = FileManager.GetGameDataShipDataFolder();

        string teamFilePath = System.IO.Path.Combine(directoryName, string.Format("{0}.team", mDrawer.FileName));
        string shipFilePath = System.IO.Path.Combine(directoryName, string.Format("{0}.ship", mDrawer.FileName));

        // Set the team resources to ship resources.
        team.Fuel = team.Ship.BaseFuelTank;
        team.Missiles = team.Ship.BaseMagazineSize;
   
        Utility.SaveTeam(team, teamFilePath);
        Utility.SaveShip(mShip, shipFilePath);

        Debug.Log("Save team: " + teamFilePath);
        
        if(Game.Current != null)
            Utility.LoadTeam(team, teamFilePath);
    }
}
