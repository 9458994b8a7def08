/*
 * Drives the opening cutscene: after short delays it plays the attached Animation and starts the
 * intro theme, and it exposes small public hooks for camera shake, screen fades and showing the
 * comic sprite. It leaves either for the battle scene or, on the back-button check, for the title
 * scene. A full-screen interrupt button toggles a skip button that fades in and out over 0.2 s.
 * The three coroutine handles record which fade or auto-hide is running, so a tap does not start a
 * duplicate fade and a pending auto-hide is cancelled when the button is shown again. Pressing
 * skip, once the button is fully visible, fades out for 1.5 s, marks the cutscene as played and
 * moves on to Battle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class IntroCutsceneController : MonoBehaviour {

    public CameraShake CameraShake;

    public GameObject ComicSprite;

    #region Skip intro button stuffs
    public Button bttnScreenInteruptButton;
    public Button bttnSkipIntro;
    /// <summary>
    /// Drives the skip button's fade; the skip click is accepted only once this alpha has reached
    /// exactly 1.
    /// </summary>
    private CanvasGroup mBttnSkipCanvasGroup;
    /// <summary>
    /// The show and hide handles are cleared by their own coroutine on completion or by the code
    /// that stops them, so null there means not running; the auto-hide handle is cleared only when
    /// it is stopped.
    /// </summary>
    private Coroutine mShowSkipIntroButtonCoroutine;
    private Coroutine mAutoHideIntroButtonCorouttine;
    private Coroutine mHideSkipIntroButtonCoroutine;
    #endregion

    void Awake() {
        // Remember to register skip and interupt button
        mBttnSkipCanvasGroup = bttnSkipIntro.gameObject.GetComponent<CanvasGroup>();
        // Starts hidden and inactive, so the first interrupt tap takes the show branch.
        mBttnSkipCanvasGroup.alpha = 0;
        bttnSkipIntro.gameObject.SetActive(false);

        bttnScreenInteruptButton.onClick.AddListener(() => {
            // Active means the button is shown or fading in; a tap then hides it unless a hide is
            // already running, stopping any fade-in first so the two do not fight over alpha.
            if (bttnSkipIntro.gameObject.activeSelf) {
                if (mHideSkipIntroButtonCoroutine == null) {
                    if (mShowSkipIntroButtonCoroutine != null) {
                        StopCoroutine(mShowSkipIntroButtonCoroutine);
                        mShowSkipIntroButtonCoroutine = null;
                    }

                    mHideSkipIntroButtonCoroutine = StartCoroutine(HideSkipButton());
                }
            }
            else {
                // Hidden: cancel any stale auto-hide timer and fade in, with the button hiding
                // itself 1.5 s after it becomes fully visible.
                if (mAutoHideIntroButtonCorouttine != null) {
                    StopCoroutine(mAutoHideIntroButtonCorouttine);
                    mAutoHideIntroButtonCorouttine = null;
                }

                if (mShowSkipIntroButtonCoroutine == null) {
                    mShowSkipIntroButtonCoroutine = StartCoroutine(ShowSkipButton(1.5f));
                }
            }
        });

        bttnSkipIntro.onClick.AddListener(() => {
            // Ignores clicks during either fade, since alpha is 1 only after ShowSkipButton
            // completes.
            if (mBttnSkipCanvasGroup.alpha < 1) return;

            SystemAudio.Instance.UISelect();
            StartCoroutine(HideSkipButton());
            StartCoroutine(FadeOutAndSkip());
        });
    }

    IEnumerator ShowSkipButton(float autoHideDelay) {
        if (mAutoHideIntroButtonCorouttine != null) {
            StopCoroutine(mAutoHideIntroButtonCorouttine);
            mAutoHideIntroButtonCorouttine = null;
        }

        bttnSkipIntro.gameObject.SetActive(true);

        float t = 0;
        float T = 0.2f;

        // Fading from the current alpha avoids a jump; with T = 0.2, a frame at t = 0.1 starting
        // from alpha 0 gives 0.5.
        float startAlpha = mBttnSkipCanvasGroup.alpha;
        while (t < T) {
            mBttnSkipCanvasGroup.alpha = Mathf.Lerp(startAlpha, 1, t / T);
            t += Time.deltaTime;
            yield return null;
        }

        // The loop exits while t/T is still below 1, so alpha is set to 1 explicitly.
        mBttnSkipCanvasGroup.alpha = 1;
        // Cleared before the auto-hide starts, so an interrupt tap during the wait sees no fade-in
        // running.
        mShowSkipIntroButtonCoroutine = null;

        // Auto hide the skip intro button after some seconds.
        if (autoHideDelay > 0) {
            mAutoHideIntroButtonCorouttine = StartCoroutine(AutoHideIntroButton(autoHideDelay));
        }
    }

    IEnumerator HideSkipButton() {
        float t = 0;
        float T = 0.2f;

        float startAlpha = mBttnSkipCanvasGroup.alpha;
        while (t < T) {
            mBttnSkipCanvasGroup.alpha = Mathf.Lerp(startAlpha, 0, t / T);
            t += Time.deltaTime;
            yield return null;
        }

        // Deactivating last keeps the button on screen while it fades, and makes the next
        // interrupt tap take the show branch.
        mHideSkipIntroButtonCoroutine = null;
        bttnSkipIntro.gameObject.SetActive(false);
    }

    IEnumerator AutoHideIntroButton(float delay) {
        yield return new WaitForSeconds(delay);
        // Stores the handle so an interrupt tap during this fade does not start a second hide.
        mHideSkipIntroButtonCoroutine = StartCoroutine(HideSkipButton());
    }

    IEnumerator FadeOutAndSkip() {
        FadeOut(1.5f);
        BellaRoMusicPlayer.Instance.StopIntroTheme();
        // Waits out the same 1.5 s as the fade before leaving the scene.
        yield return new WaitForSeconds(1.5f);
        GoToBattleScene();
    }

    void Start() {
        StartCoroutine(InitialDelayRoutine());
    }

    IEnumerator InitialDelayRoutine() {
        // Music starts 0.5 s after Start, 0.2 s after the animation begins.
        yield return new WaitForSeconds(0.3f);
        GetComponent<Animation>().Play();
        yield return new WaitForSeconds(0.2f);
        StartMusic();
    }

    void Update() {
        if (InputWrapper.IsWP8BackButtonPress(1)) {
            // Stops the animation before the 0.5 s fade and the load of build index 0.
            GetComponent<Animation>().Stop();
            StartCoroutine(BackToTitleScene());
        }
    }

    IEnumerator BackToTitleScene() {
        SceneTransitionManager.Current.FadeOut(0.5f);
        // 0.6 s outlasts the 0.5 s fade; Unity's SceneManager is written in full because the
        // unqualified name resolves to the global SceneManager class.
        yield return new WaitForSeconds(0.6f);
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        yield return null;
    }

    public void StartMusic() {
        BellaRoMusicPlayer.Instance.PlayIntroTheme(true);
    }

    public void ShakeCamera(float intensity) {
        CameraShake.Shake(intensity, 1);
    }

    public void StopShakeCamera() {
        CameraShake.StopShaking();
    }

    public void FadeIn(float time) {
        SceneTransitionManager.Current.FadeIn(time);
    }

    public void ShowComicSprite() {
        ComicSprite.SetActive(true);
    }

    public void FadeOut(float time) {
        SceneTransitionManager.Current.FadeOut(time);
    }

    public void GoToBattleScene() {
        // Setting and saving this flag before leaving makes PreparationScene go straight to Battle
        // on later launches.
        Game.Current.CurrentPlayerProfile.HasPlayedOpeningCutScene = true;
        Game.Current.SavePlayerProfile("player_default.prof");
        ComicSprite.SetActive(false);
        Destroy(ComicSprite);
        // The global SceneManager singleton passes through its intermediate scene before loading
        // Battle.
        SceneManager.Instance.ChangeScene("Battle");
    }
}
