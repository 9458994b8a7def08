/*
 * Drives the 3D gacha machine for one pool type. SetMachineType picks a material set for each
 * part, and BeginOperate runs a timed sequence of animations, sounds and particle effects.
 * StopOperate cancels that sequence midway and returns the particles and animation to rest.
 */
using System.Collections;

using UnityEngine;

public class GajapongMachineController : MonoBehaviour
{
	public enum MachineType
	{
		Weapon,
		Module,
		Crew
	}

	public Material[] HeadMateiralSet;
	public Material[] LeftArmMateiralSet;
	public Material[] RightArmMateiralSet;
	public Material[] BaseMateiralSet;
	public Material[] LogoMaterialSet;

	public GameObject Head;
	public GameObject LeftArm;
	public GameObject RightArm;
	public GameObject Base;
	public GameObject Logo;
	public GameObject LeftLightningParticle;
	public GameObject RightLightningParticle;
	public GameObject ElectricityBallParticle;
	public GameObject ElectricGroundParticle;
	public GameObject MidLightningParticle;

	private MachineType mMachineType;
	private Animation mCachedAnimation;

	SFXPlayer mSFXPlayer;
	
	[SerializeField]
	private SFX SwingArmsSFX;

	[SerializeField]
	private SFX OperatingSFX;

	#region Prepare Sequence
	void Awake()
	{
		mSFXPlayer = GetComponent<SFXPlayer>();
		
		mCachedAnimation = gameObject.GetComponent<Animation>();

		// ClampForever lets normalizedTime reach and stay at 1, which the wait loop in the
		// sequence depends on.
		mCachedAnimation["Operate"].wrapMode = WrapMode.ClampForever;
		mCachedAnimation["Operating"].wrapMode = WrapMode.PingPong;
	}
	#endregion
	public void Reload()
	{
		// The index order (Crew 0, Weapon 1, Module 2) differs from the enum order. Each material
		// array must be laid out by this index.
		int materialSelector = 0;

		if (mMachineType == MachineType.Crew)
		{
			materialSelector = 0;
		}
		else if (mMachineType == MachineType.Weapon)
		{
			materialSelector = 1;
		}
		else if (mMachineType == MachineType.Module)
		{
			materialSelector = 2;
		}

		Head.GetComponent<Renderer>().material = HeadMateiralSet[materialSelector];
		LeftArm.GetComponent<Renderer>().material = LeftArmMateiralSet[materialSelector];
		RightArm.GetComponent<Renderer>().material = RightArmMateiralSet[materialSelector];
		Base.GetComponent<Renderer>().material = BaseMateiralSet[materialSelector];
		Logo.GetComponent<Renderer>().material = LogoMaterialSet[materialSelector];
	}

	public void SetMachineType(MachineType t)
	{
		mMachineType = t;

		Reload();
	}

	#region Operate
	public void BeginOperate()
	{
		StartCoroutine(__BeginOperate__());
	}

	public void StopOperate()
	{
		// Stopping the coroutines first keeps a running sequence from turning particles back on
		// after they are hidden below.
		StopAllCoroutines();

		LeftLightningParticle.gameObject.SetActive(false);
		RightLightningParticle.gameObject.SetActive(false);
		MidLightningParticle.gameObject.SetActive(false);
		ElectricityBallParticle.gameObject.SetActive(false);
		ElectricGroundParticle.gameObject.SetActive(false);

		mCachedAnimation.Stop();
	}

	IEnumerator __BeginOperate__()
	{
		// The sequence waits one frame before starting the Operate crossfade.
		yield return null;

		mCachedAnimation.CrossFade("Operate");

		// Sounds play only while an AudioController instance exists; the visuals run either way.
		if (AudioController.Instance != null)
		{
			mSFXPlayer.Play(SwingArmsSFX);
		}

        // Waits until the Operate clip has played through once before switching to the ping-pong
        // Operating loop.
        while (mCachedAnimation["Operate"].normalizedTime < 1)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.1f);
		
		mCachedAnimation.CrossFade("Operating");

		if (AudioController.Instance != null)
		{
			mSFXPlayer.Play(OperatingSFX);
		}

		yield return new WaitForSeconds(0.1f);

		// Particles turn on in stages: lightning 0.1s after Operating starts, then the ball and
		// ground effects 0.2s later.
		LeftLightningParticle.gameObject.SetActive(true);
		RightLightningParticle.gameObject.SetActive(true);
		MidLightningParticle.gameObject.SetActive(true);

		yield return new WaitForSeconds(0.2f);

		ElectricityBallParticle.gameObject.SetActive(true);
		ElectricGroundParticle.gameObject.SetActive(true);

		yield return new WaitForSeconds(0.5f);
	}
	#endregion
}
