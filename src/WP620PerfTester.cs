/*
 * Loads two ship teams from saved team files into player and enemy containers, then lets each
 * click cycle through seven views of the player ship's parts. Awake sets up shared module
 * materials and the view counter, and Start loads both teams, re-parents the enemy ship and turns
 * off every gauge. Update checks for the click each frame. Loading a team resets it, restores it
 * from a binary file that starts with a version number, registers its ship and crew with the
 * current game, and recalculates the ship's derived stats.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using BellaRo;

public class WP620PerfTester: MonoBehaviour
{
	public Transform ContainerPlayer;
	public Transform ContainerEnemy;
    private GameObject mCrewMarker;
	
	public BellaRo.Team Team
	{
		get { return Game.Current.Team; }
	}
	
	public BellaRo.Team EnemyTeam
	{
		get { return Game.Current.EnemyTeam; }
	}

    #region MonoBehaviour
	
	void Awake()
	{
		ModuleDrawer.LoadSharedMaterials();

        // Starting at -1 makes the first click give mode 0.
        mViewMode = -1;
	}

	void Start()
	{
		LoadTeam(Team, "playercontest10");
		Team.Ship.transform.parent = ContainerPlayer;
		Team.Ship.transform.localPosition = Vector3.zero;
		
		// LoadTeamFromFile always places the loaded ship under ContainerPlayer, so the enemy ship
		// is moved to ContainerEnemy afterward.
		LoadTeam(EnemyTeam, "playercontest10");
		EnemyTeam.Ship.transform.parent = ContainerEnemy;
		EnemyTeam.Ship.transform.localPosition = Vector3.zero;

        DisableAllGuageControllers();
	}

    void Update()
    {
        UpdateDebugType01();
    }
	
	#endregion
	
	#region public functions

    private void DisableAllGuageControllers()
    {
        // Every gauge and room gauge found in the scene is deactivated by turning off its whole
        // GameObject.
        GuageController[] guageControllers = FindObjectsOfType(typeof(GuageController)) as GuageController[];
        RoomGuageController[] roomGuageControllers = FindObjectsOfType(typeof(RoomGuageController)) as RoomGuageController[];

        for (int i = 0; i < guageControllers.Length; i++)
        {
            guageControllers[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < roomGuageControllers.Length; i++)
        {
            roomGuageControllers[i].gameObject.SetActive(false);
        }
    }

    private int mViewMode;
    private void UpdateDebugType01()
    {
        if (InputWrapper.GetMouseButtonDown(0, 1))
        {
            mViewMode++;
            // Wraps the counter into 0 through 6. Mode 0 hides the interior, and mode 1 shows the
            // interior with all doors, ladders, room backgrounds, weapon controllers and engine
            // jets. Modes 2 through 6 then hide doors, ladders, backgrounds, weapon controllers
            // and jets one group at a time.
            mViewMode %= 7;
            Debug.Log("view mode: " + mViewMode);
            
            if (mViewMode == 0)
            {
                Team.Ship.Drawer.SetInteriorVisible(false, true);
            }

            else if (mViewMode == 1)
            {
                Team.Ship.Drawer.SetInteriorVisible(true, true);

                // show door / ladder
                for (int i = 0; i < Team.Ship.Drawer.Doors.Count; i++)
                {
                    Team.Ship.Drawer.Doors[i].gameObject.SetActive(true);
                }
                for (int i = 0; i < Team.Ship.Drawer.Ladders.Count; i++)
                {
                    Team.Ship.Drawer.Ladders[i].gameObject.SetActive(true);
                }

                // system view
                for (int i = 0; i < Team.Ship.Modules.Count; i++)
                {
                    // Modules without a GenericModuleDrawer have no room background to toggle and
                    // are skipped.
                    GenericModuleDrawer drawer = Team.Ship.Modules[i].gameObject.GetComponent<GenericModuleDrawer>();
                    if (drawer != null)
                    {
                        drawer.RoomBackground.SetActive(true);
                    }

                    // Only weapon room modules are cast to WeaponModule, and only engine room ones to
                    // EngineModule.
                    if (Team.Ship.Modules[i].RoomType == Room.ROOMTYPE_WEAPON)
                    {
                        BellaRo.WeaponModule weaponModule = Team.Ship.Modules[i] as BellaRo.WeaponModule;
                        (weaponModule.Drawer as WeaponModuleDrawer).WeaponController.gameObject.SetActive(true);
                    }
                    else if (Team.Ship.Modules[i].RoomType == Room.ROOMTYPE_ENGINE)
                    {
                        BellaRo.EngineModule engineModule = Team.Ship.Modules[i] as BellaRo.EngineModule;
                        engineModule.JetMount.gameObject.SetActive(true);
                    }
                }

                // remove all gauges
                DisableAllGuageControllers();
            }

            else if (mViewMode == 2)
            {
                for (int i = 0; i < Team.Ship.Drawer.Doors.Count; i++)
                {
                    Team.Ship.Drawer.Doors[i].gameObject.SetActive(false);
                }
            }

            else if (mViewMode == 3)
            {
                for (int i = 0; i < Team.Ship.Drawer.Ladders.Count; i++)
                {
                    Team.Ship.Drawer.Ladders[i].gameObject.SetActive(false);
                }
            }

            else if (mViewMode == 4)
            {
                for (int i = 0; i < Team.Ship.Modules.Count; i++)
                {
                    GenericModuleDrawer drawer = Team.Ship.Modules[i].gameObject.GetComponent<GenericModuleDrawer>();
                    if (drawer != null)
                    {
                        drawer.RoomBackground.SetActive(false);
                    }
                }
            }

            else if (mViewMode == 5)
            {
                for (int i = 0; i < Team.Ship.Modules.Count; i++)
                {
                    if (Team.Ship.Modules[i].RoomType == Room.ROOMTYPE_WEAPON)
                    {
                        BellaRo.WeaponModule weaponModule = Team.Ship.Modules[i] as BellaRo.WeaponModule;
                        (weaponModule.Drawer as WeaponModuleDrawer).WeaponController.gameObject.SetActive(false);
                    }
                }
            }

            else if (mViewMode == 6)
            {
                for (int i = 0; i < Team.Ship.Modules.Count; i++)
                {
                    if (Team.Ship.Modules[i].RoomType == Room.ROOMTYPE_ENGINE)
                    {
                        BellaRo.EngineModule engineModule = Team.Ship.Modules[i] as BellaRo.EngineModule;
                        engineModule.JetMount.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    private void CreateCrewMarker()
    {
        GameObject prefab = Resources.Load("Prefab/Entity/CrewMarker") as GameObject;
        mCrewMarker = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
        // The marker is created inactive, so it stays hidden until something turns it on.
        mCrewMarker.gameObject.SetActive(false);

        prefab = null;
    }
    
	public void LoadTeam (BellaRo.Team team, string teamName)
	{
		string folder = FileManager.GetGameDataShipDataFolder();
		// For example, the team name playercontest10 resolves to playercontest10.team inside the
		// ship data folder.
		string filename = Path.Combine(folder, string.Format("{0}.team", teamName));
		
		LoadTeamFromFile(team, filename);
	}
	
	public void LoadTeamFromFile (BellaRo.Team team, string fileName)
	{
		// A missing file returns before ResetData, so the team keeps whatever data it already had
		// and nothing else is reloaded.
		if (!File.Exists(fileName))
		{
			return;
		}

		team.ResetData();

        // read team data
		using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
		{
			// The file begins with a 32-bit version number, and RestoreData uses it to read the
			// rest of the stream.
			int teamDataVersion = reader.ReadInt32();
			team.RestoreData(reader, teamDataVersion);
		}

        // create ship
        Game.Current.AddAgent(team.Ship);

        // rebuild character
        for (int i = team.CrewsOnBoard.Count - 1; i >= 0; i--)
		{
			Game.Current.AddAgent(team.CrewsOnBoard[i]);
        }
		
		team.Ship.transform.parent = ContainerPlayer;
		team.Ship.transform.localPosition = Vector3.zero;
		
		// The ship's stats are recalculated only after its data is restored and the ship is
		// placed. The engine is then charged fully, and the battle UI's weapon skill cards are
		// refreshed last.
		team.Ship.ReloadBonus();
		team.Ship.ReloadShield();
		team.Ship.ReloadEvasion();
        team.Ship.ReloadAccuracy();
		team.Ship.CalculateBoundingSphere();
		team.Ship.FullChargingEngineImmediately();

        BattleUI.Current.RefreshWeaponSkillCards();
    }
	
	#endregion
}
