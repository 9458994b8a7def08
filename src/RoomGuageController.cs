/*
 * Shows a health bar above a ship room. Create instantiates a cached prefab. Watch parents it to
 * the room's module beside the leftmost block. The deferred update turns module damage into a bar
 * length and a high or low health material. Bar and background stay hidden while the room is
 * undamaged or its module's Health is zero.
 */
using UnityEngine;
using BellaRo;

public class RoomGuageController : BellaRoBaseMonoBehavior
{
    public Transform Bar;
    public Transform Background;

    public GameObject Cube;

    public Color HightHPColor = new Color(0f, 0.7f, 1f);
    public Color LowHPColor = new Color(1f, 0f, 0f);

    private Room mWatchedRoom = null;
    /// <summary>
    /// Awake sets this to -1, which no clamped percentage can equal, so the first update always
    /// applies.
    /// </summary>
    private float mLastValue = 0f;

    public Room WatchedRoom
    {
        get
        {
            return mWatchedRoom;
        }
    }
    static GameObject mRoomGuagePrefab = null;

    void Awake()
    {
        // Hidden until the first update finds damage to show.
        Background.localScale = Vector3.zero;
        Bar.localScale = Vector3.zero;

        mLastValue = -1f;
    }

    void Start()
    {
        Cube.GetComponent<Renderer>().material = JALRATOMaterialBox.Current.RoomGuageHighHPMaterial;
    }

    public void Watch(Room room)
    {
        mWatchedRoom = room;

        // Expects the room to have at least one block.
        Block theLeftBlock = room.Blocks[0];

        for (int i = 0; i < room.Blocks.Count; ++i)
        {
            Block block = room.Blocks[i];
            // Keeps the block with the smallest x; on a tie, the earlier block stays.
            if (theLeftBlock.Position.x > block.Position.x)
            {
                theLeftBlock = block;
            }
        }

        Vector3 guagePos = theLeftBlock.Position;
        guagePos.y += 0.986f;
        guagePos.z -= 7;

        // The world position is set after parenting, so the gauge lands at the offset block
        // position whatever the module's transform is.
        transform.parent = room.Module.transform;
        transform.position = guagePos;
    }

    public override void DeferUpdate(float deltaTime)
    {
        base.DeferLateUpdate(deltaTime);

        if (mWatchedRoom == null)
        {
            return;
        }

        if (mWatchedRoom.Module.Health == 0)
        {
            Background.localScale = Vector3.zero;
            Bar.localScale = Vector3.zero;
        }
        else
        {
            // Example: Health 100 and HealthDamages 25 give 0.25, so the bar shows 0.75. Damage
            // above Health gives a negative value, which is clamped to 0.
            float percentage = (float)mWatchedRoom.Module.HealthDamages / (float)mWatchedRoom.Module.Health;
            percentage = 1f - percentage;

            if (percentage < 0f)
            {
                percentage = 0f;
            }

            // Scales and materials are touched only when the value has changed since the last
            // applied one.
            if (percentage != mLastValue)
            {
                // Full health hides the gauge entirely.
                if (percentage >= 1f)
                {
                    Background.localScale = Vector3.zero;
                    Bar.localScale = Vector3.zero;
                }
                else
                {
                    // Above 0.3 uses the high health material; 0.3 and below use the low one.
                    if (percentage > 0.3f)
                    {
                        Cube.GetComponent<Renderer>().material = JALRATOMaterialBox.Current.RoomGuageHighHPMaterial;
                    }
                    else
                    {
                        Cube.GetComponent<Renderer>().material = JALRATOMaterialBox.Current.RoomGuageLowHPMaterial;
                    }

                    Background.localScale = Vector3.one;
                    // Only x is scaled, so the bar shortens along its width from its pivot.
                    Bar.localScale = new Vector3(percentage, 1f, 1f);
                }

                mLastValue = percentage;
            }
        }
    }

    public static RoomGuageController Create()
    {
        if (mRoomGuagePrefab == null)
        {
            // The prefab is loaded once and reused by every later Create.
            mRoomGuagePrefab = Resources.Load("Prefab/Room/RoomGuage") as GameObject;
        }

        GameObject guageObject = 
            (GameObject)Instantiate(mRoomGuagePrefab, Vector3.zero, Quaternion.identity);
        return guageObject.GetComponent<RoomGuageController>();
    }
}
