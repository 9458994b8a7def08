// Stand-in of Unity's physics queries: Collider, BoxCollider and Physics.Raycast(All) against the world bounds of the active box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { Transform t = transform; return new Bounds(t.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size = Vector3.one;

		// The world-space box around the eight transformed corners.
		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 e = size * 0.5f;
				Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}
	}

	public struct RaycastHit
	{
		internal Collider mCollider;
		internal Vector3 mPoint;
		internal float mDistance;

		public Collider collider { get { return mCollider; } }
		public Transform transform { get { return mCollider != null ? mCollider.transform : null; } }
		public Vector3 point { get { return mPoint; } set { mPoint = value; } }
		public float distance { get { return mDistance; } set { mDistance = value; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = -1;

		// Every enabled box collider on an active object of the mask that the ray meets within maxDistance, nearest first.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			// Only box colliders are tested, while Unity hits any collider.
			foreach (BoxCollider c in (BoxCollider[])Object.FindObjectsOfType(typeof(BoxCollider)))
			{
				float distance;
				// The test uses the world axis-aligned bounds, so a rotated box is hit across its
				// whole bounding box, unlike Unity's exact shape test.
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.bounds.IntersectRay(ray, out distance) || distance > maxDistance)
					continue;
				RaycastHit hit = new RaycastHit();
				hit.mCollider = c;
				hit.mDistance = distance;
				hit.mPoint = ray.GetPoint(distance);
				hits.Add(hit);
			}
			// Hits come sorted nearest first here; Unity leaves the order of RaycastAll undefined.
			hits.Sort((a, b) => a.mDistance.CompareTo(b.mDistance));
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(ray, maxDistance, layerMask).Length > 0;
		}
	}
}
