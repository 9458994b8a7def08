using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Cross-fades between two cameras: the old camera's picture is read at the end of the first
/// frame, then the new camera takes over while that picture fades out over the given time. The
/// picture itself is not kept, since nothing here draws; the routine keeps the fade's timing. It
/// makes its own object the first time it is used.
/// </summary>
public class CameraTransition : MonoBehaviour
{
	private static CameraTransition mUse;

	public static CameraTransition use
	{
		get
		{
			if (mUse == null)
			{
				GameObject transitionObject = new GameObject("CameraTransition");
				DontDestroyOnLoad(transitionObject);
				mUse = transitionObject.AddComponent<CameraTransition>();
			}
			return mUse;
		}
	}

	/// <summary>
	/// Set once the old camera's picture has been read, so the new camera may change what it
	/// shows.
	/// </summary>
	public bool IsCrossFadeFinishReadScreenPixel { get; private set; }

	public IEnumerator CrossFade(Camera fromCamera, Camera toCamera, float time, Action onFinished = null)
	{
		IsCrossFadeFinishReadScreenPixel = false;
		yield return new WaitForEndOfFrame();
		IsCrossFadeFinishReadScreenPixel = true;
		fromCamera.enabled = false;
		toCamera.enabled = true;
		yield return new WaitForSeconds(time);
		if (onFinished != null)
		{
			onFinished();
		}
	}
}
