/*
 * Keeps one activity window instance; a later instance destroys itself in Awake. Show saves the
 * input mask, enables only input mask value 4 and starts the native indicator, and Hide reverses
 * this, restoring the saved mask.
 */
using UnityEngine;

using BellaRo.Utilities;

public class ActivityIndicatorUI : MonoBehaviour
{

	public static ActivityIndicatorUI Current;
	public GameObject ProcessWindow;
	
	private byte savedInputMask;
	
	void Awake()
	{
		if(Current != null) 
		{
			Destroy(gameObject);
			return;
		}

		Current = this;
	}
	
	void Start ()
	{
		ProcessWindow.SetActive(false);
	}
	
	public void Show()
	{
		// The active check keeps a second Show from overwriting the saved mask.
		if(!ProcessWindow.activeInHierarchy)
		{
			savedInputMask = InputWrapper.InputMask;
			InputWrapper.SetEnableOnly(4);
			ProcessWindow.SetActive(true);
			Utility.ShowActivityIndicatorIfAvailable();
		}
	}
	
	public void Hide()
	{
		if(ProcessWindow.activeInHierarchy)
		{
			ProcessWindow.SetActive(false);
			Utility.StopActivityIndicator();

			InputWrapper.SetDisable(4);
			InputWrapper.SetEnableOnly(savedInputMask);
		}
	}
}
