// Stand-in of UnityEngine.Events (UnityAction, UnityEvent) and UnityEngine.Assertions (Assert throwing AssertionException, as Unity's does when asserts raise exceptions).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		/// <summary>
		/// Always 0 in this stub, since listeners set in the Inspector are not kept; Unity counts
		/// those persistent listeners.
		/// </summary>
		public int GetPersistentEventCount() { return 0; }
	}

	// Listeners run in the order they were added; the list is copied first, so a listener may add or remove others.
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] List<UnityAction> mCalls = new List<UnityAction>();

		public void AddListener(UnityAction call) { mCalls.Add(call); }
		public void RemoveListener(UnityAction call) { mCalls.Remove(call); }
		public void RemoveAllListeners() { mCalls.Clear(); }
		public void Invoke() { foreach (UnityAction call in mCalls.ToArray()) call(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] List<UnityAction<T0>> mCalls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { mCalls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { mCalls.Remove(call); }
		public void RemoveAllListeners() { mCalls.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in mCalls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage != null ? userMessage + "\n" + message : message) { }
	}

	public static class Assert
	{
		static void Fail(string message, string userMessage) { throw new AssertionException(message, userMessage); }

		public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
		public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
		public static void IsNull(object value, string message = null) { if (!IsNullValue(value)) Fail("Value was not Null", message); }
		public static void IsNotNull(object value, string message = null) { if (IsNullValue(value)) Fail("Value was Null", message); }
		public static void AreEqual<T>(T expected, T actual, string message = null)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
		}
		public static void AreNotEqual<T>(T expected, T actual, string message = null)
		{
			if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
		}

		// A destroyed engine object counts as null, as in Unity.
		static bool IsNullValue(object value) { return value == null || value is Object && !(Object)value; }
	}
}
