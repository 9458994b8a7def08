using UnityEngine;
using System.Collections;
using System;
using BellaRo;
using BellaRo.Utilities;

public class HintPointerController : MonoBehaviour
{
	public Camera InGameCamera;

	private bool mIsAttached;
	private HintPointerAttachObjectType mCurrentAttachedObjectType;
	private Crew mAttachedCrew;
	private Room mAttachedRoom;
	private BeaconController mAttachedBeaconController;
	private System.Object mAttachedJALRATOTableViewCell;
	private NGUIButtonEvent mAttachedButton;
	private HintPointerCallback mCallback;
	private Vector4 mWaitForTouchArea;
	private byte mSavedButtonInputLayer;
	private byte mSavedInputWrapperInputLayer;
	private int mSavedVisualLayer;

	private Transform mCachedTransform;

	public GameObject Visual;
	public GameObject VisualAsTexture;

	public Vector3 LocalPositionOffsetForButton;

	private byte PointDirection;
	private GameObject mActiveVisual;
	private Coroutine mUISwipeGestureCoroutine;

	private UIPanel mTemporaryUIPanel;


	public enum HintPointerAttachObjectType
	{
		Crew,
		Room,
		Button,
		Button_ActualPressed,
		Beacon,
		JALRATOTableCell,
	}


	public delegate void HintPointerCallback(HintPointerController hintPointer, System.Object attachedObject);


	void Awake()
	{
		if (InGameCamera == null)
		{
			// Falls back to the main camera when no camera is assigned in the inspector.
			InGameCamera = Camera.main;
		}

		mIsAttached = false;
		mCachedTransform = transform;
		LocalPositionOffsetForButton = Vector3.zero;
		PointDirection = HintPointerPointDirection.RIGHT;
	}

	private void SetActiveVisual( GameObject activeVisual )
	{
		mActiveVisual = activeVisual;

		// set active
		activeVisual.SetActive( true );

		// deactivate everything else
		if( activeVisual != Visual ) Visual.SetActive( false );
		if( activeVisual != VisualAsTexture )
		{
			VisualAsTexture.SetActive( false );
			UITexture t = VisualAsTexture.GetComponent<UITexture>();
			// Resets the inactive texture to a fixed 100 by 100 size at depth 100.
			t.width = 100;
			t.height = 100;
			t.depth = 100;
			// Toggling enabled off and on makes NGUI take up the new size and depth.
			t.enabled = false;
			t.enabled = true;
		}
    }

	public void SetPointerDirection(byte direction)
	{
		if (direction == HintPointerPointDirection.RIGHT)
		{
			transform.localRotation = Quaternion.identity;
		}
		else if (direction == HintPointerPointDirection.LEFT)
		{
			// Rotations about z: left is 180 degrees, down is 270 and up is 90.
			transform.localRotation = Quaternion.Euler(0, 0, 180);
		}
		else if (direction == HintPointerPointDirection.DOWN)
		{
			transform.localRotation = Quaternion.Euler(0, 0, 270);
		}
		else if (direction == HintPointerPointDirection.UP)
		{
			transform.localRotation = Quaternion.Euler(0, 0, 360 - 270);
		}
	}

	public void PointAt( Crew crew, byte pointDirection )
	{
		// set direction
		SetPointerDirection( pointDirection );

		// main co
		Block block = crew.Block;
		// Detached from any previous parent so the world position below is absolute.
		mCachedTransform.parent = null;
		mCachedTransform.position = new Vector3( block.Position.x + 0.5f, block.Position.y, -5f );
		mCachedTransform.localScale = new Vector3( 1f, 1f,0f);

		// set active
		SetActiveVisual( Visual );

		// lets detach always first
		ManageAttach( null );
	}

	public void AttachTo( Crew crew, HintPointerCallback callback, byte pointDirection )
	{
		// set direction
		SetPointerDirection(pointDirection);

		// lets detach always first. and pass the callback
		ManageAttach( callback );

		mCurrentAttachedObjectType = HintPointerAttachObjectType.Crew;
		mAttachedCrew = crew;

		// gather data to walk in pointer towards direction
		Block block = crew.Block;

		Camera CrewAssociatedCamera = InGameCamera;
		Vector3 blockPositionOnScreen = CrewAssociatedCamera.WorldToScreenPoint(block.Position);

		float minX = blockPositionOnScreen.x;
		float minY = blockPositionOnScreen.y;
		// A block spans 1 by 1.16 world units. Projecting its two opposite corners gives the
		// screen width and height of the touch area.
		blockPositionOnScreen = CrewAssociatedCamera.WorldToScreenPoint(block.Position + new Vector3(1f, 1.16f, 0f));
		float width = blockPositionOnScreen.x-minX;
		float height = blockPositionOnScreen.y-minY;

		InputWrapper.SetLimitedClickableArea(new Vector2( minX, minY), width, height);
		mWaitForTouchArea = new Vector4(minX, minY, width, height);
		if (Battle.Current != null)
		{
			Battle.Current.SetLimitedClickArea(mWaitForTouchArea);
		}
		InputWrapper.SetDisable(InputLayerMask.GAME);
		// hack around for display pointer UI issue
		InputWrapper.SetEnable(InputLayerMask.POINTER);
		Battle.Current.SetInputLayer( InputLayerMask.POINTER );

		mCachedTransform.parent = null;
		// When pointing right the pointer moves a further 0.15 units right, and it sits 0.4 units
		// below the block origin.
		mCachedTransform.position = new Vector3( block.Position.x + 0.5f  + (pointDirection==HintPointerPointDirection.RIGHT?0.15f:0f), block.Position.y - 0.4f, -5f );
		mCachedTransform.localScale = new Vector3( 1f, 1f,0f);

		// set active
		SetActiveVisual( Visual );
		mDebugLimitClickableArea = new Vector4(block.Position.x,block.Position.y, 1f,  1.16f);
	}

    public void PointAt( Room room, byte pointDirection)
	{
		// set direction
		SetPointerDirection(pointDirection);

		// lets detach always first
		ManageAttach( null );

		// Starts from extreme values so that the first block always replaces them. With no blocks
		// the bounds stay at MaxValue and MinValue.
		Vector3 leftBottomPosition = new Vector3( float.MaxValue, float.MaxValue, 00 );
		Vector3 topRightPosition = new Vector3( float.MinValue, float.MinValue, 00 );

		for( int i = 0; i < room.Blocks.Count; i++ )
		{
			Block block = room.Blocks[ i ];
			float blockLeftPosition = block.Position.x;
			float blockRightPosition = block.Position.x + 1 ;
			float blockBottomPosition = block.Position.y;
			float blockTopPosition = block.Position.y + 1.16f;
			
			if( blockLeftPosition < leftBottomPosition.x ) leftBottomPosition.x = blockLeftPosition;
			if( blockBottomPosition < leftBottomPosition.y ) leftBottomPosition.y = blockBottomPosition;
			if( blockRightPosition > topRightPosition.x ) topRightPosition.x = blockRightPosition;
			if( blockTopPosition > topRightPosition.y ) topRightPosition.y = blockTopPosition;
		}

		// Horizontally centred on the room, at the bottom edge of its lowest block.
		mCachedTransform.position = new Vector3( ( topRightPosition.x + leftBottomPosition.x ) / 2f, leftBottomPosition.y, -5f );
		mCachedTransform.localScale = new Vector3( 1f, 1f,0f);

		// The world position is set first and the parent afterwards, so Unity keeps the world
		// position. Only local z is then forced to -5 in the module's space.
		mCachedTransform.parent = room.Module.transform;
		Vector3 localPosition = mCachedTransform.localPosition;
		localPosition.z = -5f;
		mCachedTransform.localPosition = localPosition;
		mCachedTransform.localScale = new Vector3( 1f, 1f, 1f );

		// set active
		SetActiveVisual( Visual );
	}

	public void AttachTo( Room room, HintPointerCallback callback, byte pointDirection )
	{
		// set direction
		SetPointerDirection(pointDirection);

		// lets detach always first. and pass the callback
		ManageAttach( callback );

		mCurrentAttachedObjectType = HintPointerAttachObjectType.Room;
		mAttachedRoom = room;

		// gather data to walk in pointer towards direction
		Vector3 leftBottomPosition = new Vector3( float.MaxValue, float.MaxValue, 00 );
		Vector3 topRightPosition = new Vector3( float.MinValue, float.MinValue, 00 );

		for( int i = 0; i < mAttachedRoom.Blocks.Count; i++ )
		{
			Block block = mAttachedRoom.Blocks[ i ];
			float blockLeftPosition = block.Position.x;
			float blockRightPosition = block.Position.x + 1 ;
			float blockBottomPosition = block.Position.y;
			float blockTopPosition = block.Position.y + 1.16f;
			
			if( blockLeftPosition < leftBottomPosition.x ) leftBottomPosition.x = blockLeftPosition;
			if( blockBottomPosition < leftBottomPosition.y ) leftBottomPosition.y = blockBottomPosition;
			if( blockRightPosition > topRightPosition.x ) topRightPosition.x = blockRightPosition;
			if( blockTopPosition > topRightPosition.y ) topRightPosition.y = blockTopPosition;
		}

		Camera CurrentAssociatedCamera = InGameCamera;
		// Rooms on a ship of another team are projected through the right camera of the split
		// view, because the click area must be in that camera's screen space.
		if( room.Module.Ship.Team != Game.Current.Team )
		{
			CurrentAssociatedCamera = CameraSplit.Current.RightCamera;
		} 

		
		Vector3 leftBottomPositionOnScreen = CurrentAssociatedCamera.WorldToScreenPoint(leftBottomPosition);
		Vector3 topRightPositionOnScreen = CurrentAssociatedCamera.WorldToScreenPoint(topRightPosition);
		float minX = leftBottomPositionOnScreen.x;
		float minY = leftBottomPositionOnScreen.y;
		float width = topRightPositionOnScreen.x - leftBottomPositionOnScreen.x;
		float height = topRightPositionOnScreen.y - leftBottomPositionOnScreen.y;

		InputWrapper.SetLimitedClickableArea(new Vector2( minX, minY), width, height);
		mWaitForTouchArea = new Vector4(minX, minY, width, height);
		if (Battle.Current != null)
		{
			Battle.Current.SetLimitedClickArea(mWaitForTouchArea);
		}
		InputWrapper.SetDisable(InputLayerMask.GAME);
		// hack around for display pointer UI issue
		InputWrapper.SetEnable(InputLayerMask.POINTER);
		// something weird is that we also need to set the battle input layer, or borken this object...
		Battle.Current.SetInputLayer( InputLayerMask.POINTER );

		// Placed the same way as in PointAt for a room, at the horizontal middle and the bottom
		// edge.
		mCachedTransform.position = new Vector3( ( topRightPosition.x + leftBottomPosition.x ) / 2f, leftBottomPosition.y, -5f );
		mCachedTransform.localScale = new Vector3( 1f, 1f,0f);

		mCachedTransform.parent = room.Module.transform;
		Vector3 localPosition = mCachedTransform.localPosition;
		localPosition.z = -5f;
		mCachedTransform.localPosition = localPosition;
		mCachedTransform.localScale = new Vector3( 1f, 1f, 1f );

		// set active
		SetActiveVisual( Visual );
		mDebugLimitClickableArea = new Vector4(leftBottomPosition.x,leftBottomPosition.y, topRightPosition.x - leftBottomPosition.x,  topRightPosition.y - leftBottomPosition.y);
	}

	public void PointAt( UIWidget widget, byte pointDirection )
	{
		// set direction
		SetPointerDirection(pointDirection);

		// lets detach always first
		ManageAttach( null );

		// main 
		Transform widgetTrans = widget.transform;
		mCachedTransform.parent = widgetTrans.parent;
		Vector3 widgetLocalPosition = widget.transform.localPosition;

		UISprite uisprite = widget.gameObject.GetComponent<UISprite>();
		// set active
		SetActiveVisual( VisualAsTexture );
		// Places the pointer 100 units below the widget in the parent's space.
		widgetLocalPosition.y -= 100f;
		widgetLocalPosition.z = -5f;
		mCachedTransform.localPosition = widgetLocalPosition + LocalPositionOffsetForButton;
		mCachedTransform.localScale = new Vector3( 1f, 1f,1f);

		UITexture uiTexture = VisualAsTexture.GetComponent<UITexture>();
		uiTexture.width = 100;
		uiTexture.height = 100;
		// Stores the layer so Detach can put it back. The textures take the widget's layer so the
		// widget's camera renders them.
		mSavedVisualLayer = this.gameObject.layer;
		VisualAsTexture.layer = widget.gameObject.layer;
		Transform efx = VisualAsTexture.transform.FindChild( "efx" );
		efx.gameObject.layer = widget.gameObject.layer;

		// texture need to force refresh for inspect to work in date sheet
		UITexture effectUITexture = efx.GetComponent<UITexture>();
		if( effectUITexture != null )
		{
			effectUITexture.depth = 100;
			effectUITexture.enabled = false;
			effectUITexture.enabled = true;
		}

		// texture need to force refresh for inspect to work in date sheet
		uiTexture.depth = 100;
		uiTexture.enabled = false;
		uiTexture.enabled = true;
	}

	/// <summary>
	/// Attach the pointer above an ui widget, the pointer will attach and deatch with that specific button based on button click event. Use this 
	/// if you want to the player to actual click on the button.
	/// </summary>
	/// <param name="button">ui widget button</param>
	/// <param name="callback">callback after the button is clicked</param>
	/// <param name="pointDirection">Point direction</param>
	public void AttachTo( NGUIButtonEvent button, bool detachWhenButtonIsActualPressed, HintPointerCallback callback, byte pointDirection )
	{
		// set direction
		SetPointerDirection(pointDirection);

		// lets detach always first. and pass the callback
		ManageAttach( callback );

		// the button
		mAttachedButton = button;
		// Saved before it is overwritten, so Detach can restore the button's own input layer.
		mSavedButtonInputLayer = mAttachedButton.InputLayer;
		if( detachWhenButtonIsActualPressed )
		{
			mCurrentAttachedObjectType = HintPointerAttachObjectType.Button_ActualPressed;
			mAttachedButton.OnClicked += AttachedButton_OnClicked;
			
			// enable only the button's input layer, clear limits and all, save them first
			mAttachedButton.InputLayer = InputLayerMask.POINTER;
		}
		else
		{
			mCurrentAttachedObjectType = HintPointerAttachObjectType.Button;

			// lets calculate the limited touch area
			float minX = 0;
			float minY = 0;
			float width = 0;
			float height = 0;

			Bounds bound = Utility.GetUIWidgetBoundaryInScreenSpace(BattleUI.Current.UICamera, button.transform);
			minX = bound.min.x;
			minY = bound.min.y;
			width = bound.size.x;
			height = bound.size.y;
			Debug.Log("Screen limit area: "+bound);
			InputWrapper.SetLimitedClickableArea(new Vector2(minX, minY), width, height);
			mWaitForTouchArea = new Vector4(minX, minY, width, height);
			mDebugLimitClickableArea = new Vector4(minX, minY, width, height);
		}

		// enable only the button's input layer, clear limits and all, save them first
		mSavedInputWrapperInputLayer = InputWrapper.InputMask;
		InputWrapper.SetDisable(InputLayerMask.ALL);
		InputWrapper.SetEnable(InputLayerMask.POINTER);

		// main code
		Transform buttonTrans = button.transform;
		mCachedTransform.parent = buttonTrans.parent;
		Vector3 buttonLocalPosition = button.transform.localPosition;

		// sprite trick, ignore width/height if its a sprite
		SetActiveVisual( VisualAsTexture );

		// shift to make it appear on center of the sprite
		UISprite uisprite = button.gameObject.GetComponent<UISprite>();
		if( uisprite != null )
		{
			// Shifts by half the local scale towards the centre. For a left pivot with scale 200,
			// x moves by +100.
			if( uisprite.pivot == UIWidget.Pivot.Left || uisprite.pivot == UIWidget.Pivot.BottomLeft || uisprite.pivot == UIWidget.Pivot.TopLeft )
			{
				buttonLocalPosition.x += buttonTrans.localScale.x / 2f;
			}
			
			if( uisprite.pivot == UIWidget.Pivot.Right || uisprite.pivot == UIWidget.Pivot.BottomRight || uisprite.pivot == UIWidget.Pivot.TopRight )
			{
				buttonLocalPosition.x -= buttonTrans.localScale.x / 2f;
			}
			
			if( uisprite.pivot == UIWidget.Pivot.Top || uisprite.pivot == UIWidget.Pivot.TopLeft || uisprite.pivot == UIWidget.Pivot.TopRight )
			{
				buttonLocalPosition.y -= buttonTrans.localScale.y / 2f;
			}
			
			if( uisprite.pivot == UIWidget.Pivot.Bottom || uisprite.pivot == UIWidget.Pivot.BottomLeft || uisprite.pivot == UIWidget.Pivot.BottomRight )
			{
				buttonLocalPosition.y += buttonTrans.localScale.y / 2f;
			}
		}
		
		// Moves the pointer 90 units below the button's position in the parent's space.
		buttonLocalPosition.y -= 90;
		buttonLocalPosition.z = -5f;
		// The caller-set offset is added last. Detach resets it to zero for the button types.
		mCachedTransform.localPosition = buttonLocalPosition + LocalPositionOffsetForButton;
		mCachedTransform.localScale = new Vector3( 1f, 1f,1f);

		UITexture uiTexture = VisualAsTexture.GetComponent<UITexture>();
		uiTexture.width = 100;
		uiTexture.height = 100;
		mSavedVisualLayer = this.gameObject.layer;
		// Takes the button's layer so the pointer renders with the button's camera.
		VisualAsTexture.layer = button.gameObject.layer;
		Transform efx = VisualAsTexture.transform.FindChild( "efx" );
		efx.gameObject.layer = button.gameObject.layer;

		// texture need to force refresh for inspect to work in date sheet
		UITexture effectUITexture = efx.GetComponent<UITexture>();
		if( effectUITexture != null )
		{
			effectUITexture.depth = 100;
			effectUITexture.enabled = false;
			effectUITexture.enabled = true;
		}

		// texture need to force refresh for inspect to work in date sheet
		uiTexture.depth = 100;
		uiTexture.enabled = false;
		uiTexture.enabled = true;
	}

	public void AttachOn( NGUIButtonEvent button, bool detachWhenButtonIsActualPressed, HintPointerCallback callback, byte pointDirection )
	{
		// set direction
		SetPointerDirection(pointDirection);

		// lets detach always first. and pass the callback
		ManageAttach( callback );

		// the button
		mAttachedButton = button;
		mSavedButtonInputLayer = mAttachedButton.InputLayer;
		if( detachWhenButtonIsActualPressed )
		{
			mCurrentAttachedObjectType = HintPointerAttachObjectType.Button_ActualPressed;
			mAttachedButton.OnClicked += AttachedButton_OnClicked;
			
			// enable only the button's input layer, clear limits and all, save them first
			mAttachedButton.InputLayer = InputLayerMask.POINTER;
		}
		else
		{
			mCurrentAttachedObjectType = HintPointerAttachObjectType.Button;
			
			// lets calculate the limited touch area
			float minX = 0;
			float minY = 0;
			float width = 0;
			float height = 0;

			Bounds bound = Utility.GetUIWidgetBoundaryInScreenSpace(BattleUI.Current.UICamera, button.transform);
			//only calculate min and max points
			minX = bound.min.x;
			minY = bound.min.y;
			width = bound.size.x;
			height = bound.size.y;
			Debug.Log("Screen limit area: "+bound);
			InputWrapper.SetLimitedClickableArea(new Vector2(minX, minY), width, height);
			mWaitForTouchArea = new Vector4(minX, minY, width, height);
			mDebugLimitClickableArea = new Vector4(minX, minY, width, height);
		}

		// enable only the button's input layer, clear limits and all, save them first
		mSavedInputWrapperInputLayer = InputWrapper.InputMask;
		InputWrapper.SetDisable(InputLayerMask.ALL);
		InputWrapper.SetEnable(InputLayerMask.POINTER);

		// main code
		Transform buttonTrans = button.transform;
		// Parented to the button itself, so the local position is relative to the button.
		mCachedTransform.parent = buttonTrans;
		Vector3 buttonLocalPosition = Vector3.zero;

		// sprite trick, ignore width/height if its a sprite
		UISprite uisprite = button.gameObject.GetComponent<UISprite>();
		SetActiveVisual( VisualAsTexture );

		// shift to make it appear on center of the sprite
		if( uisprite != null )
		{
			if( uisprite.pivot == UIWidget.Pivot.Left || uisprite.pivot == UIWidget.Pivot.BottomLeft || uisprite.pivot == UIWidget.Pivot.TopLeft )
			{
				buttonLocalPosition.x += buttonTrans.localScale.x / 2f;
			}
			
			if( uisprite.pivot == UIWidget.Pivot.Right || uisprite.pivot == UIWidget.Pivot.BottomRight || uisprite.pivot == UIWidget.Pivot.TopRight )
			{
				buttonLocalPosition.x -= buttonTrans.localScale.x / 2f;
			}
			
			if( uisprite.pivot == UIWidget.Pivot.Top || uisprite.pivot == UIWidget.Pivot.TopLeft || uisprite.pivot == UIWidget.Pivot.TopRight )
			{
				buttonLocalPosition.y -= buttonTrans.localScale.y / 2f;
			}
			
			if( uisprite.pivot == UIWidget.Pivot.Bottom || uisprite.pivot == UIWidget.Pivot.BottomLeft || uisprite.pivot == UIWidget.Pivot.BottomRight )
			{
				buttonLocalPosition.y += buttonTrans.localScale.y / 2f;
			}
		}
		
		buttonLocalPosition.z -= 5f;
        // Moves the pointer 70 units below the button's origin. Local z ends at -10.
        buttonLocalPosition.y -= 70f;
		buttonLocalPosition.z = -10f;

        Vector3 buttonBottomCenterScreenPos = Vector3.zero;
        Vector3 buttonBottomCenterLocalPos = Vector3.zero;

        //Finding camera in parent nodes
        Transform firstParent = buttonTrans.parent;
        Camera firstParentCamera = null;
        while(firstParent != null)
        {
            firstParentCamera = firstParent.GetComponent<Camera>();
            if(firstParentCamera != null)
            {
                buttonBottomCenterScreenPos = firstParentCamera.WorldToScreenPoint(buttonTrans.position);
                break;
            }

            firstParent = firstParent.parent;
        }

        //Finding camera in parent nodes
        Transform secondParent = mCachedTransform.parent;
        Camera secondParentCamera = null;
        while (secondParent != null)
        {
            secondParentCamera = secondParent.GetComponent<Camera>();
            if (secondParentCamera != null)
            {
                buttonBottomCenterLocalPos = secondParentCamera.ScreenToWorldPoint(buttonBottomCenterScreenPos);
                break;
            }

            secondParent = secondParent.parent;
        }

		mCachedTransform.localPosition = buttonLocalPosition;

		mCachedTransform.localScale = new Vector3( 1f, 1f,1f);

		UITexture uiTexture = VisualAsTexture.GetComponent<UITexture>();
		uiTexture.width = 100;
		uiTexture.height = 100;
		mSavedVisualLayer = this.gameObject.layer;
		VisualAsTexture.layer = button.gameObject.layer;
		Transform efx = VisualAsTexture.transform.FindChild( "efx" );
		efx.gameObject.layer = button.gameObject.layer;

		// texture need to force refresh for inspect to work in date sheet
		UITexture effectUITexture = efx.GetComponent<UITexture>();
		if( effectUITexture != null )
		{
			effectUITexture.depth = 100;
			effectUITexture.enabled = false;
			effectUITexture.enabled = true;
		}

		// texture need to force refresh for inspect to work in date sheet
		uiTexture.depth = 100;
		uiTexture.enabled = false;
		uiTexture.enabled = true;
	}

	public void AttachTo( NGUIButtonEvent button, HintPointerCallback callback, byte pointDirection )
	{
		AttachTo( button, true, callback, pointDirection );
	}

	/// <summary>
	/// Attach the pointer to beacon. The pointer will attach and deatch with that specific beacon based on beacon's mouse up event. Use 
	/// callback to get notified when beacon is clicked.
	/// </summary>
	/// <param name="beacon">Beacon.</param>
	/// <param name="callback">Callback.</param>
	public void AttachTo(BeaconController beacon, HintPointerCallback callback, byte pointDirection )
	{
		// set direction
		SetPointerDirection(pointDirection);

		// lets detach always first. and pass the callback
		ManageAttach( callback );

		// the button
		mCurrentAttachedObjectType = HintPointerAttachObjectType.Beacon;
		mAttachedBeaconController = beacon;
		
		// lets calculate the limited touch area
		float minX = 0;
		float minY = 0;
		float width = 0;
		float height = 0;
		Bounds b = beacon.gameObject.GetComponent<Renderer>().bounds;
		Camera cam = GalaxyController.Current.ControlledCamera;

		Vector3 point = b.center;
		Vector3 max = b.max;
		Vector3 min = b.min;
		// The world max corner is projected into minPos and the world min corner into maxPos.
		// Below, the origin is taken from the projected min corner and the size is projected max
		// minus projected min.
		Vector3 minPos = cam.WorldToScreenPoint( max );
		Vector3 maxPos = cam.WorldToScreenPoint( min );

		minX = maxPos.x;
		minY = maxPos.y;
		
		width = minPos.x - maxPos.x;
		height = minPos.y - maxPos.y;

		InputWrapper.SetLimitedClickableArea(new Vector2( minX, minY), width, height);
		mWaitForTouchArea = new Vector4(minX, minY, width, height);
		
		InputWrapper.SetDisable(InputLayerMask.GAME);
		InputWrapper.SetEnable(InputLayerMask.POINTER);
		StarMapUI.Current.SetInputLayer(InputLayerMask.POINTER);
		
		// main code
		mCachedTransform.parent = null;
		// Parenting happens before the world position is set, so the position below is applied
		// relative to the beacon.
		mCachedTransform.parent = beacon.transform;
		Vector3 scale = beacon.transform.localScale;
		mCachedTransform.position = beacon.transform.position;
		// Divides by the beacon's scale so the pointer ends up 0.75 world units regardless of its
		// parent. For example, a beacon scale of 1.5 gives a local scale of 0.5.
		mCachedTransform.localScale = new Vector3( .75f/scale.x, .75f/scale.y,0f);
		Vector3 beaconLocalPosition = mCachedTransform.localPosition;
		
		// lets point a few px up from the button
		beaconLocalPosition.z = -.1f;
		beaconLocalPosition.y = -.2f;
		mCachedTransform.localPosition = beaconLocalPosition + LocalPositionOffsetForButton;
		
		// set active
		SetActiveVisual( Visual );
	}

    // Success attempt to make the hint works on the pop-up window, including when it animates
    public void AttachTo(JALRATOTableViewCellController cellController, HintPointerCallback callback, byte pointDirection)
    {
        // set direction
        SetPointerDirection(pointDirection);

        // lets detach always first. and pass the callback
        ManageAttach(callback);

        // the button
        mCurrentAttachedObjectType = HintPointerAttachObjectType.JALRATOTableCell;
        mAttachedJALRATOTableViewCell = cellController;

        // enable only the button's input layer, clear limits and all, save them first
        cellController.InputLayer = InputLayerMask.POINTER;
        InputWrapper.SetDisable(InputLayerMask.ALL);
        InputWrapper.SetEnable(InputLayerMask.POINTER);

        // main code
        BoxCollider boxCollider = cellController.BoxCollider;
        // Parented to the cell, so the pointer follows it when the pop-up animates.
        mCachedTransform.parent = cellController.transform;
        Vector3 buttonLocalPosition = cellController.transform.localPosition;

        // shift to make it appear on center of the sprite
        buttonLocalPosition.x = boxCollider.size.x / 2f;
        buttonLocalPosition.y = -boxCollider.size.y;

        buttonLocalPosition.z = -5f;
        mCachedTransform.localPosition = buttonLocalPosition;
        mCachedTransform.localScale = new Vector3(1f, 1f, 0f);

        UICamera camera = null;
        // Walks up the hierarchy to the nearest UICamera. If none is found, no touch limit is set.
        Transform currentParentTransf = cellController.transform.parent;
        while (currentParentTransf != null)
        {
            camera = currentParentTransf.GetComponent<UICamera>();
            if (camera != null)
            {
                break;
            }
            currentParentTransf = currentParentTransf.parent;
        }
        if (camera != null)
        {
            // The UIRoot is expected on the UICamera's parent; it supplies manualHeight.
            UIRoot uiRoot = camera.transform.parent.GetComponent<UIRoot>();
            // Ratio of NGUI virtual units to screen pixels. With manualHeight 640 on a 1280 px
            // tall screen it is 0.5, so a collider 200 units wide becomes a 400 px wide touch
            // area.
            float pixelToUnits = uiRoot.manualHeight / (float)Screen.height;

            Vector3 size = new Vector3(
                cellController.transform.localScale.x * boxCollider.size.x,
                cellController.transform.localScale.y * boxCollider.size.y,
                cellController.transform.localScale.z * boxCollider.size.z);

            float width = size.x / pixelToUnits;
            float height = size.y / pixelToUnits;
            Vector3 topMiddleScreen = boxCollider.transform.TransformPoint(boxCollider.center);
            topMiddleScreen = camera.cachedCamera.WorldToScreenPoint(topMiddleScreen);
            // The touch rectangle is centred on the collider centre: the origin is shifted by half
            // the width and half the height.
            InputWrapper.SetLimitedClickableArea(new Vector2(topMiddleScreen.x - (width / 2.0f), topMiddleScreen.y - (height / 2f)), width, height);
            mWaitForTouchArea = new Vector4(topMiddleScreen.x - (width / 2.0f), topMiddleScreen.y - (height / 2f), width, height);
        }

        // set active
        SetActiveVisual(VisualAsTexture);
    }

	public void AttachToAdventureBookCell(AdventureBookTableViewCellController cellController, HintPointerCallback callback, byte pointDirection)
	{
		// set direction
		SetPointerDirection(pointDirection);
		
		// lets detach always first. and pass the callback
		ManageAttach( callback );
		
		// the button
		mCurrentAttachedObjectType = HintPointerAttachObjectType.JALRATOTableCell;
		mAttachedJALRATOTableViewCell = cellController;
		
		// main code
		BoxCollider boxCollider = cellController.BoxCollider;
		mCachedTransform.parent = cellController.transform;
		Vector3 buttonLocalPosition = cellController.transform.localPosition;
		
		// shift to make it appear on center of the sprite
		buttonLocalPosition.x = boxCollider.size.x / 2f;
		buttonLocalPosition.y = -boxCollider.size.y;
		
		buttonLocalPosition.z = -5f;
		mCachedTransform.localPosition = buttonLocalPosition;
		mCachedTransform.localScale = new Vector3( 1f, 1f,0f);

		UICamera camera = null;
		Transform currentParentTransf = cellController.transform.parent;
		while (currentParentTransf != null) 
		{
			camera = currentParentTransf.GetComponent<UICamera>();
			if(camera != null)
			{
				break;
			}
			currentParentTransf = currentParentTransf.parent;
		}
		if (camera != null) 
		{
			UIRoot uiRoot = camera.transform.parent.GetComponent<UIRoot>();
			float pixelToUnits = uiRoot.manualHeight / (float)Screen.height;

			Vector3 size = new Vector3(
				cellController.transform.localScale.x * boxCollider.size.x, 
				cellController.transform.localScale.y * boxCollider.size.y, 
				cellController.transform.localScale.z * boxCollider.size.z);

			float width = size.x / pixelToUnits;
			float height = size.y / pixelToUnits;
			Vector3 topMiddleScreen = boxCollider.transform.TransformPoint(boxCollider.center);			
			topMiddleScreen = camera.cachedCamera.WorldToScreenPoint(topMiddleScreen);
			// Same centring as the cell attach above: the origin is the collider centre minus half
			// the size in pixels.
			InputWrapper.SetLimitedClickableArea(new Vector2(topMiddleScreen.x - (width/2.0f), topMiddleScreen.y - (height/2f)), width, height);
			mWaitForTouchArea = new Vector4(topMiddleScreen.x - (width/2.0f), topMiddleScreen.y - (height/2f), width, height);
		}

		// set active
		SetActiveVisual( VisualAsTexture );
	}

	public void AttachToStoreCellItem(StoreTableViewCellController cellController, HintPointerCallback callback, Vector3 offset, byte pointDirection)
    {
		// set direction
		SetPointerDirection(pointDirection);
        // lets detach always first. and pass the callback
        ManageAttach(callback);

		// Enables the pointer layer without disabling the others.
		InputWrapper.SetEnable(InputLayerMask.POINTER);
                
        // the button
        mCurrentAttachedObjectType = HintPointerAttachObjectType.JALRATOTableCell;
        mAttachedJALRATOTableViewCell = cellController;
        BoxCollider boxCollider = cellController.BoxCollider;

        UICamera camera = null;
        Transform currentParentTransf = cellController.transform.parent;
        while (currentParentTransf != null)
        {
            camera = currentParentTransf.GetComponent<UICamera>();
            if (camera != null)
            {
                break;
            }
            currentParentTransf = currentParentTransf.parent;
        }
        Vector3 cameraScreenPosition = camera.cachedCamera.WorldToScreenPoint(mCachedTransform.position);
        Debug.Log(cameraScreenPosition);

        Vector3 screenPoints = Vector3.zero;
        if (camera != null)
        {
            UIRoot uiRoot = camera.transform.parent.GetComponent<UIRoot>();
            float pixelToUnits = uiRoot.manualHeight / (float)Screen.height;

            Vector3 size = new Vector3(
                cellController.transform.localScale.x * boxCollider.size.x,
                cellController.transform.localScale.y * boxCollider.size.y,
                cellController.transform.localScale.z * boxCollider.size.z);

            float width = size.x / pixelToUnits;
            float height = size.y / pixelToUnits;
            screenPoints = boxCollider.transform.TransformPoint(boxCollider.center);
            screenPoints = camera.cachedCamera.WorldToScreenPoint(screenPoints);
            // Same centring as the other cell attaches: the origin is the collider centre minus
            // half the size in pixels.
            InputWrapper.SetLimitedClickableArea(new Vector2(screenPoints.x - (width / 2.0f), screenPoints.y - (height / 2f)), width, height);
            mWaitForTouchArea = new Vector4(screenPoints.x - (width / 2.0f), screenPoints.y - (height / 2f), width, height);
        }
        

        mCachedTransform.parent = cellController.transform;
        // Offset by 100 right and 70 down from the caller's offset, with z at -10 in front of the
        // cell.
        mCachedTransform.localPosition = new Vector3(offset.x + 100, offset.y - 70, -10);
        // set active
        SetActiveVisual(VisualAsTexture);
        mCachedTransform.localScale = Vector3.one;
    }

	/// <summary>
    /// Shows an ui swipe gesture hint between two targets from one transform and other to get the objects. Offset is measure from position of this object
    /// to first and second object in local coordinates, taking into account the parent of these objects. Parent is optional and will find one
    /// if it can or can be set by you. A temporary panel is created below the parent and destroyed on detach.
    /// </summary>
    /// <param name="widgetTransform1">Widget transform1.</param>
    /// <param name="widgetTransform2">Widget transform2.</param>
    /// <param name="offset">Offset given the measure commentary.</param>
    /// <param name="parent">Parent to add the hint.</param>
	public void ShowUISwipeGestureHintBetween( Transform widgetTransform1, Transform widgetTransform2, Vector3 offset, Transform parent = null )
	{
		// don't forget to attach manage this, to detach all already attached pointers
		ManageAttach( null );

		SetActiveVisual( VisualAsTexture );
		UITexture uiTexture = VisualAsTexture.GetComponent<UITexture>();
		uiTexture.width = 100;
		uiTexture.height = 100;
		uiTexture.depth = 100;
		uiTexture.enabled = false;
		uiTexture.enabled = true;
		
		// dude, get the damn partner
		Transform partner=null;
		if( parent == null )
		{
			// first, store all the parents of the first one
			System.Collections.Generic.List<Transform> parents = new System.Collections.Generic.List<Transform>();
			partner = widgetTransform1.parent;
			while( partner != null )
			{
				parents.Add( partner );
				partner = partner.parent;
			}
			
			// check if any of those parents are also parent of the second one
			if( parents.Count > 0 )
			{
				partner = widgetTransform2.parent;
				while( partner != null )
				{
					if( parents.Contains( partner ) )
					{
						parent = partner;
						break;
					}
					partner = partner.parent;
				}
			}
		}
		
		// create a temporary holder below the parent
		GameObject newParent = new GameObject();
		partner = newParent.transform;
		partner.parent = parent;
		partner.localPosition = Vector3.zero;
		partner.localRotation = Quaternion.identity;
		partner.localScale = Vector3.one;
		
		// add a UIpanel, so that it will be on top of everything eventually
		mTemporaryUIPanel = newParent.AddComponent<UIPanel>();
		// The high depth keeps the swipe hint above other panels.
		mTemporaryUIPanel.depth = 10000;
		parent = newParent.transform;
		
		// now let's use the parent
		mCachedTransform.parent = parent;
		mCachedTransform.localScale = Vector3.one;
		
		// let's get the local positions, taking into account the offset
		Vector3 position1Local = widgetTransform1.localPosition + offset;
		Vector3 position2Local = widgetTransform2.localPosition + offset;
		
		// ok, now we need to transform positions to local of parent, unlust they are local already
		position1Local = widgetTransform1.parent != null ? widgetTransform1.parent.TransformPoint( position1Local ) : position1Local;
		position1Local = mCachedTransform.parent.InverseTransformPoint( position1Local );
		position2Local = widgetTransform2.parent != null ? widgetTransform2.parent.TransformPoint( position2Local ) : position2Local;
		position2Local = mCachedTransform.parent.InverseTransformPoint( position2Local );
		
		// return all tweens back from their equipped state
		TweenPosition[] tweens = gameObject.GetComponentsInChildren<TweenPosition>();
		for( int i = 0; i < tweens.Length; i++ )
		{
			tweens[ i ].enabled = false;
		}
		
		// trigger the coroutine
		mUISwipeGestureCoroutine = StartCoroutine( _UISwipeGestureHintBetween( position1Local, position2Local, 1.5f ) );
	}
	
	/// <summary>
	/// Runs forever until stopped, looping a fade-in, move and fade-out. The variable time is
	/// normalised to 0..1 of duration. With duration 1.5 the fade-in takes 0.375 s, the move 0.75 s
	/// and the fade-out 0.375 s. Two fixed 0.2 s pauses come on top, so one loop lasts about 1.9 s.
	/// </summary>
	private IEnumerator _UISwipeGestureHintBetween( Vector3 from, Vector3 to, float duration )
	{
		float time = 0;
		UITexture uiTexture = VisualAsTexture.GetComponent<UITexture>();

		while( true )
		{
			// first 1/4 of time should be fade in
			uiTexture.alpha = 0;
			mCachedTransform.localPosition = from;
			while( time < .25f )
			{
				time += Time.deltaTime / duration;
				// Maps time 0..0.25 onto alpha 0..1, so at time 0.125 alpha is 0.5.
				uiTexture.alpha = time * 4;
				yield return null;
			}

			// a little pause and move... 1/2 of total time
			yield return new WaitForSeconds( .2f );
			while( time < .75f )
			{
				time += Time.deltaTime / duration;
				// Maps time 0.25..0.75 onto a Lerp factor of 0..1, so at time 0.5 the pointer is
				// halfway between from and to.
				mCachedTransform.localPosition = Vector3.Lerp( from, to, ( time - .25f ) * 2 ); 
				yield return null;
			}
			
			// a little pause and fade out quickly, 1/4 of the time
			yield return new WaitForSeconds( .2f );
			while( time < 1 )
			{
				time += Time.deltaTime / duration;
				// Maps time 0.75..1 onto alpha 1..0, so at time 0.875 alpha is 0.5.
				uiTexture.alpha = ( 1 -time) * 4;
				yield return null;
			}
			
			// ok, retry
			time = 0;
			yield return null;
		}
	}

	/// <summary>
	/// Manager all attaches, this ensures that we only have on attach at any time
	/// </summary>
	private void ManageAttach( HintPointerCallback callback )
	{
		// detach the curreatly attached is there's any
		if( mIsAttached ) Detach();

		// attach
		mIsAttached = true;
		mCallback = callback;

		// Must come after Detach, because Detach ends by deactivating the game object.
		this.gameObject.SetActive( true );
	}

	public void Detach()
	{		
		// Repeated calls do nothing once detached.
		if( mIsAttached == false ) return;
		
		// detach
		mIsAttached = false;

		// detach ngui button and its forward
		if( mCurrentAttachedObjectType == HintPointerAttachObjectType.Button || mCurrentAttachedObjectType == HintPointerAttachObjectType.Button_ActualPressed )
		{
			if( mAttachedButton != null )
			{
				mAttachedButton.InputLayer = mSavedButtonInputLayer;
				mAttachedButton.OnClicked -= AttachedButton_OnClicked;
			}         
			
				// all screen areas are valid again
			InputWrapper.SetEnableOnly( mSavedInputWrapperInputLayer );
			mCachedTransform.parent = null;
			Visual.layer = mSavedVisualLayer;
			InputWrapper.UnsetLimitedClickableArea();
			LocalPositionOffsetForButton = Vector3.zero;
			PointDirection = HintPointerPointDirection.RIGHT;
			Visual.transform.localRotation = Quaternion.identity;
			Visual.transform.localScale = Vector3.one;
			mCachedTransform.localScale = Vector3.one;
        }
		// detach crew
		else if( mCurrentAttachedObjectType == HintPointerAttachObjectType.Crew || mCurrentAttachedObjectType == HintPointerAttachObjectType.Room )
		{
			// Re-enables GAME and returns the battle to the game layer, undoing the crew or room
			// attach.
			if( Battle.Current != null )
			{
				Battle.Current.UnsetLimitedClickableArea();
				Battle.Current.SetInputLayer( InputLayerMask.GAME );
			}
			InputWrapper.SetEnable( InputLayerMask.GAME );
			InputWrapper.SetDisable(InputLayerMask.POINTER);
			InputWrapper.UnsetLimitedClickableArea();
			mCachedTransform.parent = null;
		}
		else if( mCurrentAttachedObjectType == HintPointerAttachObjectType.Beacon )
		{
			// Re-enables GAME and returns the star map to the game layer, undoing the beacon
			// attach.
			InputWrapper.SetEnable( InputLayerMask.GAME );
			InputWrapper.SetDisable( InputLayerMask.POINTER );
			InputWrapper.UnsetLimitedClickableArea();
			StarMapUI.Current.SetInputLayer( InputLayerMask.GAME );
        	mCachedTransform.parent = null;
		}
		else if( mCurrentAttachedObjectType == HintPointerAttachObjectType.JALRATOTableCell )
        {
			// all screen areas are valid again
            InputWrapper.SetEnable(InputLayerMask.GAME);
			InputWrapper.SetDisable(InputLayerMask.POINTER);
            InputWrapper.UnsetLimitedClickableArea();
            // The cell is stored as a plain object, so its input layer is reset only when it
            // supports adjustment.
            if (mAttachedJALRATOTableViewCell is IInputLayerAdjustable)
            {
                ((IInputLayerAdjustable)mAttachedJALRATOTableViewCell).InputLayer = InputLayerMask.GAME;
            }
            mCachedTransform.parent = null;
        }
        
	    if( mTemporaryUIPanel != null )
		{
			GameObject parent = mTemporaryUIPanel.gameObject;
			// Unparent before destroying the temporary panel. Otherwise the pointer would be
			// destroyed together with it.
			if( mCachedTransform.parent == parent.transform )
			{
				mCachedTransform.parent = null;
			}
			mTemporaryUIPanel = null;
			Destroy( parent );
		}
        
		// reset all
		mAttachedButton = null;
		mAttachedCrew = null;
		mAttachedRoom = null;
        mAttachedJALRATOTableViewCell = null;
		mCallback = null;

		// disable
		this.gameObject.SetActive( false );
	}

	void Update()
	{
		UpdateDebug();

		// last check if something is still attached
		if( mIsAttached == false )
		{
			return;
		}

		// alright, mouse was clicked while the input layer is poiners, forward
		if( ( mCurrentAttachedObjectType == HintPointerAttachObjectType.Crew
			|| mCurrentAttachedObjectType == HintPointerAttachObjectType.Room
			|| mCurrentAttachedObjectType == HintPointerAttachObjectType.Beacon
            || mCurrentAttachedObjectType == HintPointerAttachObjectType.JALRATOTableCell
			|| mCurrentAttachedObjectType == HintPointerAttachObjectType.Button ) )
        {
			// Clicks on these types are read from the pointer input layer here.
			// Button_ActualPressed is left out because its click arrives through the OnClicked
			// event instead.
			if( InputWrapper.GetMouseButtonDown(0, InputLayerMask.POINTER))
            {
				Vector3 touchPosition = InputWrapper.MousePosition;

                if (mCurrentAttachedObjectType == HintPointerAttachObjectType.Crew)
				{
					if( mCallback != null ) mCallback( this, mAttachedCrew );
				}
				else if( mCurrentAttachedObjectType == HintPointerAttachObjectType.Beacon )
				{
					if( mCallback != null ) mCallback( this, mAttachedBeaconController );
            	}
				else if (mCurrentAttachedObjectType == HintPointerAttachObjectType.JALRATOTableCell)
				{
                    Debug.Log("HintPointerHandleClick");
                    if (mCallback != null)
						mCallback(this, null);
				}
                else if (mCurrentAttachedObjectType == HintPointerAttachObjectType.Button)
                {
                    if (mCallback != null)
                        mCallback(this, null);
                }
            }
            else if (InputWrapper.GetMouseButtonUp(0, InputLayerMask.POINTER))
            {

                Vector3 touchPosition = InputWrapper.MousePosition;
                
                // Rooms react on release rather than on press, unlike the other types above.
                if (mCurrentAttachedObjectType == HintPointerAttachObjectType.Room)
				{
					if( mCallback != null ) mCallback( this, mAttachedRoom );
				}
			}
		}
	}

	/// <summary>
	/// An attached button was 'micro' pressed but NOT actually released, fire the callback
	/// </summary>
	/// <param name="button">Button.</param>
	private void AttachedButton_OnClicked(NGUIButtonEvent button)
	{
		// last check if something is still attached
		if( mIsAttached == false )
		{
			return;
		}

		// detach?
		if( mCurrentAttachedObjectType == HintPointerAttachObjectType.Button_ActualPressed )
		{
			if( mCallback != null )
			{
				mCallback( this, mAttachedButton );
			}
		}
	}

	#region Debug

	public bool DebugPointToWeaponButton;
	public int mDebugButtonIndex;
	private Vector4 mDebugLimitClickableArea;

	private void UpdateDebug()
	{
		if (DebugPointToWeaponButton)
		{
			DebugPointToWeaponButton = false;

			if( mDebugButtonIndex < 4 )
			{
				// Indices 0 to 3 are the weapon task cards.
				AttachTo(BattleUI.Current.GetWeaponTaskCard(mDebugButtonIndex).TaskButton, DebugCallback, HintPointerPointDirection.RIGHT);
			}
			else if( mDebugButtonIndex == 4 )
			{
				// hack cloak and bridge card, who made a different class for it?
				AttachTo(BattleUI.Current.GetCloakTaskCard().TaskButton, DebugCallback, HintPointerPointDirection.RIGHT);
				// After the cloak card, the callback moves the index from 6 to 7, which skips the
				// bridge card.
				mDebugButtonIndex = 6;
			}
			else if( mDebugButtonIndex == 5 )
			{
				AttachTo(BattleUI.Current.GetBridgeTaskCard().TaskButton, DebugCallback, HintPointerPointDirection.RIGHT);
			}
			else if( mDebugButtonIndex >= 7 && mDebugButtonIndex <= 12 )
			{
				// Indices 7 to 12 are crew cards 0 to 5. A missing card jumps the index to 12 so
				// the next callback reaches 13.
				CrewCardController crewCard = BattleUI.Current.GetCrewCard( mDebugButtonIndex - 7 );
				if( crewCard != null )
				{
					AttachTo(crewCard.CrewButton, DebugCallback, HintPointerPointDirection.RIGHT);
				}
				else
				{
					mDebugButtonIndex = 12;
				}
			}
			else if( mDebugButtonIndex == 13 )
			{
				// The int overload of Random.Range excludes the upper bound, so the index stays
				// inside the list.
				int random = UnityEngine.Random.Range(0, Game.Current.Team.CrewsOnBoard.Count );
				BellaRo.Crew crew = Game.Current.Team.CrewsOnBoard[ random ];
				AttachTo( crew, DebugCallback, HintPointerPointDirection.RIGHT );
			}
			else if( mDebugButtonIndex == 14 )
			{
				int random = UnityEngine.Random.Range(0, Game.Current.Team.Ship.Modules.Count );
				BellaRo.Room room = Game.Current.Team.Ship.Modules[ random ].Room;
				AttachTo( room, DebugCallback, HintPointerPointDirection.RIGHT );
			}
		}
	}

	private void DebugCallback( HintPointerController hintPointer, System.Object attachedObject )
	{
		mDebugButtonIndex++;
		// Wraps the debug index into the range 0 to 14, so after 14 the cycle starts again at the
		// first weapon button.
		mDebugButtonIndex %= 15;
		DebugPointToWeaponButton = true;
	}

	void OnDrawGizmos()
	{
		if( mIsAttached )
		{
			// DEBUG
			if( mCurrentAttachedObjectType == HintPointerAttachObjectType.Room || mCurrentAttachedObjectType == HintPointerAttachObjectType.Crew || mCurrentAttachedObjectType == HintPointerAttachObjectType.Button )
			{
				// The stored rectangle is origin plus size. The cube is drawn at its centre, x
				// plus half z and y plus half w.
				Vector3 p = new Vector3( mDebugLimitClickableArea.x+mDebugLimitClickableArea.z/2f, mDebugLimitClickableArea.y+mDebugLimitClickableArea.w/2f, -10 );
				Gizmos.DrawWireCube( p, new Vector3( mDebugLimitClickableArea.z, mDebugLimitClickableArea.w, 0.1f ) );
			}
			// DEBUG END
		}
	}

	#endregion
}
