/*
 * A single place for UI and game sound cues. Each cue is an SFX assigned in the inspector, and
 * each public method plays or stops one cue through the SFXPlayer on the same GameObject. Callers
 * reach the component through the static Instance, which finds the first SystemAudio in the loaded
 * scenes and caches it.
 */
using UnityEngine;

public class SystemAudio : MonoBehaviour
{
    /// <summary>
    /// Cached by the Sfx property; private methods never touch it directly.
    /// </summary>
    private SFXPlayer sfx;

    /// <summary>
    /// The cues are serialized fields, so each scene's instance gets its clips from the inspector.
    /// Each public method below uses exactly one field, or two for BattleStart.
    /// </summary>
    [SerializeField]
    private SFX UiOk;
    [SerializeField]
    private SFX UiCancel;
    [SerializeField]
    private SFX UiDisabled;
    [SerializeField]
    private SFX UiSelect;
    [SerializeField]
    private SFX UiSwitchSide;
    [SerializeField]
    private SFX UiBattleStart;
    [SerializeField]
    private SFX UiBattleStartBegin;
    [SerializeField]
    private SFX UiReward;
    [SerializeField]
    private SFX UiEquipped;
    [SerializeField]
    private SFX shipExplode;
    [SerializeField]
    private SFX moduleZoomIn;
    [SerializeField]
    private SFX moduleZoomOut;
    [SerializeField]
    private SFX cooldownFinished;
    [SerializeField]
    private SFX starmapThruster;
    [SerializeField]
    private SFX starmapConfirm;
    [SerializeField]
    private SFX starmapAmbient;
    [SerializeField]
    private SFX maintenance;
    [SerializeField]
    private SFX repairNow;
    [SerializeField]
    private SFX dismiss;
    [SerializeField]
    private SFX buy;
    [SerializeField]
    private SFX sell;
    [SerializeField]
    private SFX gameOver;
    [SerializeField]
    private SFX transmission;
    [SerializeField]
    private SFX eventDamaged;
    [SerializeField]
    private SFX eventBeep;
    [SerializeField]
    private SFX eventNewCrew;
    [SerializeField]
    private SFX eventBigBomb;
    [SerializeField]
    private SFX eventBomb;
    [SerializeField]
    private SFX eventActivate;
    [SerializeField]
    private SFX startGame;
    [SerializeField]
    private SFX shipWarp;
    [SerializeField]
    private SFX cloakOn;
    [SerializeField]
    private SFX alert;
    [SerializeField]
    private SFX teleportArrive;
    [SerializeField]
    private SFX bulletMiss;
    [SerializeField]
    private SFX fireWarning;
    private bool isFireWarning;

    private static SystemAudio instance;

    private SFXPlayer Sfx
    {
        get
        {
            // The lookup repeats until it finds a component. Unity's null check also counts a
            // destroyed component as null, so a destroyed player is fetched again.
            if (sfx == null)
            {
                sfx = GetComponent<SFXPlayer>();
            }
            return sfx;
        }
    }

    void Start()
    {
    }

    public static SystemAudio Instance
    {
        get
        {
            // FindObjectOfType searches the loaded scene, so the first access costs a search and
            // later ones use the cache. If no SystemAudio exists, this returns null.
            if (instance == null)
            {
                instance = (SystemAudio)FindObjectOfType(typeof(SystemAudio));
            }
            return instance;
        }
    }

    public void UIOk()
    {
        Sfx.Play(UiOk);
    }

    public void UICancel()
    {
        Sfx.Play(UiCancel);
    }

    public void UIDisabled()
    {
        Sfx.Play(UiDisabled);
    }

    public void UISelect()
    {
        Sfx.Play(UiSelect);
    }

    public void UISwitchSide()
    {
        Sfx.Play(UiSwitchSide);
    }

    public void BattleStart()
    {
        // The lead-in cue plays at once and the main cue starts 0.25 seconds later; the second
        // argument to Play is the same delay UIEquipped passes through.
        Sfx.Play(UiBattleStartBegin);
        Sfx.Play(UiBattleStart, 0.25f);
    }

    public void UIEquipped(float delayTime = 0f)
    {
        // With the default delay of 0, the cue plays immediately.
        Sfx.Play(UiEquipped, delayTime);
    }

    public void UIReward()
    {
        Sfx.Play(UiReward);
    }

    public void ShipExplode()
    {
        Sfx.Play(shipExplode);
    }

    public void ModuleZoomIn()
    {
        Sfx.Play(moduleZoomIn);
    }

    public void ModuleZoomOut()
    {
        Sfx.Play(moduleZoomOut);
    }

    public void CooldownFinished()
    {
        Sfx.Play(cooldownFinished);
    }

    public void StarmapConfirm()
    {
        Sfx.Play(starmapConfirm);
    }

    public void StarmapThruster()
    {
        Sfx.Play(starmapThruster);
    }

    public void StarmapAmbientStart()
    {
        // The ambient cue is the only one this class also stops; callers must pair
        // StarmapAmbientStart with StarmapAmbientStop.
        Sfx.Play(starmapAmbient);
    }

    public void StarmapAmbientStop()
    {
        // Stops the same SFX that StarmapAmbientStart played.
        Sfx.Stop(starmapAmbient);
    }

    public void Maintenance()
    {
        Sfx.Play(maintenance);
    }

    public void RepairNow()
    {
        Sfx.Play(repairNow);
    }

    public void Dismiss()
    {
        Sfx.Play(dismiss);
    }

    public void Buy()
    {
        Sfx.Play(buy);
    }

    public void Sell()
    {
        Sfx.Play(sell);
    }

    public void GameOver()
    {
        Sfx.Play(gameOver);
    }

    public void Transmission()
    {
        Sfx.Play(transmission);
    }

    public void EventDamaged()
    {
        Sfx.Play(eventDamaged);
    }

    public void EventBeep()
    {
        Sfx.Play(eventBeep);
    }

    public void EventNewCrew()
    {
        Sfx.Play(eventNewCrew);
    }

    public void EventBigBomb()
    {
        Sfx.Play(eventBigBomb);
    }

    public void EventBomb()
    {
        Sfx.Play(eventBomb);
    }

    public void EventActivate()
    {
        Sfx.Play(eventActivate);
    }

    public void StartGame()
    {
        Sfx.Play(startGame);
    }

    public void ShipWarp()
    {
		Sfx.Play(shipWarp);
	}

    public void CloakOn()
	{
		Sfx.Play(cloakOn);
	}

	public void Alert()
	{
		Sfx.Play(alert);
	}

    public void TeleportArrive() {
        Sfx.Play(teleportArrive);
    }

    public void BulletMiss() {
        Sfx.Play(bulletMiss);
    }

    public void FireWarning() {
        // Plays the cue on every call.
        Sfx.Play (fireWarning);
    }
}
