/*
 * Starts a coroutine that, every frame, sets the sprite's alpha from Time.time, ping-ponging
 * between 0.2 and 1 over a four-second round trip.
 */
using UnityEngine;
using System.Collections;
 
public class GlowingAnimator : MonoBehaviour {
     
    const float minimumAlpha=0.2f;
    const float cycleTime = 4f;
    const int updatesPerCycle = 20;
     
    SpriteRenderer renderer;
     
    float countingTime;
 
    // Use this for initialization
    void Start () {
        renderer = GetComponent<SpriteRenderer>();
        StartCoroutine(GlowRoutine());
    }
     
    IEnumerator GlowRoutine()
    {
        countingTime += Random.Range(0f,cycleTime);
        while(true)
        {
            countingTime += Time.time;

            float percent = Mathf.PingPong(Time.time/2, 1.0f);
            // Maps percent 0..1 to alpha 0.2..1; for example, percent 0.5 gives 0.6.
            float alpha=(1f-minimumAlpha)*percent+minimumAlpha;
            Color c=renderer.color;
            c.a=alpha;
            renderer.color=c;
 
            yield return new WaitForSeconds(0f);
        }
    }
}
