/*
 * Asks Android for external storage write permission and keeps prompting the player until it is
 * granted or the caller gives up. Awake makes sure a PermissionProvider sits on the same
 * GameObject. The EvaluateAndroidPermission coroutine then checks through that provider, waits
 * frame by frame on each asynchronous answer or dialog, and reports the outcome through its
 * callback. Awake must have run before the coroutine starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.Android;

public class AndroidPermissionChecker : MonoBehaviour
{

    private PermissionProvider mPermissionProvider;

    void Awake()
    {
        // Reuses a provider already on this GameObject and adds one only if none is there, so
        // mPermissionProvider is set once Awake ends.
        mPermissionProvider = GetComponent<PermissionProvider>();
        if (mPermissionProvider == null)
        {
            mPermissionProvider = gameObject.AddComponent<PermissionProvider>();
        }
    }

    /// <summary>
    /// With retryUntilAllPermissionsGrant false, the callback gets true or false after one check.
    /// With it true, the coroutine keeps looping and the callback fires only on a grant.
    /// </summary>
    public IEnumerator EvaluateAndroidPermission(bool retryUntilAllPermissionsGrant, Action<bool> callback)
    {
        bool allGrant = false;
        yield return null;

        bool waiting = true;
        int tryCount = 3;
        while (!allGrant)
        {
            // Reset on each pass because the previous dialog's handler left it false, and the wait
            // loop below would otherwise fall through at once.
            waiting = true;
            
            mPermissionProvider.VerifyStorage(
                (bool hasBeenGranted) =>
                {
                    allGrant = hasBeenGranted;
                    waiting = false;
                    Debug.Log("Storage permissions granted: " + hasBeenGranted);
                });
            
            while (waiting)
                yield return null;

            if (allGrant)
            {
                Debug.LogFormat("[Game] WRITE_EXTERNAL_STORAGE permission GRANTED...");
                callback(true);
                yield break;
            }

            Debug.LogFormat("[Game] WRITE_EXTERNAL_STORAGE permission is still not granted...");

            // tryCount starts at 3, so refusals one to three show an alert with only RE-TRY. From
            // the fourth refusal on, tryCount is 0 or less and the alert also offers SETTINGS.
            if (tryCount>0)
            {
                waiting = true;
                AndroidNativeFunctions.ShowAlert(
                    "Without Writing on External storage permission, Panthera Frontier is unable to save Game data and player's progress.",
                    "Permission required",
                    "RE-TRY",
                    string.Empty,
                    string.Empty,
                    (DialogInterface r) =>
                    {
                        waiting = false;
                    });
                while (waiting)
                    yield return null;
            }
            else
            {
                waiting = true;
                AndroidNativeFunctions.ShowAlert(
                    "Without Writing on External storage permission, Panthera Frontier is unable to save Game data and player's progress.",
                    "Permission required",
                    "RE-TRY",
                    string.Empty,
                    "SETTINGS",
                    (DialogInterface r) =>
                    {
                        // Neutral is the result treated as SETTINGS and opens the app detail
                        // screen. Either way the outer loop checks the permission again once the
                        // dialog closes.
                        if (r == DialogInterface.Neutral)
                        {
                            AndroidNativeFunctions.ShowApplicationDetail();
                        }

                        waiting = false;
                    });
                while (waiting)
                    yield return null;
            }

            if (retryUntilAllPermissionsGrant == false)
            {
                callback(false);
                yield break;
            }

            tryCount--;
        }
    }
}
