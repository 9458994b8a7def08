// Stand-in of UnityEngine.JsonUtility: JSON of the serialized fields (public or [SerializeField]) as Unity writes and reads it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			StringBuilder b = new StringBuilder();
			// Any type is written as the top-level value here, so an array becomes a JSON array
			// and a primitive a bare value; Unity's ToJson supports only objects and structs at
			// the top.
			Json.Write(b, obj, obj.GetType(), prettyPrint ? "\n" : null, 0);
			return b.ToString();
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			// This stub creates any type, MonoBehaviour and ScriptableObject included; Unity
			// throws an ArgumentException for those and requires FromJsonOverwrite.
			object obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
			return Json.Assign(obj, Json.Parse(json) as Dictionary<string, object>);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite) { Json.Assign(objectToOverwrite, Json.Parse(json) as Dictionary<string, object>); }
	}

	internal static class Json
	{
		// Parses JSON into dictionaries, lists, strings, numbers (kept as text), bools and null.
		internal static object Parse(string json)
		{
			int i = 0;
			return Value(json, ref i);
		}

		static void Space(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

		static object Value(string s, ref int i)
		{
			Space(s, ref i);
			if (i >= s.Length) throw new ArgumentException("JSON ends too early");
			char c = s[i];
			if (c == '{')
			{
				Dictionary<string, object> obj = new Dictionary<string, object>();
				i++;
				Space(s, ref i);
				if (s[i] == '}') { i++; return obj; }
				while (true)
				{
					Space(s, ref i);
					string key = Text(s, ref i);
					Space(s, ref i);
					// The colon is skipped without a check, and after a value any character other
					// than the closing one is taken as a comma; Unity's parser throws an
					// ArgumentException on such malformed JSON.
					i++; // ':'
					obj[key] = Value(s, ref i);
					Space(s, ref i);
					if (s[i++] == '}') return obj;
				}
			}
			if (c == '[')
			{
				List<object> list = new List<object>();
				i++;
				Space(s, ref i);
				if (s[i] == ']') { i++; return list; }
				while (true)
				{
					list.Add(Value(s, ref i));
					Space(s, ref i);
					if (s[i++] == ']') return list;
				}
			}
			if (c == '"') return Text(s, ref i);
			int start = i;
			while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
			string word = s.Substring(start, i - start);
			if (word == "null") return null;
			if (word == "true" || word == "false") return word == "true";
			return new Number { Text = word };
		}

		internal class Number { internal string Text; }

		static string Text(string s, ref int i)
		{
			StringBuilder b = new StringBuilder();
			for (i++; s[i] != '"'; i++)
			{
				if (s[i] != '\\') { b.Append(s[i]); continue; }
				char c = s[++i];
				if (c == 'u') { b.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber)); i += 4; }
				else b.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c == 'b' ? '\b' : c == 'f' ? '\f' : c);
			}
			i++;
			return b.ToString();
		}

		// Sets the serialized fields of obj that the JSON object names; returns obj.
		internal static object Assign(object obj, Dictionary<string, object> tree)
		{
			if (tree == null) return obj;
			foreach (FieldInfo f in Placeholders.SerializedFields(obj.GetType()))
			{
				object node;
				if (!tree.TryGetValue(f.Name, out node) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
				f.SetValue(obj, Convert(node, f.FieldType, f.GetValue(obj)));
			}
			return obj;
		}

		static object Convert(object node, Type type, object existing)
		{
			if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string)) return node is Number ? ((Number)node).Text : node.ToString();
			if (type == typeof(bool)) return node is bool ? node : (object)(node is Number && ((Number)node).Text != "0");
			if (type.IsEnum) return node is string ? Enum.Parse(type, (string)node) : Enum.ToObject(type, long.Parse(((Number)node).Text, CultureInfo.InvariantCulture));
			if (type.IsPrimitive)
			{
				string text = node is Number ? ((Number)node).Text : node.ToString();
				if (type == typeof(float) || type == typeof(double)) return System.Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type);
				return System.Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type);
			}
			List<object> items = node as List<object>;
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(type.GetElementType(), items != null ? items.Count : 0);
				for (int i = 0; i < array.Length; i++) array.SetValue(Convert(items[i], type.GetElementType(), null), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				if (items != null) foreach (object item in items) list.Add(Convert(item, type.GetGenericArguments()[0], null));
				return list;
			}
			// Like Unity's deserializer, a class with no parameterless constructor is made without one.
			object obj = existing ?? (type.IsValueType ? Activator.CreateInstance(type)
				: type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type));
			return Assign(obj, node as Dictionary<string, object>);
		}

		internal static void Write(StringBuilder b, object value, Type type, string newline, int depth)
		{
			if (type == typeof(string)) { Quote(b, (string)value ?? ""); return; }
			if (type == typeof(bool)) { b.Append((bool)value ? "true" : "false"); return; }
			if (type.IsEnum) { b.Append(System.Convert.ToInt64(value)); return; }
			if (type == typeof(float)) { b.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (type == typeof(double)) { b.Append(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (type.IsPrimitive) { b.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
			string indent = newline != null ? newline + new string(' ', 4 * (depth + 1)) : "";
			string close = newline != null ? newline + new string(' ', 4 * depth) : "";
			if (type.IsArray || typeof(IList).IsAssignableFrom(type))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				b.Append('[');
				int n = 0;
				if (value != null) foreach (object item in (IList)value) { b.Append(n++ > 0 ? "," : "").Append(indent); Write(b, item, element, newline, depth + 1); }
				b.Append(n > 0 ? close : "").Append(']');
				return;
			}
			if (typeof(Object).IsAssignableFrom(type)) { b.Append("{\"instanceID\":").Append(value != null ? ((Object)value).GetInstanceID() : 0).Append('}'); return; }
			if (value == null) value = Activator.CreateInstance(type, true);
			b.Append('{');
			int count = 0;
			foreach (FieldInfo f in Placeholders.SerializedFields(value.GetType()))
			{
				b.Append(count++ > 0 ? "," : "").Append(indent);
				Quote(b, f.Name);
				b.Append(newline != null ? ": " : ":");
				Write(b, f.GetValue(value), f.FieldType, newline, depth + 1);
			}
			b.Append(count > 0 ? close : "").Append('}');
		}

		static void Quote(StringBuilder b, string s)
		{
			b.Append('"');
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') b.Append('\\').Append(c);
				else if (c == '\n') b.Append("\\n");
				else if (c == '\r') b.Append("\\r");
				else if (c == '\t') b.Append("\\t");
				else if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
				else b.Append(c);
			}
			b.Append('"');
		}
	}
}
