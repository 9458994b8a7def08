// Stand-in for the NGUI plugin: UIRect (anchors), UIWidget and its kinds (sprite, label, texture), NGUIText.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	// Not [Serializable]: with no scene data an anchor has no target, as an unanchored NGUI widget.
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	GameObject mGo;
	Transform mTrans;

	public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public abstract float alpha { get; set; }

	// The rectangle's corners in world space (bottom-left, top-left, top-right, bottom-right).
	internal abstract Vector3[] worldCorners { get; }

	internal virtual void ParentHasChanged() { }

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		Transform t = (go != null) ? go.transform : null;
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
		leftAnchor.Set(0f, left);
		rightAnchor.Set(1f, right);
		bottomAnchor.Set(0f, bottom);
		topAnchor.Set(1f, top);
		Update();
	}

	// Applies the anchors, as NGUI does each frame; ItemIcon calls it directly too.
	public void Update()
	{
		if (leftAnchor.target == null && rightAnchor.target == null && bottomAnchor.target == null && topAnchor.target == null) return;
		Transform parent = cachedTransform.parent;
		Vector3[] own = worldCorners;
		Vector3 bottomLeft = Local(parent, own[0]), topRight = Local(parent, own[2]);
		float[] sides = { bottomLeft.x, bottomLeft.y, topRight.x, topRight.y };
		Anchor(leftAnchor, parent, sides, 0, true);
		Anchor(bottomAnchor, parent, sides, 1, false);
		Anchor(rightAnchor, parent, sides, 2, true);
		Anchor(topAnchor, parent, sides, 3, false);
		OnAnchor(sides[0], sides[1], sides[2], sides[3]);
	}

	static Vector3 Local(Transform parent, Vector3 world) { return parent != null ? parent.InverseTransformPoint(world) : world; }

	static void Anchor(AnchorPoint anchor, Transform parent, float[] sides, int index, bool horizontal)
	{
		if (anchor.target == null) return;
		// A target with no UIRect counts as a single point at its position, even when it holds a
		// Camera. NGUI anchors to a camera's view edges instead.
		Vector3 min = anchor.target.position, max = min;
		UIRect rect = NGUITools.Get<UIRect>(anchor.target.gameObject);
		if (rect != null) { Vector3[] c = rect.worldCorners; min = c[0]; max = c[2]; }
		min = Local(parent, min);
		max = Local(parent, max);
		sides[index] = (horizontal ? Mathf.Lerp(min.x, max.x, anchor.relative) : Mathf.Lerp(min.y, max.y, anchor.relative)) + anchor.absolute;
	}

	// Places the rectangle on the given sides, in its parent's space.
	protected abstract void OnAnchor(float left, float bottom, float right, float top);
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
	public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public float aspectRatio = 1f;
	UIPanel mPanel;

	public virtual Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	public int width
	{
		get { return mWidth; }
		set
		{
			mWidth = Mathf.Max(value, 2);
			if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(Mathf.RoundToInt(mWidth / aspectRatio), 2);
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			mHeight = Mathf.Max(value, 2);
			if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(Mathf.RoundToInt(mHeight * aspectRatio), 2);
		}
	}

	// Changing the pivot keeps the rectangle where it is, as in NGUI.
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector3 before = worldCorners[0];
			mPivot = value;
			cachedTransform.position += before - worldCorners[0];
		}
	}

	internal Vector2 pivotOffset
	{
		get
		{
			int p = (int)mPivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	internal override Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; ++i) c[i] = cachedTransform.TransformPoint(c[i]);
			return c;
		}
	}

	internal UIPanel panel { get { if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(cachedGameObject); return mPanel; } }

	// The depth the UICamera sorts hits by: the panel's depth first, then the widget's.
	internal int raycastDepth { get { UIPanel p = panel; return (p != null ? p.depth * 1000 : 0) + mDepth; } }

	internal override void ParentHasChanged() { mPanel = null; }

	protected override void OnAnchor(float left, float bottom, float right, float top)
	{
		Vector2 po = pivotOffset;
		Vector3 pos = cachedTransform.localPosition;
		cachedTransform.localPosition = new Vector3(Mathf.Lerp(left, right, po.x), Mathf.Lerp(bottom, top, po.y), pos.z);
		mWidth = Mathf.Max(Mathf.FloorToInt(right - left + 0.5f), 2);
		mHeight = Mathf.Max(Mathf.FloorToInt(top - bottom + 0.5f), 2);
	}

	// Snaps the widget to whole pixels (there is no atlas data to take a native size from).
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		cachedTransform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}
}

public abstract class UIBasicSprite : UIWidget
{
	[SerializeField] protected float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
	/// <summary>
	/// The overflow method is only stored. No text is ever printed or measured, so ResizeFreely and
	/// ResizeHeight never change the label's size as they do in NGUI.
	/// </summary>
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); } }
	public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
	public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }
}

public static class NGUIText
{
	public enum Alignment { Automatic, Left, Center, Right, Justified }
}
