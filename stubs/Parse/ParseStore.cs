// Stands in for the Parse server: objects, users and files kept in a folder under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Parse
{
	/// <summary>
	/// One JSON file (store.json) holds every class's records and the signed-in user's id; saved
	/// files sit beside it. It reloads when persistentDataPath changes (each test has its own).
	/// </summary>
	internal static class ParseStore
	{
		private static readonly object sLock = new object();
		private static string sFolder;
		private static Dictionary<string, object> sRoot;

		/// <summary>
		/// Counts reloads, so caches of loaded objects know when they are stale.
		/// </summary>
		public static int Generation { get; private set; }

		public static string Folder
		{
			get
			{
				string folder = Path.Combine(UnityEngine.Application.persistentDataPath, "ParseStore");
				if (folder != sFolder)
				{
					sFolder = folder;
					string file = Path.Combine(folder, "store.json");
					sRoot = (File.Exists(file) ? MiniJSON.Json.Deserialize(File.ReadAllText(file)) : null) as Dictionary<string, object> ?? new Dictionary<string, object>();
					Generation++;
				}
				return folder;
			}
		}

		private static Dictionary<string, object> Table(string name)
		{
			_ = Folder;
			object table;
			if (!sRoot.TryGetValue(name, out table)) sRoot[name] = table = new Dictionary<string, object>();
			return (Dictionary<string, object>)table;
		}

		private static void Flush()
		{
			Directory.CreateDirectory(sFolder);
			File.WriteAllText(Path.Combine(sFolder, "store.json"), MiniJSON.Json.Serialize(sRoot));
		}

		/// <summary>
		/// Merges the fields into the stored record (creating it and its id when new); a password is
		/// kept only as its hash.
		/// </summary>
		public static string Save(string className, string objectId, IDictionary<string, object> fields)
		{
			lock (sLock)
			{
				Dictionary<string, object> table = Table(className);
				objectId = objectId ?? NewId();
				object record;
				if (!table.TryGetValue(objectId, out record)) table[objectId] = record = new Dictionary<string, object>();
				foreach (KeyValuePair<string, object> field in fields)
					((Dictionary<string, object>)record)[field.Key] = field.Key == "password" ? Hash((string)field.Value) : Encode(field.Value);
				Flush();
				return objectId;
			}
		}

		/// <summary>
		/// The ids and decoded fields (password hash left out) of the records whose fields equal the
		/// given values.
		/// </summary>
		public static List<KeyValuePair<string, Dictionary<string, object>>> Find(string className, IList<KeyValuePair<string, object>> conditions)
		{
			lock (sLock)
			{
				List<KeyValuePair<string, Dictionary<string, object>>> found = new List<KeyValuePair<string, Dictionary<string, object>>>();
				foreach (KeyValuePair<string, object> entry in Table(className))
				{
					Dictionary<string, object> record = (Dictionary<string, object>)entry.Value;
					if (conditions.All(c => c.Key == "objectId" ? entry.Key == c.Value as string : Matches(record, c.Key, c.Value)))
						found.Add(new KeyValuePair<string, Dictionary<string, object>>(entry.Key, record.Where(f => f.Key != "password").ToDictionary(f => f.Key, f => Decode(f.Value))));
				}
				return found;
			}
		}

		public static bool PasswordMatches(string objectId, string password)
		{
			lock (sLock)
			{
				object record;
				return Table("_User").TryGetValue(objectId, out record) && Matches((Dictionary<string, object>)record, "password", Hash(password));
			}
		}

		/// <summary>
		/// Values kept beside the tables: the signed-in user's id.
		/// </summary>
		public static string GetSetting(string key)
		{
			lock (sLock)
			{
				object value;
				return Table("_settings").TryGetValue(key, out value) ? value as string : null;
			}
		}

		public static void SetSetting(string key, string value)
		{
			lock (sLock)
			{
				Table("_settings")[key] = value;
				Flush();
			}
		}

		public static string NewId()
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			char[] id = new char[10];
			for (int i = 0; i < id.Length; i++) id[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
			return new string(id);
		}

		private static string Hash(string password)
		{
			return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
		}

		private static bool Matches(Dictionary<string, object> record, string key, object value)
		{
			object stored;
			record.TryGetValue(key, out stored);
			object wanted = Encode(value);
			if (stored == null || wanted == null) return stored == null && wanted == null;
			if (stored is IConvertible && wanted is IConvertible && !(stored is string) && !(wanted is string))
				return Convert.ToDouble(stored, CultureInfo.InvariantCulture) == Convert.ToDouble(wanted, CultureInfo.InvariantCulture);
			return MiniJSON.Json.Serialize(stored) == MiniJSON.Json.Serialize(wanted);
		}

		private static object Encode(object value)
		{
			if (value is DateTime) return new Dictionary<string, object> { { "__type", "Date" }, { "iso", ((DateTime)value).ToString("o", CultureInfo.InvariantCulture) } };
			ParseFile file = value as ParseFile;
			if (file == null) return value;
			return new Dictionary<string, object> { { "__type", "File" }, { "name", file.Name }, { "url", file.Url == null ? null : file.Url.AbsoluteUri } };
		}

		private static object Decode(object value)
		{
			Dictionary<string, object> typed = value as Dictionary<string, object>;
			object type = null;
			if (typed == null || !typed.TryGetValue("__type", out type)) return value;
			if ((string)type == "Date") return DateTime.Parse((string)typed["iso"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			return new ParseFile((string)typed["name"], typed["url"] == null ? null : new Uri((string)typed["url"]));
		}
	}
}
