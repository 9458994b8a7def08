// Stand-in of Object.Instantiate: a deep copy of a GameObject hierarchy (or an asset) with references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static MethodInfo sMemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (go == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root = CloneTree(go, map);
			root.name = go.name + "(Clone)";
			root.mActiveSelf = false;
			foreach (KeyValuePair<object, object> p in map)
				if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map);
			// Copies made from placeholder objects have their fields filled here, in one shared
			// context, before the clone is switched on and woken; Unity's Instantiate has no such
			// step.
			Placeholders.BeginContext();
			foreach (object copy in map.Values)
				if (copy is Component && ((Component)copy).gameObject.mPlaceholder) Placeholders.Fill((Component)copy);
			Placeholders.EndContext();
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			if (go.mActiveSelf) root.SetActive(true);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject original, Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(original.name);
			clone.mActiveSelf = original.mActiveSelf;
			clone.mPlaceholder = original.mPlaceholder;
			clone.layer = original.layer;
			clone.tag = original.tag;
			map[original] = clone;
			Transform from = original.transform, to = clone.transform;
			map[from] = to;
			to.mLocalPosition = from.mLocalPosition;
			to.mLocalRotation = from.mLocalRotation;
			to.mLocalScale = from.mLocalScale;
			foreach (Component c in original.mComponents)
			{
				if (c is Transform || c.mDestroyed) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.mGameObject = clone;
				clone.mComponents.Add(copy);
				if (copy is MonoBehaviour) Engine.AddBehaviour((MonoBehaviour)copy);
				if (c is Behaviour) ((Behaviour)copy).mEnabled = ((Behaviour)c).mEnabled;
				map[c] = copy;
			}
			foreach (Transform child in from.mChildren)
			{
				Transform childCopy = CloneTree(child.gameObject, map).transform;
				childCopy.mParent = to;
				to.mChildren.Add(childCopy);
			}
			return clone;
		}

		// Engine types keep all their state; game and plugin scripts their serialized fields, as Unity copies them.
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			bool engine = from.GetType().Assembly == typeof(Object).Assembly;
			foreach (FieldInfo f in Placeholders.SerializedFields(from.GetType(), engine))
				f.SetValue(to, Copy(f.GetValue(from), map, engine, 0));
		}

		static object Copy(object value, Dictionary<object, object> map, bool engine, int depth)
		{
			if (value == null || value is string || value is Type || value.GetType().IsValueType) return value;
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			if (depth > 7) return engine ? value : null;
			Type type = value.GetType();
			if (value is Array)
			{
				Array source = (Array)value;
				if (source.Rank != 1) return source.Clone();
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) array.SetValue(Copy(source.GetValue(i), map, engine, depth + 1), i);
				return array;
			}
			if (value is IList && type.IsGenericType)
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(Copy(item, map, engine, depth + 1));
				return list;
			}
			if (value is IDictionary && engine)
			{
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in (IDictionary)value) dictionary[e.Key] = Copy(e.Value, map, engine, depth + 1);
				return dictionary;
			}
			if (value is Delegate || engine && type.Assembly != typeof(Object).Assembly) return engine ? value : null;
			if (!engine && !type.IsDefined(typeof(SerializableAttribute), false)) return null;
			object copy = sMemberwiseClone.Invoke(value, null);
			foreach (FieldInfo f in Placeholders.SerializedFields(type, engine))
				f.SetValue(copy, Copy(f.GetValue(value), map, engine, depth + 1));
			return copy;
		}
	}
}
