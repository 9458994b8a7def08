/*
 * Starts a coroutine that, every frame, computes a ping-pong value from Time.time and maps it into
 * the range 0.6 to 1.
 */
using UnityEngine;
using System.Collections;

public class NebulaGlowingAnimator : MonoBehaviour {
	
	const float minimumAlpha=0.6f;
	const float cycleTime = 4f;
	const int updatesPerCycle = 20;
	
	// Use this for initialization
	void Start () {
		StartCoroutine(NebulaGlowRoutine());
	}
	
	IEnumerator NebulaGlowRoutine()
	{
		while(true)
		{
			float percent = Mathf.PingPong(Time.time/2, 1.0f);
			float alpha=(1-minimumAlpha)*percent+minimumAlpha;
			
			yield return new WaitForSeconds(0f);
		}
	}
}
