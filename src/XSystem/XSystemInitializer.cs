using UnityEngine;


namespace XSystem 
{
	public class XSystemInitializer : MonoBehaviour 
	{
		public bool useLocalhost = false;
		public string APIHost = string.Empty;
		public string APIKey = string.Empty;

		void Awake () 
		{
			// No scene data sets the inspector's host here: it comes from the XAPP_SERVER_HOST setting.
			if (string.IsNullOrEmpty(this.APIHost))
				this.APIHost = System.Environment.GetEnvironmentVariable("XAPP_SERVER_HOST") ?? string.Empty;

			// useLocalhost replaces any APIHost set in the inspector.
			if (this.useLocalhost)
				this.APIHost = "http://localhost:9004/api/v1";

			XConfiguration.Initialize(this);

			// The settings have been handed to XConfiguration, so the object is no longer needed.
			Destroy(gameObject);
		}
	}
}
