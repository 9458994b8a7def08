/*
 * Binds a scene object to a remote user's galaxy token. SetToken subscribes to the token's removal
 * and takes a navigator from the galaxy controller's pool, then pins it to the token's beacon
 * under the remote team's name. Update places the object at the token's point scaled by 0.03. When
 * the token is removed, the navigator goes back to the pool and the object is destroyed.
 * ReloadShipAvatar rebuilds the avatar from the team's raw data through a temporary file, and
 * falls back to a random bot team if loading fails.
 */
using BellaRo;
using BellaRo.Entity.Online;
using BellaRo.Utilities;
using System;
using System.IO;
using UnityEngine;

public class GalaxyRemoteUserTokenController : MonoBehaviour
{
    private GalaxyRemoteUserToken mRemoteUserToken;

    public GameObject ShipAvatar;

    private string mTitle;
    private NavigatorController mNavigator;

    public GalaxyRemoteUserToken RemoteUserToken
    {
        get
        {
            return mRemoteUserToken;
        }
    }

    /// <summary>
    /// Detaches from the token without releasing the navigator or destroying the object; calling it
    /// when no token is set does nothing.
    /// </summary>
    public void UnsetToken()
    {
        if(mRemoteUserToken != null)
        {
            mRemoteUserToken.OnRemoved -= HandleOnRemoved;
            mRemoteUserToken = null;
        }
    }

    public void SetToken(GalaxyRemoteUserToken token)
    {
        mRemoteUserToken = token;
        mRemoteUserToken.OnRemoved += HandleOnRemoved;
        mTitle = token.RemoteTeam.Name;

        // The navigator is acquired once per controller and is kept when SetToken is called again.
        if (mNavigator == null)
        {
            mNavigator = GalaxyController.Current.AcquireNavigator();
        }

        if (mNavigator != null)
        {
            // In pin-only mode the navigator jumps straight onto its target in its next
            // FrameUpdate instead of showing a steering arrow.
            mNavigator.IsPinModeOnly = true;
            mNavigator.SetTargetBeacon(mRemoteUserToken.Beacon, mTitle);
            mNavigator.gameObject.SetActive(true);
            mNavigator.HideSignalParticle();
            mNavigator.SetFadableWhenCameraZoomOut(false);
        }
        else
        {
            Debug.LogWarning("GalayxyRemoteUserTokenController - May be Navigator pool is empty");
        }
    }

    private void HandleOnRemoved(GalaxyRemoteUserToken token)
    {
        if (mNavigator != null)
        {
            GalaxyController.Current.ReleaseNavigator(mNavigator);
        }

        Destroy(this.gameObject);
    }

    public void ReloadShipAvatar()
    {

        // copy team raw data to file
        string folder = FileManager.GetGameRootFolder();
        folder = Path.Combine(folder, "__temp__");

        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        string teamFilePath = Path.Combine(folder, "dummyTeam.team");
        // FileMode.Create overwrites any earlier temp file, so each reload starts from the current
        // raw data.
        using(BinaryWriter bw = new BinaryWriter(File.Open(teamFilePath, FileMode.Create)))
        {
            byte[] data = Utility.ConvertStringToByteArrayWithoutEncoding (mRemoteUserToken.RemoteTeam.RawData);
            bw.Write(data, 0, data.Length);
        }

        Team team = new Team();
        try
        {
            Utility.LoadTeam(team, teamFilePath);
        }
        catch(Exception e)
        {
            Debug.LogWarningFormat("[GalaxyRemoteUserTokenController] failed to loadTeam from remoteTeam[{0}::{1}]'s data due to error:{2}"
                ,mRemoteUserToken.RemoteTeam.Name
                ,mRemoteUserToken.RemoteTeam.Username
                ,e.Message);

            // auto resolve problem
            using(BinaryWriter bw = new BinaryWriter(File.Open(teamFilePath, FileMode.Create)))
            {
                // The integer overload of Random.Range excludes the upper bound, so the index
                // falls in [0, available).
                int index = UnityEngine.Random.Range(0, CacheRemoteTeamStorage.Instance.GetBotTeamAvailable());
                string userID = CacheRemoteTeamStorage.Instance.GetBotAt(index);
                RemoteTeam botTeam = CacheRemoteTeamStorage.Instance.LoadBotTeam(userID);
                byte[] data = Utility.ConvertStringToByteArrayWithoutEncoding (botTeam.RawData);
                bw.Write(data, 0, data.Length);
                Debug.LogWarningFormat("[GalaxyRemoteUserTokenController] auto-resolving by use data from bot team:{0}", botTeam.Name);
            }
            Utility.LoadTeam(team, teamFilePath);
        }

        // Moves the loaded team's ship far out along x, away from the visible area, before its
        // visual is copied.
        team.Ship.transform.position = Vector3.right * 1e5f;

        var ship = team.Ship;
        var body = ship.Drawer.ShipBody.GetComponent<ShipBodyController>();
        GameObject shipAvatar = GameObject.Instantiate(body.Visual);
        shipAvatar.transform.parent = ShipAvatar.transform.parent;
        shipAvatar.transform.localPosition = new Vector3(0,0,0);
        shipAvatar.layer = 11;

        // Keeps the visual's aspect ratio while fixing the height at 2.5; for example, a scale of
        // (2, 1) gives ratio 2 and a new scale of (5, 2.5, 1).
        float ratio = shipAvatar.transform.localScale.x / shipAvatar.transform.localScale.y;
        float size = 250f/100f;
        shipAvatar.transform.localScale = new Vector3(size * ratio, size, 1f);
        GameObject.Destroy(this.ShipAvatar);
        ShipAvatar = shipAvatar;
        team.ResetData();
        team = null;
        File.Delete(teamFilePath);
    }

    void Update()
    {
        if(mRemoteUserToken == null)
        {
            return;
        }

        // Uses the same 0.03 factor that NavigatorController.SetTargetBeacon applies to beacon
        // coordinates, so the object sits on its navigator's pin, slightly in front at z -0.1.
        Vector3 position = mRemoteUserToken.Point * 0.03f;
        position.z = -0.1f;
        this.transform.position = position;
    }
}
