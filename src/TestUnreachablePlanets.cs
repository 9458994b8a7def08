/*
 * Finds the smallest move radius, starting at 120 and rising in steps of 1, at which every planet
 * beacon in a debug galaxy has at least one other planet beacon of its own grid within that
 * distance. It then logs the result.
 */
using System.Collections.Generic;
using UnityEngine;
using BellaRo;

public class TestUnreachablePlanets : MonoBehaviour {

    // Use this for initialization
    void Start()
    {
        Test();
    }

    private void Test()
    {
        Galaxy galaxy = Galaxy.DebugGalaxy02();

        GalaxyGrid[] grids = galaxy.Grids;

        List<Beacon> unReachablePlanets = new List<Beacon>();

        float moveRadius = 120f;

        
        do {
            unReachablePlanets.Clear();

            for (int i = 0; i < grids.Length; i++) {
                GalaxyGrid grid = grids[i];

                // Neighbours are searched only within this grid. Beacons in other grids never
                // count.
                Beacon[] planetBeacons = grid.GetAllPlanetTypeBeacons();

                Debug.Log("Number of total beacons: " + planetBeacons.Length);

                for (int a = 0; a < planetBeacons.Length; a++) {
                    Beacon beaconA = planetBeacons[a];

                    bool foundOneReachable = false;

                    for (int b = 0; b < planetBeacons.Length; b++) {
                        if (a == b) {
                            continue;
                        }

                        Beacon beaconB = planetBeacons[b];

                        // Distance uses only x and y, with z fixed at 0.
                        Vector3 posa = new Vector3(beaconA.x, beaconA.y, 0f);
                        Vector3 posb = new Vector3(beaconB.x, beaconB.y, 0f);

                        float d = Vector3.Distance(posa, posb);

                        if (d <= moveRadius) {
                            foundOneReachable = true;
                            break;
                        }
                    }

                    if (!foundOneReachable) {
                        unReachablePlanets.Add(beaconA);
                    }
                }
            }

            // Each failing pass widens the radius by 1 and rescans all grids. For example, if the
            // largest nearest-neighbour gap is 130.4, the loop ends at 131.
            if (unReachablePlanets.Count > 0) {
                moveRadius += 1;
            }

        } while (unReachablePlanets.Count > 0);

        // The loop exits only when the list is empty, so this is the first radius that passed.
        Debug.Log("Move radius should be " + moveRadius);

        if (unReachablePlanets.Count > 0) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (Beacon beacon in unReachablePlanets) {
                sb.AppendLine(string.Format("Beacon: {0} {1}", beacon.x, beacon.y));
            }

            Debug.Log("<color=red>Found!</color>\n" + sb);
        }
        else {
            Debug.Log("<color=green>All reachable!</color>");
        }
    }
}
