/*
 * Beacon view that keeps a base scale so that ScaleBy always scales from it instead of
 * compounding. Awake captures the scene scale, and SetOriginalScale can replace it with a 2D size
 * at z 1.
 */
using BellaRo;
using UnityEngine;

public class BeaconController : MonoBehaviour, ResourcePoolElement
{
	internal int PoolId;

    public int BeaconType;

    public Beacon Beacon;
 
	private Vector3 originalScale;
	public int ResourceIndex {
		get;
		set;
	}

	private void Awake(){
		originalScale = transform.localScale;
	}

	public void SetOriginalScale(Vector2 scale){
		originalScale.x = scale.x; 
		originalScale.y = scale.y;
		originalScale.z = 1;
	}

	public void ResetToOriginalScale(){
		transform.localRotation = Quaternion.identity; 
		transform.localScale = originalScale;
	}

	public void ScaleBy(float scaleFactor){
		ResetToOriginalScale();
		transform.localScale *= scaleFactor;
	}
}
