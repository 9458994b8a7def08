// Stand-in of UnityEngine.PlayerPrefs: keys kept in the file PlayerPrefs.txt under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> sValues;
		static string sFile;

		internal static void Reset() { sValues = null; }

		// One line per key: key, type letter and value, tab-separated, with \ escapes.
		static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
				if (sValues != null && file == sFile) return sValues;
				sFile = file;
				sValues = new Dictionary<string, object>();
				if (!File.Exists(file)) return sValues;
				foreach (string line in File.ReadAllLines(file))
				{
					string[] parts = line.Split('\t');
					if (parts.Length != 3) continue;
					string key = Unescape(parts[0]), value = Unescape(parts[2]);
					if (parts[1] == "i") sValues[key] = int.Parse(value, CultureInfo.InvariantCulture);
					else if (parts[1] == "f") sValues[key] = float.Parse(value, CultureInfo.InvariantCulture);
					else sValues[key] = value;
				}
				return sValues;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}

		public static void Save()
		{
			if (sValues == null) return;
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, object> p in sValues)
			{
				string type = p.Value is int ? "i" : p.Value is float ? "f" : "s";
				string value = p.Value is float ? ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				b.Append(Escape(p.Key)).Append('\t').Append(type).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(sFile, b.ToString());
		}

		/// <summary>
		/// Every set writes the whole file at once; Unity keeps changes in memory until Save is
		/// called or the application quits.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue) { object value; return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue; }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
	}
}
