using UnityEngine;

namespace XSystem {
	public class XConfiguration {
		/// <summary>
		/// Call this method to initialize the code before any/all modules (this should not be always needed, as we can expect lazy evaluation always).
		/// </summary>
		public static void Initialize() {
			if (mWasInitialized) return;
			
			mWasInitialized = true;
			
		}
		/// <summary>
		/// Only the first call of either overload takes effect; after the parameterless one, host
		/// and key keep their defaults.
		/// </summary>
		public static void Initialize(XSystemInitializer initializer) {
			if (mWasInitialized) return;
			
			mWasInitialized = true;
			
			mAPIHost = initializer.APIHost;
			mAPIKey = initializer.APIKey;
			
			Debug.LogFormat ("[XConfiguration] APIHost:{0}", mAPIHost);
		}
		
		/// <summary>
		/// These return the defaults below until Initialize(initializer) has run first.
		/// </summary>
		public static string APIHost () { return mAPIHost; }
		public static string APIKey () { return mAPIKey; }


		
		//
		// private variables
		//
		private static string mAPIHost = string.Empty;
		private static string mAPIKey = string.Empty;

		private static bool mWasInitialized = false;
	}
}
