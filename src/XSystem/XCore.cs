/*
 * Sends API requests as coroutines against the configured host. Each request adds the current
 * session token and, if one is set, the API key as headers. It then waits for the request, logs
 * the response text and hands the finished request to the callback. S starts a routine on the
 * dispatcher.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace XSystem 
{
	public class XCore  
	{
		public static IEnumerator POST(string apiPath, WWWForm postData, Dictionary<string, string> headers, System.Action<WWW> callback)
		{
			return POST(apiPath, postData.data, headers, callback);
		}

		public static IEnumerator POST(string apiPath, byte[] postData, Dictionary<string, string> headers, System.Action<WWW> callback)
		{
			// Leading slashes are stripped, so "//users" becomes "host/users". GET does no such
			// trimming.
			while (apiPath.StartsWith("/"))
				apiPath = apiPath.Remove(0, 1);

			string url = string.Format("{0}/{1}", XConfiguration.APIHost(), apiPath);

			// A dictionary passed in by the caller is changed in place by the header writes below.
			if (null == headers)
				headers = new Dictionary<string, string>();

			var sessionToken = XSession.Current() != null ? XSession.Current().Token() : string.Empty;
			if (null == sessionToken)
				sessionToken = string.Empty;

			// POST always overwrites any sessionToken the caller set, and a missing session sends
			// an empty value.
			headers["sessionToken"] = sessionToken;

			if (!string.IsNullOrEmpty(XConfiguration.APIKey()))
				headers["apiKey"] = XConfiguration.APIKey();

			var www = new WWW(url, postData, headers);
			yield return www;

			Debug.LogFormat("[XCore] WWW POST url:{0} response: {1}", url, www.text);

			if (null != callback)
				callback(www);
		}

		public static IEnumerator GET(string apiPath, Dictionary<string, string> headers, System.Action<WWW> callback)
		{
			string url = string.Format("{0}/{1}", XConfiguration.APIHost(), apiPath);

			if (null == headers)
				headers = new Dictionary<string, string>();

			// Unlike POST, a sessionToken the caller supplied is kept.
			if (!headers.ContainsKey("sessionToken"))
				headers["sessionToken"] = (XSession.Current() != null ? XSession.Current().Token() : null) ?? string.Empty;

			if (!string.IsNullOrEmpty(XConfiguration.APIKey()))
				headers["apiKey"] = XConfiguration.APIKey();

			// A null body makes WWW issue a GET.
			var www = new WWW(url, (byte[])null, headers);
			yield return www;

			Debug.LogFormat("[XCore] WWW GET url: {0} response: {1}", url, www.text);

			if (null != callback)
				callback(www);
		}

		public static Coroutine S(IEnumerator routine)
		{
			return XUnityDispatcher.CurrentDispatcher().StartCoroutine(routine);
		}
	}
}
