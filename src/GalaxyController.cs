/*
 * Drives the star-map view in Unity. It builds one grid controller per galaxy grid and keeps pools
 * of cells, beacons and navigator markers. Each frame it moves the camera from touch input and
 * keeps the view centre inside a 45-unit square. It then feeds the visible area to the grids and
 * collects the beacons in view. Bookmark events from the Galaxy take navigators from the pool and
 * return them to it. Galaxy and the grid list are set only by SetGalaxy, so it has to run before
 * Start and Update use them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BellaRo;
using BellaRo.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;


    public class GalaxyController : MonoBehaviour {

        /// <summary>
        /// Glide time used by MoveCameraToTarget when no time is given, or when zero is passed.
        /// </summary>
        private const float DEFAULT_CAMERA_TRANSFORM_TIME = 0.5f;
        /// <summary>
        /// Clamp range for the perspective camera's z. The camera sits at negative z looking at the
        /// z = 0 plane, so -10 is the closest zoom and -3000 the farthest.
        /// </summary>
        public const float MAX_Z = -10f;
        public const float MIN_Z = -3000f;

        /// <summary>
        /// Holds one controller per entry of Galaxy.Grids, created in SetGalaxy; Update walks it
        /// every frame.
        /// </summary>
        private List<GalaxyGridController> mGrids;
        public Galaxy Galaxy;
        /// <summary>
        /// Set in Awake. DequeueOrInstantiateBeacon reads the galaxy through it rather than through
        /// this.
        /// </summary>
        public static GalaxyController Current;

        public Transform container;
        public GameObject navigatorPrefab;
        public Camera ControlledCamera;

        public GameObject EnemyTokenPrefab;
        public GameObject RemoteUserTokenPrefab;

        /// <summary>
        /// Rebuilt by ReloadBeaconControllersInCamera from every loaded cell's planets that lie
        /// inside the padded camera bounds.
        /// </summary>
        public List<BeaconController> BeaconControllersInCamera;

        /// <summary>
        /// Idle navigators. Start fills it with 8, and AcquireNavigator creates another whenever it
        /// is empty.
        /// </summary>
        private List <NavigatorController> mNavigatorPool;
        /// <summary>
        /// Every navigator handed out by AcquireNavigator, including the star gate one, not only
        /// bookmark navigators; GetNavigatorControllerAtIndex indexes into it.
        /// </summary>
        private List <NavigatorController> mInUsedBookmarkNavigators;

        /// <summary>
        /// Pan velocity in world units per second, taken from the last drag and decayed while no
        /// finger is down.
        /// </summary>
        private Vector3 mCameraSpeed = Vector3.zero;
        
        public Material StarsMaterial;
        public Material NebulaMaterial;
        public Material BeaconMaterial;

        public GameObject BeaconPrefab;
        public GameObject ShopBeaconPrefab;
        public GameObject HangarBeaconPrefab;
        public GameObject MissionBeaconPrefab;
        public GameObject StarGateBeaconPrefab;
        public GameObject ArenaBeaconPrefab;

        public GameObject[] StarsPrefabs;
        public GameObject[] NebulaPrefabs;

        private GameObject mCellPrefab;

        /// <summary>
        /// One pool per beacon look. Index 0 is plain, 1 mission, 2 hangar, 3 shop, 4 star gate and
        /// 5 arena. Nebula prefabs follow from 6, then stars prefabs. A controller's PoolId stores
        /// its index so EnqueueBeacon can return it to the same pool.
        /// </summary>
        private ResourcePool<BeaconController>[] mBeaconPools;
        private ResourcePool<GalaxyCellController> mCellPool;

        private List<GalaxyEnemyTokenController> mEnemyTokenControllers;
        private List<GalaxyRemoteUserTokenController> mRemoteUserTokenControllers;

        /// <summary>
        /// MoveCameraToTarget sets this glide state, and Update advances it with mTransformTimer.
        /// </summary>
        private Vector3 mTargetCameraPosition;
        private Vector3 mStartCameraPosition;
        private bool mNeedTransformCamera;
        private float mTransformTime;
        private float mTransformTimer;

        /// <summary>
        /// World-space view bounds at z = 0, padded by one unit on each side. UpdateCameraBoundary
        /// recomputes them every frame.
        /// </summary>
        private Vector3 mCameraBoundaryTopRight;
        private Vector3 mCameraBoundaryBottomLeft;

        public Vector3 CameraBoundaryTopRight
        {
            get { return mCameraBoundaryTopRight; }
        }

        public Vector3 CameraBoundaryBottomLeft
        {
            get { return mCameraBoundaryBottomLeft; }
        }

        private Dictionary<string, Material> mBeaconFadableMaterialPool;
        private Plane mRaycastPlane;
        /// <summary>
        /// Set when the first star gate beacon gets its navigator, so later star gate beacons do
        /// not take another one.
        /// </summary>
        bool _isAlreadyAssignNaviToStargate = false;

        void Awake()
        {
            Current = this;
            mNavigatorPool = new List<NavigatorController>(8);
            mInUsedBookmarkNavigators = new List<NavigatorController>(8);

            mCellPrefab = Resources.Load("Prefab/Galaxy/Cell") as GameObject;

            // Six fixed pools plus one per nebula and stars prefab, matching the type numbers
            // chosen in DequeueOrInstantiateBeacon. Both prefab arrays must be assigned before
            // Awake.
            mBeaconPools = new ResourcePool<BeaconController>[6 + NebulaPrefabs.Length + StarsPrefabs.Length];
            for (int i = mBeaconPools.Length - 1; i >= 0; i--)
            {
                mBeaconPools[i] = new ResourcePool<BeaconController>(16);
            }

            mCellPool = new ResourcePool<GalaxyCellController>(16);
            mBeaconFadableMaterialPool = new Dictionary<string, Material>(6);

            mRaycastPlane = new Plane(Vector3.back, 0f);
        }

        /// <summary>
        /// Linear fit from visible width to camera z, computed on the first perspective zoom. A
        /// ratio of 0 means it is not fitted yet.
        /// </summary>
        float mScaleToZRatio;
        float mScaleToZOffset;
        /// <summary>
        /// The z that a perspective zoom is heading for; 0 means no zoom is pending.
        /// </summary>
        float mCameraTargetZ;


        /// <summary>
        /// Unhooks the bookmark events from the previous galaxy first, so its changes no longer
        /// reach this controller's navigators.
        /// </summary>
        public void SetGalaxy(Galaxy galaxy)
        {
            if (Galaxy != null)
            {
                Galaxy.OnBeaconBookmarkAdded -= Galaxy_OnBeaconBookmarkAdded;
                Galaxy.OnBeaconBookmarkRemoved -= Galaxy_OnBeaconBookmarkRemoved;
            }
            Galaxy = galaxy;

            if (mGrids == null)
            {
                mGrids = new List<GalaxyGridController>();
            }
            mGrids.Clear();

            if (BeaconControllersInCamera == null)
            {
                BeaconControllersInCamera = new List<BeaconController>(64);
            }
            BeaconControllersInCamera.Clear();

            Vector3 position = transform.position;
            GameObject gridPrefab = Resources.Load("Prefab/Galaxy/Grid") as GameObject;
            // Each grid prefab is parented here at local origin, so all grids share this object's
            // position.
            for (int i = 0; i < Galaxy.Grids.Length; i++)
            {
                GameObject gridObj = Instantiate(gridPrefab, position, Quaternion.identity) as GameObject;
                GalaxyGridController gridController = gridObj.GetComponent<GalaxyGridController>();
                gridController.Grid = Galaxy.Grids[i];
                gridObj.transform.parent = transform;
                gridObj.transform.localPosition = Vector3.zero;
                mGrids.Add(gridController);
            }

            // Token lists start empty on every call.
            mEnemyTokenControllers = new List<GalaxyEnemyTokenController>(10);
            mRemoteUserTokenControllers = new List<GalaxyRemoteUserTokenController>(10);
            // Subscribed last, after the grids exist.
            Galaxy.OnBeaconBookmarkAdded += Galaxy_OnBeaconBookmarkAdded;
            Galaxy.OnBeaconBookmarkRemoved += Galaxy_OnBeaconBookmarkRemoved;
        }

        void Start()
        {
            UpdateCameraBoundary();
            for (int i = 0; i < 8; i++)
            {
                // Spawned far off-screen at x = 1e6 and inactive, so the pre-warmed navigators are
                // never seen until AcquireNavigator hands them out and the caller activates them.
                GameObject gameObj = Instantiate(navigatorPrefab, new Vector3(1e6f, 0, 0), Quaternion.identity) as GameObject;
                gameObj.transform.parent = transform;
                gameObj.SetActive(false);
                NavigatorController navi = gameObj.GetComponent<NavigatorController>();
                navi.controlledCamera = ControlledCamera;
                mNavigatorPool.Add(navi);
            }

            // Gives every bookmark that already exists a navigator, since the added event only
            // covers later bookmarks.
            SyncNavigatorWithBeaconBookmarks();
        }

        public GalaxyCellController DequeueOrInstantiateCell(Vector3 position, Quaternion rotation)
        {
            // Position and rotation only matter for a newly created cell. A cell taken from the
            // pool keeps its old transform for the caller to set. Because an empty pool is
            // refilled first, a cell is always returned.
            if (mCellPool.IsEmpty())
            {
                GameObject cellObj = Instantiate(mCellPrefab, position, rotation) as GameObject;
                mCellPool.Add(cellObj.GetComponent<GalaxyCellController>());
            }
            return mCellPool.Dequeue();
        }

        public void EnqueueCell(GalaxyCellController cell)
        {
            mCellPool.Enqueue(cell);
        }

        public BeaconController DequeueOrInstantiateBeacon(Beacon beacon, Vector3 position, Quaternion rotation)
        {
            GameObject prefab = null;
            int type = 0;

            int beaconType = beacon.GetBeaconType();
            bool isVisited = false;
            bool isBookmarked = false;
            
            BeaconBookmark bookmark = null;
            if (beaconType == Settings.BEACON_NEBULA)
            {
                // Integer division picks a prefab from the key. For example, key 37 with three
                // nebula prefabs gives 37 / 16 = 2, and 2 % 3 = 2. That selects NebulaPrefabs[2]
                // and pool 8.
                int index = (beacon.key / 16) % NebulaPrefabs.Length;
                prefab = NebulaPrefabs[index];
                type = 6 + index;
            }
            else if(beaconType == Settings.BEACON_STARS)
            {
                int index = (beacon.key / 16) % (StarsPrefabs.Length);
                prefab = StarsPrefabs[index];
                type = 6 + NebulaPrefabs.Length + index;
            }
            else
            {
                // For planets, a bookmark takes precedence over the planet type. Only
                // non-temporary mission bookmarks get the mission prefab; every other bookmarked
                // beacon looks plain.
                int planetType = beacon.GetPlanetType();
                isBookmarked = Galaxy.TryGetBookmark(beacon, out bookmark);
                

                isVisited = Current.Galaxy.IsBeaconVisited(beacon);

                if (isBookmarked)
                {
                    if (bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
                    {
                        type = 0;
                        prefab = BeaconPrefab;
                    }
                    else
                    {
                        if (bookmark.BookmarkType == Settings.BOOKMARK_TYPE_MISSION)
                        {
                            type = 1;
                            prefab = MissionBeaconPrefab;
                        }
                        else
                        {
                            type = 0;
                            prefab = BeaconPrefab;
                        }
                    }
                }
                else if (planetType == Settings.PLANET_BLANK)
                {
                    type = 0;
                    prefab = BeaconPrefab;
                }
                else if (planetType == Settings.PLANET_STARGATE)
                {
                    type = 4;
                    prefab = StarGateBeaconPrefab;

                    // Only the first star gate beacon built by this controller gets a navigator
                    // titled "Star Gate". The UI labels are then resynced to show it.
                    if (!_isAlreadyAssignNaviToStargate)
                    {
                        AssignNavigatorForTargetBeacon(beacon, "Star Gate", true, false);
                        _isAlreadyAssignNaviToStargate = true;
                        StarMapUI.Current.SyncNavigatorControllerLabels();
                    }
                }
                else if (planetType == Settings.PLANET_HANGAR)
                {
                    type = 2;
                    prefab = HangarBeaconPrefab;
                }
                else if (planetType == Settings.PLANET_ARENA)
                {
                    type = 5;
                    prefab = ArenaBeaconPrefab;
                }
                else if (planetType == Settings.PLANET_SHOP)
                {
                    bool hideShop = false;

                    // The hide condition is checked only for unvisited shops, so a visited shop
                    // always shows the shop prefab. A hidden shop shares pool 0 with plain
                    // beacons.
                    if (!isVisited)
                    {
                        hideShop = Beacon.HideShopBeaconCondition(beacon);
                    }

                    if (hideShop)
                    {
                        type = 0;
                        prefab = BeaconPrefab;
                    }
                    else
                    {
                        type = 3;
                        prefab = ShopBeaconPrefab;
                    }

                }
                else
                {
                    type = 0;
                    prefab = BeaconPrefab;
                }
            }
            

            ResourcePool<BeaconController> pool = mBeaconPools[type];

            // PoolId and BeaconType are written only when a controller is created. A reused
            // controller keeps them from its pool, which serves a single type.
            if (pool.IsEmpty())
            {
                GameObject beaconObj = Instantiate(prefab, position, rotation) as GameObject;
                BeaconController controller = beaconObj.GetComponent<BeaconController>();
                controller.PoolId = type;
                controller.BeaconType = beaconType;
                pool.Add(controller);
            }

            BeaconController newBeacon = pool.Dequeue();
            newBeacon.Beacon = beacon;

            VisitableBeacon visitableBeacon = newBeacon.GetComponent<VisitableBeacon>();
            if (visitableBeacon != null)
        {
                bool isBeaconVisited = Current.Galaxy.IsBeaconVisited(beacon);
                visitableBeacon.SetBeacon(Game.Current.CurrentPlayerProfile.Sector, beacon, isBeaconVisited);
                // Only plain, unbookmarked beacons use the fadable material. Its alpha follows the
                // zoom through GetBeaconAlpha; every other visitable beacon is switched back to
                // the normal material.
                if (!isBookmarked && type == 0 )
                {
                    visitableBeacon.SwitchToFadableMaterial();
                }
                else
                {
                    visitableBeacon.SwitchToNormalMaterial();
                }
            }

            // Scale is reset before scaling, so a pooled controller does not compound the factor
            // across reuses.
            newBeacon.ResetToOriginalScale();
            if (newBeacon.Beacon.GetPlanetType() == Settings.PLANET_BLANK && !isBookmarked)
            {
                // Blank, unbookmarked planets vary in size by the last digit of the key. For
                // example, key 37 gives 1 + 0.065 × 7 = 1.455; for non-negative keys the factor
                // runs from 1 to 1.585.
                float scale = 1f + 0.065f * (newBeacon.Beacon.key % 10);
                newBeacon.ScaleBy(scale);
            }

            return newBeacon;
        }

        public void EnqueueBeacon(BeaconController beacon)
        {
            // Relies on PoolId having been set when the controller was created in
            // DequeueOrInstantiateBeacon.
            mBeaconPools[beacon.PoolId].Enqueue(beacon);
        }

        public void SyncNavigatorWithBeaconBookmarks()
        {
            // The list is null only before Awake, and then there is nothing to sync.
            if (mInUsedBookmarkNavigators == null)
            {
                return;
            }

            // Skips temporary bookmarks. A bookmark counts as covered if any in-use navigator
            // targets the same beacon object, including the star gate navigator. Only uncovered
            // bookmarks get a navigator and an update notice.
            for (int i = 0; i < Galaxy.Bookmarks.Count; i++)
            {
                BeaconBookmark bookmark = Galaxy.Bookmarks.ElementAt(i);
                if (bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
                {
                    continue;
                }

                bool isBeaconBookmarkNaviExist = false;
                for (int j = 0; j < mInUsedBookmarkNavigators.Count; j++)
                {
                    if (mInUsedBookmarkNavigators[j].TargetBeacon == bookmark.Beacon)
                    {
                        isBeaconBookmarkNaviExist = true;
                        break;
                    }
                }

                if (!isBeaconBookmarkNaviExist)
                {
                    AssignNavigatorForBeaconBookmark(bookmark);
                    bookmark.NotifyUpdate();
                }
            }
        }

        public int GetNumberOfInUseNavigatorControllers()
        {
            return mInUsedBookmarkNavigators.Count;
        }

        public NavigatorController GetNavigatorControllerAtIndex(int index)
        {
            // An index outside the in-use list yields null instead of throwing.
            if (index < 0)
            {
                return null;
            }

            if (index >= mInUsedBookmarkNavigators.Count)
            {
                return null;
            }

            return mInUsedBookmarkNavigators[index];
        }

        private void AssignNavigatorForBeaconBookmark(BeaconBookmark bookmark)
        {
            // Links the navigator to the bookmark as well as the beacon, so ReleaseNavigator can
            // unset it later.
            var navi = AcquireNavigator();
            if (navi != null)
            {
                navi.IsPinModeOnly = false;
                navi.SetTargetBeacon(bookmark.Beacon, bookmark.Title);
                navi.SetBeaconBookmark(bookmark);
                navi.SetFadableWhenCameraZoomOut(false);
                navi.SetStargateTint(false);
                navi.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogWarning("Navigator pool is not enough");
            }
        }

        /// <summary>
        /// Same setup as for a bookmark but with no bookmark link. The alternate tint and the
        /// signal particle are set explicitly both ways, because a reused navigator keeps its
        /// previous state.
        /// </summary>
        private void AssignNavigatorForTargetBeacon(Beacon beacon, string title, bool useAlternateTint, bool showSignalParticle)
        {
            var navi = AcquireNavigator();
            if (navi != null)
            {
                navi.IsPinModeOnly = false;
                navi.SetTargetBeacon(beacon, title);
                navi.SetFadableWhenCameraZoomOut(false);
                if (useAlternateTint)
                {
                    navi.SetStargateTint(true);
                }
                else
                {
                    navi.SetStargateTint(false);
                }
                
                if (showSignalParticle)
                {
                    navi.ShowSignalParticle();
                }
                else
                {
                    navi.HideSignalParticle();
                }

                navi.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogWarning("Navigator pool is not enough");
            }

        }

        private void Galaxy_OnBeaconBookmarkAdded(BeaconBookmark obj)
        {
            // Temporary bookmarks never get a navigator, the same rule
            // SyncNavigatorWithBeaconBookmarks applies.
            if (obj.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
            {
                return;
            }
            AssignNavigatorForBeaconBookmark(obj);
        }

        private void Galaxy_OnBeaconBookmarkRemoved(BeaconBookmark obj)
        {
            NavigatorController navi = null;
            int index = 0;
            bool found = false;
            // Searches from the end for a navigator aimed at the bookmark's beacon and releases
            // only the first match. If none is found, nothing changes.
            for (int i = mInUsedBookmarkNavigators.Count - 1; i >= 0; --i)
            {
                navi = mInUsedBookmarkNavigators[i];
                if (navi.TargetBeacon == obj.Beacon)
                {
                    found = true;
                    index = i;
                    break;
                }
            }

            if (found)
            {
                ReleaseNavigator(navi);
            }
        }

        private void UpdateCameraTargetZ(float scale)
        {
            // Visible width is measured on the z = 0 plane, which lies at distance -z in front of
            // the camera.
            var z = ControlledCamera.transform.position.z;
            var leftBottom = ControlledCamera.ScreenToWorldPoint(
                new Vector3(0, 0, -z));
            var rightTop = ControlledCamera.ScreenToWorldPoint(
                new Vector3(ControlledCamera.pixelWidth, ControlledCamera.pixelHeight, -z));
            var currentWidth = rightTop.x - leftBottom.x;

            var pos = ControlledCamera.transform.position;

            // On the first call, the camera is moved 30 units back, its width is measured there,
            // and z is restored. This gives two width/z samples for a linear fit. For example,
            // width 10 at z = -10 and width 40 at z = -40 give ratio -1 and offset 0.
            if (mScaleToZRatio == 0f)
            {
                var testZ = z - 30f;
                pos.z = testZ;
                ControlledCamera.transform.position = pos;
                leftBottom = ControlledCamera.ScreenToWorldPoint(
                    new Vector3(0, 0, -testZ));
                rightTop = ControlledCamera.ScreenToWorldPoint(
                    new Vector3(ControlledCamera.pixelWidth, ControlledCamera.pixelHeight, -testZ));
                var testWidth = rightTop.x - leftBottom.x;

                pos.z = z;
                ControlledCamera.transform.position = pos;

                mScaleToZRatio = (testZ - z) / (testWidth - currentWidth);
                mScaleToZOffset = testZ - testWidth * mScaleToZRatio;
            }

            // Zooming in by scale divides the visible width. With the fit above, width 10 and
            // scale 1.5 target width 6.67 and z -6.67, which the clamp raises to -10.
            // UpdateTouches then moves z toward this target.
            var targetWidth = currentWidth / scale;
            var targetZ = targetWidth * mScaleToZRatio + mScaleToZOffset;
            mCameraTargetZ = Mathf.Clamp(targetZ, MIN_Z, MAX_Z);
        }

        /// <summary>
        /// Zooms by scale through the orthographic size for an orthographic camera, and through z
        /// otherwise.
        /// </summary>
        private void UpdateCameraTarget(float scale)
        {
            if (ControlledCamera.orthographic) UpdateCameraTargetOrthoSize(scale);
            else UpdateCameraTargetZ(scale);
        }

        private void UpdateCameraTargetOrthoSize(float scale)
        {
             // The change is applied at once, with no easing, and clamped to sizes 3 to 10. The
             // fadable beacon alpha is refreshed right after because it depends on this size.
             float currentOrthoSize = ControlledCamera.orthographicSize;
             Vector3 leftBottom = ControlledCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
             Vector3 rightTop = ControlledCamera.ScreenToWorldPoint(new Vector3(ControlledCamera.pixelWidth, ControlledCamera.pixelHeight, 0));
             float currentWidth = rightTop.x - leftBottom.x;

             float targetSize = currentOrthoSize/ scale;
             targetSize = Mathf.Clamp(targetSize, MIN_ORTHOGONAL_SIZE, MAX_ORTHOGONAL_SIZE);
             
             ControlledCamera.orthographicSize = targetSize;
             VisitableBeacon.SetAlphaForFadableMaterial(Galaxy.sectorId, GetBeaconAlpha());
        }

        /// <summary>
        /// Orthographic zoom limits: smaller is closer. The default is the size the intro pull
        /// animation settles on.
        /// </summary>
        private const float MIN_ORTHOGONAL_SIZE = 3f;
        private const float MAX_ORTHOGONAL_SIZE = 10f;
        private const float DEFAULT_ORTHOGONAL_SIZE = 4.6f;


        private bool wasPlayPullingAnimation = false;
        /// <summary>
        /// Coroutine that fades the black overlay from 0.8 to 0 after waiting one frame. The first
        /// run lasts 0.4 s and also eases the orthographic size from 10 down to 4.6. Later runs
        /// take 0.3 s and only fade.
        /// </summary>
        public IEnumerator PullingStarmapCameraAnimation()
        {
            yield return null;
            float t = 0f;
            float T = 0.3f;
            if (!wasPlayPullingAnimation)  T = 0.4f;
            StarMapUI.Current.BlackOverlay.gameObject.SetActive(true);
            while (t <= T)
            {
                StarMapUI.Current.BlackOverlay.alpha = Mathf.Lerp(0.8f, 0f, t / T);
                
                if (!wasPlayPullingAnimation) ControlledCamera.orthographicSize = Mathf.SmoothStep(MAX_ORTHOGONAL_SIZE,
                    DEFAULT_ORTHOGONAL_SIZE, t / T);
                
                t += Time.deltaTime;
                yield return null;
            }

            // Snaps to the default size, since the last loop frame stops at t / T slightly under
            // 1.
            if (!wasPlayPullingAnimation) ControlledCamera.orthographicSize = DEFAULT_ORTHOGONAL_SIZE;
            wasPlayPullingAnimation = true;
            StarMapUI.Current.BlackOverlay.gameObject.SetActive(false);
        }

        public float GetBeaconAlpha()
        {
            // Full alpha below size 6.5 and 0.3 above 9.75, with linear interpolation between. For
            // example, size 8 gives 0.3 + (9.75 − 8) / 3.25 × 0.7 ≈ 0.677.
            float ortho = ControlledCamera.orthographicSize;
            float alpha = 1f;
            float beginAlpha = 6.5f;
            float endAlpha = 1.5f * beginAlpha;
            if (ortho < beginAlpha)
                alpha = 1;
            else if (ortho > endAlpha)
                alpha = 0.3f;
            else
                alpha = 0.3f + (endAlpha - ortho) / (endAlpha - beginAlpha) * (1 - 0.3f);
            return alpha;
        }

        public Vector3 CameraSpeed
        {
            get { return mCameraSpeed; }
        }

        private void UpdateTouches()
        {
            if (StarMapUI.Current != null)
            {
                // While input is blocked, touch tracking is reset so the next touch starts a fresh
                // drag. The early return also leaves the camera unmoved for that frame, inertia
                // included.
                if (StarMapUI.Current.IsShowTravelingDialog ||
                    !InputWrapper.IsEnable(InputLayer.StarMap))
                {
                    Debug.LogFormat("[GalaxyController] IsShowTravelingDialog: {0} InputLayer is disable: {1}",
                                     StarMapUI.Current.IsShowTravelingDialog, Convert.ToString(InputWrapper.InputMask, 2));
                    mLastTouchCount = 0;
                    mLastTouchDistance = 0;
                    return;
                }
            }

            var deltaTime = Time.deltaTime;
            var pos = ControlledCamera.transform.position;

            int touchCount = InputWrapper.TouchCount;

            Vector2 deltaA = InputWrapper.TouchADelta;
            Vector2 deltaB = InputWrapper.TouchBDelta;
            Vector2 touchA = InputWrapper.TouchA;
            Vector2 touchB = InputWrapper.TouchB;

            if (touchCount > 0)
            {

				Vector3 startPoint, endPoint;
				float startDistance, endDistance;
				// With two or more fingers, the midpoint and finger distance are taken for last
				// frame and this frame. A single finger gives a start point from its delta and no
				// distance, which later disables pinch zoom.
				if (touchCount >= 2)
				{
					
					var lastTouchA = (Vector3) InputWrapper.LastTouchA;
					var lastTouchB = (Vector3) InputWrapper.LastTouchB;
					startPoint = (lastTouchA + lastTouchB)/2f;
					endPoint = (Vector3) (touchA + touchB) /2f;
					startDistance = (lastTouchA - lastTouchB).magnitude;
					endDistance = (touchA - touchB).magnitude;
				}
				else
				{
					startPoint = (Vector3) (touchA - deltaA);
					endPoint = (Vector3) touchA;
					startDistance = endDistance = 0;
				}
            
				// endPoint is shifted by the gap between the point stored last frame and this
				// frame's start. The result is what gets stored back into mLastScreenPoint.
				if (InputWrapper.LastTouchCount > 0)
					endPoint += mLastScreenPoint - startPoint;


                //this is new move! calc speed change camera position
                mTouchPoint = (Vector3) InputWrapper.MousePosition;
                // The drag reference restarts when touching begins or the finger count crosses
                // between one and two or more. Without this, the jump in pointer position would be
                // applied as a pan.
                if (mLastTouchCount == 0 || mLastTouchCount == 1 && touchCount >= 2 || mLastTouchCount >= 2 && touchCount == 1)
                {
                    mFirstCenter = Vector3.zero;
                    mLastTouchPoint = mTouchPoint;
                }

                Vector2 movement = mTouchPoint - mLastTouchPoint;
                // Converts pixels to world units: the view is 2 × size tall and 2 × size × aspect
                // wide. At size 4.6 on a 1080-pixel-high screen, a 100-pixel drag is about 0.85
                // units. That is halved to 0.43 and negated so the map follows the finger.
                float moveX = 2*ControlledCamera.orthographicSize*ControlledCamera.aspect/Screen.width*movement.x;
                float moveY = 2*ControlledCamera.orthographicSize/Screen.height*movement.y;

                Vector3 diff = (new Vector3(-moveX, -moveY, 0))*0.5f;
                pos = pos + diff;
                // This speed carries on as inertia once the fingers lift.
                mCameraSpeed = diff/deltaTime;

                mShouldReloadBeaconControllersInCamera = true;
                mLastTouchPoint = mTouchPoint;

                // The first frame with two fingers only records the distance, so a pinch never
                // starts from a stale value.
                if (InputWrapper.LastTouchCount < 2)
					mLastTouchDistance  = 0;


                // endDistance becomes the stored distance plus this frame's change, and scale is
                // its ratio to the stored distance. For example, stored 200, start 200, end 220
                // gives 220 and scale 1.1. Zoom is applied only above 50 pixels.
                if (mLastTouchDistance > 0 && endDistance > 0 && startDistance > 0)
                {
					endDistance = endDistance - startDistance + mLastTouchDistance; // Normallize extremly moving
					float scale = endDistance / mLastTouchDistance;

					if (endDistance > 50f)
					{
						mShouldReloadBeaconControllersInCamera = true;
                        UpdateCameraTarget(scale);
                    }
                }
                
                mLastScreenPoint = endPoint;
				mLastTouchDistance = endDistance;
            }
            else
            {
                // Inertia: speed shrinks toward zero by a factor of 5 × deltaTime per frame, about
                // 8% per frame at 60 fps. It is zeroed below 0.1 units/s, with one final beacon
                // reload if it was still moving.
                pos += mCameraSpeed*deltaTime;
                mCameraSpeed = Vector3.Lerp(mCameraSpeed, Vector3.zero, 5f*deltaTime);

                float sqrMagnitude = mCameraSpeed.sqrMagnitude;
                if (sqrMagnitude < 0.01f)
                {
                    if (mCameraSpeed != Vector3.zero)
                    {
                        mShouldReloadBeaconControllersInCamera = true;
                    }
                    mCameraSpeed = Vector3.zero;
                }
            }

			if (!ControlledCamera.orthographic)
			{
				if (mCameraTargetZ != 0)
				{
					// Mathf.Lerp clamps its factor to 1, so at normal frame rates 200 × deltaTime
					// exceeds 1 and z reaches the target in a single frame. The target is cleared
					// once the step falls below 0.01.
					float z = Mathf.Lerp(pos.z, mCameraTargetZ, 200f*deltaTime);
					z = Mathf.Clamp(z, MIN_Z, MAX_Z);
                
					float deltaZ = z - pos.z;
					// control only 1 direction
					pos.z = z;
					mCameraZoomSpeed = deltaZ / deltaTime;
					if (Mathf.Abs(deltaZ) < 0.01f)
					{
						mCameraTargetZ = 0;
					}
            
				}
				else if (mCameraZoomSpeed != 0)
				{
					// With no target left, z coasts on the last zoom speed, which decays by 16 ×
					// deltaTime per frame and is zeroed below 0.01.
					pos.z += mCameraZoomSpeed*deltaTime;
                
					pos.z = Mathf.Clamp(pos.z, MIN_Z, MAX_Z);
					mCameraZoomSpeed = Mathf.Lerp(mCameraZoomSpeed, 0, 16f*deltaTime);
                
					if (Mathf.Abs(mCameraZoomSpeed) < 0.01f)
					{
						mCameraZoomSpeed = 0;
					}
				}
			}
			// UpdateCameraBoundary runs after this in Update and may shift the position just
			// written.
			mLastTouchCount = touchCount;
			ControlledCamera.transform.position = pos;
		}
		/// <summary>
		/// Visible width divided by 100, set in UpdateCameraBoundary.
		/// </summary>
		public float BeaconScale;
		private Vector3 mFirstCenter;
		private Vector3 mCurrentCenter;
		private int mLastTouchCount;
		private float mLastTouchDistance;
		private Vector3 mLastScreenPoint;
		private float mCameraZoomSpeed;
		private byte mMouseState = 0;
		private bool mSkipUpdateTouchNextFrame = false;
		private Vector3 mLastTouchPoint;
		private Vector3 mTouchPoint;
		
		private void Update()
		{
			// The order matters: input moves the camera, the boundary step clamps it and
			// recomputes the bounds, and the grids then load cells for those bounds. A glide below
			// overrides the position afterwards, and the next frame clamps it.
			UpdateTouches();

			UpdateCameraBoundary();

			UpdateGalaxyGridAreas();

			if (mNeedTransformCamera)
			{
				if (mTransformTime > 0)
				{
					mTransformTimer += Time.deltaTime;
					float alpha = mTransformTimer/mTransformTime;
					if (alpha > 1f)
					{
						alpha = 1f;
						mTransformTime = 0;
						mNeedTransformCamera = false;
						ControlledCamera.transform.position = mTargetCameraPosition;
						mCameraSpeed = Vector3.zero;
					}
					else
					{
						// Quadratic ease-out. For example, halfway through the time the camera has
						// covered 1 − 0.5² = 75% of the distance. Past the end it snaps to the
						// target and drops any pan inertia.
						alpha = 1f - (1f - alpha)*(1f - alpha);
						ControlledCamera.transform.position = Vector3.Lerp(mStartCameraPosition, mTargetCameraPosition, alpha);
					}
				}
				// The beacon list is rebuilt every frame while a glide is active.
				mShouldReloadBeaconControllersInCamera = true;
			}

			if (mShouldReloadBeaconControllersInCamera)
			{
				ReloadBeaconControllersInCamera();
				mShouldReloadBeaconControllersInCamera = false;
				
				// Beacon balloons are refreshed only after the in-camera list has been rebuilt.
				StarMapController.Instance.ShowBeaconBalloonsForAllBeaconsInRange();
			}
		}

		public void UnloadAllGalaxyGrid()
		{
			for (int i = mGrids.Count - 1; i >= 0; i--)
			{
				GalaxyGridController grid = mGrids[i];
				grid.UnloadAllCells();
			}
		}

		public void UpdateGalaxyGridAreas()
		{
			float picPerUnit = 0.03f; // 1 pixel = 0.03 unit
			// Converts world bounds back to grid pixel units. For example, world 0 to 45 becomes 0
			// to 1500. The area is packed as centre x, centre y, width and height.
			float left = mCameraBoundaryBottomLeft.x/picPerUnit;
			float right = mCameraBoundaryTopRight.x/picPerUnit;
			float bottom = mCameraBoundaryBottomLeft.y/picPerUnit;
			float top = mCameraBoundaryTopRight.y/picPerUnit;
			float width = right - left;
			float height = top - bottom;
			float centerX = (left + right)/2;
			float centerY = (top + bottom)/2;
			Vector4 area = new Vector4(centerX, centerY, width, height);

			for (int i = mGrids.Count - 1; i >= 0; i--)
			{
				GalaxyGridController grid = mGrids[i];
				grid.ReloadArea(area);
			}
		}

		private bool mShouldReloadBeaconControllersInCamera;
		/// <summary>
		/// Clears and refills the list by checking each planet transform of every loaded cell
		/// against the padded bounds.
		/// </summary>
		public void ReloadBeaconControllersInCamera()
		{
			BeaconControllersInCamera.Clear();

			int numOfPlanet = 0;
			for (int j = mGrids.Count - 1; j >= 0; j--)
			{
				GalaxyGridController grid = mGrids[j];
				for (int i = grid.Cells.Count - 1; i >= 0; --i)
				{
					GalaxyCellController cell = grid.Cells.ElementAt(i);

					List<BeaconController> planets = cell.Planets;
					numOfPlanet += planets.Count;

					for (int k = planets.Count - 1; k >= 0; k--)
					{
						if (CameraService.IsInViewArea(mCameraBoundaryBottomLeft, mCameraBoundaryTopRight, planets[k].transform))
						{
							BeaconControllersInCamera.Add(planets[k]);
						}
					}
				}
			}
		}

		public void ZoomIn()
		{
            // Scale 1.5 divides the visible width, or the orthographic size, by 1.5.
            UpdateCameraTarget(1.5f);
        }

        public void ZoomOut()
        {
            // This is ZoomIn's 1.5 reversed only roughly: 1 / 1.5 is about 0.67, not 0.8.
            UpdateCameraTarget(0.8f);
		}

		public void SetCameraPositionToPlayerToken()
		{
			// Beacon coordinates are grid pixels, and × 0.03 turns them into world units. z is set
			// to MAX_Z, the closest perspective zoom. An active glide is not cancelled.
			Vector2 pos = new Vector2(Game.Current.PlayerToken.Beacon.x, Game.Current.PlayerToken.Beacon.y);
			pos *= 0.03f;
			ControlledCamera.transform.position = new Vector3(pos.x, pos.y, MAX_Z);
			mShouldReloadBeaconControllersInCamera = true;
			Debug.Log("SetCameraPositionToPlayerToken " + pos);
		}

		public void MoveCameraToTarget(Vector2 target, float timeInSeconds = DEFAULT_CAMERA_TRANSFORM_TIME)
		{
			// Zero falls back to the default time. The glide keeps the current z and starts on the
			// next Update.
			if (timeInSeconds == 0)
			{
				timeInSeconds = DEFAULT_CAMERA_TRANSFORM_TIME;
			}

			mTransformTimer = 0;
			mStartCameraPosition = ControlledCamera.transform.position;
			mTargetCameraPosition = new Vector3(target.x, target.y, ControlledCamera.transform.position.z);
			mTransformTime = timeInSeconds;
			mNeedTransformCamera = true;
		}

		public NavigatorController AcquireNavigator ()
		{
			NavigatorController navi = null;
			// An empty pool gets a fresh inactive navigator, so this always returns one. It is
			// moved to the in-use list and left inactive for the caller to configure and activate.
			if (mNavigatorPool.Count == 0)
			{
				GameObject naviObj = Instantiate(navigatorPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				naviObj.transform.parent = transform;
				naviObj.SetActive(false);
				navi = naviObj.GetComponent<NavigatorController>();
				navi.controlledCamera = ControlledCamera;
				mNavigatorPool.Add(navi);
			}

			navi = mNavigatorPool[0];
			mNavigatorPool.RemoveAt(0);

			mInUsedBookmarkNavigators.Add(navi);

			return navi;
		}

		public void ReleaseNavigator (NavigatorController navi)
		{
			// Deactivated and unlinked from its bookmark before going back to the idle pool.
			navi.gameObject.SetActive(false);
			navi.UnsetBeaconBookmark();
			if (mInUsedBookmarkNavigators.Contains(navi))
			{
				mInUsedBookmarkNavigators.Remove(navi);
			}
			mNavigatorPool.Add(navi);
		}

		/// <summary>
		/// Only toggles visibility; both navigator lists stay unchanged.
		/// </summary>
		public void HideAllInUsedBookmarkNavigators()
		{
			for (int i = mInUsedBookmarkNavigators.Count - 1; i >= 0; i--)
			{
				mInUsedBookmarkNavigators[i].gameObject.SetActive(false);
			}
		}

		public void ShowAllInUsedBookmarkNavigators()
		{
			for (int i = mInUsedBookmarkNavigators.Count - 1; i >= 0; i--)
			{
				mInUsedBookmarkNavigators[i].gameObject.SetActive(true);
			}
		}

		private void UpdateCameraBoundary ()
		{
			// Measures the view at distance -z, which is the z = 0 plane.
			CameraService.GetCameraBoundary(ControlledCamera, -ControlledCamera.transform.position.z, out mCameraBoundaryBottomLeft, out mCameraBoundaryTopRight);
			Vector3 safePosition = ControlledCamera.transform.position;
			Vector2 safeMin = Vector2.zero;
			Vector2 safeMax = Vector2.zero;
			Vector2 visibleSize = new Vector2((mCameraBoundaryTopRight.x - mCameraBoundaryBottomLeft.x) / 2, (mCameraBoundaryTopRight.y - mCameraBoundaryBottomLeft.y) / 2);
			safeMin.x = -visibleSize.x;
			safeMin.y = -visibleSize.y;

			// The limits are padded by half the visible size. As a result, the checks keep the
			// view centre inside the 0 to 45 square drawn by OnDrawGizmos. For example, with
			// half-width 5 and centre x = -2, the left edge -7 is below -5, so x moves right by 2.
			safeMax.x = 45f + visibleSize.x;
			safeMax.y = 45f + visibleSize.y;

			if (mCameraBoundaryBottomLeft.x < safeMin.x && mCameraBoundaryTopRight.x > safeMax.x)
			{
				safePosition.x = (safeMax.x - safeMin.x) / 2;
			}
			else if (mCameraBoundaryBottomLeft.x < safeMin.x )
			{
				safePosition.x += safeMin.x - mCameraBoundaryBottomLeft.x;
			}
			else if (mCameraBoundaryTopRight.x > safeMax.x)
			{
				safePosition.x -= mCameraBoundaryTopRight.x - safeMax.x;
			}

			if (mCameraBoundaryBottomLeft.y < safeMin.y && mCameraBoundaryTopRight.y > safeMax.y)
			{
				safePosition.y = (safeMax.y - safeMin.y) / 2;
			}
			else if (mCameraBoundaryBottomLeft.y < safeMin.y)
			{
				safePosition.y += safeMin.y - mCameraBoundaryBottomLeft.y;
			}
			else if (mCameraBoundaryTopRight.y > safeMax.y)
			{
				safePosition.y -= mCameraBoundaryTopRight.y - safeMax.y;
			}

			ControlledCamera.transform.position = safePosition;

			// Bounds are measured again at the corrected position and padded by one unit, so
			// beacons just off-screen still count as in view.
			CameraService.GetCameraBoundary(ControlledCamera, -ControlledCamera.transform.position.z, out mCameraBoundaryBottomLeft, out mCameraBoundaryTopRight);

			float extraWidth = 1f;
			mCameraBoundaryBottomLeft.x -= extraWidth;
			mCameraBoundaryBottomLeft.y -= extraWidth;
			mCameraBoundaryTopRight.x += extraWidth;
			mCameraBoundaryTopRight.y += extraWidth;
			BeaconScale = (mCameraBoundaryTopRight.x - mCameraBoundaryBottomLeft.x) / 100;
		}

		public GalaxyEnemyTokenController CreateEnemyTokenController(GalaxyEnemyToken token)
		{
			// Created at the origin and not parented here; SyncAllGalaxyTokenControllers parents
			// it under the star map.
			GameObject obj = Instantiate(EnemyTokenPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			GalaxyEnemyTokenController tokenController = obj.GetComponent<GalaxyEnemyTokenController>();
			tokenController.SetToken(token);
			mEnemyTokenControllers.Add(tokenController);
			return tokenController;
		}

		public GalaxyRemoteUserTokenController CreateRemoteUserTokenController (GalaxyRemoteUserToken token)
		{
			GameObject obj = Instantiate(RemoteUserTokenPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			GalaxyRemoteUserTokenController tokenController = obj.GetComponent<GalaxyRemoteUserTokenController>();
			tokenController.SetToken(token);
			tokenController.ReloadShipAvatar();
			mRemoteUserTokenControllers.Add(tokenController);
			return tokenController;
		}

		public void ClearAllGalaxyTokenControllers ()
		{
			// Each token is unset before its object is destroyed. Remote entries are null-checked,
			// which in Unity also catches already destroyed objects.
			for (int i = 0; i < mEnemyTokenControllers.Count; i++)
			{
				mEnemyTokenControllers[i].UnSetToken();
				Destroy(mEnemyTokenControllers[i].gameObject);
			}
			mEnemyTokenControllers.Clear();

			for (int i = 0; i < mRemoteUserTokenControllers.Count; i++)
			{
				if (mRemoteUserTokenControllers[i] != null)
				{
					mRemoteUserTokenControllers[i].UnsetToken();
					Destroy(mRemoteUserTokenControllers[i].gameObject);
				}
			}
			mRemoteUserTokenControllers.Clear();
		}

		public void SyncAllGalaxyTokenControllers ()
		{
			for (int i = 0; i < mEnemyTokenControllers.Count; i++)
			{
				mEnemyTokenControllers[i].UnSetToken();
				Destroy(mEnemyTokenControllers[i].gameObject);
			}
			mEnemyTokenControllers.Clear();

			for (int i = 0; i < mRemoteUserTokenControllers.Count; i++)
			{
				if (mRemoteUserTokenControllers[i] != null)
				{
					mRemoteUserTokenControllers[i].UnsetToken();
					Destroy(mRemoteUserTokenControllers[i].gameObject);
				}
			}
			mRemoteUserTokenControllers.Clear();

			// Rebuilds controllers from Game.Current.Tokens by TokenType. Tokens of other types
			// get no controller.
			for (int i = 0; i < Game.Current.Tokens.Count; i++)
			{
				var token = Game.Current.Tokens[i];
				if (token.TokenType == Settings.TOKEN_TYPE_ENEMY)
				{
					var controller = CreateEnemyTokenController(token as GalaxyEnemyToken);
					controller.transform.parent = StarMapController.Instance.transform;
                }
                if (token.TokenType == Settings.TOKEN_TYPE_REMOTE_USER)
                {

                    var controller = CreateRemoteUserTokenController(token as GalaxyRemoteUserToken);
                    controller.transform.parent = StarMapController.Instance.transform;
                }
			}
		}

		public void OnDrawGizmos ()
		{
			// Editor-only drawing: the red outline of the 0 to 45 square that UpdateCameraBoundary
			// keeps the view centre in, a wire sphere per beacon in view, and the two centre
			// fields.
			Gizmos.color = Color.red;
			Vector3 left = Vector3.zero;
			Vector3 right = 45f*Vector3.one;
			right.z = 0;
			Vector3 top = new Vector3(right.x, left.y);
			Vector3 bottom = new Vector3(left.x, right.y);
			Gizmos.DrawLine(left, top);
			Gizmos.DrawLine(left, bottom);
			Gizmos.DrawLine(bottom, right);
			Gizmos.DrawLine(top, right);

			for (int i = 0; i < BeaconControllersInCamera.Count; i++)
			{
				Gizmos.DrawWireSphere(BeaconControllersInCamera[i].transform.position, 0.25f);
			}

			Gizmos.color = Color.red;
			Gizmos.DrawSphere(mFirstCenter, 0.25f);
			Gizmos.DrawSphere(mCurrentCenter, 0.25f);
		}
    }
