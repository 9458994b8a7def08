/*
 * Staggers a jet's child particle systems on and off. Unleash and Shutdown flip a shared on/off
 * flag and start coroutines that step through the particle systems collected in Awake, half a
 * second apart. Shutting down ends by deactivating the whole GameObject.
 */
using UnityEngine;
using System.Collections;

public class JetParticleController : MonoBehaviour
{
    private ParticleSystem[] particles;
    /// <summary>
    /// Awake sets this to true, so Unleash only acts after a Shutdown has cleared it.
    /// </summary>
    private bool mIsTurningOn = false;

    [SerializeField]
    private SFX engineRunning;

    private SFXPlayer sfxPlayer;
    private SFXPlayer SfxPlayer {
        get {
            if (sfxPlayer == null) {
                sfxPlayer = GetComponent<SFXPlayer>();
            }
            return sfxPlayer;
        }
    }

    void Awake()
    {
        particles = GetComponentsInChildren<ParticleSystem>();
        mIsTurningOn = true;
    }

    public void Unleash()
    {
        if (mIsTurningOn)
        {
            return;
        }

        mIsTurningOn = true;
        // Stops a pending TurnOffAllParticles, which would otherwise deactivate the object partway
        // through turning on.
        StopAllCoroutines();
        StartCoroutine(TurnOnAllParticles());
    }

    public void Shutdown()
    {
        if (!mIsTurningOn)
        {
            return;
        }

        mIsTurningOn = false;
        StartCoroutine(TurnOffAllParticles());
    }

    private IEnumerator TurnOnAllParticles()
    {
        // Before turning on, reset all engine particles
        for (int i = 0; i < particles.Length; i++)
        {
            // Every system is stopped before any restarts, so each one begins a fresh cycle.
            particles[i].Stop();
        }

        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].loop = true;
            particles[i].Play();
            // With four systems, the last one starts 1.5 seconds after the first.
            yield return new WaitForSeconds(0.5f);
        }
		yield return null;
    }

    private IEnumerator TurnOffAllParticles()
    {
        for (int i = 0; i < particles.Length; i++)
        {
            // Turning off looping lets each running cycle finish, so particles fade out rather
            // than vanish.
            particles[i].loop = false;
            yield return new WaitForSeconds(0.5f);
        }

        // Deactivating the object also ends any coroutine still running on it.
        this.gameObject.SetActive(false);
		yield return null;
    }
}
