/*
 * Draws a white or red rectangle over the room that contains a block, sized from the first child
 * of that room's module chassis. Update counts down from ShowTime and hides the rectangle when the
 * count runs out. Each Show restarts the countdown.
 */
using UnityEngine;
using BellaRo;

public class BlockHighlightController : MonoBehaviour
{
	public float ShowTime;

	private float mCountdownTimer;

	public GameObject HighlightRect;

	private int mLastBlockCount;

	private Material mCacheMaterial;

	private Vector3 mDebugPoint;

	private void Awake()
	{
		// A zero or negative ShowTime falls back to 2 seconds.
		if( ShowTime <= 0.0f )
			ShowTime = 2.0f;

		mLastBlockCount = -1;

		// Renderer.material gives this renderer its own material instance, so the color changes in
		// Show affect only this rectangle.
		mCacheMaterial = HighlightRect.GetComponent<Renderer>().material;
	}

	private void Update()
	{
		if( mCountdownTimer > 0.0f )
		{
			mCountdownTimer -= Time.deltaTime;
			if( mCountdownTimer <= 0.0f )
			{
				Hide();
			}
		}
	}

	public void Show( Block block, bool showAsEnable )
	{
		Room room = block.Room;

		// A block that is not in a room hides any highlight that is showing.
		if(room == null)
		{
			Hide();
			return;
		}

		mCountdownTimer = ShowTime;

		if( showAsEnable )
		{
			mCacheMaterial.color = new Color(1.0f, 1.0f, 1.0f);
		}
		else
		{
			mCacheMaterial.color = new Color(1.0f, 0.0f, 0.0f);
		}

		Vector3 position = Vector3.zero;
		Module module = room.Module;
		Transform template = module.Chassis.transform.GetChild(0);

		//Positon
		position = template.position;
		// The rectangle is offset 2 units along -z from the chassis child, so it sits at a
		// different depth from the chassis.
		position.z -= 2.0f;
		HighlightRect.transform.position = position;

		//Scale
		Vector3 scale = template.transform.localScale;
		// Scaling x and y by 1.21 enlarges the rectangle by 21% on each axis.
		scale.x *= 1.21f; //Have 10px margin
		scale.y *= 1.21f; //Have 10px margin
		scale.z = 1.0f; //Have originally no scale in z-axis
		Vector3 worldScale = BellaRo.Utilities.Utility.ConvertScaleFromLocalToWorldSpace(scale, template.parent);
		HighlightRect.transform.localScale = worldScale;

		mLastBlockCount = room.Blocks.Count;

		HighlightRect.SetActive(true);
	}

	public void Hide()
	{
		HighlightRect.SetActive (false);
	}
}
