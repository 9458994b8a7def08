// Stand-in of UnityEngine.MonoBehaviour, ScriptableObject and TextAsset.
using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted;

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = Engine.FindMethod(GetType(), methodName);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 0 ? new object[0] : new object[] { value };
			return Coroutines.Start(this, (IEnumerator)method.Invoke(this, args), methodName);
		}
		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.mRoutine == routine); }
		public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.mMethodName == methodName); }
		/// <summary>
		/// Invoke and InvokeRepeating run as coroutines here, so this also cancels them, unlike
		/// Unity, where only CancelInvoke does.
		/// </summary>
		public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Coroutines.Start(this, Invoker(methodName, time, repeatRate), "Invoke:" + methodName); }
		public void CancelInvoke() { Coroutines.Stop(this, c => c.mMethodName != null && c.mMethodName.StartsWith("Invoke:")); }
		public void CancelInvoke(string methodName) { StopCoroutine("Invoke:" + methodName); }
		public bool IsInvoking(string methodName) { return Coroutines.Any(this, "Invoke:" + methodName); }
		IEnumerator Invoker(string methodName, float time, float repeatRate)
		{
			yield return new WaitForSeconds(time);
			do
			{
				Engine.Invoke(this, methodName, null);
				if (repeatRate >= 0) yield return new WaitForSeconds(repeatRate);
			}
			while (repeatRate >= 0);
		}

		public static void print(object message) { Debug.Log(message); }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.Call(so, "Awake");
			Engine.Call(so, "OnEnable");
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	public class TextAsset : Object
	{
		byte[] mBytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { mBytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { mBytes = bytes; }
		public byte[] bytes { get { return mBytes; } }
		public string text
		{
			get
			{
				int skip = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(mBytes, skip, mBytes.Length - skip);
			}
		}
	}
}
