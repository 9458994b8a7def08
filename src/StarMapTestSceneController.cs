/*
 * Sets up a star map for testing: after half a second, Start refreshes the star map UI, searches
 * for beacons around (50000, 50000) with a growing size, places the player token on the first one
 * found and moves the camera to it. Two Inspector flags, polled in Update and reset after use,
 * bookmark a random visible beacon or the beacon nearest the player.
 */
using UnityEngine;
using System.Collections;

using BellaRo;

public class StarMapTestSceneController : MonoBehaviour
{
    public StarMapController StarMapController;
    public bool TestAddBeaconBookmark;
    public float MinimumRangeToAddMission;
    public bool TestAddBookmarkToNeareatBeacon;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        StarMapUI.Current.gameObject.SetActive(false);
        // Deactivating and reactivating the UI runs its OnDisable and OnEnable handlers.
        StarMapUI.Current.gameObject.SetActive(true);

        System.Collections.Generic.List<Beacon> result = new System.Collections.Generic.List<Beacon>();
        float range = 0.0f;
        // The last two components start at 100 and grow by 10 each pass, e.g. 100, 110, 120, until
        // a beacon is found or range passes 100000.
        while(result.Count == 0 && range <= 100000.0f)
        {
            GalaxyController.Current.Galaxy.FindBeacons(new Vector4(50000, 50000, 100 + range, 100 + range), result, false);

            range += 10.0f;
        }

        if(StarMapController.PlayerToken.enabled == false)
        {
            StarMapController.PlayerToken.enabled = true;
        }

        StarMapController.PlayerToken.SetStartBeacon(1, 1, result[0]);

        var pos = new Vector2((float)Game.Current.PlayerToken.Beacon.x, (float)Game.Current.PlayerToken.Beacon.y);
        // The target is the beacon position scaled by 0.03, e.g. (50000, 50000) gives (1500,
        // 1500).
        GalaxyController.Current.MoveCameraToTarget(pos * 0.03f, 0.5f);
    }

    void Update()
    {
        if(TestAddBeaconBookmark)
        {
            TestBeaconBookmarks();
            TestAddBeaconBookmark = false;
        }

        if (TestAddBookmarkToNeareatBeacon)
        {
            TestAddBookmarkToNearestBeacon();
            TestAddBookmarkToNeareatBeacon = false;
        }
    }

    void TestAddBookmarkToNearestBeacon()
    {
        var targetBeacon = Game.Current.PlayerToken.Beacon;
        // The search radius is at least 100, e.g. 40 gives 100 and 250 gives 250.
        var range = Mathf.Max(100.0f, MinimumRangeToAddMission);
        var nearestBeacon = GalaxyController.Current.Galaxy.FindNearestBeacon(targetBeacon, range, true);
        if (nearestBeacon != null)
        {
            var bookmark = GalaxyController.Current.Galaxy.AddBeaconBookmark(nearestBeacon.Value, "Test mission", 2, false);
            bookmark.MissionName = "Test mission";
        }
    }

    void TestBeaconBookmarks()
    {
        Beacon beacon;
        int index = 0;
        // Counts tries; the loop below stops when it runs out, and it also decides whether
        // a bookmark is added.
        int timeLimit = GalaxyController.Current.BeaconControllersInCamera.Count;
        do
        {
            // Picks random visible beacons until one is a blank planet or is already bookmarked.
            index = UnityEngine.Random.Range(0, GalaxyController.Current.BeaconControllersInCamera.Count);
            beacon = GalaxyController.Current.BeaconControllersInCamera[index].Beacon;

            timeLimit -= 1;
        }
        while (timeLimit > 0 && beacon.GetPlanetType() != Settings.PLANET_BLANK && !GalaxyController.Current.Galaxy.HasBookmarked(beacon));

        // timeLimit is decremented before the loop test, so with three visible beacons a bookmark
        // is added only when the first or second try stops the loop.
        if (timeLimit > 0)
        {
            GalaxyController.Current.Galaxy.AddBeaconBookmark(
                beacon, 
                beacon.key.ToString(), 
                1,
                false);
        }
    }
}
