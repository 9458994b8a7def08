// Stand-in of Unity's Java bridge (AndroidJavaObject, AndroidJavaClass): there is no Java runtime, so calls do nothing and return defaults (an inert object where a Java object is asked for).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string mClassName;

		public AndroidJavaObject(string className, params object[] args) { mClassName = className; }

		static T Default<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default(T); }

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return Default<T>(); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return Default<T>(); }
		public T Get<T>(string fieldName) { return Default<T>(); }
		public void Set<T>(string fieldName, T val) { }
		public T GetStatic<T>(string fieldName) { return Default<T>(); }
		public void SetStatic<T>(string fieldName, T val) { }
		public void Dispose() { }
		public override string ToString() { return mClassName; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
