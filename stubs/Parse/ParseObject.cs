// Stands in for the Parse SDK's ParseObject and ParseQuery<T>, over the local ParseStore.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Parse
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ParseClassNameAttribute : Attribute
	{
		public ParseClassNameAttribute(string className) { ClassName = className; }

		public string ClassName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ParseFieldNameAttribute : Attribute
	{
		public ParseFieldNameAttribute(string fieldName) { FieldName = fieldName; }

		public string FieldName { get; private set; }
	}

	public class ParseObject
	{
		private static readonly Dictionary<string, Type> sSubclasses = new Dictionary<string, Type>
		{
			{ "_User", typeof(ParseUser) },
			{ "_Installation", typeof(ParseInstallation) }
		};

		internal Dictionary<string, object> mData = new Dictionary<string, object>();

		/// <summary>
		/// For subclasses: the class name comes from their [ParseClassName].
		/// </summary>
		protected ParseObject() { ClassName = ClassNameOf(GetType()); }

		public ParseObject(string className) { ClassName = className; }

		public string ClassName { get; private set; }

		public string ObjectId { get; set; }

		/// <summary>
		/// A key never set throws KeyNotFoundException, as in Parse.
		/// </summary>
		public virtual object this[string key]
		{
			get { lock (mData) return mData[key]; }
			set { lock (mData) mData[key] = value; }
		}

		public static void RegisterSubclass<T>() where T : ParseObject, new()
		{
			lock (sSubclasses) sSubclasses[ClassNameOf(typeof(T))] = typeof(T);
			ParseUser.ForgetCurrentUser();
		}

		public static ParseQuery<ParseObject> GetQuery(string className) { return new ParseQuery<ParseObject>(className); }

		public Task SaveAsync()
		{
			// The record is written on the calling thread before the task is returned, and a
			// failure comes back as an already-faulted task. The Parse SDK's save task completes
			// only after a server round trip.
			try
			{
				lock (mData) ObjectId = ParseStore.Save(ClassName, ObjectId, mData);
				return Task.CompletedTask;
			}
			catch (Exception e)
			{
				return Task.FromException(new ParseException(ParseException.ErrorCode.OtherCause, e.Message));
			}
		}

		/// <summary>
		/// The stored value of the field that the calling property maps to through
		/// [ParseFieldName], converted to T; default(T) when unset.
		/// </summary>
		protected T GetProperty<T>([CallerMemberName] string propertyName = null)
		{
			object value;
			lock (mData) mData.TryGetValue(FieldNameOf(propertyName), out value);
			if (value == null) return default(T);
			if (value is T) return (T)value;
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) ? (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture) : default(T);
		}

		protected void SetProperty<T>(T value, [CallerMemberName] string propertyName = null) { this[FieldNameOf(propertyName)] = value; }

		private string FieldNameOf(string propertyName)
		{
			for (Type type = GetType(); type != null; type = type.BaseType)
			{
				PropertyInfo property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				ParseFieldNameAttribute attribute = property == null ? null : property.GetCustomAttribute<ParseFieldNameAttribute>();
				if (attribute != null) return attribute.FieldName;
			}
			return propertyName;
		}

		internal static string ClassNameOf(Type type)
		{
			ParseClassNameAttribute attribute = type.GetCustomAttribute<ParseClassNameAttribute>();
			return attribute != null ? attribute.ClassName : type.Name;
		}

		/// <summary>
		/// A loaded record as an instance of the registered subclass, or of T when that is the
		/// narrower type.
		/// </summary>
		internal static T Create<T>(string className, string objectId, Dictionary<string, object> data) where T : ParseObject
		{
			Type type;
			lock (sSubclasses) sSubclasses.TryGetValue(className, out type);
			if (type == null || !typeof(T).IsAssignableFrom(type)) type = typeof(T) == typeof(ParseObject) ? null : typeof(T);
			T obj = type == null ? (T)new ParseObject(className) : (T)Activator.CreateInstance(type, true);
			obj.ClassName = className;
			obj.ObjectId = objectId;
			obj.mData = data;
			return obj;
		}
	}

	/// <summary>
	/// Queries of one class by equal fields. Results are fresh copies of the stored records.
	/// Tasks complete at once.
	/// </summary>
	public class ParseQuery<T> where T : ParseObject
	{
		private readonly string mClassName;
		private readonly List<KeyValuePair<string, object>> mConditions = new List<KeyValuePair<string, object>>();

		public ParseQuery() : this(ParseObject.ClassNameOf(typeof(T))) { }

		public ParseQuery(string className) { mClassName = className; }

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			ParseQuery<T> query = new ParseQuery<T>(mClassName);
			query.mConditions.AddRange(mConditions);
			query.mConditions.Add(new KeyValuePair<string, object>(key, value));
			return query;
		}

		public Task<T> FirstAsync()
		{
			T first = First();
			return first != null ? Task.FromResult(first) : Task.FromException<T>(new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query."));
		}

		public Task<T> FirstOrDefaultAsync() { return Task.FromResult(First()); }

		public Task<int> CountAsync() { return Task.FromResult(ParseStore.Find(mClassName, mConditions).Count); }

		private T First()
		{
			foreach (KeyValuePair<string, Dictionary<string, object>> record in ParseStore.Find(mClassName, mConditions))
			{
				return ParseObject.Create<T>(mClassName, record.Key, record.Value);
			}
			return null;
		}
	}
}
