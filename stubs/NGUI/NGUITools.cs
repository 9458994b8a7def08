// Stand-in for the NGUI plugin: EventDelegate and NGUITools.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// A callback kept in a list (onFinished, onChange, onSubmit ...): a delegate, or a method of a MonoBehaviour by name.
public class EventDelegate
{
	public delegate void Callback();

	public bool oneShot = false;
	MonoBehaviour mTarget;
	string mMethodName;
	Callback mCachedCallback;

	public EventDelegate(Callback call) { mCachedCallback = call; }

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	// Calls the callback; false when there is nothing to call (no method of that name, or the target is destroyed).
	public bool Execute()
	{
		if (mMethodName != null)
		{
			if (mTarget == null) return false;
			if (mCachedCallback == null)
			{
				MethodInfo method = null;
				for (Type t = mTarget.GetType(); t != null && method == null; t = t.BaseType)
					method = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method == null) return false;
				MonoBehaviour target = mTarget;
				mCachedCallback = delegate { method.Invoke(target, null); };
			}
		}
		if (mCachedCallback == null) return false;
		mCachedCallback();
		return true;
	}

	// Runs every delegate of the list (a null list is nothing to run); one-shot delegates are removed after their call.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot)
				{
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		list.Clear();
		return Add(list, callback);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		if (list == null) return null;
		foreach (EventDelegate d in list) if (d != null && d.mCachedCallback == callback && d.mMethodName == null) return d;
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}
}

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	// The first T on the object or on one of its parents.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = (go != null) ? go.transform : null; t != null; t = t.parent)
		{
			T comp = Get<T>(t.gameObject);
			if (comp != null) return comp;
		}
		return null;
	}

	// Tells the widgets under the object that it has a new parent (they look up their panel again).
	public static void MarkParentAsChanged(GameObject go)
	{
		if (go == null) return;
		foreach (UIRect rect in go.GetComponentsInChildren<UIRect>()) rect.ParentHasChanged();
	}

	// The object's T, or null: unlike GetComponent it never adds one to a placeholder.
	internal static T Get<T>(GameObject go) where T : Component
	{
		T[] all = go.GetComponents<T>();
		return all.Length > 0 ? all[0] : null;
	}
}
