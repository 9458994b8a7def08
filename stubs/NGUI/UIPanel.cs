// Stand-in for the NGUI plugin: UIPanel, UIRoot, UIAnchor, UIAtlas and UIDrawCall.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] Vector4 mClipRange;
	[SerializeField] Vector2 mClipOffset;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	// A panel clips when it has a clip region of its own (a scroll view's); otherwise it spans the screen.
	internal bool clipped { get { return mClipRange.z > 0f && mClipRange.w > 0f; } }

	public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

	// Scrolling moves the panel and shifts this the other way, so the clip region stays put on screen.
	internal Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

	public Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = GetViewSize();
			if (clipped) return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
			return new Vector4(0f, 0f, size.x, size.y);
		}
	}

	public float width { get { return GetViewSize().x; } }
	public float height { get { return GetViewSize().y; } }

	public Vector2 GetViewSize()
	{
		if (clipped) return new Vector2(mClipRange.z, mClipRange.w);
		UIRoot root = NGUITools.FindInParents<UIRoot>(cachedGameObject);
		float adjustment = root != null ? root.pixelSizeAdjustment : 1f;
		return new Vector2(Screen.width * adjustment, Screen.height * adjustment);
	}

	public void SetRect(float x, float y, float width, float height)
	{
		int w = Mathf.Max((Mathf.FloorToInt(width + 0.5f) >> 1) << 1, 2);
		int h = Mathf.Max((Mathf.FloorToInt(height + 0.5f) >> 1) << 1, 2);
		mClipRange = new Vector4(Mathf.Floor(x + 0.5f), Mathf.Floor(y + 0.5f), w, h);
	}

	internal override Vector3[] worldCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f, y0 = cr.y - cr.w * 0.5f, x1 = x0 + cr.z, y1 = y0 + cr.w;
			Transform t = cachedTransform;
			return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)), t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
		}
	}

	protected override void OnAnchor(float left, float bottom, float right, float top)
	{
		Vector3 pos = cachedTransform.localPosition;
		SetRect((left + right) * 0.5f - pos.x - mClipOffset.x, (bottom + top) * 0.5f - pos.y - mClipOffset.y, right - left, top - bottom);
	}

	// Whether a world point lies inside the clip region (always, for a panel that does not clip).
	internal bool IsVisible(Vector3 worldPos)
	{
		if (!clipped) return true;
		Vector3 p = cachedTransform.InverseTransformPoint(worldPos);
		Vector4 cr = finalClipRegion;
		return Mathf.Abs(p.x - cr.x) <= cr.z * 0.5f && Mathf.Abs(p.y - cr.y) <= cr.w * 0.5f;
	}
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.Flexible) return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
			return manualHeight;
		}
	}

	// UI units per screen pixel.
	internal float pixelSizeAdjustment { get { return activeHeight / (float)Screen.height; } }

	// As in NGUI, the root scales the UI so that activeHeight units fill an orthographic camera of size 1.
	void Update()
	{
		float s = 2f / activeHeight;
		transform.localScale = new Vector3(s, s, s);
	}
}

// Holds its object at a side of the screen; the game slides docks by tweening relativeOffset.
public class UIAnchor : MonoBehaviour
{
	public Vector2 relativeOffset;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	// Not serialized here: with no scene data, a placeholder replacement would make another one without end.
	UIAtlas mReplacement;

	// A reference atlas hands every request on to its replacement.
	UIAtlas Replacing { get { return (mReplacement != null && mReplacement != this) ? mReplacement : null; } }

	public UIAtlas replacement { get { return mReplacement; } set { mReplacement = (value == this) ? null : value; } }

	public Material spriteMaterial
	{
		get { return Replacing != null ? Replacing.spriteMaterial : material; }
		set { if (Replacing != null) Replacing.spriteMaterial = value; else material = value; }
	}

	public Texture texture { get { Material m = spriteMaterial; return m != null ? m.mainTexture : null; } }
}

public class UIDrawCall : MonoBehaviour
{
	// Nothing is drawn, so there are no inactive draw calls to free.
	public static void ReleaseInactive() { }
}
