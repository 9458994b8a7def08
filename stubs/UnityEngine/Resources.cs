// Stand-in of UnityEngine.Resources: reads Resources/ beside the program (text, binary, JSON .asset and .prefab files) and makes placeholders for the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

		internal static void Reset() { sLoaded.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path.ToLowerInvariant();
			Object asset;
			if (!sLoaded.TryGetValue(key, out asset) || !asset || !(systemTypeInstance.IsInstanceOfType(asset) || asset is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance)))
			{
				asset = Read(path, typeof(Component).IsAssignableFrom(systemTypeInstance) ? typeof(GameObject) : systemTypeInstance);
				if (asset != null) sLoaded[key] = asset;
			}
			return asset is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance) ? ((GameObject)asset).GetComponent(systemTypeInstance) : asset;
		}

		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		static Object Read(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			string prefab = Find(path + ".prefab"), text = Find(path + ".bytes") ?? Find(path + ".txt") ?? Find(path + ".json"), asset = Find(path + ".asset");
			bool any = type == typeof(Object);
			if (type == typeof(GameObject) || any && prefab != null)
			{
				return Prefab(name, prefab);
			}
			if (text != null && (any || typeof(TextAsset).IsAssignableFrom(type))) return new TextAsset(File.ReadAllBytes(text)) { name = name };
			if (asset != null && (any || typeof(ScriptableObject).IsAssignableFrom(type))) return Asset(asset, name, type);
			if (any)
			{
				// Untyped and absent: the top folder tells a prefab or an art asset; anything else is data, absent.
				string folder = path.ToLowerInvariant();
				if (folder.StartsWith("prefab")) return Prefab(name, null);
				type = TypeByName(folder.StartsWith("material") ? "UnityEngine.Material" : folder.StartsWith("sprite") ? "UnityEngine.Sprite"
					: folder.StartsWith("audio") || folder.StartsWith("sound") ? "UnityEngine.AudioClip" : folder.StartsWith("texture") ? "UnityEngine.Texture2D" : "");
				if (type == null) return null;
			}
			if (typeof(TextAsset).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type)) return null;
			return Placeholders.Blank(type, name);
		}

		// A ScriptableObject from JSON: {"$type": "Full.Type.Name", ...fields}.
		static Object Asset(string file, string name, Type type)
		{
			Dictionary<string, object> tree = Json.Parse(File.ReadAllText(file)) as Dictionary<string, object>;
			object typeName = null;
			Type assetType = tree != null && tree.TryGetValue("$type", out typeName) ? TypeByName(typeName as string) : null;
			if (assetType == null || !type.IsAssignableFrom(assetType) || !typeof(ScriptableObject).IsAssignableFrom(assetType))
			{
				Debug.LogError("Resources.Load: " + file + " names no ScriptableObject type " + typeName);
				return null;
			}
			ScriptableObject so = ScriptableObject.CreateInstance(assetType);
			Json.Assign(so, tree);
			Placeholders.Fill(so, null, 0);
			so.name = name;
			return so;
		}

		// A prefab: the component types listed in its .prefab file, or else the game script named as the prefab.
		internal static GameObject Prefab(string name, string file)
		{
			GameObject go = new GameObject(name);
			go.mAsset = true;
			go.mPlaceholder = true;
			IEnumerable<string> names = file != null ? File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")) : new[] { name };
			Placeholders.BeginContext();
			List<Component> content = new List<Component>();
			foreach (string line in names)
			{
				// "field/field: Type Type" puts components on the placeholder child that the root's fields made.
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 3 && words[1] == "=") { Link(go, words[0], words[2]); continue; }
				string path = words[0].TrimEnd(':');
				Transform child = words[0].EndsWith(":") ? go.transform.Find(path) : go.transform;
				// A child that no field made ("Chassis/Body:") is the prefab's own content, made under its parent.
				Transform parent = child == null && path.Contains('/') ? go.transform.Find(path.Substring(0, path.LastIndexOf('/'))) : null;
				if (parent != null) child = Placeholders.Child(parent.gameObject, path.Substring(path.LastIndexOf('/') + 1)).transform;
				foreach (string typeName in words.Skip(child != go.transform ? 1 : 0))
				{
					Type type = TypeByName(typeName);
					if (child != null && type != null && typeof(Component).IsAssignableFrom(type))
					{
						if (child == go.transform) child.gameObject.AddComponent(type);
						else content.Add(Engine.AddComponent(child.gameObject, type, false));
					}
					else if (file != null) Debug.LogError("Resources.Load: no component type " + typeName + " or child " + words[0] + " for " + file);
				}
			}
			// A child's components are filled once the lines have linked their fields, so a linked field makes no placeholder child.
			foreach (Component c in content) Placeholders.Fill(c);
			Placeholders.EndContext();
			return go;
		}

		// "field/field = field/field": the field (last name) of a component on the object the path before it names (the root
		// when there is none) holds the other object, or its component of the field's type, as scene content refers across objects;
		// a number, bool, enum or vector field ("Style = 3", "size = 200,200,1") holds the value written.
		static void Link(GameObject root, string path, string value)
		{
			Transform target = root.transform.Find(value);
			int slash = path.LastIndexOf('/');
			Transform owner = slash < 0 ? root.transform : root.transform.Find(path.Substring(0, slash));
			foreach (Component c in owner.gameObject.GetComponents<Component>())
			{
				System.Reflection.FieldInfo f = Placeholders.SerializedFields(c.GetType()).FirstOrDefault(field => field.Name == path.Substring(slash + 1));
				if (f == null) continue;
				f.SetValue(c, f.FieldType.IsValueType ? Placeholders.Value(value, f.FieldType) : f.FieldType == typeof(GameObject) ? target.gameObject : f.FieldType == typeof(Transform) ? target : (object)target.gameObject.GetComponent(f.FieldType));
				return;
			}
			Debug.LogError("Resources.Load: no field " + path + " in " + root.name);
		}

		static Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
		internal static Type TypeByName(string name)
		{
			Type found = null;
			if (name == null || sTypes.TryGetValue(name, out found)) return found;
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				found = types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
				if (found != null) break;
			}
			return sTypes[name] = found;
		}

		// The file under Resources/ for the path, matched without regard to case as Unity does.
		static string Find(string path)
		{
			string current = Path.Combine(Application.dataPath, "Resources");
			foreach (string part in path.Split('/'))
			{
				if (!Directory.Exists(current)) return null;
				string exact = Path.Combine(current, part);
				if (File.Exists(exact) || Directory.Exists(exact)) { current = exact; continue; }
				current = Directory.EnumerateFileSystemEntries(current).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
				if (current == null) return null;
			}
			return File.Exists(current) ? current : null;
		}
	}
}
