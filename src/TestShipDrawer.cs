/*
 * Loads a saved team from a binary .team file named by ShipName. It then hides the crew, ladders
 * and doors, registers the ship with the current game, and, when TestAdjustingAlpha is on, pulses
 * the hull and module alpha each frame.
 */
using UnityEngine;
using System.IO;


using System.Collections.Generic;
using BellaRo;

public class TestShipDrawer : MonoBehaviour {

    public string ShipName;

    private Team mTeam;
    private Ship mShip;
    private ShipDrawer mShipDrawer;

    private ShipBodyController mShipBody;

    private List<ModuleDrawer> mModuleDrawers;

    private float mTimer;

    public bool TestAdjustingAlpha;

    void Awake () {
        ModuleDrawer.LoadSharedMaterials();

        mModuleDrawers = new List<ModuleDrawer>(8);

        mTeam = new Team();
        mTeam.ResetData();

        string rootFolder = FileManager.GetGameDataShipDataFolder();
        string filePathName = Path.Combine(rootFolder, string.Format("{0}.team", ShipName));

        // FileMode.Open requires the file to exist. The stream starts with an Int32 version, which
        // RestoreData uses to read the rest.
        using (BinaryReader br = new BinaryReader(File.Open(filePathName, FileMode.Open))) {
            int dataVersion = br.ReadInt32();

            mTeam.RestoreData(br, dataVersion);
        }

        for (int i = 0; i < mTeam.CrewsOnBoard.Count; i++) {
            Crew c = mTeam.CrewsOnBoard[i];
            c.gameObject.SetActive(false);
        }

        mShip = mTeam.Ship;
        mShipDrawer = mShip.Drawer;

        mShipBody = mShipDrawer.ShipBody.GetComponent<ShipBodyController>();

        for (int i = 0; i < mShipDrawer.Ladders.Count; i++) {
            mShipDrawer.Ladders[i].SetActive(false);
        }

        for (int i = 0; i < mShipDrawer.Doors.Count; i++) {
            mShipDrawer.Doors[i].SetActive(false);
        }

        // Modules without a drawer are skipped, so mModuleDrawers can hold fewer entries than the
        // ship has modules.
        for (int i = 0; i < mShip.Modules.Count; i++) {
            ModuleDrawer m = mShip.Modules[i].Drawer;

            if (m != null) {
                mModuleDrawers.Add(m);
            }
        }

        Game.Current.AddAgent(mShip);

        mTimer = 16.0f;
    }

    // Update is called once per frame
    void Update () {
        if (TestAdjustingAlpha) {
            mTimer += Time.deltaTime;

            float freq = 2.0f;

            // PingPong over 2·mTimer swings alpha between 0 and 1 once per second. At the starting
            // mTimer of 16, 2·16 = 32 gives alpha 0.
            float alpha = Mathf.PingPong(freq*mTimer, 1.0f);

            mShipBody.SetAlpha(alpha);

            for (int i = 0; i < mModuleDrawers.Count; i++) {
                // Each drawer is switched to its own material only while IsUsingIndividualMaterial
                // is false, so the switch precedes its first SetAlpha.
                if (!mModuleDrawers[i].IsUsingIndividualMaterial) {
                    mModuleDrawers[i].SwitchToIndividualMaterial();
                }

                mModuleDrawers[i].SetAlpha(alpha);
            }
        }
    }
}
