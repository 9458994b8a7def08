/*
 * Posts a purge request to the server's admin endpoint, waits for the XCore request to finish,
 * then passes the callback either a failed result built from the request error or a result parsed
 * from the response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XSystem;

public class XAdmin : MonoBehaviour {
	public static IEnumerator PurgeDatabase (Action<IWSResult> callback) {
		
		WWWForm form = new WWWForm ();
		form.AddField ("purge", 1);	// to make it a post

		WWW www = null;
		yield return XCore.S (
			XCore.POST ("admin/purgedb", form, null, (WWW www_) => {
			www = www_;
		}));

		if (!String.IsNullOrEmpty (www.error)) {
			callback (Utility.SimpleWWWError (www));
			yield break;
		}
		
		BaseWSResult result = new BaseWSResult();
		// An empty response body makes this parse throw ArgumentException instead of returning a
		// failed result.
		result.ParseFromJsonString(www.text);
		
		callback(result);
	}
}
