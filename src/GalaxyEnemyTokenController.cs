/*
 * Binds a scene object to one enemy token. It follows the token's position each frame and points a
 * pooled navigator at the token's beacon. When the token is removed, it returns the navigator and
 * destroys itself.
 */
using BellaRo;
using BellaRo.Utilities;

public class GalaxyEnemyTokenController : UnityEngine.MonoBehaviour
{
    private GalaxyEnemyToken mEnemyToken;
    public UnityEngine.GameObject ShipBodyContainer;
    public string DebugQuestName;
    private NavigatorController mNavigator;

    public GalaxyEnemyToken EnemyToken
    {
        get { return mEnemyToken; }
    }

    public void UnSetToken()
    {
        if (mEnemyToken != null)
        {
            mEnemyToken.OnRemoved -= HandleOnRemoved;
            mEnemyToken.OnReachTargetBeacon -= HandleOnReachTargetBeacon;
            mEnemyToken = null;
        }
    }

    public void SetToken(GalaxyEnemyToken enemyToken)
    {
        // Unhooks the previous token so its events no longer reach this controller. The new token
        // must not be null. The navigator is acquired only once and is kept across token changes.
        if (mEnemyToken != null)
        {
            mEnemyToken.OnRemoved -= HandleOnRemoved;
            mEnemyToken.OnReachTargetBeacon -= HandleOnReachTargetBeacon;
        }

        mEnemyToken = enemyToken;

        mEnemyToken.OnRemoved += HandleOnRemoved;
        mEnemyToken.OnReachTargetBeacon += HandleOnReachTargetBeacon;

        if (mNavigator == null)
        {
            // Acquire 
            mNavigator = GalaxyController.Current.AcquireNavigator();
        }

        if (mNavigator != null)
        {
            
            mNavigator.IsPinModeOnly = false;
            mNavigator.SetTargetBeacon(mEnemyToken.Beacon, mEnemyToken.TitleName);
            mNavigator.gameObject.SetActive(true);
            mNavigator.HideSignalParticle();
            
        }
        else
        {
            UnityEngine.Debug.LogWarning("GalaxyEnemeyTokenController - May be Navigator pool is empty");
        }     
    }

    private void HandleOnReachTargetBeacon(GalaxyToken obj)
    {
        if (mNavigator != null)
        {
            // After the token reaches a beacon, the navigator is retargeted and labelled with
            // QuestName rather than the TitleName used in SetToken.
            mNavigator.SetTargetBeacon(mEnemyToken.Beacon, mEnemyToken.QuestName);
        }
    }

    private void HandleOnRemoved(GalaxyEnemyToken obj)
    {
        if (mNavigator != null)
        {
            // Release from controller
            GalaxyController.Current.ReleaseNavigator(mNavigator);
        }
        
        Destroy(this.gameObject);
    }
    

    void Update()
    {
        if (mEnemyToken == null)
        {
            return;
        }
        DebugQuestName = mEnemyToken.QuestName;
        // Scales the token's galaxy position by 0.03 into world space and sets a fixed depth of
        // -0.1.
        UnityEngine.Vector3 pos = mEnemyToken.Point*0.03f;        
        pos.z = -0.1f;
        this.transform.position = pos;
    }
}
