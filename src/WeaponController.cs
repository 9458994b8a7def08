/*
 * Drives a weapon model through an Animation with an "Activate" clip, which extends or retracts
 * the weapon, and a "Fire" clip, along with optional sounds, a shoot particle effect and a manned
 * effect. Awake fetches the Animation and guarantees both clips exist, so SetActivate and Fire
 * depend on it having run. SetActivateImmediately fetches the Animation itself when needed.
 */
using UnityEngine;


public class WeaponController : MonoBehaviour
{
	/// <summary>
	/// These names are static and shared by every instance. Awake adds empty clips under them when
	/// they are missing, so later lookups by name always find a clip.
	/// </summary>
	public static string activateClipName = "Activate";
	public static string fireClipName = "Fire";

    public WeaponType weaponType;

    private bool mIsActivated;
	private Animation mClip = null;

    private SFXPlayer sfxPlayer;
    public SFXPlayer SfxPlayer
    {
        get
        {
            if (this.sfxPlayer == null)
            {
                this.sfxPlayer = this.GetComponent<SFXPlayer>();
            }
            return this.sfxPlayer;
        }
    }

    [SerializeField]
    private SFX SFXFire;
    [SerializeField]
    private SFX SFXExtend;
    [SerializeField]
    private SFX SFXRetract;

    [SerializeField]
    private ParticleSystem ShootEffect;
    [SerializeField]
    private GameObject MannedEffect;

    private WeaponSoundPlayer soundPlayer;
    public WeaponSoundPlayer SoundPlayer
    {
        get
        {
            if (this.soundPlayer == null)
            {
                this.soundPlayer = this.GetComponentInChildren<WeaponSoundPlayer>();
            }
            return this.soundPlayer;
        }
    }


    public Transform MouthPoint;


	public BellaRo.WeaponModule WeaponModule;


    public void Awake()
    {
		// Requires an Animation on this object or one of its children, because the lookups below
		// dereference it.
		mClip = GetComponentInChildren<Animation>();
		// if clip is not exist, add it automatically
		if (!mClip[activateClipName])
		{
            Debug.Log("Automatically added " + activateClipName + " clip.");
			mClip.AddClip(new AnimationClip(), activateClipName);
		}
		
		if (!mClip[fireClipName])
		{
            Debug.Log("Automatically added " + fireClipName + " clip.");
			mClip.AddClip(new AnimationClip(), fireClipName);
		}
        // ClampForever holds the last frame of Activate after it plays, so an extended weapon
        // stays extended; Fire plays a single time.
        mClip[activateClipName].wrapMode = WrapMode.ClampForever;
        mClip[fireClipName].wrapMode = WrapMode.Once;
        mClip.Stop ();

        if (this.MannedEffect != null)
        {
            this.MannedEffect.SetActive(false);
        }
        if (this.ShootEffect != null)
        {
            this.ShootEffect.Stop();
        }
    }

	// public function
    public void Fire()
    {
        // Stopping first rewinds Fire, so a shot fired during a running Fire animation restarts it
        // from the beginning.
        this.mClip.Stop(fireClipName);
        this.mClip.Play(fireClipName);

        if (this.SfxPlayer != null)
        {
            // just in case
            this.SfxPlayer.Stop(this.SFXExtend);

            this.SfxPlayer.Play(this.SFXFire);
        }

        if (this.ShootEffect != null)
        {
        this.ShootEffect.Play();
        }
    }

	public void SetActivateImmediately(bool value)
	{
        if (this.mClip == null)
        {
            this.mClip = GetComponentInChildren<Animation>();
        }

        this.mClip.Stop();
		this.mIsActivated = value;
		if (mIsActivated)
		{
			// Speed 0 freezes the pose at one end: time 1 shows the weapon fully extended and time
			// 0 fully retracted. No sound or manned effect is changed. Storing mIsActivated here
			// makes a later SetActivate with the same value do nothing.
			this.mClip[activateClipName].normalizedTime = 1;
			this.mClip[activateClipName].speed = 0;
			this.mClip.Play(activateClipName);
		}
		else
		{
			this.mClip[activateClipName].normalizedTime = 0;
			this.mClip[activateClipName].speed = 0;
			this.mClip.Play(activateClipName);
		}
	}

    public void SetActivate(bool value, bool afterFired = false)
    {
        // The transition plays only when the state changes, unless afterFired forces it to replay.
        if (this.mIsActivated != value || afterFired)
        {
            this.mIsActivated = value;
            if (this.mIsActivated)
            {
                this.mClip[activateClipName].normalizedTime = 0;
                this.mClip[activateClipName].speed = 1;
                this.mClip.Play(activateClipName);


                if (this.SfxPlayer != null)
                {
                    // Stopping the opposite sound first keeps extend and retract sounds from
                    // overlapping.
                    this.SfxPlayer.Stop(this.SFXRetract);
                    this.SfxPlayer.Play(this.SFXExtend);
                }
                if (this.MannedEffect != null)
                {
                    this.MannedEffect.SetActive(true);
                }
                }
                else
                {
                this.mClip[activateClipName].normalizedTime = 1;
                // Retracting plays Activate backwards from its end.
                this.mClip[activateClipName].speed = -1;
                this.mClip.Play(activateClipName);




                if (this.SfxPlayer != null)
                {
                    this.SfxPlayer.Stop(this.SFXExtend);
                    this.SfxPlayer.Play(this.SFXRetract);
                }
                if (this.MannedEffect != null)
                {
                    this.MannedEffect.SetActive(false);
                }
            }
        }
    }
}
