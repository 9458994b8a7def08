// Stand-in for the NGUI plugin: UIScrollView, UIDragScrollView, SpringPanel, UIDragDropItem and UIDragDropContainer.
using UnityEngine;

// Scrolls the clipped panel on its object: the object moves and the panel's clip offset moves back.
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public bool restrictWithinPanel = true;
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	UIPanel mPanel;
	bool mPressed;
	bool mDragStarted;
	bool mCalculatedBounds;
	Bounds mBounds;
	Vector2 mLastPos;

	UIPanel panel { get { if (mPanel == null) mPanel = NGUITools.Get<UIPanel>(gameObject); return mPanel; } }
	/// <summary>
	/// In this stub, Custom allows movement on neither axis, so a Custom scroll view never moves.
	/// NGUI's Custom movement moves along the scroll view's customMovement vector.
	/// </summary>
	bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
	bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	public bool isDragging { get { return mPressed && mDragStarted; } }

	// The widgets under the scroll view, in its own space.
	public virtual Bounds bounds
	{
		get
		{
			if (mCalculatedBounds) return mBounds;
			mCalculatedBounds = true;
			bool any = false;
			mBounds = new Bounds(Vector3.zero, Vector3.zero);
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
			{
				foreach (Vector3 c in w.worldCorners)
				{
					Vector3 p = transform.InverseTransformPoint(c);
					if (any) mBounds.Encapsulate(p); else mBounds = new Bounds(p, Vector3.zero);
					any = true;
				}
			}
			return mBounds;
		}
	}

	public void InvalidateBounds() { mCalculatedBounds = false; }

	public virtual void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null) panel.clipOffset -= new Vector2(relative.x, relative.y);
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));
	}

	// Puts the top-left of the content at the top-left of the clip region.
	public void ResetPosition()
	{
		if (!gameObject.activeInHierarchy || panel == null) return;
		mCalculatedBounds = false;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 clip = panel.finalClipRegion;
		float x = canMoveHorizontally ? clip.x - (b.min.x + clip.z * 0.5f) : 0f;
		float y = canMoveVertically ? clip.y - (b.max.y - clip.w * 0.5f) : 0f;
		MoveRelative(new Vector3(x, y, 0f));
	}

	// Called by UIDragScrollView on press and release.
	internal void Press(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		if (pressed)
		{
			mPressed = true;
			mDragStarted = false;
			mLastPos = Input.mousePosition;
			mCalculatedBounds = false;
			SpringPanel sp = NGUITools.Get<SpringPanel>(gameObject);
			if (sp != null) sp.enabled = false;
			return;
		}
		mPressed = false;
		// On release the content only springs back inside the clip region. There is no momentum
		// here, unlike NGUI's default drag effect, which keeps the content gliding after release
		// before it springs.
		if (restrictWithinPanel) RestrictWithinBounds();
		if (mDragStarted)
		{
			mDragStarted = false;
			if (onDragFinished != null) onDragFinished();
		}
	}

	// Called by UIDragScrollView while the touch (the mouse) moves: follows it from where it was pressed, as NGUI does.
	internal void Drag()
	{
		if (!enabled || !mPressed) return;
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null) onDragStarted();
		}
		Transform parent = transform.parent;
		Vector3 a = UICamera.ScreenToWorld(mLastPos), b = UICamera.ScreenToWorld(mLastPos = Input.mousePosition);
		Vector3 d = parent != null ? parent.InverseTransformPoint(b) - parent.InverseTransformPoint(a) : b - a;
		MoveRelative(new Vector3(canMoveHorizontally ? d.x : 0f, canMoveVertically ? d.y : 0f, 0f));
	}

	// Springs the content back inside the clip region, as NGUI does on release.
	void RestrictWithinBounds()
	{
		if (panel == null || !panel.clipped) return;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 cr = panel.finalClipRegion;
		float x = canMoveHorizontally ? Constrain(b.min.x, b.max.x, cr.x - cr.z * 0.5f, cr.x + cr.z * 0.5f) : 0f;
		float y = canMoveVertically ? Constrain(b.min.y, b.max.y, cr.y - cr.w * 0.5f, cr.y + cr.w * 0.5f) : 0f;
		if (x * x + y * y > 0.1f) SpringPanel.Begin(gameObject, transform.localPosition + new Vector3(x, y, 0f), 13f);
	}

	static float Constrain(float min, float max, float areaMin, float areaMax)
	{
		float diff = (max - min) - (areaMax - areaMin);
		if (diff > 0f) { areaMin -= diff; areaMax += diff; }
		float offset = 0f;
		if (min < areaMin) offset += areaMin - min;
		if (max > areaMax) offset -= max - areaMax;
		return offset;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (scrollView != null && enabled) scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled) scrollView.Drag();
	}
}

// Eases a scroll view's object to a target local position over unscaled time.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update()
	{
		int ms = Mathf.RoundToInt(Mathf.Min(Time.unscaledDeltaTime, 1f) * 1000f);
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Pow(1f - 0.001f * strength, ms));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done)
		{
			after = target;
			enabled = false;
		}
		transform.localPosition = after;
		UIPanel panel = NGUITools.Get<UIPanel>(gameObject);
		if (panel != null) panel.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = NGUITools.Get<SpringPanel>(go);
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}

// Drag and drop of an item onto a UIDragDropContainer, driven by the UICamera's press and drag messages.
public class UIDragDropItem : MonoBehaviour
{
	public enum Restriction { None, Horizontal, Vertical, PressAndHold }

	public Restriction restriction = Restriction.None;
	public float pressAndHoldDelay = 1f;
	public bool interactable = true;

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	// Collider2D in NGUI; the engine stand-in has no 2D physics, so this stays null.
	protected Collider mCollider2D;
	protected UIButton mButton;
	protected UIRoot mRoot;
	protected UIDragScrollView mDragScrollView;
	protected bool mPressed;
	protected bool mDragging;
	protected UICamera.MouseOrTouch mTouch;
	float mHeldTime;

	protected virtual void Start()
	{
		mTrans = transform;
		mCollider = NGUITools.Get<Collider>(gameObject);
		mButton = NGUITools.Get<UIButton>(gameObject);
		mDragScrollView = NGUITools.Get<UIDragScrollView>(gameObject);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!interactable) return;
		mPressed = isPressed;
		mHeldTime = 0f;
		mTouch = isPressed ? UICamera.currentTouch : null;
	}

	protected virtual void Update()
	{
		if (restriction != Restriction.PressAndHold || !mPressed || mDragging) return;
		mHeldTime += Time.unscaledDeltaTime;
		if (mHeldTime > pressAndHoldDelay) StartDragging();
	}

	protected virtual void OnDragStart()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		if (restriction == Restriction.Horizontal && Mathf.Abs(mTouch.totalDelta.x) < Mathf.Abs(mTouch.totalDelta.y)) return;
		if (restriction == Restriction.Vertical && Mathf.Abs(mTouch.totalDelta.x) > Mathf.Abs(mTouch.totalDelta.y)) return;
		if (restriction == Restriction.PressAndHold) return;
		StartDragging();
	}

	protected virtual void StartDragging()
	{
		if (!interactable || mDragging) return;
		mDragging = true;
		OnDragDropStart();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!interactable || !mDragging || !enabled || mTouch != UICamera.currentTouch) return;
		OnDragDropMove(delta * (mRoot != null ? mRoot.pixelSizeAdjustment : 1f));
	}

	protected virtual void OnDragEnd()
	{
		if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(UICamera.hoveredObject);
	}

	// Takes the item out of touch handling while it follows the touch.
	protected virtual void OnDragDropStart()
	{
		if (mDragScrollView != null) mDragScrollView.enabled = false;
		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;
		else if (mCollider2D != null) mCollider2D.enabled = false;
		// In this stub the item stays under its own parent while it is dragged. NGUI moves it
		// under the UIDragDropRoot when one exists.
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		Vector3 pos = mTrans.localPosition;
		mTrans.localPosition = new Vector3(pos.x, pos.y, 0f);
		TweenPosition tp = NGUITools.Get<TweenPosition>(gameObject);
		if (tp != null) tp.enabled = false;
		NGUITools.MarkParentAsChanged(gameObject);
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition += new Vector3(delta.x, delta.y, 0f);
	}

	// Drops the item into the container under the touch, or back where it came from.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mTouch = null;
		if (mButton != null) mButton.isEnabled = true;
		else if (mCollider != null) mCollider.enabled = true;
		else if (mCollider2D != null) mCollider2D.enabled = true;
		UIDragDropContainer container = surface != null ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
		if (container != null)
		{
			mTrans.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
			Vector3 pos = mTrans.localPosition;
			mTrans.localPosition = new Vector3(pos.x, pos.y, 0f);
		}
		else mTrans.parent = mParent;
		mParent = mTrans.parent;
		// In this stub the drag scroll view is enabled again at once. NGUI re-enables it from a
		// coroutine once the frame has ended.
		EnableDragScrollView();
		NGUITools.MarkParentAsChanged(gameObject);
		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd() { }

	protected void EnableDragScrollView()
	{
		if (mDragScrollView != null) mDragScrollView.enabled = true;
	}
}

public class UIDragDropContainer : MonoBehaviour
{
	public Transform reparentTarget;
}
