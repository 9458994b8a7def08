/*
 * Shows a beam weapon's charge and fire effects using two beam parts and a charge particle. Awake
 * hides all three and caches each part's particle start speed. DoCharge mirrors the charge effect
 * for direction code 1 or 0, and SetPart2 flips the beams' start speeds to match and moves Part2.
 * Fire then reveals the parts in sequence.
 */
using System.Collections;
using UnityEngine;

public class BeamRenderer : MonoBehaviour
{
	public GameObject Part1;
	public GameObject Part2;
	public GameObject ChargeParticle;
	public GameObject ParticleToRotate;
	private ParticleSystem mPart1Particle;
	private ParticleSystem mPart2Particle;
	private float mPart1StartVelo;
	private float mPart2StartVelo;

	private void Awake()
	{
		if (Part1 != null)
		{
			Part1.SetActive(false);
			mPart1Particle = Part1.GetComponent<ParticleSystem>();
			mPart1StartVelo = mPart1Particle.startSpeed;
		}
		if (Part2 != null)
		{
			Part2.SetActive(false);
			mPart2Particle = Part2.GetComponent<ParticleSystem>();
			mPart2StartVelo = mPart2Particle.startSpeed;
		}
		if (ChargeParticle != null)
		{
			ChargeParticle.SetActive(false);
		}
	}

	public void SetPart2(Vector3 beginPosition, byte direction)
	{
		// Direction 1 restores the cached speeds and 0 negates them, so repeated calls never
		// compound. Any other code leaves the speeds unchanged.
		if (direction == 1)
		{
			mPart1Particle.startSpeed = mPart1StartVelo;
			mPart2Particle.startSpeed = mPart2StartVelo;
		}
		else if (direction == 0)
		{
			mPart1Particle.startSpeed = -mPart1StartVelo;
			mPart2Particle.startSpeed = -mPart2StartVelo;
		}
		Part2.transform.position = beginPosition;
	}

	public void DoCharge(byte direction)
	{
		Part1.SetActive(false);
		Part2.SetActive(false);
		if (direction == 1)
		{
			ChargeParticle.transform.localRotation = Quaternion.Euler(0f, 270f, 0f);
			ChargeParticle.transform.localPosition = new Vector3(0.75f, 0f, 0.5f);
			ParticleToRotate.GetComponent<ParticleSystem>().startRotation = 0f;
		}
		else if (direction == 0)
		{
			ChargeParticle.transform.localRotation = Quaternion.Euler(180f, 270f, 0f);
			ChargeParticle.transform.localPosition = new Vector3(-0.75f, 0f, 0.5f);
			ParticleToRotate.GetComponent<ParticleSystem>().startRotation = 3.1415927f;
		}
		ChargeParticle.SetActive(true);
	}

	public void Fire()
	{
		StartCoroutine(_Fire());
	}

	/// <summary>
	/// Part1 appears at once. Part2 appears 0.2 seconds later as the charge particle stops
	/// emitting, and after another 0.2 seconds the charge object is destroyed.
	/// </summary>
	private IEnumerator _Fire()
	{
		Part1.SetActive(true);
		yield return new WaitForSeconds(0.2f);
		Part2.SetActive(true);
		ChargeParticle.GetComponent<ParticleSystem>().Stop();
		yield return new WaitForSeconds(0.2f);
		ChargeParticle.SetActive(false);
		Destroy(ChargeParticle);
		yield return null;
	}
}
