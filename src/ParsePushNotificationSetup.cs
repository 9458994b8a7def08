/*
 * Sets up Parse push notifications on Android. Awake forwards each received push payload, with the
 * current Unity activity, to a Java helper class. Start runs once per install: it polls every
 * second for the Parse installation, and once a device token is present it stores the device's
 * Android ID on the installation, saves it and sets the "InstallationSaved" flag. While the token
 * is missing it saves the installation anyway and gives up after more than ten such tries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Parse;
using System;
using System.Threading.Tasks;
using BellaRo.Utilities;

public class ParsePushNotificationSetup : MonoBehaviour
{
    private void Awake()
    {
        ParsePush.ParsePushNotificationReceived += (object sender, ParsePushNotificationEventArgs args) => {
            AndroidJavaClass parsePlugin = new AndroidJavaClass("com.parse.ParsePushUnityHelper");
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            parsePlugin.CallStatic("handleParsePushNotificationReceived", currentActivity, args.StringPayload);
        };
    }

    // Use this for initialization
    IEnumerator Start()
    {
        // The flag is set only after a successful save with a device token, so later launches skip
        // the whole registration.
        if (PlayerPrefs.HasKey("InstallationSaved"))
        {
            yield break;
        }

        // Counts only rounds where the installation exists but has no token; rounds with no
        // installation at all are not counted, so polling continues.
        int deviceEmptyCount = 0;
        while (true)
        {
            if (ParseInstallation.CurrentInstallation != null)
            {
                if (!string.IsNullOrEmpty(ParseInstallation.CurrentInstallation.DeviceToken))
                {
                    AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject cr = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                    AndroidJavaObject secure = new AndroidJavaObject("android.provider.Settings$Secure");
                    string android_id = secure.CallStatic<string>("getString", cr, "android_id");
                    Debug.LogFormat ("[ParsePushNotificationSetup] get android id: {0}", android_id);

                    ParseInstallation.CurrentInstallation["androidId"] = android_id;
                    Debug.LogFormat ("[ParsePushNotificationSetup] detect CurrentInstallation... deviceToken: {0}", ParseInstallation.CurrentInstallation.DeviceToken);
                    // Awaited, so the flag below is set only if this save succeeds.
                    Task saveTask = ParseInstallation.CurrentInstallation.SaveAsync();
                    while (!saveTask.IsCompleted)
                    {
                        yield return null;
                    }

                    // A failed or canceled save stops without setting the flag, so registration is
                    // tried again on the next launch.
                    if (saveTask.IsFaulted || saveTask.IsCanceled)
                    {
                        Debug.LogWarningFormat("[ParsePushNotificationSetup] save with device token did not complete: {0}", saveTask.Status);
                        yield break;
                    }
                    Debug.LogFormat ("[ParsePushNotificationSetup] saved installation");

                    PlayerPrefs.SetInt("InstallationSaved", 1);
                    yield break;
                }
                else
                {
                    Debug.LogFormat ("[ParsePushNotificationSetup] cannot detect device token");
                    Debug.LogFormat ("[ParsePushNotificationSetup] saved ParseInstallation once...");
                    Task t = ParseInstallation.CurrentInstallation.SaveAsync();
                    while (!t.IsCompleted)
                    {
                        yield return null;
                    }

                    // A failed save is only logged; the attempt still counts toward the limit
                    // below.
                    if (t.IsFaulted)
                    {
                        Debug.LogWarningFormat("[ParsePushNotificationSetup] save failed due to error: {0}", t.Exception.ExtractParseExceptionMessage());
                    }

                    deviceEmptyCount++;
                    Debug.LogFormat ("[ParsePushNotificationSetup] deviceEmptyCount: {0}", deviceEmptyCount);
                    // The check follows the increment, so the loop stops after the eleventh round
                    // without a token.
                    if (deviceEmptyCount > 10)
                    {
                        Debug.LogFormat ("[ParsePushNotificationSetup] deviceEmptyCount: {0} exceed limitation: 10... stop!!!", deviceEmptyCount);
                        yield break;
                    }
                }
            }
            else
            {
                Debug.LogFormat ("[ParsePushNotificationSetup] cannot detect CurrentInstallation");
            }
            // Waits a second between rounds, so with no token the limit is reached after roughly
            // eleven seconds plus save time.
            yield return new WaitForSeconds(1f);
        }
    }
}
