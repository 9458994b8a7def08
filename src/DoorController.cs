/*
 * Plays door open and close animations and sounds when its open state changes, and shuts the door
 * by itself unless OpenDoor is called again within 0.3 seconds. Update compares the requested
 * state with the last one shown, so each change plays only once.
 */
using BellaRo;
using UnityEngine;

public class DoorController : MonoBehaviour {
  private bool mOpen;
  private bool mLastOpen;
  private Animation mClip;
  private float mCloseDoorTimer;

  [SerializeField]
  private SFX doorOpen;
  [SerializeField]
  private SFX doorClose;

  private SFXPlayer sfxPlayer;
  public SFXPlayer SfxPlayer {
    get {
      if (sfxPlayer == null) {
        sfxPlayer = GetComponent<SFXPlayer>();
      }
      return sfxPlayer;
    }
  }

  void Awake() {
    mClip = GetComponentInChildren<Animation>();
    mCloseDoorTimer = 0f;
  }

  public void OpenDoor() {
    mOpen = true;
    mCloseDoorTimer = 0.3f;
  }

  public void CloseDoor() {
    mOpen = false;
  }

  void Update() {
    if (mOpen != mLastOpen) {
      if (mOpen) {
        mClip.CrossFade("door_open");
        SfxPlayer.Play(doorOpen);
      }
      else {
        mClip.CrossFade("door_close");
        SfxPlayer.Play(doorClose);
      }
      mLastOpen = mOpen;
    }

    if (mCloseDoorTimer > 0) {
      mCloseDoorTimer -= Time.deltaTime;
    }
    else {
      mOpen = false;
    }
  }
}
