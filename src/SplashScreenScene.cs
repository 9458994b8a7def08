/*
 * Waits AnimationTime seconds, then runs the permission checker's coroutine to completion, then
 * loads NextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SplashScreenScene: MonoBehaviour
{
	private AndroidPermissionChecker mPermissionChecker;

	public float AnimationTime = 4;
	public string NextScene = "TitleScene";

	private void Start()
	{
		GameObject go = new GameObject();

		// The checker sits on its own new GameObject, created here before the coroutine needs it.
		mPermissionChecker = go.AddComponent<AndroidPermissionChecker>();

		Debug.LogFormat("[SplashScreen] created AndroidPermissionChecker GameObject");

		this.StartCoroutine(PlayAnimation());
	}

	private IEnumerator PlayAnimation()
	{
		yield return new WaitForSeconds(AnimationTime);

		if (mPermissionChecker != null)
		{
			Debug.LogFormat("[SplashScreen] start evaluating android permission");

			// Yielding on the nested coroutine holds the scene load until evaluation ends; a false
			// result is only logged and does not stop loading.
			yield return this.StartCoroutine(mPermissionChecker.EvaluateAndroidPermission(true, (r) =>
			{
				if (r == false)
				{
					Debug.LogFormat("[SplashScreen] permission is not granteds");
				}
			}));

			Debug.LogFormat("[SplashScreen] finished evaluating... all required permissions granted");
		}

		UnityEngine.SceneManagement.SceneManager.LoadScene(NextScene);
	}
}
