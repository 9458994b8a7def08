/*
 * Runs the main game scene: it loads the player's team at startup, turns taps into crew selection,
 * crew movement, weapon targeting and side switching, and switches between battle, star map,
 * dialog and menu modes. Start runs once as a coroutine that restores state after a game over,
 * picks the first quest or beacon and resumes maintenance; after that, Update routes input every
 * frame while coroutines play warps, escapes, explosions and game-over sequences. Most state lives
 * in the Game.Current, MissionManager.Current, CameraSplit.Current and BattleUI.Current
 * singletons, which this class reads and changes, and it exposes itself through the static
 * Current. Mode changes go through ChangeSceneMode, which runs one transition coroutine at a time.
 * Rewards and new crews are first staged by the Add methods and then applied by CommitReward and
 * CommitAddingCrew.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using BellaRo;
using BellaRo.Entity;
using BellaRo.Entity.AdventureBook;
using BellaRo.Entity.Online;
using BellaRo.Utilities;

/// <summary>
/// Scene controller that other components reach through Current. Mission callbacks, ship and team
/// events, captain events and menu callbacks are all wired back to methods of this instance, so the
/// instance that set Current is the one that reacts to them.
/// </summary>
public class Battle : MonoBehaviour
{
    /// <summary>
    /// Name of the static beacon looked up in galaxy 1, sector 1 when the profile has no current
    /// beacon. Start makes it both the current and the checkpoint beacon and places the player
    /// token there.
    /// </summary>
    private const string PLAYER_START_BEACON_NAME = "Quest1-1";

    /// <summary>
    /// Top-level presentation modes. mMode is the active mode, mNextMode is the target of the
    /// latest change request, and mPreviousMode is the mode left last, which the menu's close
    /// handler returns to.
    /// </summary>
    public enum SceneMode
    {
        Battle,
        StarMap,
        Dialog,
        Menu,
    }

    /// <summary>
    /// Set in Awake. A later Awake on another instance replaces it.
    /// </summary>
    public static Battle Current;

    /// <summary>
    /// Parent transform for both ships, the crew marker and the pooled miss markers. The player
    /// ship sits at its origin and the enemy ship 23 units along x.
    /// </summary>
    public Transform Container;

    /// <summary>
    /// Ship whose side the tap camera shows. SelectShip and EndBattle set it, and
    /// FocusPlayerShip/FocusEnemyShip compare against it so they do not refocus the side that is
    /// already selected.
    /// </summary>
    internal Ship mSelectedShip;
    /// <summary>
    /// Previous value of mSelectedCrew, saved by SelectCrew before each change.
    /// </summary>
    internal Crew mLastSelectedCrew;
    /// <summary>
    /// Crew that taps on other rooms will move. Null when nothing is selected.
    /// </summary>
    internal Crew mSelectedCrew;
    /// <summary>
    /// Marker object reparented under the selected crew and hidden when the selection is cleared.
    /// </summary>
    internal GameObject mCrewMarker;

    public BackgroundController Background;

    /// <summary>
    /// False until UpdateBattleHUD first runs after Start. That first call refreshes the weapon
    /// cards and hooks HUDExecuteTask once.
    /// </summary>
    bool mHasSetupHUDProtocols;

    /// <summary>
    /// Camera used to turn screen taps into world rays. It starts as Camera.main, becomes the left
    /// split camera in Start, and then follows whichever side is selected.
    /// </summary>
    Camera mControlledCamera;

    Ship mPanTargetShipController;
    float mPanToSelectedShipTime;
    Vector3 mPanToSelectedShipSpeed;

    public GameObject BulletMissedObjectPrefab;

    /// <summary>
    /// Size of the ring of miss markers. At most this many can be visible at once before the oldest
    /// one is reused.
    /// </summary>
    const int BULLET_MISSED_OBJECT_TOTAL = 10;
    List<BulletMissedController> mBulletMissedControllers;
    /// <summary>
    /// Next slot in the ring to reuse. It wraps modulo BULLET_MISSED_OBJECT_TOTAL.
    /// </summary>
    int mCurrentBulletMissedObjectIndex;

    /// <summary>
    /// Parent of every repair and extinguish icon. Scene transitions toggle the whole group at
    /// once.
    /// </summary>
    public GameObject RepairIconGroup;
    GameObject mRepairIconPrefab;
    GameObject mExtinguishIconPrefab;

    /// <summary>
    /// CameraShake components of the left (player) and right (enemy) split cameras, cached in
    /// Start. The Shake and Reset helpers skip their call while these are null.
    /// </summary>
    CameraShake mCachePlayerShakeCamera;
    CameraShake mCacheEnemyShakeCamera;

    /// <summary>
    /// True between StartBattle and EndBattle. It gates the countdown clock, side-switch input, the
    /// low-hull warning and what the main menu offers.
    /// </summary>
    bool mIsInBattle;
    /// <summary>
    /// Set by EnterArenaBattle and cleared when an arena fight ends. While it is set, enemies load
    /// fully healed and a player loss plays the arena lose cutscene instead of a game over.
    /// </summary>
    bool mIsInArenaBattle;
    /// <summary>
    /// Hull damage and missile count recorded by EnterArenaBattle when an arena fight begins.
    /// </summary>
    int mPlayerHullDamageBeforeArena;
    int mPlayerMissileLeftBeforeArena;
    bool mIsEscapeFromBattle;

    #region Change scene mode animation

    /// <summary>
    /// Timer and step of the frame-driven transition in UpdateChangeSceneMode. A state of -1 means
    /// no transition is in progress.
    /// </summary>
    float mChangeSceneModeTimer;
    int mChangeSceneModeState;

    /// <summary>
    /// Page and argument the menu opens with on the next switch to Menu mode. After each opening
    /// they are reset to MainMenu with a null argument, so callers set them just before
    /// ChangeSceneMode.
    /// </summary>
    UIPage.MenuPageType mBeginUIPage;
    UIPageArgument mBeginUIPageArg;

    /// <summary>
    /// Argument objects kept for reuse, so opening the main menu or the shop fills an existing
    /// instance instead of allocating a new one.
    /// </summary>
    MainMenuUIPage.MainMenuUIPageArgument mMainMenuPageArg;
    ShopUIPage.ShopUIPageArgument mShopPageArgument;

    SceneMode mPreviousMode;
    SceneMode mNextMode;
    SceneMode mMode;

    /// <summary>
    /// Input layer passed to every mouse query in Update. SetInputLayer changes it.
    /// </summary>
    byte mInputLayer = InputWrapper.INPUT_LAYER_BATTLE;
    /// <summary>
    /// Input mask saved on entering Menu mode and restored on leaving it.
    /// </summary>
    byte mSavedInputLayerBetweenSceneMode;
    #endregion

    #region Limit clickable area behaviour

    /// <summary>
    /// Custom clickable screen rectangle read as (x, y, width, height) in pixels. When
    /// mIsLimitClickableArea is set, it replaces the default area used in Update.
    /// </summary>
    Vector4 mLimitClickableArea;
    bool mIsLimitClickableArea;

    #endregion

    public StarMapController StarMapController;

    public bool UsePanCurve;
    public AnimationCurve PanToShipCurve;

    /// <summary>
    /// Rewards staged by the Add methods and shown and applied by CommitReward. Awake fills the
    /// resource dictionary with the four main resource types so lookups by those keys always
    /// succeed.
    /// </summary>
    Dictionary<byte, GameResourceItem> mRewardGameResourceItems;
    List<ModuleItem> mRewardModuleItems;
    List<BluePrintItem> mRewardBluePrint;
    List<AdventureBookAchieveItem> mRewardAdventureBookAchieveItems;
    List<CrewData> mCrewDataToBeAdded;

    /// <summary>
    /// True while the reward flow still waits on the player, such as the cargo discard page or the
    /// install prompt. OnApplicationPause does not open the menu while it is set.
    /// </summary>
    public bool IsRewardInProgress { get; private set; }
    /// <summary>
    /// True from CommitAddingCrew until the crews fit the ship, either right away or after
    /// FinishDismissExceedingCrews.
    /// </summary>
    public bool IsAddingCrewInProgress { get; private set; }
    /// <summary>
    /// True while __BeginReviveUnConciousCrewFromBattle runs. BeginReviveUnConciousCrewFromBattle
    /// refuses to start a second one while it is set.
    /// </summary>
    public bool IsReviveCrewInProgress { get; private set; }
    /// <summary>
    /// Public flag for a swapped player team. Update applies the swap on the next Battle-mode frame
    /// and clears the flag; the scene transition into Battle also restarts the split camera while
    /// it is set.
    /// </summary>
    public bool IsPlayerTeamHasBeenChanged = false;

    /// <summary>
    /// Set after each warp so that the next EnableBattleScene regenerates the background once.
    /// </summary>
    bool mNeedReloadBackgroundWhenEnableBattleScene = true;
    /// <summary>
    /// One-shot flag that StartBattle reads to choose the boss theme, and then clears.
    /// </summary>
    public bool nextIsBoss;

    /// <summary>
    /// One-shot flag read by BackToSpaceTheme. When it is set, the music fades out instead of the
    /// space theme starting, and the flag clears.
    /// </summary>
    public bool silentAfterBattle;

    /// <summary>
    /// Raised by Update after a crew move order succeeds, with the crew and the destination block.
    /// </summary>
    public System.Action<Crew, Block> OnPlayerDidMoveCrew;
    public System.Action<WeaponModule, Block> OnPlayerDidFireWeapon;
    public System.Action OnPlayerDidCloak;

    #region Ship's threat behaviour

    /// <summary>
    /// Countdown clock for timed threats. Awake replaces any serialized instance with a new one and
    /// routes its callbacks to MissionManager and the HUD clock.
    /// </summary>
    [SerializeField]
    BattleCountdownClockController mCountdownClock;

    #endregion

    #region User input behaviour

    /// <summary>
    /// Swipe distance needed to switch sides, given as a percentage of screen width. Awake converts
    /// it to pixels: 10 on a 1280-pixel-wide screen gives 128 pixels.
    /// </summary>
    public float MinSwipeToSwitchSide = 10.0f;

    /// <summary>
    /// Pixel form of the swipe threshold, the x where the current press started, and the last drag
    /// distance. The distance is previous x minus current x, so it is positive when the finger
    /// moves left.
    /// </summary>
    float mMinSwipeToSwitchSide;
    float previousTouchX;
    float touchDelta;

    /// <summary>
    /// True while the player is aiming a weapon. A release over an enemy room then selects that
    /// room as the target.
    /// </summary>
    public bool IsInTargeting = false;

    /// <summary>
    /// World-space crosshair that follows the pointer while aiming. SetIsInTargeting loads
    /// CrosshairShowDelay into mTimeUntilShowCrosshair when targeting starts.
    /// </summary>
    public GameObject DraggingCrosshair;
    public float CrosshairShowDelay = 0.5f;
    float mTimeUntilShowCrosshair;

    #endregion

    #region COMMANDS

    /// <summary>
    /// Debug console, found on the first terminal command. SaveTeam writes its confirmation there.
    /// </summary>
    Terminal mTerminal;

    /// <summary>
    /// Path of the last team file loaded by LoadTeamFromFile.
    /// </summary>
    string mLastLoadedTeamFileName;

    #endregion

    #region UI state

    /// <summary>
    /// Created from a prefab on the first HighlightBlock call and reused afterwards.
    /// </summary>
    BlockHighlightController mBlockHighlightController;

    /// <summary>
    /// Input state. STATE_NORMAL handles crew selection, crew movement and targeting;
    /// STATE_SELECT_BLOCK waits for one tap that picks an enemy room.
    /// </summary>
    byte mState;

    public const int STATE_NORMAL = 0;
    public const int STATE_SELECT_BLOCK = 1;

    /// <summary>
    /// Set when a press lands on the side that is not focused and has already switched focus, so
    /// the rest of that press is not also read as a swipe.
    /// </summary>
    bool _mIsTapForSwitch = false;

    /// <summary>
    /// Explosion left from the last enemy destruction. StartBattle destroys it so it does not carry
    /// over into the next fight.
    /// </summary>
    GameObject _enemyExplosionParticle;

    public Camera ControlledCamera
    {
        get { return mControlledCamera; }
    }

    public bool IsInBattle()
    {
        return mIsInBattle;
    }

    public bool IsInArenaBattle()
    {
        return mIsInArenaBattle;
    }

    public SceneMode Mode
    {
        get { return mMode; }
    }

    public SceneMode PreviousMode
    {
        get { return mPreviousMode; }
    }

    /// <summary>
    /// Reads Game.Current.Team on every access, so a team replaced in Game is seen at once;
    /// EnemyTeam below works the same way.
    /// </summary>
    public Team Team
    {
        get { return Game.Current.Team; }
    }

    public Team EnemyTeam
    {
        get { return Game.Current.EnemyTeam; }
    }

    public BattleCountdownClockController CountdownClock()
    {
        return mCountdownClock;
    }

    #endregion

    /// <summary>
    /// Builds the objects that must exist before Start: the crew marker, the miss-marker pool, the
    /// icon prefabs, the reward buffers and the countdown clock. It also hooks mission start and
    /// resumes Game.Current.
    /// </summary>
    void Awake()
    {
        Current = this;

        mControlledCamera = Camera.main;
        mMinSwipeToSwitchSide = Screen.width * MinSwipeToSwitchSide / 100;

        CreateCrewMarker();

        mBulletMissedControllers = new List<BulletMissedController>(BULLET_MISSED_OBJECT_TOTAL);
        mCurrentBulletMissedObjectIndex = 0;
        for (int i = 0; i < BULLET_MISSED_OBJECT_TOTAL; i++)
        {
            // The miss markers are created inactive under Container. ShowBulletMissedObject then
            // activates and moves them in turn instead of instantiating one per miss.
            GameObject bulletMissedObject = GameObject.Instantiate(BulletMissedObjectPrefab, Vector3.zero, Quaternion.identity);
            bulletMissedObject.transform.parent = Container;

            //// start as deactivated object
            bulletMissedObject.SetActive(false);

            BulletMissedController controller = bulletMissedObject.GetComponent<BulletMissedController>();
            mBulletMissedControllers.Add(controller);
        }

        mRepairIconPrefab = Resources.Load("Prefab/Entity/RepairIcon") as GameObject;
        mExtinguishIconPrefab = Resources.Load("Prefab/Entity/ExtinguishIcon") as GameObject;

        // Every mission start is forwarded to Team.OnBeginMission through OnBeginMission.
        MissionManager.Current.OnBeginMission += OnBeginMission;

        mChangeSceneModeTimer = 0;
        // -1 marks the frame-driven transition as idle.
        mChangeSceneModeState = -1;

        // The four main resource types start with zero amounts, so CommitReward and ClearAllReward
        // can index them directly. The Set and Add reward methods log an error for any other type.
        mRewardGameResourceItems = new Dictionary<byte, GameResourceItem>(4);
        mRewardGameResourceItems.Add(GameResourceItem.TYPE_MAIN_FUEL, new GameResourceItem(GameResourceItem.TYPE_MAIN_FUEL, 0));
        mRewardGameResourceItems.Add(GameResourceItem.TYPE_MAIN_GOLD, new GameResourceItem(GameResourceItem.TYPE_MAIN_GOLD, 0));
        mRewardGameResourceItems.Add(GameResourceItem.TYPE_MAIN_GEM, new GameResourceItem(GameResourceItem.TYPE_MAIN_GEM, 0));
        mRewardGameResourceItems.Add(GameResourceItem.TYPE_MAIN_MISSILE, new GameResourceItem(GameResourceItem.TYPE_MAIN_MISSILE, 0));
        mRewardModuleItems = new List<ModuleItem>(4);
        mRewardBluePrint = new List<BluePrintItem>(4);
        mRewardAdventureBookAchieveItems = new List<AdventureBookAchieveItem>(2);
        mCrewDataToBeAdded = new List<CrewData>(2);

        IsAddingCrewInProgress = false;

        mMainMenuPageArg = new MainMenuUIPage.MainMenuUIPageArgument();
        mShopPageArgument = new ShopUIPage.ShopUIPageArgument();

        mNeedReloadBackgroundWhenEnableBattleScene = true;

        // Clears any pause left on Game by a previous scene.
        Game.Current.Resume();

        //--- 倒數計時 ---
        mCountdownClock = new BattleCountdownClockController();
        // Each clock event is forwarded to MissionManager. Timeout also zeroes and hides the HUD
        // clock and stop hides it, so the HUD does not keep showing a stale time.
        mCountdownClock.Initialize();

        mCountdownClock.OnStarted = () =>
        {
            MissionManager.Current.OnCountdownStart();
        };
        mCountdownClock.OnPaused = () =>
        {
            MissionManager.Current.OnCountdownPause();
        };
        mCountdownClock.OnResumed = () =>
        {
            MissionManager.Current.OnCountdownResume();
        };
        mCountdownClock.OnTimeout = () =>
        {
            Debug.LogFormat("[Battle] CountDownClock.SetTimeLeft: 0");
            BattleUI.Current.CountDownClock.SetTimeLeft(0);
            BattleUI.Current.CountDownClock.Hide();

            MissionManager.Current.OnCountdownTimeout();
        };
        mCountdownClock.OnWarnTimeout = () =>
        {
            MissionManager.Current.OnCountdownWillTimeout();
        };
        mCountdownClock.OnLabelChanged = (string text) =>
        {
            BattleUI.Current.CountDownClock.SetLabel(text);
        };
        mCountdownClock.OnStopped = () =>
        {
            BattleUI.Current.CountDownClock.Hide();
            MissionManager.Current.OnCountdownStop();
        };
    }

    /// <summary>
    /// Runs once as a coroutine after Awake, and the order of its steps matters. The team must be
    /// loaded before the cameras start on its ship, and the beacon must be known before the quest
    /// is chosen. The game-over block can wait on the revive dialog, and it must finish before the
    /// ship is repaired and saved. The yields spread the work over several frames.
    /// </summary>
    IEnumerator Start()
    {
        #region Setup Music

        // Players whose progress is at least 1.0 start with the space theme; new players get no
        // music from this step.
        if (Game.Current.CurrentPlayerProfile.OverallProgress >= 1.0f)
        {
            BackToSpaceTheme();
        }

        #endregion

        #region Setup modules
        ModuleDrawer.LoadSharedMaterials();
        #endregion

        #region Player load game data

        // After a game over, the remote user and the saved data are reloaded, so the scene starts
        // from what the game-over sequence saved.
        if (PlayerPrefsWrapper.GameWasOver)
        {
            Game.Current.LoadLastPlayedRemoteUser();
            Game.Current.LoadData();
        }

        #endregion

        #region Player team initialization
        // Hangar slot 0 is loaded as the player's team. Its guid is stored on the team so later
        // saves write back to the same slot.
        System.Guid teamGuid = Hangar.Current.GetTeamGuids(0);
        string teamFileName = Hangar.Current.GetTeamFileName(0);

        LoadTeamFromFile(teamFileName);

        Team.ReferenceGuid = teamGuid;
        #endregion

        #region Setup Battle UI
        BattleUI.Current.gameObject.SetActive(true);
        BattleUI.Current.RootUIPanel.alpha = 1;
        BattleUI.Current.DeferLateUpdate(Time.deltaTime);
        mHasSetupHUDProtocols = false;
        #endregion

        #region Missions initialization

        MissionManager.Current.LoadQuests();
        MissionManager.Current.PurgeExpiredRandomQuest();

        #endregion

        #region Camera and scene initialization

        mCachePlayerShakeCamera = CameraSplit.Current.LeftCamera.GetComponent<CameraShake>();
        mCacheEnemyShakeCamera = CameraSplit.Current.RightCamera.GetComponent<CameraShake>();

        // The split camera starts on the player ship, and its left camera becomes the tap camera.
        CameraSplit.Current.StartGame(Team.Ship);
        mControlledCamera = CameraSplit.Current.LeftCamera;

        #endregion

        #region Set player's location to Beacon

        int sector = Game.Current.CurrentPlayerProfile.Sector;
        int galaxy = Game.Current.CurrentPlayerProfile.Galaxy;

        // With no saved beacon, the static beacons of galaxy 1, sector 1 are loaded and the named
        // start beacon becomes both current and checkpoint. If that beacon is missing, only an
        // error is logged and the player token is not placed.
        if (Beacon.IsEmpty(Game.Current.CurrentPlayerProfile.CurrentBeacon))
        {
            Beacon targetBeacon = Beacon.Empty;
            StaticBeaconManager.Current.LoadCurrentGalaxyStaticBeacons(1, 1);

            if (StaticBeaconManager.Current.TryGetStaticBeacon(PLAYER_START_BEACON_NAME, out targetBeacon))
            {
                Debug.Log("Start from default beacon");
                Game.Current.CurrentPlayerProfile.CurrentBeacon = targetBeacon;
                Game.Current.CurrentPlayerProfile.CheckpointBeacon = targetBeacon;
                StarMapController.PlayerToken.SetStartBeacon(sector, galaxy, targetBeacon);
            }
            else
            {
                Debug.LogError("Failed to set player's current Beacon");
            }
        }
        else
        {
            StarMapController.PlayerToken.SetStartBeacon(sector, galaxy, Game.Current.CurrentPlayerProfile.CurrentBeacon);
        }
        // The special-planet button and the maintenance UI are synced once the beacon is known.
        BattleUI.Current.RefreshSpecialPlanetButton();

        BattleUI.Current.SyncTeamMaintenanceUI();

        yield return null;
        #endregion

        #region Game over - revive crews
        if (PlayerPrefsWrapper.GameWasOver)
        {
            Debug.Log("<color=red>Game was over!!</color>");

            // The penalty path runs only when progress is at least 5.25 and the last game over set
            // HAS_PENALTY. Otherwise only the repair further below runs.
            if (Game.Current.CurrentPlayerProfile.OverallProgress >= 5.25f && GameOverUIPage.HAS_PENALTY)
            {
                // ------------------------------------------------------
                for (int i = 0; i < Team.CrewsOnBoard.Count; i++)
                {
                    // Every crew on board loses skill experience and reloads its bonuses before
                    // survival is decided.
                    Crew crew = Team.CrewsOnBoard[i];
                    crew.ApplyPenaltySkillExpWhenDie();
                    crew.OnReloadBonus();
                }

                // ------------------------
                List<Crew> crewsAreGoingToDie = new List<Crew>();
                // The revive list is written before the dialog and cleared only after it. A
                // restart during the dialog therefore finds a non-empty list and matches the same
                // names again instead of rolling new ones.
                string[] reviveList = PlayerPrefsWrapper.ReviveCrewList;
                if (reviveList.Length > 0)
                {
                    // Each stored name is matched against both the unconscious crews and the
                    // on-board crews.
                    for (int revive = 0; revive < reviveList.Length; revive++)
                    {
                        if (Team.GetAllUnConciousCrews() != null)
                        {
                            for (int i = 0; i < Team.GetAllUnConciousCrews().Count; i++)
                            {
                                Crew crew = Team.GetAllUnConciousCrews()[i];
                                if (crew.CrewName == reviveList[revive])
                                {
                                    crewsAreGoingToDie.Add(crew);
                                }
                            }
                        }
                        for (int i = 0; i < Team.CrewsOnBoard.Count; i++)
                        {
                            Crew crew = Team.CrewsOnBoard[i];
                            if (crew.CrewName == reviveList[revive])
                            {
                                crewsAreGoingToDie.Add(crew);
                            }
                        }
                    }
                }
                else
                {
                    //// Process Infirmary module's ReviveChance if having one or more installed
                    //// ------------------------------------
                    float reviveChanceFromInfirmary = 0;
                    // The revive chance of every installed infirmary is summed. The total is added
                    // to each crew's survive rate as percentage points.
                    foreach (Module module in Team.Ship.Modules)
                    {
                        if (module.RoomType == Room.TYPE_INFIRMARY)
                        {
                            reviveChanceFromInfirmary += (module as InfirmaryModule).ReviveChance;
                        }
                    }
                    //// ------------------------------------

                    for (int i = 0; i < Team.CrewsOnBoard.Count; i++)
                    {
                        Crew crew = Team.CrewsOnBoard[i];

                        // Example: a survive rate of 60 plus 15 from infirmaries gives 75, and a
                        // roll of 80 is above it, so that crew is at risk. The roll is capped at
                        // 99, so a total of 99 or more can never fail.
                        float surviveRateInPercentWithInfirmaryBonus = crew.GetSurviveRateInPercent() + reviveChanceFromInfirmary;
                        float randomSurviveRate = Mathf.Min(99, UnityEngine.Random.value * 100);
                        if (randomSurviveRate > surviveRateInPercentWithInfirmaryBonus)
                        {
                            crewsAreGoingToDie.Add(crew);
                        }
                    }

                    // If every crew failed the roll, one crew chosen at random is spared, so the
                    // list is never the whole team.
                    if (Team.CrewsOnBoard.Count == crewsAreGoingToDie.Count)
                    {
                        int rescueCrewIndex = UnityEngine.Random.Range(0, crewsAreGoingToDie.Count);
                        crewsAreGoingToDie.RemoveAt(rescueCrewIndex);
                    }

                    // Random.Range with int bounds excludes the upper bound, so removalAmount is 0
                    // or 1. At most one crew stays at risk and about half the time none does;
                    // extra entries are removed from the front.
                    int removalAmount = UnityEngine.Random.Range(0, 2);
                    while (crewsAreGoingToDie.Count > removalAmount)
                    {
                        crewsAreGoingToDie.RemoveAt(0);
                    }
                }
                
                // Only newly rolled crews are written to the revive list, since a reused list is
                // already stored.
                if (crewsAreGoingToDie.Count > 0)
                {
                    if (reviveList.Length == 0)
                    {
                        for (int died = 0; died < crewsAreGoingToDie.Count; died++)
                        {
                            PlayerPrefsWrapper.AddReviveCrew(crewsAreGoingToDie[died].CrewName);
                        }
                    }
                    Debug.Log("<color=red>Some of your crews are almost die !!</color>");
                    // Start waits here until the player resolves the revive dialog.
                    yield return StartCoroutine(__ShowReviveCrewUI(crewsAreGoingToDie));
                }
                else
                {
                    Debug.Log("<color=red>Your crews are safety !!</color>");
                }
            }
            
            // ------------------------
            PlayerPrefsWrapper.GameWasOver = false;
            // Clearing the flag and the list keeps the next launch from running this game-over
            // block again.
            PlayerPrefsWrapper.RemoveAllReviveCrewList();

            Team playerTeam = Game.Current.Team;
            // After a game over, every module and crew and the hull are fully repaired and crews
            // set to idle.
            for (int i = 0; i < playerTeam.Ship.Modules.Count; i++)
            {
                Module module = playerTeam.Ship.Modules[i];
                //// set module as full health
                module.HealthDamages = 0;
                module.IsBroken = false;
            }
            for (int i = 0; i < playerTeam.CrewsOnBoard.Count; i++)
            {
                playerTeam.CrewsOnBoard[i].HealthDamages = 0;
                // Resets every crew's state to Idle after the game over.
                playerTeam.CrewsOnBoard[i].State = CrewState.Idle;
            }
            playerTeam.Ship.HealthDamages = 0;
            playerTeam.Ship.ShieldDamages = 0;
            // Missiles are refilled to the magazine size, and the repaired team is saved back to
            // its hangar slot.
            playerTeam.Missiles = playerTeam.Ship.MagazineSize;

            Hangar.Current.SaveTeam(playerTeam, playerTeam.ReferenceGuid);
        }
        #endregion

        ReloadBackground();

        #region Decide start MainStory quest or calculate player's last beacon for starting free missions
        // The shop/hangar button starts disabled. It is enabled only when the player starts on a
        // service beacon that has no bookmark.
        BattleUI.Current.BttnShopOrHangar.enabled = false;
        // A bookmark on the current beacon comes first and its mission is played. Otherwise
        // progress 0 or less starts the main story, and a hangar, shop, stargate or arena beacon
        // just enables the button.
        if (GalaxyController.Current.Galaxy.HasBookmarked(Game.Current.CurrentPlayerProfile.CurrentBeacon))
        {
            MissionManager.Current.PlayBeacon(Game.Current.CurrentPlayerProfile.CurrentBeacon);
        }
        else if (Game.Current.CurrentPlayerProfile.OverallProgress <= 0.0f)      // JUST START GAME
        {
            // A new game begins the main story quest and unlocks sectors 1 and 2.
            Quest mainStoryQuest = MissionManager.Current.BeginQuest("MainStory");

            Game.Current.CurrentPlayerProfile.UnlockSector(1);
            Game.Current.CurrentPlayerProfile.UnlockSector(2);

            // ------ SPECIAL for START FIRST MISSION: let ship a little damaged, engine room damaged heavily
            Module module = Team.Ship.FindModule(Room.TYPE_ENGINE);
            // Example: an engine with health 10 takes ceil(8) = 8 damage and keeps 2. The hull
            // then takes half its health as damage, rounded up.
            module.HealthDamages = (byte)Mathf.CeilToInt(module.Health - 2);
            module.OnShipUpdate(0f);
            module.Drawer.ChangeToDamaged(forceUpdateVisual: true);
            Team.Ship.HealthDamages = (byte)Mathf.CeilToInt(0.5f * Team.Ship.Health);
            // Fixed starting resources for a new game, with missiles filled to the magazine size.
            Game.Current.CurrentPlayerProfile.Gold = 2600;
            Game.Current.CurrentPlayerProfile.Gem = 10;
            Game.Current.Team.Missiles = Team.Ship.MagazineSize;
            // ------

            BeaconBookmark bookmark =
                GalaxyController.Current.Galaxy.AddBeaconBookmark(
                Game.Current.CurrentPlayerProfile.CurrentBeacon,
                "__FirstQuest__",
                Settings.BOOKMARK_TYPE_MISSION,
                true);
            // The bookmark on the start beacon points at the main story quest and its bootstrap
            // mission. It is the same kind of bookmark that the HasBookmarked check above looks
            // for.
            bookmark.QuestGuid = mainStoryQuest.ReferenceGuid;
            bookmark.MissionName = mainStoryQuest.GetBootStrapMission().Name;
        }
        else if (Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == Beacon.TYPE_HANGAR
            || Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == Beacon.TYPE_SHOP
            || Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == Beacon.TYPE_STARGATE
            || Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType() == Beacon.TYPE_ARENA)
        {
            Debug.Log("Start with no mission, enable hangar/shop button");
            // Service beacons with no mission let the player open the shop or hangar at once.
            BattleUI.Current.BttnShopOrHangar.enabled = true;
        }
        #endregion

        yield return null;

        // Galaxy token controllers are synced only after the beacon and the quest choice above are
        // settled.
        GalaxyController.Current.SyncAllGalaxyTokenControllers();

        ReloadBackground();

        #region Maintenance
        // Maintenance resumes only after the game-over repair and quest setup have run.
        MaintenanceManager.Current.Resume();
        #endregion

        // Special-offer ads show only when at least one offer is available.
        if (SpecialOfferManager.Current.GetAvailableSpecialOffer().Count > 0)
        {
            Debug.Log("Has special offer available.");
            SpecialOfferManager.Current.ShowSpecialOfferAds();
        }
    }

    /// <summary>
    /// Loads the tutorial dialog, waits for its Show coroutine and then destroys it. A caller that
    /// yields on this method waits until the dialog is done.
    /// </summary>
    public IEnumerator ShowGoToHangarButtonTutorialDialog()
    {
        GameObject dialogPrefab = Resources.Load("Prefab/UI/InGameMenu/GoToHangarButtonTutorialDialog") as GameObject;

        GameObject dialogGameObject = Instantiate(dialogPrefab);
        dialogGameObject.transform.position = new Vector3(1000, 0, 0);
        GoToHangarButtonDialog dialog = dialogGameObject.GetComponent<GoToHangarButtonDialog>();

        yield return StartCoroutine(dialog.Show());

        Destroy(dialogGameObject);
    }

    /// <summary>
    /// Shows the revive dialog for the given crews and loops while the player picks "get more
    /// gold". Each such pass opens the bank menu and shows the dialog again once the menu has
    /// closed. Revive or RIP ends the loop.
    /// </summary>
    IEnumerator __ShowReviveCrewUI(List<Crew> crewsAreGoingToDie)
    {
        #region Setup CrewTrap

        GameObject reviveCrewDialogPrefab = Resources.Load<GameObject>("Prefab/UI/InGameMenu/ReviveCrewDialog");
        GameObject reviveCrewDialogGameObject = Instantiate(reviveCrewDialogPrefab, new Vector3(-20, 12, 0), Quaternion.identity);
        ReviveCrewDialog reviveCrewDialog = reviveCrewDialogGameObject.GetComponent<ReviveCrewDialog>();
        // The dialog is created inactive and enabled one yielded frame later, with a further frame
        // before it is filled.
        reviveCrewDialogGameObject.SetActive(false);

        yield return null;

        reviveCrewDialogGameObject.SetActive(true);

        yield return null;

        #endregion

        #region Setup Crew datas
        CrewData[] datas = new CrewData[crewsAreGoingToDie.Count];
        for (int i = 0; i < crewsAreGoingToDie.Count; i++)
        {
            // Setting damage equal to health knocks each listed crew out; their Data is what the
            // dialog shows.
            crewsAreGoingToDie[i].HealthDamages = crewsAreGoingToDie[i].Health;
            datas[i] = crewsAreGoingToDie[i].Data;
        }
        #endregion

        ReviveCrewDialog.ReviveCrewDialogResult reviveDialogResult = ReviveCrewDialog.ReviveCrewDialogResult.GetMoreGold;

        // Input mask at entry. Each loop pass restores it, so coming back from the bank menu does
        // not leave the menu-only input mask active.
        byte savedInputMask = InputWrapper.InputMask;

        while (reviveDialogResult == ReviveCrewDialog.ReviveCrewDialogResult.GetMoreGold)
        {
            InputWrapper.SetEnableOnly(savedInputMask);

            // The dialog's callback clears this flag, and the coroutine polls it every frame.
            bool isWaitingForUserConfirm = true;
            reviveCrewDialog.show(datas, (ReviveCrewDialog.ReviveCrewDialogResult r) =>
            {
                reviveDialogResult = r;
                isWaitingForUserConfirm = false;
            });

            while (isWaitingForUserConfirm)
            {
                yield return null;
            }

            // Revive brings back every unconscious crew, takes 2000 gold and saves. One analytics
            // event is sent per crew, counted before the revival.
            if (reviveDialogResult == ReviveCrewDialog.ReviveCrewDialogResult.Revive)
            {
                // start continue playing, revive all death crews
                int totalCrewsRevived = Team.GetNumberOfUnConciousCrews();
                for (int i = 0, max = totalCrewsRevived; i < max; i++)
                {
                    JALRATOAdjustHelper.TRACK_EVENT_CREW_REVIVED();
                    GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_CREW, GoogleAnalyticManager.GA_ACT_REVIVED, GoogleAnalyticManager.GA_LABEL_REVIVE, 1);
                }

                Team.ReviveAllUnconciousCrews();

                Game.Current.CurrentPlayerProfile.PayGold(2000);

                Game.Current.SaveData();
            }
            else if (reviveDialogResult == ReviveCrewDialog.ReviveCrewDialogResult.RIP)
            {
                // start continue playing, delete death crew from roster
                int totalCrewsRevived = Team.GetNumberOfUnConciousCrews();

                UserStatRecorder.Instance.ReportDeadCrews(totalCrewsRevived);

                for (int i = 0; i < totalCrewsRevived; i++)
                {
                    JALRATOAdjustHelper.TRACK_EVENT_CREW_DIE();
                    GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_CREW, GoogleAnalyticManager.GA_ACT_DIED, GoogleAnalyticManager.GA_LABEL_DIE, 1);
                }

                Team.PermanentRemoveAllUnconciousCrew();
            }
            else if (reviveDialogResult == ReviveCrewDialog.ReviveCrewDialogResult.GetMoreGold)
            {
                // The dialog is hidden while the bank is open. The wait checks both mNextMode and
                // mMode, so the loop does not go on before the switch into Menu has even finished.
                reviveCrewDialog.SetVisible(false);
                mBeginUIPage = UIPage.MenuPageType.Bank;
                ChangeSceneMode(SceneMode.Menu);

                while (mNextMode == SceneMode.Menu || mMode == SceneMode.Menu)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                reviveCrewDialog.SetVisible(true);
            }
        }
    }

    /// <summary>
    /// Handles the debug commands /saveship, /loadship and /loadenemyship, each followed by a team
    /// name taken as the trimmed rest of the line. Other text is ignored.
    /// </summary>
    void OnTerminalCommand(string text)
    {
        if (mTerminal == null)
        {
            mTerminal = FindObjectOfType(typeof(Terminal)) as Terminal;
        }

        if (text.StartsWith("/saveship "))
        {
            string teamName = text.Substring("/saveship ".Length).Trim();
            SaveTeam(teamName);
        }
        if (text.StartsWith("/loadship "))
        {
            string teamName = text.Substring("/loadship ".Length).Trim();
            LoadTeam(teamName);
        }


        if (text.StartsWith("/loadenemyship "))
        {
            string teamName = text.Substring("/loadenemyship ".Length).Trim();
            LoadEnemyTeam(teamName, false, false);
        }
    }


    /// <summary>
    /// Writes the player team to "&lt;name&gt;.team" in the ship data folder and reports the path
    /// on the terminal. It relies on mTerminal, which OnTerminalCommand finds first.
    /// </summary>
    void SaveTeam(string teamName)
    {
        string shipDataDir = FileManager.GetGameDataShipDataFolder();
        string fileName = System.IO.Path.Combine(shipDataDir, string.Format("{0}.team", teamName));
        Utility.SaveTeam(Team, fileName);

        mTerminal.WriteLine(string.Format("Saved to {0}", fileName), mTerminal.InfoColor);
    }

    /// <summary>
    /// Uses the same "&lt;name&gt;.team" path rule as SaveTeam and LoadTeam.
    /// </summary>
    public bool IsTeamExists(string teamName)
    {
        string shipDataDir = FileManager.GetGameDataShipDataFolder();
        string fileName = System.IO.Path.Combine(shipDataDir, string.Format("{0}.team", teamName));

        return System.IO.File.Exists(fileName);
    }

    public void LoadTeam(string teamName)
    {
        string shipDataDir = FileManager.GetGameDataShipDataFolder();
        string fileName = System.IO.Path.Combine(shipDataDir, string.Format("{0}.team", teamName));

        LoadTeamFromFile(fileName);
    }

    /// <summary>
    /// Replaces the player team with one read from a file and rebuilds its runtime wiring. That
    /// covers database sync, module restore hooks, prison and VIP hooks, agent registration in
    /// Game, placement at the Container origin, reloads of derived stats, and clamping missiles and
    /// fuel. A missing file only logs an error and leaves the current team untouched.
    /// </summary>
    public void LoadTeamFromFile(string fileName)
    {
        if (!System.IO.File.Exists(fileName))
        {
            Debug.LogError(string.Format("Error file {0} not found", fileName));
            return;
        }

        mLastLoadedTeamFileName = fileName;

        // The team is reset before loading, so nothing from the previous team remains.
        Team.ResetData();
        Utility.LoadTeam(Team, fileName);

        #region synchronize modules attributes with ModuleItemDB
        // Module and crew attributes are synced with the cached databases before any of the
        // reloads below read them.
        Utility.SyncShipModulesAttributesWithDatabase(Team.Ship, ModuleItemDB.CachedAllModuleItemsDB);
        Utility.SyncCrewsAttributeWithDatabase(Team.CrewsOnBoard, CrewDataDB.CachedCrewDataDB);
        #endregion

        for (int i = 0; i < Team.Ship.Modules.Count; i++)
        {
            Module m = Team.Ship.Modules[i];
            // Each module runs its after-restore step once the whole team is loaded.
            m.ForceDoAfterRestoreData();
        }
        SelectShip(Team.Ship);

        // Prison breaks and lost VIPs on the new ship are routed to the mission handlers below.
        PrisonModule[] prisons = Team.Ship.GetComponentsInChildren<PrisonModule>();
        for (int i = 0; i < prisons.Length; i++)
        {
            prisons[i].OnPrisonBreak += OnPrisonBreak;
        }
        VIPModule[] vips = Team.Ship.GetComponentsInChildren<VIPModule>();
        for (int i = 0; i < vips.Length; i++)
        {
            vips[i].OnLostVIP += OnLostVIP;
        }

        // The ship and every crew are registered with Game as agents.
        Game.Current.AddAgent(Team.Ship);
        for (int i = Team.CrewsOnBoard.Count - 1; i >= 0; i--)
        {
            Game.Current.AddAgent(Team.CrewsOnBoard[i]);
        }

        Team.Ship.transform.parent = Container;
        Team.Ship.transform.localPosition = Vector3.zero;
        Team.Ship.ReloadBonus();
        Team.Ship.ReloadShield();
        Team.Ship.ReloadEvasion();
        Team.Ship.ReloadAccuracy();
        Team.Ship.CalculateBoundingSphere();

        // Example: a saved team with 12 missiles on a ship whose magazine holds 8 keeps 8. Fuel is
        // clamped to the fuel tank the same way.
        Team.Missiles = Mathf.Min(Team.Ship.MagazineSize, Team.Missiles);
        Team.Fuel = Mathf.Min(Team.Ship.FuelTank, Team.Fuel);

        SelectShip(Team.Ship);

        // Destruction, crew wipe and missile use on the new team are routed to this class's
        // handlers.
        Team.Ship.OnDestroyed += OnShipDestroyed;
        Team.OnAllCrewsDie += OnTeamAllCrewsDie;

        Team.OnMissileUsed += OnPlayerTeamUseMissile;

        BattleUI.Current.RefreshWeaponSkillCards();
        Team.Ship.FullChargingEngineImmediately();

        // Player crews come back when a battle ends. The enemy team gets the opposite setting in
        // LoadEnemyTeamByFullPathFileName.
        Team.IsReviveAllCrewsWhenBattleEnd = true;

        Team.Ship.gameObject.AddComponent<FloatingAnimator>();
        
    }

    /// <summary>
    /// Records each player missile launch in the user stats, the daily task and analytics, passing
    /// the amount along.
    /// </summary>
    void OnPlayerTeamUseMissile(int amount)
    {
        UserStatRecorder.Instance.ReportPlayerUseMissile();
        AdventureBookManager.Instance.DailyTask_ReportMissileWasFired();

        JALRATOAdjustHelper.TRACK_EVENT_MISSILE_USED();

        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_USE, GoogleAnalyticManager.GA_LABEL_MISSILE, amount);
    }

    void OnBeginMission(Mission mission)
    {
        Team.OnBeginMission(mission);
    }

    /// <summary>
    /// On the player ship, a prison break means a guest was lost. If the prison's mission is the
    /// current one, MissionManager handles the loss; otherwise the current mission is put on hold
    /// while the prison's mission plays its GuestLostScene. On the enemy ship it counts as a
    /// rescue, reported only when that mission is the current one. Missions without the needed
    /// scene are skipped.
    /// </summary>
    void OnPrisonBreak(PrisonModule module)
    {
        if (module.Ship == Team.Ship)
        {
            Debug.Log("Player: On Prison break");

            if (module.Mission != null)
            {
                if (module.Mission.GuestLostScene != null)
                {
                    // Missions are matched by ReferenceGuid rather than by object.
                    if (MissionManager.Current.Mission.ReferenceGuid == module.Mission.ReferenceGuid)
                    {
                        MissionManager.Current.OnGuestLost();
                    }
                    else
                    {
                        Debug.Log("Interrupt current mission");
                        MissionManager.Current.InteruptedWithMission(module.Mission, module.Mission.GuestLostScene, hangOnCurrentMission: true);
                    }
                }
            }
            else
            {
                Debug.Log("Player: Prison break Mission is null");
            }
        }
        else if (module.Ship == EnemyTeam.Ship)
        {
            Debug.Log("Enemy: On Prison break");

            if (module.Mission != null)
            {
                if (module.Mission.GuestRescuedScene != null)
                {
                    if (MissionManager.Current.Mission.ReferenceGuid == module.Mission.ReferenceGuid)
                    {
                        MissionManager.Current.OnGuestRescue();
                    }
                    else
                    {
                        Debug.LogError("Enemy: Prison break Guest Rescue scene is null");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same decision as OnPrisonBreak, fired when a VIP module loses its VIP.
    /// </summary>
    void OnLostVIP(VIPModule module)
    {
        if (module.Ship == Team.Ship)
        {
            Debug.Log("Player: On Lost VIP");

            if (module.Mission != null)
            {
                if (module.Mission.GuestLostScene != null)
                {
                    if (MissionManager.Current.Mission.ReferenceGuid == module.Mission.ReferenceGuid)
                    {
                        MissionManager.Current.OnGuestLost();
                    }
                    else
                    {
                        Debug.Log("Player: Interrupt current mission with GuestLost event");
                        MissionManager.Current.InteruptedWithMission(module.Mission, module.Mission.GuestLostScene, hangOnCurrentMission: true);
                    }
                }
            }
        }
        else if (module.Ship == EnemyTeam.Ship)
        {
            Debug.Log("Enemy: On Lost VIP");

            if (module.Mission != null)
            {
                if (module.Mission.GuestRescuedScene != null)
                {
                    if (MissionManager.Current.Mission.ReferenceGuid == module.Mission.ReferenceGuid)
                    {
                        MissionManager.Current.OnGuestRescue();
                    }
                    else
                    {
                        Debug.LogError("Enemy: Prison break Guest Rescue scene is null");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads the marker prefab and creates one inactive marker under Container. SelectCrew calls it
    /// again if the marker no longer exists.
    /// </summary>
    void CreateCrewMarker()
    {
        GameObject crewMarkerPrefab = Resources.Load("Prefab/Entity/CrewMarker") as GameObject;
        mCrewMarker = GameObject.Instantiate(crewMarkerPrefab, Vector3.zero, Quaternion.identity);
        mCrewMarker.transform.parent = Container;

        //// deactivated initially
        mCrewMarker.gameObject.SetActive(false);

        crewMarkerPrefab = null;
    }

    /// <summary>
    /// Stores the selected ship and points the tap camera at its side: the right camera for the
    /// enemy, the left for the player. In battle it also calls the matching BattleUI deselect
    /// method. A null argument becomes the player ship when no enemy ship exists, and the call
    /// returns early when only the player ship is missing.
    /// </summary>
    public void SelectShip(Ship controller)
    {
        if (controller == null)
        {
            if (controller == EnemyTeam.Ship)
            {
                controller = Team.Ship;
            }
            else if (controller == Team.Ship)
            {
                return;
            }
        }

        mSelectedShip = controller;
        if (mIsInBattle)
        {
            if (controller == EnemyTeam.Ship)
            {
                BattleUI.Current.SetSelectEnemyFalse();
                mControlledCamera = CameraSplit.Current.RightCamera;
            }
            else if (controller == Team.Ship)
            {
                BattleUI.Current.SetSelectPlayerFalse();
                mControlledCamera = CameraSplit.Current.LeftCamera;
            }
        }
        else
        {
            if (controller == EnemyTeam.Ship)
            {
                mControlledCamera = CameraSplit.Current.RightCamera;
            }
            else if (controller == Team.Ship)
            {
                mControlledCamera = CameraSplit.Current.LeftCamera;
            }
        }
    }

    /// <summary>
    /// Enters block-select mode. If the ship is the enemy's, focus moves to the enemy side first so
    /// the next tap lands there.
    /// </summary>
    public void OnSelectShipBlock(Ship ship)
    {
        Debug.Log("OnSelectShipBlock " + ship);
        if (ship == Game.Current.EnemyTeam.Ship)
        {
            FocusEnemyShip();
        }

        mState = STATE_SELECT_BLOCK;
    }

    /// <summary>
    /// Selects the given ship before entering block-select mode, so Update resolves the next tap
    /// against mSelectedShip and its camera.
    /// </summary>
    public void OnSelectTeleportBlock(Ship ship)
    {
        SelectShip(ship);

        mState = STATE_SELECT_BLOCK;
    }

    /// <summary>
    /// Returns the first player crew standing on the given block, or null for a null block or when
    /// no crew is there.
    /// </summary>
    Crew FindCrewAtBlock(Block block)
    {
        if (block == null)
        {
            return null;
        }

        List<Crew> crews = Team.CrewsOnBoard;
        for (int i = 0; i < crews.Count; i++)
        {
            Crew c = crews[i];
            if (c.Block != block)
            {
                continue;
            }

            return c;
        }

        return null;
    }

    /// <summary>
    /// A null block hides the highlight. Otherwise the block is shown for highlightTime seconds,
    /// marked as allowed or refused according to highlightAsEnable.
    /// </summary>
    void HighlightBlock(Block block, bool highlightAsEnable, float highlightTime)
    {
        if (mBlockHighlightController == null)
        {
            GameObject highlightPrefab = Resources.Load("Prefab/Room/BlockHighlightController") as GameObject;
            GameObject highlightGameObject = GameObject.Instantiate(highlightPrefab, Vector3.zero, Quaternion.identity);
            mBlockHighlightController = highlightGameObject.GetComponent<BlockHighlightController>();
        }

        if (block != null)
        {
            mBlockHighlightController.ShowTime = highlightTime;
            mBlockHighlightController.Show(block, highlightAsEnable);
        }
        else
        {
            mBlockHighlightController.Hide();
        }
    }

    /// <summary>
    /// Only acts in block-select mode: it returns to normal input, tells Game the selection was
    /// cancelled and hides the highlight.
    /// </summary>
    public void CancelSelectBlockMode()
    {
        if (mState == STATE_SELECT_BLOCK)
        {
            mState = STATE_NORMAL;
            Game.Current.OnBlockSelectCancel();
            HighlightBlock(null, true, 1);
        }
    }

    /// <summary>
    /// Wires a swapped-in player ship the way LoadTeamFromFile does after loading: it adds the
    /// hooks, registers agents, places the ship and reloads its stats. Then it syncs the HUD and
    /// restarts the split camera on the new ship.
    /// </summary>
    void ManageWhenPlayerTeamHasBeenChanged()
    {
        SelectShip(Team.Ship);

        PrisonModule[] prisons = Team.Ship.GetComponentsInChildren<PrisonModule>();
        for (int i = 0; i < prisons.Length; i++)
        {
            prisons[i].OnPrisonBreak += OnPrisonBreak;
        }
        VIPModule[] vips = Team.Ship.GetComponentsInChildren<VIPModule>();
        for (int i = 0; i < vips.Length; i++)
        {
            vips[i].OnLostVIP += OnLostVIP;
        }

        Game.Current.AddAgent(Team.Ship);
        for (int i = Team.CrewsOnBoard.Count - 1; i >= 0; i--)
        {
            Game.Current.AddAgent(Team.CrewsOnBoard[i]);
        }

        Team.Ship.transform.parent = Container;
        Team.Ship.transform.localPosition = Vector3.zero;
        Team.Ship.ReloadBonus();
        Team.Ship.ReloadShield();
        Team.Ship.ReloadEvasion();
        Team.Ship.ReloadAccuracy();
        Team.Ship.CalculateBoundingSphere();

        SelectShip(Team.Ship);

        Team.Ship.OnDestroyed += OnShipDestroyed;

        BattleUI.Current.RefreshWeaponSkillCards();

        BattleUI.Current.SyncTeamMaintenanceUI();

        Team.Ship.FullChargingEngineImmediately();

        CameraSplit.Current.StartGame(Team.Ship);
    }

    /// <summary>
    /// Entering targeting arms the crosshair delay; leaving it hides the crosshair at once.
    /// </summary>
    public void SetIsInTargeting(bool isTarget)
    {
        if (isTarget)
        {
            mTimeUntilShowCrosshair = CrosshairShowDelay;
        }
        else
        {
            HideDraggingCrosshair();
        }
        IsInTargeting = isTarget;
    }

    /// <summary>
    /// Per-frame input router that does nothing during a scene transition. In Battle mode it
    /// applies a pending team swap, maps the back key to the menu button, updates the HUD and the
    /// low-hull warning, and ticks the countdown during battle. Then it handles taps according to
    /// mState. Star map and dialog modes only handle the back key.
    /// </summary>
    void Update()
    {
        if (mIsSceneModeChanging)
        {
            return;
        }

        if (mMode == SceneMode.Battle)
        {
            #region Replace follow PlayerShip to Player with Player's ship was changed
            // The public swap flag is consumed once, before any input below uses Team.Ship.
            if (IsPlayerTeamHasBeenChanged)
            {
                ManageWhenPlayerTeamHasBeenChanged();
                Game.Current.MarkCachePlayerTeamLevelOutdate();

                IsPlayerTeamHasBeenChanged = false;
            }
            #endregion

            #region Check "Back" button from keyboard pressed, and if pressed then simulate clicked "Menu" button
            // The back key clicks the menu button if it is enabled and ends the frame, so the same
            // press is not also handled as a tap.
            if (InputWrapper.IsWP8BackButtonPress(InputWrapper.INPUT_LAYER_ALL))
            {
                SystemAudio.Instance.UIOk();
                if (BattleUI.Current.MenuButton().IsEnable())
                {
                    BattleUI.Current.MenuButton().GetNGUIButtonEvent().SimulateClickEvent();
                }
                return;
            }
            #endregion

            UpdateShip();
            UpdateBattleHUD();
            UpdateCrosshair();

            // With no crews on board, neither input nor the countdown is processed.
            if (Team.CrewsOnBoard.Count > 0)
            {
                if (IsInBattle())
                {
                    // The clock only ticks during battle, and the HUD gets its remaining time on
                    // every such frame.
                    mCountdownClock.Update(Time.deltaTime);
                    BattleUI.Current.CountDownClock.SetTimeLeft(mCountdownClock.GetTimeLeft());
                }

                //// if has required area limitation
                Vector4 usingArea = new Vector4(80, 0, Screen.width - 80, Screen.height);
                // The default area runs from x = 80 pixels to the right edge of the screen over
                // the full height. A custom area set by SetLimitedClickArea replaces it.
                if (mIsLimitClickableArea)
                {
                    usingArea = mLimitClickableArea;
                }
                Vector3 mousePosition = InputWrapper.MousePosition;
                // The test adds z to x and w to y, so the area is read as (x, y, width, height).
                if (mousePosition.x >= usingArea.x
                    && mousePosition.x <= usingArea.x + usingArea.z
                    && mousePosition.y >= usingArea.y
                    && mousePosition.y <= usingArea.y + usingArea.w)
                {
                    if (mState == STATE_NORMAL)
                    {
                        #region On Mouse0 pressed
                        // A press on the unfocused side switches focus and marks the press as a
                        // tap-switch. A press on the focused side clears that mark and records the
                        // start x for swipe detection.
                        if (InputWrapper.GetMouseButtonDown(0, mInputLayer))
                        {
                            #region If clicked outside focusing ship's side --> Focus clicked side's ship
                            //// if this is battle-mode and Input to big left panel
                            if (IsInBattle())
                            {
                                if (CameraSplit.Current.IsFocusLeft && CameraSplit.Current.GetSideFromMousePosition(Input.mousePosition) != CameraSplit.LEFT_CAMERA)
                                {
                                    _mIsTapForSwitch = true;
                                    FocusEnemyShip();
                                }
                                else if (!CameraSplit.Current.IsFocusLeft && CameraSplit.Current.GetSideFromMousePosition(Input.mousePosition) == CameraSplit.LEFT_CAMERA)
                                {
                                    _mIsTapForSwitch = true;
                                    FocusPlayerShip();
                                }
                                else
                                {
                                    //  In there => Tap to ship to ship, so must be move camera smooth.
                                    _mIsTapForSwitch = false;
                                    previousTouchX = InputWrapper.MousePosition.x;
                                }
                            }
                            #endregion


                            // The point at distance -origin.z along the ray is used as the tap's
                            // world position; for a camera at z = -10 facing along +z this is the
                            // point on z = 0, giving GetPoint(10).
                            Ray ray = mControlledCamera.ScreenPointToRay(Input.mousePosition);
                            Vector3 blockPos = ray.GetPoint(-ray.origin.z);
                            // The block is looked up on the player ship even when the enemy side
                            // is shown. Enemy rooms are resolved only by the targeting and
                            // block-select branches.
                            Block block = Team.Ship.FindBlock(Team.Ship.WorldToShipPosition(blockPos));

                            bool hasSelectRoom = block != null && block.RoomType != Room.TYPE_NONE;
                            if (hasSelectRoom)
                            {
                                Crew newCrewSelect = null;
                                // Scanning from the last crew, the first one on the tapped block
                                // is picked unless it is already selected. Tapping the selected
                                // crew's own block leaves newCrewSelect null, so no move is
                                // ordered.
                                for (int i = Team.CrewsOnBoard.Count - 1; i >= 0; i--)
                                {
                                    if (Team.CrewsOnBoard[i].Block == block)
                                    {
                                        if (mSelectedCrew != Team.CrewsOnBoard[i])
                                        {
                                            newCrewSelect = Team.CrewsOnBoard[i];
                                        }
                                        break;
                                    }
                                }

                                if (newCrewSelect != null)
                                {
                                    SelectCrew(newCrewSelect);
                                    BattleUI.Current.SetCrewCardInfo(mSelectedCrew);

                                    SystemAudio.Instance.UISelect();
                                }
                                else if (mSelectedCrew != null && block.Room != null && block.RoomType != Room.TYPE_NONE
                                         && block.Module != mSelectedCrew.Block.Module)
                                {
                                    // Move order: the target becomes the room's console block if
                                    // it has one. If the crew cannot move there, one other block
                                    // of the room is tried. Example: in a two-block room whose
                                    // console block 0 is refused, block 1 is tried.
                                    Block b = block;
                                    Block consoleBlock = b.Module.Room.GetConsoleBlock();
                                    if (consoleBlock != null)
                                    {
                                        b = consoleBlock;
                                    }

                                    bool canMove = mSelectedCrew.CanMoveTo(b);
                                    // Blocks[0] is tried unless it is already the target,
                                    // otherwise Blocks[1], so only one alternative is ever
                                    // checked.
                                    if (!canMove && b.Room.Blocks.Count > 1)
                                    {
                                        if (b.Room.Blocks[0] != b)
                                        {
                                            b = b.Room.Blocks[0];
                                        }
                                        else if (b.Room.Blocks[1] != b)
                                        {
                                            b = b.Room.Blocks[1];
                                        }

                                        canMove = mSelectedCrew.CanMoveTo(b);
                                    }

                                    // Success highlights the block as allowed and raises
                                    // OnPlayerDidMoveCrew; failure highlights it as refused.
                                    if (canMove)
                                    {
                                        mSelectedCrew.MoveTo(b);
                                        if (OnPlayerDidMoveCrew != null) OnPlayerDidMoveCrew(mSelectedCrew, b);
                                        HighlightBlock(b, true, 1);
                                        SystemAudio.Instance.UIOk();
                                    }
                                    else
                                    {
                                        HighlightBlock(b, false, 1);
                                        SystemAudio.Instance.UIDisabled();
                                    }
                                }
                            }
                            else if (mSelectedCrew != null)
                            {
                                // Tapping empty space or a non-room block clears the crew
                                // selection.
                                SelectCrew(null);
                                BattleUI.Current.UnSetCrewCardInfo();
                                SystemAudio.Instance.UIDisabled();
                            }
                            else if (IsInTargeting)
                            {
                                // Tapping off the ship while aiming cancels the pending block
                                // selection.
                                Game.Current.OnBlockSelectCancel();
                                SystemAudio.Instance.UIDisabled();
                            }
                        }
                        #endregion

                        #region On Mouse0 is being pressed
                        else if (InputWrapper.GetMouseButton(0, mInputLayer))
                        {
                            #region If mouse on hold and iosManager is NOT in debug
                            // While held with a crew selected, the room under the pointer gets a
                            // short 0.2 s highlight, but only when the player side is visible.
                            // With no crew selected, in battle, when not aiming or panning, a drag
                            // past the threshold switches sides.
                            if (InputWrapper.IsMouse0Holding())
                            {
                                if (mSelectedCrew != null)
                                {
                                    if (!IsInBattle() || (IsInBattle() && CameraSplit.Current.IsFocusLeft))
                                    { 
                                        Ray ray = mControlledCamera.ScreenPointToRay(Input.mousePosition);
                                        Vector3 blockPos = ray.GetPoint(-ray.origin.z);
                                        Block block = Team.Ship.FindBlock(Team.Ship.WorldToShipPosition(blockPos));
                                        bool hasSelectRoom = block != null && block.RoomType != Room.TYPE_NONE;
                                        if (hasSelectRoom)
                                        {
                                            HighlightBlock(block, true, 0.2f);
                                        }
                                    }
                                }
                                else if (!IsInTargeting 
                                    && IsInBattle() 
                                    && !CameraSplit.Current.IsPanningAnimation)
                                {
                                    if (!_mIsTapForSwitch)
                                    {
                                        // Example: with a 128-pixel threshold, a drag from x 600
                                        // to x 450 gives 150 and focuses the enemy side, and a
                                        // drag to 750 gives -150 and focuses the player side.
                                        // Drags over UI are ignored.
                                        touchDelta = previousTouchX - InputWrapper.MousePosition.x;
                                        if (touchDelta < -mMinSwipeToSwitchSide)
                                        {
                                            if (!InputWrapper.IsClickOnUi)
                                                FocusPlayerShip();
                                        }
                                        else if (touchDelta > mMinSwipeToSwitchSide)
                                        {
                                            if (!InputWrapper.IsClickOnUi)
                                                FocusEnemyShip();
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                        #endregion

                        #region On Mouse0 up
                        else if (InputWrapper.GetMouseButtonUp(0, mInputLayer))
                        {
                            // Release clears the tap-switch mark. While aiming in battle, the
                            // release point is looked up on the enemy ship, and an enemy room
                            // becomes the target; targeting ends either way. Otherwise a release
                            // over another room gives the same move order as a press, so press,
                            // drag and release can move a crew.
                            _mIsTapForSwitch = false;
                            Ray ray = mControlledCamera.ScreenPointToRay(Input.mousePosition);
                            Vector3 blockPos = ray.GetPoint(-ray.origin.z);
                            Block block = Team.Ship.FindBlock(Team.Ship.WorldToShipPosition(blockPos));
                            bool hasSelectRoom = block != null && block.RoomType != Room.TYPE_NONE;

                            if (IsInTargeting && IsInBattle())
                            {
                                block = EnemyTeam.Ship.FindBlock(EnemyTeam.Ship.WorldToShipPosition(blockPos));
                                if (block != null && block.Ship != Game.Current.Team.Ship && block.RoomType != Room.TYPE_NONE)
                                {
                                    Game.Current.OnBlockSelected(block);
                                    mState = STATE_NORMAL;

                                    HighlightBlock(block, true, 1);
                                    SystemAudio.Instance.UIOk();
                                }

                                SetIsInTargeting(false);
                            }
                            #region normal mode
                            else if (hasSelectRoom
                                     && mSelectedCrew != null
                                     && block.Room != null
                                     && block.RoomType != Room.TYPE_NONE
                                     && block.Module != mSelectedCrew.Block.Module)
                            {
                                Block b = block;
                                Block consoleBlock = b.Module.Room.GetConsoleBlock();
                                if (consoleBlock != null)
                                {
                                    b = consoleBlock;
                                }

                                bool canMove = mSelectedCrew.CanMoveTo(b);
                                if (!canMove && b.Room.Blocks.Count > 1)
                                {
                                    if (b.Room.Blocks[0] != b)
                                    {
                                        b = b.Room.Blocks[0];
                                    }
                                    else if (b.Room.Blocks[1] != b)
                                    {
                                        b = b.Room.Blocks[1];
                                    }

                                    canMove = mSelectedCrew.CanMoveTo(b);
                                }

                                // No order is given if the crew is already in the target block's
                                // room.
                                if (!mSelectedCrew.IsSameRoom(b))
                                {
                                    if (canMove)
                                    {
                                        mSelectedCrew.MoveTo(b);
                                        if (OnPlayerDidMoveCrew != null) OnPlayerDidMoveCrew(mSelectedCrew, b);
                                        HighlightBlock(b, true, 1);
                                        SystemAudio.Instance.UIOk();
                                    }
                                    else
                                    {
                                        HighlightBlock(b, false, 1);
                                        SystemAudio.Instance.UIDisabled();
                                    }
                                }
                            }
                            #endregion
                        }
                        #endregion
                    }
                    else if (mState == STATE_SELECT_BLOCK)
                    {
                        // Block-select mode: when not aiming, the next press is resolved on
                        // mSelectedShip. An enemy room is passed to Game as the selection, and
                        // anything else cancels the mode. If aiming has started, the mode simply
                        // drops back to normal.
                        if (!IsInTargeting)
                        {
                            if (InputWrapper.GetMouseButtonDown(0, mInputLayer))
                            {
                                Ray ray = mControlledCamera.ScreenPointToRay(Input.mousePosition);
                                Vector3 blockPos = ray.GetPoint(-ray.origin.z);
                                Block block = mSelectedShip.FindBlock(mSelectedShip.WorldToShipPosition(blockPos));
                                if (block != null && block.Ship != Game.Current.Team.Ship && block.RoomType != Room.TYPE_NONE)
                                {
                                    Game.Current.OnBlockSelected(block);
                                    mState = STATE_NORMAL;
                                    HighlightBlock(block, true, 1);
                                    SystemAudio.Instance.UIOk();
                                }
                                else
                                {
                                    CancelSelectBlockMode();
                                    SystemAudio.Instance.UICancel();
                                }
                            }
                        }
                        else
                        {
                            mState = STATE_NORMAL;
                        }
                    }
                }
                else if (InputWrapper.GetMouseButtonDown(0, mInputLayer) && IsInBattle())
                {
                    //// if this is battle-mode and Input to big left panel
                    if (IsInBattle())
                    {
                        // Presses outside the clickable area still switch sides in battle, or
                        // record the swipe start on the focused side.
                        if (CameraSplit.Current.IsFocusLeft 
                            && CameraSplit.Current.GetSideFromMousePosition(Input.mousePosition) != CameraSplit.LEFT_CAMERA)
                        {
                            FocusEnemyShip();
                        }
                        else if (!CameraSplit.Current.IsFocusLeft 
                            && CameraSplit.Current.GetSideFromMousePosition(Input.mousePosition) == CameraSplit.LEFT_CAMERA)
                        {
                            FocusPlayerShip();
                        }
                        else
                        {
                            //  In there => Indition move camera pan smooth.
                            previousTouchX = InputWrapper.MousePosition.x;
                        }
                    }
                }

            } //IF CrewsOnBoard > 0
        }
        else if (Mode == SceneMode.StarMap)
        {
            #region Check "Back" button from keyboard pressed, and if pressed then simulate clicked "Menu" button
            // On the star map the back key clicks the navigation back button when it is active.
            if (InputWrapper.IsWP8BackButtonPress(InputWrapper.INPUT_LAYER_MAIN))
            {
                SystemAudio.Instance.UIOk();
                if (StarMapUI.Current.NavigationPanel.BttnBack.isActiveAndEnabled)
                {
                    StarMapUI.Current.NavigationPanel.BttnBack.SimulateClickEvent();
                }
            }
            #endregion
        }
        else if (Mode == SceneMode.Dialog)
        {
            #region Check "Back" button from keyboard pressed, and if pressed then disabled this pressed
            // In dialog mode the back key is swallowed with a refusal sound.
            if (InputWrapper.IsWP8BackButtonPress(InputWrapper.INPUT_LAYER_ALL))
            {
                SystemAudio.Instance.UIDisabled();
            }            
            #endregion
        }
    }

    /// <summary>
    /// Keeps the crosshair under the pointer, only while aiming in battle and once
    /// ShowDraggingCrosshair has activated it.
    /// </summary>
    public void UpdateCrosshair()
    {
        if (IsInTargeting && IsInBattle())
        {
            if (DraggingCrosshair.activeSelf)
            {
                Ray ray = mControlledCamera.ScreenPointToRay(Input.mousePosition);
                Vector3 blockPos = ray.GetPoint(-ray.origin.z);
                DraggingCrosshair.transform.position = blockPos;
            }
        }
    }

    /// <summary>
    /// Starts the jump-button blink when the hull falls to 30% or less outside the arena, and stops
    /// it when health rises above that or the battle ends. isAlreadyWarning makes each start and
    /// stop fire only on a change.
    /// </summary>
    public void UpdateShip()
    {
        if (IsInBattle() && !IsInArenaBattle())
        {
            BridgeModule bridge = null;
            bridge = (BridgeModule)Team.Ship.FindModule(Room.TYPE_BRIDGE);
            // Example: 30 health with 21 damage gives 9 / 30 = 0.3, which is at the limit and
            // blinks.
            float shipHealth01 = (float)(Team.Ship.Health - Team.Ship.HealthDamages) / Team.Ship.Health;
            if (shipHealth01 <= 0.3f)
            {
                if (!isAlreadyWarning)
                {
                    BattleUI.Current.StartJumpBlink();
                    isAlreadyWarning = true;
                }
            }
            else
            {
                if (isAlreadyWarning)
                {
                    BattleUI.Current.StopJumpBlink();
                    isAlreadyWarning = false;
                }
            }
        }
        else if (!IsInBattle())
        {
            if (isAlreadyWarning)
            {
                BattleUI.Current.StopJumpBlink();
                isAlreadyWarning = false;
            }
        }
    }

    /// <summary>
    /// Does nothing if the player ship is already selected or missing; CameraSplit does the
    /// focusing and the switch sound plays.
    /// </summary>
    public void FocusPlayerShip()
    {
        if (mSelectedShip != Team.Ship && Team.Ship != null)
        {
            CameraSplit.Current.FocusLeft(Team.Ship, EnemyTeam.Ship);
            SystemAudio.Instance.UISwitchSide();
        }
    }

    /// <summary>
    /// Mirror of FocusPlayerShip for the enemy side, so it does nothing between battles when no
    /// enemy ship exists.
    /// </summary>
    public void FocusEnemyShip()
    {
        if (mSelectedShip != EnemyTeam.Ship && EnemyTeam.Ship != null)
        {

            CameraSplit.Current.FocusRight(Team.Ship, EnemyTeam.Ship);
            SystemAudio.Instance.UISwitchSide();
        }
    }

    public void PanToPlayerShip()
    {
        CameraSplit.Current.PanToShip(Team.Ship);
    }

    public void PanToEnemyShip()
    {
        CameraSplit.Current.PanToShip(EnemyTeam.Ship);
    }

    /// <summary>
    /// Whether the low-hull blink is running, so UpdateShip toggles it only on changes.
    /// </summary>
    bool isAlreadyWarning = false;

    /// <summary>
    /// Copies the remaining and total hull and shield of each present ship into BattleUI every
    /// frame. The first call also hooks HUDExecuteTask.
    /// </summary>
    void UpdateBattleHUD()
    {
        if (!mHasSetupHUDProtocols)
        {
            BattleUI.Current.RefreshWeaponSkillCards();
            BattleUI.Current.ExecuteTask = HUDExecuteTask;
            mHasSetupHUDProtocols = true;
        }

        if (EnemyTeam.Ship != null)
        {
            Ship ship = EnemyTeam.Ship;
            BattleUI.Current.EnemyRemainHealth = ship.Health - ship.HealthDamages;
            BattleUI.Current.EnemyTotalHealth = ship.Health;
            BattleUI.Current.EnemyRemainShield = ship.GetRemainShield();
            BattleUI.Current.EnemyTotalShield = ship.ActiveShield;
        }

        if (Team.Ship != null)
        {
            Ship ship = Team.Ship;
            BattleUI.Current.PlayerRemainHealth = ship.Health - ship.HealthDamages;
            BattleUI.Current.PlayerTotalHealth = ship.Health;
            BattleUI.Current.PlayerRemainShield = ship.GetRemainShield();
            BattleUI.Current.PlayerTotalShield = ship.ActiveShield;
        }
    }

    /// <summary>
    /// Runs a module's task from the HUD unless it is still on cooldown, and energy cannons skip
    /// the cooldown check. A null module is ignored, and running a cloak module raises
    /// OnPlayerDidCloak.
    /// </summary>
    public void HUDExecuteTask(Module module)
    {
        if (module == null)
        {
            return;
        }



        if (module.RoomType != Room.TYPE_ENERGY_CANON)
        {
            float cooldownTime = module.GetTaskCooldown();
            if (cooldownTime > 0)
            {
                string roomName = Room.GetRoomTypeAsString(module.RoomType);
                Debug.Log(string.Format("<color=red>Cannot execute: {0} still has cooldown time: {1}</color>", roomName, cooldownTime));
                return;
            }
        }

        module.ExecuteTask();
        if (module is CloakModule && OnPlayerDidCloak != null) OnPlayerDidCloak();
    }

    /// <summary>
    /// Records the previous selection, then places the marker at the new crew's origin or hides it
    /// for null. The marker is recreated if it no longer exists, for example after the object it
    /// was parented under was destroyed.
    /// </summary>
    public void SelectCrew(Crew crew)
    {
        mLastSelectedCrew = mSelectedCrew;
        mSelectedCrew = crew;

        if (mCrewMarker == null)
        {
            CreateCrewMarker();
        }

        if (crew == null)
        {
            if (mCrewMarker.gameObject.activeSelf)
            {
                mCrewMarker.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!mCrewMarker.gameObject.activeSelf)
            {
                mCrewMarker.gameObject.SetActive(true);
            }
            mCrewMarker.transform.parent = crew.transform;
            mCrewMarker.transform.localPosition = Vector3.zero;
        }
    }

    public void HUDSelectCrew(Crew crew)
    {
        SelectCrew(crew);
    }

    public void OpenStarMap()
    {
        ChangeSceneMode(SceneMode.StarMap);
    }

    /// <summary>
    /// Activates or deactivates both ships and every crew registered in Game. The null checks let
    /// either ship be missing.
    /// </summary>
    void SetShipAndCrewControllerEnabled(bool enabled)
    {
        if (Team.Ship != null && Team.Ship.gameObject != null)
        {
            Team.Ship.gameObject.SetActive(enabled);
        }
        if (EnemyTeam.Ship != null && EnemyTeam.Ship.gameObject != null)
        {
            EnemyTeam.Ship.gameObject.SetActive(enabled);
        }

        for (int i = Game.Current.Crews.Count - 1; i >= 0; i--)
        {
            // Walks the crews from the end by index.
            Crew controller = Game.Current.Crews.ElementAt(i);
            if (controller != null && controller.gameObject != null)
            {
                controller.gameObject.SetActive(enabled);
            }
        }
    }

    public void ReloadBackground()
    {
        if (Background != null)
        {
            // Int Random.Range excludes its upper bound, so the seed is 1 to 99. Tiles, seed and
            // props are rebuilt from it.
            Background.Seed = UnityEngine.Random.Range(1, 100);
            Background.ReloadTile();
            Background.ReloadSeed();
            Background.ReloadProp();
        }
    }

    /// <summary>
    /// Reverses DisableBattleScene: it shows the background, both camera rigs, the HUD and all
    /// ships and crews, then resumes Game. The background is regenerated only once after each warp.
    /// </summary>
    public bool EnableBattleScene()
    {
        Background.gameObject.SetActive(true);
        if (mNeedReloadBackgroundWhenEnableBattleScene)
        {
            ReloadBackground();
            mNeedReloadBackgroundWhenEnableBattleScene = false;
        }

        CameraSplit.Current.LeftParent.gameObject.SetActive(true);
        CameraSplit.Current.RightParent.gameObject.SetActive(true);
        BattleUI.Current.gameObject.SetActive(true);

        BattleUI.Current.RefreshSpecialPlanetButton();

        BattleUI.Current.SyncTeamMaintenanceUI();

        SetShipAndCrewControllerEnabled(true);
        Game.Current.Resume();

        return true;
    }

    /// <summary>
    /// Hides the background, HUD, ships, crews and both camera rigs, and pauses Game.
    /// </summary>
    public bool DisableBattleScene()
    {
        if (Background != null)
        {
            Background.gameObject.SetActive(false);
        }

        BattleUI.Current.gameObject.SetActive(false);
        Team.Ship.gameObject.SetActive(false);

        SetShipAndCrewControllerEnabled(false);

        CameraSplit.Current.LeftParent.gameObject.SetActive(false);
        CameraSplit.Current.RightParent.gameObject.SetActive(false);

        Game.Current.Pause();

        return true;
    }

    /// <summary>
    /// Shows the star map, its camera and the player token with the current ship avatar. It then
    /// recenters the galaxy view on the token and syncs the navigator with the bookmarks.
    /// </summary>
    public bool EnableStarMapScene()
    {
        StarMapController.gameObject.SetActive(true);
        StarMapController.ControlledCamera.gameObject.SetActive(true);
        StarMapController.PlayerToken.gameObject.SetActive(true);
        StarMapController.PlayerToken.ReloadShipAvatarByCurrentPlayerShip();

        GalaxyController.Current.UnloadAllGalaxyGrid();
        GalaxyController.Current.SetCameraPositionToPlayerToken();
        GalaxyController.Current.SyncNavigatorWithBeaconBookmarks();

        StarMapUI.Current.gameObject.SetActive(true);
        StarMapUI.Current.Open();
        StarMapUI.Current.SyncNavigatorControllerLabels();

        return true;
    }

    /// <summary>
    /// Turns off the star map and its camera, and re-enables the tap camera for the battle view.
    /// </summary>
    public void DisableStarMapScene()
    {
        StarMapController.gameObject.SetActive(false);
        if (StarMapController.ControlledCamera.gameObject.activeSelf)
        {
            StarMapController.ControlledCamera.gameObject.SetActive(false);
        }

        mControlledCamera.gameObject.SetActive(true);

        StarMapUI.Current.gameObject.SetActive(false);
    }

    /// <summary>
    /// Show and Hide are called only when the visibility actually changes.
    /// </summary>
    public bool EnableDialogScene()
    {
        if (!DialogUI.Current.IsVisible)
        {
            DialogUI.Current.Show();
        }

        return true;
    }

    public bool DisableDialogScene()
    {
        if (DialogUI.Current.IsVisible)
        {
            DialogUI.Current.Hide();
        }

        return true;
    }

    /// <summary>
    /// The Show methods set the page and argument and then switch to Menu mode, and the transition
    /// opens that page. If the change is refused (locked, busy, or Menu already requested), the
    /// request stays stored and the next menu opening uses it.
    /// </summary>
    public void ShowShopUI(Beacon beacon, Ship ship)
    {
        mShopPageArgument.Beacon = beacon;
        mShopPageArgument.Ship = ship;

        mBeginUIPage = UIPage.MenuPageType.Shop;
        mBeginUIPageArg = mShopPageArgument;
        ChangeSceneMode(SceneMode.Menu);
    }

    public void ShowHangarUI()
    {
        mBeginUIPage = UIPage.MenuPageType.HangarShipMng;
        mBeginUIPageArg = null;
        ChangeSceneMode(SceneMode.Menu);
    }

    public void ShowStarGateUI()
    {
        mBeginUIPage = UIPage.MenuPageType.StarGate;
        mBeginUIPageArg = null;
        ChangeSceneMode(SceneMode.Menu);
    }

    public void ShowAdventureBookUI()
    {
        mBeginUIPage = UIPage.MenuPageType.AdventureBook;
        mBeginUIPageArg = null;
        ChangeSceneMode(SceneMode.Menu);
    }

    /// <summary>
    /// Re-evaluates and saves arena state, then shows either a confirm dialog listing the round's
    /// rewards or a closed notice with the next available time. Input is narrowed to the arena
    /// layer while the dialog is up, and the callback restores the earlier mask. Accepting starts
    /// the round and plays the current beacon with the ArenaBattle quest.
    /// </summary>
    public void ShowArenaDialog()
    {
        ArenaManager.Instance.EvaluateSelf();
        ArenaManager.Instance.Save();

        if (ArenaManager.Instance.IsArenaRoundAvailableNow())
        {
            byte savedInputMask = InputWrapper.InputMask;
            ArenaManager.ArenaRound round = ArenaManager.Instance.GetCurrentRound();
            List<BellaRo.Item> rewardItems = new List<Item>();

            // Only positive gold, gem and missile amounts are listed.
            if (round.RewardGoldAmount > 0)
            {
                GameResourceItem goldItem = new GameResourceItem(GameResourceItem.TYPE_MAIN_GOLD, round.RewardGoldAmount);
                rewardItems.Add(goldItem);
            }

            if (round.RewardGemAmount > 0)
            {
                GameResourceItem gemItem = new GameResourceItem(GameResourceItem.TYPE_MAIN_GEM, round.RewardGemAmount);
                rewardItems.Add(gemItem);
            }

            if (round.RewardMissileAmount > 0)
            {
                GameResourceItem missileItem = new GameResourceItem(GameResourceItem.TYPE_MAIN_MISSILE, round.RewardMissileAmount);
                rewardItems.Add(missileItem);
            }

            // Module names missing from the database are skipped.
            if (round.RewardModuleNames != null)
            {
                for (int i = 0; i < round.RewardModuleNames.Count; i++)
                {
                    string moduleName = round.RewardModuleNames[i];
                    ModuleItem moduleItem = ModuleItemDB.CachedAllModuleItemsDB.QueryByName(moduleName);
                    if (moduleItem != null)
                    {
                        rewardItems.Add(moduleItem);
                    }
                }
            }

            InputWrapper.SetEnableOnly(InputWrapper.INPUT_LAYER_ARENA);
            ArenaDialogUI.ShowConfirmUI(round.RemoteTeamDisplayName, rewardItems.ToArray(), (ArenaDialogUI.AreanaDialogUIResult result) =>
            {
                InputWrapper.SetDisable(InputWrapper.INPUT_LAYER_ARENA);
                InputWrapper.SetEnableOnly(savedInputMask);

                if (result == ArenaDialogUI.AreanaDialogUIResult.BeginBattle)
                {
                    AdventureBookManager.Instance.DailyTask_ReportPlayerVisitArena();

                    ArenaManager.Instance.BeginCurrentRound();
                    MissionManager.Current.PlayBeaconWithSpecificQuest(Game.Current.CurrentPlayerProfile.CurrentBeacon, "ArenaBattle");
                    ArenaManager.Instance.Save();
                }   
            });
        }
        else
        {
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_ARENA, GoogleAnalyticManager.GA_ACT_NOT_AVAILABLE, GoogleAnalyticManager.GA_LABEL_CLOSE, 1);

            byte savedInputMask = InputWrapper.InputMask;
            InputWrapper.SetEnableOnly(InputWrapper.INPUT_LAYER_ARENA);
            ArenaDialogUI.ShowArenaCloseUI(ArenaManager.Instance.GetNextRoundAvailableTime(), (ArenaDialogUI.AreanaDialogUIResult result) =>
            {
                InputWrapper.SetDisable(InputWrapper.INPUT_LAYER_ARENA);
                InputWrapper.SetEnableOnly(savedInputMask);
            });
        }
    }

    /// <summary>
    /// Handles the destruction of either ship: music fades, stats record the loss or win, and the
    /// matching cutscene starts. Input returns to the normal state and the player ship's crosshairs
    /// are cleared either way.
    /// </summary>
    void OnShipDestroyed(Ship ship)
    {
        BellaRoMusicPlayer.Instance.FadeOut();

        if (ship == Team.Ship)
        {
            // Loss analytics count only when the player ship dies during a battle; the player's
            // death is reported in every case.
            if (mIsInBattle)
            {
                JALRATOAdjustHelper.TRACK_EVENT_BATTLE_LOSE();
                GoogleAnalyticManager.current.TrackBattleEnd();
                GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_LOSE, EnemyTeam.Ship.ShipName, 1);
                GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_PLAYER_DESTROY, EnemyTeam.Ship.ShipName, 1);

                UserStatRecorder.Instance.ReportPlayerLoseBattle();
            }

            UserStatRecorder.Instance.ReportPlayerDied();
        }

        mState = STATE_NORMAL;
        if (ship == EnemyTeam.Ship)
        {
            JALRATOAdjustHelper.TRACK_EVENT_BATTLE_WIN();
            GoogleAnalyticManager.current.TrackBattleEnd();
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_WIN, EnemyTeam.Ship.ShipName, 1);
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_ENEMY_DESTROY, EnemyTeam.Ship.ShipName, 1);
            UserStatRecorder.Instance.ReportPlayerWinTheBattle();

            Game.Current.CurrentPlayerProfile.IncreaseNumberOfEnemiesDefeated();

            AdventureBookManager.Instance.DailyTask_ReportShipWasDestroyed(ship.GetFactionAsByte(), ship.ShipName);

            UserStatRecorder.Instance.ReportEnemyWasDefeated(UserStatRecorder.REPORT_ENEMY_DEFEAT_CAUSE.EnemyDestroyed, ship.GetFactionAsByte());

            StartCoroutine(EnemyShipDestroyCutScene());
        }
        else
        {
            BattleUI.Current.SetPlayerOffFire();
            StartCoroutine(PlayerShipDestroyCutScene());
        }

        Team.Ship.RemoveAllCrosshair();
    }

    /// <summary>
    /// Pauses the game and lets MissionManager handle the surrender, then records it as a win.
    /// </summary>
    void EnemyShipCaptain_OnSurrender()
    {
        Debug.Log("Enemy: Surrender");

        Game.Current.Pause();
        MissionManager.Current.OnEnemySurrender();

        JALRATOAdjustHelper.TRACK_EVENT_BATTLE_WIN();
        GoogleAnalyticManager.current.TrackBattleEnd();
        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_WIN, EnemyTeam.Ship.ShipName, 1);
        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_ENEMY_SURRENDER, EnemyTeam.Ship.ShipName, 1);
        UserStatRecorder.Instance.ReportEnemyWasDefeated(UserStatRecorder.REPORT_ENEMY_DEFEAT_CAUSE.EnemySurrendered, EnemyTeam.Ship.GetFactionAsByte());
    }

    /// <summary>
    /// Tells the mission the enemy is about to flee and sets the enemy ship's recharge factor to
    /// 0.4.
    /// </summary>
    void EnemyShipCaptain_OnWillEscape()
    {
        Debug.Log("Enemy: Will escape");

        MissionManager.Current.OnEnemyWillEscape();
        EnemyTeam.Ship.QUICK_FIX_ENERGY_RECHARGE_FACTOR = 0.4f;
    }

    /// <summary>
    /// Fades the music and starts the escape transition, then records the flight as a win.
    /// </summary>
    void EnemyShipCaptain_OnDidEscape()
    {
        Debug.Log("Enemy: Did escape");

        BellaRoMusicPlayer.Instance.FadeOut();
        StartCoroutine(__EnemyEscapeTransition__());

        JALRATOAdjustHelper.TRACK_EVENT_BATTLE_WIN();
        GoogleAnalyticManager.current.TrackBattleEnd();
        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_WIN, EnemyTeam.Ship.ShipName, 1);
        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, "Enemy_Flee", EnemyTeam.Ship.ShipName, 1);
    }

    /// <summary>
    /// Does nothing if the player is warping, because the warp sequence removes the enemy itself.
    /// Otherwise it ends the battle and shows the enemy full-screen, then plays its warp 0.6 s
    /// later. After 4.2 s more it removes the enemy and returns the camera to the player before
    /// telling the mission.
    /// </summary>
    IEnumerator __EnemyEscapeTransition__()
    {
        if (mIsPlayerStillInWarping)
        {
            yield break;
        }

        if (IsAutoFireOn())
        {
            Team.Ship.RemoveAllCrosshair();
        }

        CameraSplit.Current.FullRight(Team.Ship, EnemyTeam.Ship);

        EndBattle();
        mState = STATE_NORMAL;

        yield return new WaitForSeconds(0.6f);

        ShipWarpTransition.Do2(CameraSplit.Current.RightCamera, EnemyTeam);

        yield return new WaitForSeconds(4.2f);

        RemoveEnemyShip();

        CameraSplit.Current.FullLeft(Team.Ship);
        mControlledCamera = CameraSplit.Current.LeftCamera;

        BackToSpaceTheme();
        MissionManager.Current.OnEnemyDidEscape();
    }

    /// <summary>
    /// Unregisters every enemy crew and the enemy ship from Game, clears the crew list and nulls
    /// the ship. Does nothing when no enemy ship exists.
    /// </summary>
    public void RemoveEnemyShip()
    {
        if (EnemyTeam.Ship != null)
        {

            for (int i = EnemyTeam.CrewsOnBoard.Count - 1; i >= 0; i--)
            {
                Crew crew = EnemyTeam.CrewsOnBoard[i];
                Game.Current.RemoveAgent(crew);
            }
            EnemyTeam.ClearOnBoardCrews();
            Game.Current.RemoveAgent(EnemyTeam.Ship);
            EnemyTeam.Ship = null;

            if (mSelectedShip == EnemyTeam.Ship)
            {
                SelectShip(Team.Ship);
            }
        }
    }

    /// <summary>
    /// Unregisters every bullet from Game, walking from the last one by index.
    /// </summary>
    void RemoveAllBullets()
    {
        for (int i = Game.Current.Bullets.Count - 1; i >= 0; i--)
        {
            Bullet bullet = Game.Current.Bullets.ElementAt(i);
            Game.Current.RemoveAgent(bullet);
        }
    }

    /// <summary>
    /// Removes the first enemy or remote-user token found on the player's beacon and stops there,
    /// so at most one token goes per call.
    /// </summary>
    void RemoveTokenThatStayOnTheSameBeaconWithPlayerShip()
    {
        for (int i = 0; i < Game.Current.Tokens.Count; i++)
        {
            GalaxyToken token = Game.Current.Tokens[i];
            if (token.TokenType == Settings.TOKEN_TYPE_ENEMY)
            {
                if (token.Beacon == Game.Current.PlayerToken.Beacon)
                {
                    BellaRo.GalaxyEnemyToken enemyToken = token as BellaRo.GalaxyEnemyToken;
                    Game.Current.RemoveEnemyToken(enemyToken);
                    break;
                }
            }
            else if (token.TokenType == Settings.TOKEN_TYPE_REMOTE_USER)
            {
                if (token.Beacon == Game.Current.PlayerToken.Beacon)
                {
                    BellaRo.GalaxyRemoteUserToken remoteToken = token as BellaRo.GalaxyRemoteUserToken;
                    Game.Current.RemoveRemotePlayerToken(remoteToken);
                    break;
                }
            }
        }
    }

    public void SelectPlayerShip()
    {
        SelectShip(Game.Current.Team.Ship);
    }

    public void SelectEnemyShip()
    {
        SelectShip(Game.Current.EnemyTeam.Ship);
    }

    /// <summary>
    /// True while __ChangeSceneModeAsCoroutine runs. Update returns early and ChangeSceneMode
    /// refuses new requests while it is set.
    /// </summary>
    bool mIsSceneModeChanging;

    /// <summary>
    /// Three-phase transition. First the current mode animates out and music and missions are
    /// prepared for the next mode. After 0.3 s the current scene is disabled, and after 0.1 s more
    /// the next one is enabled; one frame later it animates in. mMode switches to mNextMode before
    /// that last frame.
    /// </summary>
    public IEnumerator __ChangeSceneModeAsCoroutine()
    {
        mIsSceneModeChanging = true;

        // The current mode's docks and overlays leave first, and leaving the menu closes it and
        // resumes missions.
        if (mMode == SceneMode.Battle)
        {
            BattleUI.Current.MoveAllDocksOut();
            SetAllRepairIconVisibility(false);
        }
        else if (mMode == SceneMode.StarMap)
        {
            StarMapUI.Current.MoveAllDocksOut();
            StarMapController.HideAllBeaconBallons();
        }
        else if (mMode == SceneMode.Dialog)
        {
            DialogUI.Current.FadeOut();
        }
        else if (mMode == SceneMode.Menu)
        {
            if (InGameMenuController.Current.IsVisible)
            {
                InGameMenuController.Current.Close();
            }

            MissionManager.Current.Resume();
        }

        // Missions pause while the menu is open. Opening the shop or hangar also starts the shop
        // theme.
        if (mNextMode == SceneMode.Menu)
        {
            MissionManager.Current.Pause();
            if (mBeginUIPage == UIPage.MenuPageType.Shop || mBeginUIPage == UIPage.MenuPageType.HangarShipMng)
            {
                BellaRoMusicPlayer.Instance.PlayShopTheme();
            }
        }
        else if (mNextMode == SceneMode.Battle)
        {
            // Returning to battle after a team swap restarts the split camera on the new ship, and
            // coming from the shop or hangar stops the shop theme.
            if (IsPlayerTeamHasBeenChanged)
            {
                CameraSplit.Current.StartGame(Team.Ship);
            }

            //// if previous state is shop environment then should resume space theme
            if (InGameMenuController.Current.PreviousPageType == UIPage.MenuPageType.Shop
                || InGameMenuController.Current.PreviousPageType == UIPage.MenuPageType.HangarShipMng)
            {
                BellaRoMusicPlayer.Instance.StopShopTheme();
            }
            
            GoogleAnalyticManager.current.TrackUIOpen("Battle");
        }
        else if (mNextMode == SceneMode.StarMap)
        {
            GameResourceUIWidget.Instance.Hide(true);
        }

        // Gives the out animations time to play before their scenes are turned off.
        yield return new WaitForSeconds(0.3f);

        if (mMode == SceneMode.Battle)
        {
            DisableBattleScene();
        }
        else if (mMode == SceneMode.Dialog)
        {
            DisableDialogScene();
        }
        else if (mMode == SceneMode.StarMap)
        {
            DisableStarMapScene();
        }
        else if (mMode == SceneMode.Menu)
        {
            // Leaving the menu restores the input mask saved when it opened.
            InputWrapper.SetEnableOnly(mSavedInputLayerBetweenSceneMode);
        }

        yield return new WaitForSeconds(0.1f);

        if (mNextMode == SceneMode.Battle)
        {
            if (mMode == SceneMode.StarMap)
            {
                StarMapController.Instance.StopAmbientSound();
            }
            EnableBattleScene();
            AudioController.Instance.ResumeAllPlayingSfx();
        }
        else if (mNextMode == SceneMode.Dialog)
        {
            EnableDialogScene();
        }
        else if (mNextMode == SceneMode.StarMap)
        {
            // Entering the star map dims it with a 0.8-alpha overlay, starts the ambient sound and
            // runs the camera pull as its own coroutine.
            StarMapUI.Current.BlackOverlay.gameObject.SetActive(true);
            StarMapUI.Current.BlackOverlay.alpha = 0.8f;
            StarMapController.Instance.StartAmbientSound();

            EnableStarMapScene();

            StartCoroutine(GalaxyController.Current.PullingStarmapCameraAnimation());
        }
        else if (mNextMode == SceneMode.Menu && mMode == SceneMode.StarMap)
        {
            StarMapController.Instance.StopAmbientSound();
        }

        // From here on Mode reports the new mode, although its docks have not moved in yet.
        mPreviousMode = mMode;
        mMode = mNextMode;

        yield return null;

        // The resource widget is hidden during a battle and shown otherwise. Repair icons come
        // back with the battle view.
        if (mMode == SceneMode.Battle)
        {
            if (IsInBattle())
            {
                GameResourceUIWidget.Instance.Hide(true);
            }
            else
            {
                GameResourceUIWidget.Instance.Show(true);
            }
            BattleUI.Current.MoveAllDocksIn();
            SetAllRepairIconVisibility(true);
        }
        else if (mMode == SceneMode.StarMap)
        {
            StarMapUI.Current.MoveAllDocksIn();
            StarMapController.ShowBeaconBalloonsForAllBeaconsInRange();
            AudioController.Instance.PauseAllPlayingSfx();
        }
        else if (mMode == SceneMode.Dialog)
        {
            DialogUI.Current.FadeIn();
        }
        else if (mMode == SceneMode.Menu)
        {
            //// begin default
            mSavedInputLayerBetweenSceneMode = InputWrapper.InputMask;
            // Menu mode saves the current mask and allows only menu input. The main menu offers
            // only settings and exit after a dialog or the star map, during a battle or threat, or
            // while a mission is playing.
            InputWrapper.SetEnableOnly(InputWrapper.INPUT_LAYER_MENU);
            GameResourceUIWidget.Instance.Show(true);

            if (mBeginUIPage == UIPage.MenuPageType.MainMenu)
            {
                if (mPreviousMode == SceneMode.Dialog || mPreviousMode == SceneMode.StarMap
                    || mIsInBattle || Team.Ship.IsShipEncounterThreat()
                    || MissionManager.Current.IsPlaying)
                {
                    mMainMenuPageArg.OpeningPurpose = MainMenuUIPage.Purpose.ShowJustSettingsAndExit;
                }
                else
                {
                    mMainMenuPageArg.OpeningPurpose = MainMenuUIPage.Purpose.ShowAllOptions;
                }
                mBeginUIPageArg = mMainMenuPageArg;

                AudioController.Instance.PauseAllPlayingSfx();
            }
            InGameMenuController.Current.Open(mBeginUIPage, mBeginUIPageArg);
            // The page request is reset so that a later menu opening without a request shows the
            // main menu.
            mBeginUIPage = UIPage.MenuPageType.MainMenu;
            mBeginUIPageArg = null;
            // Subscribes to the close event. InGameMenu_OnClosed unsubscribes itself after
            // returning to the previous mode.
            InGameMenuController.Current.OnClosed += InGameMenu_OnClosed;
        }

        mIsSceneModeChanging = false;
    }

    /// <summary>
    /// Frame-stepped version of the same transition, driven by deltaTime. State 0 runs at once,
    /// state 1 once 0.3 s have built up, state 2 on the next call, and state 3 returns to idle
    /// after 0.6 s. It returns true while a transition is in progress.
    /// </summary>
    bool UpdateChangeSceneMode(float deltaTime)
    {
        if (mChangeSceneModeState < 0)
            return false;

        mChangeSceneModeTimer += deltaTime;

        if (mChangeSceneModeState == 0 && mChangeSceneModeTimer >= 0)
        {
            if (mMode == SceneMode.Battle)
            {
                BattleUI.Current.MoveAllDocksOut();
            }
            else if (mMode == SceneMode.StarMap)
            {
                StarMapUI.Current.MoveAllDocksOut();
                StarMapController.HideAllBeaconBallons();
            }
            else if (mMode == SceneMode.Dialog)
            {
                DialogUI.Current.FadeOut();
            }
            else if (mMode == SceneMode.Menu)
            {
                if (InGameMenuController.Current.IsVisible)
                {
                    InGameMenuController.Current.Close();
                }

                MissionManager.Current.Resume();
            }

            if (mNextMode == SceneMode.Menu)
            {
                MissionManager.Current.Pause();
                if (mBeginUIPage == UIPage.MenuPageType.Shop || mBeginUIPage == UIPage.MenuPageType.HangarShipMng)
                {
                    BellaRoMusicPlayer.Instance.PlayShopTheme();
                }
            }
            else if (mNextMode == SceneMode.Battle)
            {
                if (IsPlayerTeamHasBeenChanged)
                {
                    CameraSplit.Current.StartGame(Team.Ship);
                }
                //// if previous state is shop environment then should resume space theme
                if (InGameMenuController.Current.PreviousPageType == UIPage.MenuPageType.Shop
                    || InGameMenuController.Current.PreviousPageType == UIPage.MenuPageType.HangarShipMng)
                {
                    BellaRoMusicPlayer.Instance.StopShopTheme();
                }
            }
            else if (mNextMode == SceneMode.StarMap)
            {
                GameResourceUIWidget.Instance.Hide(true);
            }

            // Each phase advances the state by one, so one call runs at most one phase.
            mChangeSceneModeState++;
        }
        else if (mChangeSceneModeState == 1 && mChangeSceneModeTimer > 0.3f)
        {
            if (mMode == SceneMode.Battle)
            {
                DisableBattleScene();
            }
            else if (mMode == SceneMode.Dialog)
            {
                DisableDialogScene();
            }
            else if (mMode == SceneMode.StarMap)
            {
                DisableStarMapScene();
            }
            else if (mMode == SceneMode.Menu)
            {
                InputWrapper.SetEnableOnly(mSavedInputLayerBetweenSceneMode);
            }
            mChangeSceneModeState++;
        }
        else if (mChangeSceneModeState == 2)
        {
            if (mNextMode == SceneMode.Battle)
            {
                if (mMode == SceneMode.StarMap)
                {
                    StarMapController.Instance.StopAmbientSound();
                }
                EnableBattleScene();
                AudioController.Instance.ResumeAllPlayingSfx();
            }
            else if (mNextMode == SceneMode.Dialog)
            {
                EnableDialogScene();
            }
            else if (mNextMode == SceneMode.StarMap)
            {
                StarMapController.Instance.StartAmbientSound();
                EnableStarMapScene();
            }
            else if (mNextMode == SceneMode.Menu && mMode == SceneMode.StarMap)
            {
                StarMapController.Instance.StopAmbientSound();
            }

            mPreviousMode = mMode;
            mMode = mNextMode;

            if (mMode == SceneMode.Battle)
            {
                if (IsInBattle())
                {
                    GameResourceUIWidget.Instance.Hide(true);
                }
                else
                {
                    GameResourceUIWidget.Instance.Show(true);
                }
                BattleUI.Current.MoveAllDocksIn();
            }
            else if (mMode == SceneMode.StarMap)
            {
                StarMapUI.Current.MoveAllDocksIn();
                StarMapController.ShowBeaconBalloonsForAllBeaconsInRange();
                AudioController.Instance.PauseAllPlayingSfx();
            }
            else if (mMode == SceneMode.Dialog)
            {
                DialogUI.Current.FadeIn();
            }
            else if (mMode == SceneMode.Menu)
            {
                //// begin default
                mSavedInputLayerBetweenSceneMode = InputWrapper.InputMask;
                InputWrapper.SetEnableOnly(InputWrapper.INPUT_LAYER_MENU);
                GameResourceUIWidget.Instance.Show(true);

                if (mBeginUIPage == UIPage.MenuPageType.MainMenu)
                {
                    if (mPreviousMode == SceneMode.Dialog || mPreviousMode == SceneMode.StarMap
                        || mIsInBattle || Team.Ship.IsShipEncounterThreat())
                    {
                        mMainMenuPageArg.OpeningPurpose = MainMenuUIPage.Purpose.ShowJustSettingsAndExit;
                    }
                    else
                    {
                        mMainMenuPageArg.OpeningPurpose = MainMenuUIPage.Purpose.ShowAllOptions;
                    }
                    mBeginUIPageArg = mMainMenuPageArg;

                    AudioController.Instance.PauseAllPlayingSfx();
                }
                InGameMenuController.Current.Open(mBeginUIPage, mBeginUIPageArg);
                mBeginUIPage = UIPage.MenuPageType.MainMenu;
                mBeginUIPageArg = null;
                InGameMenuController.Current.OnClosed += InGameMenu_OnClosed;
            }

            mChangeSceneModeState++;
        }
        else if (mChangeSceneModeState == 3 && mChangeSceneModeTimer > 0.6f)
        {
            mChangeSceneModeState = -1;
            mChangeSceneModeTimer = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns to the mode that was active before the menu and drops the subscription added when
    /// the menu opened.
    /// </summary>
    void InGameMenu_OnClosed()
    {
        ChangeSceneMode(mPreviousMode);
        InGameMenuController.Current.OnClosed -= InGameMenu_OnClosed;
    }

    public void SetBeginUIPage(UIPage.MenuPageType page, UIPageArgument argument)
    {
        mBeginUIPage = page;
        mBeginUIPageArg = argument;
    }

    /// <summary>
    /// While locked, only Dialog mode can be entered.
    /// </summary>
    private bool _ChangeSceneLocked = false;
    public void LockChangeScene()
    {
        _ChangeSceneLocked = true;
    }

    public void UnlockChangeScene()
    {
        _ChangeSceneLocked = false;
    }

    /// <summary>
    /// Starts a transition unless the scene is locked (dialog excepted), a transition is already
    /// running, or the target equals mNextMode. Since mNextMode keeps the last target, asking again
    /// for the mode already reached is ignored.
    /// </summary>
    public void ChangeSceneMode(SceneMode mode)
    {
        if (_ChangeSceneLocked && mode != SceneMode.Dialog)
        {
            return;
        }

        if (mIsSceneModeChanging)
        {
            return;
        }

        if (mode == mNextMode)
        {
            return;
        }
        mNextMode = mode;

        StartCoroutine(__ChangeSceneModeAsCoroutine());
    }

    public void ChangeToBattleSceneAndDoWarpingPlayerShip(int sectorID, int galaxyID, Beacon targetBeacon)
    {
        StartCoroutine(__ChangeToBattleSceneAndDoWarpingPlayerShip__(sectorID, galaxyID, targetBeacon));
    }

    bool mIsPlayerStillInWarping;
    /// <summary>
    /// Jump sequence. It turns off all input, switches to Battle mode, and after 1.5 s counts the
    /// jump and ends any battle as an escape. Then it removes the enemy, resolves the destination,
    /// plays the 5.5 s warp, revives crews and runs the arrival logic. Finally it marks the beacon
    /// visited, saves and restores input. The player counts as warping throughout, which blocks the
    /// enemy-escape transition and the pause menu.
    /// </summary>
    IEnumerator __ChangeToBattleSceneAndDoWarpingPlayerShip__(int sectorID, int galaxyID, Beacon targetBeacon)
    {
        mIsPlayerStillInWarping = true;

        InputWrapper.SetDisable(0xFF);

        Team.Ship.ResetChargingEngine(0);

        yield return null;

        ChangeSceneMode(SceneMode.Battle);

        yield return new WaitForSeconds(1.5f);

        Game.Current.CurrentPlayerProfile.IncreaseNumberOfTotalJump();
        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_TRAVEL, GoogleAnalyticManager.GA_ACT_JUMP, sectorID + "_" + galaxyID, 1);

        // Jumping away in the middle of a battle counts as an escape: crosshairs are cleared, the
        // player side fills the screen, and the battle ends, leaving the arena if it was an arena
        // fight.
        if (mIsInBattle)
        {
            JALRATOAdjustHelper.TRACK_EVENT_BATTLE_ESCAPE();
            GoogleAnalyticManager.current.TrackBattleEnd();
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_ESCAPE, EnemyTeam.Ship.ShipName, 1);

            Team.Ship.RemoveAllCrosshair();
            CameraSplit.Current.FullLeft(Game.Current.Team.Ship, EnemyTeam.Ship);
            mControlledCamera = CameraSplit.Current.LeftCamera;

            UserStatRecorder.Instance.ReportPlayerEscapeBattle();
            AdventureBookManager.Instance.DailyTask_ReportEscapeFromBattle();

            EndBattle();

            if (mIsInArenaBattle)
            {
                mIsInArenaBattle = false;
            }
            
            mState = STATE_NORMAL;

            BellaRoMusicPlayer.Instance.FadeOut();
            yield return new WaitForSeconds(0.6f);
        }

        GameResourceUIWidget.Instance.Hide(true);

        RemoveEnemyShip();

        CameraSplit.Current.FullLeft(Game.Current.Team.Ship);
        mControlledCamera = CameraSplit.Current.LeftCamera;

        #region Prepare destination beacon
        int prevSectorID = Game.Current.CurrentPlayerProfile.Sector;
        int prevGalaxyID = Game.Current.CurrentPlayerProfile.Galaxy;
        Beacon prevBeacon = Game.Current.CurrentPlayerProfile.CurrentBeacon;

        // remove bookmark no matter WAS IN the same SECTOR and GALAXY or NOT
        BeaconBookmark bookmark = null;
        // A bookmark flagged to remove itself when the player leaves is removed from the departure
        // beacon, whether or not the jump stays in the same sector and galaxy.
        if (GalaxyController.Current.Galaxy.TryGetBookmark(prevBeacon, out bookmark)
            && bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
        {
            GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
        }

        // Within the same sector and galaxy, an empty target falls back to the galaxy's stargate,
        // and failing that to a cell of the first grid.
        if (sectorID == prevSectorID && galaxyID == prevGalaxyID)
        {
            if (Beacon.IsEmpty(targetBeacon))
            {
                Debug.LogWarning("Cannot identify the target beacon. Use StarGate beacon instead.");

                Beacon b = Beacon.Empty;
                if (GalaxyController.Current.Galaxy.TryGetStarGateBeacon(out b))
                {
                    targetBeacon = b;
                }
                else
                {
                    Debug.LogError(string.Format("Target Sector {0} Area {1} does not has StarGate. Use random beacon instead.", sectorID, galaxyID));
                    targetBeacon = GalaxyController.Current.Galaxy.Grids[0].GetCellBeacon(0, 10);
                }
            }

            Game.Current.PlayerToken.MoveTo(targetBeacon);
            Game.Current.CurrentPlayerProfile.CurrentBeacon = targetBeacon;
        }
        else
        {
            // A jump to another sector or galaxy reloads it and always lands on its stargate (or
            // the grid fallback), whatever targetBeacon was. It then loads that galaxy's enemy and
            // remote-user tokens.
            StarMapController.ReloadGalaxy(sectorID, galaxyID);
            //// the target is in another sector or galaxy, so move the player token to its StarGate
            //// and sync the GalaxyToken controllers.

            Beacon b = Beacon.Empty;
            if (GalaxyController.Current.Galaxy.TryGetStarGateBeacon(out b))
            {
                targetBeacon = b;
            }
            else
            {
                Debug.LogError(string.Format("Target Sector {0} Area {1} does not has StarGate. Use random beacon instead.", sectorID, galaxyID));
                targetBeacon = GalaxyController.Current.Galaxy.Grids[0].GetCellBeacon(0, 10);
            }

            Game.Current.CurrentPlayerProfile.Sector = sectorID;
            Game.Current.CurrentPlayerProfile.Galaxy = galaxyID;

            Game.Current.PlayerToken.MoveTo(targetBeacon);
            Game.Current.CurrentPlayerProfile.CurrentBeacon = targetBeacon;

            Game.Current.LoadGalaxyEnemyTokens(sectorID, galaxyID);
            Game.Current.LoadGalaxyRemoteUserTokens(sectorID, galaxyID);
            GalaxyController.Current.SyncAllGalaxyTokenControllers();
        }
        #endregion

        Background.RandomSpaceShipQuestBackground();
        // warping ship to another star
        ShipWarpTransition.Do(mControlledCamera, Team);

        yield return new WaitForSeconds(5.5f);

        // Visited is checked before MarkBeaconVisited below, so the first arrival is reported as
        // never visited.
        bool neverVisited = true;
        if (GalaxyController.Current.Galaxy.IsBeaconVisited(targetBeacon))
        {
            neverVisited = false;
            Debug.Log("<color=yellow>Player has visited this beacon</color>");
        }
        else
        {
            Debug.Log("<color=green>Player has not visited this beacon</color>");
        }

        BellaRo.UserStatRecorder.Instance.ReportPlanetIsExplored(Game.Current.CurrentPlayerProfile.CurrentBeacon.GetPlanetType(), neverVisited);

        BackToSpaceTheme();

        // Crews knocked out in the last battle come back without the skill penalty, and the
        // sequence waits if a dialog is shown.
        yield return StartCoroutine(__BeginReviveUnConciousCrewFromBattle(false));

        GameResourceUIWidget.Instance.Show(true);

        bool hasMissionToPlay = false;
        #region Manage after player visited beacon
        ManageAfterPlayerVisitBeacon(targetBeacon, out hasMissionToPlay);
        #endregion
        GalaxyController.Current.Galaxy.MarkBeaconVisited(targetBeacon);

        Debug.Log(
            string.Format("Reach beacon: {0} {1} {2} {3}",
            targetBeacon.x,
            targetBeacon.y,
            targetBeacon.key,
            targetBeacon.index));

        if (targetBeacon.GetPlanetType() == Beacon.TYPE_SHOP)
        {
            GalaxyController.Current.Galaxy.CountAllNode();
        }
        mNeedReloadBackgroundWhenEnableBattleScene = true;

        // With nothing to play, the view returns to Battle mode and the arrival beacon becomes the
        // checkpoint.
        if (!hasMissionToPlay)
        {
            ChangeSceneMode(SceneMode.Battle);
            Game.Current.CurrentPlayerProfile.CheckpointBeacon = targetBeacon;
        }


        Game.Current.SaveData();

        Team.Ship.FullChargingEngineImmediately();

        // Input comes back only after the save, so the player cannot act during the arrival steps.
        InputWrapper.SetEnable(0xFF);
        mIsPlayerStillInWarping = false;
    }

    /// <summary>
    /// Decides what happens on arrival according to the planet type, and reports through
    /// hasMissionToPlay whether a mission started. Ancient beacons check tokens first, then expired
    /// bookmarks, then the beacon's own missions. Shop, hangar, stargate and arena beacons play the
    /// beacon and set the shop/hangar button. Enemy tokens are set out afterwards.
    /// </summary>
    void ManageAfterPlayerVisitBeacon(Beacon beacon, out bool hasMissionToPlay)
    {
        hasMissionToPlay = false;
        BellaRo.GalaxyEnemyToken enemyTokenIncludeThatBeacon = null;

        #region Record daily task after player visited beacon
        BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.DailyTask_ReportPlanetHasBeenVisited(Game.Current.CurrentPlayerProfile.Sector, Game.Current.CurrentPlayerProfile.Galaxy, beacon);
        #endregion

        // An enemy token here is frozen while its quest starts and unfrozen at the end of this
        // method. A remote-user token plays its mysterious-ship quest and is removed, or is
        // removed with an error if that quest is gone.
        if (beacon.GetPlanetType() == Beacon.TYPE_ANCIENT)
        {
            // Walks from the end because remote tokens can be removed inside the loop without a
            // break, and removal does not shift the entries still to visit.
            for (int i = Game.Current.Tokens.Count - 1; i >= 0; i--)
            {
                GalaxyToken galaxyToken = Game.Current.Tokens[i];
                if (galaxyToken.TokenType == Settings.TOKEN_TYPE_ENEMY)
                {
                    if (galaxyToken.Beacon == beacon)
                    {
                        Debug.Log("Enemy");
                        enemyTokenIncludeThatBeacon = galaxyToken as BellaRo.GalaxyEnemyToken;
                        enemyTokenIncludeThatBeacon.IsAllowToMove = false;
                        MissionManager.Current.PlayBeaconWithSpecificQuest(beacon, enemyTokenIncludeThatBeacon.QuestName);

                        hasMissionToPlay = true;
                        break;
                    }
                }
                else if (galaxyToken.TokenType == Settings.TOKEN_TYPE_REMOTE_USER)
                {
                    if (galaxyToken.Beacon == beacon)
                    {
                        Debug.Log("remote");
                        GalaxyRemoteUserToken token = galaxyToken as GalaxyRemoteUserToken;
                        BellaRo.Quest questBelongingToToken = MissionManager.Current.FindMysteriousShipQuestByGuid(token.QuestGuid);

                        if (questBelongingToToken != null)
                        {
                            MissionManager.Current.PlayBeaconWithSpecificQuest(beacon, questBelongingToToken);

                            Game.Current.RemoveRemotePlayerToken(token);

                            hasMissionToPlay = true;
                            break;
                        }
                        else
                        {
                            Debug.LogError("Cannot find quest belonging to this remote user token");
                            Game.Current.RemoveRemotePlayerToken(token);
                        }
                    }
                }
            }

            if (!hasMissionToPlay)
            {
                //// Check and start bookmarked quest
                if (GalaxyController.Current.Galaxy.HasBookmarked(Game.Current.CurrentPlayerProfile.CurrentBeacon))
                {
                    BeaconBookmark bookmark = null;
                    if (GalaxyController.Current.Galaxy.TryGetBookmark(Game.Current.CurrentPlayerProfile.CurrentBeacon, out bookmark))
                    {
                        System.Guid bookmarkedQuestGuid = bookmark.QuestGuid;
                        Quest bookmarkedQuest = MissionManager.Current.GetQuestFromGuid(bookmarkedQuestGuid);

                        if (!MissionManager.Current.IsMainStoryQuest(bookmarkedQuest))
                        {
                            // A bookmarked quest that is not the main story and whose ExpiredTime
                            // has passed in local time is removed along with all its bookmarks
                            // before PlayBeacon runs.
                            if (System.DateTime.Now.CompareTo(bookmarkedQuest.ExpiredTime) > 0)
                            {
                                Debug.Log(string.Format("Quest {0} was expired at {1}, remove it.", bookmarkedQuest.QuestName, bookmarkedQuest.ExpiredTime));
                                MissionManager.Current.RemoveQuest(bookmarkedQuestGuid);
                                GalaxyController.Current.Galaxy.RemoveAllBeanBookmarkAssociatedToQuest(bookmarkedQuestGuid);
                            }
                        }
                    }
                }

                //// Just play the bookmarked quest
                hasMissionToPlay = MissionManager.Current.PlayBeacon(beacon);
            }
        }
        else if (beacon.GetPlanetType() == Beacon.TYPE_SHOP)
        {
            // At a shop the button is enabled only when no mission starts, and the shop becomes
            // the checkpoint.
            hasMissionToPlay = MissionManager.Current.PlayBeacon(beacon);
            if (hasMissionToPlay)
            {
                BattleUI.Current.BttnShopOrHangar.enabled = false;
            }
            else
            {
                BattleUI.Current.BttnShopOrHangar.enabled = true;
            }

            BellaRo.Entity.AdventureBook.AdventureBookManager.Instance.DailyTask_ReportShopHasBeenEntered(Game.Current.CurrentPlayerProfile.Sector, Game.Current.CurrentPlayerProfile.Galaxy, beacon);

            Game.Current.CurrentPlayerProfile.CheckpointBeacon = beacon;
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_TRAVEL, GoogleAnalyticManager.GA_ACT_VISIT, GoogleAnalyticManager.GA_LABEL_SHOP, 1);
        }
        else if (beacon.GetPlanetType() == Beacon.TYPE_HANGAR)
        {
            hasMissionToPlay = MissionManager.Current.PlayBeacon(beacon);
            if (hasMissionToPlay)
            {
                BattleUI.Current.BttnShopOrHangar.enabled = false;
            }
            else
            {
                BattleUI.Current.BttnShopOrHangar.enabled = true;
            }

            // A hangar is recorded with its sector and galaxy, which game-over respawn uses. The
            // ship is repaired, with flags saying whether hull damage or missing missiles need
            // restoring.
            Game.Current.CurrentPlayerProfile.LastHangarBeaconSector = Game.Current.CurrentPlayerProfile.Sector;
            Game.Current.CurrentPlayerProfile.LastHangarBeaconGalaxy = Game.Current.CurrentPlayerProfile.Galaxy;
            Game.Current.CurrentPlayerProfile.LastHangarBeacon = beacon;

            Game.Current.RepairCurrentShip((Team.Ship.HealthDamages > 0), (Team.Missiles < Team.Ship.MagazineSize));

            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_TRAVEL, GoogleAnalyticManager.GA_ACT_VISIT, GoogleAnalyticManager.GA_LABEL_HANGAR, 1);
        }
        else if (beacon.GetPlanetType() == Beacon.TYPE_STARGATE)
        {
            hasMissionToPlay = MissionManager.Current.PlayBeacon(beacon);
            if (hasMissionToPlay)
            {
                BattleUI.Current.BttnShopOrHangar.enabled = false;
            }
            else
            {
                BattleUI.Current.BttnShopOrHangar.enabled = true;
            }

            // The stargate is recorded for game-over respawn in another sector.
            Game.Current.CurrentPlayerProfile.LastStargateBeacon = beacon;
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_TRAVEL, GoogleAnalyticManager.GA_ACT_VISIT, GoogleAnalyticManager.GA_LABEL_STARGATE, 1);
        }
        else if (beacon.GetPlanetType() == Beacon.TYPE_ARENA)
        {
            hasMissionToPlay = MissionManager.Current.PlayBeacon(beacon);
            // At an arena the button is enabled whether or not a mission starts.
            BattleUI.Current.BttnShopOrHangar.enabled = true;

            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_TRAVEL, GoogleAnalyticManager.GA_ACT_VISIT, GoogleAnalyticManager.GA_LABEL_ARENA, 1);
        }

        if (hasMissionToPlay)
        {
            Game.Current.CurrentPlayerProfile.IncreaseNumberOfEventEncounter();
        }

        /// HERE IS FOR reset existed enemy tokens out
        Game.Current.SetOutAllEnemyTokens();

        // The token frozen above moves again after tokens have been set out.
        if (enemyTokenIncludeThatBeacon != null)
        {
            enemyTokenIncludeThatBeacon.IsAllowToMove = true;
        }
    }

    public void LoadEnemyTeam(string teamName, bool randomModule, bool halfCrewRepairRate)
    {
        string shipDataDir = FileManager.GetGameDataShipDataFolder();
        string fileName = System.IO.Path.Combine(shipDataDir, string.Format("{0}.team", teamName));

        // An empty team name keeps the name stored in the file.
        LoadEnemyTeamByFullPathFileName(string.Empty, fileName, randomModule, halfCrewRepairRate);
    }

    /// <summary>
    /// Resolves the bot team's path through CacheRemoteTeamStorage and loads it like any other
    /// enemy team.
    /// </summary>
    public void LoadBotTeam(string teamName, bool randomModule, bool halfCrewRepairRate)
    {
        string fileName = CacheRemoteTeamStorage.Instance.GetBotTeamFilePath(teamName);

        LoadEnemyTeamByFullPathFileName(string.Empty, fileName, randomModule, halfCrewRepairRate);
    }

    /// <summary>
    /// Reads an enemy team from a binary file whose first Int32 is the data version, and can swap
    /// its weapons for others of similar score. It then names the ship, hooks destruction, crew
    /// wipe and captain events, and registers the team with Game. The ship is placed at x = 23 in
    /// Container and gets the enemy battle rules. In arena battles the enemy is fully healed and
    /// empty crew slots are filled.
    /// </summary>
    public void LoadEnemyTeamByFullPathFileName(string teamName, string fullPathFileName, bool randomModule, bool halfCrewRepairRate)
    {
        Debug.Log(string.Format("Battle - Load Enemy Team name {0} from {1}", teamName, fullPathFileName));
        if (!System.IO.File.Exists(fullPathFileName))
        {
            Debug.LogError("Try to load not existed ship: " + fullPathFileName);
            return;
        }

        EnemyTeam.ResetData();
        // The using block disposes the reader and file even if RestoreData throws.
        using (System.IO.BinaryReader reader = new System.IO.BinaryReader(System.IO.File.Open(fullPathFileName, System.IO.FileMode.Open)))
        {
            int teamDataVersion = reader.ReadInt32();
            EnemyTeam.RestoreData(reader, teamDataVersion);
        }


        // Each energy cannon may be swapped for a database weapon unlocked at the player's
        // progress, excluding healing and missile types, whose score is between 5 below and 10
        // above its own. Example: a cannon scoring 40 can become any candidate scoring 35 to 50,
        // and it is kept when there is none. Only ItemName changes, before the database sync
        // below.
        if (randomModule)
        {
            List<Module> weapons = new List<Module>();

            for (int i = 0; i < EnemyTeam.Ship.Modules.Count; i++)
			{
                Module m = EnemyTeam.Ship.Modules[i];
                if (m.RoomType == Room.TYPE_ENERGY_CANON)
                {
                    weapons.Add(m);
                }
			}

            List<ModuleItem> candidateModuleItems = new List<ModuleItem>();


            for (int i = 0; i < weapons.Count; i++)
            {
                Module m = weapons[i];
                candidateModuleItems.Clear();

                if (m.RoomType == Room.TYPE_ENERGY_CANON)
                {
                    float thisModuleScore = Utility.CalcualteWeaponModuleScore(m as WeaponModule);
                    int moduleItemsCount = ModuleItemDB.CachedAllModuleItemsDB.GetNumberOfTotalItem();
                    for (int j = 0; j < moduleItemsCount; j++)
                    {
                        ModuleItem item = ModuleItemDB.CachedAllModuleItemsDB.GetModuleItemAtIndex(j);

                        if (item.RequiredStoryProgress > Game.Current.CurrentPlayerProfile.OverallProgress)
                        {
                            continue;
                        }

                        if (item.GetModuleType() == Room.TYPE_ENERGY_CANON)
                        {
                            WeaponModuleData weaponModuleData = item.Data as WeaponModuleData;
                            if (weaponModuleData.ElementType == WeaponModuleData.ELEMENT_TYPE_HEAL
                                || weaponModuleData.BulletType == WeaponModuleData.BULLET_TYPE_MISSILE)
                            {
                                continue;
                            }

                            float itemScore = Utility.CalcualteWeaponModuleScore(weaponModuleData);
                            if (itemScore >= thisModuleScore - 5
                                && itemScore <= thisModuleScore + 10)
                            {
                                candidateModuleItems.Add(item);
                            }
                        }
                    }

                    if (candidateModuleItems.Count > 0)
                    {
                        int r = UnityEngine.Random.Range(0, candidateModuleItems.Count);
                        Debug.Log(string.Format("<color=green>Replace module: {0} with {1}</color>", m.ItemName, candidateModuleItems[r].Name));
                        m.ItemName = candidateModuleItems[r].Name;
                    }
                }
            }
        }

        // A non-empty teamName overrides the stored ship name, and a still-empty name becomes
        // "Unnamed Ship", so later uses of ShipName have text.
        if (!string.IsNullOrEmpty(teamName))
        {
            EnemyTeam.Ship.ShipName = teamName;
        }

        if (string.IsNullOrEmpty(EnemyTeam.Ship.ShipName))
        {
            EnemyTeam.Ship.ShipName = "Unnamed Ship";
        }

        EnemyTeam.Ship.OnDestroyed += OnShipDestroyed;
        EnemyTeam.OnAllCrewsDie += OnTeamAllCrewsDie;

        #region synchronize modules attributes with ModuleItemDB
        Utility.SyncShipModulesAttributesWithDatabase(EnemyTeam.Ship, ModuleItemDB.CachedAllModuleItemsDB);
        Utility.SyncCrewsAttributeWithDatabase(EnemyTeam.CrewsOnBoard, CrewDataDB.CachedCrewDataDB);
        #endregion

        // Every enemy gets a training captain whose escape and surrender events go to this class's
        // handlers.
        Captain captain = null;
        captain = Captain.CreateCaptain(Settings.CAPTAIN_TYPE_TRAINING_CAPTAIN);
        captain.OnDidEscape += EnemyShipCaptain_OnDidEscape;
        captain.OnWillEscape += EnemyShipCaptain_OnWillEscape;
        captain.OnSurrender += EnemyShipCaptain_OnSurrender;

        EnemyTeam.SetCaptain(captain);

        // Player prison and VIP handlers are removed before being added, so repeated enemy loads
        // do not stack duplicate subscriptions. Enemy agents are registered only when a player
        // ship exists.
        if (Team.Ship != null)
        {
            PrisonModule[] prisons = Team.Ship.GetComponentsInChildren<PrisonModule>();
            for (int i = 0; i < prisons.Length; i++)
            {
                prisons[i].OnPrisonBreak -= OnPrisonBreak;
                prisons[i].OnPrisonBreak += OnPrisonBreak;
            }
            VIPModule[] vips = Team.Ship.GetComponentsInChildren<VIPModule>();
            for (int i = 0; i < vips.Length; i++)
            {
                vips[i].OnLostVIP -= OnLostVIP;
                vips[i].OnLostVIP += OnLostVIP;
            }

            Game.Current.AddAgent(EnemyTeam.Ship);
            for (int i = EnemyTeam.CrewsOnBoard.Count - 1; i >= 0; i--)
            {
                Game.Current.AddAgent(EnemyTeam.CrewsOnBoard[i]);
            }
        }

        // Example: a base repair rate of 1.2 becomes 0.6.
        if (halfCrewRepairRate)
        {
            for (int i = 0; i < EnemyTeam.CrewsOnBoard.Count; i++)
            {
                Crew crew = EnemyTeam.CrewsOnBoard[i];
                float repairRate = crew.BaseRepairRate * 0.5f;
                crew.BaseRepairRate = repairRate;
            }
        }

        EnemyTeam.Ship.transform.parent = Container;
        EnemyTeam.Ship.transform.localPosition = new Vector3(23.0f, 0.0f, 0.0f);
        EnemyTeam.Ship.ReloadBonus();
        EnemyTeam.Ship.ReloadEvasion();
        EnemyTeam.Ship.ReloadShield();
        EnemyTeam.Ship.ReloadAccuracy();
        for (int i = 0; i < EnemyTeam.Ship.Modules.Count; i++)
        {
            // Energy cannons refresh their look, which also covers any cannons renamed above.
            if (EnemyTeam.Ship.Modules[i].RoomType == Room.TYPE_ENERGY_CANON)
            {
                (EnemyTeam.Ship.Modules[i] as WeaponModule).UpdateModuleAppearance();
            }
        }
        EnemyTeam.Ship.CalculateBoundingSphere();

        EnemyTeam.Ship.gameObject.AddComponent<FloatingAnimator>();

        #region Set enemy team repair and missile rule for battle
        // Enemy crews stay down after the battle, and enemy missiles never run out.
        EnemyTeam.IsReviveAllCrewsWhenBattleEnd = false;
        EnemyTeam.IsUnlimitMissile = true;
        #endregion

        if (mIsInArenaBattle)
        {
            Debug.LogFormat("[Battle] load enemy for Arena Battle -- Reset Hull, Module's Health, add some crews");

            Debug.LogFormat("Reset Hull: {0} => {1}", EnemyTeam.Ship.HealthDamages, 0);
            EnemyTeam.Ship.HealthDamages = 0;

            for (int i = 0; i < EnemyTeam.Ship.Modules.Count; i++)
            {
                BellaRo.Module t = EnemyTeam.Ship.Modules[i];
                
                Debug.LogFormat("Reset Module's HealthDamages: {0} => {1}", t.HealthDamages, 0);
                t.HealthDamages = 0;
            }

            // Fills crew slots with random database crews up to CrewSlot, with at most CrewSlot
            // attempts so a failing add cannot loop forever. Example: with 5 slots and 3 crews, up
            // to 2 are added.
            if (EnemyTeam.CrewsOnBoard.Count <= EnemyTeam.Ship.CrewSlot)
            {
                int defenseAgainstDeadLoop = 0;
                while (EnemyTeam.CrewsOnBoard.Count < EnemyTeam.Ship.CrewSlot)
                {
                    CrewData data = CrewDataDB.CachedCrewDataDB.QueryByRandom();

                    Game.Current.CreateAndAddCrewFromCrewData(data, EnemyTeam);
                    Debug.LogFormat("Add new crew: {0}", data.CrewName);

                    defenseAgainstDeadLoop++;
                    if (defenseAgainstDeadLoop >= EnemyTeam.Ship.CrewSlot)
                    {
                        break;
                    }
                }
            }

            for (int i = 0; i < EnemyTeam.CrewsOnBoard.Count; i++)
            {
                Debug.LogFormat("Reset Crew's HealthDamages: {0} => {1}", EnemyTeam.CrewsOnBoard[i].HealthDamages, 0);
                EnemyTeam.CrewsOnBoard[i].HealthDamages = 0;
            }
        }


    }

    /// <summary>
    /// A player crew wipe plays the crew-death sequence. An enemy crew wipe is recorded as a kill
    /// (and an arena win in the arena), removes the token on the player's beacon and plays the
    /// enemy wipe sequence.
    /// </summary>
    void OnTeamAllCrewsDie(Team team)
    {
        Debug.Log("OnTeamAllCrewsDie");

        if (team == Game.Current.Team)
        {
            StartCoroutine(PlayAllCrewsDieCutscene());
        }
        else if (team == Game.Current.EnemyTeam)
        {
            UserStatRecorder.Instance.ReportEnemyWasDefeated(UserStatRecorder.REPORT_ENEMY_DEFEAT_CAUSE.EnemyKilled, team.Ship.GetFactionAsByte());

            if (mIsInArenaBattle)
            {
                GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_ARENA, GoogleAnalyticManager.GA_ACT_WIN, GoogleAnalyticManager.GA_LABEL_USE_RANDOM_ENEMY, 1);
                ArenaManager.Instance.ReportCurrentStageWin();
            }

            RemoveTokenThatStayOnTheSameBeaconWithPlayerShip();

            StartCoroutine(EnemyTeamAllCrewDieCutScene());
        }
    }


    /// <summary>
    /// Waits one frame, ends the battle and shows the enemy side for 3 s, then the player side.
    /// After 1 s more it pans to the player, tells the mission, removes the enemy ship and returns
    /// to the space theme.
    /// </summary>
    IEnumerator EnemyTeamAllCrewDieCutScene()
    {
        yield return null;

        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_WIN, EnemyTeam.Ship.ShipName, 1);
        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_ENEMY_CREW_WIPE, EnemyTeam.Ship.ShipName, 1);

        if (IsAutoFireOn())
        {
            Team.Ship.RemoveAllCrosshair();
        }

        EndBattle();
        mState = STATE_NORMAL;

        if (CameraSplit.Current.IsFocusLeft)
        {
            CameraSplit.Current.FocusRight(Team.Ship, EnemyTeam.Ship);
        }
        mControlledCamera = CameraSplit.Current.RightCamera;

        yield return new WaitForSeconds(3);

        CameraSplit.Current.FocusLeft(Team.Ship, EnemyTeam.Ship);
        mControlledCamera = CameraSplit.Current.LeftCamera;

        yield return new WaitForSeconds(1);

        PanToPlayerShip();

        MissionManager.Current.OnEnemyKilled();

        RemoveEnemyShip();
        BackToSpaceTheme();
    }

    /// <summary>
    /// Clears what the last fight left behind (the explosion, camera shake offsets, the crosshair),
    /// starts both teams with empty engine charge, marks the battle active and splits the screen.
    /// After 0.8 s it starts boss or normal battle music and the battle HUD. It then waits 3 s for
    /// the pan before focusing the player side.
    /// </summary>
    public IEnumerator StartBattle()
    {
        JALRATOAdjustHelper.TRACK_EVENT_BATTLE_START();
        GoogleAnalyticManager.current.TrackBattleStart(EnemyTeam.Ship.ShipName);
        Debug.Log("Battle Started!");

        if (_enemyExplosionParticle != null)
        {
            Destroy(_enemyExplosionParticle);
        }
        ResetEnemyCameraPostion();
        ResetPlayerCameraPostion();
        HideDraggingCrosshair();

        Team.OnBattleStart();
        EnemyTeam.OnBattleStart();

        Team.Ship.ResetChargingEngine(0f);
        EnemyTeam.Ship.ResetChargingEngine(0f);

        mIsInBattle = true;
        CameraSplit.Current.StartSplit(Team.Ship, EnemyTeam.Ship);
        yield return new WaitForSeconds(0.8f);

        if (nextIsBoss)
        {
            BellaRoMusicPlayer.Instance.PlayBossBattleTheme(true);
            nextIsBoss = false;
        }
        else
        {
            BellaRoMusicPlayer.Instance.PlayBattleTheme(true);
        }
        

        
        BattleUI.Current.StartBattle();
        GameResourceUIWidget.Instance.Hide(true);
        yield return new WaitForSeconds(3f);  //// MUST CUZ needs to wait PanToShip complete first.
        CameraSplit.Current.FocusLeft(Team.Ship, EnemyTeam.Ship);

        BattleUI.Current.DisableMarkCrewPositionButton();
    }

    /// <summary>
    /// Clears fire, ice and crosshairs, ends the battle for each present team and wakes all crews.
    /// Bullets are removed, and the resource widget and HUD buttons come back.
    /// </summary>
    public void EndBattle()
    {
        Debug.Log("[Battle] EndBattle");

        mIsInBattle = false;

        if (Team.Ship != null)
        {
            Team.Ship.RemoveAllFireDamages();
            Team.Ship.RemoveAllIceDamages();
            Team.Ship.RemoveAllCrosshair();
            Team.OnBattleEnd();

            /// ---- Reset all crews to normal state ---- ///
            Team.WakeupAllCrews();
            mSelectedShip = Team.Ship;
        }

        if (EnemyTeam.Ship != null)
        {
            // Add one modules those win player as get item #1
            List<Module> modules = new List<Module>();
            // One enemy module with Capability above 0.30 is picked at random as reward slot 0. No
            // reward is set when no module qualifies.
            foreach (Module m in EnemyTeam.Ship.Modules)
            {
                if (m.Capability > 0.30f)
                {
                    modules.Add(m);
                }
            }
            int count = modules.Count;
            if (count > 0)
            {
                int index = UnityEngine.Random.Range(0, count);
                Module m = modules[index];
                MissionManager.Current.SetRewardModuleNameFromEnemy(0, m.ItemName);
            }

            EnemyTeam.Ship.RemoveAllFireDamages();
            EnemyTeam.Ship.RemoveAllIceDamages();
            EnemyTeam.WakeupAllCrews();
            EnemyTeam.OnBattleEnd();
        }

        GameResourceUIWidget.Instance.Show(true);

        BattleUI.Current.EndBattle();

        BattleUI.Current.EnableMarkCrewPositionButton();

        RemoveAllBullets();
    }

    public void ShakePlayerCamera()
    {
        if (mCachePlayerShakeCamera != null)
        {
            mCachePlayerShakeCamera.Shake();
        }
    }

    public void ResetPlayerCameraPostion()
    {
        if (mCachePlayerShakeCamera != null)
        {
            mCachePlayerShakeCamera.ResetCameraToStartPosition();
        }
    }

    public void ShakeEnemyCamera()
    {
        if (mCacheEnemyShakeCamera != null)
        {
            mCacheEnemyShakeCamera.Shake();
        }
    }

    public void ResetEnemyCameraPostion()
    {
        if (mCacheEnemyShakeCamera != null)
        {
            mCacheEnemyShakeCamera.ResetCameraToStartPosition();
        }
    }

    /// <summary>
    /// Requires both shake cameras to be cached by Start.
    /// </summary>
    public void StopShakingCamera()
    {
        mCachePlayerShakeCamera.StopShaking();
        mCacheEnemyShakeCamera.StopShaking();
    }

    /// <summary>
    /// Reuses pool slots in turn, so the eleventh call reuses the first marker even if it is still
    /// showing. A duration of zero or less becomes 1 s, and nothing shows while effects are
    /// disabled.
    /// </summary>
    public void ShowBulletMissedObject(Vector3 position, float duration)
    {
        if (!Game.Current.IsAllowDisplayEffect)
        {
            return;
        }
        BulletMissedController controller = mBulletMissedControllers[mCurrentBulletMissedObjectIndex];
        if (!controller.gameObject.activeSelf)
        {
            controller.gameObject.SetActive(true);
        }

        if (duration <= 0)
        {
            duration = 1.0f;
        }

        controller.ResetTimer();
        controller.ShowTime = duration;
        controller.transform.position = position;

        // Example: after slot 9 the index becomes 10 % 10 = 0.
        mCurrentBulletMissedObjectIndex++;
        mCurrentBulletMissedObjectIndex = mCurrentBulletMissedObjectIndex % BULLET_MISSED_OBJECT_TOTAL;
    }

    /// <summary>
    /// Creates a new icon under RepairIconGroup on every call; its controller then watches the
    /// module.
    /// </summary>
    public void ShowRepairIcon(Module module)
    {
        GameObject icon = GameObject.Instantiate(mRepairIconPrefab);
        icon.transform.parent = RepairIconGroup.transform;
        icon.transform.localScale = Vector3.one;

        RepairIconController controller = icon.GetComponent<RepairIconController>();
        controller.Watch(module);
    }

    /// <summary>
    /// Same as ShowRepairIcon, for a burning block.
    /// </summary>
    public void ShowExtinguishIcon(Block block)
    {
        GameObject icon = GameObject.Instantiate(mExtinguishIconPrefab);
        icon.transform.parent = RepairIconGroup.transform;
        icon.transform.localScale = Vector3.one;

        ExtinguishIconController controller = icon.GetComponent<ExtinguishIconController>();
        controller.Watch(block);
    }

    public void SetAllRepairIconVisibility(bool isVisible)
    {
        RepairIconGroup.SetActive(isVisible);
    }

    public void SetInputLayer(byte layer)
    {
        mInputLayer = layer;
    }

    /// <summary>
    /// The area is (x, y, width, height) in screen pixels, as the check in Update reads it.
    /// </summary>
    public void SetLimitedClickArea(Vector4 area)
    {
        mIsLimitClickableArea = true;
        mLimitClickableArea = area;
    }

    public void UnsetLimitedClickableArea()
    {
        mIsLimitClickableArea = false;
    }

    /// <summary>
    /// Victory sequence. An arena win is reported first, then the battle ends and the enemy fills
    /// the screen. The explosion plays after 0.5 s with input disabled. Eight shakes follow 0.3 s
    /// apart, and the enemy ship is removed on the fifth (i == 4), so it vanishes mid-explosion.
    /// The camera returns to the player 1.5 s later and input 1 s after that, and then the token is
    /// removed and the mission told.
    /// </summary>
    IEnumerator EnemyShipDestroyCutScene()
    {
        if (mIsInArenaBattle)
        {
            ArenaManager.Instance.ReportCurrentStageWin();
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_ARENA, GoogleAnalyticManager.GA_ACT_WIN, GoogleAnalyticManager.GA_LABEL_USE_RANDOM_ENEMY, 1);
            mIsInArenaBattle = false;
        }

        EndBattle();
        Team.Ship.RemoveAllCrosshair();

        CameraSplit.Current.FullRight(Team.Ship, EnemyTeam.Ship);

        yield return new WaitForSeconds(0.5f);

        SystemAudio.Instance.ShipExplode();

        // The mask saved here is restored at the end, so input is the same as before the cutscene.
        byte savedInputLayer = InputWrapper.InputMask;
        InputWrapper.SetDisable(0xFF);

        Vector3 pos = EnemyTeam.Ship.Center;
        pos.z = -2;
        _enemyExplosionParticle = GameObject.Instantiate(Resources.Load("Prefab/Entity/ShipExplosion 3") as GameObject, pos, Quaternion.Euler(new Vector3(-90, 0, 0)));

        for (int i = 0; i < 8; i++)
        {
            if (i == 4)
            {
                RemoveEnemyShip();
            }
            mCacheEnemyShakeCamera.Shake(0.3f, 0.2f);

            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(1.5f);

        CameraSplit.Current.FullLeft(Team.Ship, EnemyTeam.Ship);
        mControlledCamera = CameraSplit.Current.LeftCamera;

        yield return new WaitForSeconds(1f);

        InputWrapper.SetEnable(savedInputLayer);


        RemoveTokenThatStayOnTheSameBeaconWithPlayerShip();

        MissionManager.Current.OnEnemyDestroyed();

        BackToSpaceTheme();

        yield return null;

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Outside the arena this is the game over. The ship, crews and modules are left almost
    /// destroyed and saved, a gold penalty is worked out, a respawn beacon is chosen and the
    /// GameOver scene loads after the explosion. In the arena the ship keeps 1 hull, the enemy is
    /// removed, the stage loss is reported and the arena lose quest begins.
    /// </summary>
    IEnumerator PlayerShipDestroyCutScene()
    {
        if (IsAutoFireOn())
        {
            Team.Ship.RemoveAllCrosshair();
        }

        EndBattle();
        if (!mIsInArenaBattle)
        {
            BellaRoMusicPlayer.Instance.FadeOut();

            CameraSplit.Current.FullLeft(Team.Ship, EnemyTeam.Ship);

            yield return new WaitForSeconds(0.5f);

            SystemAudio.Instance.ShipExplode();

            byte savedInputLayer = InputWrapper.InputMask;
            InputWrapper.SetDisable(0xFF);

            Team playerTeam = Game.Current.Team;
            playerTeam.Ship.RemoveAllFireDamages();
            playerTeam.Ship.RemoveAllIceDamages();
            // Hull damage is set to full health at first. Every crew is revived and, like every
            // module, left with 1 health: damage Health - 1, at least 1.
            playerTeam.Ship.HealthDamages = (byte)Mathf.Max(1, (int)playerTeam.Ship.Health);
            playerTeam.ReviveAllUnconciousCrews();
            for (int i = 0; i < playerTeam.CrewsOnBoard.Count; i++)
            {
                Crew crew = playerTeam.CrewsOnBoard[i];
                crew.HealthDamages = (byte)Mathf.Max(1, playerTeam.CrewsOnBoard[i].Health - 1);
            }
            for (int i = 0; i < playerTeam.Ship.Modules.Count; i++)
            {
                Module module = playerTeam.Ship.Modules[i];
                module.HealthDamages = (byte)Mathf.Max(1, module.Health - 1);
            }
            #region Calculate amount of gold player would loose on GameOverUIPage
            // From progress 5.25 the penalty is 10% of gold rounded up, capped at 10000, then
            // rounded down to a multiple of 10. Example: 12345 gold gives ceil(1234.5) = 1235,
            // stored as 1230. This method only stores the amount and the flags for the game-over
            // page and the next Start; it does not deduct gold.
            if (Game.Current.CurrentPlayerProfile.OverallProgress >= 5.25f)
            {
                int totalGold = Game.Current.CurrentPlayerProfile.Gold;
                int amount = Mathf.CeilToInt(0.1f * totalGold);

                if (amount > 10000)
                {
                    amount = 10000;
                }

                PlayerPrefsWrapper.GameWasOver = true;
                GameOverUIPage.CURRENT_PENALTY_GOLD = amount - (amount % 10);
                GameOverUIPage.HAS_PENALTY = true;
            }
            else
            {
                PlayerPrefsWrapper.GameWasOver = true;
                GameOverUIPage.HAS_PENALTY = false;
            }
            #endregion
            Game.Current.SavePlayerProfile(Game.PLAYER_PREFS_NAME);

            BeaconBookmark bookmark = null;
            if (GalaxyController.Current.Galaxy.TryGetBookmark(Game.Current.CurrentPlayerProfile.CurrentBeacon, out bookmark)
                && bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
            {
                GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
            }

            // Respawn beacon: the checkpoint when neither a hangar nor a stargate is recorded, the
            // last hangar when it is in the current sector and galaxy, and otherwise the last
            // stargate.
            if (Game.Current.CurrentPlayerProfile.LastHangarBeacon == Beacon.Empty && Game.Current.CurrentPlayerProfile.LastStargateBeacon == Beacon.Empty)
            {
                Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.CheckpointBeacon;
            }
            else
            {
                if (Game.Current.CurrentPlayerProfile.LastHangarBeaconSector == Game.Current.CurrentPlayerProfile.Sector 
                    && Game.Current.CurrentPlayerProfile.LastHangarBeaconGalaxy == Game.Current.CurrentPlayerProfile.Galaxy)
                {
                    Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.LastHangarBeacon;
                }
                else
                {
                    Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.LastStargateBeacon;
                }
            }
            Game.Current.SaveData();

            Vector3 pos = Team.Ship.Center;
            pos.z = -10;
            GameObject.Instantiate(Resources.Load("Prefab/Entity/ShipExplosion 3") as GameObject, pos, Quaternion.Euler(new Vector3(-90, 0, 0)));

            // Five shakes 0.3 s apart, with the enemy removed on the last one.
            for (int i = 0; i < 5; i++)
            {
                if (i == 4)
                {
                    RemoveEnemyShip();
                }
                mCachePlayerShakeCamera.Shake(0.4f, 0.1f);

                yield return new WaitForSeconds(0.3f);
            }

            yield return new WaitForSeconds(1.5f);


            InputWrapper.SetEnable(savedInputLayer);

            // Hull damage goes back to Health - 1 before the final save.
            playerTeam.Ship.HealthDamages = (byte)Mathf.Max(1, playerTeam.Ship.Health - 1); //// game over sleep needs at little damaged.

            Hangar.Current.SaveTeam(playerTeam, playerTeam.ReferenceGuid);

            // Game is reinitialised and reloaded from the data just saved before the GameOver
            // scene loads.
            Game.Current.Initialize();
            Game.Current.LoadData();

            SceneManager.Instance.ChangeScene("GameOver");
        }
        else
        {
            // Arena loss: the player ship is left with 1 hull, the enemy is removed half a second
            // later, the loss is reported to the arena and the lose cutscene begins.
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_ARENA, GoogleAnalyticManager.GA_ACT_LOSE, GoogleAnalyticManager.GA_LABEL_USE_RANDOM_ENEMY, 1);

            BellaRoMusicPlayer.Instance.FadeOut();

            Team playerTeam = Game.Current.Team;
            playerTeam.Ship.RemoveAllFireDamages();
            playerTeam.Ship.RemoveAllIceDamages();
            playerTeam.Ship.HealthDamages = (byte)Mathf.Max(1, playerTeam.Ship.Health - 1);

            CameraSplit.Current.FullLeft(Team.Ship, EnemyTeam.Ship);
            yield return new WaitForSeconds(0.5f);
            RemoveEnemyShip();
            mIsInArenaBattle = false;
            ArenaManager.Instance.ReportCurrentStageLose();

            Game.Current.SavePlayerProfile(Game.PLAYER_PREFS_NAME);

            BeaconBookmark bookmark = null;
            if (GalaxyController.Current.Galaxy.TryGetBookmark(Game.Current.CurrentPlayerProfile.CurrentBeacon, out bookmark)
                && bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
            {
                GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
            }

            StartCoroutine(BeginArenaLoseCutscene());
        }
    }

    /// <summary>
    /// Crew wipe. The battle ends, and outside the arena the music fades, the player side fills the
    /// screen and the AllCrewDie quest starts after 0.5 s. In the arena it runs the same loss steps
    /// as a destroyed ship.
    /// </summary>
    IEnumerator PlayAllCrewsDieCutscene()
    {
        if (IsAutoFireOn())
        {
            Team.Ship.RemoveAllCrosshair();
        }

        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_LOSE, EnemyTeam.Ship.ShipName, 1);
        GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_BATTLE, GoogleAnalyticManager.GA_ACT_PLAYER_CREW_WIPE, EnemyTeam.Ship.ShipName, 1);

        EndBattle();
        if (!mIsInArenaBattle)
        {
            BellaRoMusicPlayer.Instance.FadeOut();

            CameraSplit.Current.FullLeft(Team.Ship, EnemyTeam.Ship);
            yield return new WaitForSeconds(0.5f);

            StartCoroutine(BeginAllCrewDieCutscene());
        }
        else
        {
            GoogleAnalyticManager.current.TrackEvent(GoogleAnalyticManager.GA_CATEGORY_ARENA, GoogleAnalyticManager.GA_ACT_LOSE, GoogleAnalyticManager.GA_LABEL_USE_RANDOM_ENEMY, 1);

            BellaRoMusicPlayer.Instance.FadeOut();

            Team playerTeam = Game.Current.Team;
            playerTeam.Ship.RemoveAllFireDamages();
            playerTeam.Ship.RemoveAllIceDamages();
            playerTeam.Ship.HealthDamages = (byte)Mathf.Max(1, playerTeam.Ship.Health - 1);

            CameraSplit.Current.FullLeft(Team.Ship, EnemyTeam.Ship);
            yield return new WaitForSeconds(0.5f);
            RemoveEnemyShip();
            mIsInArenaBattle = false;
            ArenaManager.Instance.ReportCurrentStageLose();

            Game.Current.SavePlayerProfile(Game.PLAYER_PREFS_NAME);

            BeaconBookmark bookmark = null;
            if (GalaxyController.Current.Galaxy.TryGetBookmark(Game.Current.CurrentPlayerProfile.CurrentBeacon, out bookmark)
                && bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
            {
                GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
            }

            StartCoroutine(BeginArenaLoseCutscene());
        }
    }

    /// <summary>
    /// Starts the game-over sequence from outside a battle event, for example from a mission.
    /// </summary>
    public void ForceToGameOver()
    {
        StartCoroutine(_ForceToGameOver());
    }

    /// <summary>
    /// The game-over sequence without an explosion. The team is saved at 1 health everywhere. From
    /// progress 5.25, 10% of gold (capped at 10000, not rounded to tens) is deducted here. Respawn
    /// falls back to the checkpoint only when no hangar is recorded, and MissionManager is reset
    /// before the GameOver scene loads.
    /// </summary>
    IEnumerator _ForceToGameOver()
    {
        if (!mIsInArenaBattle)
        {
            BellaRoMusicPlayer.Instance.FadeOut();
            CameraSplit.Current.FullLeft(Team.Ship, EnemyTeam.Ship);

            yield return new WaitForSeconds(0.5f);

            SystemAudio.Instance.ShipExplode();

            byte savedInputLayer = InputWrapper.InputMask;
            InputWrapper.SetDisable(0xFF);

            Team playerTeam = Game.Current.Team;
            playerTeam.Ship.RemoveAllFireDamages();
            playerTeam.Ship.RemoveAllIceDamages();
            playerTeam.Ship.HealthDamages = (byte)Mathf.Max(1, playerTeam.Ship.Health - 1);
            playerTeam.ReviveAllUnconciousCrews();
            for (int i = 0; i < playerTeam.CrewsOnBoard.Count; i++)
            {
                Crew crew = playerTeam.CrewsOnBoard[i];
                crew.HealthDamages = (byte)Mathf.Max(1, playerTeam.CrewsOnBoard[i].Health - 1);
            }
            for (int i = 0; i < playerTeam.Ship.Modules.Count; i++)
            {
                Module module = playerTeam.Ship.Modules[i];
                module.HealthDamages = (byte)Mathf.Max(1, module.Health - 1);
            }
            Hangar.Current.SaveTeam(playerTeam, playerTeam.ReferenceGuid);

            #region Calculator amount of gold player would loose on GameOverUIPage
            if (Game.Current.CurrentPlayerProfile.OverallProgress >= 5.25f)
            {
                int totalGold = Game.Current.CurrentPlayerProfile.Gold;
                int amount = Mathf.CeilToInt(0.1f * totalGold);

                if (amount > 10000)
                {
                    amount = 10000;
                }

                // Example: 50 gold gives a penalty of 5 and leaves 45, and Max(0, …) keeps the
                // balance from going below zero.
                Game.Current.CurrentPlayerProfile.Gold = Mathf.Max(0, totalGold - amount);
                
                PlayerPrefsWrapper.GameWasOver = true;
                GameOverUIPage.CURRENT_PENALTY_GOLD = amount;
                GameOverUIPage.HAS_PENALTY = true;
            }
            else
            {
                PlayerPrefsWrapper.GameWasOver = true;
                GameOverUIPage.HAS_PENALTY = false;
            }
            #endregion

            Game.Current.SavePlayerProfile(Game.PLAYER_PREFS_NAME);

            BeaconBookmark bookmark = null;
            if (GalaxyController.Current.Galaxy.TryGetBookmark(Game.Current.CurrentPlayerProfile.CurrentBeacon, out bookmark)
                && bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
            {
                GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
            }

            if (Game.Current.CurrentPlayerProfile.LastHangarBeacon == Beacon.Empty)
            {
                Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.CheckpointBeacon;
            }
            else 
            {
                if (Game.Current.CurrentPlayerProfile.LastHangarBeaconSector == Game.Current.CurrentPlayerProfile.Sector 
                    && Game.Current.CurrentPlayerProfile.LastHangarBeaconGalaxy == Game.Current.CurrentPlayerProfile.Galaxy)
                {
                    Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.LastHangarBeacon;
                }
                else 
                {
                    Game.Current.CurrentPlayerProfile.CurrentBeacon = Game.Current.CurrentPlayerProfile.LastStargateBeacon;
                }
            }
            Game.Current.SaveData();

            Game.Current.Initialize();
            Game.Current.LoadData();

            BellaRo.MissionManager.Current.Reset();

            SceneManager.Instance.ChangeScene("GameOver");
        }
        else
        {
            BellaRoMusicPlayer.Instance.FadeOut();

            Team playerTeam = Game.Current.Team;
            playerTeam.Ship.RemoveAllFireDamages();
            playerTeam.Ship.RemoveAllIceDamages();
            playerTeam.Ship.HealthDamages = (byte)Mathf.Max(1, playerTeam.Ship.Health - 1);

            CameraSplit.Current.FullLeft(Team.Ship, EnemyTeam.Ship);
            yield return new WaitForSeconds(0.5f);
            RemoveEnemyShip();
            mIsInArenaBattle = false;
            ArenaManager.Instance.ReportCurrentStageLose();

            Game.Current.SavePlayerProfile(Game.PLAYER_PREFS_NAME);

            BeaconBookmark bookmark = null;
            if (GalaxyController.Current.Galaxy.TryGetBookmark(Game.Current.CurrentPlayerProfile.CurrentBeacon, out bookmark)
                && bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
            {
                GalaxyController.Current.Galaxy.RemoveBeaconBookmark(bookmark);
            }

            StartCoroutine(BeginArenaLoseCutscene());
        }
    }

    /// <summary>
    /// Waits one frame, then begins the AllCrewDie quest created from the database.
    /// </summary>
    IEnumerator BeginAllCrewDieCutscene()
    {
        yield return null;

        BellaRo.Quest quest = BellaRo.Quest.CreateFromDatabase("AllCrewDie");

        BellaRo.Mission bootstrapMission = quest.GetBootStrapMission();

        BellaRo.MissionManager.Current.BeginQuest(quest);
    }
    /// <summary>
    /// Same as BeginAllCrewDieCutscene for the ArenaLoseCutscene quest.
    /// </summary>
    IEnumerator BeginArenaLoseCutscene()
    {
        yield return null;

        BellaRo.Quest quest = BellaRo.Quest.CreateFromDatabase("ArenaLoseCutscene");

        BellaRo.Mission bootstrapMission = quest.GetBootStrapMission();

        BellaRo.MissionManager.Current.BeginQuest(quest);
    }

    /// <summary>
    /// Zeroes the four resource rewards and clears modules and blueprints. Achievement items are
    /// cleared by CommitReward instead.
    /// </summary>
    public void ClearAllReward()
    {
        mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_MISSILE].Amount = 0;
        mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GOLD].Amount = 0;
        mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GEM].Amount = 0;
        mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_FUEL].Amount = 0;
        mRewardModuleItems.Clear();
        mRewardBluePrint.Clear();
    }

    /// <summary>
    /// Adds a non-negative amount to any of the four pre-filled types, fuel included. Negative
    /// input counts as 0, and any other type logs an error.
    /// </summary>
    public void SetRewardAsGameResourceByNumberDirectly(byte resourceType, int amount)
    {
        amount = Mathf.Max(0, amount);

        if (mRewardGameResourceItems.ContainsKey(resourceType))
        {
            mRewardGameResourceItems[resourceType].Amount += amount;
        }
        else
        {
            Debug.LogError("Cannot add reward: " + resourceType);
        }
    }

    /// <summary>
    /// Like SetRewardAsGameResourceByNumberDirectly, except that fuel returns early, so only
    /// missiles, gold and gems build up here.
    /// </summary>
    public void AddRewardAsGameResource(byte resourceType, int amount)
    {
        amount = Mathf.Max(0, amount);

        if (resourceType == GameResourceItem.TYPE_MAIN_FUEL)
        {
            return;
        }

        if (mRewardGameResourceItems.ContainsKey(resourceType))
        {
            mRewardGameResourceItems[resourceType].Amount += amount;
        }
        else
        {
            Debug.LogError("Cannot add reward: " + resourceType);
        }
    }

    /// <summary>
    /// Add a ModuleItem reward.
    /// </summary>
    /// <param name="item">Module item.</param>
    public void AddRewardAsModuleItem(ModuleItem item)
    {
        // A null item is logged and skipped, and an item already staged is not added twice.
        if (item == null)
        {
            Debug.LogWarning("Reward module as null object !!");
            return;
        }

        if (!mRewardModuleItems.Contains(item))
        {
            mRewardModuleItems.Add(item);
        }
    }

    /// <summary>
    /// Add a BluePrintItem reward.
    /// </summary>
    /// <param name="item">Blueprint item.</param>
    public void AddRewardAsBluePrint(BluePrintItem item)
    {
        // A null blueprint is logged and skipped, and one already staged is not added twice.
        if (item == null)
        {
            Debug.LogWarning("Reward blueprint as null object !!");
            return;
        }

        if (!mRewardBluePrint.Contains(item))
        {
            mRewardBluePrint.Add(item);
        }
    }

    /// <summary>
    /// Add a Bounty Hunter as an AdventureBookAchieveItem Reward
    /// </summary>
    /// <param name="bountyHunter"></param>
    public void AddRewardAsAdventureBookAchieveItemWithBountyHunter(BellaRo.Entity.AdventureBook.BountyHunter bountyHunter)
    {
        // Achievement items are appended without a duplicate check.
        AdventureBookAchieveItem achieveItem = AdventureBookAchieveItem.CreateFromBountyHunter(bountyHunter);
        mRewardAdventureBookAchieveItems.Add(achieveItem);
    }

    /// <summary>
    /// Add an Ancient Location as an AdventureBookAchieveItem Reward
    /// </summary>
    /// <param name="location"></param>
    public void AddRewardAsAdventureBookAchieveItemWithAncientLocation(BellaRo.Entity.AdventureBook.AncientLocation location)
    {
        AdventureBookAchieveItem achieveItem = AdventureBookAchieveItem.CreateFromAncientLocation(location);
        mRewardAdventureBookAchieveItems.Add(achieveItem);
    }

    public void AddRewardAsAdventureBookAchieveItemWithTreaure(BellaRo.Entity.AdventureBook.Treasure treasure)
    {
        AdventureBookAchieveItem achieveItem = AdventureBookAchieveItem.CreateFromTreasure(treasure);
        mRewardAdventureBookAchieveItems.Add(achieveItem);
    }

    /// <summary>
    /// Lists every non-zero resource, module, blueprint and achievement in the reward panel and
    /// warns when the modules will overflow cargo. It then applies everything at once: missiles and
    /// fuel capped at ship capacity, gold and gems added, modules put into cargo, blueprints
    /// unlocking store ships. Fuel is applied but never listed. FinishReward runs when the panel
    /// closes.
    /// </summary>
    public void CommitReward()
    {
        RewardPanelUI.Current.ClearRewardItems();
        Debug.Log("Commit Reward");

        int numberOfGas = 0;
        if (mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GOLD].Amount > 0)
        {
            RewardPanelUI.Current.AddRewardItem(mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GOLD]);
        }
        if (mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GEM].Amount > 0)
        {
            RewardPanelUI.Current.AddRewardItem(mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GEM]);
        }

        if (mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_MISSILE].Amount > 0)
        {
            numberOfGas = mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_MISSILE].Amount;
            if (numberOfGas > 0)
            {
                RewardPanelUI.Current.AddRewardItem(mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_MISSILE]);
            }
        }

        for (int i = 0; i < mRewardModuleItems.Count; i++)
        {
            ModuleItem item = mRewardModuleItems[i];

            RewardPanelUI.Current.AddRewardItem(item);
        }

        for (int i = 0; i < mRewardBluePrint.Count; i++)
        {
            BluePrintItem item = mRewardBluePrint[i];

            RewardPanelUI.Current.AddRewardItem(item);
        }

        #region Show Adventure Book Achieve Item For Reward
        for (int i = 0; i < mRewardAdventureBookAchieveItems.Count; i++)
        {
            RewardPanelUI.Current.AddRewardItem(mRewardAdventureBookAchieveItems[i]);
        }
        // Achievement items are shown only once, so they are cleared right after listing.
        mRewardAdventureBookAchieveItems.Clear();
        #endregion

        RewardPanelUI.Current.Show(FinishReward);

        BellaRo.Ship ship = Game.Current.Team.Ship;

        // Example: 9 items in a 10-slot cargo plus 2 modules makes 11 > 10, so the warning shows
        // and overflow is allowed for this add.
        int nextItemAmount = ship.Cargo.GetNumberOfTotalItems() + mRewardModuleItems.Count;
        bool isItemsExceed = nextItemAmount > ship.Cargo.GetSize();
        if (isItemsExceed)
        {
            RewardPanelUI.Current.ShowWarningMessage("Warning! Your cargo is full already.");
        }
        else
        {
            RewardPanelUI.Current.HideWarningMessage();
        }

        #region Commit items to database and profile
        numberOfGas = mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_MISSILE].Amount;
        // Example: 6 missiles with 5 rewarded and a magazine of 8 leaves 8.
        Game.Current.Team.Missiles += numberOfGas;
        Game.Current.Team.Missiles = Mathf.Min(Game.Current.Team.Missiles, Game.Current.Team.Ship.MagazineSize);

        int amountOfGas = mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_FUEL].Amount;
        Game.Current.Team.Fuel += amountOfGas;
        Game.Current.Team.Fuel = Mathf.Min(Game.Current.Team.Fuel, Game.Current.Team.Ship.FuelTank);
        Game.Current.CurrentPlayerProfile.EarnGold(mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GOLD].Amount);
        Game.Current.CurrentPlayerProfile.EarnGem(mRewardGameResourceItems[GameResourceItem.TYPE_MAIN_GEM].Amount);
        #endregion

        IsRewardInProgress = true;

        if (mRewardModuleItems.Count > 0)
        {
            // Cargo may exceed its size only during this add and is reset right after.
            if (isItemsExceed)
            {
                ship.Cargo.IsAllowExceedItems = true;
            }

            for (int i = 0; i < mRewardModuleItems.Count; i++)
            {
                Game.Current.Team.Ship.Cargo.AddItem(mRewardModuleItems[i]);
            }

            ship.Cargo.IsAllowExceedItems = false;
        }

        if (mRewardBluePrint.Count > 0)
        {
            for (int i = 0; i < mRewardBluePrint.Count; i++)
            {
                ShipStore.Current.UnLockStoreShipByName(mRewardBluePrint[i].GetShipName);
            }
        }
    }

    /// <summary>
    /// Runs when the reward panel closes. If the cargo overflows, the cargo page opens to discard
    /// items and the flow continues in ShipCargoFinishDiscardExceedItems. Otherwise, above progress
    /// 2 and when the ship accepts the first module's room type, the player is asked to install it.
    /// Every other path ends the reward flow.
    /// </summary>
    public void FinishReward()
    {
        Debug.Log("FinishReward");

        if (mRewardModuleItems.Count > 0)
        {
            Debug.Log("mRewardModuleItems.Count > 0");

            BellaRo.Ship ship = Game.Current.Team.Ship;

            IsRewardInProgress = true;

            if (ship.Cargo.IsItemsExceed())
            {
                CargoUIPage.CargoUIPageArg arg = new CargoUIPage.CargoUIPageArg();
                arg.OpenWithPurpose = CargoUIPage.Purpose.ItemExceedCargoSize;
                arg.Ship = ship;
                arg.OnFinishDiscardExceedItems = ShipCargoFinishDiscardExceedItems;
                mBeginUIPage = UIPage.MenuPageType.Cargo;
                mBeginUIPageArg = arg;
                ChangeSceneMode(SceneMode.Menu);
            }
            else
            {
                bool canAskForInstalledModule = false;
                if (Game.Current.CurrentPlayerProfile.OverallProgress > 2
                    && ship.IsAcceptRoomType(mRewardModuleItems[0].GetModuleType()))
                {
                    canAskForInstalledModule = true;
                }

                if (canAskForInstalledModule)
                {
                    AskForInstalledModuleTakenFromReward(mRewardModuleItems[0]);
                }
                else
                {
                    IsRewardInProgress = false;
                }
            }
        }
        else
        {
            IsRewardInProgress = false;
        }
    }

    void ShipCargoFinishDiscardExceedItems()
    {
        StartCoroutine(_ChangeToBattleModeAfterFinishDiscardExceedItems());
    }

    /// <summary>
    /// Polls every 0.2 s until Battle mode is back and waits 0.5 s more. Above progress 2 it then
    /// offers to install the first rewarded module still in cargo, found by reference; otherwise
    /// the flow ends.
    /// </summary>
    IEnumerator _ChangeToBattleModeAfterFinishDiscardExceedItems()
    {
        while (mMode != SceneMode.Battle)
        {
            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.5f);

        if (Game.Current.CurrentPlayerProfile.OverallProgress > 2)
        {
            ModuleItem moduleItem = null;
            for (int i = 0; i < mRewardModuleItems.Count; i++)
            {
                moduleItem = mRewardModuleItems[i];
                bool cargoExisted = false;
                for (int j = 0; j < Team.Ship.Cargo.GetNumberOfTotalItems(); j++)
                {
                    if (moduleItem == Team.Ship.Cargo.GetItemAt(j))
                    {
                        cargoExisted = true;
                        break;
                    }
                }

                if (cargoExisted)
                {
                    break;
                }
                else
                {
                    moduleItem = null;
                }
            }

            if (moduleItem != null)
            {
                IsRewardInProgress = true;
                AskForInstalledModuleTakenFromReward(moduleItem);
            }
            else
            {
                IsRewardInProgress = false;
            }
        }
        else
        {
            IsRewardInProgress = false;
        }
    }

    ModuleItem mModuleItemAskedForInstalled;
    /// <summary>
    /// Asks only when the ship has a room of the module's type or an empty space that substitutes
    /// for it; otherwise the reward flow ends. The item is kept in mModuleItemAskedForInstalled for
    /// the confirm callback, which clears it.
    /// </summary>
    void AskForInstalledModuleTakenFromReward(ModuleItem moduleItem)
    {
        if (moduleItem == null)
        {
            return;
        }

        mModuleItemAskedForInstalled = moduleItem;

        string moduleName = mModuleItemAskedForInstalled.Name;

        bool showUI = false;
        if (Game.Current.Team.Ship.FindRooms(mModuleItemAskedForInstalled.GetModuleType()).Count != 0)
        {
            showUI = true;
        }

        foreach (Room room in Game.Current.Team.Ship.FindRooms(Room.TYPE_EMPTY_SPACE)) 
        {
            EmptySpaceModule emptySpaceModule = room.Module as EmptySpaceModule;
            if (emptySpaceModule.SubtitueRoomType == mModuleItemAskedForInstalled.GetModuleType()) 
            {
                showUI = true;
            }
        }

        if (showUI)
        {
            ConfirmDialogUI.Instance.Show(
                string.Format("You got a new module [00FFFF]{0}[-]!\nDo you want to install it now?", moduleName),
                ConfirmDialogUI.ConfirmTemplate.Regular,
                OnConfirmGoToModuleInstallAfterGetRewardAsModuleItem,
                ConfirmDialogUI.ButtonOptions.YesNo);
        }
        else
        {
            IsRewardInProgress = false;
        }
    }

    /// <summary>
    /// Yes opens the module install page focused on the item and continues in
    /// OnFinishInstallRewardedModule. No ends the reward flow.
    /// </summary>
    void OnConfirmGoToModuleInstallAfterGetRewardAsModuleItem(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if (result.Answer)
        {
            IsRewardInProgress = true;

            ModuleInstallUIPage.ModuleInstallUIPageArgument arg = new ModuleInstallUIPage.ModuleInstallUIPageArgument();
            arg.FocusedModuleItem = mModuleItemAskedForInstalled;
            arg.IsImmediatelySwitchToModuleViewWhenOpen = true;
            arg.Ship = Team.Ship;
            arg.OnFinishInstallRewardedModule = OnFinishInstallRewardedModule;
            mBeginUIPage = UIPage.MenuPageType.ModuleInstall;
            mBeginUIPageArg = arg;

            ChangeSceneMode(SceneMode.Menu);
        }
        else
        {
            IsRewardInProgress = false;
        }

        mModuleItemAskedForInstalled = null;
    }

    void OnFinishInstallRewardedModule()
    {
        StartCoroutine(__OnFinishInstallRewardedModule());
    }

    /// <summary>
    /// Waits for Battle mode and 0.5 s more before clearing IsRewardInProgress, so code polling it
    /// goes on only after the menu is gone.
    /// </summary>
    IEnumerator __OnFinishInstallRewardedModule()
    {
        while (mMode != SceneMode.Battle)
        {
            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.5f);

        IsRewardInProgress = false;
    }

    public void ClearCrewDataToBeAdded()
    {
        mCrewDataToBeAdded.Clear();
    }

    /// <summary>
    /// The same crew data is staged only once.
    /// </summary>
    public void AddNewCrewDataToBeAdded(CrewData data)
    {
        if (mCrewDataToBeAdded.Contains(data))
        {
            return;
        }

        mCrewDataToBeAdded.Add(data);
    }

    /// <summary>
    /// Creates a crew for each staged data, gives it a random name and a new-crew badge, and clears
    /// the staging list. If the team then fits the ship's crew slots, a welcome message lists the
    /// names. Otherwise the crew page opens to dismiss the extras, and FinishDismissExceedingCrews
    /// ends the flow.
    /// </summary>
    public void CommitAddingCrew()
    {
        IsAddingCrewInProgress = true;

        int totalCrewCountFromThisMission = Team.CrewsOnBoard.Count;
        string strCrewList = string.Empty;

        for (int i = 0; i < mCrewDataToBeAdded.Count; i++)
        {
            CrewData data = mCrewDataToBeAdded[i];


            Crew newCrew = Game.Current.CreateAndAddCrewFromCrewData(data, Team);
            // Adding stops at the first crew that cannot be created.
            if (newCrew == null)
            {
                break;
            }

            newCrew.CrewName = BellaRo.Crew.GetRandomCrewName(newCrew.characterType);
            // Names are joined with commas and the first has none. Example: three crews give "A,
            // B, C".
            strCrewList += string.Format(i == 0 ? "{0}" : ", {0}", newCrew.CrewName);

            PlayerPrefsWrapper.AddNewCrewBadge(newCrew.CrewName);


            totalCrewCountFromThisMission++;
            // Example: starting with 6 crews on board, at most 2 are added before the count
            // reaches 8.
            if (totalCrewCountFromThisMission >= 8)
            {
                break;
            }
        }

        mCrewDataToBeAdded.Clear();

        if (Team.CrewsOnBoard.Count <= Team.Ship.CrewSlot)
        {
            SystemAudio.Instance.EventNewCrew();
            TutorialUI.Current.ShowMessage(string.Format("Welcome aboard! [00ff00]{0}[-]", strCrewList), 1, false, TutorialUI.NORMAL_MESSAGE_SIZE);
            IsAddingCrewInProgress = false;
        }
        else
        {
            CrewManagementUIPage.CrewManagementUIPageArgument arg = new CrewManagementUIPage.CrewManagementUIPageArgument();
            arg.OpeningPurpose = CrewManagementUIPage.Purpose.ForDismiss;
            arg.Ship = Team.Ship;
            arg.FinishDismissExceedingCrewCallback = FinishDismissExceedingCrews;
            mBeginUIPage = UIPage.MenuPageType.CrewManagement;
            mBeginUIPageArg = arg;

            ChangeSceneMode(SceneMode.Menu);
        }
    }

    public void FinishDismissExceedingCrews()
    {
        IsAddingCrewInProgress = false;
    }

    /// <summary>
    /// Shows a completion message only outside a battle and in Battle mode. Normal jobs and hull or
    /// missile restores get different texts.
    /// </summary>
    public void NotifyMaintainanceComplete(bool isNormalJob)
    {
        if (mIsInBattle)
        {
            return;
        }

        if (mMode != SceneMode.Battle)
        {
            return;
        }

        if (isNormalJob)
        {
            TutorialUI.Current.ShowMessage("Maintenance completed", 3, false, TutorialUI.NORMAL_MESSAGE_SIZE);
        }
        else
        {
            TutorialUI.Current.ShowMessage("[ [00FFFF]Hull[-] / [00FFFF]Missile[-] restored ]", 3, false, TutorialUI.NORMAL_MESSAGE_SIZE);
        }
    }

    /// <summary>
    /// Plays the space theme, or just fades out once when silentAfterBattle was set.
    /// </summary>
    public void BackToSpaceTheme()
    {
        if (silentAfterBattle)
        {
            silentAfterBattle = false;
            BellaRoMusicPlayer.Instance.FadeOut();
        }
        else
        {
            BellaRoMusicPlayer.Instance.PlaySpaceTheme();
        }
    }

    /// <summary>
    /// Refuses to start while an earlier revive is still running.
    /// </summary>
    public void BeginReviveUnConciousCrewFromBattle(bool applyCrewPenalty)
    {
        if (IsReviveCrewInProgress)
        {
            Debug.LogWarning("BeginReviveUnConciousCrew is called while the existing one is still in progress");
            return;
        }

        StartCoroutine(__BeginReviveUnConciousCrewFromBattle(applyCrewPenalty));
    }

    /// <summary>
    /// Revives every unconscious crew. From progress 5.25 with applyCrewPenalty, they first lose
    /// skill experience, and the player must dismiss a warning naming them before this finishes.
    /// Below 5.25 they come back with no penalty or message. The names and count are read before
    /// the revival so the message can list them.
    /// </summary>
    IEnumerator __BeginReviveUnConciousCrewFromBattle(bool applyCrewPenalty)
    {
        IsReviveCrewInProgress = true;
        bool isWaitingForUser = false;
        int numberOfUnconciousCrews = Team.GetNumberOfUnConciousCrews();
        string unConciousCrewNames = Team.GetUnConciousCrewsNameString();
        if (numberOfUnconciousCrews > 0)
        {
            if (Game.Current.CurrentPlayerProfile.OverallProgress >= 5.25f)
            {
                List<Crew> crews = Team.GetAllUnConciousCrews();
                if (applyCrewPenalty && crews != null)
                {
                    foreach (Crew crew in crews)
                    {
                        crew.ApplyPenaltySkillExpWhenDie();
                    }
                }

                Team.ReviveAllUnconciousCrews();

                isWaitingForUser = true;
                if (applyCrewPenalty)
                {
                    string message = string.Format("Your crew, [00ffff]{0}[-], was severely injured in the previous battle, and has lost some of their skill experience.", unConciousCrewNames);
                    Debug.LogFormat("Unconcious crews: {0}", unConciousCrewNames);
                    ConfirmDialogUI.Instance.Show(message, ConfirmDialogUI.ConfirmTemplate.Warning, (ConfirmDialogUI.ConfirmDialogResult r) =>
                    {
                        isWaitingForUser = false;
                    }, ConfirmDialogUI.ButtonOptions.Ok);

                    while (isWaitingForUser)
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                Team.ReviveAllUnconciousCrews();
            }
        }
        IsReviveCrewInProgress = false;
    }

    public void ShowDraggingCrosshair()
    {
        if (DraggingCrosshair != null && !DraggingCrosshair.activeSelf)
        {
            DraggingCrosshair.SetActive(true);
        }
    }

    public void HideDraggingCrosshair()
    {
        if (DraggingCrosshair != null && DraggingCrosshair.activeSelf)
        {
            DraggingCrosshair.SetActive(false);
        }
    }

    /// <summary>
    /// Marks the fight as an arena battle and records the hull damage and missiles it began with.
    /// </summary>
    public void EnterArenaBattle()
    {
        mIsInArenaBattle = true;
        mPlayerHullDamageBeforeArena = Team.Ship.HealthDamages;
        mPlayerMissileLeftBeforeArena = Team.Missiles;
    }
        
    public bool IsAutoFireOn()
    {
        return BattleUI.Current.IsAutoFireOn;
    }

    /// <summary>
    /// When the app is paused in Battle mode, while not warping and not in a reward flow, the menu
    /// button is clicked and time is frozen. On resume the time scale is always set back to 1.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        Debug.LogFormat("[Battle] OnApplicationPause... pauseState: {0}", pauseStatus.ToString());

        if (pauseStatus)
        {
            if (mMode == SceneMode.Battle && !mIsPlayerStillInWarping && !IsRewardInProgress)
            {
                if (BattleUI.Current.MenuButton().IsEnable())
                {
                    BattleUI.Current.MenuButton().GetNGUIButtonEvent().SimulateClickEvent(false);
                }

                Debug.LogFormat("[Battle] changed scene mode to Menu: MissionManager isPlaying: {0}", MissionManager.Current.IsPlaying);
                Time.timeScale = 0.0f;
                Debug.LogFormat("[Battle] Time.timeScale: {0}", Time.timeScale);
            }
        }
        else
        {
            Time.timeScale = 1.0f;
        }
    }
}
