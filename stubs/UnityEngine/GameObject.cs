// Stand-in of UnityEngine.GameObject, Component and Behaviour: components, activation, messages, lookup by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true, mDontDestroyOnLoad, mPlaceholder, mAsset;
		Transform mTransform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			Engine.sGameObjects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is accepted here; Unity allows only layers 0 to 31 and reports an error for
		/// others.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Plain string comparison in this stub; Unity reports an error when the tag is not defined
		/// in the project.
		/// </summary>
		public bool CompareTag(string value) { return tag == value; }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return mActiveSelf && !mAsset && !mDestroyed && (mTransform.mParent == null || mTransform.mParent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == mActiveSelf) return;
			Engine.ChangeHierarchy(this, () => mActiveSelf = value);
		}

		public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType, mPlaceholder); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component Has(Type type)
		{
			foreach (Component c in mComponents)
				if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		// An abstract game script (Module) names no one content script, so a placeholder adds none.
		public Component GetComponent(Type type) { return Has(type) ?? (mPlaceholder && !mDestroyed && !(type.IsAbstract && Placeholders.IsGameScript(type)) ? Placeholders.AddMissing(this, type) : null); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { List<T> list = new List<T>(); Collect(this, list, false, true); return list.ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			// A placeholder lacks the content's widgets (engine and NGUI components), so it gets one as GetComponent gives it;
			// the game's own scripts in children are often added by code later.
			return all.Length > 0 ? all[0] : mPlaceholder && !mDestroyed && !Placeholders.IsGameScript(typeof(T)) ? (T)(object)Placeholders.AddMissing(this, typeof(T)) : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> list = new List<T>(); Collect(this, list, true, includeInactive); return list.ToArray(); }
		/// <summary>
		/// Walks every ancestor whether active or not; Unity's overload without includeInactive
		/// returns only components on active game objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = mTransform; t != null; t = t.mParent)
			{
				Component c = t.gameObject.Has(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}
		static void Collect<T>(GameObject go, List<T> list, bool children, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy && !go.mAsset) return;
			foreach (Component c in go.mComponents)
				if (!c.mDestroyed && c is T) list.Add((T)(object)c);
			if (children)
				foreach (Transform child in go.mTransform.mChildren) Collect(child.gameObject, list, true, includeInactive);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in mComponents.ToArray())
				if (c is MonoBehaviour && !c.mDestroyed) received |= Engine.Invoke(c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		/// <summary>
		/// The options are ignored here, so RequireReceiver never logs an error when no method is
		/// found; Unity logs one in that case.
		/// </summary>
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
				Engine.Invoke(b, methodName, value);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.sGameObjects)
			{
				if (!go.activeInHierarchy) continue;
				if (name.IndexOf('/') < 0) { if (go.name == name) return go; continue; }
				Transform t = go.mTransform.mParent == null && name.StartsWith(go.name + "/") ? go.mTransform.Find(name.Substring(go.name.Length + 1)) : null;
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { GameObject[] all = FindGameObjectsWithTag(tag); return all.Length > 0 ? all[0] : null; }
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws
		/// a UnityException.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.sGameObjects.FindAll(go => go.activeInHierarchy && go.tag == tag).ToArray(); }
	}

	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject != null ? mGameObject.transform : null; } }
		public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
		public bool CompareTag(string value) { return mGameObject.tag == value; }

		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { mGameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (value == mEnabled) return;
				bool live = mGameObject != null && mGameObject.activeInHierarchy;
				mEnabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (live && b != null && b.mAwoken) Engine.Call(b, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
	}
}
