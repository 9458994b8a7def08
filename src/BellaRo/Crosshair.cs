/*
 * Marks where a bullet is headed and reports back once that bullet has arrived or gone.
 * ShowAtPosition places and activates the marker, and WatchBullet attaches a bullet and a
 * callback. Update then polls each frame until the bullet reports HasReachedTarget or its
 * reference is null. At that point the callback runs once with this crosshair and the watch state
 * is cleared.
 */
using UnityEngine;
using System;

namespace BellaRo
{
public class Crosshair : MonoBehaviour
{
    /// <summary>
    /// Fetches the SFXPlayer on this object on first use and caches it.
    /// </summary>
    public SFXPlayer SfxPlayer {
        get {
            if (sfxPlayer == null) {
                sfxPlayer = GetComponent<SFXPlayer>();
            }
            return sfxPlayer;
        }
    }
    private SFXPlayer sfxPlayer;
    
    [SerializeField]
    SFX SFXCrosshairAppear;
    
    public Bullet Bullet;
    
    public Block TargetBlock;
    
    private bool mHasBullet = false;
    private bool mIsDead = false;
    private Action<Crosshair> mFinishWatchCallback = null;
    
    private string bulletType;
    
    public void Awake ()
    {
        mIsDead = false;
    }
    
    public void ShowAtPosition (Vector3 position)
    {
        transform.gameObject.SetActive (true);
        mIsDead = false;
        transform.position = position;
    }
    
    public void WatchBullet (Bullet bullet, Action<Crosshair> finishWatchCallback)
    {
        this.Bullet = bullet;
        mHasBullet = true;
        mFinishWatchCallback = finishWatchCallback;
        bulletType = bullet.BulletType.ToString ();
    }
    
    /// <summary>
    /// Idle until WatchBullet sets mHasBullet. After the callback fires, polling resumes only once
    /// ShowAtPosition clears mIsDead and WatchBullet attaches a new bullet.
    /// </summary>
    public void Update ()
    {
        if (mIsDead) {
            return;
        }
        bool shouldDie = false;
        if (mHasBullet) {
            if (this.Bullet != null) {
                if (this.Bullet.HasReachedTarget) {
                    mIsDead = true;
                    shouldDie = true;
                }
            } else {
                mHasBullet = false;
                mIsDead = true;
                shouldDie = true;
            }
            if (shouldDie) {
                if (mFinishWatchCallback != null) {
                    mFinishWatchCallback (this);
                    mFinishWatchCallback = null;
                }
                Bullet = null;
                mIsDead = true;
                mHasBullet = false;
            }
        }
    }
}
}
