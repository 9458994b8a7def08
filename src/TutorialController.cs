/*
 * Runs scripted tutorials as coroutines that are picked by name. Begin only records a name and
 * sets a flag; the next Update passes that name to StartCoroutine and clears it. Each tutorial is
 * a chain of helper coroutines. These show a message through TutorialUI, attach one of three hint
 * pointers spawned in Awake, and wait until a pointer callback or HideHintPointer clears
 * mIsWaitingForHintPointerFinish. Along the way the tutorials save and restore InputWrapper masks,
 * lock scene changes, pause the game and switch camera focus. Each finishes by setting
 * IsTutorialFinish, which the debug trigger checks before it begins another.
 */
using UnityEngine;
using BellaRo;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake publishes the instance in the static Current and spawns the pointers. Outside code reaches
/// the tutorials only through Begin and the public helpers, and reads IsTutorialFinish to know when
/// a run has ended.
/// </summary>
public class TutorialController : MonoBehaviour 
{
    /// <summary>
    /// Assigned in Awake. If several instances exist, the one whose Awake ran last is the one
    /// stored here.
    /// </summary>
    public static TutorialController Current;
    /// <summary>
    /// Awake instantiates this prefab three times and reads a HintPointerController from each copy,
    /// so the prefab must carry that component.
    /// </summary>
    public GameObject HintPointerPrefab;

    /// <summary>
    /// The main pointer. Nearly every ShowHintPointer helper attaches it, and its click callback
    /// FinishClickOnHintPointer ends their waits and detaches it.
    /// </summary>
    HintPointerController mHintPointer;
    /// <summary>
    /// A secondary pointer used with PointAt or swipe hints and no wait of its own. Examples are
    /// the first damaged weapon room, the autofire button, the evasion label and the crew and cargo
    /// drag demos. Tutorials detach it by hand.
    /// </summary>
    HintPointerController mHintPointer01;
    /// <summary>
    /// The third pointer. It pairs with mHintPointer01 when two targets are shown at once, such as
    /// two damaged weapon rooms or the bridge and the engine.
    /// </summary>
    HintPointerController mHintPointer02;

    /// <summary>
    /// One wait flag shared by all pointer helpers. Each helper sets it before its loop, and
    /// FinishClickOnHintPointer, FinishClickOnHintPointer02 or HideHintPointer clear it. Because it
    /// is shared, any of these clears ends every wait that is looping at that moment, not just the
    /// one for the clicked pointer.
    /// </summary>
    bool mIsWaitingForHintPointerFinish = true;

    /// <summary>
    /// The coroutine name queued by Begin. Update hands it to StartCoroutine(string), so it must
    /// match a method name exactly, for example "FirstTutorial".
    /// </summary>
    string mTutorialBeginThisFrame;
    /// <summary>
    /// Set by Begin and cleared by Update on the next frame. The start is deferred so it happens in
    /// Update rather than inside whatever called Begin.
    /// </summary>
    bool mIsBegineTutorialThisFrame;
    /// <summary>
    /// Backing field for IsTutorialFinish. A value of true means no tutorial is running.
    /// </summary>
    bool mIsTutorialFinish;

    public bool DebugAddGold;
    /// <summary>
    /// Inspector switch. When it is set, Update begins DebugRunTutorialName once and then clears
    /// it.
    /// </summary>
    public bool DebugRunTutorial;
    public string DebugRunTutorialName;

    /// <summary>
    /// Guards __PUEB_ExecuteAfterMaintenanceDone against a second start. The coroutine sets it
    /// itself on its first step and clears it at its end, and the stop method also clears it.
    /// </summary>
    bool mIsCoroutine__PUEB_ExecuteAfterMaintenanceDone_Running;

    /// <summary>
    /// Begin sets this to false. Each tutorial sets it back to true at its end or on an early exit.
    /// The setter is public, so outside code can also mark a run as finished.
    /// </summary>
    public bool IsTutorialFinish
    {
        get { return mIsTutorialFinish; }
        set { mIsTutorialFinish = value; }
    }

    /// <summary>
    /// All three pointers must exist before any tutorial runs, because every helper dereferences
    /// them without null checks.
    /// </summary>
    void Awake() 
    {
        Current = this;
        // Spawn
        GameObject go = GameObject.Instantiate(HintPointerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        // Each pointer is spawned at the origin and kept inactive until a helper attaches or
        // points it somewhere.
        mHintPointer = go.GetComponent<HintPointerController>();
        go.SetActive(false);

        // Spawn
        go = GameObject.Instantiate(HintPointerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        mHintPointer01 = go.GetComponent<HintPointerController>();
        mHintPointer01.gameObject.SetActive(false);

        // Spawn
        go = GameObject.Instantiate(HintPointerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        mHintPointer02 = go.GetComponent<HintPointerController>();
        mHintPointer02.gameObject.SetActive(false);

        // Starting in the finished state lets the debug trigger or an outside check begin a
        // tutorial right away.
        IsTutorialFinish = true;
    }
    
    System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(3);
    }

    /// <summary>
    /// Handles the deferred start queued by Begin and the inspector debug trigger.
    /// </summary>
    void Update() 
    {
        // Begin can be called at any time during a frame; the coroutine actually starts here on
        // the following Update.
        if(mIsBegineTutorialThisFrame)
        {
            // A null name means Begin was called with null. The run is then marked finished
            // straight away.
            if(mTutorialBeginThisFrame != null)
            {
                // StartCoroutine(string) looks up the method by name on this component. A name
                // with no matching method starts nothing, so IsTutorialFinish stays false because
                // no coroutine will set it.
                StartCoroutine(mTutorialBeginThisFrame);
                mTutorialBeginThisFrame = null;
            }
            else
            {
                // Starting an empty tutorial finishes the tutorial
                IsTutorialFinish = true;
            }
            // Because these tutorial run in coroutine function
            // Canot set begin to false after call them
            mIsBegineTutorialThisFrame = false;
        }
        
        // The debug trigger refuses to start while IsTutorialFinish is false, and logs an error
        // instead.
        if(DebugRunTutorial)
        {
            if(IsTutorialFinish)
                Begin(DebugRunTutorialName);
            else
                Debug.LogError("Cannot begin tutorial while another tutorial is running");
            // Cleared in both branches, so one press of the switch makes exactly one attempt.
            DebugRunTutorial = false;    
        }
    }

    /// <summary>
    /// Does not check IsTutorialFinish; callers that must not overlap tutorials have to check it
    /// first. If Begin is called twice in one frame, only the second name is started, because the
    /// field is simply overwritten.
    /// </summary>
    public void Begin(string tutorial)
    {
        mIsBegineTutorialThisFrame = true;
        mTutorialBeginThisFrame = tutorial;
        IsTutorialFinish = false;
    }
    #region helper function

    /// <summary>
    /// Shows a message and, when waitForTouch is set, blocks until a tap. For example,
    /// ShowHintMessage(msg, -1) takes the defaults waitForTouch true and offset 0.1875, calls
    /// ShowMessage(msg, -1, true, 0.1875) and waits for a tap. ShowHintMessage(msg, 5, 0.1875f,
    /// false) calls ShowMessage with false and returns at once, so callers add their own
    /// WaitForSeconds after it.
    /// </summary>
    public System.Collections.IEnumerator ShowHintMessage(string message, float timeout, float yOffsetRatio = 0.1875f, bool waitForTouch = true) 
    {
        // The third ShowMessage argument is true only when waiting for touch with a negative
        // timeout; every other combination passes false.
        if(waitForTouch && timeout < 0)
            TutorialUI.Current.ShowMessage(message, timeout, true, yOffsetRatio);
        else
            TutorialUI.Current.ShowMessage(message, timeout, false, yOffsetRatio);
        
        if(waitForTouch)
        {
            // The current mask is captured before input is narrowed, so the caller's input state
            // can be put back after the tap.
            byte savedInputLayer = InputWrapper.InputMask;
            
            // Calls SetDisable with the full byte value 255 and then enables 16 alone; the tap
            // loop below listens on that same 16.
            InputWrapper.SetDisable(255);
            InputWrapper.SetEnable(16);
            
            // GetMouseButtonDown reports a press only on its own frame, so this short wait keeps a
            // press made in the frame that opened the message from satisfying the loop.
            yield return new WaitForSeconds(0.05f);
            
            // Polls once per frame for button 0 on input layer 16. The message stays up for as
            // long as the player does not tap.
            while (!InputWrapper.GetMouseButtonDown(0, 16))
                yield return null;
    
            // One more frame passes before the sound and the mask restore, so the tap frame is
            // over before other layers receive input again.
            yield return null;
            SystemAudio.Instance.UIOk();
            
            // Restores the mask captured on entry. When waitForTouch is false none of this runs,
            // and the input state is left as the caller set it.
            InputWrapper.SetEnable(savedInputLayer);
        }
    }

    /// <summary>
    /// Like ShowHintMessage but with a countdown shown by TutorialUI. The third
    /// ShowMessageWithTimer argument is always false. UseWeaponTutorial calls it with timeout
    /// -0.25, offset 0.25 and startingTime set to the weapon's remaining cooldown. When
    /// waitForTouch is false, it returns right after showing the message.
    /// </summary>
    public System.Collections.IEnumerator ShowHintMessageWithTimer(string message, string doneMessage, float timeout, float yOffsetRatio = 0.1875f, bool waitForTouch = true, float startingTime = 0)
    {
        TutorialUI.Current.ShowMessageWithTimer(message, doneMessage, timeout, false, yOffsetRatio, startingTime);

        if(waitForTouch)
        {
            byte savedInputLayer = InputWrapper.InputMask;
            
            InputWrapper.SetDisable(255);
            InputWrapper.SetEnable(16);

            // The countdown wait comes first. A tap made while TaskStillCountingDown is true is
            // never seen, because GetMouseButtonDown is only polled afterwards.
            while(TutorialUI.Current.TaskStillCountingDown)
                yield return null;

            while (!InputWrapper.GetMouseButtonDown(0, 16))
                yield return null;
    
            yield return null;
            SystemAudio.Instance.UIOk();
            
            InputWrapper.SetEnable(savedInputLayer);
        }
    }

    /// <summary>
    /// Hides the message shown by either ShowHintMessage variant. Those helpers never hide their
    /// own message.
    /// </summary>
    public void HideHintMessage()
    {
        TutorialUI.Current.HideMessage();
    }

    /// <summary>
    /// Ends any pointer wait from outside its callback. It detaches only the main pointer; pointers
    /// 01 and 02 stay where they are.
    /// </summary>
    public void HideHintPointer()
    {
        mIsWaitingForHintPointerFinish = false;
        mHintPointer.Detach();
    }

    /// <summary>
    /// The private crew overload, used by the tutorials in this class. It waits until the pointer
    /// callback reports a click.
    /// </summary>
    System.Collections.IEnumerator ShowHintPointerAt(Crew crew, byte pointDirection)
    {
        mHintPointer.AttachTo(crew, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// With _waitForClick false the flag is set to false right away, so the loop never runs and the
    /// pointer stays attached. The caller must detach it later, as UseWeaponTutorial does after the
    /// weapon fires.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAt(Room room, byte pointDirection, bool _waitForClick = true)
    {
        mHintPointer.AttachTo(room, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = _waitForClick;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// With autoDisable the wait ends when the room's module is manned, not when it is clicked, and
    /// the pointer is detached here. Without it, the method waits for the click callback like the
    /// other helpers.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAtRoom(Room room, bool autoDisable, byte pointDirection)
    {
        mHintPointer.AttachTo(room, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        if(autoDisable)
        {
            // A click on the pointer still runs FinishClickOnHintPointer and detaches it, but this
            // loop keeps waiting until IsManned becomes true.
            while(room.Module.IsManned == false)
                yield return null;
            mIsWaitingForHintPointerFinish = false;
            mHintPointer.Detach();
        }
        else
        {
            while (mIsWaitingForHintPointerFinish)
                yield return null;
        }
    }

    /// <summary>
    /// Differs from the _changeButtonInputLayer variant below only in the bool passed to AttachTo:
    /// false here, true there.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAtButton__notReceivePressedEvent(NGUIButtonEvent button, byte pointDirection)
    {
        mHintPointer.AttachTo(button, false, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// Passes true as the bool to AttachTo; the wait is the same as in every other button helper.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAtButton__notReceivePressedEvent_changeButtonInputLayer(NGUIButtonEvent button, byte pointDirection)
    {
        mHintPointer.AttachTo(button, true, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// The plain button overload, without the bool argument. The tutorials use it for menu, page
    /// and dialog buttons.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAt(NGUIButtonEvent button, byte pointDirection)
    {
        mHintPointer.AttachTo(button, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// Same attachment as the plain button overload, plus SetEnable(1) before waiting. Only
    /// CrewLocationTutorial uses it.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAt_notLockInput(NGUIButtonEvent button, byte pointDirection)
    {
        mHintPointer.AttachTo(button, FinishClickOnHintPointer, pointDirection);
        InputWrapper.SetEnable(1);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// Moves the pointer and its direct children to layer 12; deeper descendants keep their layer.
    /// FinishClickOnHintPointer puts them back on layer 0 when the pointer is clicked.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAt(BeaconController beacon, byte pointDirection)
    {
        mHintPointer.AttachTo(beacon, FinishClickOnHintPointer, pointDirection);

        mHintPointer.gameObject.layer = 12;
        for(int i = 0; i < mHintPointer.transform.childCount; i++)
            mHintPointer.transform.GetChild(i).gameObject.layer = 12;

        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Table-cell overload; it waits for the click callback like the button helpers.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAt(JALRATOTableViewCellController cellController, byte pointDirection)
    {
        mHintPointer.AttachTo(cellController, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// PointAt passes no callback, so this wait ends only when another path clears the shared flag,
    /// such as HideHintPointer.
    /// </summary>
    System.Collections.IEnumerator ShowHintPointerAt(UILabel label, byte pointDirection)
    {
        mHintPointer.PointAt(label, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// Like the label overload: no callback is passed, so the wait depends on the shared flag being
    /// cleared elsewhere.
    /// </summary>
    System.Collections.IEnumerator ShowHintPointerAt(UISprite sprite, byte pointDirection)
    {
        mHintPointer.PointAt(sprite, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }
    // =========
    System.Collections.IEnumerator ShowHintPointer02At(UILabel label, byte pointDirection)
    {
        // Uses pointer 02 with PointAt and no callback. As with the label and sprite overloads
        // above, only another path clearing the shared flag ends this wait.
        mHintPointer02.PointAt(label, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }
    
    /// <summary>
    /// Sprite variant for pointer 02, with the same dependence on the shared flag.
    /// </summary>
    System.Collections.IEnumerator ShowHintPointer02At(UISprite sprite, byte pointDirection)
    {
        mHintPointer02.PointAt(sprite, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// Store cells take an extra offset, passed through to AttachToStoreCellItem; ShopTutorial
    /// passes (0, -80, -10).
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAt(StoreTableViewCellController cellController, Vector3 offSet, byte pointDirection)
    {
        mHintPointer.AttachToStoreCellItem(cellController, FinishClickOnHintPointer, offSet, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }
    /// <summary>
    /// Makes exactly the same AttachToStoreCellItem call as the overload above; only the name
    /// differs.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerAt__notReceivePressedEvent(StoreTableViewCellController cellController, Vector3 offSet, byte pointDirection)
    {
        mHintPointer.AttachToStoreCellItem(cellController,  FinishClickOnHintPointer, offSet, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// Uses AttachOn, not AttachTo, with true. The tutorials use it for the navigation Back button.
    /// </summary>
    public System.Collections.IEnumerator ShowHintPointerOn(NGUIButtonEvent button, byte pointDirection)
    {
        mHintPointer.AttachOn(button, true, FinishClickOnHintPointer, pointDirection);
        mIsWaitingForHintPointerFinish = true;
        while (mIsWaitingForHintPointerFinish)
            yield return null;
    }

    /// <summary>
    /// Callback handed to the pointer helpers. It ignores both parameters and always acts on
    /// mHintPointer, even when a different pointer invokes it. Layer is reset only when it is not
    /// already 0, which undoes the beacon overload's change to layer 12.
    /// </summary>
    void FinishClickOnHintPointer(HintPointerController pointer, System.Object attachedObject)
    {
        if(mHintPointer.gameObject.layer != 0)
        {
            mHintPointer.gameObject.layer = 0;
            for(int i = 0; i < mHintPointer.transform.childCount; i++)
                mHintPointer.transform.GetChild(i).gameObject.layer = 0;
        }

        // Clearing the flag ends whichever helper loop is waiting, and then the main pointer is
        // detached.
        mIsWaitingForHintPointerFinish = false;
        mHintPointer.Detach();
    } 

    /// <summary>
    /// Callback for pointer 02. It clears the same shared flag as the main callback but detaches
    /// mHintPointer02 instead.
    /// </summary>
    void FinishClickOnHintPointer02(HintPointerController pointer, System.Object attachedObject)
    {
        mIsWaitingForHintPointerFinish = false;
        mHintPointer02.Detach();
    }
    #endregion helper function

    #region Tutorial

    /// <summary>
    /// Scans from the last crew member to the first, so if two crew share a refer ID, the later one
    /// in the list is returned. It returns null when none match.
    /// </summary>
    public Crew FindCrewByReferID(Team team, byte referID)
    {
        for(int i = team.CrewsOnBoard.Count - 1; i >= 0; i--)
        {
            if(team.CrewsOnBoard[i].TutorialReferID == referID)
                return team.CrewsOnBoard[i];
        }
        return null;
    }

    /// <summary>
    /// Same backward scan over ship modules; it returns the matching module's Room, or null.
    /// </summary>
    public Room FindRoomByReferID(Ship ship, byte referID)
    {
        for(int i = ship.Modules.Count - 1; i >= 0; i--)
        {
            if(ship.Modules[i].TutorialReferID == referID)
                return ship.Modules[i].Room;
        }
        return null;
    }

    /// <summary>
    /// Runs alongside a tutorial and polls its module every frame. Once HealthDamages drops to 0 or
    /// below, it hides the highlight, waits 0.1 s and destroys the highlight object. If the module
    /// is never repaired, the loop keeps running.
    /// </summary>
    System.Collections.IEnumerator _hide_room_hightlight_if_module_become_normal_(Module module, BlockHighlightController bh)
    {
        while(true)
        {
            if(module.HealthDamages <= 0)
            {
                bh.Hide();
                yield return new UnityEngine.WaitForSeconds(0.1f);
                GameObject.Destroy(bh.gameObject);
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// First-launch repair tutorial. It expects the ship to contain rooms 2, 3, 4, 8 and 13 and
    /// crew with refer IDs 1 and 2. Scene changes, the menu and autofire stay locked from the start until
    /// every module has HealthDamages of 0.
    /// </summary>
    System.Collections.IEnumerator FirstTutorial()
    {
        // crew and room are reused for each step below; room is fetched again before each use.
        Crew crew = null;
        Room room = null;

        // Fuel is overwritten with 3 whatever the team held before.
        Game.Current.Team.Fuel = 3;

        // disable autofire
        BattleUI.Current.DisableAutoFire();

        // disable gauge button
        BattleUI.Current.DisableMenuButton();

        // The scene lock stays on until every module is repaired at the end of this method.
        Battle.Current.LockChangeScene();

        // This value is not used before room is fetched again for the shield step.
        room = Game.Current.Team.Ship.FindRoom(8);

        // HACK disable bridge
        var bridge = Game.Current.Team.Ship.FindRoom(2);
        // The bridge module is disabled here; UseBridgeTutorial and _showHintAtJumpButton call
        // EnableModule on room 2 later.
        if(bridge != null)
            bridge.Module.DisableModule();

        // This mask is restored only after the shield room is repaired; every hint in between runs
        // with input narrowed.
        byte saveInputLayer = InputWrapper.InputMask;
        InputWrapper.SetDisable(255);

        yield return StartCoroutine(ShowHintMessage("This is your spaceship, Commander.", -1));
        yield return StartCoroutine(ShowHintMessage("Our facilities were [ff0000]damaged[-] in the last battle.", -1));
        yield return StartCoroutine(ShowHintMessage("We must repair the [ff0000]damaged[-] rooms.", -1));
        // The message stays on screen without waiting for a tap, while the pointer below guides
        // the crew selection.
        yield return StartCoroutine(ShowHintMessage("First, select a [00ffff]crew[-] member in your ship.", -1, 0.1875f, false));
        // The tutorial ship must have a crew member with refer ID 1. If none matches, null is
        // passed to ShowHintPointerAt.
        crew = FindCrewByReferID(Game.Current.Team, 1);
        yield return StartCoroutine(ShowHintPointerAt(crew, 3));
        HideHintMessage();
        
        yield return StartCoroutine(ShowHintMessage("Now send him to the damaged [00ffff]shield room[-].", -1, 0.1875f, false));
        room = Game.Current.Team.Ship.FindRoom(8);
        // autoDisable is true, so this returns once room 8 is manned; the player does not have to
        // tap the pointer.
        yield return StartCoroutine(ShowHintPointerAtRoom(room, true, 3));
                
        // Input is locked again after the pointer step so the player cannot move the crew while
        // the room is repaired.
        InputWrapper.SetDisable(255);

        // ShowHintPointerAtRoom has already waited for IsManned, so this loop passes on its first
        // check unless the room was left empty in between.
        while(room.Module.IsManned == false)
            yield return null;

        // The pointer was already detached by ShowHintPointerAtRoom; calling this also clears the
        // shared flag.
        HideHintPointer();
        HideHintMessage();

        // Waits with input locked until the shield module reports no damage, then restores the
        // mask.
        while(room.Module.HealthDamages > 0)
            yield return null;
        InputWrapper.SetEnable(saveInputLayer);

        // Deselects the crew and clears the crew card so the next step starts with nothing
        // selected.
        Battle.Current.SelectCrew(null);
        BattleUI.Current.UnSetCrewCardInfo();

        yield return StartCoroutine(ShowHintMessage("Good job, Commander. Our shield room is now functioning.", -1));
        yield return StartCoroutine(ShowHintMessage("Commander, one of your crew is injured.", -1));
        yield return StartCoroutine(ShowHintMessage("Send him to the [00ffff]Medbay[-].", -1, 0.1875f, false));
        // The crew member with refer ID 2 is the injured one. The later wait watches that crew
        // member's HealthDamages, not the medbay room's.
        crew = FindCrewByReferID(Game.Current.Team, 2);
        yield return StartCoroutine(ShowHintPointerAt(crew, 3));
        room = Game.Current.Team.Ship.FindRoom(13);
        yield return StartCoroutine(ShowHintPointerAtRoom(room, true, 3));
                
        // A fresh mask is captured here, after the previous one was restored, and is restored once
        // this crew member is healed.
        saveInputLayer = InputWrapper.InputMask;
        InputWrapper.SetDisable(255);

        while(room.Module.IsManned == false)
            yield return null;

        HideHintPointer();
        HideHintMessage();

        // The medbay step ends when the crew member's own damage reaches 0.
        while(crew.HealthDamages > 0)
            yield return null;
        InputWrapper.SetEnable(saveInputLayer);
        Battle.Current.SelectCrew(null);
        BattleUI.Current.UnSetCrewCardInfo();

        yield return StartCoroutine(ShowHintMessage("Great! The entire crew is healthy.", -1));
        yield return StartCoroutine(ShowHintMessage("This is very important. Our crew members will [ff0000]die[-] if their [00ffff]HP[-] reaches zero.", -1));
        yield return StartCoroutine(ShowHintMessage("We should do our best to keep them alive.", -1));
        yield return StartCoroutine(ShowHintMessage("Now please [00ffff]repair[-] the remaining [ff0000]broken[-] rooms.", -1, 0.1875f, false));
        // From here input is fully enabled, so the player repairs the remaining rooms freely.
        InputWrapper.SetEnable(255);

        // The highlight prefab is loaded from Resources and instantiated twice, one copy for each
        // damaged weapon room.
        GameObject highlightControllerPrefab = Resources.Load("Prefab/Room/BlockHighlightController") as GameObject;
        GameObject go = GameObject.Instantiate(highlightControllerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        var bh1 = go.GetComponent<BlockHighlightController>();
        go = GameObject.Instantiate(highlightControllerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        var bh2 = go.GetComponent<BlockHighlightController>();

        var damageRoom01 = Game.Current.Team.Ship.FindRoom(3); // weapon 01
        // ShowTime is set to float.MaxValue, so the highlight does not time out; the helper
        // coroutine hides it once the module is repaired.
        bh1.ShowTime = float.MaxValue;
        bh1.Show(damageRoom01.Blocks[0], true);
        StartCoroutine(_hide_room_hightlight_if_module_become_normal_(damageRoom01.Module, bh1));
        // PointAt passes no callback; the loop below detaches the pointer once the room is
        // repaired or both rooms are manned.
        mHintPointer01.PointAt(damageRoom01, 3);

        var damageRoom02 = Game.Current.Team.Ship.FindRoom(4); // weapon 02
        bh2.ShowTime = float.MaxValue;
        bh2.Show(damageRoom02.Blocks[0], true);
        StartCoroutine(_hide_room_hightlight_if_module_become_normal_(damageRoom02.Module, bh2));
        mHintPointer02.PointAt(damageRoom02, 3);
        
        bool allRoomManned = false;
        // Loops until both weapon rooms are repaired. Each frame, a repaired room's pointer is
        // detached and SetEnable(8) is called again. When both rooms are manned at the same time,
        // both pointers are detached and the selection is cleared.
        while(damageRoom01.Module.HealthDamages > 0 || damageRoom02.Module.HealthDamages > 0)
        {
            if(damageRoom01.Module.HealthDamages <= 0)
            {
                mHintPointer01.Detach();
                InputWrapper.SetEnable(8);
            }

            if(damageRoom02.Module.HealthDamages <= 0)
            {
                mHintPointer02.Detach();
                InputWrapper.SetEnable(8);
            }
            
            if(damageRoom01.Module.IsManned && damageRoom02.Module.IsManned)
            {
                mHintPointer01.Detach();
                mHintPointer02.Detach();
                Battle.Current.SelectCrew(null);
                BattleUI.Current.UnSetCrewCardInfo();
                allRoomManned = true;
            }

            yield return null;
        }

        // If both rooms got repaired without ever being manned together, cleanup that the loop did
        // not run happens here.
        if(allRoomManned == false)
        {
            mHintPointer01.Detach();
            mHintPointer02.Detach();
            Battle.Current.SelectCrew(null);
            BattleUI.Current.UnSetCrewCardInfo();
        }
        
        bool allRoomReapir = false;
        // The module count is read once; the loop below assumes the ship's module list does not
        // change during this wait.
        int moduleCount = Game.Current.Team.Ship.Modules.Count;
        // Repeats the full scan every frame until no module has HealthDamages above 0. A single
        // damaged module anywhere keeps the tutorial running.
        while(allRoomReapir == false)
        {
            allRoomReapir = true;
            for(int i = moduleCount - 1; i >= 0; i--)
            {
                Module module = Game.Current.Team.Ship.Modules[i];
                if(module.HealthDamages > 0)
                {
                    allRoomReapir = false;
                    break;
                }
            }
            // While this wait runs, the tutorial UI is shown only in Battle mode and hidden in
            // every other scene mode.
            if(Battle.Current.Mode != Battle.SceneMode.Battle)
                TutorialUI.Current.gameObject.SetActive(false);
            else
                TutorialUI.Current.gameObject.SetActive(true);
            yield return null;
        }
        yield return StartCoroutine(ShowHintMessage("All rooms have been repaired. We are ready to go!", -1));
        HideHintMessage();
        Battle.Current.UnlockChangeScene();
        // The menu and autofire come back as UseWeaponTutorial brings them back after turning them off.
        BattleUI.Current.EnableMenuButton();
        BattleUI.Current.EnableAutoFire();
        // The finished flag is set before the one-frame wait, so a new tutorial can be queued
        // before the tracking event is sent.
        IsTutorialFinish = true;
        
        yield return null;    
        BellaRo.JALRATOAdjustHelper.TRACK_EVENT_FIRST_TUTORIAL_COMPLETED();
    }

    /// <summary>
    /// Guides repairing the engine, manning the bridge, opening the Starmap and travelling to a
    /// bookmarked beacon. The scene lock is held until the Starmap button is simulated.
    /// </summary>
    System.Collections.IEnumerator UseBridgeTutorial()
    {
        Battle.Current.LockChangeScene();

        Crew crew = null;
        // Room 4 is the room the message calls the engine; the repair wait below watches its
        // module.
        Room room = Game.Current.Team.Ship.FindRoom(4);

        // Check if engine broken or not
        if(room.Module.IsBroken)
        {
            yield return StartCoroutine(ShowHintMessage("Send a crew member to the [00ffff]engine[-].", -1, 0.1875f, false));

            // Uses the first crew member on board, so at least one crew member must exist.
            crew = Game.Current.Team.CrewsOnBoard[0];
            yield return StartCoroutine(ShowHintPointerAt(crew, 3));
            yield return StartCoroutine(ShowHintPointerAtRoom(room, true, 3));
            HideHintMessage();
        }
        
        // Wait for engine repair
        while(room.Module.HealthDamages > room.Module.Health / 2)
            yield return null;

        // The wait above holds until damage is no more than half of Health. For example, with
        // Health 6 it continues once HealthDamages drops to 3 or below.
        room = Game.Current.Team.Ship.FindRoom(2);         
        Module bridge = room.Module;
        
        // EnableModule here pairs with FirstTutorial's DisableModule on the same room.
        if(room != null)
            room.Module.EnableModule();

        // Send crew to bridge
        if(bridge.IsManned == false)
        {
            yield return StartCoroutine(ShowHintMessage("Send a crew member to the [00ffff]bridge[-].", -1, 0.1875f, false));

            crew = Game.Current.Team.CrewsOnBoard[0];
            yield return StartCoroutine(ShowHintPointerAt(crew, 3));
            yield return StartCoroutine(ShowHintPointerAtRoom(bridge.Room, true, 3));
            HideHintMessage();
        }
        
        // This mask is restored right after the simulated Starmap click.
        byte inputMask = InputWrapper.InputMask;
        InputWrapper.SetDisable(255);
        
        // Wait for bridge to repair
        while(bridge.IsManned == false || bridge.Capability <= 0.3f)
            yield return new WaitForSeconds(1);
        
        // The wait above polls once a second and needs the bridge both manned and with Capability
        // above 0.3.
        yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]Starmap[-] button to access the Starmap.", -1, 0.1875f, false));
        // Offset used by the pointer for the Starmap button; it is changed again for the beacon
        // and for the travel button.
        mHintPointer.LocalPositionOffsetForButton = new Vector3(100f, 100f, 0f);
        
        NGUIButtonEvent bridgeButton = BattleUI.Current.GetBridgeTaskCard().TaskButton;

        // The button component is switched off while the pointer is shown and switched back on
        // after the tutorial sends SimulateClickEvent itself.
        bridgeButton.enabled = false;
        // The scene lock is lifted before the simulated click; the loop further down then waits
        // for StarMap mode.
        Battle.Current.UnlockChangeScene();

        yield return StartCoroutine(ShowHintPointerAtButton__notReceivePressedEvent(bridgeButton, 0));   

        // The click is delivered by SimulateClickEvent, not by the player's tap, once the pointer
        // wait ends.
        bridgeButton.SimulateClickEvent(true);
        bridgeButton.enabled = true;
        InputWrapper.SetEnable(inputMask);

        HideHintMessage();
        // Input is locked again while the scene changes to the Starmap.
        InputWrapper.SetDisable(255);

        // Wait for scene to StarMap
        while (Battle.Current.Mode != Battle.SceneMode.StarMap)
            yield return null;

        // Find beacon
        BeaconController beacon = null;
        BeaconBookmark bookmark = null;
        // Takes the first beacon in camera view that has a bookmark, skipping bookmarks flagged to
        // remove themselves when a mission ends. Beacons without a bookmark are skipped as well.
        // If none qualify, beacon stays null and the beacon pointer step is skipped.
        for(int i = 0; i < GalaxyController.Current.BeaconControllersInCamera.Count; i++)
        {
            BeaconController b = GalaxyController.Current.BeaconControllersInCamera[i];
            if(GalaxyController.Current.Galaxy.TryGetBookmark(b.Beacon, out bookmark))
            {
                if(bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
                    continue;
                beacon = b;
                break;
            }
        }

        // If found beacon
        if(beacon != null)
        {
            // This offset is used while pointing at the beacon; it is reset to zero before
            // pointing at the travel button.
            mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 0.9f, 0f);
            
            Debug.Log("Show hint pointer at beacon");
            // Goes through the beacon overload, which moves the pointer to layer 12 until it is
            // clicked.
            yield return StartCoroutine(ShowHintPointerAt(beacon, 2));
            
            // =========================================================================
            StarMapUI.Current.__QUICK_FIX_FRAME_UPDATE_RACE__FORCE_CLICK_ON_BEACON__();
            // =========================================================================
        }
        
        // Input stays locked for one second after the beacon step, and the travel-button pointer
        // follows.
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(1);

        // At this point, we already clicked on the beacon
        // So the button's state is not the normal one, else, 0 and 1 can fine
        mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 0f, 0f);
        // Point on travel button
        yield return StartCoroutine(ShowHintPointerAt(StarMapUI.Current.BttnTravelAccept.GetComponent<NGUIButtonEvent>(), 3));
        
        // Wait for travel
        while(beacon != null && Game.Current.CurrentPlayerProfile.CurrentBeacon != beacon.Beacon)
            yield return null;

        // When no beacon was found, the travel wait above ends at once because its first condition
        // fails.
        Battle.Current.UnlockChangeScene();
        IsTutorialFinish = true;
        BellaRo.JALRATOAdjustHelper.TRACK_EVENT_BRIDGE_TUTORIAL_COMPLETED();
    }

    /// <summary>
    /// Teaches manning the weapon, focusing on the enemy, firing at a room, manning the shield and
    /// firing again, then shows autofire. The game is paused around each focus step. The weapon
    /// card is turned off outside the steps that want a shot.
    /// </summary>
    System.Collections.IEnumerator UseWeaponTutorial()
    {
        Crew crew = null;
        Room room = null;

        // disable autofire
        BattleUI.Current.DisableAutoFire();

        // disable gauge button
        BattleUI.Current.DisableMenuButton();
        
        // This first saved mask is overwritten twice below before any restore. The value restored
        // near the end is the one captured after the first shot.
        byte savedInputLayer = InputWrapper.InputMask;
        
        InputWrapper.SetDisable(255);
        
        // Simulate crew find weapon
        room = FindRoomByReferID(Game.Current.Team.Ship, referID:105);
        
        // The module of refer room 105 is cast with as, so it is null if that module is not a
        // WeaponModule.
        WeaponModule weapon = (room.Module as WeaponModule);
        if(weapon.IsManned == false)
        {
            // The step that focuses on the player's ship runs only when the camera is not already
            // focused on the left side.
            if(CameraSplit.Current.IsFocusLeft == false) 
            {
                yield return StartCoroutine(ShowHintMessage("Tap this panel to focus on your ship.", -1, 0.1875f, false));

                mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 135f, 0f);
                yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.PlayerSelectButton as NGUIButtonEvent, 2));
                
                // The camera focus is locked after the player taps the panel, so it cannot change
                // until the tutorial unlocks it.
                CameraSplit.Current.LockCameraFocus();

                yield return new WaitForSeconds(1);
            }

            // Go to weapon
            InputWrapper.SetDisable(255);
            
            crew = Game.Current.Team.CrewsOnBoard[0];
            yield return StartCoroutine(ShowHintMessage("Send a crew member to the [00ffff]Weapon room[-].", -1, 0.1875f, false));
            yield return StartCoroutine(ShowHintPointerAt(crew, 3));
            yield return StartCoroutine(ShowHintPointerAtRoom(room, false, 3));
            
            // Ends when either the chosen crew member stands in the weapon module or anyone mans
            // it; it polls every 0.25 s.
            while(crew.Block.Module != room.Module
                && room.Module.IsManned == false)
                    yield return new WaitForSeconds(0.25f);
        
            InputWrapper.SetDisable(255);
        }

        // View enemy
        Game.Current.Pause();
        // The game was paused just before this message and is resumed after the enemy panel is
        // tapped.
        yield return StartCoroutine(ShowHintMessage("Tap this panel to focus your view on the enemy ship.", -1, 0.1875f, false));
        mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 0f, 0f);
        
        // The focus is unlocked only for the tap on the enemy panel and locked again one frame
        // later.
        CameraSplit.Current.UnlockCameraFocus();
        yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.EnemySelectButton as NGUIButtonEvent, 3));
        
        // After point, need length of frame for UI update
        yield return null;
        // The frame between the tap and this lock gives the UI time to apply the new focus.
        CameraSplit.Current.LockCameraFocus();
        
        HideHintMessage();
        Game.Current.Resume();
        
        // Wait for weapon to be ready
        BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.enabled = false;
        // The weapon card's button and drag are both off during the cooldown wait, so the player
        // cannot fire early.
        BattleUI.Current.GetWeaponTaskCard(weapon).DisableDrag();

        yield return new WaitForSeconds(1.5f);

        // When the weapon still has cooldown and nobody mans it, the first crew member is moved
        // and placed there at once, and a countdown message runs.
        if(weapon.GetTaskCooldown() > 0)
        {
            crew = Game.Current.Team.CrewsOnBoard[0];
            if(crew.Block.Module != room.Module
                && room.Module.IsManned == false)
            {
                crew.MoveTo(room.Blocks[0]);
                crew.MoveToGoalBlockImmediately();
            }

            // The starting time passed in is the weapon's current cooldown, and the call returns
            // only after the countdown ends and the player taps.
            yield return StartCoroutine(ShowHintMessageWithTimer("Waiting for weapon to charge up in ", "Weapon is ready!", -0.25f, 0.25f, true, weapon.GetTaskCooldown()));
            
            // The countdown shown can differ from the real cooldown, so the cooldown itself is
            // polled until it reaches 0.
            while(weapon.GetTaskCooldown() > 0)
                yield return null;
        }

        // =========================================================================

        yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]weapon[-] to aim.", -1, 0.25f, false));
        // Offset for pointing at the weapon card button; the same value is used again for the
        // second shot.
        mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 25f, 0f);

        yield return StartCoroutine(ShowHintPointerAtButton__notReceivePressedEvent(BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton, 3));

        // After the pointer is tapped, the click is simulated and the card highlighted, so the
        // weapon enters aiming state without the disabled button receiving the tap.
        BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.SimulateClickEvent(true);
        BattleUI.Current.GetWeaponTaskCard(weapon).ForceHilight();
        HideHintMessage();
        
        // A 0.25 s full lock, then only the saved layers are enabled again, so the tap on the card
        // cannot spill into the targeting step.
        savedInputLayer = InputWrapper.InputMask;
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(0.25f);
        InputWrapper.SetEnableOnly(savedInputLayer);
        yield return StartCoroutine(ShowHintMessage("Target a [00ffff]room[-] on the enemy ship.", -1, 0.1875f, false));
        
        // The target shown is the enemy ship's first room. The pointer is attached without
        // waiting, and the loop below ends when the weapon fires.
        room = Game.Current.EnemyTeam.Ship.Rooms[0];
        yield return StartCoroutine(ShowHintPointerAt(room, 3, false));

        // The highlight is forced back on any frame it turns off, until the weapon is no longer
        // ready.
        while(weapon.IsReady)
        {
            if(BattleUI.Current.GetWeaponTaskCard(weapon).HilightSprite.isActiveAndEnabled == false)
                BattleUI.Current.GetWeaponTaskCard(weapon).ForceHilight();
            yield return null;
        }

        // Card highlight, button and drag are restored, then the room pointer left attached
        // earlier is detached.
        BattleUI.Current.GetWeaponTaskCard(weapon).HideHilight();
        BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.enabled = true;
        BattleUI.Current.GetWeaponTaskCard(weapon).EnableDrag();
        
        mHintPointer.Detach();
        HideHintMessage();

        // This is the mask restored later at the second enemy-focus step.
        savedInputLayer = InputWrapper.InputMask;
        InputWrapper.SetDisable(255);
        // Three seconds with input locked before the game is paused for the next explanation.
        yield return new WaitForSeconds(3);
        
        Game.Current.Pause();


        // Unfocus camera on enemy
        CameraSplit.Current.UnlockCameraFocus(); 
        yield return StartCoroutine(ShowHintMessage("Tap this panel to change focus back to your ship.", -1, 0.1875f, false));

        mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 160f, 0f);
        yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.PlayerSelectButton as NGUIButtonEvent, 2));
        HideHintMessage();
        
        // IsFocusLeft is checked again after locking and FocusLeft is repeated if it is still
        // false.
        if(CameraSplit.Current.IsFocusLeft == false)
            CameraSplit.Current.FocusLeft(Battle.Current.Team.Ship, Battle.Current.EnemyTeam.Ship);
        CameraSplit.Current.LockCameraFocus();

        if(CameraSplit.Current.IsFocusLeft == false)
            CameraSplit.Current.FocusLeft(Battle.Current.Team.Ship, Battle.Current.EnemyTeam.Ship);

        Game.Current.Resume();

        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(1);
        // After one second of full lock, SetDisable is called with 1 instead of 255.
        InputWrapper.SetDisable(1);
        
        // Find a empty room to push crew
        crew = null;
        // Looks for the first crew member who is not in a weapon room. If every crew member is in
        // one, crew stays null and the shield step below is skipped.
        for(int i = 0; i < Game.Current.Team.CrewsOnBoard.Count; i++)
        {
            var c = Game.Current.Team.CrewsOnBoard[i];
            if(c.Block.RoomType != (int)RoomType.Weapon) // make sure not in weapon
            {
                crew = c;
                break;
            }
        }

        // Room 8 is the shield room. When every crew member is in a weapon room, room keeps the
        // enemy room from the aiming step, but the shield step is skipped then.
        if(crew != null)
            room = Game.Current.Team.Ship.FindRoom(8); // shield room

        // Unable player to collect weapon cooldown
        BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.enabled = false;
        // The weapon card is switched off again while the shield is explained.
        BattleUI.Current.GetWeaponTaskCard(weapon).DisableDrag();

        // Go check block
        if(crew != null && crew.Block.RoomType != (int)RoomType.Shield)
        {
            // This branch runs when the chosen crew member is outside the shield room: pointer on
            // the crew, then on the room.
            yield return StartCoroutine(ShowHintMessage("Sending your crew to the [00ffff]Shield room[-] will [00ff00]speed up[-] your shield recharge rate.", -1, 0.1875f, false));
            yield return StartCoroutine(ShowHintPointerAt(crew, 3));
            yield return StartCoroutine(ShowHintPointerAtRoom(room, true, 3));
            // ShowHintPointerAtRoom already waited for the room to be manned by anyone; this loop
            // also requires the chosen crew member to be in a Shield-type block.
            while(crew.Block.RoomType != (int)RoomType.Shield)
                yield return null;

            HideHintMessage();
            yield return null;
        }
        else if(crew != null)
        {
            // If the chosen crew member is already in the shield room, the tutorial only points at
            // them, and the message waits for a tap.
            mHintPointer.PointAt(crew, 3);
            yield return StartCoroutine(ShowHintMessage("Manning the [00ffff]Shield[-] will [00ff00]speed up[-] your ship's shield recharge rate.", -1, 0.1875f, true));
            mHintPointer.Detach();
        }     
        
        // =====
        CameraSplit.Current.UnlockCameraFocus();
        // Wait all weapon cooldown
        while (weapon.GetTaskCooldown() != 0)
            yield return null;

        // The card is re-enabled only after the wait above sees a cooldown of exactly 0.
        BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.enabled = true;
        BattleUI.Current.GetWeaponTaskCard(weapon).EnableDrag();
        
        // Attack enemy again
        Game.Current.Pause();

        // Focus camera on enemy
        yield return StartCoroutine(ShowHintMessage("Tap this panel to focus your view on the enemy ship.", -1, 0.1875f, false));
        mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 0f, 0f);
        yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.EnemySelectButton as NGUIButtonEvent, 3));
        yield return null;
        CameraSplit.Current.LockCameraFocus();
        // Restores the mask captured after the first shot.
        InputWrapper.SetEnable(savedInputLayer);
        HideHintMessage();

        Game.Current.Resume();
        
        yield return new WaitForSeconds(1);
        // Focus stays locked for one second after the enemy step and is then unlocked.
        CameraSplit.Current.UnlockCameraFocus();

        // ====================
        // Tutorial to fire sub-weapon
        // ====================
        if(Game.Current.EnemyTeam.Ship != null && Game.Current.EnemyTeam.Ship.HealthDamages <= 6)
        {
            // The sub-weapon step runs only while an enemy ship exists with HealthDamages of 6 or
            // less. Damage 4 runs it and damage 7 skips it.
            BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.enabled = false;
            BattleUI.Current.GetWeaponTaskCard(weapon).DisableDrag();

            yield return StartCoroutine(ShowHintMessage("Keep attacking your enemy.", -1, 0.25f, false));
            mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 25f, 0f);

            yield return StartCoroutine(ShowHintPointerAtButton__notReceivePressedEvent(BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton, 3));
            BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.SimulateClickEvent(true);
            BattleUI.Current.GetWeaponTaskCard(weapon).ForceHilight();
            HideHintMessage();
            
            savedInputLayer = InputWrapper.InputMask;
            InputWrapper.SetDisable(255);
            yield return new WaitForSeconds(0.25f);
            InputWrapper.SetEnableOnly(savedInputLayer);

            yield return StartCoroutine(ShowHintMessage("Target a [00ffff]room[-] on the enemy ship.", -1, 0.1875f, false));

            room = Game.Current.EnemyTeam.Ship.Rooms[0];
            yield return StartCoroutine(ShowHintPointerAt(room, 3, false));

            // Unlike the first shot, this wait does not re-highlight the card.
            while(weapon.IsReady)
            {
                yield return null;
            }
            BattleUI.Current.GetWeaponTaskCard(weapon).HideHilight();
            
            BattleUI.Current.GetWeaponTaskCard(weapon).TaskButton.enabled = true;
            BattleUI.Current.GetWeaponTaskCard(weapon).EnableDrag();
            
            mHintPointer.Detach();
            HideHintMessage();
        }

        // ====
        yield return new WaitForSeconds(1);
        // The message is hidden after one second and the autofire hint follows 1.5 s later.
        HideHintMessage();
        yield return new WaitForSeconds(1.5f);
        
        // Show autofire button
        mHintPointer01.LocalPositionOffsetForButton = new Vector3(-125f, 100f, 0f);
        // Pointer 01 points at the autofire sprite through PointAt with no callback, so the tap
        // wait in the message ends this step, not the pointer.
        mHintPointer01.PointAt(BattleUI.Current.AutoFire_Off_Sprite.GetComponent<UISprite>(), 1);
        // Autofire was disabled at the start of this method and is enabled again here, next to its
        // hint.
        BattleUI.Current.EnableAutoFire();
        yield return StartCoroutine(ShowHintMessage("You can use this button to toggle [00ffff]AUTOFIRE[-].", -1));
        mHintPointer01.Detach();
        HideHintMessage();
        
        // All input layers are enabled from here to the end of the tutorial.
        InputWrapper.SetEnable(255);

        // ====
        if (CameraSplit.Current.IsFocusLeft)
            CameraSplit.Current.FocusRight(Battle.Current.Team.Ship, Battle.Current.EnemyTeam.Ship);

        // Mirrors the left-focus sequence: FocusRight before and after locking, then unlock after
        // 0.25 s.
        CameraSplit.Current.LockCameraFocus();
        if (CameraSplit.Current.IsFocusLeft)
            CameraSplit.Current.FocusRight(Battle.Current.Team.Ship, Battle.Current.EnemyTeam.Ship);
        yield return new WaitForSeconds(0.25f);
        CameraSplit.Current.UnlockCameraFocus();
        
        // Wait until enemy is destroy
        while (Game.Current.EnemyTeam.Ship != null && (Game.Current.EnemyTeam.Ship.HealthDamages <= 6 && (weapon.GetTaskCooldown() == 0 && weapon.IsManned == true)))
            yield return null;
        // The wait above lasts while the enemy exists, its damage is 6 or less, and the weapon is
        // manned with no cooldown. It ends as soon as any of these fails, for example when the
        // weapon fires or the enemy ship is gone.
        HideHintMessage();
    
        // The shop or hangar button is left disabled; StargateTutorial, WolfGateTutorial,
        // UseHangarTutorial and ShopTutorial turn it back on.
        BattleUI.Current.BttnShopOrHangar.enabled = false;
        BattleUI.Current.EnableMenuButton();
        // The menu button comes back here, but autofire was already enabled at its hint step.
        IsTutorialFinish = true;
        BellaRo.JALRATOAdjustHelper.TRACK_EVENT_ATTACK_TUTORIAL_COMPLETED();
    }
    
    /// <summary>
    /// Subtracts Time.deltaTime once per frame. For example, 1 second at 60 frames per second lasts
    /// about 60 frames. A countTime of 0 or less ends without yielding.
    /// </summary>
    IEnumerator CountingIdlePlayer(float countTime)
    {
        while(countTime > 0)
        {
            countTime -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Waits one frame and marks the run as finished.
    /// </summary>
    IEnumerator ShieldBoostTutorial()
    {
        yield return null;

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Messages use a 5 s timeout without a tap, so each one is followed by an explicit 5 s wait
    /// before the next step.
    /// </summary>
    IEnumerator BridgeBonusTutorial()
    {
        yield return StartCoroutine(ShowHintMessage("We [ff0000]cannot[-] dodge enemy fire if there is no crew member in the [00ffff]Bridge[-].", 5, 0.1875f, false));
        yield return new WaitForSeconds(5);
        
        yield return StartCoroutine(ShowHintMessage("We should always have a crew member in there.", 5, 0.1875f, false));
        yield return new WaitForSeconds(5);

        IsTutorialFinish = true;
    }

    /// <summary>
    /// The message timeout is 3 s but the run is marked finished after 1 s, so the message can
    /// still be visible afterwards.
    /// </summary>
    IEnumerator ArenaTutorial()
    {
        Debug.Log("Start Arena Tutorial");
        
        yield return StartCoroutine(ShowHintMessage("The [00ffff]Arena[-] is available once a day. Test your skill against other player's ship here.", 3, 0.1875f, false));
        yield return new WaitForSeconds(1);

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Plays the repair sound and shows a short 2 s message. After one more second it enables all
    /// input and finishes.
    /// </summary>
    IEnumerator ShipRepairText()
    {
        Debug.Log("Ship repair");

        SystemAudio.Instance.RepairNow();

        yield return StartCoroutine(ShowHintMessage("[ [00FFFF]Hull[-] restored ]", 2, 0.1875f, false));
        yield return new WaitForSeconds(1);
        InputWrapper.SetEnable(255);

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Guides opening the menu, choosing Modules, tapping the empty weapon room and swiping to
    /// equip a missile. Saving is turned off for the whole run and back on at the end.
    /// </summary>
    IEnumerator ModuleInstallTutorial()
    {
        // Waits one frame, then switches to Battle mode if the scene is elsewhere.
        yield return null;
        if(Battle.Current.Mode != Battle.SceneMode.Battle)
            Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
        
        Room room = null;
        // Find weapon1
        room = FindRoomByReferID(Game.Current.Team.Ship, referID:1);

        // Past progress 2 the reward's question may have installed the missile already: with no weapon
        // left in the cargo there is nothing to install, and the lesson ends at once.
        bool isExistingWeaponInCargo = false;
        // Scans every cargo item and sets the flag for any ModuleItem whose type is ROOM_WEAPON;
        // the loop does not stop at the first match.
        for (int i = 0; i < Game.Current.Team.Ship.Cargo.GetNumberOfTotalItems(); ++i)
        {
            ModuleItem item = Game.Current.Team.Ship.Cargo.GetItemAt(i) as ModuleItem;
            if (item != null && item.GetModuleType() == Settings.ROOM_WEAPON)
                isExistingWeaponInCargo = true;
        }

        // This early exit runs before IsAllowSaveData is changed, so saving stays allowed.
        if (isExistingWeaponInCargo == false)
        {
            IsTutorialFinish = true;
            yield break;
        }

        // Disable all save to make sure data show is same as before
        // This is the special case while the tutorial might trigger before we ready to show tutorial
        Game.Current.IsAllowSaveData = false;

        // Check again about battle mode
        if(Battle.Current.Mode != Battle.SceneMode.Battle)
            Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
        // The mode is checked again after turning saving off, before the first message.
        yield return StartCoroutine(ShowHintMessage("We received a new [00ffff]Missile module[-] from the last battle. Let's [00ffff]install[-] it.", -1));
        yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]Menu[-] button.", -1, 0.1875f, false));
        // The Menu sprite's NGUIButtonEvent is the target; the pointer wait ends on its click
        // callback.
        var menuButton = BattleUI.Current.MenuSprite.GetComponent<NGUIButtonEvent>();
        yield return StartCoroutine(ShowHintPointerAt(menuButton, 3));
        HideHintMessage();

        // Half a second passes before the menu pages are polled.
        yield return new WaitForSeconds(0.5f);
        
        //====
        // Enable the module install button, which is otherwise disabled
        while(InGameMenuController.Current.CurrentPage == null)
                yield return null;
        // HACK :
        (InGameMenuController.Current.GetPage(UIPage.MenuPageType.MainMenu) as MainMenuUIPage).EnableButton(MainMenuUIPage.MainMenuButton.ModuleInstall);
        
        // The install button is enabled as soon as any page exists, but the next hint waits for
        // the main menu page itself.
        while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.MainMenu)
            yield return null;
        
        yield return StartCoroutine(ShowHintMessage("Tap [00ffff]Modules[-].", -1, 0.1875f, false));
        
        // The Modules button is read from the current main menu page after the wait above.
        var moduleInstallButton = (InGameMenuController.Current.CurrentPage as MainMenuUIPage).BttnCustomiseModule;
            yield return StartCoroutine(ShowHintPointerAt(moduleInstallButton, 3));
        
        HideHintMessage();
        
        // Lock input to switch to module install page
        byte inputMask = InputWrapper.InputMask;
        // Input is locked while the page switches and restored after the room is tapped.
        InputWrapper.SetDisable(255);
        
        // The main menu's install button is disabled only after the install page is current.
        while (InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.ModuleInstall)
            yield return null;
        
        // put here to avoid dis-align issue
        (InGameMenuController.Current.GetPage(UIPage.MenuPageType.MainMenu) as MainMenuUIPage).DisableButton(MainMenuUIPage.MainMenuButton.ModuleInstall);
        
        // Half a second after the page opens, the room hint starts.
        yield return new WaitForSeconds(0.5f);
            // Get weapon room
        yield return StartCoroutine(ShowHintMessage("Tap on the [00ffff]empty weapon room[-].", -1, 0.1875f, false));
        // The page cast assumes the current page is a ModuleInstallingUIPage; its ship camera and
        // the tutorial accessors below come from it.
        ModuleInstallingUIPage page = (InGameMenuController.Current.CurrentPage as ModuleInstallingUIPage);
        
        Camera cam = page.shipCamera;
        BellaRo.Ship ship = page.Tutorial_GetShip();
        
        Camera savedCam = mHintPointer.InGameCamera;
        // The pointer finds the room through the install page's ship camera. The previous camera
        // is saved and put back once the room is tapped.
        mHintPointer.InGameCamera = cam;

        // Set back to 1 at the end of this tutorial.
        page.ReceiveInputLayer = 8; // without change mask
        // The room is refer ID 1 from FindRoomByReferID, and the wait needs a click on the
        // pointer.
        yield return StartCoroutine(ShowHintPointerAt(room, 3, true));
        // Restores the mask captured before the page switch.
        InputWrapper.SetEnable(inputMask);
        mHintPointer.InGameCamera = savedCam;
        
        // Should check sub weapon
        HideHintMessage();

        // This mask is the one restored with SetEnableOnly after the install animation.
        byte savedInputMask = InputWrapper.InputMask;
        InputWrapper.SetDisable(255);
        
        //====
        // Demonstrate using hint pointer 01
        yield return StartCoroutine(ShowHintMessage("Swipe left to equip the [d6ecff]Small Missile[-].", -1, 0.1875f, false));
        // Pointer 01 shows a swipe gesture from the first module entry to the empty entry, with an
        // offset on the first end and none on the second.
        mHintPointer01.ShowUISwipeGestureHintBetween(
                                page.Tutorial_GetFirstModuleEntryTransform(),
                                page.Tutorial_GetEmptyModuleEntryTransform(),
                                new Vector3(-10, -50, 0f), // first offset
                                null);   // second offset
        // Each pass waits for one swipe to change the module and then for the drag to end,
        // repeating until the room holds the weapon module.
        while(room.RoomType != (int)RoomType.Weapon) // Waiting
        {
            while(page.Tutorial_ModuleChanged() == false) // Wait for player swipe
                yield return null;
            while(page.scroller.isDragging) // Wait for player stop draging
                yield return null;
        }

        mHintPointer01.Detach();
        
        page.scroller.enabled = false; // Lock: player can swipe too far away

        HideHintMessage();
        // To smooth transition for installment
        InputWrapper.SetDisable(255);
        
        // Clearing the stacked pages happens with input fully locked.
        InGameMenuController.Current.ClearStackedPages();
        
        yield return new WaitForSeconds(0.7f); // Need to finish installing animation

        // Only the layers saved before the swipe step come back before the closing message.
        InputWrapper.SetEnableOnly(savedInputMask);
        yield return StartCoroutine(ShowHintMessage("Well done Commander! We are good to go.", -1, 0.1875f, false));
        // The closing step points at the navigation Back button through AttachOn.
        yield return StartCoroutine(ShowHintPointerOn(InGameMenuController.Current.NavigationPanel.BttnBack, 3));

        HideHintMessage();
        
        // The scroller and the page's ReceiveInputLayer are put back, and then saving is allowed
        // again.
        page.scroller.enabled = true;
        page.ReceiveInputLayer = 1;

        // Allow save data again
        Game.Current.IsAllowSaveData = true;
        
        InputWrapper.SetEnable(255);
        IsTutorialFinish = true;
        BellaRo.JALRATOAdjustHelper.TRACK_EVENT_MODULE_INSTALL_TUTORIAL_COMPLETED();
    }

    /// <summary>
    /// Guides opening the menu, choosing Maintenance, tapping Repair and confirming. If the ship
    /// has no damage it finishes at once. Saving is off and the scene is locked during the guided
    /// steps.
    /// </summary>
    IEnumerator UseMaintenanceTutorial()
    {
        yield return null;

        // Any HealthDamages above 0 runs the guided repair; 0 skips straight to the finished
        // state.
        if(Battle.Current.Team.Ship.HealthDamages > 0)
        {
            // Disable all save to make sure data show is same as before
            // This is the special case while the tutorial might trigger before we ready to show tutorial
            Game.Current.IsAllowSaveData = false;

            yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]Menu[-] button.", -1, 0.1875f, false));
            // The menu button is found through the Menu sprite's NGUIButtonEvent, as in
            // ModuleInstallTutorial.
            var menuButton = BattleUI.Current.MenuSprite.GetComponent<NGUIButtonEvent>();
            yield return StartCoroutine(ShowHintPointerAt(menuButton, 3));
            HideHintMessage();
            
            // Enable the maintenance button, which is otherwise disabled
            byte savedInputLayer = InputWrapper.InputMask;
            
            // A full disable followed by SetEnableOnly with the saved mask.
            InputWrapper.SetDisable(255);
            InputWrapper.SetEnableOnly(savedInputLayer);

            // Polls every frame until the current page is the main menu, enables Maintenance, and
            // leaves the loop.
            while(true)
            {
                if(InGameMenuController.Current.CurrentPage != null
                    && InGameMenuController.Current.CurrentPage.PageType == UIPage.MenuPageType.MainMenu)
                {
                    (InGameMenuController.Current.CurrentPage as MainMenuUIPage).EnableButton(MainMenuUIPage.MainMenuButton.Maintenance);
                    break;
                }
                
                yield return null;
            }

            // Prevent player from cancelling the tutorial
            Battle.Current.LockChangeScene();
            
            // HACK
            (InGameMenuController.Current.CurrentPage as MainMenuUIPage).ForceEnableMaintenanceButton();

            //====
            yield return StartCoroutine(ShowHintMessage("Tap [00ffff]Maintenance[-].", -1, 0.1875f, false));
            // The Maintenance button is taken from the current main menu page.
            var maintenanceButton = (InGameMenuController.Current.CurrentPage as MainMenuUIPage).BttnMaintenance;
            yield return StartCoroutine(ShowHintPointerAt(maintenanceButton, 3));
            // Captured after the Maintenance tap and restored with SetEnableOnly once the
            // Maintenance page is current.
            savedInputLayer = InputWrapper.InputMask;
            InputWrapper.SetDisable(255);

            // We must wait until player actually got the the page, and disable the button after they got that.
            // If we disable the button after couple of input frame, the page never finish
            // and will never occur this following while loop.
            while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.Maintenance)
                yield return null;

            (InGameMenuController.Current.GetPage(UIPage.MenuPageType.MainMenu) as MainMenuUIPage).DisableButton(MainMenuUIPage.MainMenuButton.Maintenance);
            
            // Input comes back once the Maintenance page is current, before the page is cast.
            InputWrapper.SetEnableOnly(savedInputLayer);
            MaintenanceUIPage page = (InGameMenuController.Current.CurrentPage as MaintenanceUIPage);
            
            // Offset for the Repair button, paired with the higher message offset 0.275.
            mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 40f, 0f);

            yield return StartCoroutine(ShowHintMessage("Tap [00ffff]Repair[-].", -1, 0.275f, false));
            // The hull repair button on the Maintenance page is the pointer target.
            var bttnHull = page.BttnMaintenanceHull;
            yield return StartCoroutine(ShowHintPointerAt(bttnHull, 3));
            HideHintMessage();
            
            // Tap confirm
            while (ConfirmDialogUI.IsShowing() == false)
                yield return null;
            
            // HACK: give player some of gem to cover up the repair cost (3 gems)
            if(Game.Current.CurrentPlayerProfile.Gem < 3)
                Game.Current.CurrentPlayerProfile.EarnGem(3);
            
            // With the top-up above, a player holding 1 gem ends with 4; at 3 or more nothing is
            // added. The confirm button is read once the dialog is showing.
            var bttnConfirm = ConfirmDialogUI.GetConfirmButton();
            yield return StartCoroutine(ShowHintPointerAt(bttnConfirm, 3));
            HideHintMessage();
            
            // Input is locked until the confirm dialog closes, then restored after 0.2 s.
            savedInputLayer = InputWrapper.InputMask;
            InputWrapper.SetDisable(255);

            // Wait until repair is done
            while (ConfirmDialogUI.IsShowing())
                yield return null;
            
            yield return new WaitForSeconds(0.2f);
            InputWrapper.SetEnable(savedInputLayer);
            
            // Show message
            yield return StartCoroutine(ShowHintMessage("The ship has been repaired.", -1));
            yield return StartCoroutine(ShowHintMessage("We're good to go Commander.", -1));
            HideHintMessage();
            
            // Finish the tutorial
            InputWrapper.SetEnableOnly(1);
            // The scene lock and the menu are released only after the closing messages.
            Battle.Current.UnlockChangeScene();
            InGameMenuController.Current.Close();

            // Saving comes back one second after the menu closes.
            yield return new WaitForSeconds(1);
            // Allow save data again
            Game.Current.IsAllowSaveData = true;

            IsTutorialFinish = true;
            BellaRo.JALRATOAdjustHelper.TRACK_EVENT_MAINTENANCE_TUTORIAL_COMPLETED();
        }
        else
        {
            // If maintaince trigger but ship does not have damages
            // We do not need this tut so we skip it
            IsTutorialFinish = true;
        }
    }

    /// <summary>
    /// Explains missiles and evasion, sends a crew member to the bridge when it is empty, points at
    /// the evasion label and at the bridge and engine, and may send a crew member to the first
    /// module.
    /// </summary>
    IEnumerator MissileEvadeTutorial()
    {
        Crew crew = null;
        Room room = null;

        // Refer room 105 is the weapon in UseWeaponTutorial; here refer room 103 is cast to
        // BridgeModule with as.
        room = FindRoomByReferID(Game.Current.Team.Ship, referID:103);
        BridgeModule bridge = (room.Module as BridgeModule);
        // This first crew choice is kept only when the bridge is already manned; otherwise the
        // search below replaces it.
        crew = Game.Current.Team.CrewsOnBoard[0];

        // Enemy use a missle
        yield return StartCoroutine(ShowHintMessage("The enemy is using a [00ffff]missile[-] weapon.", -1));
        yield return StartCoroutine(ShowHintMessage("[00ffff]Missiles[-] can breach shields, rendering them useless.", -1));
        HideHintMessage();

        // Send a crew member to the bridge to help evade.
        room = Game.Current.Team.Ship.FindRoom(2);
        // Room 2 is the bridge used by the other bridge steps.
        if(!room.Module.IsManned)
        {
            yield return StartCoroutine(ShowHintMessage("Sending your crew to the [00ffff]Bridge room[-].", -1, 0.1875f, false));
            // Picks the first crew member outside a weapon room, the same search as in
            // UseWeaponTutorial.
            crew = null;
            for(int i = 0; i < Game.Current.Team.CrewsOnBoard.Count; i++)
            {
                var c = Game.Current.Team.CrewsOnBoard[i];
                if(c.Block.RoomType != (int)RoomType.Weapon)
                {
                    crew = c;
                    break;
                }
            }

            if(crew != null)
            {
                yield return StartCoroutine(ShowHintPointerAt(crew, 3));
                yield return StartCoroutine(ShowHintPointerAtRoom(room, true, 3));
            }
            // If every crew member is in a weapon room, crew is null here and this loop is skipped.
            while(crew != null && crew.Block.RoomType != (int)RoomType.Bridge)
                yield return null;

            HideHintMessage();
        }

        // Explain evasion bar
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(1);
        
        // After one second of full lock, SetDisable(1) is called, and the evasion hint waits for a
        // tap.
        InputWrapper.SetDisable(1);
        mHintPointer01.LocalPositionOffsetForButton = new Vector3(-200f, 100f, 0f);
        // Pointer 01 shows the evasion label through PointAt with no callback and is detached
        // after the tapped message.
        mHintPointer01.PointAt(BattleUI.Current.PlayerEvadeLabel, 1);
        yield return StartCoroutine(ShowHintMessage("This is your [00ffff]Evasion[-] rate. You can evade enemy's attack with this value.", -1, 0.1875f, true));
        HideHintMessage();
        mHintPointer01.Detach();
        
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(1);
        
        InputWrapper.SetDisable(1);
        Room bridgeRoom = Game.Current.Team.Ship.FindRoom(2);
        Room engineRoom = Game.Current.Team.Ship.FindRoom(4);
        // Rooms 2 and 4 get pointers 01 and 02 at once; both are detached after the message.
        mHintPointer01.PointAt(bridgeRoom, 3);
        mHintPointer02.PointAt(engineRoom, 3);
        
        if (CameraSplit.Current.IsFocusLeft == false)
            CameraSplit.Current.FocusLeft(Battle.Current.Team.Ship, Battle.Current.EnemyTeam.Ship);
        
        // Explain room stat change
        yield return StartCoroutine(ShowHintMessage("If your [00ffff]Bridge[-] or [00ffff]Engine[-] is destroyed, [00ffff]Evasion[-] rate will reduce to [ff0000]0[-]", -1));
        mHintPointer01.Detach();
        mHintPointer02.Detach();
        HideHintMessage();
        
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(1);
        InputWrapper.SetDisable(1);

        // The step runs only when a crew member was found and the first module in the list is not
        // manned.
        if(crew != null && Game.Current.Team.Ship.Modules[0].IsManned == false)
        {
            CameraSplit.Current.LockCameraFocus();

            // If the chosen crew member is in the bridge and there is more than one crew member,
            // the second crew member in the list is used instead.
            if(crew.Block.Module.Room.RoomType == (int)RoomType.Bridge && Game.Current.Team.CrewsOnBoard.Count > 1)
                crew = Game.Current.Team.CrewsOnBoard[1];
            
            if(CameraSplit.Current.IsFocusLeft == false)
                CameraSplit.Current.FocusLeft(Battle.Current.Team.Ship, Battle.Current.EnemyTeam.Ship);    
            InputWrapper.SetDisable(255);
            yield return new WaitForSeconds(1);
            
            InputWrapper.SetDisable(1);
            // Send crew to weapon
            yield return StartCoroutine(ShowHintMessage("Attack your enemy by sending a crew member to [00ffff]Weapon Module[-].", -1, 0.1875f, false));
            yield return StartCoroutine(ShowHintPointerAt(crew, 3));
            InputWrapper.SetDisable(255);
            yield return new WaitForSeconds(0.5f);
            
            InputWrapper.SetDisable(1);
            // Points at the room of the first module and returns once it is manned.
            yield return StartCoroutine(ShowHintPointerAtRoom(Game.Current.Team.Ship.Modules[0].Room, true, 3));
            InputWrapper.SetDisable(255);
            yield return new WaitForSeconds(1);
            
            InputWrapper.SetDisable(1);
            HideHintMessage();
            
            yield return new WaitForSeconds(1);
        }
        
        yield return StartCoroutine(ShowHintMessage("Now let's blast them up, Commander.", -1));
        HideHintMessage();
        
        // Finish tutorial        
        InputWrapper.SetEnable(255);
        // All input and the camera focus are released before the run is marked finished.
        CameraSplit.Current.UnlockCameraFocus();
        
        IsTutorialFinish = true;
    }

    /// <summary>
    /// Starts the coroutine by name only when its running flag is false. Unity runs a started
    /// coroutine up to its first yield before StartCoroutine returns, so the coroutine's own first
    /// step has set the flag by then.
    /// </summary>
    void StartCoroutine__PUEB_ExecuteAfterMaintenanceDone()
    {
        if(mIsCoroutine__PUEB_ExecuteAfterMaintenanceDone_Running)
            return;
        StartCoroutine("__PUEB_ExecuteAfterMaintenanceDone");
    }

    /// <summary>
    /// Stops by name and clears the flag, since a stopped coroutine never reaches its own reset.
    /// </summary>
    void StopCoroutine__PUEB_ExecuteAfterMaintenanceDone()
    {
        if(mIsCoroutine__PUEB_ExecuteAfterMaintenanceDone_Running == false)
            return;
        StopCoroutine("__PUEB_ExecuteAfterMaintenanceDone");
        mIsCoroutine__PUEB_ExecuteAfterMaintenanceDone_Running = false;
    }

    /// <summary>
    /// Waits while the team is in maintenance and then stops UseMaintenanceTutorial by name. Update
    /// started that tutorial by string, so the string form of StopCoroutine matches it. Afterwards
    /// it releases the scene lock, allows saving, clears the pointer and message, and marks the run
    /// finished.
    /// </summary>
    System.Collections.IEnumerator __PUEB_ExecuteAfterMaintenanceDone()
    {
        mIsCoroutine__PUEB_ExecuteAfterMaintenanceDone_Running = true;
        
        while(MaintenanceManager.Current.IsTeamInMaintenance(Game.Current.Team.ReferenceGuid))
            yield return null;

        // HideMaintenanceHint
        StopCoroutine("UseMaintenanceTutorial");
        Battle.Current.UnlockChangeScene();
        Game.Current.IsAllowSaveData = true;
        mHintPointer.Detach();
        HideHintMessage();
        IsTutorialFinish = true;

        mIsCoroutine__PUEB_ExecuteAfterMaintenanceDone_Running = false;
    }

    /// <summary>
    /// The central restock time is set to DateTime.MinValue before the hints, then the player is
    /// guided into the Adventure Book.
    /// </summary>
    IEnumerator AdventureBookUpdateDailyTask()
    {
        BeaconShop.CentralRestockTime = System.DateTime.MinValue;

        yield return StartCoroutine(ShowHintMessage("Your [00ffff]Adventure Book[-] is now unlocked. Tap the button to access it.", -1, 0.1875f, false));
        yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.BttnShare, 3));
        HideHintMessage();

        // Waits until a page is open and it is the Adventure Book.
        while(InGameMenuController.Current.CurrentPage == null
                || InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.AdventureBook)
        {
            yield return null;
        }
        
        (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).ChangeMode(1);

        // ChangeMode is called with 1 here; the three similar coroutines below use 4, 3 and 2,
        // each paired with a different tab button.
        NGUIButtonEvent dailyTapButton = (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).BttnTabDailyMission;
        // The pointer points at the tab's sprite with PointAt and no callback; the tapped messages
        // drive the step, and Detach ends it.
        mHintPointer.LocalPositionOffsetForButton = new Vector3(0, 175, 0);
        mHintPointer.PointAt(dailyTapButton.GetComponent<UISprite>(), 2);
        yield return StartCoroutine(ShowHintMessage("Here is a list of all [00ffff]Daily Missions[-] that are currently available.", -1));
        yield return StartCoroutine(ShowHintMessage("When you complete your mission, you can claim your reward here.", -1));
        yield return StartCoroutine(ShowHintMessage("Please note that your daily mission will be reset everyday.", -1));
        yield return StartCoroutine(ShowHintMessage("Now, let's go back to your ship.", -1));
        HideHintMessage();

        mHintPointer.Detach();

        yield return new WaitForSeconds(0.5f);
        // Input is fully enabled, then the run finishes only when the scene is back in Battle
        // mode.
        InputWrapper.SetEnable(255);
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Same flow as the daily-task version, with mode 4 and the bounty tab, and without the restock
    /// reset.
    /// </summary>
    IEnumerator AdventureBookUpdateBountyTask()
    {
        yield return StartCoroutine(ShowHintMessage("Your [00ffff]Adventure Book[-] has been updated. Tap the button to access it.", -1, 0.1875f, false));
        yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.BttnShare, 3));
        HideHintMessage();

        while(InGameMenuController.Current.CurrentPage == null
                || InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.AdventureBook)
        {
            yield return null;
        }

        (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).ChangeMode(4);
        NGUIButtonEvent bountyTapButton = (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).BttnTabBountyHunter;

        mHintPointer.LocalPositionOffsetForButton = new Vector3(0, 175, 0);
        mHintPointer.PointAt(bountyTapButton.GetComponent<UISprite>(), 2);
        yield return StartCoroutine(ShowHintMessage("[00ffff]Bounty Hunter[-] missions are now available.", -1));
        yield return StartCoroutine(ShowHintMessage("Here, you can claim your reward for defeating enemy in the Bounty list.", -1));
        HideHintMessage();
        mHintPointer.Detach();
        
        yield return new WaitForSeconds(0.5f);
        InputWrapper.SetEnable(255);
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Same flow, with mode 3 and the treasure tab.
    /// </summary>
    IEnumerator AdventureBookUpdateTreasureTask()
    {
        yield return StartCoroutine(ShowHintMessage("You've found a new [00ffff]Treasure[-]. Tap the Adventure Book button to learn more.", -1, 0.1875f, false));
        yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.BttnShare, 3));
        HideHintMessage();

        while(InGameMenuController.Current.CurrentPage == null
                || InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.AdventureBook)
        {
            yield return null;
        }

        (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).ChangeMode(3);
        NGUIButtonEvent treasureTapButton = (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).BttnTabTreasure;
        
        mHintPointer.LocalPositionOffsetForButton = new Vector3(0, 175, 0);
        mHintPointer.PointAt(treasureTapButton.GetComponent<UISprite>(), 2);
        yield return StartCoroutine(ShowHintMessage("Your [00ffff]Treasure[-] list is now available.", -1));
        yield return StartCoroutine(ShowHintMessage("These items are very rare and valuable.", -1));
        yield return StartCoroutine(ShowHintMessage("They are scattered around the universe.", -1));
        yield return StartCoroutine(ShowHintMessage("Find and collect them to claim your rewards.", -1));
        HideHintMessage();
        mHintPointer.Detach();
        
        yield return new WaitForSeconds(0.5f);
        InputWrapper.SetEnable(255);
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Same flow, with mode 2 and the location tab.
    /// </summary>
    IEnumerator AdventureBookUpdateLocationTask()
    {
        yield return StartCoroutine(ShowHintMessage("New mission list, [00ffff]Location[-], is now available. Tap the button to learn more.", -1, 0.1875f, false));
        yield return StartCoroutine(ShowHintPointerAt(BattleUI.Current.BttnShare, 3));
        HideHintMessage();

        while(InGameMenuController.Current.CurrentPage == null
                || InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.AdventureBook)
        {
            yield return null;
        }

        (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).ChangeMode(2);
        NGUIButtonEvent locationTapButton = (InGameMenuController.Current.CurrentPage as AdventureBookUIPage).BttnTabLocation;

        mHintPointer.LocalPositionOffsetForButton = new Vector3(0, 175, 0);
        mHintPointer.PointAt(locationTapButton.GetComponent<UISprite>(), 2);
        yield return StartCoroutine(ShowHintMessage("[00ffff]Location[-] shows you a list of all hidden places around the universe.", -1));
        yield return StartCoroutine(ShowHintMessage("The whereabouts of these places are still unknown.", -1));
        yield return StartCoroutine(ShowHintMessage("Discover them to claim your rewards.", -1));
        HideHintMessage();
        mHintPointer.Detach();
        
        yield return new WaitForSeconds(0.5f);
        InputWrapper.SetEnable(255);
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;
            
        IsTutorialFinish = true;
    }

    /// <summary>
    /// Teaches saving crew positions and sending crew back. It needs at least two crew on board and
    /// holds the scene lock until the end.
    /// </summary>
    IEnumerator CrewLocationTutorial()
    {
        // Unconscious crew are revived first, so the moves below work on active crew.
        Battle.Current.Team.ReviveAllUnconciousCrews();

        Battle.Current.LockChangeScene();

        InputWrapper.SetDisable(255);
        
        yield return StartCoroutine(ShowHintMessage("Now we have many crew members on board, Commander.", -1));
        yield return StartCoroutine(ShowHintMessage("I suggest that you should assign battle positions to them.", -1));
        HideHintMessage();

        yield return new WaitForSeconds(1);
        
        yield return StartCoroutine(ShowHintMessage("Move your crew to any room you want and tap this button to [00ffff]save[-] their positions.", -1, 0.1875f, false));
        mHintPointer.LocalPositionOffsetForButton = new Vector3(100f, 100f, 0f);

        NGUIButtonEvent saveCrewButton = BattleUI.Current.CrewMarkPositionButton;
        NGUIButtonEvent resetCrewButton = BattleUI.Current.CrewResetPositionButton;
        
        // The reset button stays off until the crew have been moved away.
        resetCrewButton.enabled = false;

        // This helper also calls SetEnable(1), so the player can move crew while the save button
        // is pointed at.
        yield return StartCoroutine(ShowHintPointerAt_notLockInput(saveCrewButton, 0));

        // After the save button is tapped, 2.5 s pass before the save button is disabled.
        yield return new WaitForSeconds(2.5f);

        saveCrewButton.enabled = false;

        HideHintMessage();
        yield return StartCoroutine(ShowHintMessage("Well done Commander!", -1));
        yield return StartCoroutine(ShowHintMessage("Next, let's learn how to send your crew back to their saved positions.", -1));
        yield return StartCoroutine(ShowHintMessage("First, I will send your crew out of their saved positions.", -1));
        HideHintMessage();

        InputWrapper.SetDisable(255);

        // Uses the first two crew on board; index 1 must exist.
        var c1 = Battle.Current.Team.CrewsOnBoard[0];
        var c2 = Battle.Current.Team.CrewsOnBoard[1];

        // Find empty room
        Room r1 = null;
        Room r2 = null;
        // Picks the first two rooms with no crew in them. For example, with rooms A (occupied), B,
        // C and D, r1 is B and r2 is C. With fewer empty rooms, r2 or both stay null and those
        // moves are skipped.
        for(int i = 0; i < Battle.Current.Team.Ship.Rooms.Count; i++)
        {
            var room = Battle.Current.Team.Ship.Rooms[i];
            var unempty = false;
            foreach(var crew in Battle.Current.Team.CrewsOnBoard)
            {
                if(crew.Block.Room == room)
                {
                    unempty = true;
                    break;
                }
            }
            if(unempty)
                continue;
            
            if(r1 == null)
            {
                r1 = room;
            }
            else if(r2 == null)
            {
                r2 = room;
                break;
            }
        }
        
        // Move crew and wait until they are move.
        if(r1 != null)
        {
            c1.MoveTo(r1.Blocks[0]);
        }
        if(r2 != null)
        {
            c2.MoveTo(r2.Blocks[0]);
        }

        // Each crew move gets its own 3 s budget, spent in 0.1 s steps, so roughly thirty waits
        // before giving up.
        float timeout = 3.0f;
        if(r1 != null)
        {
            while(c1.Block.Room != r1 && timeout > 0)
            {
                yield return new WaitForSeconds(0.1f);
                timeout -= 0.1f;
            }
        }
        if(r2 != null)
        {
            timeout = 3.0f;
            while(c2.Block.Room != r2 && timeout > 0)
            {
                yield return new WaitForSeconds(0.1f);
                timeout -= 0.1f;
            }
        }

        // Unlock button
        resetCrewButton.enabled = true;
        // Only layer 1 is enabled for the reset-button step.
        InputWrapper.SetEnableOnly(1);

        mHintPointer.LocalPositionOffsetForButton = new Vector3(100f, 100f, 0f);
        yield return StartCoroutine(ShowHintMessage("Now, tap this button to [00ffff]send your crew back[-] to their saved positions.", -1, 0.1875f, false));
        yield return StartCoroutine(ShowHintPointerAt(resetCrewButton, 0));

        yield return new WaitForSeconds(0.5f);

        HideHintMessage();
        yield return StartCoroutine(ShowHintMessage("Good! Now we are ready.", -1));
        yield return StartCoroutine(ShowHintMessage("Let's continue our task, Commander.", -1));
        HideHintMessage();

        // Both buttons and full input come back here, and the scene is unlocked.
        saveCrewButton.enabled = true;
        InputWrapper.SetEnable(255);
        CameraSplit.Current.UnlockCameraFocus();
        Battle.Current.UnlockChangeScene();

        IsTutorialFinish = true;
    }
    
    /// <summary>
    /// Guides docking at the Hangar, moving a crew member and a module to the new ship, and
    /// launching it. It needs at least one crew member and one cargo item in the Hangar, otherwise
    /// it re-enables the shop or hangar button and finishes.
    /// </summary>
    IEnumerator UseHangarTutorial()
    {
        yield return null;

        // disable navigation button in battle ui
        BattleUI.Current.BttnShopOrHangar.enabled = false;

        bool isExistingCrewInHangar = Hangar.Current.NumberOfTotalCrews > 0;
        bool isExistingEnoughItemInCargo = Hangar.Current.Cargo.GetNumberOfTotalItems() >= 1;

        if(isExistingCrewInHangar == false || isExistingEnoughItemInCargo == false)
        {
            // Can not found enough element for doing tutorial
            BattleUI.Current.BttnShopOrHangar.enabled = true;
            IsTutorialFinish = true;
            yield break;
        }
        
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(0.5f);
        
        // Switches to Battle mode when needed, waits for it, and then waits another 0.75 s.
        if(Battle.Current.Mode != Battle.SceneMode.Battle)
            Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;
        yield return new WaitForSeconds(0.75f);
    
        // Dock
        // ======================================================================================================================
        yield return StartCoroutine(ShowHintMessage("Congratulation! We've arrived at the [00ffff]Hangar[-].", -1));
        yield return StartCoroutine(ShowHintMessage("At the [00ffff]Hangar[-] you get free ship repairs and free missile refills.", -1));
        
        // Repairs only what is needed: the first flag is set when there is hull damage, the second
        // when missiles are below the magazine size.
        if(Battle.Current.Team.Ship.HealthDamages > 0 || Battle.Current.Team.Missiles < Battle.Current.Team.Ship.MagazineSize)
        {
            // Wait repairing
            Game.Current.RepairCurrentShip((Battle.Current.Team.Ship.HealthDamages > 0), (Battle.Current.Team.Missiles < Battle.Current.Team.Ship.MagazineSize));
            yield return new WaitForSeconds(0.2f);
        }

        yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]Hangar[-] button to dock our ship.", -1, 0.1875f, false));
        yield return StartCoroutine(ShowHintPointerAtButton__notReceivePressedEvent(BattleUI.Current.BttnShopOrHangar, 3));
        HideHintMessage();

        // The button is enabled and clicked by simulation after the pointer wait, as with the
        // Starmap button.
        BattleUI.Current.BttnShopOrHangar.enabled = true;
        BattleUI.Current.BttnShopOrHangar.SimulateClickEvent(true);
        // Back is disabled while in the Hangar pages and enabled only for the steps that need it.
        InGameMenuController.Current.NavigationPanel.BttnBack.enabled = false;

        // Practice: Manage ship/crew/cargo
        // ======================================================================================================================
        yield return new WaitForSeconds(0.1f);
        
        // Wait menu
        while(InGameMenuController.Current.CurrentPage == null)
            yield return null;
        // Polls until the ship management page is current.
        while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.HangarShipMng)
            yield return null;
        
        var hangarShipMngUIPage = (InGameMenuController.Current.CurrentPage as HangarShipMngUIPage);

        var selectedTeam = hangarShipMngUIPage.CurrentSelectedTeam;

        // Launch and all other page buttons are off, and each step enables just the button it
        // points at.
        hangarShipMngUIPage.DisableLaunchButton();
        hangarShipMngUIPage.DisableAllButton();
        
        yield return StartCoroutine(ShowHintMessage("Welcome to the [00ffff]Hangar[-]", -1));
        yield return StartCoroutine(ShowHintMessage("In here we can manage our [00ffff]ships[-], [00ffff]crews[-] and [00ffff]cargos[-].", -1));
        
        // Move to new ship
        hangarShipMngUIPage.BttnMoveRight.enabled = true;
        // Only the move-right arrow is enabled for this step.
        yield return StartCoroutine(ShowHintMessage("Tap the arrow to see your new ship, the [00ffff]Almaz[-]!", -1, 0.1875f, false));
        var bttnRightArrow = (InGameMenuController.Current.CurrentPage as HangarShipMngUIPage).BttnMoveRight;
        yield return StartCoroutine(ShowHintPointerAt(bttnRightArrow, 3));
        hangarShipMngUIPage.DisableAllButton();
        
        HideHintMessage();
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(1);
        // After one second of full lock, SetDisable(1) is called before the crew step.
        InputWrapper.SetDisable(1);
        
        yield return StartCoroutine(ShowHintMessage("Now, let's pick up a [00ffff]crew member[-].", -1));
        
        // Access transfer page
        hangarShipMngUIPage.BttnCrewTransfer.enabled = true;
        // Message offset 0.35 for the Crew Transfer step.
        yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]Crew Transfer[-] button.", -1, 0.35f, false));
        yield return StartCoroutine(ShowHintPointerAt(hangarShipMngUIPage.BttnCrewTransfer, 3));
        HideHintMessage();
        
        hangarShipMngUIPage.DisableAllButton();

        // Wait crew transfer page
        while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.HangarCrewTransfer)
            yield return null;
        
        var crewTransferPage = (InGameMenuController.Current.CurrentPage as CrewTransferUIPage);
        
        // NOTE: Using UI swipe gesture to show how to move crew
        yield return StartCoroutine(ShowHintMessage("The upper panel shows your ship’s contents, the lower shows the Hangar's.", -1));
        yield return StartCoroutine(ShowHintMessage("Try dragging a [00ffff]crew[-] member from the Hangar to the ship.", -1, 0.12f, false));

        // The Hangar crew at index 0 is captured; the loop below waits until a different crew
        // member sits at index 0.
        CrewData firstCrew = Hangar.Current.GetCrewDataAt(0);
        crewTransferPage.Tutorial_ForceMoveToShip(); // hack
        // Direction 3 is set before the swipe hint from the Hangar crew to the ship panel.
        mHintPointer01.SetPointerDirection(3);
        mHintPointer01.ShowUISwipeGestureHintBetween( crewTransferPage.Tutorial_GetHangarCrew(),
                                                        crewTransferPage.Tutorial_GetShipPanel(), 
                                                        new Vector3(30, -100f, 0f), null);
        
        // wait until player move crew proper, the 'firstCrew' will be removed easily
        while(Hangar.Current.GetCrewDataAt(0) == firstCrew)
            yield return null;

        // The Hangar table scroll view is enabled after the crew member has moved.
        crewTransferPage.hangarTable.scrollView.enabled = true;
    
        mHintPointer01.Detach();
        HideHintMessage();

        // Show the new gachapon badge
        PlayerPrefsWrapper.ShowNewGachaponBadge = true;

        // The next step locks both tables, so no further drags happen on this page.
        yield return StartCoroutine(ShowHintMessage("You can also move crew back to the Hangar the same way.", -1));

        // Lock dragging page to hangar page
        crewTransferPage.LockAllTable();
        
        // Go back
        InGameMenuController.Current.NavigationPanel.BttnBack.enabled = true;
        yield return StartCoroutine(ShowHintMessage("Let's go back to the Hangar screen.", -1, 0.1875f, false));
        yield return StartCoroutine(ShowHintPointerOn(InGameMenuController.Current.NavigationPanel.BttnBack, 3));
        HideHintMessage();

        // Back is enabled for one tap, then disabled again once the ship management page is
        // current.
        while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.HangarShipMng)
            yield return null;
        
        // Prevent going back to HangarFirst instead of HangarShipMng
        InGameMenuController.Current.NavigationPanel.BttnBack.enabled = false;
        yield return StartCoroutine(ShowHintMessage("Next, you can also move [00ffff]modules[-] to the ship.", -1));

        // Go to cargo
        yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]Cargo[-] button.", -1, 0.35f, false));
        // Only the Cargo button is enabled for this step.
        hangarShipMngUIPage.BttnHangarCargo.enabled = true;
        yield return StartCoroutine(ShowHintPointerAt(hangarShipMngUIPage.BttnHangarCargo, 3));
        hangarShipMngUIPage.DisableAllButton();
        HideHintMessage();

        // Wait cargo page
        while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.HangarCargoMng)
            yield return null;
        
        var hangarCargoPage = (InGameMenuController.Current.CurrentPage as HangarCargoMngUIPage);
        // The early check guaranteed at least one cargo item, so index 0 exists here; its Name
        // goes into the message.
        Item firstModule = Hangar.Current.Cargo.GetItemAt(0);
        
        yield return StartCoroutine(ShowHintMessage("Drag the [00ffff]" + firstModule.Name + "[-] module to the ship.", -1, 0.12f, false));
        hangarCargoPage.Tutorial_ForceMoveCloak(); // hack
        mHintPointer01.ShowUISwipeGestureHintBetween( hangarCargoPage.Tutorial_GetCloakModule(),
                                                        hangarCargoPage.Tutorial_GetShipPanel(),
                                                        new Vector3(46f, -90f, 0), null);
        
        // Ends when the Hangar cargo item at index 0 is no longer the captured module.
        while(Hangar.Current.Cargo.GetItemAt(0) == firstModule) // Wait
            yield return null;
        
        hangarCargoPage.hangarTable.scrollView.enabled = true;
        
        mHintPointer01.Detach();
        HideHintMessage();

        // Go to shipmng page
        hangarCargoPage.LockAllTable();
        yield return StartCoroutine(ShowHintMessage("Almaz is now fully equipped. Let's go back to Hangar.", -1, 0.1875f, false));
        
        InGameMenuController.Current.NavigationPanel.BttnBack.enabled = true;
        yield return StartCoroutine(ShowHintPointerOn(InGameMenuController.Current.NavigationPanel.BttnBack, 3));
        InGameMenuController.Current.NavigationPanel.BttnBack.enabled = false;
        HideHintMessage();
        
        // Wait back to hangar
        while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.HangarShipMng)
            yield return null;
        
        // All crew are moved to the new team while the ship management page is current.
        hangarShipMngUIPage.TransferAllCrewToNewTeam();
        
        yield return StartCoroutine(ShowHintMessage("For your convenience, I have transferred all crew members to Almaz.", -1));
        yield return StartCoroutine(ShowHintMessage("Now, it's time to launch the ship.", -1));
        
        yield return new WaitForSeconds(0.5f);
        // Launch is enabled half a second after the messages.
        hangarShipMngUIPage.EnableLaunchButton();

        // Launch new ship
        if(Battle.Current.Mode == Battle.SceneMode.Menu
            && InGameMenuController.Current.CurrentPage.PageType == UIPage.MenuPageType.HangarShipMng)
        {
            // Shown only if the scene is still in Menu mode on the ship management page; otherwise
            // the tutorial goes straight to the Battle wait.
            yield return StartCoroutine(ShowHintMessage("Tap the [00ffff]Launch[-] button.", -1, 0.35f, false));
            yield return StartCoroutine(ShowHintPointerAt(hangarShipMngUIPage.BttnUseThisShip, 3));
            HideHintMessage();
            hangarShipMngUIPage.EnableAllButton();
        }


        // Wait battle
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;
    
        // ReEbable back button
        InGameMenuController.Current.NavigationPanel.BttnBack.enabled = true;
        // Waits for the Battle dialog coroutine to complete before the crew badge and the finished
        // flag.
        yield return StartCoroutine(Battle.Current.ShowGoToHangarButtonTutorialDialog());
        
        // Add new crew badge to see
        PlayerPrefsWrapper.AddNewCrewBadge("FRANCIS");
        
        IsTutorialFinish = true;
        BellaRo.JALRATOAdjustHelper.TRACK_EVENT_HANGAR_TUTORIAL_COMPLETED();
    }

    /// <summary>
    /// Kept so a Begin with this name still finishes at once.
    /// </summary>
    [System.Obsolete("Mark as obsoleted since version 1.6.0 we do not need player to register...")]
    IEnumerator RegisterPlayer()
    {
        Debug.Log("Do not need to register since version 1.6.0");
        IsTutorialFinish = true;
        yield break;
    }

    /// <summary>
    /// Shows one tapped message, locks input for a second, then enables only layer 1.
    /// </summary>
    System.Collections.IEnumerator MessageFromCIC()
    {
        Debug.Log("Show message from CIC");
        
        yield return null;
        yield return StartCoroutine(ShowHintMessage("We received an urgent message from the Commander-in-chief.", -1));
        
        HideHintMessage();
        InputWrapper.SetDisable(255);
        yield return new WaitForSeconds(1);
        InputWrapper.SetEnableOnly(1);
        
        IsTutorialFinish = true;
     }

    /// <summary>
    /// Shows the offer one frame after starting and finishes immediately.
    /// </summary>
    IEnumerator ShowSpecialOfferAds()
    {
        Debug.Log("Show Special Offer Ads");

        yield return null;
        
        SpecialOfferManager.Current.ShowSpecialOfferAds();
        
        IsTutorialFinish = true;
    }
    
    /// <summary>
    /// This and the similar notices below use a 5 s timeout without a tap, then wait 4 s. Each step
    /// therefore moves on about a second before its message times out.
    /// </summary>
    IEnumerator MissileTutorial()
    {
        yield return StartCoroutine(ShowHintMessage("[00ffff]Missile[-] weapon [00ff00]bypasses[-] enemy shield.", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);

        IsTutorialFinish = true;
    }

    IEnumerator FireTutorial()
    {
        yield return StartCoroutine(ShowHintMessage("We can [00ffff]extinguish[-] a fire by sending a crew member to that room.", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);

        IsTutorialFinish = true;
    }

    IEnumerator CloakingTutorial()
    {
        yield return StartCoroutine(ShowHintMessage("This enemy ship has a [00ffff]cloaking device[-].", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);
        
        yield return StartCoroutine(ShowHintMessage("We are likely to [ff0000]miss[-] if we fire while the ship is [00ffff]cloaked[-].", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);
        
        IsTutorialFinish = true;
    }

    IEnumerator IceGasTutorial()
    {
        yield return StartCoroutine(ShowHintMessage("The [00ffff]Ice weapon[-] blocks movement to and from the room while the [00ffff]Gas weapon[-] makes crew members fall asleep.", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);

        IsTutorialFinish = true;
    }

    IEnumerator BeamTutorial()
    {
        yield return StartCoroutine(ShowHintMessage("This enemy has a [00ffff]Beam[-] weapon. It is very powerful.", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);

        yield return StartCoroutine(ShowHintMessage("Best way to handle it is by [00ffff]Cloaking[-] right before it fire.", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);

        IsTutorialFinish = true;
    }

    IEnumerator BombTutorial()
    {
        yield return StartCoroutine(ShowHintMessage("The [00ffff]Bomb[-] causes [ff0000]critical damage[-] to your [00ffff]crew[-].", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);

        yield return StartCoroutine(ShowHintMessage("The best way to handle it is to keep your [00ffff]crew[-] away from the [00ffff]Bomb[-].", 5, 0.1875f, false));
        yield return new WaitForSeconds(4);

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Locks input and plays the repair sound with a 2 s message. After 3.5 s it shows a tapped
    /// message, then re-enables input and the shop or hangar button.
    /// </summary>
    IEnumerator StargateTutorial()
    {
        yield return null;

        InputWrapper.SetDisable(255);
        SystemAudio.Instance.RepairNow();
        yield return StartCoroutine(ShowHintMessage("[ New [00FFFF]area[-] unlocked ]", 2, 0.1875f, false));
        yield return new WaitForSeconds(3.5f);

        yield return StartCoroutine(ShowHintMessage("Now you can use the [00ffff]Star Gate[-] to travel to other sectors and areas.", -1));

        HideHintMessage();
        InputWrapper.SetEnable(255);
        BattleUI.Current.BttnShopOrHangar.enabled = true;

        IsTutorialFinish = true;
    }

    /// <summary>
    /// Same opening as StargateTutorial, without the second message.
    /// </summary>
    IEnumerator WolfGateTutorial()
    {
        yield return null;

        InputWrapper.SetDisable(255);
        SystemAudio.Instance.RepairNow();
        yield return StartCoroutine(ShowHintMessage("[ New [00FFFF]area[-] unlocked ]", 2, 0.1875f, false));
        yield return new WaitForSeconds(3.5f);

        HideHintMessage();
        InputWrapper.SetEnable(255);
        BattleUI.Current.BttnShopOrHangar.enabled = true;

        IsTutorialFinish = true;
    }
    
    /// <summary>
    /// Sets checkScrollTutorialFinish and logs; the method is public so other components can report
    /// that scrolling is done.
    /// </summary>
    public void AfterScrollFinish()
    {
        checkScrollTutorialFinish = true;
        Debug.Log("SpringPanel : Finish");
    }

    /// <summary>
    /// Restocks the first shop, places a gun at the first slot, then guides opening the Store, the
    /// item detail, the purchase and its confirmation. This method does not set IsTutorialFinish on
    /// the purchase path; the confirm dialog's callback starts ShopTutorial_Ending, which does.
    /// </summary>
    IEnumerator ShopTutorial()
    {
        yield return null;
        BattleUI.Current.BttnShopOrHangar.enabled = false;
        
        // Lock jump button
        InputWrapper.SetDisable(255);
        
        // Stop play ambient sound
        StarMapController.Instance.StopAmbientSound();
        
        // Replace item in shop
        Beacon beacon = Beacon.Empty;
        // The static beacon named "FirstShop" identifies the shop.
        StaticBeaconManager.Current.TryGetStaticBeacon("FirstShop", out beacon);
        int sector = Game.Current.CurrentPlayerProfile.Sector;
        int galaxy = Game.Current.CurrentPlayerProfile.Galaxy;
        // The shop for the current sector and galaxy is fetched or created, restocked and saved.
        // Then the item at the first slot is replaced and the shop is saved again, so the
        // replacement is stored too.
        BeaconShop shop = BeaconShop.GetOrCreateShop(sector, galaxy, beacon);
        BeaconShop.UpdateCentralRestockTime();
        shop.UpdateLastRestockTime();
        shop.Restock();
        BeaconShop.SaveShop(sector, galaxy, beacon, shop);
        // The returned item is kept in gunItem for the install dialog text and cleared by the
        // dialog callback.
        gunItem = shop.ReplaceItemInShop(0, 1, 0);
        BeaconShop.SaveShop(sector, galaxy, beacon, shop);
        
        // Open store
        if(InGameMenuController.Current.CurrentPage == null)
        {
            // The Store is opened through the pointer only when no menu page is open; otherwise
            // the tutorial goes straight to waiting for the Shop page.
            yield return new WaitForSeconds(0.5f);
            yield return StartCoroutine(ShowHintMessage("Welcome to the [00ffff]Store[-]! You can buy modules to upgrade your ship here.", -1));                

            yield return StartCoroutine(ShowHintMessage("Tap [00ffff]Store[-] to enter the Store.", -1, 0.1875f, false));
            yield return StartCoroutine(ShowHintPointerAtButton__notReceivePressedEvent(BattleUI.Current.BttnShopOrHangar, 3));
            HideHintMessage();
            
            BattleUI.Current.BttnShopOrHangar.enabled = true;
            // The Store button is enabled and clicked by simulation after the pointer wait.
            BattleUI.Current.BttnShopOrHangar.SimulateClickEvent(true);
            
            while(InGameMenuController.Current.CurrentPage == null)
                yield return null;
        
            HideHintMessage();
        }
        
        // Wait for Ship Store UI Page
        while(InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.Shop)
            yield return null;
        
        // The purchase steps need a free cargo slot; with none, the tutorial only waits for Battle
        // mode.
        if (Game.Current.Team.Ship.Cargo.GetNumberOfAvailableSlots() > 0)
        {
            InputWrapper.SetDisable(255);

            ShopUIPage shopPage = InGameMenuController.Current.CurrentPage as ShopUIPage;
            StoreTableViewCellController firstItem = null;

            //  Point on new item
            yield return StartCoroutine(ShowHintMessage("The [00ffff]Gun[-] module here is better than the one we currently have. Let's buy it!", -1, 0.1f, false));
            // Polls each frame until the cell at 0, 0 exists.
            while (firstItem == null && shopPage != null)
            {
                firstItem = shopPage.GetItemCellAt(0, 0);
                yield return null;
            }

            // Disable scroll
            shopPage.SetScroll(false);
            // The cell's buy button is off while the cell is pointed at and enabled once the
            // detail page opens.
            firstItem.DisableBuyButton();

            // The store-cell overload with offset (0, -80, -10).
            yield return StartCoroutine(ShowHintPointerAt__notReceivePressedEvent(firstItem, new Vector3(0, -80, -10), 3));
            HideHintMessage();

            // Open item detail
            firstItem.SimulateClickEvent(true);
            // Scroll is turned back on after the simulated click on the cell.
            shopPage.SetScroll(true); // Enable scroll (open done)
            // The detail page must be current before its buy button is read.
            while (InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.ItemDetail)
                yield return null;

            // Wait for item detail page
            firstItem.EnableBuyButton();
            // Only layer 1 is enabled while the buy button is pointed at.
            InputWrapper.SetEnableOnly(1);
            var itemDetailPage = InGameMenuController.Current.CurrentPage as ItemDetailUIPage;

            // Point at item detail
            yield return StartCoroutine(ShowHintPointerAt(itemDetailPage.BttnBuyItem, 3));
            HideHintMessage();

            // Tap buy button
            InputWrapper.SetDisable(255);

            // We need to wait a little bit to make the pointer is registered
            yield return new WaitForSeconds(1.0f);
            // After a one-second full lock, only layer 1 comes back, and the confirm button is
            // read from the dialog.
            InputWrapper.SetEnableOnly(1);
            var bttnConfirm = ConfirmDialogUI.GetConfirmButton();

            // The pointer wait ends on the confirm tap; the loop below then waits for the Shop
            // page to return.
            yield return StartCoroutine(ShowHintPointerAt(bttnConfirm, 3));
            HideHintMessage();

            // Wait until buy done
            while (InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.Shop)
                yield return null;

            (InGameMenuController.Current.CurrentPage as ShopUIPage).RefreshShopUI();

            InputWrapper.SetDisable(255);
            // After one second of locked input, a yes or no dialog offers to install gunItem and
            // reports the answer to OnConfirmGoToModuleInstallAfterBuyNewItem.
            yield return new WaitForSeconds(1.0f);

            // Equip ship gun
            ConfirmDialogUI.Instance.Show(string.Format("You got a new module [00FFFF]{0}[-]!\nDo you want to install it now?", gunItem.Name)
                                          , ConfirmDialogUI.ConfirmTemplate.Regular
                                          , OnConfirmGoToModuleInstallAfterBuyNewItem
                                          , ConfirmDialogUI.ButtonOptions.YesNo);
        }
        else
        {
            // With a full cargo the buy steps are skipped; the run ends once the scene returns to
            // Battle mode.
            Debug.Log("[Tutorial] Player ship cargo is already full. Skip buy module tutorial.");
            
            // We still need to wait for turorial until battle mode
            while(Battle.Current.Mode != Battle.SceneMode.Battle)
                   yield return null;
            
            InputWrapper.SetEnable(255);
            IsTutorialFinish = true;
        }
    }

    /// <summary>
    /// Started by the dialog callback. If the player agreed to install, it first waits for the
    /// install page; either way it then waits for Battle mode, enables all input and finishes.
    /// </summary>
    IEnumerator ShopTutorial_Ending()
    {
        yield return null;

        if(_IsPlayerAgreeToEquipGun)
        {
            // Wait until player got to the module install page
            while (InGameMenuController.Current.CurrentPage.PageType != UIPage.MenuPageType.ModuleInstall)
                yield return null;

            // The same SetEnable(255) follows the Battle wait as well.
            InputWrapper.SetEnable(255);
            while(Battle.Current.Mode != Battle.SceneMode.Battle)
                yield return null;

            // Wait for finish tutorial
            InputWrapper.SetEnable(255);
        }
        else
        {
            while(Battle.Current.Mode != Battle.SceneMode.Battle)
                yield return null;

            InputWrapper.SetEnable(255);
        }

        IsTutorialFinish = true;
    }

    /// <summary>
    /// These three short coroutines wait for Battle mode and run _showHintAtJumpButton with their
    /// own message text.
    /// </summary>
    IEnumerator ShopTutorial_To_Next()
    {
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;
        
        yield return StartCoroutine(_showHintAtJumpButton("Let's continue our mission."));
        
        IsTutorialFinish = true;
    }
    
    IEnumerator ShowHintPointerAtBridge()
    {
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;

        yield return StartCoroutine(_showHintAtJumpButton("Tap the [00ffff]Starmap[-] to access the Starmap."));
        
        IsTutorialFinish = true;
    }

    IEnumerator ShowHintPointerGoToShop()
    {
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;
        
        yield return StartCoroutine(_showHintAtJumpButton("Let's open [00ffff]Starmap[-] and go to the [00ffff]Store[-]."));
        
        IsTutorialFinish = true;
    }
    
    /// <summary>
    /// Makes sure the bridge is enabled and manned, then points at the bridge task button and waits
    /// for StarMap mode. Callers already waited for Battle mode, so the first loop normally passes
    /// at once.
    /// </summary>
    IEnumerator _showHintAtJumpButton(string hintText)
    {
        while(Battle.Current.Mode != Battle.SceneMode.Battle)
            yield return null;

        // Room 2 is re-enabled here as in UseBridgeTutorial.
        Room room = Game.Current.Team.Ship.FindRoom(2);
        Module bridge = room.Module;
        
        if(room != null)
            room.Module.EnableModule();

        Crew crew = null;
        if(bridge.IsManned == false)
        {
            // Send a crew member to the bridge
            InputWrapper.SetDisable(255);
            // After the full disable, only layer 8 is enabled while the crew member is sent.
            InputWrapper.SetEnableOnly(8);

            yield return StartCoroutine(ShowHintMessage("Send a crew member to manned the [00ffff]bridge[-].", -1, 0.1875f, false));
            
            crew = Game.Current.Team.CrewsOnBoard[0];
            yield return StartCoroutine(ShowHintPointerAt(crew, 3));
            yield return StartCoroutine(ShowHintPointerAtRoom(bridge.Room, true, 3));
            HideHintMessage();

            InputWrapper.SetEnable(255);
        }

        // Polls once a second until the bridge is manned, whether or not the hint branch ran.
        while(bridge.IsManned == false)
            yield return new WaitForSeconds(1);

        NGUIButtonEvent bridgeButton = BattleUI.Current.GetBridgeTaskCard().TaskButton;
        
        // This offset is reset to zero once the Starmap opens.
        mHintPointer.LocalPositionOffsetForButton = new Vector3(100f, 100f, 0f);
        yield return StartCoroutine(ShowHintMessage(hintText, -1, 0.1875f, false));
        // Waits for the click on the pointer; the loop below then waits for StarMap mode.
        yield return StartCoroutine(ShowHintPointerAt(bridgeButton, 0));
        
        // Wait scene transition
        while(Battle.Current.Mode != Battle.SceneMode.StarMap)
            yield return null;
        
        Debug.Log("In starmap");
        HideHintMessage();
        mHintPointer.LocalPositionOffsetForButton = new Vector3(0f, 0f, 0f);
        mHintPointer.Detach();
        
        // The battle input layer is set to 1 and all InputWrapper layers are enabled when the hint
        // ends.
        Battle.Current.SetInputLayer(1);
        InputWrapper.SetEnable(255);
    }

    /// <summary>
    /// Calls the arena manager so the arena becomes available now.
    /// </summary>
    public void ForceArenaOpen()
    {
        BellaRo.Entity.ArenaManager.Instance.MakeAvailableNow();
    }

    /// <summary>
    /// The dialog callback. Yes opens the install page focused on cargo item 0 and the first
    /// module; No closes the menu. Both answers clear gunItem and start ShopTutorial_Ending, which
    /// reads _IsPlayerAgreeToEquipGun to pick its wait.
    /// </summary>
    void OnConfirmGoToModuleInstallAfterBuyNewItem(ConfirmDialogUI.ConfirmDialogResult result)
    {
        if(result.Answer)
        {
            Debug.Log("Yes");
            _IsPlayerAgreeToEquipGun = true;
            mBeginUIPageArg = new ModuleInstallUIPage.ModuleInstallUIPageArgument();
            // Cargo slot 0 is taken as the bought module and cast directly to ModuleItem.
            mBeginUIPageArg.FocusedModuleItem = (ModuleItem)Game.Current.Team.Ship.Cargo.GetItemAt(0);
            mBeginUIPageArg.FocusedRoom = Game.Current.Team.Ship.Modules[0];
            mBeginUIPageArg.IsImmediatelySwitchToModuleViewWhenOpen = true;
            mBeginUIPageArg.Ship = Game.Current.Team.Ship;
            mBeginUIPageArg.OnFinishInstallRewardedModule = null;
            mBeginUIPage = UIPage.MenuPageType.ModuleInstall;
            // The page type and argument are stored in fields before the page is opened.
            InGameMenuController.Current.Open(mBeginUIPage, mBeginUIPageArg);
        }
        else
        {
            _IsPlayerAgreeToEquipGun = false;
            InGameMenuController.Current.Close();
        }

        gunItem = null;
        StartCoroutine(ShopTutorial_Ending());
    }

    // Catherine
    IEnumerator CatherineHint()
    {
        // The message timeout is 10 s but the run finishes after 5, so the message can outlast the
        // tutorial.
        yield return StartCoroutine(ShowHintMessage("Princess Catherine missing spot is at [00ffff]Panthera - Area 01[-].", 10, 0.1875f, false));
        yield return new WaitForSeconds(5);

        IsTutorialFinish = true;
    }

    #endregion Tutorial
#region Variables

    /// <summary>
    /// Set by ShopTutorial from ReplaceItemInShop, read for the install dialog text, and cleared in
    /// the dialog callback.
    /// </summary>
    Item gunItem;
    /// <summary>
    /// Written by the install dialog callback and read by ShopTutorial_Ending.
    /// </summary>
    bool _IsPlayerAgreeToEquipGun = false;
    
    /// <summary>
    /// Set by the dialog callback to the ModuleInstall page type it opens.
    /// </summary>
    UIPage.MenuPageType mBeginUIPage;
    /// <summary>
    /// Built by the dialog callback with the cargo item, room, ship and open options for the
    /// install page.
    /// </summary>
    ModuleInstallUIPage.ModuleInstallUIPageArgument mBeginUIPageArg;

    // Set to 'true' externally once the scroll has finished
    bool checkScrollTutorialFinish = false;

#endregion  
 }
