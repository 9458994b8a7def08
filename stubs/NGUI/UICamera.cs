// Stand-in for the NGUI plugin: UICamera, which turns the host's mouse (UnityEngine.Input) into NGUI's messages.
using System.Collections.Generic;
using UnityEngine;

// The first enabled UICamera handles the events of all of them: each frame it raycasts the mouse position from
// the UI cameras (deepest camera first, then the hit with the highest widget depth) and sends OnHover, OnPress,
// OnClick, OnDragStart, OnDrag, OnDragOut, OnDragEnd, OnDrop and OnSelect to the objects concerned.
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject last;
		public GameObject pressed;
		public GameObject dragged;
		public bool dragStarted;
	}

	public float mouseDragThreshold = 4f;

	public static MouseOrTouch currentTouch;
	public static Camera currentCamera;

	static readonly List<UICamera> mList = new List<UICamera>();
	static readonly MouseOrTouch mMouse = new MouseOrTouch();
	static GameObject mHover;
	static GameObject mSelected;
	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = NGUITools.Get<Camera>(gameObject); return mCam; } }

	// While a drag goes on, the object under the touch; otherwise the object the mouse is over.
	public static GameObject hoveredObject
	{
		get { return (currentTouch != null && currentTouch.dragStarted) ? currentTouch.current : mHover; }
		set
		{
			if (mHover == value) return;
			Notify(mHover, "OnHover", false);
			mHover = value;
			Notify(mHover, "OnHover", true);
		}
	}

	public static bool isOverUI
	{
		get
		{
			if (currentTouch != null) return currentTouch.current != null;
			Camera cam;
			return Raycast(Input.mousePosition, out cam) != null;
		}
	}

	// The selected object gets OnSelect(true), the one it replaces OnSelect(false).
	internal static GameObject selectedObject
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			GameObject before = mSelected;
			mSelected = value;
			Notify(before, "OnSelect", false);
			Notify(mSelected, "OnSelect", true);
		}
	}

	void OnEnable() { mList.Add(this); }
	void OnDisable() { mList.Remove(this); }

	void Update()
	{
		mList.RemoveAll(c => c == null);
		if (mList.Count == 0 || mList[0] != this) return;
		MouseOrTouch t = mMouse;
		Vector2 pos = Input.mousePosition;
		t.delta = pos - t.pos;
		t.pos = pos;
		t.current = Raycast(pos, out currentCamera);
		currentTouch = t;
		bool down = Input.GetMouseButtonDown(0);
		if (t.pressed == null && !down) hoveredObject = t.current;
		if (down) ProcessPress(t);
		else if (t.pressed != null && t.delta.sqrMagnitude > 0f) ProcessDrag(t);
		if (Input.GetMouseButtonUp(0) && t.pressed != null) ProcessRelease(t);
		currentTouch = null;
	}

	static void ProcessPress(MouseOrTouch t)
	{
		t.pressed = t.dragged = t.last = t.current;
		t.totalDelta = Vector2.zero;
		t.dragStarted = false;
		hoveredObject = t.current;
		Notify(t.pressed, "OnPress", true);
		selectedObject = t.pressed;
	}

	static void ProcessDrag(MouseOrTouch t)
	{
		t.totalDelta += t.delta;
		if (!t.dragStarted)
		{
			if (t.totalDelta.magnitude < mList[0].mouseDragThreshold) return;
			t.dragStarted = true;
			Notify(t.dragged, "OnDragStart", null);
		}
		if (t.last != t.current) Notify(t.last, "OnDragOut", t.dragged);
		t.last = t.current;
		Notify(t.dragged, "OnDrag", t.delta);
	}

	static void ProcessRelease(MouseOrTouch t)
	{
		if (t.dragStarted)
		{
			Notify(t.last, "OnDragOut", t.dragged);
			Notify(t.dragged, "OnDragEnd", null);
		}
		Notify(t.pressed, "OnPress", false);
		if (t.pressed == t.current && (!t.dragStarted || t.dragged == t.current)) Notify(t.pressed, "OnClick", null);
		else if (t.dragStarted) Notify(t.current, "OnDrop", t.dragged);
		t.pressed = t.dragged = null;
		t.dragStarted = false;
		hoveredObject = t.current;
	}

	static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// The object under a screen position: cameras by falling depth, and within one the hit with the highest widget depth.
	static GameObject Raycast(Vector3 pos, out Camera camera)
	{
		List<UICamera> cams = new List<UICamera>();
		foreach (UICamera uc in mList) if (uc.cachedCamera != null && uc.cachedCamera.enabled && uc.gameObject.activeInHierarchy) cams.Add(uc);
		cams.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
		foreach (UICamera uc in cams)
		{
			camera = uc.cachedCamera;
			Ray ray = camera.ScreenPointToRay(pos);
			GameObject best = null;
			int bestDepth = 0;
			float bestDistance = 0f;
			foreach (RaycastHit hit in Physics.RaycastAll(ray, Mathf.Infinity, camera.cullingMask))
			{
				GameObject go = hit.collider.gameObject;
				UIWidget w = NGUITools.Get<UIWidget>(go);
				if (w != null && w.panel != null && !w.panel.IsVisible(hit.point)) continue;
				int depth = RaycastDepth(go);
				if (best == null || depth > bestDepth || (depth == bestDepth && hit.distance < bestDistance))
				{
					best = go;
					bestDepth = depth;
					bestDistance = hit.distance;
				}
			}
			if (best != null) return best;
		}
		camera = null;
		return null;
	}

	static int RaycastDepth(GameObject go)
	{
		UIWidget w = NGUITools.Get<UIWidget>(go);
		if (w != null) return w.raycastDepth;
		int depth = int.MaxValue;
		foreach (UIWidget child in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Min(depth, child.raycastDepth);
		return depth == int.MaxValue ? 0 : depth;
	}

	// A screen position on the UI camera's near plane, in world space; with no UI camera, a pixel is a unit.
	internal static Vector3 ScreenToWorld(Vector2 pos)
	{
		Camera cam = currentCamera != null ? currentCamera : (mList.Count > 0 ? mList[0].cachedCamera : null);
		return cam != null ? cam.ScreenPointToRay(pos).origin : (Vector3)pos;
	}
}
