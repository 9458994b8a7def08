/*
 * Fades a ship's visual out and back in for a timed cloak. BeginCloak saves the material colour
 * and starts a state machine that Update advances each unpaused frame. The alpha fades down to
 * 0.2, holds for the cloak time, pulses during the last two seconds with a cloak-off sound, then
 * fades back to 1. StopCloak restores the saved colour and jumps to the fade-back step. The
 * material comes from Visual's renderer in Awake, so every method that touches it needs Visual
 * set.
 */
using UnityEngine;

public class ShipBodyController : MonoBehaviour
{
    public GameObject Visual = null;

    Material mVisualMaterial = null;
    Color mSavedColor;
    float mCloakTimeLimit;
    float mCloakTimer;
    /// <summary>
    /// 0 idle, 1 fading out, 2 holding cloaked, 3 ending the hold, 4 fading back in.
    /// </summary>
    int mCloakState;
    bool cloakOffSoundPlayed;

    private SFXPlayer sfxPlayer;
    public SFXPlayer SfxPlayer {
        get {
            if (sfxPlayer == null) {
                sfxPlayer = GetComponent<SFXPlayer>();
            }
            return sfxPlayer;
        }
    }

    void Awake()
    {
        if (Visual != null)
        {
            // Renderer.material gives this renderer its own material instance, so alpha changes do
            // not affect other objects using the same material.
            mVisualMaterial = Visual.GetComponent<Renderer>().material;
        }

        // Adds the SFXPlayer that the SfxPlayer property later fetches for cloak sounds.
        SFXPlayer.AddSFXPlayerToGameObject(gameObject, AudioPriority.MED, AudioCurve.LINEAR, false);

        mCloakState = 0;
    }

    public void BeginCloak(float cloakTime)
    {
        CommonAudio.Instance.CloakOn(SfxPlayer);

        Color color = mVisualMaterial.color;
        mSavedColor = color;
        mCloakTimeLimit = cloakTime;

        mCloakState = 1;

        cloakOffSoundPlayed = false;
    }

    public void StopCloak()
    {
        mVisualMaterial.color = mSavedColor;
        // Restores the colour saved by BeginCloak, including its alpha; state 4 then raises any
        // remaining shortfall to 1 and returns to idle.
        mCloakState = 4;
    }

    void Update()
    {
        // While the game is paused, fades and the cloak timer are frozen.
        if (Game.Current != null && Game.Current.IsPaused)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        if (mCloakState == 0)
        {
            mCloakTimer = 0f;
        }
        else if (mCloakState == 1)
        {
            Color color = mVisualMaterial.color;
            if (color.a > 0.2f)
            {
                // At 0.8 per second, fading from 1 down to 0.2 takes about one second.
                color.a -= 0.8f * deltaTime;
                mVisualMaterial.color = color;
            }
            else
            {
                color.a = 0.2f;
                mVisualMaterial.color = color;
                mCloakState = 2;
                mCloakTimer = 0f;
            }
        }
        else if (mCloakState == 2)
        {
            mCloakTimer += deltaTime;

            // Example: a cloak time of 10 starts pulsing at 8 seconds. Any cloak time under 2
            // pulses from the very start of the hold.
            if (mCloakTimer > mCloakTimeLimit - 2f)
            {

                if (!cloakOffSoundPlayed) {
                    CommonAudio.Instance.CloakOff(SfxPlayer);
                    cloakOffSoundPlayed = true;
                }

                Color color = mVisualMaterial.color;
                // PingPong moves between 0 and 0.8, so alpha swings from 0.2 to 1 and back, each
                // half swing taking 0.16 seconds.
                color.a = 0.2f + Mathf.PingPong(Time.time * 5f /* speed */, 0.8f);
                mVisualMaterial.color = color;
            }

            if (mCloakTimer > mCloakTimeLimit)
            {
                mCloakState = 3;
            }
        }
        else if (mCloakState == 3)
        {
            // When the hold ends, the cloak-off sound is played and alpha is reset to 0.2, so the
            // fade-in always starts from the cloaked level.
            CommonAudio.Instance.CloakOff(SfxPlayer);

            Color color = mVisualMaterial.color;
            color.a = 0.2f;
            mVisualMaterial.color = color;
            mCloakState = 4;
        }
        else if (mCloakState == 4)
        {
            Color color = mVisualMaterial.color;
            if (color.a < 1f)
            {
                color.a += 0.8f * deltaTime;
                mVisualMaterial.color = color;
            }
            else
            {
                color.a = 1f;
                mVisualMaterial.color = color;
                mCloakState = 0;
            }
        }
    }

    public float GetAlpha()
    {
        return mVisualMaterial.color.a;
    }

    /// <summary>
    /// Sets alpha directly without changing the cloak state, so Update may overwrite it in the next
    /// frame while a cloak is running.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        Color color = mVisualMaterial.color;
        color.a = alpha;
        mVisualMaterial.color = color;
    }
}
