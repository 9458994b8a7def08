/*
 * Moves the player's marker on the star map to follow Game.Current.PlayerToken, scales its radar
 * sprite to the move radius and answers whether a beacon lies within that radius. Update does
 * nothing until SetStartBeacon has placed the token. The ship avatar is rebuilt from the current
 * team's ship only when the team id changes.
 */
using UnityEngine;
using BellaRo;
using System;

public class PlayerTokenController : MonoBehaviour
{
    //The bigger the radius, farther of the token can move
    public float MoveRadius;

    //Drag in the unity editor
    public GameObject RadarSprite;
    public Transform ShipBodyContainer;
    public GameObject ShipAvatar;
    public Camera ControlledCamera;

    public float VisionRadius
    {
        get
        {
            return MoveRadius;
        }
    }

    public void SetMoveRadius(float radius)
    {
        MoveRadius = radius;

        //Actually we want to set the dot size on the map,
        //but this center follows the texture of the radar, (obviously), (0.03f is magic), (1.07f is magic)
        float moveRadiusDotSize = 2.0f * MoveRadius * 0.03f * 1.07f;
        Vector3 originalScale = RadarSprite.transform.localScale;
        if (originalScale.x != moveRadiusDotSize || originalScale.y != moveRadiusDotSize)
        {
            RadarSprite.transform.localScale = new Vector3(moveRadiusDotSize, moveRadiusDotSize, 1.0f);
        }
    }

    public void SetStartBeacon(int sector, int galaxy, Beacon beacon)
    {
        Game.Current.PlayerToken.Beacon = beacon;
        Game.Current.PlayerToken.ResetPointToCurrentBeacon(true);
        mHasSetStartBeacon = true;
    }

    /// <summary>
    /// Distance runs from the token's point to the beacon's x, y with z 0; the beacon the token
    /// already sits on never counts as reachable.
    /// </summary>
    public bool CanMoveToBeacon(Beacon beacon)
    {
        float dist = Vector3.Distance(Game.Current.PlayerToken.Point, new Vector3(beacon.x, beacon.y));
        return dist <= MoveRadius && beacon != Game.Current.PlayerToken.Beacon;
    }

    public bool IsBeaconInVisionRange(Beacon beacon)
    {
        float dist = Vector3.Distance(Game.Current.PlayerToken.Point, new Vector3(beacon.x, beacon.y));
        return dist <= VisionRadius;
    }

    // Use this for initialization
    void Awake()
    {
        RadarLineColor = new Color(0.65f, 1.0f, 0.8f);

        mHasSetStartBeacon = false;

        // Cached here because OnEnable, which Unity runs right after Awake, reads it; it is the
        // shared material, so the alpha change in OnEnable affects every renderer using it.
        mSharedInnerRadarMaterial = RadarSprite.GetComponent<Renderer>().sharedMaterial;
        mLastTeamGuid = Guid.Empty;
    }

    // Update is called once per frame
    void Update()
    {
        if (!mHasSetStartBeacon)
        {
            return;
        }

        // Map points are scaled by 0.03 into world units, the same factor OnDrawGizmos uses for
        // the radius.
        Vector3 position = Game.Current.PlayerToken.Point * 0.03f;
        //Thanks to XZ pain plane rotation
        position.z = -0.1f;
        transform.position = position;
    }

    void Start()
    {
        SetMoveRadius(MoveRadius);
    }

    void OnEnable()
    {
        Color col = mSharedInnerRadarMaterial.color;
        col.a = 1.0f;
        mSharedInnerRadarMaterial.color = col;

        ShipBodyContainer.rotation = Quaternion.identity;
    }

    public void ReloadShipAvatarByCurrentPlayerShip()
    {
        // Skips the rebuild when the team id matches the last one built, so repeated calls cost
        // little.
        Guid currentTeamGuid = Game.Current.Team.ReferenceGuid;
        if(mLastTeamGuid.Equals(currentTeamGuid))
        {
            return;
        }

        Ship currentShip = Game.Current.Team.Ship;
        ShipBodyController currentShipBodyController = currentShip.Drawer.ShipBody.GetComponent<ShipBodyController>();
        GameObject newShipAvatar = Instantiate(currentShipBodyController.Visual);

        newShipAvatar.layer = StarMapController.Instance.gameObject.layer;
        newShipAvatar.transform.parent = ShipAvatar.transform.parent;
        newShipAvatar.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        Vector2 currentShipAvatarScale = newShipAvatar.transform.localScale;
        // Keeps the visual's aspect ratio at a fixed height of 2.5; e.g. a local scale of 2 × 1
        // becomes 5 × 2.5.
        float sizeRatio = currentShipAvatarScale.x / currentShipAvatarScale.y;
        float newHeight = 2.5f;
        newShipAvatar.transform.localScale = new Vector3(newHeight * sizeRatio, newHeight, 1.0f);

        Destroy(ShipAvatar);
        ShipAvatar = newShipAvatar;
        mLastTeamGuid = Game.Current.Team.ReferenceGuid;
    }
    public Color RadarLineColor;

    private void OnDrawGizmos()
    {
        float radius = MoveRadius * 0.03f;
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, radius);
    }

    private bool mHasSetStartBeacon;
    private bool mHasSelectedTargetBeacon;
    private GameObject mShipBody;

    private Guid mLastTeamGuid;
    private Material mSharedInnerRadarMaterial;
}
