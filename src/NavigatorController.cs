/*
 * Drives a galaxy marker that points toward a target from the edge of the view and pins onto the
 * target once it is visible. Each FrameUpdate reads the camera's visible rectangle on the z=0
 * plane. In navigate state it moves the marker toward the target inside an inset rectangle, turns
 * it toward the target, and pins once the target enters the full view; pin state reverts when the
 * target leaves, unless IsPinModeOnly holds. SetTargetBeacon or SetTargetPosition restarts
 * navigation, and a bound bookmark sets the particle, the info text and, for daily quests, a
 * countdown.
 */
using UnityEngine;
using BellaRo;
using BellaRo.Utilities;
 
public class NavigatorController : BellaRoBaseMonoBehavior {
    public float screenTopOffset = 0.25f;
 
    public float screenBottomOffset = 0.25f;
 
    public float screenLeftOffset = 0.25f;
 
    public float screenRightOffset = 0.25f;
 
    public float moveSpeed;
 
    public float rotateSpeed;
 
    public float screenEdgeOffset;
 
    public float minDistanceToBePinned;
   
    public string info;
 
    public bool IsPinModeOnly;
 
    public Camera controlledCamera;
 
    public GameObject arrowSprite;
   
    public Material RedArrowMaterial;
   
    public Material BlueArrowMaterial;
   
    private Beacon mTargetBeacon;
   
    private Vector3 mTargetPosition;
 
    private Vector3 mTopRight;
 
    private Vector3 mBottomLeft;
 
    private float mDistanceFromCamera;
 
    private float mDistanceToTarget;
 
    /// <summary>
    /// Holds STATE_NAVIGATE or STATE_PIN; Awake starts in navigate.
    /// </summary>
    private byte mState;
   
    private const byte STATE_NAVIGATE = 1; 
 
    private const byte STATE_PIN = 2;
 
    public GameObject Signal;
   
    public ParticleSystem SignalParticleSystem;
   
    private BoxCollider mCachedBoxCollider;
   
    private BeaconBookmark mBeaconBookmark;
 
    private Quest mAssociatedQuest;
   
    private DailyQuest mAssociatedQuestAsDailyQuest;
   
    private bool mIsFadable;
 
    public Beacon TargetBeacon
    {
        get
        {
            return mTargetBeacon;
        }
    }
   
    public bool IsPinned()
    {
        return mState == STATE_PIN;
    }
   
    void Start ()
    {
    }
   
    void Awake()
    {
        // Raises inspector values to minimums, while moveSpeed is always forced to 100.
        rotateSpeed = Mathf.Max(rotateSpeed, 3f);
        moveSpeed = 100;
        screenEdgeOffset = Mathf.Max(screenEdgeOffset, 0.25f);
        minDistanceToBePinned = Mathf.Max(minDistanceToBePinned, 5f);
        mState = STATE_NAVIGATE;
       
        SignalParticleSystem.startSize = 4f;
       
        // The 2x2 collider stays enabled while navigating and is disabled when navigation reaches
        // the visible target.
        mCachedBoxCollider = this.gameObject.AddComponent<BoxCollider>();
        mCachedBoxCollider.size = new Vector3(2f, 2f, 1f);
       
        arrowSprite.GetComponent<MeshRenderer>().material = RedArrowMaterial;
    }
 
    public override void FrameUpdate(float deltaTime)
    {
        Camera c = controlledCamera;
        // Assumes the camera sits at negative z looking toward +z, so this is its distance to the
        // z=0 plane where markers lie.
        mDistanceFromCamera = - c.transform.position.z;
        mDistanceToTarget = (mTargetPosition - this.transform.position).magnitude;
 
        CameraService.GetCameraBoundary(c, mDistanceFromCamera, out mBottomLeft, out mTopRight);
 
        var bl = mBottomLeft;
        var tr = mTopRight;       
        // Half the diagonal of the visible rectangle; for example, a 16 by 12 view gives sqrt(64 +
        // 36) = 10. The marker aims at this distance from the view centre toward the target and is
        // then clamped.
        float radius = Mathf.Sqrt(Mathf.Pow((tr.x - bl.x) / 2f, 2f) + Mathf.Pow((tr.y - bl.y) / 2f, 2f));
 
        // bl and tr now hold the inset bounds used for clamping, while mBottomLeft and mTopRight
        // keep the full view used by IsInCamera and the scale.
        CameraService.GetCameraBoundaryWithPixelOffset(c, mDistanceFromCamera, this.screenTopOffset, this.screenBottomOffset, this.screenLeftOffset, this.screenRightOffset, out bl, out tr);
       
        if (mState == STATE_NAVIGATE)
        {
            // Pin-only navigators go straight to the target and stay pinned, without the collider
            // and signal changes made below.
            if(this.IsPinModeOnly)
            {
                mState = STATE_PIN;
                this.transform.position = mTargetPosition;
               
                if(arrowSprite.activeSelf)
                {
                    arrowSprite.SetActive(false);
                }
               
                return;
            }
           
            if(!arrowSprite.activeSelf)
                arrowSprite.SetActive(true);
 
            Vector3 camPos = c.transform.position + Vector3.forward * mDistanceFromCamera;
            Vector3 direction = mTargetPosition - camPos;
 
            camPos = (camPos + direction.normalized * radius);
            // Limits the step to moveSpeed times the frame time from the current position before
            // clamping.
            camPos = Vector3.MoveTowards(transform.position, camPos, moveSpeed * Time.deltaTime);
            camPos.x = Mathf.Max(bl.x, camPos.x);
            camPos.y = Mathf.Max(bl.y, camPos.y);
            camPos.x = Mathf.Min(tr.x, camPos.x);
            camPos.y = Mathf.Min(tr.y, camPos.y);
 
            // With moveSpeed 100 the lerp factor reaches 1 at usual frame rates (0.016 s gives
            // 1.6, clamped to 1), so the marker lands on the clamped point with z 0.
            this.transform.position = Vector3.Lerp(
                    this.transform.position,
                    new Vector3(camPos.x, camPos.y, 0),
                    moveSpeed * Time.deltaTime);
 
            direction = mTargetPosition - this.transform.position;
            // Turns the transform's right axis toward the target over several frames.
            this.transform.right = Vector3.Slerp(this.transform.right, direction, rotateSpeed * Time.deltaTime);
           
            // Tests against the full view, not the inset one, so pinning happens as soon as the
            // target is on screen.
            if(this.IsInCamera(mTargetPosition) )
            {
                this.transform.position = mTargetPosition;
                mCachedBoxCollider.enabled = false;
                mState = STATE_PIN;
                Signal.transform.localPosition = new Vector3(0, 0, 0);
                SignalParticleSystem.startSize = 4f;
                if(arrowSprite.activeSelf)
                {
                    arrowSprite.SetActive(false);
                }
            }
        }
        else if (mState == STATE_PIN)
        {
            if(this.IsPinModeOnly)
            {
                // do nothing
            }
            else
            {
                if(!this.IsInCamera(mTargetPosition))
                {
                    mState = STATE_NAVIGATE;
                    Signal.transform.localPosition = new Vector3(1, 0, 0);
                    mCachedBoxCollider.enabled = true;
                    SignalParticleSystem.startSize = 3f;
                    if(!arrowSprite.activeSelf)
                        arrowSprite.SetActive(true);
                }
            }
        }
 
        // Scales with the visible width so the marker keeps a steady screen size: a view 40 units
        // wide gives scale 1, and one 80 wide gives scale 2.
        transform.localScale = Vector3.one * (mTopRight.x - mBottomLeft.x) / 40f;
 
        // For daily quests, info is rewritten every frame with the time left.
        if (mAssociatedQuestAsDailyQuest != null)
        {
            info = string.Format("Distress ({0})", mAssociatedQuestAsDailyQuest.GetTimeLeftAsString());
        }
    }
   
    public void SetFadableWhenCameraZoomOut(bool fadable)
    {
        mIsFadable = fadable;
    }
   
    public void ShowSignalParticle()
    {
        SignalParticleSystem.gameObject.SetActive (true);
    }
   
    public void HideSignalParticle()
    {
        SignalParticleSystem.gameObject.SetActive (false);
    }
 
    /// <summary>
    /// Always returns to navigate state; if navigation had pinned the marker, it first restores the
    /// unpinned signal offset, collider and particle size.
    /// </summary>
    public void SetTargetPosition(Vector3 position)
    {
        mTargetPosition = position;
        if (mState == STATE_PIN && !mCachedBoxCollider.enabled)
        {
            Signal.transform.localPosition = new Vector3(1, 0, 0);
            mCachedBoxCollider.enabled = true;
            SignalParticleSystem.startSize = 3f;
        }
        mState = STATE_NAVIGATE;

    }
   
    public void SetStargateTint(bool isStargate)
    {
        if(isStargate)
        {
            arrowSprite.GetComponent<MeshRenderer>().material = BlueArrowMaterial;
        }
        else
        {
            arrowSprite.GetComponent<MeshRenderer>().material = RedArrowMaterial;
        }
    }
   
    public void SetTargetBeacon(Beacon beacon, string information)
    {
        mTargetBeacon = beacon;
        // Beacon coordinates are scaled by 0.03 into world units.
        SetTargetPosition(new Vector3(beacon.x * 0.03f, beacon.y * 0.03f, 0));
        info = information;
    }
   
    public void SetBeaconBookmark(BeaconBookmark bookmark)
    {
        Debug.Log("[NavigatorController] SetBeaconBookmark " + bookmark.ToString());
       
        mBeaconBookmark = bookmark;
        mBeaconBookmark.OnNotifyUpdate += mBeaconBookmark_OnNotifyUpdate;
        // Runs the handler once at once, so the caches, particle and info match the bookmark
        // before any update notice.
        mBeaconBookmark_OnNotifyUpdate(mBeaconBookmark);
    }
   
    private void mBeaconBookmark_OnNotifyUpdate(BeaconBookmark obj)
    {
        // caching
        this.DoCachingQuestInstance ();
       
        // update navi behave
        if(mBeaconBookmark != null)
        {
            // Daily quest bookmarks never show the particle. Other types show it only for main
            // story quests.
            if(mBeaconBookmark.BookmarkType == Settings.BOOKMARK_TYPE_DAILY_QUEST_MISSION)
            {
                HideSignalParticle ();
            }
            else
            {
                Quest q = MissionManager.Current.GetQuestFromGuid(mBeaconBookmark.QuestGuid);
                if(q != null && MissionManager.Current.IsMainStoryQuest(q))
                {
                    ShowSignalParticle ();
                }
                else
                {
                    HideSignalParticle ();
                }
            }
        }
       
        // update description
        info = obj.Title;
    }
   
    private void DoCachingQuestInstance()
    {
        // With an empty QuestGuid the cached quest fields keep their previous values.
        if(mBeaconBookmark.QuestGuid != System.Guid.Empty)
        {
            mAssociatedQuest = MissionManager.Current.GetQuestFromGuid(mBeaconBookmark.QuestGuid);
           
            if(mAssociatedQuest is DailyQuest)
            {
                mAssociatedQuestAsDailyQuest = mAssociatedQuest as DailyQuest;
            }
            else
            {
                mAssociatedQuestAsDailyQuest = null;
            }
        }
    }
   
    /// <summary>
    /// Also clears the quest caches, so FrameUpdate stops writing the countdown into info.
    /// </summary>
    public void UnsetBeaconBookmark()
    {
        if(mBeaconBookmark != null)
        {
            mBeaconBookmark.OnNotifyUpdate -= mBeaconBookmark_OnNotifyUpdate;
            mBeaconBookmark = null;
            mAssociatedQuest = null;
            mAssociatedQuestAsDailyQuest = null;
        }
    }
 
    private bool IsInCamera(Vector3 p)
    {
        // Inclusive test against the full view rectangle computed in the last FrameUpdate.
        return (((p.x >= mBottomLeft.x && p.x <= mTopRight.x )&&(p.y >= mBottomLeft.y && p.y <= mTopRight.y)));
    }

    public int GetMarkerType()
    {
        if (mBeaconBookmark == null)
            return 0;
           
        return mBeaconBookmark.MarkerType;
    }
}
