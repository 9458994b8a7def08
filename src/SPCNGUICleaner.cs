/*
 * On destroy, walks every object listed in CleanUpObjects and fetches its UISprite component.
 */
using UnityEngine;

public class SPCNGUICleaner : MonoBehaviour
{
	public GameObject[] CleanUpObjects;

	void OnDestroy()
	{
		for (int i = 0; i < CleanUpObjects.Length; ++i)
		{
			GameObject go = CleanUpObjects[i];
			UISprite sprite = go.GetComponent<UISprite>();
        }
	}
}
