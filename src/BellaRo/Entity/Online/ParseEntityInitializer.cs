/*
 * Registers the Parse subclasses on Awake and tells an Android Java helper whether the app is
 * quitting: false on Start, true on application quit.
 */
using Parse;
using UnityEngine;

namespace BellaRo.Entity.Online
{
	public class ParseEntityInitializer : MonoBehaviour
	{
		private void Awake()
		{
			ParseObject.RegisterSubclass<RemoteUser>();
			ParseObject.RegisterSubclass<RemoteTeam>();
			ParseObject.RegisterSubclass<RemoteUserSaveData>();
			ParseObject.RegisterSubclass<ParseInstallation>();
		}

		public void OnApplicationQuit()
		{
			AndroidJavaClass jc = new AndroidJavaClass("com.parse.ParsePushUnityHelper");
			jc.CallStatic("setApplicationQuit", true);
		}

		private void Start()
		{
			AndroidJavaClass jc = new AndroidJavaClass("com.parse.ParsePushUnityHelper");
			jc.CallStatic("setApplicationQuit", false);
		}
	}
}
