/*
 * Runs the loading flow as a coroutine Start: fade in, load the last remote user and the saved
 * game data, then advance the progress bar in steps while handling first-run setup. A load
 * exception is caught and reported in an error dialog, after which the title scene is loaded. On
 * first run the coroutine waits, frame by frame, for the display-name dialog to report a name. It
 * also resets the normal quest when a new day has begun since the last random team download and
 * overall progress is at least 3. It ends by filling the bar and fading to Battle, or to
 * IntroScene if the opening cutscene has not been played.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.SceneManagement;
using BellaRo;
using BellaRo.Entity;
using BellaRo.Entity.Online;
using BellaRo.Utilities;


public class PreparationScene : MonoBehaviour {
    private const bool kPreventAnonymousUserGoThrough = false;

    public FirstTimeAskDisplayNameDialog AskNameDialog;

    public Animator FadeAnimator;

    private RestoreDialogUI mRestoreDialog;

    /// <summary>
    /// Codes that ManageSignUp writes into signupResult[0]; it leaves 0 when no failure dialog is
    /// shown.
    /// </summary>
    private const int SIGNUP_RESULT_RETRY = 1;
    private const int SIGNUP_RESULT_BACK_TO_TITLE = 2;

    private const int INTERNET_CHECK_RETRY_MAX = 5;

    private int mRetryCount = 0;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so the steps below are spread over frames.
    /// </summary>
    IEnumerator Start() {
        FadeAnimator.Play("FadeIn");
        AskNameDialog.gameObject.SetActive(false);

        bool waitForUserInput = false;

        // Loaded before the save data; the log line and the name prompt below read
        // CurrentRemoteUser.
        Game.Current.LoadLastPlayedRemoteUser();

        bool loadFileSuccess = true;
        string loadFileFailErrorMessage = string.Empty;
        // C# forbids yield return inside a try that has a catch, so the exception is only recorded
        // here and the dialog is shown after the block.
        try {
            __temporaryLoadGameCurrentPlayerProfile();
        } catch (System.Exception exception) {
            loadFileSuccess = false;
            loadFileFailErrorMessage = exception.Message;
        }

        if (!loadFileSuccess) {
            // Waits for the dialog to close, then loads the title scene directly rather than
            // through the intermediate scene.
            yield return ConfirmDialogUI.Instance.Show("Cannot load save file due to error: " + loadFileFailErrorMessage + ".\n" + "For assistance please contact support.", "Back to Title", false, string.Empty, false, ConfirmDialogUI.ConfirmTemplate.Error, "Error");
            UnityEngine.SceneManagement.SceneManager.LoadScene("TitleScene");
            yield break;
        }
        
        Debug.Log(string.Format("Start with user: {0}", Game.Current.CurrentRemoteUser.Username));

        // Two 5-point steps one frame apart, then 10 after the quest check, before the bar is set
        // to 100.
        PreparationUI.Current.AddProgress(5);
        yield return null;
        PreparationUI.Current.AddProgress(5);
        yield return null;

        if (PlayerPrefsWrapper.HasAlreadyAskForDisplayName == false) {
            yield return new WaitForSeconds(0.5f);

            SystemAudio.Instance.UIOk();
            AskNameDialog.gameObject.SetActive(true);
            // The handler stores the name, clears the wait flag and persists both the asked flag
            // and the user, so the prompt appears only once across launches.
            AskNameDialog.OnFinishEnterDisplayName += (string submittedDisplayName) => {
                Game.Current.CurrentRemoteUser.DisplayName = submittedDisplayName;
                
                waitForUserInput = false;
                PlayerPrefsWrapper.HasAlreadyAskForDisplayName = true;
                PlayerPrefsWrapper.Save();
                Game.Current.CurrentRemoteUser.SaveToLocalUserData();

                AskNameDialog.gameObject.SetActive(false);
            };
            // Set after subscribing; the loop below then polls once per frame until the handler
            // clears it.
            waitForUserInput = true;
        }
        while (waitForUserInput) {
            yield return null;
        }

        // Saved on every launch, including when no name was asked.
        Game.Current.CurrentRemoteUser.SaveToLocalUserData();
        
        #region Check and reset random battle team
        bool isTimeToResetQuest = true;
        
        System.DateTime ldt = PlayerPrefsWrapper.LastDownloadRandomRemoteTeamDateTime;
        // Example: a download at 10:00 on day D gives a midnight of 00:00 on day D+1; launching at
        // 23:59 on D keeps the quest, launching at 00:01 on D+1 resets it. DateTime.Now is local
        // time.
        System.DateTime midnight = ldt.AddDays(1).Date; // midnight after the last download
        Debug.Log(string.Format("Last download: {0}\nMidnight: {1}\nNow: {2}", ldt.ToString(), midnight.ToString(), System.DateTime.Now.ToString()));
        if (System.DateTime.Now < midnight) {
            isTimeToResetQuest = false;
        }
        
        // Players with overall progress below 3 never get the reset.
        if (Game.Current.CurrentPlayerProfile.OverallProgress < 3) {
            isTimeToResetQuest = false;
        }
        
        if (isTimeToResetQuest) {
            MissionManager.Current.ResetNormalQuest();
        }
        #endregion
               
        PreparationUI.Current.AddProgress(10);
        yield return null;

        // Both branches fill the bar and wait for it; only the target scene differs. IntroScene
        // sets this flag when it moves on to Battle.
        if (Game.Current.CurrentPlayerProfile.HasPlayedOpeningCutScene) {
            PreparationUI.Current.SetProgress(100);
            yield return PreparationUI.Current.WaitWhileProgressBarFull();
            // Not awaited: Start yields one more frame and ends while the fade coroutine carries
            // on.
            StartCoroutine(FadeOutAndChangeScene("Battle"));
        }
        else {
            PreparationUI.Current.SetProgress(100);
            yield return PreparationUI.Current.WaitWhileProgressBarFull();
            StartCoroutine(FadeOutAndChangeScene("IntroScene"));
        }

        yield return null;
    }
    
    /// <summary>
    /// Wrapped in a method so that the load runs inside the try in Start.
    /// </summary>
    private void __temporaryLoadGameCurrentPlayerProfile() {
        Game.Current.LoadData();
    }
    
    /// <summary>
    /// Iterators cannot take ref or out parameters, so the result is returned through the first
    /// element of a one-element array.
    /// </summary>
    [System.Obsolete("Not support since version 1.6.0")]
    IEnumerator ManageSignUp(int[] signupResult) {
        signupResult[0] = 0;
        
        Debug.Log("Preparation - Manage Signup");

        bool waitingForInternetReachabilityVerification = true;
        InternetReachabilityVerifier.Status reachabilityStatus = InternetReachabilityVerifier.Status.Offline;
        int tryLimit = Settings.INTERNET_VERIFIT_MAXIMUM_RETRY_TIME;
        // Repeats the reachability check until it is verified or until
        // Settings.INTERNET_VERIFIT_MAXIMUM_RETRY_TIME attempts are used, polling every 0.1 s
        // until each callback arrives; a limit of 0 or less skips the loop and leaves the status
        // Offline.
        while (reachabilityStatus != InternetReachabilityVerifier.Status.NetVerified && tryLimit > 0) {
            waitingForInternetReachabilityVerification = true;
            Utility.CheckInternetReachAbility((InternetReachabilityVerifier.Status status) => {
                reachabilityStatus = status;
                waitingForInternetReachabilityVerification = false;
            });
            while (waitingForInternetReachabilityVerification) {
                yield return new WaitForSeconds(0.1f);
            }

            tryLimit--;
        }

        bool signupSuccess = false;
        string failMsg = string.Empty;

        if (reachabilityStatus == InternetReachabilityVerifier.Status.NetVerified) {
            int authenResult = -1;
            yield return StartCoroutine(AuthenticationManager.Instance.ManageParseUserAuthentication((r_authen, msg) => {
                authenResult = r_authen;
            }));
            
            // Counts as signed up only for an authentication result of exactly 3 together with a
            // non-anonymous current user.
            if (authenResult == 3 && !Game.Current.CurrentRemoteUser.IsAnonymous()) {
                signupSuccess = true;
            }
            else {
                signupSuccess = false;
                failMsg = "Cannot connect to account server. Please try again.";
            }
        }
        else {
            // Cannot connect to the server
            Debug.Log("Battle - ManageSignup Internet unreachable.");
            signupSuccess = false;
            failMsg = "Cannot connect to server. Please check your internet connection and try again.";
        }

        if (!signupSuccess) {
            SystemAudio.Instance.UIOk();

            // Retry maps to SIGNUP_RESULT_RETRY and Back to Title to SIGNUP_RESULT_BACK_TO_TITLE.
            yield return ConfirmDialogUI.Instance.Show(failMsg, "Retry", false, "Back to Title", true, ConfirmDialogUI.ConfirmTemplate.Error, "Error", result => {
                if (result.Answer) {
                    // User wants to retry
                    signupResult[0] = SIGNUP_RESULT_RETRY;
                }
                else {
                    // User wants to be back to the title
                    signupResult[0] = SIGNUP_RESULT_BACK_TO_TITLE;
                }
            });
        }
    }
    
    IEnumerator FadeOutAndChangeScene(string sceneName) {
        FadeAnimator.Play("FadeOut");
        // Polls each frame until animator layer 0 is no longer in the FadeOut state.
        while(FadeAnimator.GetCurrentAnimatorStateInfo(0).IsName("FadeOut")) {
            yield return null;
        }

        // Disposes the progress UI, unloads unused assets and forces a collection before handing
        // over; the global SceneManager then goes through its intermediate scene.
        PreparationUI.Current.Dispose();
        
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        SceneManager.Instance.ChangeScene(sceneName);
    }
}
