// Stand-in of UnityEngine.Transform: the hierarchy and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// World values are worked out on each read by walking mParent up the chain, and the setters
	/// convert back into local fields. SetParent swaps the child lists inside
	/// Engine.ChangeHierarchy, then restores the world pose when asked.
	/// </summary>
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform mParent;
		internal List<Transform> mChildren = new List<Transform>();
		internal Vector3 mLocalPosition, mLocalScale = Vector3.one;
		internal Quaternion mLocalRotation = Quaternion.identity;

		public bool hasChanged { get; set; } = true;
		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return mParent != null ? mParent.TransformPoint(mLocalPosition) : mLocalPosition; }
			set { localPosition = mParent != null ? mParent.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation
		{
			get { return mParent != null ? mParent.rotation * mLocalRotation : mLocalRotation; }
			set { localRotation = mParent != null ? Quaternion.Inverse(mParent.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return mParent != null ? Vector3.Scale(mParent.lossyScale, mLocalScale) : mLocalScale; } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = FromTo(Vector3.right, value) * rotation; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = mLocalRotation * Vector3.Scale(mLocalScale, position) + mLocalPosition;
			return mParent != null ? mParent.TransformPoint(p) : p;
		}
		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = (mParent != null ? mParent.InverseTransformPoint(position) : position) - mLocalPosition;
			p = Quaternion.Inverse(mLocalRotation) * p;
			return new Vector3(Div(p.x, mLocalScale.x), Div(p.y, mLocalScale.y), Div(p.z, mLocalScale.z));
		}
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
		public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) { position = position + (relativeTo == Space.Self ? rotation * translation : translation); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = mLocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }
		public void Rotate(Vector3 axis, float angle) { localRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = (worldPosition - position).normalized;
			if (dir.sqrMagnitude > 0) rotation = FromTo(Vector3.forward, dir);
		}
		static Quaternion FromTo(Vector3 from, Vector3 to)
		{
			Vector3 a = from.normalized, b = to.normalized, axis = Vector3.Cross(a, b);
			float dot = Vector3.Dot(a, b);
			if (axis.sqrMagnitude < 1e-12f) return dot > 0 ? Quaternion.identity : Quaternion.AngleAxis(180, Math.Abs(a.x) < 0.9f ? Vector3.Cross(a, Vector3.right) : Vector3.up);
			return Quaternion.AngleAxis((float)(Math.Acos(Math.Max(-1, Math.Min(1, dot))) * 180 / Math.PI), axis);
		}

		public Transform parent { get { return mParent; } set { SetParent(value, true); } }
		public Transform root { get { return mParent != null ? mParent.root : this; } }
		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == mParent) return;
			for (Transform t = parent; t != null; t = t.mParent) if (t == this) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			Engine.ChangeHierarchy(gameObject, () =>
			{
				if (mParent != null) mParent.mChildren.Remove(this);
				mParent = parent;
				if (parent != null) parent.mChildren.Add(this);
			});
			if (!worldPositionStays) return;
			position = pos;
			rotation = rot;
			Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
			localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
		}
		public void DetachChildren() { foreach (Transform t in mChildren.ToArray()) t.parent = null; }
		public bool IsChildOf(Transform parent) { for (Transform t = this; t != null; t = t.mParent) if (t == parent) return true; return false; }

		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int index) { return mChildren[index]; }
		/// <summary>
		/// Root transforms have no sibling list here, so this gives 0 and the SetAs sibling calls
		/// do nothing, whereas Unity also orders a scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return mParent != null ? mParent.mChildren.IndexOf(this) : 0; }
		public void SetAsLastSibling() { if (mParent != null) { mParent.mChildren.Remove(this); mParent.mChildren.Add(this); } }
		public void SetAsFirstSibling() { if (mParent != null) { mParent.mChildren.Remove(this); mParent.mChildren.Insert(0, this); } }
		public Transform FindChild(string name) { return Find(name); }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				// A placeholder lacks the content's children: it gets the one asked for, as GetComponent gives a component.
				t = t.mChildren.Find(c => c.name == part) ?? (t.gameObject.mPlaceholder ? Placeholders.Child(t.gameObject, part).transform : null);
				if (t == null) return null;
			}
			return t;
		}
		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
	}
}
