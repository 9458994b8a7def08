/*
 * Pulses a material's tint alpha between MinimumAlpha and MaximumAlpha, each half of the cycle
 * lasting FadeInterval seconds. The change is made on the Material object itself, so every
 * renderer sharing it pulses together.
 */
using UnityEngine;

public class ModuleMannedEffect : MonoBehaviour 
{
    public Material EffectMaterial;
    public float FadeInterval;
    public float MinimumAlpha;
    public float MaximumAlpha;

    private float mAlphaTimer;
    private bool mTunningUp;

    void Start()
    {
        mAlphaTimer = 0f;
        mTunningUp = false;
    }

    void Update()
    {
        if (mTunningUp)
        {
            mAlphaTimer += Time.deltaTime;
            if (mAlphaTimer >= FadeInterval)
            {
                mAlphaTimer = FadeInterval;
                mTunningUp = false;
            }
        }
        else
        {
            mAlphaTimer -= Time.deltaTime;
            // The timer starts at 0 while counting down, so the first frame clamps it and begins
            // fading up.
            if (mAlphaTimer <= 0f)
            {
                mAlphaTimer = 0f;
                mTunningUp = true;
            }
        }

        Color color = EffectMaterial.GetColor("_TintColor");
        // Timer over interval maps 0 to 1 onto the alpha range: with FadeInterval 2 and timer 0.5,
        // alpha sits a quarter of the way from minimum to maximum.
        color.a = Mathf.Lerp(MinimumAlpha, MaximumAlpha, mAlphaTimer/FadeInterval);
        EffectMaterial.SetColor("_TintColor", color);
    }
}
