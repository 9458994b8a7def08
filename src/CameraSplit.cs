/*
 * Drives a split screen made of two orthographic cameras, each under its own parent, with one mask
 * per camera covering the area past the split line. Public calls such as FocusLeft, FocusRight,
 * PanToShip or StartSplit first snapshot the current parent positions, mask positions, mask
 * rotation and viewport widths, then compute target values. Update blends every one of these along
 * PanCurve over PanDuration. When the pan ends, the ship stored for that move is passed to
 * Battle.Current.SelectShip. GetSideFromMousePosition reads the resulting viewport widths and mask
 * rotation to tell which view the cursor is over.
 */
using UnityEngine;

public class CameraSplit : MonoBehaviour {
  /// <summary>
  /// GetSideFromMousePosition gives -1 left of the split, 1 right of it and 0 while panning.
  /// </summary>
  public const int LEFT_CAMERA = -1;

  #region unity property
  public Transform LeftParent;
  public Transform RightParent;
  public GameObject LeftMask;
  public GameObject RightMask;
  public Camera LeftCamera;
  public Camera RightCamera;
  public AudioListener Listener;

  public float ObliqueAngle;
  public float SwingXPercentage;
  public float SwingYPercentage;
  public float SpliterWidth;
  public float PanDuration;
  public AnimationCurve PanCurve;

  public bool IsPanningAnimation;

  public bool AutoChangeOrthorgonalSizeByScreenAspect;
  #endregion

  #region property
  public bool IsFocusLeft = true;

  /// <summary>
  /// Set in Awake, so it refers to the most recently awakened instance.
  /// </summary>
  public static CameraSplit Current;

  private const float CAMEARA_Y_SHIP_OFFSET = -0.2f;

  private const float CAMEARA_Y_ENEMY_EXTRA_OFFSET = 0.5f;

  private const float CAMEARA_X_SHIP_OFFSET = 0.6f;

  /// <summary>
  /// World width of the whole screen as seen by the left camera, set in Start; StartGame and
  /// SetEndVariables read it, so they need Start to have run.
  /// </summary>
  private float screenWidth;

  private float swingYOffset;

  private float shearLength;

  /// <summary>
  /// Seconds left in the current pan; zero means no pan is running. Update counts it down, and
  /// GetSideFromMousePosition returns 0 while it is above zero.
  /// </summary>
  private float panTime;

  /// <summary>
  /// Snapshot taken by SetStartVariables when a pan begins; Update blends from these toward the end
  /// values below.
  /// </summary>
  private Vector3 startLeftCam;
  private Vector3 startRightCam;
  private float startLeftMask;
  private float startRightMask;
  private float startMaskRot;
  private float startLeftCamWidth;
  private float startRightCamWidth;

  /// <summary>
  /// Targets written by SetEndVariables; mask values are local x positions and widths are viewport
  /// fractions of the screen.
  /// </summary>
  private Vector3 endLeftCam;
  private Vector3 endRightCam;
  private float endLeftMask;
  private float endRightMask;
  private float endMaskRot;
  private float endLeftCamWidth;
  private float endRightCamWidth;

  /// <summary>
  /// Selected when the current pan finishes, where null selects nothing; each pan call overwrites
  /// it.
  /// </summary>
  private BellaRo.Ship shipToSelect;

  /// <summary>
  /// Blocks only FocusLeft and FocusRight; FullLeft, FullRight, PanToShip and StartSplit ignore it.
  /// </summary>
  private bool lockCamFocus;
  #endregion

  #region unity method
  void Awake() {
    Current = this;
    panTime = 0;
  }

  void Start() {
    // Aspect ratios up to 1.4 get size 5 and wider screens get size 4, e.g. 16:9 (about 1.78) gets
    // 4.
    if (AutoChangeOrthorgonalSizeByScreenAspect) {
      float screenAspect = LeftCamera.aspect;
      if (screenAspect <= 1.4f) {
        LeftCamera.orthographicSize = 5;
        RightCamera.orthographicSize = 5;
      }
      else {
        LeftCamera.orthographicSize = 4;
        RightCamera.orthographicSize = 4;
      }
    }

    // With size 4 and aspect 1.78 this is about 14.2 world units; swingYOffset is SwingYPercentage
    // of the full view height.
    screenWidth = LeftCamera.orthographicSize * LeftCamera.aspect * 2;
    swingYOffset = LeftCamera.orthographicSize * 2 * SwingYPercentage;
    // Horizontal run of a line tilted by ObliqueAngle across half the view height, e.g. size 4 and
    // 10 degrees give about 0.71.
    shearLength = Mathf.Abs(LeftCamera.orthographicSize * Mathf.Tan(ObliqueAngle * Mathf.Deg2Rad));
  }

  void Update() {
    // While paused the countdown stops, so a pan freezes mid-way and resumes afterwards.
    if (Game.Current.IsPaused) {
      return;
    }
    if (panTime > 0) {
      panTime -= Time.deltaTime;
      // On the final frame panTime is clamped to zero, so the blend below lands exactly on the
      // curve's value at 1.
      if (panTime <= 0) {
        panTime = 0;
        IsPanningAnimation = false;

        if (shipToSelect != null) {
          Battle.Current.SelectShip(shipToSelect);
        }

        LeftMask.transform.localPosition = new Vector3(endLeftMask, 0, 1);
        RightMask.transform.localPosition = new Vector3(endRightMask, 0, 1);
      }

      // The elapsed fraction runs from 0 to 1, e.g. PanDuration 0.5 with 0.2 left gives 0.6 before
      // the curve reshapes it.
      float percent = PanCurve.Evaluate((PanDuration - panTime) / PanDuration);
      LeftParent.localPosition = Vector3.Lerp(startLeftCam, endLeftCam, percent);
      RightParent.localPosition = Vector3.Lerp(startRightCam, endRightCam, percent);
      LeftMask.transform.localPosition = new Vector3(Mathf.Lerp(startLeftMask, endLeftMask, percent), 0, 1);
      RightMask.transform.localPosition = new Vector3(Mathf.Lerp(startRightMask, endRightMask, percent), 0, 1);
      LeftMask.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.LerpAngle(startMaskRot, endMaskRot, percent));
      // Both masks share one rotation, so the two edges of the split stay parallel.
      RightMask.transform.localRotation = LeftMask.transform.localRotation;
      LeftCamera.rect = new Rect(0f, 0f, Mathf.Lerp(startLeftCamWidth, endLeftCamWidth, percent), 1f);
      float rightWidth = Mathf.Lerp(startRightCamWidth, endRightCamWidth, percent);
      // The right viewport is anchored to the screen's right edge: a width of 0.4 starts at x 0.6.
      RightCamera.rect = new Rect(1 - rightWidth, 0f, rightWidth, 1f);
    }
  }
  #endregion

  #region public
  /// <summary>
  /// Places the left camera on the player with no pan. The left mask is parked just past the right
  /// edge of the view (half the screen plus half the mask), the right viewport gets zero width at x
  /// 1, and the right mask sits past the left edge, so only the left view shows.
  /// </summary>
  public void StartGame(BellaRo.Ship player) {
    LeftParent.position = player.Center + new Vector3(0, CAMEARA_Y_SHIP_OFFSET, -15);
    LeftMask.transform.localPosition = new Vector3(screenWidth / 2 + LeftMask.transform.localScale.x / 2, 0, 1);
    LeftMask.transform.localRotation = Quaternion.identity;
    RightCamera.rect = new Rect(1f, 0f, 0f, 1f);
    RightMask.transform.localPosition = new Vector3(-screenWidth / 2 - RightMask.transform.localScale.x / 2, 0, 1);
    RightMask.transform.localRotation = Quaternion.identity;
    RightCamera.gameObject.SetActive(true);
  }

  /// <summary>
  /// Split point 1 gives the left camera the full width and the right camera none; the right parent
  /// stays where it is.
  /// </summary>
  public void PanToShip(BellaRo.Ship ship) {
    SetStartVariables();
    SetEndVariables(0, 1, ship.Center + new Vector3(0, CAMEARA_Y_SHIP_OFFSET, -15), RightParent.localPosition);
    shipToSelect = ship;
  }

  public void StartSplit(BellaRo.Ship player, BellaRo.Ship enemy) {
    // The right camera jumps to the enemy's left side before the snapshot, so only the viewport
    // widths and the left camera animate into the half-and-half split.
    RightParent.position = enemy.Center + new Vector3(enemy.LocalLeft, CAMEARA_Y_SHIP_OFFSET, -15);
    SetStartVariables();
    SetEndVariables(0, 0.5f, player.Center + new Vector3(player.LocalRight, CAMEARA_Y_SHIP_OFFSET, -15), RightParent.localPosition);
    shipToSelect = null;
  }

  public void LockCameraFocus() {
    lockCamFocus = true;
  }

  public void UnlockCameraFocus() {
    lockCamFocus = false;
  }

  public void FocusLeft(BellaRo.Ship player, BellaRo.Ship enemy) {
    // When locked the call does nothing: no pan starts and IsFocusLeft keeps its value.
    if (lockCamFocus) {
      return;
    }

    SetStartVariables();
    Vector3 spaceCenter = Vector3.zero;
    float spaceLeft = 0;
    if (enemy != null) {
      spaceCenter = enemy.Center;
      spaceLeft = enemy.LocalLeft;
    }
    else {
      spaceCenter = player.Center;
      spaceCenter.x += 20;
      spaceLeft = 0;
    }
    // Tilts the split by -ObliqueAngle, and the left view takes SwingXPercentage of the screen.
    // The left camera drops by swingYOffset and the right one rises by it, shifted left by
    // shearLength to follow the slant.
    SetEndVariables(
        -ObliqueAngle,
        SwingXPercentage,
        player.Center + new Vector3(0, -swingYOffset - CAMEARA_Y_SHIP_OFFSET, -15),
        spaceCenter + new Vector3(spaceLeft - shearLength, swingYOffset - CAMEARA_Y_SHIP_OFFSET, -15));
    shipToSelect = player;

    AttachListenerToCamera(LeftCamera);
    IsFocusLeft = true;
  }

  public void FocusRight(BellaRo.Ship player, BellaRo.Ship enemy) {
    if (lockCamFocus) {
      return;
    }

    SetStartVariables();
    Vector3 spaceCenter = Vector3.zero;
    if (enemy != null) {
      spaceCenter = enemy.Center;
    }
    else {
      spaceCenter = player.Center;
      spaceCenter.x += 20;
    }
    // Mirrors FocusLeft: a positive tilt, a right view 1 - SwingXPercentage wide, a raised player
    // view, and an enemy view that drops, moves 0.6 left and gets 0.5 extra height.
    SetEndVariables(
        ObliqueAngle,
        1 - SwingXPercentage,
        player.Center + new Vector3(player.LocalRight + shearLength, swingYOffset - CAMEARA_Y_SHIP_OFFSET, -15),
        spaceCenter + new Vector3(-CAMEARA_X_SHIP_OFFSET, -swingYOffset - CAMEARA_Y_SHIP_OFFSET + CAMEARA_Y_ENEMY_EXTRA_OFFSET, -15));
    // With a null enemy the pan ends without selecting anything.
    shipToSelect = enemy;

    AttachListenerToCamera(RightCamera);
    IsFocusLeft = false;
  }

  public void FullLeft(BellaRo.Ship player, BellaRo.Ship enemy = null) {
    SetStartVariables();
    SetEndVariables(0, 1,
        player.Center + new Vector3(0, CAMEARA_Y_SHIP_OFFSET, -15),
        RightParent.localPosition);
    shipToSelect = null;

    AttachListenerToCamera(LeftCamera);
  }

  public void FullRight(BellaRo.Ship player, BellaRo.Ship enemy) {
    SetStartVariables();
    // Split point 0 gives the right camera the full screen; the left parent stays put.
    SetEndVariables(0, 0,
        LeftParent.localPosition,
        enemy.Center + new Vector3(0, CAMEARA_Y_SHIP_OFFSET, -15));
    shipToSelect = null;

    AttachListenerToCamera(RightCamera);
  }
  #endregion

  #region private
  /// <summary>
  /// Copies the camera's world position to the listener once, at call time; the pan has only just
  /// been set up, so this is where the camera sits before moving.
  /// </summary>
  private void AttachListenerToCamera(Camera camera) {
    Transform listener = Listener.transform;
    Transform cameraTransform = camera.transform;
    listener.position = cameraTransform.position;
  }

  /// <summary>
  /// Besides snapshotting, this marks the pan as running and restarts the countdown, so a call
  /// during a pan starts the new one from wherever the old one had reached.
  /// </summary>
  private void SetStartVariables() {
    IsPanningAnimation = true;
    startLeftCam = LeftParent.localPosition;
    startRightCam = RightParent.localPosition;
    startLeftMask = LeftMask.transform.localPosition.x;
    startRightMask = RightMask.transform.localPosition.x;
    startMaskRot = LeftMask.transform.localRotation.eulerAngles.z;
    startLeftCamWidth = LeftCamera.rect.width;
    startRightCamWidth = RightCamera.rect.width;
    panTime = PanDuration;
  }

  private void SetEndVariables(
      float angle,
      float splitPoint,
      Vector3 leftOffset,
      Vector3 rightOffset) {
    // Shift so that the seperator line is directly in line with the player ship.
    float sepShiftAmount =
      Mathf.Abs(SpliterWidth * Mathf.Tan(ObliqueAngle * Mathf.Deg2Rad));
    endLeftCam = leftOffset;
    endRightCam = rightOffset;
    // A mask of width w tilted by angle covers w / cos(angle) horizontally; at angle 0 this is
    // just half the mask scale.
    float maskWidthHalf = (LeftMask.transform.localScale.x / Mathf.Cos(angle * Mathf.Deg2Rad)) / 2f;

    // Each camera's view reaches width * screenWidth / 2 from its centre, and the mask centre sits
    // half a mask beyond that edge. E.g. split 0.5, screen 14.2, mask scale 2 and no shift give a
    // left mask at 0.5*14.2/2 + 1 = 4.55.
    if (angle == 0f) {
      endLeftCamWidth = splitPoint;
      endRightCamWidth = 1f - splitPoint;
      endLeftMask = endLeftCamWidth * screenWidth / 2f + maskWidthHalf - sepShiftAmount;
      endRightMask = -(endRightCamWidth * screenWidth) / 2f - maskWidthHalf + sepShiftAmount;
    }
    else {
      // With a tilt, each viewport widens by shearLength / screenWidth so the views overlap under
      // the slanted line, and each mask is pulled back by shearLength. E.g. 0.71 / 14.2 adds about
      // 0.05, so a 0.5 split gives widths near 0.55.
      endLeftCamWidth = splitPoint + shearLength / screenWidth;
      endRightCamWidth = 1f - splitPoint + shearLength / screenWidth;
      endLeftMask = endLeftCamWidth * screenWidth / 2f - shearLength + maskWidthHalf - sepShiftAmount;
      endRightMask = -(endRightCamWidth * screenWidth) / 2f + shearLength - maskWidthHalf + sepShiftAmount;
    }
    endMaskRot = angle;
  }

  /// <summary>
  /// Return 1 if the mouse is on the right of seperation line, -1 otherwise.
  /// </summary>
  public int GetSideFromMousePosition(Vector3 mousePosition) {
    if (panTime > 0) {
      // cannot tell when panning animation happening
      return 0;
    }

    float mouseX = mousePosition.x;
    // Flipped so that height is measured down from the top, because mouse positions start at the
    // bottom.
    float mouseY = Screen.height - mousePosition.y;

    // The wider viewport's mask defines the split line.
    if (LeftCamera.rect.width > RightCamera.rect.width) {
      float angle = LeftMask.transform.rotation.eulerAngles.z;
      // Euler z comes back in 0 to 360, so a tilt of -10 reads as 350 and is folded back to 10;
      // only the size of the tilt is used.
      if (angle > 90) {
        angle = 360 - angle;
      }
      float rad = angle * Mathf.Deg2Rad;
      // Horizontal shift of the slanted line at this height. E.g. a left edge at 1152 pixels (0.6
      // of 1920), 10 degrees and mouseY 540 give about 95, so the boundary sits near 1057.
      float offset = mouseY * Mathf.Tan(rad);
      if (mouseX > (LeftCamera.rect.width * Screen.width) - offset) {
        return 1;
      }
      else {
        return -1;
      }
    }
    else {
      float angle = RightMask.transform.rotation.eulerAngles.z;
      if (angle > 90f) {
        angle = 360f - angle;
      }

      float rad = angle * Mathf.Deg2Rad;
      float offset = mouseY * Mathf.Tan(rad);
      // Left edge of the right viewport in pixels.
      float sepPos = (1f - RightCamera.rect.width) * Screen.width;
      if (mouseX > sepPos + offset) {
        return 1;
      }
      else {
        return -1;
      }
    }
  }
  #endregion
}
