/*
 * Sends a redeem code as the "code" field of a form POST to the "redeem" endpoint and hands the
 * outcome to the caller's callback once the request finishes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using XSystem;
using XSystem.SimpleJSON;



namespace GarreVik.XAppServer
{
    public class RedeemAPI
    {
        public static IEnumerator RedeemGem(string redeemCode, Action<IWSResult> callback)
        {
            var form = new WWWForm();
            form.AddField("code", redeemCode);

            WWW www = null;

            yield return XCore.S(XCore.POST("redeem", form, null, (WWW www_) =>
            {
                www = www_;
            }));

            // A transport error is passed on as a simple error result and skips parsing; otherwise
            // the response body is parsed into a RedeemResult.
            if(!string.IsNullOrEmpty(www.error))
            {
                if (callback != null)
                {
                    callback(Utility.SimpleWWWError(www));
                }
                yield break;
            } 

            var result = new RedeemResult();
            result.ParseFromJsonString(www.text);
            if (callback != null)
            {
                callback(result);
            }
        }
    }
}
