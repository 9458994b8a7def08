// Stand-in of Unity's scene and prefab data: serialized fields that no data fills get what Unity's deserializer would give.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		static Dictionary<Type, Component> sShared;
		static int sContextDepth;
		static Dictionary<Type, Type> sConcrete = new Dictionary<Type, Type>();
		// Lengths of array fields that hold scene content ("DialogUI.Choices"), given by the host; other arrays are empty.
		internal static Dictionary<string, int> sArrayLengths = new Dictionary<string, int>();
		// Values the scenes hold ("UpdatePatchInfoDialog.AndroidBUildVersionName", or a member of what a field holds:
		// "TitleScene.SettingsDialog.activeSelf", its parent or its components), given by the host.
		internal static Dictionary<string, object> sValues = new Dictionary<string, object>();

		// The serialized fields of a type as Unity sees them: public or [SerializeField], not static, const, readonly or [NonSerialized].
		internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool all = false)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (all || (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType, 0)))
						yield return f;
		}

		static bool Serializable(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (depth > 0 && (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), 1);
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0], 1);
			return t.IsDefined(typeof(SerializableAttribute), false) && t != typeof(object) && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) || t.IsValueType && t.Namespace == "UnityEngine";
		}

		// A scene load or an Instantiate: game scripts made for fields within it are shared by type.
		internal static void BeginContext() { if (sContextDepth++ == 0) sShared = new Dictionary<Type, Component>(); }
		internal static void EndContext() { if (--sContextDepth == 0) sShared = null; }
		internal static void Share(Component c) { if (sShared != null && IsGameScript(c.GetType()) && !sShared.ContainsKey(c.GetType())) sShared[c.GetType()] = c; }

		internal static bool IsGameScript(Type t)
		{
			if (t.Assembly == typeof(Object).Assembly) return false;
			// NGUI's widgets and the game's own NGUI buttons, effects, widget controllers (the HUD's maintenance widget, the maintenance
			// page's) and header bars (the star map's, the menu's) are many to a scene: one each.
			return t.Namespace != null || !(t.Name.StartsWith("UI") || t.Name.StartsWith("Tween") || t.Name.StartsWith("Spring") || t.Name.Contains("NGUI")
				|| t.Name.Contains("UIButton") || t.Name.EndsWith("WidgetController") || t.Name == "NavigationPanelUI");
		}

		// The type itself when it can be made, else the first concrete subclass in its assembly, else null.
		internal static Type Concrete(Type type)
		{
			Type found;
			if (sConcrete.TryGetValue(type, out found)) return found;
			if (!type.IsAbstract && !type.IsInterface) found = type;
			else if (!type.IsInterface)
				found = type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && t.IsSubclassOf(type) && !t.ContainsGenericParameters);
			return sConcrete[type] = found;
		}

		internal static void Fill(Component c)
		{
			// The scenes' cameras are orthographic: the game sets only their orthographicSize.
			if (c is Camera) ((Camera)c).orthographic = true;
			BeginContext();
			Share(c);
			Fill(c, c.gameObject, 0);
			EndContext();
		}

		// A setting's text as the value of a field of the type: a vector by its components ("200,200,1"), an enum by name, a number or bool.
		internal static object Value(string text, Type type)
		{
			float[] xyz = type == typeof(Vector3) ? Array.ConvertAll(text.Split(','), n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)) : null;
			return xyz != null ? new Vector3(xyz[0], xyz[1], xyz[2]) : type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		internal static void Fill(object target, GameObject owner, int depth)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				// A value given for the script's own type ("RewardTableViewController.CellControllerPrefab") goes before one for the declaring type.
				string key = sValues.Keys.Any(k => k.StartsWith(target.GetType().Name + "." + f.Name + ".")) ? target.GetType().Name + "." + f.Name : f.DeclaringType.Name + "." + f.Name;
				object value;
				// A type given for a field of a base type ("GachaponDetailUI.table") is the script the scene holds there.
				if (sValues.TryGetValue(key, out value) && !(value is Type)) { f.SetValue(target, Convert.ChangeType(value, f.FieldType)); continue; }
				Type held = value as Type ?? f.FieldType;
				value = f.GetValue(target);
				if (value is IEnumerable && !(value is string) && depth < 7)
					foreach (object item in (IEnumerable)value) FillNested(item, owner, depth);
				else FillNested(value, owner, depth);
				if (value != null && !(value is Object && !(Object)value)) continue;
				int length;
				if (f.FieldType.IsArray && sArrayLengths.TryGetValue(key, out length))
				{
					Array array = Array.CreateInstance(f.FieldType.GetElementType(), length);
					for (int i = 0; i < length; i++) array.SetValue(Make(f.FieldType.GetElementType(), f.Name + i, owner, depth), i);
					value = array;
				}
				else value = Make(held, f.Name, owner, depth);
				// Two fields of one script that hold the same game script are two objects in its prefab (a store's two tables).
				if (value is MonoBehaviour && SerializedFields(target.GetType()).Any(o => o != f && o.GetValue(target) == value))
					value = Engine.AddComponent(Child(owner, f.Name), Concrete(f.FieldType), true);
				if (value != null) f.SetValue(target, value);
				foreach (KeyValuePair<string, object> v in sValues)
				{
					if (value == null || !v.Key.StartsWith(key + ".")) continue;
					string member = v.Key.Substring(key.Length + 1);
					GameObject made = value as GameObject ?? (value as Component)?.gameObject;
					if (value is GameObject && member == "activeSelf") ((GameObject)value).mActiveSelf = (bool)v.Value;
					else if (made != null && member == "tag") made.tag = (string)v.Value;
					// "CameraSplit.LeftCamera.parent" = "LeftParent": the object hangs under what a field made before it holds.
					else if (made != null && member == "parent")
					{
						// The field holds a component or, as "GameOverUIPage.LblCrewExpLostDescription.parent" = "PenaltyDialog", an object.
						object parent = target.GetType().GetField((string)v.Value).GetValue(target);
						made.transform.SetParent((parent as GameObject ?? ((Component)parent).gameObject).transform, false);
					}
					// "BattleUI.PlayerCloakSprite.TweenAlpha" = { "to=1", "to=0" }: the object carries a component of the type for each
					// item, with the item's fields set.
					else if (made != null && v.Value is string[])
						foreach (string item in (string[])v.Value)
						{
							Component added = Engine.AddComponent(made, Resources.TypeByName(member), true);
							foreach (string setting in item.Split(' ', StringSplitOptions.RemoveEmptyEntries))
							{
								FieldInfo field = added.GetType().GetField(setting.Split('=')[0]);
								field.SetValue(added, Value(setting.Split('=')[1], field.FieldType));
							}
						}
					else if (value.GetType().GetField(member) != null) value.GetType().GetField(member).SetValue(value, Convert.ChangeType(v.Value, value.GetType().GetField(member).FieldType));
					// "GameOverUIPage.LblCrewExpLostDescription.text": a widget's text is a property.
					else if (value.GetType().GetProperty(member) != null) value.GetType().GetProperty(member).SetValue(value, v.Value);
				}
			}
		}

		// What Unity deserializes inside a [Serializable] class that data already holds is filled too.
		static void FillNested(object value, GameObject owner, int depth)
		{
			if (value != null && !(value is Object) && depth < 7 && value.GetType().IsClass && value.GetType().IsDefined(typeof(SerializableAttribute), false))
				Fill(value, owner, depth + 1);
		}

		static object Make(Type type, string name, GameObject owner, int depth)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (type == typeof(GameObject))
			{
				// A prefab field named after a game script (GalaxyControllerPrefab) holds a prefab carrying that script.
				Type script = name.EndsWith("Prefab") ? Resources.TypeByName(name.Substring(0, name.Length - 6)) : null;
				if (script != null && typeof(MonoBehaviour).IsAssignableFrom(script) && IsGameScript(script)) return Resources.Prefab(script.Name, null);
				return owner != null ? Child(owner, name) : null;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (owner == null) return null;
				if (IsGameScript(type))
				{
					if (sShared != null)
						foreach (Component shared in sShared.Values)
							if (type.IsInstanceOfType(shared) && shared) return shared;
					// A live object of that type (a persistent singleton, say) is the one already made; a prefab refers to none.
					Object live = owner.transform.root.gameObject.mAsset ? null : Object.FindObjectOfType(type);
					if (live != null) return live;
				}
				Type concrete = Concrete(type);
				if (concrete == null) return null;
				// A type met again up the placeholder chain is that same component, which ends self-referring chains.
				int level = 0;
				for (Transform t = owner.transform; t != null; t = t.mParent, level++)
				{
					Component up = concrete != typeof(Transform) ? t.gameObject.Has(concrete) : null;
					if (up != null) return up;
				}
				if (level > 12) return null;
				Component c = Engine.AddComponent(Child(owner, name), concrete, true);
				Share(c);
				return c;
			}
			if (typeof(Object).IsAssignableFrom(type)) return Blank(type, name);
			if (depth < 7 && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object instance = Activator.CreateInstance(type, true);
				Fill(instance, owner, depth + 1);
				return instance;
			}
			return null;
		}

		internal static GameObject Child(GameObject owner, string name)
		{
			GameObject child = new GameObject(name);
			child.mPlaceholder = true;
			child.layer = owner.layer;
			child.transform.SetParent(owner.transform, false);
			return child;
		}

		// A blank asset (texture, material, sprite, clip, data object) of the type or a concrete subclass of it.
		internal static Object Blank(Type type, string name)
		{
			Type concrete = Concrete(type);
			if (concrete == null || typeof(Component).IsAssignableFrom(concrete) || concrete == typeof(GameObject)) return null;
			Object asset = typeof(ScriptableObject).IsAssignableFrom(concrete) ? ScriptableObject.CreateInstance(concrete) : (Object)Activator.CreateInstance(concrete, true);
			asset.name = name;
			if (asset is ScriptableObject) Fill(asset, null, 0);
			// A mesh of the art stands as a unit quad, as the game's sprites and planets are.
			Mesh mesh = asset as Mesh;
			if (mesh != null)
			{
				mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) };
				mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
				mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
			}
			return asset;
		}

		// GetComponent on a placeholder that lacks the component: the content is not there, so it is added,
		// unless the placeholder lacks a component that this one requires (a ship's drawer is not on its body).
		internal static Component AddMissing(GameObject go, Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type)) return null;
			Type concrete = Concrete(type);
			foreach (RequireComponent r in (concrete ?? type).GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (required != null && required != typeof(Transform) && go.Has(required) == null) return null;
			if (concrete == null) return null;
			Component c = Engine.AddComponent(go, concrete, true);
			// The content was there when the placeholder was made, active, so it woke then, as a prefab's scripts do on Instantiate.
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && !b.mAwoken && !go.mAsset) { b.mAwoken = true; Engine.Call(b, "Awake"); }
			return c;
		}
	}
}
