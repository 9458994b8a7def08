using UnityEngine;

namespace XSystem
{
	/// <summary>
	/// Runs coroutines for code that is not a MonoBehaviour. It makes its own object the first time
	/// it is asked for, and the object survives scene loads.
	/// </summary>
	public class XUnityDispatcher : MonoBehaviour
	{
		private static XUnityDispatcher mDispatcher;

		public static XUnityDispatcher CurrentDispatcher()
		{
			if (mDispatcher == null)
			{
				GameObject dispatcherObject = new GameObject("XUnityDispatcher");
				DontDestroyOnLoad(dispatcherObject);
				mDispatcher = dispatcherObject.AddComponent<XUnityDispatcher>();
			}
			return mDispatcher;
		}
	}
}
