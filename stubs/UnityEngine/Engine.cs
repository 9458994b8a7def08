// Stand-in of Unity's player loop: the live objects, message methods found by reflection, activation and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static List<GameObject> sGameObjects = new List<GameObject>();
		internal static List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
		static Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();
		// The project's script execution order: scripts named here run before (below 0) or after (above 0) the others.
		internal static Dictionary<string, int> sExecutionOrder = new Dictionary<string, int>();

		internal static void Reset()
		{
			// The objects of the run before are gone, as in a new process: references kept in statics compare equal to
			// null. Loaded assets (prefabs) that game statics cache live on, as Unity's assets outlive scenes.
			foreach (GameObject go in sGameObjects)
			{
				Transform root = go.transform;
				while (root.mParent != null) root = root.mParent;
				if (!root.gameObject.mAsset)
					foreach (Component c in go.mComponents) go.mDestroyed = c.mDestroyed = true;
			}
			sGameObjects.Clear();
			sBehaviours.Clear();
			sDestroyQueue.Clear();
			Coroutines.Reset();
		}

		// Finds an instance method by name whatever its access, in the type or its bases.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			var key = (type, name);
			MethodInfo found;
			if (sMethods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters && (found == null || m.GetParameters().Length == 0))
						found = m;
			sMethods[key] = found;
			return found;
		}

		// Calls a message method; a method with one parameter gets value, one without is called all the same.
		internal static bool Invoke(object target, string name, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return false;
			try
			{
				object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
				if (result is System.Collections.IEnumerator && target is MonoBehaviour)
					((MonoBehaviour)target).StartCoroutine((System.Collections.IEnumerator)result);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}
		internal static void Call(object target, string name) { Invoke(target, name, null); }

		// The component and the ones it requires are all added before any is filled (in one placeholder context) or woken.
		internal static Component AddComponent(GameObject go, Type type, bool fill)
		{
			if (type == typeof(Transform)) return go.transform;
			List<Component> added = new List<Component>();
			Component c = Add(go, type, added);
			if (fill)
			{
				Placeholders.BeginContext();
				foreach (Component a in added) Placeholders.Share(a);
				foreach (Component a in added) Placeholders.Fill(a);
				Placeholders.EndContext();
			}
			foreach (Component a in added)
				if (a is MonoBehaviour && go.activeInHierarchy) Activate((MonoBehaviour)a);
			return c;
		}

		static Component Add(GameObject go, Type type, List<Component> added)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (required != null && required != typeof(Transform) && go.Has(required) == null) Add(go, required, added);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = go;
			go.mComponents.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null) AddBehaviour(b);
			added.Add(c);
			return c;
		}

		static void Activate(MonoBehaviour b)
		{
			if (!b.mAwoken) { b.mAwoken = true; Call(b, "Awake"); }
			if (b.mEnabled && !b.mDestroyed && b.mGameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		// Runs a change of activation or parent and sends Awake/OnEnable/OnDisable to what it turned on or off.
		internal static void ChangeHierarchy(GameObject go, Action change)
		{
			List<GameObject> all = new List<GameObject>();
			List<bool> before = new List<bool>();
			Collect(go, all);
			foreach (GameObject g in all) before.Add(g.activeInHierarchy);
			change();
			for (int i = 0; i < all.Count; i++)
			{
				if (all[i].activeInHierarchy == before[i]) continue;
				foreach (Component c in all[i].mComponents.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b == null || b.mDestroyed) continue;
					if (before[i]) { if (b.mEnabled && b.mAwoken) Call(b, "OnDisable"); b.StopAllCoroutines(); }
					else if (all[i].activeInHierarchy) Activate(b);
				}
			}
		}
		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform t in go.transform.mChildren) Collect(t.gameObject, all);
		}

		internal static void QueueDestroy(Object obj, float delay) { sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

		internal static void ProcessDestroyQueue()
		{
			List<KeyValuePair<Object, float>> due = sDestroyQueue.FindAll(p => p.Value <= Time.time);
			sDestroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due) if (p.Key) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				List<GameObject> all = new List<GameObject>();
				Collect(go, all);
				foreach (GameObject g in all)
					foreach (Component c in g.mComponents.ToArray()) Dispose(c, g.activeInHierarchy);
				Transform parent = go.transform.mParent;
				if (parent != null) parent.mChildren.Remove(go.transform);
				foreach (GameObject g in all) { g.mDestroyed = true; g.transform.mDestroyed = true; sGameObjects.Remove(g); }
			}
			else if (component != null && !(component is Transform))
			{
				Dispose(component, component.mGameObject.activeInHierarchy);
				component.mGameObject.mComponents.Remove(component);
			}
			else if (component == null) obj.mDestroyed = true;
		}
		static void Dispose(Component c, bool active)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.mAwoken)
			{
				if (active && b.mEnabled) Call(b, "OnDisable");
				b.StopAllCoroutines();
				Call(b, "OnDestroy");
			}
			if (!(c is Transform)) c.mDestroyed = true;
		}

		// A new script joins the live ones at its place in the project's execution order: after those of its order or below.
		internal static void AddBehaviour(MonoBehaviour b)
		{
			int order = Order(b);
			sBehaviours.Insert(sBehaviours.FindLastIndex(other => Order(other) <= order) + 1, b);
		}

		static int Order(MonoBehaviour b) { return sExecutionOrder.TryGetValue(b.GetType().Name, out int order) ? order : 0; }

		static bool Live(MonoBehaviour b) { return !b.mDestroyed && b.mAwoken && b.mEnabled && b.mGameObject.activeInHierarchy; }

		internal static void RunStarts()
		{
			for (int i = 0; i < sBehaviours.Count; i++)
			{
				MonoBehaviour b = sBehaviours[i];
				if (b.mStarted || !Live(b)) continue;
				b.mStarted = true;
				Call(b, "Start");
			}
		}

		// Sends a message with no parameter, or one value, to every live behaviour.
		internal static void Broadcast(string name, object value = null)
		{
			sBehaviours.RemoveAll(b => b.mDestroyed);
			foreach (MonoBehaviour b in sBehaviours.ToArray())
				if (Live(b) && b.mStarted) Invoke(b, name, value);
		}
	}
}
