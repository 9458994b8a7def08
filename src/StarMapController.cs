/*
 * Runs the star map: it keeps a single instance, spawns the player token, rebuilds the galaxy
 * controller on demand and turns mouse positions into navigator arrows or beacons. The beacon
 * queries and balloon methods read GalaxyController.Current and its BeaconControllersInCamera
 * list, which ReloadGalaxy replaces; Start calls ReloadGalaxy one frame after startup with the
 * profile's sector and galaxy. Beacon balloons are pooled in one queue per balloon kind, and each
 * show pass first returns every active balloon to its queue. All balloons render with one material
 * copy, so a single colour change reaches them together.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class StarMapController : MonoBehaviour
{
    /// <summary>
    /// Raised last in ReloadGalaxy, once bookmarks, travel history and static beacons are loaded
    /// and counted.
    /// </summary>
    public event System.Action OnAfterGalaxyLoaded;

    public GameObject PlayerTokenControllerPrefab;
    public GameObject GalaxyControllerPrefab;

    public Camera ControlledCamera;

    /// <summary>
    /// When set, Start deactivates this object after its first galaxy load.
    /// </summary>
    public bool IsDisableAfterFirstStart;

    public GameObject ShopBeaconBalloonPrefab;
    public GameObject HangarBeaconBalloonPrefab;
    public GameObject UnknownBeaconBalloonPrefab;
    public GameObject MainQuestBeaconBalloonPrefab;
    public GameObject MainQuestEliteBeaconBalloonPrefab;
    public GameObject MainQuestBossBeaconBalloonPrefab;
    public GameObject SideQuestBeaconBalloonPrefab;
    public GameObject BountyBeaconBalloonPrefab;
    public GameObject StarGateBeaconBalloonPrefab;
    public GameObject ArenaBeaconBalloonPrefab;

    public Material BeaconBalloonSharedMaterial;
    public Transform BeaconBalloonContainer;

    /// <summary>
    /// Pools of inactive balloons, one per balloon prefab. AcquireBeaconBalloon dequeues from them
    /// and ReleaseBeaconBalloon refills them.
    /// </summary>
    Queue<BeaconBalloonController> mShopBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mHangarBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mUnknownBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mMainQuestBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mMainQuestEliteBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mMainQuestBossBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mSideQuestBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mBountyBeaconBallonsQueue;
    Queue<BeaconBalloonController> mStarGateBeaconBalloonsQueue;
    Queue<BeaconBalloonController> mArenaBeaconBalloonsQueue;

    /// <summary>
    /// Balloons currently shown. HideAllBeaconBallons returns each one to its pool and then empties
    /// the list.
    /// </summary>
    List<BeaconBalloonController> mActivatedBeaconBalloons;
    /// <summary>
    /// Private clone of BeaconBalloonSharedMaterial made in Awake and given to every new balloon.
    /// Changing its alpha therefore affects all balloons without altering the shared asset.
    /// </summary>
    Material mBeaconBalloonMaterial;

    public PlayerTokenController PlayerToken { get; private set; }

    /// <summary>
    /// Set by the first Awake; Instance returns null until then.
    /// </summary>
    private static StarMapController instance;

    public static StarMapController Instance { get { return instance; } }


    /// <summary>
    /// A second instance destroys its own object and skips the rest of Awake, so Instance keeps
    /// pointing at the first one.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Debug.LogWarning("Duplicate StarMapController");
            Destroy(gameObject);
            return;
        }

        instance = this;

        // The token is a child of this object, so Unity destroys it together with this object. It
        // drives the same camera as this controller.
        GameObject newPlayerTokenController = (GameObject)GameObject.Instantiate(PlayerTokenControllerPrefab, Vector3.zero, Quaternion.identity);
        newPlayerTokenController.transform.parent = this.transform;
        this.PlayerToken = newPlayerTokenController.GetComponent<PlayerTokenController>();
        this.PlayerToken.ControlledCamera = ControlledCamera;



        // The capacities are only initial sizes; a queue grows when more balloons of its kind are
        // released.
        this.mShopBeaconBalloonsQueue = new Queue<BeaconBalloonController>(2);
        this.mHangarBeaconBalloonsQueue = new Queue<BeaconBalloonController>(2);
        this.mUnknownBeaconBalloonsQueue = new Queue<BeaconBalloonController>(10);
        this.mMainQuestBeaconBalloonsQueue = new Queue<BeaconBalloonController>(2);
        this.mMainQuestEliteBeaconBalloonsQueue = new Queue<BeaconBalloonController>(1);
        this.mMainQuestBossBeaconBalloonsQueue = new Queue<BeaconBalloonController>(1);
        this.mSideQuestBeaconBalloonsQueue = new Queue<BeaconBalloonController>(1);
        this.mBountyBeaconBallonsQueue = new Queue<BeaconBalloonController>(2);
        this.mStarGateBeaconBalloonsQueue = new Queue<BeaconBalloonController>(2);
        this.mArenaBeaconBalloonsQueue = new Queue<BeaconBalloonController>(4);

        this.mActivatedBeaconBalloons = new List<BeaconBalloonController>(10);

        this.mBeaconBalloonMaterial = GameObject.Instantiate<Material>(this.BeaconBalloonSharedMaterial);
    }

    void OnEnable()
    {
        // Recentres the camera on the player token when the object is re-enabled. The null checks
        // skip this when no galaxy controller exists yet, because OnEnable runs before Start's
        // first load.
        if (ControlledCamera != null && GalaxyController.Current != null)
        {
            GalaxyController.Current.SetCameraPositionToPlayerToken();
        }
    }

    /// <summary>
    /// The old galaxy's token controllers are cleared before its object is destroyed. Bookmarks and
    /// travel history load only after SetGalaxy, and the static beacons are loaded and counted
    /// before CountAllNode, so listeners of OnAfterGalaxyLoaded see a fully counted galaxy.
    /// </summary>
    public void ReloadGalaxy(int sectorID, int galaxyID)
    {
        if (GalaxyController.Current != null)
        {
            GalaxyController.Current.ClearAllGalaxyTokenControllers();
            GameObject.Destroy(GalaxyController.Current.gameObject);
        }

        GameObject newGalaxyController = (GameObject)GameObject.Instantiate(GalaxyControllerPrefab, Vector3.zero, Quaternion.identity);
        newGalaxyController.transform.parent = this.transform;
        // Instantiate placed the galaxy at world zero, and parenting keeps that world position.
        // Resetting the local position puts the galaxy at this controller's origin even when this
        // object is offset.
        newGalaxyController.transform.localPosition = Vector3.zero;

        GalaxyController.Current.SetGalaxy(BellaRo.Galaxy.CreateGalaxy(sectorID, galaxyID));
        GalaxyController.Current.Galaxy.LoadBookMarks();
        GalaxyController.Current.Galaxy.LoadTravelHistoryData();
        GalaxyController.Current.ControlledCamera = ControlledCamera;

        StaticBeaconManager.Current.LoadCurrentGalaxyStaticBeacons(sectorID, galaxyID);
        StaticBeaconManager.Current.CountCurrentBeacon();
        GalaxyController.Current.Galaxy.CountAllNode();

        if (OnAfterGalaxyLoaded != null)
        {
            OnAfterGalaxyLoaded();
        }
    }

    /// <summary>
    /// The first yield delays the load by one frame. The second lets one more frame pass before the
    /// object is deactivated when IsDisableAfterFirstStart is set.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;

        this.ReloadGalaxy(Game.Current.CurrentPlayerProfile.Sector, Game.Current.CurrentPlayerProfile.Galaxy);
        yield return null;

        if (IsDisableAfterFirstStart)
        {
            this.gameObject.SetActive(false);
        }
    }

    public void StartAmbientSound()
    {
        BellaRoMusicPlayer.Instance.DuckOn();
        SystemAudio.Instance.StarmapAmbientStart();
    }

    public void StopAmbientSound()
    {
        // When no SystemAudio instance exists, both the ambient stop and the music unducking are
        // skipped.
        if (SystemAudio.Instance != null)
        {
            BellaRoMusicPlayer.Instance.DuckOff();
            SystemAudio.Instance.StarmapAmbientStop();
        }
    }

    /// <summary>
    /// Casts a ray from the camera through the screen point, out to the far clip plane. It returns
    /// the NavigatorController only when the first collider hit is tagged NavigateArrow. A miss,
    /// any other tag, or a tagged object without the component gives null.
    /// </summary>
    public NavigatorController GetNavigatorControllerFromMousePosition(Vector3 mousePosition)
    {
        Ray screenCenterRay = ControlledCamera.ScreenPointToRay(mousePosition);
        RaycastHit rayCastInfo;

        bool raycast = Physics.Raycast(screenCenterRay, out rayCastInfo, ControlledCamera.farClipPlane);

        if (raycast == true && rayCastInfo.collider.gameObject.tag == "NavigateArrow")
        {
            return rayCastInfo.collider.gameObject.GetComponent<NavigatorController>();
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Scans the camera's beacons from the end of the list and keeps every beacon whose
    /// screen-space hit window contains InputWrapper.MousePosition. Among those, it picks the
    /// beacon nearest to the mouse projected to that beacon's depth, measured by squared world
    /// distance. Returns false with Beacon.Empty when no beacon qualifies.
    /// </summary>
    public bool GetBeaconFromMousePosition(Vector3 mousePosition, out BellaRo.Beacon beacon)
    {
        Vector3 mouseInWorldPos = ControlledCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, -ControlledCamera.transform.position.z));

        int detectedBeaconControllerIndex = -1;
        List<BeaconController> controllerInCam = GalaxyController.Current.BeaconControllersInCamera;

        float shortestDis = float.MaxValue;

        for (int i = controllerInCam.Count - 1; i >= 0; --i)
        {
            // Beacons whose material alpha is below 0.4 cannot be picked.
            if (controllerInCam[i].gameObject.GetComponent<Renderer>().sharedMaterial.color.a < 0.4f)
            {
                continue;
            }

            Bounds bounds = controllerInCam[i].GetComponent<Renderer>().bounds;
            Vector3 boundMax = bounds.max;
            Vector3 boundMin = bounds.min;

            Vector3 boundMaxInScreen = ControlledCamera.WorldToScreenPoint(boundMax);
            Vector3 boundMinInScreen = ControlledCamera.WorldToScreenPoint(boundMin);
            // The on-screen size of the beacon comes from projecting the opposite corners of its
            // world bounds.
            Vector3 boundSizeInScreen = boundMaxInScreen - boundMinInScreen;

            float mousePosInScreenSpaceX = InputWrapper.MousePosition.x;
            float mousePosInScreenSpaceY = InputWrapper.MousePosition.y;
            // z of object to screen and object to camera distance (forward distance) is same
            // project input to godViewConnector plane to get point in 3d space
            float forwardDistance = controllerInCam[i].transform.position.z - ControlledCamera.transform.position.z;
            Vector3 mousePosInWorldSpace = ControlledCamera.ScreenToWorldPoint(new Vector3(mousePosInScreenSpaceX, mousePosInScreenSpaceY, forwardDistance));

            Vector3 beaconPosInWorldSpace = controllerInCam[i].transform.position;
            Vector3 beaconPosInScreenSpace = ControlledCamera.WorldToScreenPoint(beaconPosInWorldSpace);

            float mouseToBeaconInScreenSpaceX = beaconPosInScreenSpace.x - InputWrapper.MousePosition.x;
            float mouseToBeaconInScreenSpaceY = beaconPosInScreenSpace.y - InputWrapper.MousePosition.y;

            // The window extends a full bounds size on each side of the beacon's screen centre,
            // not half of it. For a beacon centred at x 200 that spans 30 px on screen, the mouse
            // is accepted from x 170 to 230, both exclusive.
            if (mouseToBeaconInScreenSpaceX > -boundSizeInScreen.x && mouseToBeaconInScreenSpaceX < boundSizeInScreen.x)
            {
                if (mouseToBeaconInScreenSpaceY > -boundSizeInScreen.y && mouseToBeaconInScreenSpaceY < boundSizeInScreen.y)
                {
                    {
                        // project screen to world point instead of using beacon world pos.
                        float len = (mousePosInWorldSpace - beaconPosInWorldSpace).sqrMagnitude;
                        // Because the comparison is strict, a tie keeps the beacon found first,
                        // which is the one with the higher list index since the scan runs
                        // backwards.
                        if (len < shortestDis)
                        {
                            shortestDis = len;
                            detectedBeaconControllerIndex = i;
                        }
                    }
                }
            }
        }

        if (detectedBeaconControllerIndex >= 0)
        {
            beacon = controllerInCam[detectedBeaconControllerIndex].Beacon;
            return true;
        }
        else
        {
            beacon = BellaRo.Beacon.Empty;
            return false;
        }
    }

    /// <summary>
    /// Applies the same window test as GetBeaconFromMousePosition, but without the alpha filter and
    /// without a nearest choice. It returns the first match scanning from the end of the list, or
    /// null when nothing matches.
    /// </summary>
    public BeaconController GetBeaconControllerFromMousePosition(Vector3 mousePosition)
    {
        Vector3 mouseInWorldPos = ControlledCamera.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, -ControlledCamera.transform.position.z));

        int detectedBeaconControllerIndex = -1;
        List<BeaconController> controllerInCam = GalaxyController.Current.BeaconControllersInCamera;
        for (int i = controllerInCam.Count - 1; i >= 0; --i)
        {
            Bounds bounds = controllerInCam[i].GetComponent<Renderer>().bounds;
            Vector3 boundMax = bounds.max;
            Vector3 boundMin = bounds.min;

            Vector3 boundMaxInScreen = ControlledCamera.WorldToScreenPoint(boundMax);
            Vector3 boundMinInScreen = ControlledCamera.WorldToScreenPoint(boundMin);
            Vector3 boundSizeInScreen = boundMaxInScreen - boundMinInScreen;

            Vector3 beaconPosInWorldSpace = controllerInCam[i].transform.position;
            Vector3 beaconPosInScreenSpace = ControlledCamera.WorldToScreenPoint(beaconPosInWorldSpace);

            float mouseToBeaconInScreenSpaceX = beaconPosInScreenSpace.x - InputWrapper.MousePosition.x;
            float mouseToBeaconInScreenSpaceY = beaconPosInScreenSpace.y - InputWrapper.MousePosition.y;

            if (mouseToBeaconInScreenSpaceX > -boundSizeInScreen.x && mouseToBeaconInScreenSpaceX < boundSizeInScreen.x)
            {
                if (mouseToBeaconInScreenSpaceY > -boundSizeInScreen.y && mouseToBeaconInScreenSpaceY < boundSizeInScreen.y)
                {
                    {
                        detectedBeaconControllerIndex = i;
                        break;
                    }
                }
            }
        }

        if (detectedBeaconControllerIndex >= 0)
        {
            return controllerInCam[detectedBeaconControllerIndex];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Hides every balloon first, so repeated calls never stack balloons. In this loop, Normal
    /// beacons are always skipped. Unvisited shops are skipped when HideShopBeaconCondition holds,
    /// and visited shops always get a balloon.
    /// </summary>
    public void ShowBeaconBalloonsForAllBeaconsInRange()
    {
        this.HideAllBeaconBallons();

        List<BeaconController> beaconsInCamera = GalaxyController.Current.BeaconControllersInCamera;

        for (int i = 0; i < beaconsInCamera.Count; ++i)
        {
            if (beaconsInCamera[i].Beacon.GetPlanetType() == GSFSchema.Planet.PBG_Planet_Type.Normal)
            {
                // Normal beacons get no balloon
                continue;
            }
            else if (beaconsInCamera[i].Beacon.GetPlanetType() == GSFSchema.Planet.PBG_Planet_Type.Shop)
            {
                if (!GalaxyController.Current.Galaxy.IsBeaconVisited(beaconsInCamera[i].Beacon))
                {
                    if (BellaRo.Beacon.HideShopBeaconCondition(beaconsInCamera[i].Beacon))
                    {
                        // Hide shop balloon for the first time visit
                        // OR have not unlock yet
                        continue;
                    }
                    else
                    {
                        // Show
                    }
                }
                else
                {
                    // Show
                }
            }

            BeaconBalloonController newBalloon = this.AcquireBeaconBalloon(beaconsInCamera[i].Beacon);
            newBalloon.gameObject.SetActive(true);
            Vector3 balloonPos = beaconsInCamera[i].transform.position;
            // The balloon sits 0.3 units above the beacon, at a fixed z of -0.1 whatever the
            // beacon's depth.
            balloonPos.y += 0.3f;
            balloonPos.z = -0.1f;
            newBalloon.transform.position = balloonPos;
            // Assigning the parent keeps the world position just set.
            newBalloon.transform.parent = this.BeaconBalloonContainer;
            mActivatedBeaconBalloons.Add(newBalloon);
        }

        // Apply material
        Color beaconBalloonSharedMaterialColor = mBeaconBalloonMaterial.color;
        // Restores the shared balloon material to full opacity, so all balloons become opaque at
        // once, whatever alpha it had before.
        beaconBalloonSharedMaterialColor.a = 1;
        mBeaconBalloonMaterial.color = beaconBalloonSharedMaterialColor;
    }

    /// <summary>
    /// Each released balloon is deactivated and queued; clearing the list afterwards avoids
    /// changing it while it is being iterated.
    /// </summary>
    public void HideAllBeaconBallons()
    {
        for (int i = 0; i < mActivatedBeaconBalloons.Count; i++)
        {
            this.ReleaseBeaconBalloon(mActivatedBeaconBalloons[i]);
        }
        mActivatedBeaconBalloons.Clear();
    }

    /// <summary>
    /// Chooses a pool from the beacon's planet type and reuses a balloon from it when one is
    /// available. Otherwise it instantiates the matching prefab, stamps the planet type on it and
    /// gives it the shared material. A planet type that matches no pool returns null.
    /// </summary>
    private BeaconBalloonController AcquireBeaconBalloon(BellaRo.Beacon beacon)
    {
        Queue<BeaconBalloonController> beaconBalloonQueue = null;
        int beaconPlanetType = beacon.GetPlanetType();

        if (beaconPlanetType == GSFSchema.Planet.PBG_Planet_Type.Normal)
        {
            beaconBalloonQueue = mUnknownBeaconBalloonsQueue;

            // Unknown beacon (mean player not come yet), type this beacon is marked for user.
            if (GalaxyController.Current.Galaxy.HasBookmarked(beacon))
            {
                BellaRo.BeaconBookmark bookmark = null;
                // Only a mission bookmark that does not remove itself on mission end changes the
                // pool. Its marker type then selects the main quest, elite, boss, bounty or side
                // quest pool; any other marker keeps the unknown pool.
                if (GalaxyController.Current.Galaxy.TryGetBookmark(beacon, out bookmark) && bookmark.IsAnyTypeOfBookmarkMission() && !bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
                {
                    if (bookmark.MarkerType == BellaRo.Settings.BEACON_MARKER_NORMAL)
                    {
                        // Main quest
                        beaconBalloonQueue = mMainQuestBeaconBalloonsQueue;
                    }
                    else if (bookmark.MarkerType == BellaRo.Settings.BEACON_MARKER_ELITE)
                    {
                        // Main Quest Elite
                        beaconBalloonQueue = mMainQuestEliteBeaconBalloonsQueue;
                    }
                    else if (bookmark.MarkerType == BellaRo.Settings.BEACON_MARKER_BOSS)
                    {
                        // Main Quest BOSS
                        beaconBalloonQueue = mMainQuestBossBeaconBalloonsQueue;
                    }
                    else if (bookmark.MarkerType == BellaRo.Settings.BEACON_MARKER_BOUNTY)
                    {
                        // Bounty
                        beaconBalloonQueue = mBountyBeaconBallonsQueue;
                    }
                    else if (bookmark.MarkerType == BellaRo.Settings.BEACON_MARKER_SIDEQUEST)
                    {
                        // side quest
                        beaconBalloonQueue = mSideQuestBeaconBalloonsQueue;
                    }
                }
            }
        }
        else if (beaconPlanetType == GSFSchema.Planet.PBG_Planet_Type.Hangar)
        {
            beaconBalloonQueue = mHangarBeaconBalloonsQueue;
        }
        else if (beaconPlanetType == GSFSchema.Planet.PBG_Planet_Type.Shop)
        {
            beaconBalloonQueue = mShopBeaconBalloonsQueue;
        }
        else if (beaconPlanetType == GSFSchema.Planet.PBG_Planet_Type.StarGate)
        {
            beaconBalloonQueue = mStarGateBeaconBalloonsQueue;
        }
        else if (beaconPlanetType == GSFSchema.Planet.PBG_Planet_Type.Arena)
        {
            beaconBalloonQueue = mArenaBeaconBalloonsQueue;
        }

        if (beaconBalloonQueue != null && beaconBalloonQueue.Count > 0)
        {
            BeaconBalloonController balloon = beaconBalloonQueue.Dequeue();

            // IsMainQuest is set on reused balloons too. For Normal-type balloons,
            // ReleaseBeaconBalloon relies on this flag to send a balloon back to either the main
            // quest pool or the unknown pool.
            if (beaconBalloonQueue == mMainQuestBeaconBalloonsQueue)
            {
                balloon.IsMainQuest = true;
            }
            else
            {
                balloon.IsMainQuest = false;
            }

            return balloon;
        }

        GameObject prefab = null;
        if (beaconBalloonQueue == mMainQuestBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.MainQuestBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mMainQuestEliteBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.MainQuestEliteBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mMainQuestBossBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.MainQuestBossBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mSideQuestBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.SideQuestBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mBountyBeaconBallonsQueue)
        {
            prefab = GameObject.Instantiate(this.BountyBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mUnknownBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.UnknownBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mHangarBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.HangarBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mShopBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.ShopBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mStarGateBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.StarGateBeaconBalloonPrefab);
        }
        else if (beaconBalloonQueue == mArenaBeaconBalloonsQueue)
        {
            prefab = GameObject.Instantiate(this.ArenaBeaconBalloonPrefab);
        }

        if (prefab != null)
        {
            BeaconBalloonController newBalloon = prefab.GetComponent<BeaconBalloonController>();
            newBalloon.PlanetType = beaconPlanetType;

            if (beaconBalloonQueue == mMainQuestBeaconBalloonsQueue)
            {
                newBalloon.IsMainQuest = true;
            }
            else
            {
                newBalloon.IsMainQuest = false;
            }

            newBalloon.GetComponent<Renderer>().material = this.mBeaconBalloonMaterial;
            return newBalloon;
        }

        return null;
    }

    /// <summary>
    /// Routes a balloon by the PlanetType stamped when it was created. For Normal-type balloons,
    /// IsMainQuest chooses between the main quest and unknown pools.
    /// </summary>
    private void ReleaseBeaconBalloon(BeaconBalloonController beaconBalloon)
    {
        beaconBalloon.gameObject.SetActive(false);

        if (beaconBalloon.PlanetType == GSFSchema.Planet.PBG_Planet_Type.Normal)
        {
            if (beaconBalloon.IsMainQuest)
            {
                this.mMainQuestBeaconBalloonsQueue.Enqueue(beaconBalloon);
            }
            else
            {
                this.mUnknownBeaconBalloonsQueue.Enqueue(beaconBalloon);
            }
        }
        else if (beaconBalloon.PlanetType == GSFSchema.Planet.PBG_Planet_Type.Hangar)
        {
            this.mHangarBeaconBalloonsQueue.Enqueue(beaconBalloon);
        }
        else if (beaconBalloon.PlanetType == GSFSchema.Planet.PBG_Planet_Type.Shop)
        {
            this.mShopBeaconBalloonsQueue.Enqueue(beaconBalloon);
        }
        else if (beaconBalloon.PlanetType == GSFSchema.Planet.PBG_Planet_Type.StarGate)
        {
            this.mStarGateBeaconBalloonsQueue.Enqueue(beaconBalloon);
        }
        else if (beaconBalloon.PlanetType == GSFSchema.Planet.PBG_Planet_Type.Arena)
        {
            this.mArenaBeaconBalloonsQueue.Enqueue(beaconBalloon);
        }
    }


    /// <summary>
    /// Editor-only aid that outlines the renderer bounds the mouse hit tests use for each beacon in
    /// camera view.
    /// </summary>
    void OnDrawGizmos()
    {
        if (GalaxyController.Current == null)
        {
            return;
        }

        List<BeaconController> beaconControllerInCam = GalaxyController.Current.BeaconControllersInCamera;

        for (int i = beaconControllerInCam.Count - 1; i >= 0; --i)
        {
            // Unity reports destroyed components as equal to null, so this check skips beacon
            // controllers that were destroyed but are still listed.
            if (beaconControllerInCam[i] == null)
            {
                continue;
            }

            Renderer renderer = beaconControllerInCam[i].GetComponent<Renderer>();
            Bounds bounds = renderer.bounds;
            Vector3 boundMax = bounds.max;
            Vector3 boundMin = bounds.min;

            Gizmos.DrawWireCube(bounds.center, bounds.size);
        }
    }
}
