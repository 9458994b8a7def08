/*
 * Test table controller that fills its cells once the base Start checks have run. An inspector
 * toggle nudges the scroll view once by (DebugRelX, DebugRelY) and clears itself after the move.
 */
using UnityEngine;
	
public class JALRATOTestTableViewController : JALRATOTableViewController
{
	#region Private members

	private UIScrollView mScrollview;

	#endregion

	#region Public properties

	public bool IsForceSetRelXY = false;
	public float DebugRelX = 0f, DebugRelY = 0f;

	#endregion

	#region Core implemented methods

	protected override void Start()
	{
		base.Start();
		
		mScrollview = gameObject.GetComponent<UIScrollView>();
		ReloadAllCellControllers();
	}
	
	protected override void Update()
	{
		base.Update();
		
		if (IsForceSetRelXY)
		{
			mScrollview.MoveRelative(new Vector3(DebugRelX, DebugRelY, 0f));
			this.IsForceSetRelXY = false;
		}
	}

	#endregion
}
