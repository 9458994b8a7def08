/*
 * Runs the title screen. Start activates Google Play Games and waits for the social login, then
 * StartingAnimationRoutine plays a three-camera intro, wires the buttons and dialog close events,
 * and handles a launch redeem code, the patch-update dialog and the periodic tech-info prompt. The
 * integer mState is shared by the click handlers, the dialog OnClosed callbacks and Update.
 * Handlers act only while it is idle, and a closed dialog passes through kStateTransitDelay and
 * kStateDelay before idle returns. Touch-to-start closes the start tab, fades RootPanel and loads
 * the Preparation scene. The redeem region fetches a code, checks it, marks it redeemed on the
 * server, then grants gems, a module item or a crew.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using BellaRo;
using BellaRo.Entity.Online;
using BellaRo.Entity.AdventureBook;

public class TitleScene : MonoBehaviour {    
    public GameObject TitleSceneUI;
    public GameObject StartTab;
    public GameObject mTouchToStartSprite;
    public GameObject TechnicalInfoDialog;
    public GameObject UpdatePatchDialog;
    public GameObject SettingsDialog;

    public Camera horizontalCamera;
    public GameObject horizontalSequence;
    public TweenPosition horizontalCameraTween;
    public TweenPosition horizontalCharacterTween;

    public Camera verticalCamera;
    public GameObject verticalSequence;
    public TweenPosition verticalCameraTween;
    public TweenPosition verticalCharacterTween;
    public Animation verticalBrightFadeIn;
    public TweenAlpha verticalWhiteTween;
    public Animation verticalLogoShow;

    public Camera titleCamera;
    public TweenAlpha titleWhiteFadeOut;
    public Animation titleLogoForce;
    public TweenSize titleLogoIn;
    public Animation titleCharacterIn;
    public TweenAlpha titleCharacterFadeIn;
    public ParticleSystem titleShootingStars;
    public GameObject titleStartGameZoomEffect;

    public UISprite SpriteStartButtonBg;
    public UISprite SpriteStartButton;

    public NGUIButtonEvent BttnTouchToStart;
    public UIPanel RootPanel;

    public NGUIButtonEvent BttnSettings;
    public NGUIButtonEvent BttnTechInfo;
    public NGUIButtonEvent BttnMoreGames;

    private Animation mAnimation;
    private BellaRoNGUIAnimatedAlpha mTouchToStartAnimatedAlpha;
    private NGUIButtonEvent mTouchToStartButton;

    private TitleSceneSettingsDialog mTitleSceneSettingsDialog;
    private TechnicalInfoDialog mTechnicalInfoDialog;
    private UpdatePatchInfoDialog mUpdatePatchInfoDialog;

    /// <summary>
    /// The state values are not sequential. Update advances kStateTransitDelay (3) and kStateDelay
    /// (4) on its own, while every other non-idle state waits for a dialog callback, a resume event
    /// or a coroutine to change it.
    /// </summary>
    private const int kStateIdle = 0;
    private const int kStateSettings = 1;
    private const int kStateTechnicalInfo = 2;
    private const int kStateMoreGames = 5;
    private const int kStateUpdatePatchInfo = 6;
    private const int kStateTransitDelay = 3;
    private const int kStateDelay = 4;
    /// <summary>
    /// Starts at 0, which is kStateIdle, but the buttons are not subscribed until
    /// StartingAnimationRoutine, which also sets it back to idle after the blink starts.
    /// </summary>
    private int mState;
    /// <summary>
    /// Seconds spent in kStateDelay; Update resets it to zero on entering that state and returns to
    /// idle once it exceeds 0.2.
    /// </summary>
    private float mTimer;

    /// <summary>
    /// Each flag is set to true before an asynchronous call, and that call's callback clears it;
    /// CheckUnfulfilmentProducts yields every frame until the flag drops.
    /// </summary>
    private bool mIsWaitForProductFulfilementCallback;
    private bool mIsProductFulfilmentSuccess;
    private bool mIsWaitForGetAllUnfulfilmentProducts;
    private bool mIsWaitingForUserConfirm;
    private List<IAPTransaction> mUnfulfilTransactions;
    /// <summary>
    /// Static so the launch redeem request outlives this scene object; StartingAnimationRoutine
    /// consumes it once and then clears both fields.
    /// </summary>
    public static bool WasLaunchedWithRedeemCode;
    public static string RedeemCode;

    /// <summary>
    /// Inspector override: when set, Start copies these values into the static redeem fields.
    /// </summary>
    public bool DebugLaunchedWithRedeemCode;
    public string DebugRedeemCode;

    void Awake()
    {
        // Keeps the device screen from dimming or locking while the title screen runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;       
        mIsStartAnimationDone = false;
    }

    IEnumerator Start()
    {
        // Only overrides the statics when the debug flag is on; otherwise they keep whatever value
        // they already hold.
        if (this.DebugLaunchedWithRedeemCode)
        {
            WasLaunchedWithRedeemCode = DebugLaunchedWithRedeemCode;
            RedeemCode = DebugRedeemCode;
        }
        
        // All sequences are active, but every camera is off, so nothing renders until the intro
        // routine enables one camera per phase.
        titleShootingStars.Play();
        horizontalSequence.SetActive(true);
        verticalSequence.SetActive(true);
        TitleSceneUI.SetActive(true);
        
        horizontalCamera.enabled = false;
        verticalCamera.enabled = false;
        titleCamera.enabled = false;
        SpriteStartButton.gameObject.SetActive(false);
    
        // Activate must come before InitializeInstance for the configuration to apply to the
        // active platform.
        GooglePlayGames.PlayGamesPlatform.Activate();
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
			.Build();
		GooglePlayGames.PlayGamesPlatform.InitializeInstance (config);
       
        // The result defaults to true and only the login callback changes it.
        bool gameCenterLoginResult = true;
        bool waitForGameCenterLoggingIn = true;
        Debug.Log("[TitleScene] Begin login Social");
        yield return StartCoroutine(AuthenticationManager.Instance.LoginGameCenter((bool result) => {
            gameCenterLoginResult = result;
            waitForGameCenterLoggingIn = false;
        }, 5.0f));

        // If the login coroutine ends before its callback has fired, this loop keeps waiting one
        // frame at a time. If the callback never fires, the scene never leaves this loop.
        while (waitForGameCenterLoggingIn)
        {
            Debug.Log("[TitleScene] waiting for logging in with Social: " + Time.frameCount);
            yield return null;
        }

        // The login result is only logged; the intro continues whether login succeeded or not.
        if (gameCenterLoginResult)
        {
            Debug.Log("Successfully login with GameCenter");

        }
        else
        {
            Debug.LogWarning("Cannot login with GameCenter");
        }
        ProgressDialogUI.Hide();
        AdventureBookManager.Instance.ClearAllEventBinding();        
        yield return StartCoroutine(StartingAnimationRoutine());
	}

    /// <summary>
    /// Intro timeline: wait 0.7s after preloading music, run the horizontal phase for 0.67s, then
    /// the vertical phase for 2.5s, then switch to the title camera. The title view appears about
    /// 3.87s after this routine starts.
    /// </summary>
    private IEnumerator StartingAnimationRoutine()
    {
        BellaRoMusicPlayer.Instance.PreloadTitleTheme();
        yield return new WaitForSeconds(0.7f);
        BellaRoMusicPlayer.Instance.PlayTitleTheme(true);
                

        // Starting Animation for the first time openning game
        horizontalCamera.enabled = true;
        horizontalCameraTween.ResetToBeginning();
        horizontalCameraTween.Play(true);
        horizontalCharacterTween.ResetToBeginning();
        horizontalCharacterTween.Play(true);

        yield return new WaitForSeconds(0.67f);
        horizontalCamera.enabled = false;

        verticalCamera.enabled = true;
        verticalCameraTween.ResetToBeginning();
        verticalCameraTween.Play(true);
        verticalCharacterTween.ResetToBeginning();
        verticalCharacterTween.PlayForward();
        verticalWhiteTween.ResetToBeginning();
        verticalWhiteTween.PlayForward();

        verticalBrightFadeIn.Rewind();
        verticalBrightFadeIn.Play();
        verticalLogoShow.Rewind();
        verticalLogoShow.Play();

        yield return new WaitForSeconds(2.5f);

        verticalCamera.enabled = false;
        titleWhiteFadeOut.ResetToBeginning();
        titleWhiteFadeOut.PlayForward();
        titleLogoIn.ResetToBeginning();
        titleLogoIn.PlayForward();
        titleCharacterFadeIn.ResetToBeginning();
        titleCharacterFadeIn.PlayForward();

        titleCamera.enabled = true;
		titleLogoForce.Rewind ();
		titleLogoForce.Play ();
		titleCharacterIn.Rewind ();
		titleCharacterIn.Play ();

        // Button and dialog handlers are subscribed here, so clicks do nothing during the intro.
        // Each run of this routine adds another subscription.
        mAnimation = StartTab.GetComponent<Animation>();
        mTouchToStartAnimatedAlpha = mTouchToStartSprite.GetComponent<BellaRoNGUIAnimatedAlpha>();
        BttnTouchToStart.OnClicked += mTouchToStartButton_OnClicked;
        mTouchToStartAnimatedAlpha.enabled = false;

        BttnSettings.OnClicked += BttnSettings_OnClicked;
        BttnTechInfo.OnClicked += BttnTechInfo_OnClicked;
        BttnMoreGames.OnClicked += BttnMoreGames_OnClicked;
        mTitleSceneSettingsDialog = SettingsDialog.GetComponent<TitleSceneSettingsDialog>();
        mTitleSceneSettingsDialog.OnClosed += mTitleSceneSettingsDialog_OnClosed;

        mTechnicalInfoDialog = TechnicalInfoDialog.GetComponent<TechnicalInfoDialog>();
        mTechnicalInfoDialog.OnClosed += mTechnicalInfoDialog_OnClosed;

        mUpdatePatchInfoDialog = UpdatePatchDialog.GetComponent<UpdatePatchInfoDialog>();
        mUpdatePatchInfoDialog.OnClosed += mUpdatePatchInfoDialog_OnClosed;

		StartTab.GetComponent<Animation> ().Play ("start_tab_open");

        // The start button starts 2 pixels tall. Its tween grows it from 0 to 70 after a 1.08s
        // delay over 0.08s, and the finish callback activates the touch button about 1.16s from
        // here.
        SpriteStartButton.height = 2;
        TweenSize t = SpriteStartButton.gameObject.AddComponent<TweenSize>();
        t.delay = 1.08f;
        t.duration = 0.08f;
        t.from = new Vector2(SpriteStartButton.width, 0f);
        t.to = new Vector2(SpriteStartButton.width, 70f);
        t.ResetToBeginning();
        t.PlayForward();

        t.SetOnFinished(delegate() { BttnTouchToStart.gameObject.SetActive(true); } );
        
        // The background bar widens from 20 to 661 starting at 0.5s for 0.167s. It is fully open
        // at about 0.667s, before the button's own height tween begins.
        SpriteStartButtonBg.width = 20;
        t = SpriteStartButtonBg.gameObject.AddComponent<TweenSize>();
        t.delay = 0.5f;
        t.duration = 0.167f;
        t.from = new Vector2(20f, SpriteStartButtonBg.height);
        t.to = new Vector2(661f, SpriteStartButtonBg.height);
        t.ResetToBeginning();
        t.PlayForward();
                
        // After 0.75s all input is disabled, so nothing can be pressed while the blink is being
        // set up.
        yield return new WaitForSeconds(0.75f);

        InputWrapper.SetDisable(InputMode.All);
        SpriteStartButton.gameObject.SetActive(true);
        // The alpha is zeroed, and the animated-alpha component is switched off and on so Unity
        // calls its OnDisable and OnEnable again, restarting it from the new alpha.
        SpriteStartButton.alpha = 0;
        BellaRoNGUIAnimatedAlpha alphaAnim = SpriteStartButton.gameObject.GetComponent<BellaRoNGUIAnimatedAlpha>();
        alphaAnim.enabled = false;
        alphaAnim.enabled = true;
        // StartBlinkTouchToStart waits 1s, so idle state and scene input come back about 1s after
        // this point.
        yield return StartCoroutine(StartBlinkTouchToStart());
        mState = kStateIdle;
        mTimer = 0;

        // Created only here; CheckUnfulfilmentProducts and its callback call Clear on it, so they
        // rely on this routine having run first.
        mUnfulfilTransactions = new List<IAPTransaction>();
        InputWrapper.SetEnable(InputMode.SceneCenter);               

        // The statics are cleared after processing, so reloading this scene does not redeem the
        // same code again.
        if (WasLaunchedWithRedeemCode)
        {
            Debug.Log("[TitleScene] checkRedeemCode_WithParse... started");
            yield return StartCoroutine(__CheckRedeemCode_WithParse(RedeemCode));
            WasLaunchedWithRedeemCode = false;
            RedeemCode = string.Empty;
        }

        // The patch dialog shows at startup only when the build version name equals the fixed
        // string and it has not been shown before. The code waits for the dialog to deactivate,
        // saves the shown flag, then waits for Update to return to idle after the close handler's
        // delay.
        bool shouldShowPatchUpdate = false;
        if (mUpdatePatchInfoDialog.AndroidBUildVersionName == "1.6.0")
        {
            shouldShowPatchUpdate = true;
        }
        if (shouldShowPatchUpdate && PlayerPrefsWrapper.HasShownPatchUpdateInfoDialog == false)
        {
            yield return StartCoroutine(OpenUpdatePatchInfoDialog());

            while (UpdatePatchDialog.activeSelf)
            {
                yield return null;
            }
            PlayerPrefsWrapper.HasShownPatchUpdateInfoDialog = true;
            PlayerPrefsWrapper.Save();

            while (mState != kStateIdle)
            {
                yield return null;
            }
        }


        // Before the first increment the count is zero, so the prompt is considered only from the
        // third launch on. For example, a count of 2 with the fan-page flag unset and a last date
        // 14 days ago opens the tech-info dialog.
        bool hasFollowedFanPage = PlayerPrefsWrapper.HasFollowedFanPage;
        int openGameCount = PlayerPrefsWrapper.OpenGameCount; // first time playing, this would be zero
        if (openGameCount > 1 && !hasFollowedFanPage)
        {            
            bool shouldShowTechnicalInfoDialog = false;
            DateTime lastOpenGameDate = PlayerPrefsWrapper.LastOpenGamedate;
            // Only calendar dates are compared, so the time of day is ignored. A last date on the
            // 1st and today on the 15th gives exactly 14 days and shows the dialog.
            TimeSpan diff = DateTime.Now.Date.Subtract(lastOpenGameDate.Date);            

            if (diff.TotalDays >= 14.0)
            {
                shouldShowTechnicalInfoDialog = true;
            }
            
            // The date is saved whether or not the dialog opens, so each prompt needs another 14
            // days. On the first two launches this branch is skipped and the date is not written.
            PlayerPrefsWrapper.LastOpenGamedate = DateTime.Now;
            PlayerPrefsWrapper.Save();            
            
            if (shouldShowTechnicalInfoDialog)
            {                
                // Scene input is disabled for the 0.1s wait, then the click handler is called
                // directly; that handler does nothing unless the state is idle.
                InputWrapper.SetEnableOnly(InputMode.SceneCenterDisable);                
                yield return new WaitForSeconds(0.1f);
                // open fan page dialog                
                BttnTechInfo_OnClicked(BttnTechInfo);                
            }
        }
        // The count increases on every launch, after any prompt has been handled.
        openGameCount++;
        PlayerPrefsWrapper.OpenGameCount = openGameCount;
        PlayerPrefsWrapper.Save();
        mIsStartAnimationDone = true;
        
    }

    /// <summary>
    /// Fetches unfulfilled purchases through a callback, then reports each one in turn and waits
    /// for its result before the next. Gems from successful reports are summed and added in a
    /// single EarnGem followed by one save. Failed reports and products mapping to zero or fewer
    /// gems add nothing, and an empty list returns before any report.
    /// </summary>
    private IEnumerator CheckUnfulfilmentProducts()
    {
        Debug.Log("Begin checking unfulfillment product");
        mUnfulfilTransactions.Clear();
        mIsWaitForGetAllUnfulfilmentProducts = true;
        IAPManager.Instance.AsyncGetAllUnfulfilledTransactions(AsyncGetAllUnfulfilledTransactionsCallback);
        while (mIsWaitForGetAllUnfulfilmentProducts)
        {
            yield return null;
        }

        // finish fulfillment 
        int numberOfUnfulfilledTransactions = mUnfulfilTransactions.Count;
        if (numberOfUnfulfilledTransactions == 0)
        {
            // No unfulfilled product to process
            yield break;
        }
        int numberOfGemToRewarded = 0;
        for (int i = 0; i < numberOfUnfulfilledTransactions; ++i)
        {
            IAPTransaction transaction = mUnfulfilTransactions[i];
            mIsWaitForProductFulfilementCallback = true;
            mIsProductFulfilmentSuccess = false;
            Debug.Log("[1] Begin report product fulfilment");
            WP8StaticInterop.ReportProductFulfilment(transaction, ProductFulfillmentCallback);
            while (mIsWaitForProductFulfilementCallback)
            {
                yield return null;
            }
            if (mIsProductFulfilmentSuccess)
            {
                int num = CashStore.GetNumberOfGemFromIAPProductId(transaction.ProductID);
                if (num > 0)
                {
                    numberOfGemToRewarded += num;
                }
                Debug.Log(string.Format("Fulfillment success, give {0} {1} to player", num, "Catmium"));
            }
            else
            {
                Debug.LogWarning(string.Format("Product fulfilment not success: {0}", transaction.ProductID));
            }
        }
       
        if (numberOfGemToRewarded > 0)
        {
            // Only update and earn gem one time if possible
            int currentGem = Game.Current.CurrentPlayerProfile.Gem;
            Debug.Log(string.Format("[3] Reward {0}: {1}", "Catmium", numberOfGemToRewarded));
            Game.Current.CurrentPlayerProfile.EarnGem(numberOfGemToRewarded);
            Game.Current.SaveData();
        }
    }

    /// <summary>
    /// A null array is treated as empty. The wait flag is cleared only after copying, so the
    /// polling coroutine sees the complete list.
    /// </summary>
    private void AsyncGetAllUnfulfilledTransactionsCallback(IAPTransaction[] transactions)
    {
        mUnfulfilTransactions.Clear();
        if (transactions != null)
        {
            for (int i = 0; i < transactions.Length; ++i)
            {
                mUnfulfilTransactions.Add(transactions[i]);
            }
        }
        mIsWaitForGetAllUnfulfilmentProducts = false;
    }

    // This call the fulfillment success or fail
    private void ProductFulfillmentCallback(IAPTransaction tranasction, bool result)
    {
        mIsProductFulfilmentSuccess = result;
        mIsWaitForProductFulfilementCallback = false;
    }

    /// <summary>
    /// Only releases the wait on mIsWaitingForUserConfirm; the chosen button is ignored.
    /// </summary>
    private void ComfirmDialogInformPaymentRecover(ConfirmDialogUI.ConfirmDialogResult result)
    {
        mIsWaitingForUserConfirm = false;
    }

    /// <summary>
    /// Each dialog close handler restores the title UI and scene-centre input, then enters
    /// kStateTransitDelay. Update then returns to idle after more than 0.2s, which keeps one tap
    /// from closing a dialog and also pressing a title button.
    /// </summary>
    private void mTechnicalInfoDialog_OnClosed()
    {
        TitleSceneUI.SetActive(true);
        InputWrapper.SetEnableOnly(InputMode.SceneCenter);
        mState = kStateTransitDelay;
    }

    private void mUpdatePatchInfoDialog_OnClosed()
    {
        TitleSceneUI.SetActive(true);
        InputWrapper.SetEnableOnly(InputMode.SceneCenter);
        mState = kStateTransitDelay;
    }

    private void mTitleSceneSettingsDialog_OnClosed()
    {
        TitleSceneUI.SetActive(true);
        InputWrapper.SetEnableOnly(InputMode.SceneCenter);
        mState = kStateTransitDelay;
    }

    /// <summary>
    /// The state is set to kStateTechnicalInfo right after the coroutine runs up to its first
    /// yield, so repeat clicks are ignored while the dialogs open.
    /// </summary>
    private void BttnTechInfo_OnClicked(NGUIButtonEvent obj)
    {
        if (mState != kStateIdle)
        {
            return;
        }
        SystemAudio.Instance.UIOk();
        StartCoroutine(OpenPatchUpdateInfoThenTechnicalInfoDialog());
        mState = kStateTechnicalInfo;
    }

    /// <summary>
    /// Disables scene input and opens settings; the dialog's OnClosed event starts the return to
    /// idle.
    /// </summary>
    private void BttnSettings_OnClicked(NGUIButtonEvent obj)
    {
        if (mState != kStateIdle)
        {
            return;
        }
        SystemAudio.Instance.UIOk();
        InputWrapper.SetEnableOnly(InputMode.SceneCenterDisable);
        SettingsDialog.SetActive(true);
        mState = kStateSettings;
    }

    /// <summary>
    /// Opens an external store page. The state stays kStateMoreGames until OnApplicationPause sees
    /// the app resume.
    /// </summary>
    private void BttnMoreGames_OnClicked(NGUIButtonEvent obj)
    {
        if (mState != kStateIdle)
        {
            return;
        }
        SystemAudio.Instance.UIOk();
        Application.OpenURL("https://play.google.com/store/apps/dev?id=DEVELOPER_ID&hl=en");
        mState = kStateMoreGames;
    }

    /// <summary>
    /// While idle, the back button quits. Settings, tech info and more-games states wait here
    /// untouched. kStateUpdatePatchInfo reaches the else branch but matches neither inner case, so
    /// it also waits. The transit delay takes one frame to reach kStateDelay, which then needs over
    /// 0.2s; at 60 fps that is about 13 frames.
    /// </summary>
    void Update()
    {
        if (mState == kStateIdle)
        {            
            if (InputWrapper.IsWP8BackButtonPress(InputMode.SceneCenter))
            {
                StartCoroutine(DoExitGame());
            }
        } else if (mState != kStateSettings && 
                   mState != kStateTechnicalInfo &&
                   mState != kStateMoreGames)

        {
            if (mState == kStateTransitDelay)
            {
                mTimer = 0;
                mState = kStateDelay;
            } else if (mState == kStateDelay)
            {                
                mTimer += Time.deltaTime;
                if (mTimer > 0.2f)
                {
                    mState = kStateIdle;
                }
            }
        } 
    }

    private float mTimeElapsed;
    private int mTouchCount;
    /// <summary>
    /// Counts clicks and the time since its first call. When scene input is disabled after more
    /// than 10s and more than 25 clicks, it logs a warning and re-enables scene input. The counters
    /// are never reset.
    /// </summary>
    private void DebuggingInputProblem()
    {
        mTimeElapsed += Time.deltaTime;
        if (Input.GetMouseButtonDown(0))
        {
            mTouchCount++;
            if (!InputWrapper.IsEnable(InputMode.SceneCenter))
            {
                if (mTimeElapsed > 10.0f &&
                    mTouchCount > 25)
                {
                    Debug.LogWarningFormat("[TitleScene] something wrong with input");
                    InputWrapper.SetEnable(InputMode.SceneCenter);
                }
            }
        }
    }

    /// <summary>
    /// Only a resume while in kStateMoreGames is handled: input is restored and the state enters
    /// the transit delay like a closed dialog.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            Debug.Log("Resume");
            if (mState == kStateMoreGames)
            {
                Debug.Log("From More Games");
                InputWrapper.SetEnableOnly(InputMode.SceneCenter);
                mState = kStateTransitDelay;
            }
        }
    }

    /// <summary>
    /// Unlike the startup check, this shows the patch dialog whenever the version name matches,
    /// even if it was shown before. Trace: the patch dialog opens and the caller sets
    /// kStateTechnicalInfo; a frame later the state becomes kStateUpdatePatchInfo. Closing it leads
    /// to idle after the delay, and only then does the tech-info dialog open.
    /// </summary>
    private IEnumerator OpenPatchUpdateInfoThenTechnicalInfoDialog()
    {
        bool shouldShowPatchUpdate = false;
        if (mUpdatePatchInfoDialog.AndroidBUildVersionName == "1.6.0")
        {
            shouldShowPatchUpdate = true;
        }
        if (shouldShowPatchUpdate)
        {
            yield return StartCoroutine(OpenUpdatePatchInfoDialog());

            while (UpdatePatchDialog.activeSelf)
            {
                yield return null;
            }
            PlayerPrefsWrapper.HasShownPatchUpdateInfoDialog = true;
            PlayerPrefsWrapper.Save();

            while (mState != kStateIdle)
            {
                yield return null;
            }
        }
        yield return StartCoroutine(OpenTechInfoDialog());        
    }

    /// <summary>
    /// The state is set one frame after the dialog activates, so this coroutine, not only the click
    /// handler, leaves the scene in kStateTechnicalInfo.
    /// </summary>
    private IEnumerator OpenTechInfoDialog()
    {
        TechnicalInfoDialog.SetActive(true);        
        InputWrapper.SetEnableOnly(InputMode.SceneCenterDisable);                
        yield return null;        
        mState = kStateTechnicalInfo;
    }

    /// <summary>
    /// Like OpenTechInfoDialog, this sets the state a frame after activation; the patch dialog's
    /// OnClosed handler later moves it on.
    /// </summary>
    private IEnumerator OpenUpdatePatchInfoDialog()
    {
        UpdatePatchDialog.SetActive(true);
        InputWrapper.SetEnableOnly(InputMode.SceneCenterDisable);
        yield return null;
        mState = kStateUpdatePatchInfo;
    }

    /// <summary>
    /// Deactivates TechnicalInfoDialog, waits 0.3s, then restores scene input and enters the
    /// transit delay.
    /// </summary>
    private IEnumerator CloseUpdatePatchInfoDialog()
    {
        TechnicalInfoDialog.SetActive(false);
        yield return new WaitForSeconds(0.3f);
        InputWrapper.SetEnableOnly(InputMode.SceneCenter);

        mState = kStateTransitDelay;
    }

    /// <summary>
    /// No state check here; deactivating the button right away prevents a second press from
    /// starting the close sequence again.
    /// </summary>
    private void mTouchToStartButton_OnClicked(NGUIButtonEvent obj)
    {        
        StartCoroutine(StopBlinkTouchToStart());
        BttnTouchToStart.gameObject.SetActive(false);
        SystemAudio.Instance.StartGame();
        SystemAudio.Instance.BattleStart();
        BellaRoMusicPlayer.Instance.FadeOut();
    }

    /// <summary>
    /// The touch-to-start prompt appears and starts blinking 1s after this is started.
    /// </summary>
    private IEnumerator StartBlinkTouchToStart()
    {
        yield return new WaitForSeconds(1f);
        mTouchToStartSprite.SetActive(true);
        mTouchToStartAnimatedAlpha.enabled = true;        
    }

    /// <summary>
    /// Reuses the TweenSize that StartingAnimationRoutine added to the bar background. It shrinks
    /// the bar from its current width back to 20 after 0.416s over 0.25s, while every UITweener on
    /// the zoom-effect object restarts. After 1s the scene transition starts without waiting for it
    /// to finish.
    /// </summary>
    private IEnumerator StopBlinkTouchToStart()
    {
		mAnimation.Play ("start_tab_close");
        TweenSize t = SpriteStartButtonBg.GetComponent<TweenSize>();
        t.delay = 0.416f;
        t.duration = 0.25f;
        t.from = new Vector2(SpriteStartButtonBg.width, SpriteStartButtonBg.height);
        t.to = new Vector2(20f, SpriteStartButtonBg.height);
        t.ResetToBeginning();
        t.PlayForward();

        UITweener[] allTweeners = titleStartGameZoomEffect.GetComponents<UITweener>();
        foreach(UITweener tweener in allTweeners)
        {
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }                    

        mTouchToStartAnimatedAlpha.enabled = false;

        mTouchToStartSprite.SetActive(false);
        yield return new WaitForSeconds(1f);
        StartCoroutine(_TransitionToPrepareScene());
    }

    /// <summary>
    /// Alpha drops by the frame time each frame, so a panel at alpha 1 fades in about one second;
    /// the last frame can leave it slightly below zero. After another 1s the Preparation scene is
    /// loaded.
    /// </summary>
    private IEnumerator _TransitionToPrepareScene()
    {
        float alpha = RootPanel.alpha;
        titleShootingStars.Stop();
        while (alpha > 0.0f)
        {
            alpha -= Time.deltaTime;
            RootPanel.alpha = alpha;
            yield return null;
        }

        yield return new WaitForSeconds(1.0f);
        SceneManager.Instance.ChangeScene("Preparation");
    }

    /// <summary>
    /// Waits one frame before quitting.
    /// </summary>
    private IEnumerator DoExitGame()
    {
        yield return null;
        Application.Quit();
    }

    private bool mIsStartAnimationDone;

    #region Redeem code

    /// <summary>
    /// Asks the server to mark the code redeemed and polls every 0.5s for the answer. On failure it
    /// hides progress and shows an error, then waits for OK. The callback runs in both cases before
    /// this coroutine ends, so a caller that yields on it can read the result right after.
    /// </summary>
    private IEnumerator __MarkRedeemCode_withParse(string redeemCode, System.Action<bool> callback)
    {
        bool isWaitingForQuery = true;
        bool markAsRedeemedResult = false;
        WP8StaticInterop.MarkRedeemCodeAsRedeemed(redeemCode, (bool r) =>
        {
            markAsRedeemedResult = r;
            isWaitingForQuery = false;
        });

        while (isWaitingForQuery)
        {
            Debug.Log("Mark redeemed code query in progress ...");
            yield return new WaitForSeconds(0.5f);
        }

        if (!markAsRedeemedResult)
        {
            bool waitForUserConfirm = true;
            ProgressDialogUI.Hide();
            SystemAudio.Instance.UIDisabled();
            ConfirmDialogUI.Instance.Show("System cannot verify redeem code.\nPlease contact support for assistance.", ConfirmDialogUI.ConfirmTemplate.Error, (ConfirmDialogUI.ConfirmDialogResult r) =>
            {
                waitForUserConfirm = false;
            }, ConfirmDialogUI.ButtonOptions.Ok);
            while (waitForUserConfirm)
            {
                yield return null;
            }
        }
        callback.Invoke(markAsRedeemedResult);
    }

    /// <summary>
    /// Plays the disabled sound, shows an error dialog with an OK button and yields until it is
    /// dismissed. It does not touch ProgressDialogUI; callers hide it where needed.
    /// </summary>
    private IEnumerator __InformErrorAndWaitForUserInput(string message)
    {
        bool waitForUserConfirm = true;
        SystemAudio.Instance.UIDisabled();
        ConfirmDialogUI.Instance.Show(message, ConfirmDialogUI.ConfirmTemplate.Error, (ConfirmDialogUI.ConfirmDialogResult r) =>
        {
            waitForUserConfirm = false;
        }, ConfirmDialogUI.ButtonOptions.Ok);
        while (waitForUserConfirm)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Redeem flow: check the network, show progress, wait 2s, fetch the code's record, then reject
    /// it if inactive, already used or missing a kind. Otherwise it branches on the kind. Each
    /// granting branch marks the code redeemed on the server before changing local data and stops
    /// if marking fails, because the mark coroutine has already shown its own error.
    /// </summary>
    private IEnumerator __CheckRedeemCode_WithParse(string redeemCode)
    {
        // With no network, only an error dialog is shown and no progress dialog is opened.
        if (!WP8StaticInterop.CheckIsNetworkAvailable())
        {
            SystemAudio.Instance.UICancel();
            Debug.LogWarning("No internet connection, cannot verify redeem code.");
            yield return StartCoroutine(__InformErrorAndWaitForUserInput("Sorry, we cannot process your request. Due to the connection problem.\nPlease check your network \nconnection settings and try again later."));
            yield break;
        }

        ProgressDialogUI.Show(0, "PROGRESS", "Please wait while retrieving information from server.", false);

        yield return new WaitForSeconds(2f);

        bool result = false;
        bool waitForUserConfirm = false;
        // Placeholder instance that the query callback replaces with the server's model.
        RedeemCodeModel redeemCodeModel = new RedeemCodeModel();
        bool isWaitingForQuery = true;
        WP8StaticInterop.GetRedeemCodeContent(redeemCode, (bool success, RedeemCodeModel m) =>
        {
            result = success;
            redeemCodeModel = m;
            isWaitingForQuery = false;
        });

        // Waits 0.5s before each check, so even a fast reply costs at least half a second here.
        while (isWaitingForQuery)
        {
            yield return new WaitForSeconds(0.5f);
            Debug.Log("Redeem code query in progress ...");
        }

        string kind = string.Empty;
        Dictionary<string, object> rootNode = null;
        object n = null;
        // Content is parsed as a JSON object. The checks run in order: inactive, then already
        // redeemed, then a missing kind key. For example, an active code with HasRedeem true fails
        // with the already-used message.
        if (result)
        {
            Debug.Log(string.Format("Get redeem code {0} success. active: {1} hasRedeem: {2}", redeemCode, redeemCodeModel.IsActive, redeemCodeModel.HasRedeem));
            rootNode = (Dictionary<string, object>)MiniJSON.Json.Deserialize(redeemCodeModel.Content);
            Debug.Log("Redeem code content: " + redeemCodeModel.Content);
            
            string errMsg = string.Empty;
            if (!redeemCodeModel.IsActive)
            {
                errMsg = "Sorry, we cannot process your request. The redeem code is not currently active.";
            }
            else if (redeemCodeModel.HasRedeem)
            {
                errMsg = "Sorry, we cannot process your request. The redeem code has already been used.";
            }
            else 
            {
                if (rootNode.TryGetValue("kind", out n))
                {
                    kind = n.ToString();
                }
                else
                {
                    errMsg = "Sorry, we cannot process your request. The redeem code is invalid.";
                }
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                Debug.LogError(string.Format("Redeem code is invalid!: [active: {0}, hasRedeem: {1}", redeemCodeModel.IsActive, redeemCodeModel.HasRedeem));
                ProgressDialogUI.Hide();
                yield return StartCoroutine(__InformErrorAndWaitForUserInput(errMsg));
                yield break;
            }            
        }
        else
        {
            Debug.LogError(string.Format("Cannot get redeem code: {0} from server", redeemCode));                
            ProgressDialogUI.Hide();
            yield return StartCoroutine(__InformErrorAndWaitForUserInput("Sorry, we cannot process your request. System failed to get redeem code information. Please try again later."));
            yield break;
        }

        // The kind string picks the reward type; only gem, module and crew are handled.
        if (kind == "gem")
        {
            int numberOfGem = 0;
            // Convert.ToInt32 accepts whichever numeric type the JSON parser produced. A missing
            // or zero value leaves the count at 0, which leads to the corrupted-data error.
            if (rootNode.TryGetValue("gem", out n))
            {
                numberOfGem = Convert.ToInt32(n);
            }

            if (numberOfGem > 0)
            {
                isWaitingForQuery = true;
                bool markAsRedeemedResult = false;
                yield return StartCoroutine(__MarkRedeemCode_withParse(redeemCodeModel.RedeemCode, (bool r) => 
                {
                    isWaitingForQuery = false;
                    markAsRedeemedResult = r;
                }));

                if (!markAsRedeemedResult)
                {
                    yield break;
                }                                

                // Gems are added and the profile saved to the named file only after the server
                // confirmed the mark.
                Game.Current.CurrentPlayerProfile.EarnGem(numberOfGem);
                Debug.Log(string.Format("<color=green>Get Redeem {0}: {1}</color>", "Catmium", numberOfGem));
                Game.Current.SavePlayerProfile("player_default.prof");
                ProgressDialogUI.Hide();
                waitForUserConfirm = true;
                SystemAudio.Instance.UIReward();
                ConfirmDialogUI.Instance.Show(string.Format("Success! You get [00ffff]{0} {1}[-].", numberOfGem, "Catmium"), ConfirmDialogUI.ConfirmTemplate.Redeem, (ConfirmDialogUI.ConfirmDialogResult r) =>
                {
                    waitForUserConfirm = false;
                }, ConfirmDialogUI.ButtonOptions.Ok);
                while (waitForUserConfirm)
                {
                    // Yielding a plain value makes Unity wait one frame, the same as yielding
                    // null.
                    yield return true;
                }                
            }
            else
            {
                yield return StartCoroutine(__InformErrorAndWaitForUserInput("[ff0000]We cannot process the recieved data.[-] Data might be corrupted. Please contact support for an assistant."));
                yield break;
            }
        }
        else if (kind == "module")
        {
            // The module name comes from data.name and is looked up in the reward module database,
            // which is loaded on first use. canRedeemModuleItem becomes true only after the item
            // is added and saved; any other outcome except a failed mark ends with the generic
            // error.
            string moduleDatabaseKey = string.Empty;
            Dictionary<string, object> dataNode = null;
            bool canRedeemModuleItem = false;
            if (rootNode.TryGetValue("data", out n))
            {
                dataNode = n as Dictionary<string, object>;
                string moduleName = dataNode["name"].ToString();

                if (!RewardModuleItemDatabase.GetInstance().IsLoaded)
                {
                    RewardModuleItemDatabase.GetInstance().Load();
                }
                ModuleItem item = RewardModuleItemDatabase.GetInstance().GetModuleItem(moduleName);
                if (item != null)
                {
                    isWaitingForQuery = true;
                    bool markAsRedeemedResult = false;
                    yield return StartCoroutine(__MarkRedeemCode_withParse(redeemCodeModel.RedeemCode, (bool r) =>
                    {
                        isWaitingForQuery = false;
                        markAsRedeemedResult = r;
                    }));

                    if (!markAsRedeemedResult)
                    {
                        yield break;
                    }

                    Hangar.Current.Cargo.AddItem(item);
                    Hangar.Current.Save();
                    canRedeemModuleItem = true;
                    ProgressDialogUI.Hide();
                    waitForUserConfirm = true;
                    SystemAudio.Instance.UIReward();
                    ConfirmDialogUI.Instance.Show(string.Format("Success! You can find [00ffff]{0}[-] in Hangar's Cargo.", item.Name), ConfirmDialogUI.ConfirmTemplate.Redeem, (ConfirmDialogUI.ConfirmDialogResult r) =>
                    {
                        waitForUserConfirm = false;
                    }, ConfirmDialogUI.ButtonOptions.Ok);
                    while (waitForUserConfirm)
                    {
                        yield return true;
                    }                    
                }
            }
            else
            {
                Debug.LogError("Data node not found");
            }

            if (!canRedeemModuleItem)
            {
                yield return StartCoroutine(__InformErrorAndWaitForUserInput("[ff0000]System cannot process the recieved data.[-] It might be corrupted. Please contact support for an assistant."));
                yield break;
            }
        }
        else if (kind == "crew")
        {
            // A crew code needs a data object holding the key pk; without it a corrupted-data
            // error is shown.
            if (rootNode.TryGetValue("data", out n))
            {
                Dictionary<string, object> dataNode = n as Dictionary<string, object>;
                if (dataNode.TryGetValue("pk", out n))
                {
                    isWaitingForQuery = true;
                    bool markAsRedeemedResult = false;
                    yield return StartCoroutine(__MarkRedeemCode_withParse(redeemCodeModel.RedeemCode, (bool r) =>
                    {
                        isWaitingForQuery = false;
                        markAsRedeemedResult = r;
                    }));

                    if (!markAsRedeemedResult)
                    {
                        yield break;
                    }

                    string crewPK = n.ToString();
                    int pilotSkillExp = 0;
                    int engineerSkillExp = 0;
                    int weaponSkillExp = 0;
                    int scienceSkillExp = 0;

                    // Skill experience keys are optional; a missing key leaves that skill at 0
                    // experience.
                    object skillExpObj = null;

                    if (dataNode.TryGetValue("pilotskill_exp", out skillExpObj))
                    {
                        pilotSkillExp = Convert.ToInt32(skillExpObj);
                    }

                    if (dataNode.TryGetValue("engineerskill_exp", out skillExpObj))
                    {
                        engineerSkillExp = Convert.ToInt32(skillExpObj);
                    }

                    if (dataNode.TryGetValue("weaponskill_exp", out skillExpObj))
                    {
                        weaponSkillExp = Convert.ToInt32(skillExpObj);
                    }

                    if (dataNode.TryGetValue("scienceskill_exp", out skillExpObj))
                    {
                        scienceSkillExp = Convert.ToInt32(skillExpObj);
                    }
                                        
                    // If no crew record matches the key, progress is hidden and an error naming
                    // the key is shown.
                    CrewData cData = CrewDataDB.CachedCrewDataDB.QueryByDatabaseKey(crewPK);
                    if (cData == null)
                    {
                        ProgressDialogUI.Hide();
                        string msg = string.Format("We cannot process your request. The valid crew data for key [{0}] cannot be found in database.", crewPK);
                        yield return StartCoroutine(__InformErrorAndWaitForUserInput(msg));
                        yield break;
                    }

                    cData.PilotSkillExperience = pilotSkillExp;
                    cData.EngineeringSkillExperience = engineerSkillExp;
                    cData.WeaponSkillExperience = weaponSkillExp;
                    cData.ScienceSkillExperience = scienceSkillExp;

                    // Each skill level is derived from its experience through
                    // FindNearestMinimumLevel, and a random name is picked from the character type
                    // of the crew's style.
                    cData.PilotSkillLevel = CrewData.FindNearestMinimumLevel(pilotSkillExp);
                    cData.EngineeringSkillLevel = CrewData.FindNearestMinimumLevel(engineerSkillExp);
                    cData.WeaponSkillLevel = CrewData.FindNearestMinimumLevel(weaponSkillExp);
                    cData.ScienceSkillLevel = CrewData.FindNearestMinimumLevel(scienceSkillExp);
                    cData.CrewName = Crew.GetRandomCrewName(CrewData.GetCharacterTypeFromCrewStyle(cData.Style));
                    
                    Hangar.Current.AddCrewData(cData);
                    Debug.Log(string.Format("<color=green>Redeem crew: {0}</color>", crewPK));
                    Hangar.Current.Save();
                    ProgressDialogUI.Hide();
                    waitForUserConfirm = true;
                    SystemAudio.Instance.UIReward();
                    ConfirmDialogUI.Instance.Show(string.Format("Success! You can find the new crew [00ffff]{0}[-] in Hangar.", cData.CrewName), ConfirmDialogUI.ConfirmTemplate.Redeem, (ConfirmDialogUI.ConfirmDialogResult r) =>
                    {
                        waitForUserConfirm = false;
                    }, ConfirmDialogUI.ButtonOptions.Ok);
                    while (waitForUserConfirm)
                    {
                        yield return true;
                    }                    
                }
                else
                {
                    yield return StartCoroutine(__InformErrorAndWaitForUserInput("[ff0000]System cannot process the recieved data.[-] Data might be corrupted. Please contact support for an assistant."));
                    yield break;
                }
            }
            else
            {
                Debug.LogError(string.Format("Redeem type {0} is not support", kind));
                yield return StartCoroutine(__InformErrorAndWaitForUserInput(string.Format("We cannot process your request. This redeem type [00ffff]{0}[-] is not supported in current version. Please contact support for an assistant.", kind)));
                yield break;
            }
        }
        else
        {
            // Any kind other than gem, module or crew ends here with progress hidden and an
            // unsupported-type message naming the kind.
            Debug.LogError(string.Format("Redeem type {0} is not support", kind));
            ProgressDialogUI.Hide();
            yield return StartCoroutine(__InformErrorAndWaitForUserInput(string.Format("We cannot process your request. This redeem type [00ffff]{0}[-] is not supported in current version. Please contact support for an assistant.", kind)));
            yield break;
        }
    }
    #endregion Redeem code
}
