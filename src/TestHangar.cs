/*
 * Loads the contest team files numbered 06 to 10 into a single preview ship, one per press of K,
 * so each layout can be inspected. After each load it collects the module drawers and hides the
 * crew, module art, ladders and doors. Awake allocates the drawer list before Start fills it, and
 * the ship is created only once and reused for every file.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using BellaRo;

public class TestHangar : MonoBehaviour
{
    private Team mTeam;
    private List<ModuleDrawer> mModuleDrawers;

    /// <summary>
    /// Reads through mTeam, so it can be used only after Start has created the team and assigned
    /// its Ship.
    /// </summary>
    private Ship PreviewShip { get { return this.mTeam.Ship; } }

    void Awake()
    {
        this.mModuleDrawers = new List<ModuleDrawer>(10);
    }

    // Use this for initialization
    IEnumerator Start()
    {

        ModuleDrawer.LoadSharedMaterials();

        this.mTeam = new Team();
        yield return null;

        mTeam.Ship = Game.Current.CreateShip(Vector3.zero, Quaternion.identity);
        // This back-link makes PreviewShip.Team resolve to mTeam, which the crew loop below relies
        // on.
        mTeam.Ship.Team = this.mTeam;
        this.PreviewShip.Direction = 1;

        string path = FileManager.GetGameDataShipDataFolder();

        // The index is zero-padded, so i = 6 gives "playercontest06.team", and i = 10 gives
        // "playercontest10.team".
        for (int i = 6; i <= 10; i++)
        {
            while (!InputWrapper.GetKeyDown(KeyCode.K)) yield return null;

            string fileName = System.IO.Path.Combine(path, string.Format("playercontest{0}.team", i.ToString("00")));

            Debug.Log("Load team: " + fileName);

            // Resets the team before each load so that modules and crew from the previous file do
            // not carry over.
            mTeam.ResetData();
            BellaRo.Utilities.Utility.LoadTeam(mTeam, fileName);
            yield return null;

            ShipDrawer shipDrawer = this.PreviewShip.Drawer;
            // The list is rebuilt for each team, and modules without a drawer are skipped.
            this.mModuleDrawers.Clear();
            for (int j = 0; j < this.PreviewShip.Modules.Count; j++)
            {
                ModuleDrawer drawer = this.PreviewShip.Modules[j].Drawer;
                if (drawer != null)
                {
                    this.mModuleDrawers.Add(drawer);
                }
            }

            for (int j = 0; j < this.PreviewShip.Team.CrewsOnBoard.Count; j++)
            {
                this.PreviewShip.Team.CrewsOnBoard[j].gameObject.SetActive(false);
            }
            for (int j = 0; j < this.mModuleDrawers.Count; j++)
            {
                this.mModuleDrawers[j].SetAlpha(0f);
            }
            for (int j = 0; j < shipDrawer.Ladders.Count; j++)
            {
                shipDrawer.Ladders[j].SetActive(false);
            }
            for (int j = 0; j < shipDrawer.Doors.Count; j++)
            {
                shipDrawer.Doors[j].SetActive(false);
            }


            yield return null;
        }
    }

    /// <summary>
    /// Reloads the same team object through Hangar by GUID; the hiding done in Start is not applied
    /// again here.
    /// </summary>
    public void ReloadPreviewShip(System.Guid guid)
    {
        Hangar.Current.LoadTeam(mTeam, guid);
    }

}
