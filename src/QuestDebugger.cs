/*
 * Runs a step-through debugger as a single instance kept across scene loads. BeginDebug loads
 * player data and starts a coroutine that opens the play scene, puts MissionManager into debug
 * mode and begins the quest from its bootstrap mission. Each Update applies any requested playing
 * state, compares MissionManager's mission and scene with the copies held here, rebuilds the
 * cached scene chain and switches to Step when a breakpoint scene is reached. Mission code asks
 * ShouldWaitForStepToScene before moving on, and TriggerNextStep lets it pass. StartOver is
 * deferred to LateUpdate, which tears the play scene down and loads the main scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

using BellaRo;

public class QuestDebugger : MonoBehaviour
{
    public enum PlayingState
    {
        Play,
        Step,
    }

    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys itself there and leaves this
    /// unchanged.
    /// </summary>
    static QuestDebugger mInstance = null;
    Mission mCurrentMission;
    MissionScene mCurrentMissionScene;
    /// <summary>
    /// Scenes reached from a root scene by following Next until null, in order; breakpoints can
    /// only be set or unset on scenes in this list.
    /// </summary>
    List<MissionScene> mCachedCurrentMissionScenes;
    /// <summary>
    /// Array copy of the same chain, rebuilt each time the list is.
    /// </summary>
    MissionScene[] mCachedCurrentMissionScenesAsArray;
    List<QuestDebuggerBreakpoint> mBreakpoints;
    PlayingState mPlayingState;
    /// <summary>
    /// A requested state that Update copies into mPlayingState on its next run; it starts as Play,
    /// the enum default, so no change fires at first.
    /// </summary>
    PlayingState mPlayingStateToBeChanged;
    /// <summary>
    /// While set, ShouldWaitForStepToScene returns false even at a breakpoint; SetPlayingState
    /// clears it, and MissionManagerTriggerAlreadyStepToNewScene clears it only in Step mode.
    /// </summary>
    bool mDoNextStepThisFrame = false;
    /// <summary>
    /// When true, Update switches to Step if the scene after the current one is the
    /// random-then-start-mission command.
    /// </summary>
    public bool IsAlwaysPauseBeforeExecuteRandomThenStartMissionCommand;
    bool mHasBeenStarted = false;
    /// <summary>
    /// Set by StartOver and consumed in LateUpdate.
    /// </summary>
    bool mIsStartOverThisFrame = false;


    // ------------------------------------------------------------------------------
    // public methods & properties 

    public static QuestDebugger Instance { get { return mInstance; } }
    
    public string QuestName { get; private set; }

    /// <summary>
    /// Returns "-" until a mission is known.
    /// </summary>
    public string CurrentMissionName { get { return (mCurrentMission == null) ? "-" : mCurrentMission.Name; } }

    public MissionScene CurrentMissionScene { get { return mCurrentMissionScene; } }

    public string PlayerTeamName { get; private set; }

    public PlayingState CurrentPlayingState { get { return mPlayingState; } }

    public MissionScene[] CachedCurrentMissionScenesAsArray { get { return mCachedCurrentMissionScenesAsArray; } }

    public bool HasBeenStarted { get { return mHasBeenStarted; } }


    // ------------------------------------------------------------------------------
    // event

    [HideInInspector]
    public event System.Action<MissionScene> OnCurrentMissionSceneChanged;

    [HideInInspector]
    public event System.Action OnPlayingStateChanged;
    

    void Awake()
    {
        // Runs before the duplicate check, so the kept instance survives the loads of the play and
        // main scenes; a duplicate is destroyed just after.
        DontDestroyOnLoad(gameObject);

        // initialize singleton pattern
        if (mInstance != null)
        {
            Debug.LogWarning("Duplicate QuestDebugger object. Destroy self.");
            Destroy(gameObject);
            return;
        }
        mInstance = this;
        mCurrentMission = null;
        mCurrentMissionScene = null;
        mCachedCurrentMissionScenes = new List<MissionScene>(16);
        mBreakpoints = new List<QuestDebuggerBreakpoint>(16);
        mPlayingState = QuestDebugger.PlayingState.Play;
        mHasBeenStarted = false;
        mIsStartOverThisFrame = false;
    }

    public void BeginDebug(string questName, string playerTeamName)
    {
        // Player data is loaded at once; scene loading and waiting need frames, so they run in the
        // coroutine.
        Game.Current.LoadLastPlayedRemoteUser();
        Game.Current.LoadData();
        this.QuestName = questName;
        this.PlayerTeamName = playerTeamName;
        StartCoroutine(__BeginDebug__());
    }

    IEnumerator __BeginDebug__()
    {
        yield return null;
        
        Log("Begin debug: {0}", this.QuestName);
        
        UnityEngine.SceneManagement.SceneManager.LoadScene("QuestDebuggerPlayScene");
        // Waits a fixed five seconds instead of checking load progress; everything after assumes
        // the play scene and MissionManager exist by then.
        yield return new WaitForSeconds(5.0f);
        
        Log("Play scene is ready in debug mode");

        Game.Current.IsAllowSaveData = false;

        MissionManager.Current.EnterDebugMode();

        Quest quest = Quest.CreateFromDatabase(QuestName);
        // On failure mHasBeenStarted stays false and the play scene stays loaded with no quest
        // running.
        if ( quest == null)
        {
            Debug.LogError("Cannot load quest: " + QuestName);
            mHasBeenStarted = false;
            yield break;
        }

        Mission bootstrapMission = quest.GetBootStrapMission();
        mCurrentMission = bootstrapMission;
        // The chain is cached from the bootstrap mission's opening scene before BeginQuest, so
        // breakpoints can be set on it before play reaches them.
        this.MakeCachedCurrentMissionScenes(mCurrentMission.OpeningScene);

        MissionManager.Current.BeginQuest(quest);

        mHasBeenStarted = true;
    }

    /// <summary>
    /// Drops all breakpoints and rebuilds the chain from MissionManager's current scene, not the
    /// opening scene, so earlier scenes leave the cache; a null scene empties it.
    /// </summary>
    public void ManageMissionEventOccur()
    {
        mBreakpoints.Clear();
        MissionScene currentScene = MissionManager.Current.Scene;
        this.MakeCachedCurrentMissionScenes(currentScene);
    }

    /// <summary>
    /// Calling this several times in one frame still starts over once, since it only sets a flag.
    /// </summary>
    public void StartOver()
    {
        // set flag for starting over in LateUpdate()
        mIsStartOverThisFrame = true;
    }

    /// <summary>
    /// Passing null empties both the cached list and array; listeners then get a null scene before
    /// mHasBeenStarted is cleared and the main scene loads.
    /// </summary>
    void ClearEverythingForStartingOver()
    {
        Log("Clear data, and start over at the main scene");
        ClearAllObjectInPlayScene();
        mBreakpoints.Clear();
        this.MakeCachedCurrentMissionScenes(null);

        var handler = this.OnCurrentMissionSceneChanged;
        if(handler != null)
        {
            handler(null);
        }

        mHasBeenStarted = false;
        UnityEngine.SceneManagement.SceneManager.LoadScene("QuestDebuggerMainScene");
    }

    void ClearAllObjectInPlayScene()
    {
        // FindObjectsOfType returns only active objects, children included, so inactive objects
        // are not destroyed here; this debugger's own object is skipped so it survives.
        var roots = GameObject.FindObjectsOfType<GameObject>();
        for(int j = 0; j < roots.Length; j++)
        {
            if( roots[j] != gameObject)
            {
                Destroy( roots[j]);
            }
        }

        // The dialog is destroyed separately, which also covers it when its object was inactive
        // and so missed above.
        if(ConfirmDialogUI.Instance != null)
        {
            GameObject.Destroy(ConfirmDialogUI.Instance.gameObject);
        }

        // Destroy only takes effect at the end of the frame, so MissionManager.Current can still
        // be reset here even if its object was just marked.
        BellaRo.MissionManager.Current.Reset();

    }

    // ------------------------------------------------------------------------------
    // methods related to scene

    void MakeCachedCurrentMissionScenes(BellaRo.MissionScene root)
    {
        mCachedCurrentMissionScenes.Clear();
        // Follows Next links from root; e.g. opening scene A with A.Next = B and B.Next = null
        // caches [A, B].
        for(var m = root; m != null; m = m.Next)
        {
            mCachedCurrentMissionScenes.Add(m);
        }
        mCachedCurrentMissionScenesAsArray = mCachedCurrentMissionScenes.ToArray();
    }

    public bool IsCurrentMissionScene(MissionScene scene)
    {
        return (scene == mCurrentMissionScene);
    }

    /// <summary>
    /// A pending step always lets the mission pass; otherwise it waits at a breakpoint scene or
    /// whenever the state is Step, so in Play mode with no breakpoint it returns false.
    /// </summary>
    public bool ShouldWaitForStepToScene(MissionScene scene)
    {
        if (mDoNextStepThisFrame)
        {
            return false;
        }
        if (this.HasSetBreakpointAt(scene))
        {
            return true;
        }
        if (mPlayingState == PlayingState.Step)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares scenes by reference against each breakpoint in turn.
    /// </summary>
    public bool HasSetBreakpointAt(BellaRo.MissionScene scene)
    {
        for(int j = 0; j < mBreakpoints.Count; j++)
        {
            if(mBreakpoints[j].Scene == scene)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when a new breakpoint is added; a duplicate returns false with no log, and
    /// a scene outside the cached chain returns false with a log.
    /// </summary>
    public bool SetBreakpointAt(BellaRo.MissionScene scene)
    {
        if (this.HasSetBreakpointAt(scene) == false)
        {
            if( mCachedCurrentMissionScenes.Contains(scene))
            {
                // add 
                QuestDebuggerBreakpoint breakpoint = QuestDebuggerBreakpoint.Create(scene);
                mBreakpoints.Add(breakpoint);

                Log("Set breakpoint at scene {0}.", scene.ToString());

                return true;
            }
            else
            {
                Log("Cannot set breakpoint, because this scene is not in current mission.");
            }
        }
        
        return false;
    }

    /// <summary>
    /// On success removes the breakpoint for scene; there is at most one, because SetBreakpointAt
    /// is the only place breakpoints are added and it rejects duplicates.
    /// </summary>
    public bool UnsetBreakpointAt(MissionScene scene)
    {
        if (this.HasSetBreakpointAt(scene) == false)
        {
            Log("Cannot unset breakpoint, because there is no breakpoint set to this mission scene.");
            return false;
        }

        if (mCachedCurrentMissionScenes.Contains(scene) == false)
        {
            Log("Cannot unset breakpoint, because this scene is not in current mission.");
            return false;
        }

        QuestDebuggerBreakpoint found = null;
        for(int j = 0; j < mBreakpoints.Count; j++)
        {
            if(mBreakpoints[j].Scene == scene)
            {
                found = mBreakpoints[j];
                break;
            }
        }
        mBreakpoints.Remove(found);
        
        Log("Unset breakpoint at scene {0}.", scene.ToString());
        
        return true;
    }

    // ------------------------------------------------------------------------------
    // methods related to playing state
    public void SetPlayingState(PlayingState state)
    {
        // Only records the request; Update applies it and fires OnPlayingStateChanged on its next
        // run.
        mPlayingStateToBeChanged = state;
        // Any pending step is cancelled, so changing state never lets a scene through by itself.
        mDoNextStepThisFrame = false;
    }

    void Update()
    {
        // The event fires only when the state actually changes.
        if (mPlayingState != mPlayingStateToBeChanged)
        {
            mPlayingState = mPlayingStateToBeChanged;
            if (this.OnPlayingStateChanged != null)
            {
                this.OnPlayingStateChanged();
            }
        }

        // Nothing is tracked while MissionManager has no mission.
        if (MissionManager.Current.Mission != null)
        {
            bool clearBreakpoint = false;

            // check if MissionManager's current information is different from last frame
            if (mCurrentMission != MissionManager.Current.Mission)
            {
                Log("Mission has been changed. Update information ...");
                mCurrentMission = MissionManager.Current.Mission;
                this.MakeCachedCurrentMissionScenes(mCurrentMission.OpeningScene);
                clearBreakpoint = true;
            }

            if (MissionManager.Current.Scene != null)
            {
                // A current scene outside the cached chain, e.g. after the cache was rebuilt from
                // a later scene or emptied, rebuilds it from the opening scene; clearing
                // mCurrentMissionScene forces the change block below to run.
                if (mCachedCurrentMissionScenes.Contains(MissionManager.Current.Scene) == false)
                {
                    this.MakeCachedCurrentMissionScenes(mCurrentMission.OpeningScene);
                    mCurrentMissionScene = null;
                    clearBreakpoint = true;
                }
            }

            // Runs once per scene change, so the Step switch and the event below are not repeated
            // every frame.
            if (mCurrentMissionScene != MissionManager.Current.Scene)
            {
                mCurrentMissionScene = MissionManager.Current.Scene;

                if (mCurrentMissionScene != null)
                {
                    // check if need to change playing state to step 
                    if (this.HasSetBreakpointAt(mCurrentMissionScene))
                    {
                        // Goes through SetPlayingState, so the switch to Step takes effect on the
                        // next Update and cancels any pending step.
                        this.SetPlayingState(PlayingState.Step);
                    }

                    if (IsAlwaysPauseBeforeExecuteRandomThenStartMissionCommand)
                    {
                        // Looks one scene ahead so the debugger stops before that command scene is
                        // entered.
                        var nextScene = mCurrentMissionScene.Next;
                        if (nextScene != null)
                        {
                            // A command scene is cast to CommandScene here; the command number is
                            // checked against COMMAND_RANDOM_THEN_START_MISSION.
                            if (nextScene.SceneType == GameConstant.SceneType.CommandScene)
                            {
                                int command = (nextScene as BellaRo.CommandScene).Command;
                                if(command == BellaRo.CommandScene.COMMAND_RANDOM_THEN_START_MISSION)
                                {
                                    Debug.Log("Detect Next scene is COMMAND_RANDOM_THEN_START_MISSION");
                                    this.SetPlayingState(PlayingState.Step);
                                }
                            }
                        }
                    }
                }

                if (this.OnCurrentMissionSceneChanged != null)
                {
                    this.OnCurrentMissionSceneChanged((mCurrentMissionScene));
                }
            }

            // The breakpoint check above ran against the old list, which is only cleared here at
            // the end of the frame's tracking.
            if (clearBreakpoint)
            {
                mBreakpoints.Clear();
            }
        }
    }

    public void TriggerNextStep()
    {
        // Stays set until SetPlayingState or, in Step mode,
        // MissionManagerTriggerAlreadyStepToNewScene clears it.
        mDoNextStepThisFrame = true;
    }

    /// <summary>
    /// In Step mode this consumes the pending step, so the next scene waits again; in Play mode the
    /// flag stays set.
    /// </summary>
    public void MissionManagerTriggerAlreadyStepToNewScene()
    {
        if(mPlayingState == PlayingState.Step)
        {
            mDoNextStepThisFrame = false;
        }
    }

    void LateUpdate()
    {
        // Cleanup runs after this frame's Update calls; the flag is reset afterwards so it runs
        // once.
        if( mIsStartOverThisFrame)
        {
            this.ClearEverythingForStartingOver();
            mIsStartOverThisFrame = false;
            return;  // not continue to run other update code
        }
    }




    // static methods
    public static void Log(string format, params object[] args)
    {
        string msg = string.Empty;
        try 
        {
            // Any exception from string.Format, e.g. "{1}" with only one argument, is replaced by
            // a message holding the raw format string.
            msg = string.Format(format, args);
        }
        catch(System.Exception)
        {
            msg = "Cannot resolve format: " + format;
        }
        Debug.Log(msg);
    }
}
