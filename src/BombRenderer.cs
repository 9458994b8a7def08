/*
 * Plays the bomb body's operate animation at twice normal speed when a bomb attaches to its
 * target.
 */
using UnityEngine;

public class BombRenderer : MonoBehaviour
{
	public GameObject Body;
	
	private float mCountdownTime;

	public void ActivateBomb(float countdownTime)
	{
		AnimationState animState = Body.GetComponent<Animation>()["Bomb1_Operate"];
		animState.speed = 2f;
		
		Body.GetComponent<Animation>().Play(animState.name);
	}
}
