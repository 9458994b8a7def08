// Stand-in of Unity's Camera: keeps its settings and does the real screen, viewport and world conversions (orthographic and perspective).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		float mAspect = -1f;

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		// The first enabled camera tagged MainCamera, else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in (Camera[])FindObjectsOfType(typeof(Camera)))
				{
					if (!c.enabled)
						continue;
					if (c.CompareTag("MainCamera"))
						return c;
					if (first == null)
						first = c;
				}
				// Falling back to any enabled camera differs from Unity, whose Camera.main gives
				// null when no enabled camera is tagged MainCamera.
				return first;
			}
		}

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				float xMin = Mathf.Clamp01(r.xMin), yMin = Mathf.Clamp01(r.yMin), xMax = Mathf.Clamp01(r.xMax), yMax = Mathf.Clamp01(r.yMax);
				return new Rect(xMin * Screen.width, yMin * Screen.height, (xMax - xMin) * Screen.width, (yMax - yMin) * Screen.height);
			}
			set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		// Width over height of the pixel rect unless set.
		public float aspect
		{
			get { Rect p = pixelRect; return mAspect > 0f ? mAspect : p.height > 0f ? p.width / p.height : 1f; }
			set { mAspect = value; }
		}
		public void ResetAspect() { mAspect = -1f; }

		// Half the view's height at camera-space depth z (z is ignored by an orthographic camera).
		float HalfHeight(float z) { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float h = HalfHeight(local.z);
			if (h == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * h * aspect, (position.y * 2f - 1f) * h, position.z);
			Transform t = transform;
			return t.position + t.rotation * local;
		}
		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic)
				return new Ray(near, transform.rotation * Vector3.forward);
			return new Ray(near, near - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}
}
