/*
 * Plays every assigned NGUI tweener forward from its start, or backward from where it stands, and
 * can auto-play forward on enable.
 */
using UnityEngine;

public class DialogSceneTweenController : MonoBehaviour {
	
	public UITweener[] Tweeners;
	
	public bool AutoPlayWhenObjectEnabled = true;
	public void PlayAllTweenForward()
	{
		for(int i = 0 ; i < Tweeners.Length ; ++i)
		{
			// Resetting first makes each forward play begin at frame zero.
			Tweeners[i].ResetToBeginning();
			Tweeners[i].PlayForward();
		}
	}
	
	public void PlayAllTweenReverse()
	{
		for(int i = 0 ; i < Tweeners.Length ; ++i)
		{
			Tweeners[i].PlayReverse();
		}
	}
	 
	void OnEnable()
	{
		if(AutoPlayWhenObjectEnabled == true)
		{
			PlayAllTweenForward();
		}
	}
	
}
