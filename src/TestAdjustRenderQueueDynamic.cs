/*
 * Gives this object's renderer its own copy of its shared material, with renderQueue set from the
 * Inspector value (default 3000). The copy is destroyed along with the object.
 */
using UnityEngine;

public class TestAdjustRenderQueueDynamic : MonoBehaviour {

	public int renderQueue = 3000;
	private Material mMat;

	void Start () {
	
		Renderer renderer = GetComponent<Renderer>();
		if( renderer == null )
		{
			ParticleSystem ps = GetComponent<ParticleSystem>();
			if( ps != null )
			{
				renderer = ps.GetComponent<Renderer>();
			}
		}
		
		if(renderer != null)
		{
			// Copying sharedMaterial keeps the queue change from reaching other renderers that use
			// the same material.
			mMat = new Material( renderer.sharedMaterial );
			mMat.renderQueue = renderQueue;
			renderer.material = mMat;
		}
	}

	void OnDestroy()
	{
		if(mMat != null)
		{
			// The copy made in Start belongs to no asset, so it is destroyed explicitly here.
			Destroy( mMat );
		}
	}
	
}
