/*
 * Keeps NGUI UI at a fixed physical size. Whenever the screen size changes, it sets the UIRoot's
 * manual height to the screen height divided by the ratio of device DPI to 800. For example, a DPI
 * of 400 and a height of 1080 give a factor of 0.5 and a manual height of 2160.
 */
using UnityEngine;

public class UIRootFixedPhysicalSizeEnforcer : MonoBehaviour
{
    public const float DEFAULT_DPI = 800;

    public float CurrentDPI;

    private UIRoot mUIRoot;

    private float mCachedScreenWidth;
    private float mCachedScreenHeight;

    public static UIRootFixedPhysicalSizeEnforcer AttachTo(UIRoot uiRoot)
    {
        UIRootFixedPhysicalSizeEnforcer instance = uiRoot.gameObject.AddComponent<UIRootFixedPhysicalSizeEnforcer>();
        instance.mUIRoot = uiRoot;
        // Constrained scaling makes the root use manualHeight, which Update recomputes.
        instance.mUIRoot.scalingStyle = UIRoot.Scaling.Constrained;

        return instance;
    }

    void Awake()
    {
        CurrentDPI = Screen.dpi;
        // A DPI of zero falls back to 800, so the factor becomes 1 and the manual height equals
        // the screen height.
        if (CurrentDPI == 0)
        {
            CurrentDPI = DEFAULT_DPI;
        }

        if (mUIRoot == null)
        {
            mUIRoot = gameObject.GetComponent<UIRoot>();
        }
    }

    void Update()
    {
        // The cached sizes start at zero, so the first Update computes the height; later Updates
        // do so only after a resize.
        if (mCachedScreenWidth != Screen.width || mCachedScreenHeight != Screen.height)
        {
            float factor = (float)CurrentDPI / (float)DEFAULT_DPI;

            mUIRoot.manualHeight = Mathf.FloorToInt((float)Screen.height / factor);

            Debug.Log("current screen dpi: " + CurrentDPI + ", factor: " + factor + ", manual height: " + mUIRoot.manualHeight);

            mCachedScreenWidth = Screen.width;
            mCachedScreenHeight = Screen.height;
        }
    }
}
