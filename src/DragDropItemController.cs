/*
 * Drag-and-drop item that moves between DragDropTableViewController tables. A drag records the
 * item's start position and tracks which DragDropItemContainer is hovered, highlighting it when
 * that container belongs to another table and its check allows a drop. On release, the item is
 * either reparented to the target table, which starts that table's fill coroutine and the source
 * table's empty coroutine, or it flies back to its old slot. Two static flags, shared by every
 * item, allow only one drag at a time and block new drags while any item is flying back.
 */
using UnityEngine;
using System.Collections;

public class DragDropItemController : UIDragDropItem
{
	public delegate void OnTouchDelegate(DragDropItemController sender);

	[HideInInspector]
	public bool enableDrag = true;
	public Transform body;
	public Vector2 size;
	public UIDragScrollView drag;
	public UISprite sprite;
	public object data;
	public ParticleSystem particle;
	[HideInInspector]
	public DragDropTableViewController table;
	[HideInInspector]
	public bool flying;
	/// <summary>
	/// Local position of the body when the drag began; the fly-back after a release with no valid
	/// container returns here.
	/// </summary>
	[HideInInspector]
	public Vector3 originLocal;
	public OnTouchDelegate OnTouch;
	public OnTouchDelegate OnStartDrag;
	public System.Action OnStopDrag;

	/// <summary>
	/// The container currently highlighted under the pointer, or null; on release, a non-null value
	/// means a drop into that container.
	/// </summary>
	private DragDropItemContainer container;
	/// <summary>
	/// Set on the first press so OnTouch fires once per press, not on each repeated pressed event.
	/// </summary>
	private bool hold;
	/// <summary>
	/// Held from the start of a drag until its release, across all items.
	/// </summary>
	private static bool s_dragLock;
	/// <summary>
	/// Held by FlyTo while any item is animating back.
	/// </summary>
	private static bool s_flyLock;

	/// <summary>
	/// When set, press, drag-start, move and release handlers all return at once.
	/// </summary>
	private bool IsLock = false;

	public Collider Collider
	{
		get
		{
			return mCollider;
		}
	}
	
	public void Lock()
	{
		IsLock = true;
	}
	
	public void Unlock()
	{
		IsLock = false;
	}
	
	/// <summary>
	/// Raises OnTouch on the first pressed event of a press, and clears the hold flag on release.
	/// </summary>
	protected override void OnPress (bool isPressed)
	{
		if (IsLock)	return;
		
		base.OnPress (isPressed);
		if (isPressed)
		{
			if (!hold) {
				OnTouch(this);
				hold = true;
			}
		}
		else
		{
			hold = false;
		}
	}
	
	public bool FlyLock
	{
		get
		{
			return s_flyLock;
		}
	}
	
	/// <summary>
	/// Replaces the base drag start so no drag begins during a fly-back. Drag restrictions use a
	/// 1.5 ratio between axes.
	/// </summary>
	protected override void OnDragStart ()
	{
		if (s_flyLock)	return;
		if (!interactable)	return;
		if (!enabled || mTouch != UICamera.currentTouch) return;
		
		// Check for the drag restriction
		if (restriction != Restriction.None)
		{
			if (restriction == Restriction.Horizontal)
			{
				Vector2 totalDelta = mTouch.totalDelta;
				// Horizontal drags need |x| times 1.5 to exceed |y|: a delta of (10, 12) gives 15
				// > 12 and drags, but (10, 16) does not.
				if ( Mathf.Abs(totalDelta.x) * 1.5f <= Mathf.Abs(totalDelta.y) ) return;
			}
			else if (restriction == Restriction.Vertical)
			{
				Vector2 totalDelta = mTouch.totalDelta;
				// Vertical drags need |x| to stay below |y| times 1.5.
				if ( Mathf.Abs(totalDelta.x) >= Mathf.Abs(totalDelta.y) * 1.5f ) return;
			}
			else if (restriction == Restriction.PressAndHold)
			{
				// A press-and-hold restriction never starts a drag from movement.
				return;
			}
		}
		StartDragging();
	}
	
	protected override void OnDragDropStart ()
	{
		if (IsLock)	return;
		if (!enableDrag) return;
		
		// Another item dragging or flying cancels this drag by clearing mDragging before the base
		// start runs.
		if (s_dragLock || s_flyLock )
		{
			mDragging=false;
			return;
		}
		s_dragLock = true;
		// The position is captured before the base start moves or reparents the body.
		originLocal = body.localPosition;
		OnStartDrag(this);
		base.OnDragDropStart ();
	}
	
	protected override void OnDragDropMove (Vector2 delta)
	{
		if (IsLock)	return;
		base.OnDragDropMove (delta);
		
		// Only containers that belong to another table and accept a drop are highlighted; hovering
		// over the own table's body is ignored.
		if (container == null)
		{
			if (UICamera.hoveredObject != null)
			{
				var dropItem = UICamera.hoveredObject.GetComponent<DragDropItemContainer>();
				if (dropItem != null && dropItem.reparentTarget != table.body && dropItem.CanDrop())
				{
					container = dropItem;
					container.panelSprite.spriteName = container.hilightSpriteName;
				}
			}
		}
		else
		{
			if (UICamera.hoveredObject == null)
			{
				container.panelSprite.spriteName = container.normalSpriteName;
				container = null;
			}
			else if (UICamera.hoveredObject != container.gameObject)
			{
				// When the pointer moves to a different object, the old highlight is restored
				// first, then the new object is tried as a container.
				container.panelSprite.spriteName = container.normalSpriteName;
				var dropItem = UICamera.hoveredObject.GetComponent<DragDropItemContainer>();
				if (dropItem != null && dropItem.reparentTarget != table.body && dropItem.CanDrop())
				{
					container = dropItem;
					container.panelSprite.spriteName = container.hilightSpriteName;
				}
				else
				{
					container = null;
				}
			}
		}
	}
	
	protected override void OnDragDropRelease (GameObject surface)
	{
		if (IsLock)	return;
		// Re-enables only the first of button, 3D collider or 2D collider that exists.
		if (mButton != null)
		{
			mButton.isEnabled = true;
		}
		else if (mCollider != null)
		{
			mCollider.enabled = true;
		}
		else if (mCollider2D != null)
		{
			mCollider2D.enabled = true;
		}
		// No valid container means the item goes back under its own table body and animates to its
		// recorded position.
		if (container == null)
		{
			body.parent = table.body;
			StartCoroutine (FlyTo (originLocal));	
		}
		else
		{
			// The empty coroutine runs on the source table and the fill coroutine on the table
			// found on the container's reparent target, and both are started on this item.
			body.parent = container.reparentTarget;
			flying = true;
			StartCoroutine( table.OnEmptyItem(this));
			DragDropTableViewController tableTarget = container.reparentTarget.gameObject.GetComponent<DragDropTableViewController>();
			StartCoroutine (tableTarget.OnFillItem(this));
			container.panelSprite.spriteName = container.normalSpriteName;
			container = null;
		}
		
		// Tells NGUI widgets under the item that their parent changed after reparenting, then ends
		// the drag and frees the shared drag flag.
		NGUITools.MarkParentAsChanged(gameObject);
		OnStopDrag();
		OnDragDropEnd();
		s_dragLock = false;
	}
	
	/// <summary>
	/// Eases the body to localPos: speed starts at 6 and falls by 3 per second, so t reaches 1
	/// after roughly 0.17 seconds. Vector3.Lerp clamps t, so any overshoot still lands exactly on
	/// the target.
	/// </summary>
	public IEnumerator FlyTo (Vector3 localPos)
	{
		s_flyLock = true;
		mDragScrollView.enabled=false;
		var t=0f;
		var v = 6f;
		var origin = body.localPosition;
		while (t < 1f)
		{
			v -= Time.deltaTime * 3f;
			t += Time.deltaTime * v;
			body.localPosition = Vector3.Lerp(origin,localPos,t);
			yield return null;
		}

		// Scrolling by drag is turned off during the flight and is restored only after the body
		// arrives.
		EnableDragScrollView();
		s_flyLock = false;
	}
}
