#if GALAXY_CREATOR
namespace BellaRo.Universe
{
    using UnityEngine;
    using System.Collections;
    using BellaRo.Utilities;
    using System;

    public class GalaxyCreatorOnScreenManager : MonoBehaviour
    {
        #region Event & Delegates
        public event Action<BeaconController> OnBeaconControllerSelected;
        #endregion

        #region Fields
        private StarMapController mStarmapController;

        private BeaconController mCachedSelectedBeaconController; // cached selected beacon controller

        public Action<Vector2, byte> CreateNewAdditionalBeaconHandler;

        // Drawing Context Menu
        #region [ Context Menu ]

        // UI States
        const int UISTATE_IDLE = 0;
        const int UISTATE_SHOW_CONTEXT_MENU = 1;
        const int UISTATE_SHOW_NEW_BEACON_OPTIONS = 2;

        int mCurrentUIState;

        // Display Layout
        Vector2 mUITopLeft;
        Vector2 mUITopRight;
        Vector2 mUIBottomLeft;
        Vector2 mUIbottomRight;

        Vector2 mContextMenuPosition;
        Vector2 mClickedRightMousePosition;
        #endregion
        #endregion

        #region Method
        public Beacon CreateNewAdditionalBeaconAt(Vector2 positionInGalaxySpace)
        {
            return Beacon.Empty;
        }

        // To be called by other script
        public void SelectAtBeacon(BeaconController beaconController)
        {
            mCachedSelectedBeaconController = beaconController;

            if (OnBeaconControllerSelected != null)
            {
                OnBeaconControllerSelected(beaconController);
            }
        }
        #endregion

        #region Coroutine
        public void FocusAndSelect(Beacon beacon)
        {
            StartCoroutine(__FocusAndSelect(beacon));
        }

        private IEnumerator __FocusAndSelect(Beacon beacon)
        {
            var target = new Vector2((float)beacon.x, (float)beacon.y) * 0.03f;
            GalaxyController.Current.MoveCameraToTarget(target, 0.5f);
            yield return new WaitForSeconds(0.6f);

            // Find Beacon Controller
            for (int i = 0; i < GalaxyController.Current.BeaconControllersInCamera.Count; ++i)
            {
                BeaconController bc = GalaxyController.Current.BeaconControllersInCamera[i];
                if (bc.Beacon == beacon)
                {
                    SelectAtBeacon(bc);
                    break;
                }
            }
        }
        #endregion

        #region MonoBehaviour

        private void OnEnable()
        {
            mStarmapController = FindObjectOfType<StarMapController>();
            if (mStarmapController == null)
            {
                Debug.LogError("Starmap controller not found !!");
            }
        }
        #endregion

        #region Unity's Method

        void Update()
        {
            // Handle Input if Idle
            if (mCurrentUIState == UISTATE_IDLE)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    BeaconController bc = mStarmapController.GetBeaconControllerFromMousePosition(Input.mousePosition);
                    if (bc != null)
                    {
                        Debug.Log("Mouse clicked on beacon: " + bc.gameObject.name);
                        SelectAtBeacon(bc);
                    }
                    else
                    {
                        SelectAtBeacon(null);
                    }
                }
                else if (Input.GetMouseButtonDown(1))
                {
                    mCurrentUIState = UISTATE_SHOW_CONTEXT_MENU;

                    // remember the mouse for drawing the context menu.
                    mContextMenuPosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                    mClickedRightMousePosition = Input.mousePosition;
                }
            }
            else if (mCurrentUIState == UISTATE_SHOW_CONTEXT_MENU)
            {
            }
            else if (mCurrentUIState == UISTATE_SHOW_NEW_BEACON_OPTIONS)
            {
            }
        }

        void OnGUI()
        {
            mUITopLeft = new Vector2(0, 0);
            mUITopRight = new Vector2(Screen.width, 0);
            mUIBottomLeft = new Vector2(0, Screen.height);
            mUIbottomRight = new Vector2(Screen.width, Screen.height);

            DrawAttachedLabel();
            DrawSelectedBeacon();            

            if (mCurrentUIState == UISTATE_IDLE)
            {
            }
            else if (mCurrentUIState == UISTATE_SHOW_CONTEXT_MENU)
            {
                string[] menu = new string[] { "New Planet Beacon", "Exit" };
                int menuIndex = DrawContextMenu(mContextMenuPosition, menu);

                if (menuIndex == 0)
                {
                    mCurrentUIState = UISTATE_SHOW_NEW_BEACON_OPTIONS;
                }
                else if (menuIndex == 1)
                {
                    mCurrentUIState = UISTATE_IDLE;
                }
            }
            else if (mCurrentUIState == UISTATE_SHOW_NEW_BEACON_OPTIONS)
            {
                string[] menu = new string[] { "Blank", "Shop", "Hangar", "StarGate", "Arena", "Back" };
                int menuIndex = DrawContextMenu(mContextMenuPosition, menu);

                if (menuIndex >= 0 && menuIndex <= 4)
                {
                    byte planetType = Beacon.SPECIAL_BEACON_INDEX_PLANET_BLANK;
                    if (menuIndex == 0)
                    {
                        planetType = Beacon.SPECIAL_BEACON_INDEX_PLANET_BLANK;
                    }
                    else if (menuIndex == 1)
                    {
                        planetType = Beacon.SPECIAL_BEACON_INDEX_PLANET_SHOP;
                    }
                    else if (menuIndex == 2)
                    {
                        planetType = Beacon.SPECIAL_BEACON_INDEX_PLANET_HANGAR;
                    }
                    else if (menuIndex == 3)
                    {
                        planetType = Beacon.SPECIAL_BEACON_INDEX_PLANET_STARGATE;
                    }
                    else if (menuIndex == 4)
                    {
                        planetType = Beacon.SPECIAL_BEACON_INDEX_PLANET_ARENA;
                    }

                    Vector3 w = mStarmapController.ControlledCamera.ScreenToWorldPoint(new Vector3(mClickedRightMousePosition.x, mClickedRightMousePosition.y, mStarmapController.ControlledCamera.nearClipPlane));
                    Vector3 uw = w / 0.03f;
                    DoCreateNewAdditionBeaconAt(new Vector2(uw.x, uw.y), planetType);

                    mCurrentUIState = UISTATE_IDLE;
                }
                else if (menuIndex == 5)
                {
                    mCurrentUIState = UISTATE_SHOW_CONTEXT_MENU;
                }
            }
        }

        #endregion

        #region [ Drawing ]

        void DrawAttachedLabel()
        {
            GUIStyle sty = new GUIStyle();
            sty.alignment = TextAnchor.MiddleCenter;
            sty.normal.textColor = Color.gray;
            float labelWidth = 70;
            float labelHeight = 20;
            GUI.Label(new Rect(mUITopLeft.x, mUITopLeft.y, labelWidth, labelHeight), "Attached", sty);
            GUI.Label(new Rect(mUITopRight.x - labelWidth, mUITopRight.y, labelWidth, labelHeight), "Attached", sty);
            GUI.Label(new Rect(mUIBottomLeft.x, mUIBottomLeft.y - labelHeight, labelWidth, labelHeight), "Attached", sty);
            GUI.Label(new Rect(mUIbottomRight.x - labelWidth, mUIbottomRight.y - labelHeight, labelWidth, labelHeight), "Attached", sty);

            // Label Display Galaxy --
            sty.normal.textColor = Color.green;
            int sectorNumber = GalaxyController.Current.Galaxy.sectorId;
            int areaNumer = GalaxyController.Current.Galaxy.galaxyId;
            GUI.Label(new Rect(Screen.width / 2 - 75, 0, 150, 25), string.Format("Sector {0} - Area {1}", sectorNumber, areaNumer), sty);
        }

        void DrawSelectedBeacon()
        {
            // Draw Selected Beacon
            if (mCachedSelectedBeaconController != null)
            {
                Vector3 sl = mStarmapController.ControlledCamera.WorldToScreenPoint(mCachedSelectedBeaconController.transform.position);
                sl.y = Screen.height - sl.y;
                Beacon b = mCachedSelectedBeaconController.Beacon;
                GUIStyle cstylecenter = new GUIStyle();
                cstylecenter.normal.textColor = Color.cyan;
                cstylecenter.alignment = TextAnchor.MiddleCenter;
                GUI.Label(new Rect(sl.x - 50, sl.y + 10, 100, 25), string.Format("[{0}]-[{1}]", b.x, b.y), cstylecenter);
                string mappingIdentifier = string.Empty;
                if (StaticBeaconManager.Current.TryGetMappingNameByBeacon(b, out mappingIdentifier))
                {
                    GUI.Label(new Rect(sl.x - 50, sl.y + 25, 100, 25), string.Format("<{0}>", mappingIdentifier), cstylecenter);
                }
            }
        }

        int DrawContextMenu(Vector2 topLeft, params object[] menuContent)
        {
            int menuWidth = 125;
            int menuRowHeight = 25;            
            int pickedIndex = -1;

            GUILayout.BeginArea(new Rect(topLeft.x, topLeft.y, menuWidth + 5, menuContent.Length * (menuRowHeight + 5)), "Options");
            GUILayout.BeginVertical();

            for (int iContent = 0; iContent < menuContent.Length; ++iContent)
            {
                if (GUILayout.Button(menuContent[iContent].ToString()))
                {
                    pickedIndex = iContent;
                }
            }

            GUILayout.EndVertical();
            GUILayout.EndArea();

            return pickedIndex;
        }
        #endregion

        #region [ Operation ]

        void DoCreateNewAdditionBeaconAt(Vector2 galaxyPos, byte planetType)
        {
            if (CreateNewAdditionalBeaconHandler != null)
            {
                CreateNewAdditionalBeaconHandler(galaxyPos, planetType);
            }
        }
        #endregion
    }   
}

#endif
