using UnityEngine;
using System.Collections;

/// <summary>
/// Picks the background track for each game situation and forwards it to the BgmPlayer singleton,
/// remembering the current theme name so a repeat request does nothing unless forced. Space music
/// starts through a coroutine that fades the main track, waits a second and then chooses a track by
/// territory; the isPlayingSpaceTheme flag lets other Play methods cancel that choice during the
/// wait. The shop theme runs on the overlay channel while the main track is paused, and stopping it
/// resumes the main track. Methods that call StopAllCoroutines also cancel any pending space or
/// shop routine.
/// </summary>
public class BellaRoMusicPlayer : MonoBehaviour
{
    /// <summary>
    /// Prefix joined to each theme name, e.g. "MusicPlayingScripts/" + "Battle_Normal" gives
    /// "MusicPlayingScripts/Battle_Normal", the path passed to BgmPlayer.
    /// </summary>
    private const string resourceMusicFolderName = "MusicPlayingScripts/";
    private const string peacefulSpaceTheme = "Space_Peaceful";
    private const string mysteriousSpaceTheme = "Space_Mysterious";
    private const string curiousSpaceTheme = "Space_Curious";
    private const string empireTheme = "Empire";
    private const string federationTheme = "Federation";
    private const string pirateTheme = "Pirate";
    private const string normalBattleTheme = "Battle_Normal";
    private const string bossBattleTheme = "Battle_Boss";
    private const string openingSequenceTheme = "EmpireFast";
    private const string titleTheme = "Title";
    private const string shopTheme = "Shop";
    private const string introSceneTheme = "IntroSceneBGM";

    /// <summary>
    /// Read only by PlaySpaceThemeRoutine, so a change made through ChangeTerritory takes effect at
    /// the next space-theme start, not on the track already playing.
    /// </summary>
    [SerializeField]
    private Territory currentTerritory = Territory.Peaceful;

    public enum Territory
    {
        Peaceful,
        Empire
    }

    /// <summary>
    /// True from a space-theme request until another Play, FadeOut or shop method clears it;
    /// PlaySpaceTheme starts no new routine while it is set.
    /// </summary>
    private bool isPlayingSpaceTheme
    {
        get;
        set;
    }

    private static BellaRoMusicPlayer instance;

    public static BellaRoMusicPlayer Instance
    {
        get
        {
            // Looks up the scene object once and caches it; if no such object exists the result is
            // null and callers fail on use.
            if (instance == null)
            {
                instance = (BellaRoMusicPlayer)FindObjectOfType(typeof(BellaRoMusicPlayer));
            }
            return instance;
        }
    }

    /// <summary>
    /// Static, so it is shared by every instance; it starts null, so the first request of any theme
    /// always plays.
    /// </summary>
    private static string mCurrentTheme = null;
    public static string CurrentTheme
    {
        get
        {
            return mCurrentTheme;
        }
    }

    public void PlaySpaceTheme()
    {
        if (!isPlayingSpaceTheme)
        {
            isPlayingSpaceTheme = true;
            StartCoroutine(PlaySpaceThemeRoutine());
        }
    }

    /// <summary>
    /// Skips the flag check, so it starts a new routine even while one is already waiting.
    /// </summary>
    public void ForcePlaySpaceTheme()
    {
        isPlayingSpaceTheme = true;
        StartCoroutine(PlaySpaceThemeRoutine());
    }

    IEnumerator PlaySpaceThemeRoutine()
    {
        BgmPlayer.Instance.StopMainFade();

        yield return new WaitForSeconds(1f);

        // Another Play method cleared the flag during the wait, so its theme stays.
        if (!isPlayingSpaceTheme)
        {
            yield break;
        }

        if (currentTerritory == Territory.Empire)
        {
            mCurrentTheme = curiousSpaceTheme;
            // Forced, so the track restarts even if the name already matches, since the main track
            // was just faded out above.
            PlayCuriousSpaceTheme(true);
        }
        else
        {
            mCurrentTheme = peacefulSpaceTheme;
            PlayPeacefulSpaceTheme(true);
        }
    }

    public void ChangeTerritory(Territory territory)
    {
        currentTerritory = territory;
    }

    public void PlayIntroTheme(bool forced)
    {
        // Example: a second PlayIntroTheme(false) while the intro plays leaves the track
        // untouched; PlayIntroTheme(true) restarts it.
        if (forced || mCurrentTheme != introSceneTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = introSceneTheme;
            BgmPlayer.Instance.PlayMain(resourceMusicFolderName + introSceneTheme);
        }
    }

    public void StopIntroTheme()
    {
        StopAllCoroutines();
        StartCoroutine(StopIntroThemeRoutine());
    }

    IEnumerator StopIntroThemeRoutine()
    {
        BgmPlayer.Instance.StopOverlayFade(0.5f);
        BgmPlayer.Instance.StopMainFade(0.5f);

        yield return new WaitForSeconds(1.5f);
    }

    public void PlayBattleTheme(bool forced)
    {
        if (forced || mCurrentTheme != normalBattleTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = normalBattleTheme;
            // Battle tracks use a 0.3 s fade, while most other themes use BgmPlayer's default fade
            // and the intro, opening and title themes switch without one.
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + normalBattleTheme, 0.3f);
        }
    }

    public void PlayBossBattleTheme(bool forced)
    {
        if (forced || mCurrentTheme != bossBattleTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = bossBattleTheme;
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + bossBattleTheme, 0.3f);
        }
    }

    public void PlayEmpireTheme(bool forced)
    {
        if (forced || mCurrentTheme != empireTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = empireTheme;
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + empireTheme);
        }
    }

    public void PlayFederationTheme(bool forced)
    {
        if (forced || mCurrentTheme != federationTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = federationTheme;
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + federationTheme);
        }
    }

    public void PlayPirateTheme(bool forced)
    {
        if (forced || mCurrentTheme != pirateTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = pirateTheme;
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + pirateTheme);
        }
    }

    /// <summary>
    /// Unlike most Play methods it leaves isPlayingSpaceTheme as it is, so when the space routine
    /// calls it the flag stays true and later PlaySpaceTheme calls do nothing.
    /// </summary>
    public void PlayPeacefulSpaceTheme(bool forced)
    {
        if (forced || mCurrentTheme != peacefulSpaceTheme)
        {
            mCurrentTheme = peacefulSpaceTheme;
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + peacefulSpaceTheme);
        }
    }

    public void PlayMysteriousSpaceTheme(bool forced)
    {
        if (forced || mCurrentTheme != mysteriousSpaceTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = mysteriousSpaceTheme;
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + mysteriousSpaceTheme);
        }
    }

    /// <summary>
    /// Also leaves isPlayingSpaceTheme unchanged, for the same reason as PlayPeacefulSpaceTheme.
    /// </summary>
    public void PlayCuriousSpaceTheme(bool forced)
    {
        if (forced || mCurrentTheme != curiousSpaceTheme)
        {
            mCurrentTheme = curiousSpaceTheme;
            BgmPlayer.Instance.PlayMainFade(resourceMusicFolderName + curiousSpaceTheme);
        }
    }

    public void PlayOpeningSequenceTheme(bool forced)
    {
        if (forced || mCurrentTheme != openingSequenceTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = openingSequenceTheme;
            BgmPlayer.Instance.PlayMain(resourceMusicFolderName + openingSequenceTheme);
        }
    }

    /// <summary>
    /// Loads the title track ahead of PlayTitleTheme without changing mCurrentTheme or playback.
    /// </summary>
    public void PreloadTitleTheme()
    {
        BgmPlayer.Instance.PreloadMusic(resourceMusicFolderName + titleTheme);
    }

    public void PlayTitleTheme(bool forced)
    {
        if (forced || mCurrentTheme != titleTheme)
        {
            isPlayingSpaceTheme = false;

            mCurrentTheme = titleTheme;
            BgmPlayer.Instance.PlayMain(resourceMusicFolderName + titleTheme);
        }
    }

    public void FadeOut()
    {
        isPlayingSpaceTheme = false;

        // A name that matches no theme, so the next request of any theme plays even without
        // forcing.
        mCurrentTheme = "none";

        StopAllCoroutines();
        BgmPlayer.Instance.StopMainFade();
    }

    public void PlayShopTheme()
    {
        isPlayingSpaceTheme = false;

        StopAllCoroutines();
        // Runs after StopAllCoroutines, so a pending shop-stop or space routine cannot resume or
        // replace the music once the overlay starts.
        StartCoroutine(PlayShopThemeRoutine());
    }

    IEnumerator PlayShopThemeRoutine()
    {
        // The main track is paused rather than stopped, so StopShopThemeRoutine can resume it; the
        // 1.1 s wait lets the 0.5 s fade finish first.
        BgmPlayer.Instance.PauseMainFade(0.5f);

        yield return new WaitForSeconds(1.1f);

        BgmPlayer.Instance.PlayOverlay(resourceMusicFolderName + shopTheme);
    }

    public void StopShopTheme()
    {
        isPlayingSpaceTheme = false;

        StopAllCoroutines();
        StartCoroutine(StopShopThemeRoutine());
    }

    IEnumerator StopShopThemeRoutine()
    {
        BgmPlayer.Instance.StopOverlayFade(0.5f);

        // Waits for the 0.5 s overlay fade to end before the main track comes back over 2 s.
        yield return new WaitForSeconds(1.5f);

        BgmPlayer.Instance.ResumeMainFade(2f);
    }

    public void EnsurePlayingSpaceTheme()
    {
    }

    /// <summary>
    /// Lowers the main track through BgmPlayer; DuckOff restores it, so calls should be paired.
    /// </summary>
    public void DuckOn()
    {
        BgmPlayer.Instance.DuckMain();
    }

    public void DuckOff()
    {
        BgmPlayer.Instance.RestoreDuckMain();
    }
}
