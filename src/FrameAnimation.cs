/*
 * Drives a sprite-sheet character drawn on a mesh. Each frame, Update advances currentFrame by the
 * per-frame times in FrameAnimationSettings, and UpdateSpritePicture writes that frame's UVs,
 * scale, offset and palette material to the child renderer. Facing is shown by the sign of the
 * body's x scale. Kill and Sleep freeze frame advance on the Die pose and play a rotate clip with
 * an added y-position curve; WakeUp resumes advance and resets the rotator. Start must run before
 * Update, since it caches the body and renderer transforms.
 */
using UnityEngine;

/// <summary>
/// Serializable so Unity can show and store it in inspector fields.
/// </summary>
[System.Serializable]
public class FrameAnim
{
    public int startFrame;
    public int endFrame;
    public float frameTime;
    public bool looped;
}

[System.Obsolete]
public class FrameAnimation : MonoBehaviour
{
    [SerializeField]
    private FrameAnimationSettings frameAnimationSettings;
    
    public FrameAnimationSettings FrameAnimationSettings {
        get {
            return frameAnimationSettings;
        }
        set {
            frameAnimationSettings = value;
        }
    }
    private MeshFilter spriteMeshFilter;
    /// <summary>
    /// Cached after the first lookup: the first MeshFilter found on this object or its children.
    /// </summary>
    public MeshFilter SpriteMeshFilter {
        get {
            if (spriteMeshFilter == null) {
                spriteMeshFilter = gameObject.transform.GetComponentInChildren<Transform> ().gameObject.GetComponentInChildren<MeshFilter> ();
            }
            return spriteMeshFilter;
        }
    }
    
    [SerializeField]
    private Facing facing = Facing.Left;
    
    [SerializeField]
    private Pose pose;
    
    
    /// <summary>
    /// Changing the pose restarts at frame 0. The setter ignores changes while dying, so Kill and
    /// Sleep set Pose.Die before raising isDying.
    /// </summary>
    public Pose Pose {
        get {
            return pose;
        }
        set {
            if (pose != value && !isDying) {
                currentFrame = 0;
                pose = value;
            }
        }
    }
    public Facing Facing {
        get {
            return facing;
        }
        set {
            facing = value;
        }
    }
    
    [SerializeField]
    private int colorPalette = 0;
    public int ColorPalette {
        get {
            return colorPalette;
        }
        set {
            // Palettes without a material in the settings are ignored.
            if (FrameAnimationSettings.MaterialOfColorPalette (value) != null) {
                colorPalette = value;
                ChangeColorPalette (value);
            }
        }
    }
    private bool isDying = false;
    
    private float dieTransparency = 1f;
    
    private const Pose dyingPose = Pose.Die;
    
    private const float dieFadeTime = 0.6f;
    
    private int currentFrame = 0;
    
    private float nextFrameTime = 0;
    
    private const float defaultScale = 1.12f;
    
    private Transform frameAnimationRenderer;
    
    private Animation frameAnimationRotator;
    
    private Transform body;
    
    private const int dieShakeTimes = 4;
    private const float dieShakeLength = 0.2f;
    private const float dieShakeIntensity = 0.01f;
    private const float dieShockLength = 0.95f;
    private const float dieRotateDownFinishTime = 1.05f;
    
    private UnityEngine.AnimationClip mSleepClip;
    
    void Start ()
    {
        body = transform;
        // Expects the renderer to be child 0 of child 0.
        frameAnimationRenderer = gameObject.transform.GetChild (0).GetChild (0);
        frameAnimationRotator = gameObject.GetComponentInChildren<Animation> ();
        ChangeColorPalette (ColorPalette);
    }
    
    void Update ()
    {
        if (! isDying) {
            nextFrameTime -= Time.deltaTime;
            // Catches up over several frames when deltaTime is long. With 0.1 s frames,
            // nextFrameTime 0.05 and deltaTime 0.25, it goes to -0.2, advances, goes to -0.1,
            // advances, reaches 0.0 and stops, so two frames pass. A frame time of zero or less
            // breaks out to avoid looping forever.
            while (nextFrameTime < 0f) {
                NextFrame ();
                // 次のフレームの時間を取得し、取得できた場合に、そのその時間をinclude
                if (!RefreshFrameTime ()) {
                    break;
                }
            }
        }
        UpdateSpritePicture ();
    }
    
    private void NextFrame ()
    {
        currentFrame++;
        if (currentFrame >= FrameAnimationSettings.FrameCountOf (Pose)) {
            currentFrame = 0;
        }
    }
    
    private void UpdateSpritePicture ()
    {
        // Facing Right mirrors the body with a negative x scale. With CharacterScale 2, Right
        // gives (-2.24, 2.24, 1.12) and Left gives (2.24, 2.24, 1.12); z is never multiplied by
        // CharacterScale.
        float reverse = (Facing == Facing.Right) ? -1 : 1;
        Vector2[] uv = FrameAnimationSettings.UvOf (Pose, currentFrame);
        // Assigning through mesh rather than sharedMesh gives this filter its own mesh instance,
        // so UV edits do not reach other objects.
        SpriteMeshFilter.mesh.uv = uv;
        
        Vector2 scale = FrameAnimationSettings.LocalScaleOf (Pose, currentFrame);
        frameAnimationRenderer.localScale = new Vector3 (scale.x, scale.y, 1);
        if (Facing == Facing.Right) {
            body.localScale = new Vector3 (defaultScale * reverse * FrameAnimationSettings.CharacterScale, defaultScale * FrameAnimationSettings.CharacterScale, defaultScale);
        } else if (Facing == Facing.Left) {
            body.localScale = new Vector3 (Mathf.Abs (defaultScale) * FrameAnimationSettings.CharacterScale, defaultScale * FrameAnimationSettings.CharacterScale, defaultScale);
        } else {
            body.localScale = new Vector3 (defaultScale * FrameAnimationSettings.CharacterScale, defaultScale * FrameAnimationSettings.CharacterScale, defaultScale);
        }
        
        Vector2 translate = FrameAnimationSettings.CompensationTranslateOf (Pose, currentFrame);
        // Adds the per-frame compensation to the global Offset from the settings.
        frameAnimationRenderer.localPosition = new Vector3 (translate.x, translate.y, 0) + new Vector3 (FrameAnimationSettings.Offset.x, FrameAnimationSettings.Offset.y, 0);
        ChangeColorPalette (ColorPalette);
    }
    
    /// <summary>
    /// Adds the duration of the frame just entered to the countdown, and returns false when that
    /// duration is zero or less.
    /// </summary>
    private bool RefreshFrameTime ()
    {
        float t = FrameAnimationSettings.FrameTimeOf (Pose, currentFrame);
        if (t <= 0f) {
            return false;
        }
        nextFrameTime += t;
        return true;
    }
    
    private void ChangeColorPalette (int paletteIndex)
    {
        SpriteMeshFilter.GetComponent<Renderer>().sharedMaterial = FrameAnimationSettings.MaterialOfColorPalette (paletteIndex);
    }

    /********played as an animation  when die */
    public  void  Kill ()
    {
        // Must run while isDying is still false, or the Pose setter would ignore it.
        Pose = Pose.Die;
        isDying = true;
        UpdateSpritePicture ();
        
        body.GetChild (0).localPosition = new Vector3 (body.localPosition.x, body.localPosition.y, 90f);
        UnityEngine.Animation rotator = gameObject.GetComponentInChildren<UnityEngine.Animation> ();
        // The clip is instantiated so that the curve added below changes a copy, not the clip
        // stored on the Animation. DieDirection 0 picks the forward rotation.
        UnityEngine.AnimationClip clip = Instantiate (rotator.GetClip ((FrameAnimationSettings.DieDirection == 0) ? "DieRotateForward" : "DieRotateBackward")) as UnityEngine.AnimationClip;
        // Foot compensation at 0.95 s, back to 0 at 1.05 s, then keys every 0.05 s from 1.05 s
        // alternating -0.01 and +0.01 for a short shake.
        AnimationCurve curve = new AnimationCurve ();
        curve.AddKey (new Keyframe(dieShockLength, FrameAnimationSettings.DieFootCompensation, 0f, 0f));
        curve.AddKey (new Keyframe(dieRotateDownFinishTime, 0f, 0f, 0f));
        for (int i = 0; i < dieShakeTimes; i++) {
            curve.AddKey (dieRotateDownFinishTime + i * 0.05f, dieShakeIntensity * ((i % 2 == 0) ? -1 : 1));
        }
        clip.SetCurve (string.Empty, typeof(Transform), "localPosition.y", curve);
        rotator.AddClip (clip, "dieAnimation");
        rotator.Play ("dieAnimation");
    }
    
    public void Sleep ()
    {
        Pose = Pose.Die;
        isDying = true;
        UpdateSpritePicture ();
        
        body.GetChild (0).localPosition = new Vector3 (body.localPosition.x, body.localPosition.y, 90f);
        UnityEngine.Animation rotator = gameObject.GetComponentInChildren<UnityEngine.Animation> ();
        // Unlike Kill, the sleep clip is built and added once, then reused on later calls.
        if (mSleepClip == null) {
            mSleepClip = Instantiate (rotator.GetClip ((FrameAnimationSettings.DieDirection == 0) ? "DieRotateForward" : "DieRotateBackward")) as UnityEngine.AnimationClip;
            AnimationCurve curve = new AnimationCurve ();
            curve.AddKey (new Keyframe(dieShockLength, FrameAnimationSettings.DieFootCompensation, 0f, 0f));
            curve.AddKey (new Keyframe(dieRotateDownFinishTime, 0f, 0f, 0f));
            for (int i = 0; i < dieShakeTimes; i++) {
                curve.AddKey (dieRotateDownFinishTime + i * 0.05f, dieShakeIntensity * ((i % 2 == 0) ? -1 : 1));
            }
            mSleepClip.SetCurve (string.Empty, typeof(Transform), "localPosition.y", curve);
            rotator.AddClip (mSleepClip, "sleepAnimation");
        }
        // Reset to 1 before each play so the clip runs forward at normal rate.
        rotator["sleepAnimation"].speed = 1f;
        rotator.Play ("sleepAnimation");
    }
    
    /// <summary>
    /// Re-enables frame advance and clears the rotation and offset left by the clip. Pose stays Die
    /// until a caller sets another, which the setter now accepts.
    /// </summary>
    public void WakeUp ()
    {
        isDying = false;
        frameAnimationRotator.transform.localRotation = UnityEngine.Quaternion.identity;
        frameAnimationRotator.transform.localPosition = UnityEngine.Vector3.zero;
    }
    
    const float crossRadius = 0.15f;
    
    /// <summary>
    /// Draws a cyan cross of half-width crossRadius in the Scene view, at transform.position offset
    /// again by localPosition.
    /// </summary>
    void OnDrawGizmos ()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine (transform.position + new Vector3 (transform.localPosition.x - crossRadius, transform.localPosition.y, transform.localPosition.z), transform.position + new Vector3 (transform.localPosition.x + crossRadius, transform.localPosition.y, transform.localPosition.z));
        Gizmos.DrawLine (transform.position + new Vector3 (transform.localPosition.x, transform.localPosition.y + crossRadius, transform.localPosition.z), transform.position + new Vector3 (transform.localPosition.x, transform.localPosition.y - crossRadius, transform.localPosition.z));
    }
}

public class FrameAnimationData
{
    private Pose[] poses;
}
