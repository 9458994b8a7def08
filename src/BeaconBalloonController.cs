/*
 * Moves a balloon onto a beacon's position and shows it, and Detach hides it again by deactivating
 * it.
 */
using UnityEngine;

public class BeaconBalloonController : MonoBehaviour
{   
	private BeaconController mAttachBeaconController;
	public int PlanetType;
	public bool IsMainQuest;

	public void AttachTo(BeaconController beaconController){
		transform.position = beaconController.transform.position;
		gameObject.SetActive (true);
	}


	public void Detach(){
		gameObject.SetActive (false);
	}
}
