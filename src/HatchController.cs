/*
 * Plays the hatch open or close clip whenever the public Open flag changes; subclasses can
 * override ReloadClip to change what plays. mLastOpen starts false, so a hatch that starts closed
 * plays nothing.
 */
using BellaRo;
using UnityEngine;

public class HatchController : MonoBehaviour {
  public bool Open;
  private bool mLastOpen;
  protected Animation mClip;
  
  public void Awake() {
    mClip = GetComponentInChildren<Animation>();
  }

  public void Update() {
    if (Open != mLastOpen) {
      ReloadClip();
      mLastOpen = Open;
    }
  }

  public virtual void ReloadClip() {
    if (Open) {
      mClip.CrossFade("hatch_open");
    }
    else {
      mClip.CrossFade("hatch_close");
    }
  }
}
