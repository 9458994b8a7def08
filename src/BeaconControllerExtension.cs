/*
 * Keeps the BeaconController on the same GameObject in step with the BeaconType picked in the
 * Inspector. Each frame, Update compares BeaconType with the last applied value, and on a change
 * it writes a fixed index into the controller's beacon. OnDrawGizmos draws a small wire sphere
 * coloured by type, plus a pulsing blue sphere when IsSaveAsStaticBeacon is set.
 */
using UnityEngine;

public class BeaconControllerExtension : MonoBehaviour
{
	public enum BeaconTypeEnum
	{
		Blank,
		Hangar,
		Shop,
		StarGate,
		Arena
	}
	
	public BeaconTypeEnum BeaconType;	
	/// <summary>
	/// Starts outside the enum's range so the first Update always sees a change and applies an
	/// index.
	/// </summary>
	BeaconTypeEnum mBeaconType = (BeaconTypeEnum)(-1);
	BeaconController mBeaconController;
	
	public bool IsSaveAsStaticBeacon;
	public string StaticBeaconName;
	
	void Awake()
	{
		mBeaconController = GetComponent<BeaconController>();
	}
	
	
	void Update ()
	{
		if (mBeaconType != BeaconType)
		{
			mBeaconType = BeaconType; 
			
			// The new type is recorded even when no controller was found, so the index is not
			// applied again until BeaconType changes.
			if (mBeaconController != null)
			{
				if (mBeaconType == BeaconTypeEnum.Blank)
				{
					mBeaconController.Beacon.index = 250;
				}
				else if (mBeaconType == BeaconTypeEnum.Hangar)
				{
					mBeaconController.Beacon.index = 252;
				}
				else if (mBeaconType == BeaconTypeEnum.Shop)
				{
					mBeaconController.Beacon.index = 251;
				}
				else if (mBeaconType == BeaconTypeEnum.StarGate)
				{
					mBeaconController.Beacon.index = 253;
				}
				else if (mBeaconType == BeaconTypeEnum.Arena)
				{
					mBeaconController.Beacon.index = 254;
				}
			}
		}
	}
	
	void OnDrawGizmos()
	{
		if (BeaconType == BeaconTypeEnum.Hangar)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position, 0.15f);
		}
		else if (BeaconType == BeaconTypeEnum.Shop)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, 0.15f);		
		}
		else if (BeaconType == BeaconTypeEnum.StarGate)
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(transform.position, 0.15f);		
		}
		
		if (IsSaveAsStaticBeacon)
		{
			Color colorB = Color.blue;
			colorB.a = Mathf.PingPong (Time.time, 1f);
			Gizmos.color = colorB;
			Gizmos.DrawWireSphere(transform.position, 0.15f);	
		}
	}
	
}
