/*
 * Keeps a fixed pool of cell GameObjects inside a UIPanel and UIScrollView, and recycles them as
 * the content scrolls, so a small number of cells can show a grid of any size. Awake measures one
 * prefab instance, sizes the pool to the clip region plus two extra lines, and lays the cells out;
 * Start converts the cell size to world space and requires both data delegates. Each frame, Update
 * compares the content's world bounds with the panel's clip bounds. When a row or column has
 * scrolled out, Update moves it to the opposite edge, shifts its Row or Col and refills it through
 * TableViewGetItemDataAt. Selection is stored as data coordinates in mSelectedCells, apart from
 * whichever pooled cell shows them. The order of mTableViewCellGameObjects is the on-screen order,
 * row by row, and GetDisplayCellControllerAt and every reuse method depend on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BellaRo.Utilities;

/// <summary>
/// Cells stay empty until ReloadAllCellControllers runs; the test subclass calls it in Start.
/// </summary>
public abstract class JALRATOTableViewController : MonoBehaviour
{
	#region Public delegation declaration

	/// <summary>
	/// Returns the data at a data coordinate, or null when there is none there; a null result is
	/// how the table finds an end of the data, both when probing before a reuse and when ignoring a
	/// selection.
	/// </summary>
	public delegate object JALRATOTableViewGetItemDataAtDelegate(JALRATOTableViewController sender, int row, int col);
	public delegate int JALRATOTableViewGetNumberOfItemsDelegate(JALRATOTableViewController sender);
	public delegate void JALRATOTableViewSelectionDidChangedDelegate(JALRATOTableViewController sender);

	#endregion

	#region Public properties

	/// <summary>
	/// Added to every cell's local position by ResetAllCellsLocalPosition.
	/// </summary>
	public Vector2 offset = Vector2.zero;
	public JALRATOTableViewOrientation Orientation = JALRATOTableViewOrientation.Horizontal;
	/// <summary>
	/// Only the count across the axis that doesn't scroll is read (Rows for horizontal, Columns for
	/// vertical); Awake then overwrites both with the pool's dimensions, so after Awake they hold
	/// the pooled grid size rather than the inspector value.
	/// </summary>
	public int Rows = 1;
	public int Columns = 1;
	/// <summary>
	/// Gaps in local units; they are added to the step used for layout and reuse, but not to the
	/// pool-size calculation in Awake.
	/// </summary>
	public float HSpace = 10f;
	public float VSpace = 10f;
	public JALRATOTableViewSelectionMode SelectionMode = JALRATOTableViewSelectionMode.Single;

	/// <summary>
	/// Assign the cell controller prefab which is subclass of JALRATOTableViewCellController
	/// </summary>
	public GameObject CellControllerPrefab;

	/// <summary>
	/// It is mandatory to assign delegate function that shall return data related to specific cell-index (row, col) for this table view controller
	/// </summary>
	public JALRATOTableViewGetItemDataAtDelegate TableViewGetItemDataAt = null;
	public JALRATOTableViewGetNumberOfItemsDelegate TableViewGetNumberOfItems = null;
	public JALRATOTableViewSelectionDidChangedDelegate TableViewSelectionDidChanged = null;

	/// <summary>
	/// Read only by ReloadAllCellControllers in horizontal mode, and only when the whole content is
	/// narrower than the clip region.
	/// </summary>
	public JALRATOTableViewAlignment HAlignmentCellsIfContentIsFit = JALRATOTableViewAlignment.Center;

	#endregion

	#region Protected properties

	/// <summary>
	/// Pooled cells in on-screen order, row by row: slot = row * mNumberOfDisplayCellColumns + col.
	/// The reuse methods reorder the list so this holds after every recycle, while the controllers'
	/// Row and Col hold data coordinates.
	/// </summary>
	protected List<GameObject> mTableViewCellGameObjects = null;
	/// <summary>
	/// Same controllers in the order of the last ResetAllCellsLocalPosition; it is searched by data
	/// Row/Col, so its order doesn't have to follow recycling.
	/// </summary>
	protected List<JALRATOTableViewCellController> mCachedTableViewCellControllers = null;

	#endregion

	#region Private properties

	private Transform mCachedTransform = null;
	private UIPanel mCachedUIPanel = null;
	private UIScrollView mCachedScrollView = null;

	private float mLeftBoundary = 0f;
	private float mRightBoundary = 0f;
	private float mCellControllerWidth = 0f;
	private float mCellControllerHeight = 0f;
	private float mCellControllerWidthInWorldSpace = 0f;
	private float mCellControllerHeightInWorldSpace = 0f;
	/// <summary>
	/// Local position seen by the previous Update; the difference shows whether the content moved
	/// this frame and in which direction.
	/// </summary>
	private Vector3 mLastTransformLocalPosition;

	/// <summary>
	/// Pool dimensions fixed in Awake; a recycled line's data index shifts by exactly these counts.
	/// </summary>
	private int mNumberOfDisplayCellColumns = 0;
	private int mNumberOfDisplayCellRows = 0;
	private int mNumberOfDisplayCells = 0;

	/// <summary>
	/// Inspector triggers: each flag set to true fires one reuse on the next Update in the matching
	/// orientation, then clears itself.
	/// </summary>
	public bool DebugReuseLeftmost = false;
	public bool DebugReuseRightmost = false;
	public bool DebugReuseTopmost = false;
	public bool DebugReuseBottommost = false;

	/// <summary>
	/// Cache for GetUIPanelClippingBoundsInWorldSpace, valid while the flag below is false.
	/// </summary>
	private Bounds __mUIPanelClippingBoundInWorldSpace = new Bounds();
	private bool mShouldRecalculateUIPanelClippingBoundInWorldSpace = false;

	/// <summary>
	/// Data coordinates, so a selection survives its cell being recycled; the second list is
	/// scratch space, cleared and refilled on each selection change.
	/// </summary>
	private List<JALRATOTableViewCell> mSelectedCells = null;
	private List<JALRATOTableViewCell> mCachedCellsForDeselection = null;

	#endregion

	#region Core unity methods

	/// <summary>
	/// Example of the pool size: a clip width of 500 and a cell width of 120 give floor(4.16) + 2 =
	/// 6 columns, and with Rows at 2 the pool holds 12 cells; the two extra lines leave room for
	/// partly visible cells at both edges.
	/// </summary>
	protected virtual void Awake()
	{
		mCachedTransform = transform;
		mCachedUIPanel = gameObject.GetComponent<UIPanel>();
		mCachedScrollView = gameObject.GetComponent<UIScrollView>();

		if (mCachedUIPanel == null || mCachedScrollView == null)
		{
			Debug.LogError("Require both UIPanel and UIScrollView Component");
			Destroy(gameObject);
		}

		// Locks the scroll view to the table's axis, so Update tracks only one coordinate.
		if (this.Orientation == JALRATOTableViewOrientation.Horizontal)
		{
			mCachedScrollView.movement = UIScrollView.Movement.Horizontal;
		}
		else if (this.Orientation == JALRATOTableViewOrientation.Vertical)
		{
			mCachedScrollView.movement = UIScrollView.Movement.Vertical;
		}

		mSelectedCells = new List<JALRATOTableViewCell>(5);
		mCachedCellsForDeselection = new List<JALRATOTableViewCell>(5);

		// finalClipRegion holds the center in x,y and the size in z,w, in the panel's local space.
		float uiPanelClippingWidth = mCachedUIPanel.finalClipRegion.z;
		float uiPanelClippingHeight = mCachedUIPanel.finalClipRegion.w;

		mLeftBoundary = mCachedUIPanel.finalClipRegion.x - uiPanelClippingWidth / 2;
		mRightBoundary = mCachedUIPanel.finalClipRegion.x + uiPanelClippingWidth / 2;
		
		// This first instance is both the measuring sample and pool cell 0; its collider is read
		// before it is parented under this panel.
		GameObject tableViewCellGameObject = GameObject.Instantiate(CellControllerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		// Considering initial table view may be at the middle of UIPanel, half of the cells shall be calculated by default
		mCellControllerWidth = tableViewCellGameObject.GetComponent<Collider>().bounds.size.x;
		mCellControllerHeight = tableViewCellGameObject.GetComponent<Collider>().bounds.size.y;

		int numberOfDisplayCells = 0;
		int numberOfDisplayCellRows = 1;
		int numberOfDisplayCellColumns = 1;

		if (this.Orientation == JALRATOTableViewOrientation.Horizontal)
		{
			numberOfDisplayCellColumns = Mathf.FloorToInt(uiPanelClippingWidth / mCellControllerWidth) + 2;
			numberOfDisplayCellRows = this.Rows;
			numberOfDisplayCells = numberOfDisplayCellColumns * this.Rows;
		}
		else if (this.Orientation == JALRATOTableViewOrientation.Vertical)
		{
			numberOfDisplayCellRows = Mathf.FloorToInt(uiPanelClippingHeight / mCellControllerHeight) + 2;
			numberOfDisplayCellColumns = this.Columns;
			numberOfDisplayCells = numberOfDisplayCellRows * this.Columns;
		}

		// From here on, Rows and Columns equal the pool dimensions, which the reuse methods read
		// as their loop counts.
		this.Rows = numberOfDisplayCellRows;
		this.Columns = numberOfDisplayCellColumns;

		mNumberOfDisplayCellColumns = numberOfDisplayCellColumns;
		mNumberOfDisplayCellRows = numberOfDisplayCellRows;
		mNumberOfDisplayCells = numberOfDisplayCells;

		mTableViewCellGameObjects = new List<GameObject>(numberOfDisplayCells);
		mCachedTableViewCellControllers = new List<JALRATOTableViewCellController>(numberOfDisplayCells);
		mTableViewCellGameObjects.Add(tableViewCellGameObject);
		// Starts at 1 because the sample instance already fills slot 0.
		for (int i = 1; i < numberOfDisplayCells; ++i)
		{
			tableViewCellGameObject = GameObject.Instantiate(CellControllerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			mTableViewCellGameObjects.Add(tableViewCellGameObject);
		}

		ResetAllCellsLocalPosition();
		mShouldRecalculateUIPanelClippingBoundInWorldSpace = true;
	}

	/// <summary>
	/// Places the pool slots on a grid around offset and resets each controller's Row/Col to its
	/// slot, so data coordinates restart at (0,0). Example with a cell width of 120, 6 columns and
	/// an HSpace of 10: initXPos is 720, so column 0 sits at x = -360 and column 1 at -230, before
	/// offset.
	/// </summary>
	private void ResetAllCellsLocalPosition()
	{
		// 行和列的顺序很重要，不能搞错
		// row 0, 1, 2, ... 表示竖着排
		// col 0, 1, 2, ... 表示横着排
		// index          表示所有数据的顺序，0, 1, 2, 3 ..... 表示先横着排，在竖着排
		float initYPos = mCellControllerHeight * mNumberOfDisplayCellRows;
		float initXPos = mCellControllerWidth * this.mNumberOfDisplayCellColumns;

		int mNumberOfDisplayCells = this.mNumberOfDisplayCells;
		int mNumberOfDisplayCellColumns = this.mNumberOfDisplayCellColumns;

		GameObject tableViewCellGameObject = null;
		// The cached controller list is filled only here, in pool order.
		mCachedTableViewCellControllers.Clear();

		for (int i = 0; i < mNumberOfDisplayCells; ++i)
		{
			int col = i % mNumberOfDisplayCellColumns;
			int row = i / mNumberOfDisplayCellColumns;

			tableViewCellGameObject = mTableViewCellGameObjects[i];
			// Parented under this transform so the cells move with the scrolled content; the scale
			// is reset after parenting.
			tableViewCellGameObject.transform.parent = this.transform;
			tableViewCellGameObject.transform.localScale = Vector3.one;
			// When horizontal layout (in scroll view too), positive means right
			// When vertical layout (in scroll view too), positive means up
			tableViewCellGameObject.transform.localPosition =
				new Vector3(offset.x, offset.y, 0f) +
				new Vector3(col * (mCellControllerWidth + this.HSpace) - initXPos / 2, initYPos / 2 - row * (mCellControllerHeight + this.VSpace), 0f);

			JALRATOTableViewCellController cellController = tableViewCellGameObject.GetComponent<JALRATOTableViewCellController>();
			cellController.TableView = this;

			cellController.Row = row;
			cellController.Col = col;

			mCachedTableViewCellControllers.Add(cellController);
		}

		// Records the position so that Update doesn't read the layout or a reload as a scroll.
		mLastTransformLocalPosition = mCachedTransform.localPosition;
	}

	/// <summary>
	/// Runs after Awake and before the first Update; Update's reuse thresholds use the world-space
	/// cell sizes computed here.
	/// </summary>
	protected virtual void Start()
	{
		mCachedScrollView.ResetPosition();
		// Set to zero rather than read back, so if ResetPosition moved the content, the first
		// Update treats that as movement.
		mLastTransformLocalPosition = Vector3.zero;
		Vector3 vector = new Vector3(mCellControllerWidth, mCellControllerHeight, 0f);
		vector = Utility.ConvertScaleFromLocalToWorldSpace(vector, mCachedTransform.parent);
		mCellControllerWidthInWorldSpace = vector.x;
		mCellControllerHeightInWorldSpace = vector.y;

		bool isDestroy = false;
		if (TableViewGetItemDataAt == null)
		{
			Debug.LogError("TableViewGetItemDataAt delegate is not set up");
			isDestroy = true;
		}
		if (TableViewGetNumberOfItems == null)
		{
			Debug.LogError("TableViewGetNumberOfItems delegate is not set up");
			isDestroy = true;
		}

		// Destroy is deferred to the end of the frame, so code after base.Start in a subclass
		// still runs this frame.
		if (isDestroy)
		{
			Debug.LogError("Destroy self due to Unassigned delegate");
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The automatic checks recycle at most one row or column per frame, so a fast fling catches up
	/// over several frames.
	/// </summary>
	protected virtual void Update()
	{
		if (this.Orientation == JALRATOTableViewOrientation.Horizontal)
		{
			// Negative deltaX means the content moved left, towards higher column indices.
			float deltaX = mCachedTransform.localPosition.x - mLastTransformLocalPosition.x;
			if (deltaX != 0f)
			{
				// BUG: While UIScrollView is dragging, it will continuously cast ScrollView output as UIPanel localPosition
				// and simultaneously jump to other direction
				// Therefore, must check rightmost cell in wrold space to determine whether should start Reuse
				Bounds boundsOfUIScrollViewInWorldSpace = GetScrollViewBoundsInWorldSpace();
				Bounds boundsOfUIPanelClippingInWorldSpace = GetUIPanelClippingBoundsInWorldSpace();

				// Dragging to the left and content's x position is larger than UIScrollView's x position
				// This just means that dragging direction is to the left and our cells may not dare to entered the Table view area
				bool isStartReuseLeftmost = false;
				if (deltaX < 0f)
				{
					// The content's left edge lying more than one cell width beyond the clip's
					// left edge means the leftmost pool column is out of view. Each row is asked
					// for data at leftmost Col + N - 1, and a non-null answer from any row is
					// enough to recycle.
					if (boundsOfUIScrollViewInWorldSpace.min.x < boundsOfUIPanelClippingInWorldSpace.min.x)
					{
						// Calculate remain distance from rightmostCell to rightBoundary
						deltaX = boundsOfUIPanelClippingInWorldSpace.min.x - boundsOfUIScrollViewInWorldSpace.min.x;
						if (deltaX > mCellControllerWidthInWorldSpace)
						{
							for (int i = 0; i < mNumberOfDisplayCellRows; ++i)
							{
								JALRATOTableViewCellController tempCellController = GetDisplayCellControllerAt(i, 0);
								int row = tempCellController.Row;
								int col = tempCellController.Col;

								object returnVariable = TableViewGetItemDataAt(this, row, col + mNumberOfDisplayCellColumns - 1);
								if (returnVariable != null)
								{
									isStartReuseLeftmost = true;
									break;
								}
							}
							if (isStartReuseLeftmost) ReuseLeftmostColumn();
						}
					}
				}
				else if (deltaX > 0f)
				{
					// Moving right uses a threshold of only 0.2 of a cell width (0.1 world units
					// for a cell 0.5 wide), so a column is brought back as soon as a gap opens,
					// provided some row has data at leftmost Col - 1.
					if (boundsOfUIScrollViewInWorldSpace.min.x > boundsOfUIPanelClippingInWorldSpace.min.x)
					{
						// Calculate remain distance from leftmostCell to leftBoundary
						deltaX = boundsOfUIScrollViewInWorldSpace.min.x - boundsOfUIPanelClippingInWorldSpace.min.x;
						if (deltaX > 0.2f * mCellControllerWidthInWorldSpace)
						{
							for (int i = 0; i < mNumberOfDisplayCellRows; ++i)
							{
								JALRATOTableViewCellController tempCellController = GetDisplayCellControllerAt(i, 0);
								int row = tempCellController.Row;
								int col = tempCellController.Col;

								object returnVariable = TableViewGetItemDataAt(this, row, col - 1);
								if (returnVariable != null)
								{
									isStartReuseLeftmost = true;
									break;
								}
							}
							if (isStartReuseLeftmost) ReuseRightmostColumn();
						}
					}
				}

				// Only x is recorded, and only when it changed.
				mLastTransformLocalPosition.x = mCachedTransform.localPosition.x;
			}
		}
		else if (this.Orientation == JALRATOTableViewOrientation.Vertical)
		{
			// No sign test here: the content's top edge against the clip's top edge decides the
			// direction.
			float deltaY = mCachedTransform.localPosition.y - mLastTransformLocalPosition.y;
			if (deltaY != 0f)
			{
				Bounds boundsOfUIScrollViewInWorldSpace = GetScrollViewBoundsInWorldSpace();
				Bounds boundsOfUIPanelClippingInWorldSpace = GetUIPanelClippingBoundsInWorldSpace();

				bool isStartReuseNext = false;
				// The content top rising more than a cell height above the clip top means the top
				// pool row has scrolled out; each column is probed at top Row + M - 1.
				if (boundsOfUIScrollViewInWorldSpace.max.y > boundsOfUIPanelClippingInWorldSpace.max.y)
				{
					deltaY = boundsOfUIScrollViewInWorldSpace.max.y - boundsOfUIPanelClippingInWorldSpace.max.y;
					if (deltaY > mCellControllerHeightInWorldSpace)
					{
						for (int i = 0; i < mNumberOfDisplayCellColumns; ++i)
						{
							JALRATOTableViewCellController tempCellController = GetDisplayCellControllerAt(0, i);
							int row = tempCellController.Row;
							int col = tempCellController.Col;

							// 向上拖拽，所以是table view index 增加，即下面的row +
							object returnVariable = TableViewGetItemDataAt(this, row + mNumberOfDisplayCellRows - 1, col);
							if (returnVariable != null)
							{
								isStartReuseNext = true;
								break;
							}
						}
						if (isStartReuseNext) ReuseTopmostRow();
					}
				}
				else if (boundsOfUIScrollViewInWorldSpace.max.y < boundsOfUIPanelClippingInWorldSpace.max.y)
				{
					deltaY = boundsOfUIPanelClippingInWorldSpace.max.y - boundsOfUIScrollViewInWorldSpace.max.y;
					if (deltaY > 0.2f * mCellControllerHeightInWorldSpace)
					{
						for (int i = 0; i < mNumberOfDisplayCellColumns; ++i)
						{
							JALRATOTableViewCellController tempCellController = GetDisplayCellControllerAt(0, i);
							int row = tempCellController.Row;
							int col = tempCellController.Col;

							object returnVariable = TableViewGetItemDataAt(this, row - 1, col);
							if (returnVariable != null)
							{
								isStartReuseNext = true;
								break;
							}
						}
						if (isStartReuseNext) ReuseBottommostRow();
					}
				}
			}
			// Recorded every frame in vertical mode, unlike x.
			mLastTransformLocalPosition.y = mCachedTransform.localPosition.y;
		}

		if (this.Orientation == JALRATOTableViewOrientation.Horizontal)
		{
			if (DebugReuseLeftmost)
			{
				DebugReuseLeftmost = false;
				ReuseLeftmostColumn();
			}
			if (DebugReuseRightmost)
			{
				DebugReuseRightmost = false;
				ReuseRightmostColumn();
			}
		}
		else if (this.Orientation == JALRATOTableViewOrientation.Vertical)
		{
			if (DebugReuseTopmost)
			{
				DebugReuseTopmost = false;
				ReuseTopmostRow();
			}
			if (DebugReuseBottommost)
			{
				DebugReuseBottommost = false;
				ReuseBottommostRow();
			}
		}
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Looks up by on-screen slot, not by data coordinate; with 6 columns, (1, 2) gives slot 8.
	/// Only the final index is range-checked, so (0, 6) returns the first cell of row 1.
	/// </summary>
	public JALRATOTableViewCellController GetDisplayCellControllerAt(int row, int col)
	{
		int index = row * mNumberOfDisplayCellColumns + col;
		if (index < 0 || index >= mTableViewCellGameObjects.Count)
		{
			return null;
		}
		return mTableViewCellGameObjects[index].GetComponent<JALRATOTableViewCellController>();
	}

	/// <summary>
	/// Scrolls to the origin, lays out the pool again (data coordinates restart at 0,0), refills
	/// every cell, then aligns the content; the selection is kept.
	/// </summary>
	public void ReloadAllCellControllers()
	{
		mCachedScrollView.MoveAbsolute(new Vector3(0f, 0f, 0f));
		ResetAllCellsLocalPosition();
		mCachedScrollView.ResetPosition();
		// UpdateCellController 可以认为把 UICell 上的文字更新了
		for (int i = 0; i < mTableViewCellGameObjects.Count; ++i)
		{
			JALRATOTableViewCellController cellController = mTableViewCellGameObjects[i].GetComponent<JALRATOTableViewCellController>();
			GetItemDataAndUpdateCellController(cellController);
		}
		mCachedScrollView.ResetPosition();

		// 当 horizontal layout 时，也许一个窗口内显示不尽所有数据，我们可以直接居中或者靠左显示
		if (this.Orientation == JALRATOTableViewOrientation.Horizontal)
		{
			Bounds boundsOfUIScrollViewInWorldSpace = GetScrollViewBoundsInWorldSpace();
			Bounds boundsOfUIPanelClippingInWorldSpace = GetUIPanelClippingBoundsInWorldSpace();

			if (boundsOfUIScrollViewInWorldSpace.size.x < boundsOfUIPanelClippingInWorldSpace.size.x)
			{
				// Only Center and Right move the content; any other value leaves it where
				// ResetPosition put it.
				if (HAlignmentCellsIfContentIsFit == JALRATOTableViewAlignment.Center)
				{
					// The world offset between the centers is turned into local units by dividing
					// by the product of the x scales from this transform up to the root; for
					// example, 0.3 world units under a total scale of 0.0025 becomes a move of
					// 120.
					Vector3 relativeMoveVector = boundsOfUIPanelClippingInWorldSpace.center - boundsOfUIScrollViewInWorldSpace.center;
					relativeMoveVector.y = 0f;
					relativeMoveVector.z = 0f;

					// 世界坐标系移动向量 需要除以父视图的缩放系数，以得到正确相对渲染坐标系的移动向量
					Vector3 parentScaleInXYZ = Vector3.one;
					for (Transform tran = mCachedTransform; tran != null; tran = tran.parent)
					{
						parentScaleInXYZ.x *= tran.localScale.x;
					}
					parentScaleInXYZ.x = 1f / parentScaleInXYZ.x;
					relativeMoveVector.x *= parentScaleInXYZ.x;

					mCachedScrollView.MoveRelative(relativeMoveVector);
				}
				else if (HAlignmentCellsIfContentIsFit == JALRATOTableViewAlignment.Right)
				{
					// Aligns the right edges, then backs off by 0.05 / scale in local units, which
					// is 0.05 world units, from the clip edge.
					Vector3 relativeMoveVector = boundsOfUIPanelClippingInWorldSpace.max - boundsOfUIScrollViewInWorldSpace.max;
					relativeMoveVector.y = 0f;
					relativeMoveVector.z = 0f;

					// 世界坐标系移动向量 需要除以父视图的缩放系数，以得到正确相对渲染坐标系的移动向量
					Vector3 parentScaleInXYZ = Vector3.one;
					for (Transform tran = mCachedTransform; tran != null; tran = tran.parent)
					{
						parentScaleInXYZ.x *= tran.localScale.x;
					}
					parentScaleInXYZ.x = 1f / parentScaleInXYZ.x;
					relativeMoveVector.x *= parentScaleInXYZ.x;

					// 距离右边一段距离，不靠最右边
					relativeMoveVector.x -= 0.05f * parentScaleInXYZ.x;

					mCachedScrollView.MoveRelative(relativeMoveVector);
				}
			}
		}
	}

	/// <summary>
	/// Matches on the controller's data Row/Col with a linear scan, so the answer follows the data,
	/// not the pooled cell.
	/// </summary>
	public bool IsSelected(JALRATOTableViewCellController cellController)
	{
		int row = cellController.Row;
		int col = cellController.Col;
		for (int i = 0; i < mSelectedCells.Count; ++i)
		{
			JALRATOTableViewCell temp = mSelectedCells[i];
			if (temp.Row == row && temp.Column == col)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A cell whose data is null is ignored, with no refresh and no event. In Single mode,
	/// selecting the cell already selected keeps it selected; MultiSelect adds or removes it.
	/// </summary>
	public void SelectCell(JALRATOTableViewCellController cellController)
	{
		mCachedCellsForDeselection.Clear();

		int row = cellController.Row;
		int col = cellController.Col;
		// Generate cell
		JALRATOTableViewCell addedCell = default, tempCell = default;
		tempCell = new JALRATOTableViewCell() {
			Row = row,
			Column = col
		};
		addedCell = tempCell;

		object returnVariable = TableViewGetItemDataAt(this, row, col);
		if (returnVariable == null)
		{
			return;
		}

		if (this.SelectionMode == JALRATOTableViewSelectionMode.Single)
		{
			// The previous selection goes to the scratch list so those cells can be redrawn as
			// unselected below.
			mCachedCellsForDeselection.AddRange(mSelectedCells);
			mSelectedCells.Clear();
			mSelectedCells.Add(addedCell);
		}
		else if (this.SelectionMode == JALRATOTableViewSelectionMode.MultiSelect)
		{
			int deselectedIndex = -1;
			for (int i = 0; i < mSelectedCells.Count; ++i)
			{
				tempCell = mSelectedCells[i];
				if (tempCell.Row == row && mSelectedCells[i].Column == col)
				{
					deselectedIndex = i;
					break;
				}
			}
			if (deselectedIndex >= 0)
			{
				// Deselect cell
				mCachedCellsForDeselection.Add(mSelectedCells[deselectedIndex]);
				mSelectedCells.RemoveAt(deselectedIndex);
			}
			else
			{
				// Select cell
				mSelectedCells.Add(addedCell);
			}
		}

		// A deselected cell may be off screen; GetCellControllerBy then returns null and the
		// refresh skips it, and it draws correctly once recycled, because state is read from
		// mSelectedCells.
		for (int i = 0; i < mCachedCellsForDeselection.Count; ++i)
		{
			int rowOfDeselectedCell = mCachedCellsForDeselection[i].Row;
			int colOfDeselectedCell = mCachedCellsForDeselection[i].Column;
			JALRATOTableViewCellController deselectionCellController = GetCellControllerBy(rowOfDeselectedCell, colOfDeselectedCell);
			GetItemDataAndUpdateCellController(deselectionCellController);
		}

		// 不一定是点击了 前面取得的 cellController
		GetItemDataAndUpdateCellController(cellController);

		// Fires for every accepted selection, including a Single-mode reselect of the same cell.
		if (TableViewSelectionDidChanged != null)
		{
			TableViewSelectionDidChanged(this);
		}
	}

	/// <summary>
	/// Redraws whichever cleared cells are on screen; passing false skips the change callback.
	/// </summary>
	public void DeselectAll(bool isFireSelectionDidChangedEvent = true)
	{
		mCachedCellsForDeselection.Clear();
		mCachedCellsForDeselection.AddRange(mSelectedCells);
		mSelectedCells.Clear();

		for (int i = 0; i < mCachedCellsForDeselection.Count; ++i)
		{
			int rowOfDeselectedCell = mCachedCellsForDeselection[i].Row;
			int colOfDeselectedCell = mCachedCellsForDeselection[i].Column;
			JALRATOTableViewCellController deselectionCellController = GetCellControllerBy(rowOfDeselectedCell, colOfDeselectedCell);
			GetItemDataAndUpdateCellController(deselectionCellController);
		}

		if (isFireSelectionDidChangedEvent)
		{
			if (TableViewSelectionDidChanged != null)
			{
				TableViewSelectionDidChanged(this);
			}
		}
	}

	/// <summary>
	/// Returns the pooled controller currently showing a data coordinate, or null. Searching the
	/// cached list works because recycling updates Row/Col on the same controller objects.
	/// </summary>
	public JALRATOTableViewCellController GetCellControllerBy(int cellRow, int cellColumn = 0)
	{
		for (int i = 0; i < mCachedTableViewCellControllers.Count; ++i)
		{
			if (mCachedTableViewCellControllers[i].Row == cellRow
				&& mCachedTableViewCellControllers[i].Col == cellColumn)
			{
				return mCachedTableViewCellControllers[i];
			}
		}
		return null;
	}

	public int GetNumberOfSelectedCells()
	{
		return mSelectedCells.Count;
	}

	/// <summary>
	/// No range check: index must be below GetNumberOfSelectedCells(), or the List indexer throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public JALRATOTableViewCell GetSelectedCellsAt(int index)
	{
		return mSelectedCells[index];
	}

	#endregion

	#region Private methods

	// 排列顺序是从左到右 从上到下

	// Reuse the leftmost column
	// There is a very probable bug: table view mechanism is not natively touch scrolling view, but by normalizedPosition
	// and finalClippingBox. Therefore, when reusing leftmost column, it will not move the view to a proper position and
	// result in auto scroll view to origin.
	private void ReuseLeftmostColumn()
	{
		// Moves the first slot of every row to the end of that row and adds N to its data column;
		// this relies on Rows equalling mNumberOfDisplayCellRows, which Awake sets.
		int row = this.Rows;
		GameObject[] temp = new GameObject[row];
		float newX = mTableViewCellGameObjects[mNumberOfDisplayCellColumns - 1].transform.localPosition.x;
		newX += this.mCellControllerWidth + this.HSpace;

		// Collected before any removal, because each Remove shifts the later indices.
		for (int i = 0; i < row; ++i)
		{
			temp[i] = mTableViewCellGameObjects[i * mNumberOfDisplayCellColumns];
		}

		for (int j = 0; j < row; ++j)
		{
			Vector3 cachedV = temp[j].transform.localPosition;
			cachedV.x = newX;
			temp[j].transform.localPosition = cachedV;

			mTableViewCellGameObjects.Remove(temp[j]);
		}

		// After the removals each row holds N - 1 cells, so inserting at k*N + N - 1 in ascending
		// k fills each row's last slot in turn. Example with N = 6 and 2 rows: 12 cells become 10,
		// the inserts land at 5 and 11, and Col 0 becomes 6.
		for (int k = 0; k < row; ++k)
		{
			int index = k * mNumberOfDisplayCellColumns + mNumberOfDisplayCellColumns - 1;
			mTableViewCellGameObjects.Insert(index, temp[k]);
			JALRATOTableViewCellController cellController = temp[k].GetComponent<JALRATOTableViewCellController>();
			cellController.Col += mNumberOfDisplayCellColumns;
			GetItemDataAndUpdateCellController(cellController);
		}
		// Marks the content bounds for recalculation; Update compares them on the next frame.
		mCachedScrollView.InvalidateBounds();

		temp = null;
	}

	// Reuse the rightmost column
	private void ReuseRightmostColumn()
	{
		// Mirror of ReuseLeftmostColumn: the last slot of each row moves one step left of slot 0
		// and to the front of its row, and its data column drops by N.
		int row = this.Rows;
		GameObject[] temp = new GameObject[row];
		float newX = mTableViewCellGameObjects[0].transform.localPosition.x;
		newX -= mCellControllerWidth + this.HSpace;

		for (int i = 0; i < row; ++i)
		{
			temp[i] = mTableViewCellGameObjects[i * mNumberOfDisplayCellColumns + mNumberOfDisplayCellColumns - 1];
		}

		for (int j = 0; j < row; ++j)
		{
			Vector3 cachedV = temp[j].transform.localPosition;
			cachedV.x = newX;
			temp[j].transform.localPosition = cachedV;
			
			mTableViewCellGameObjects.Remove(temp[j]);
		}

		for (int k = 0; k < row; ++k)
		{
			int index = k * mNumberOfDisplayCellColumns;
			mTableViewCellGameObjects.Insert(index, temp[k]);
			JALRATOTableViewCellController cellController = mTableViewCellGameObjects[index].GetComponent<JALRATOTableViewCellController>();
			cellController.Col -= mNumberOfDisplayCellColumns;
			GetItemDataAndUpdateCellController(cellController);
		}
		mCachedScrollView.InvalidateBounds();

		temp = null;
	}

	/// <summary>
	/// Moves the first Columns slots (the top row) one step below the last cell and adds M to their
	/// data row; numberOfCells counts down to the size after removal, so the inserts append in
	/// column order.
	/// </summary>
	private void ReuseTopmostRow()
	{
		int cols = this.Columns;
		int numberOfCells = mTableViewCellGameObjects.Count;
		GameObject[] temp = new GameObject[cols];
		float newY = mTableViewCellGameObjects[numberOfCells - 1].transform.localPosition.y;
		newY -= (mCellControllerHeight + this.VSpace);

		for (int i = 0; i < cols; ++i)
		{
			temp[i] = mTableViewCellGameObjects[i];
		}

		for (int i = 0; i < cols; ++i)
		{
			Vector3 cachedV = temp[i].transform.localPosition;
			cachedV.y = newY;
			temp[i].transform.localPosition = cachedV;
			
			mTableViewCellGameObjects.Remove(temp[i]);
			--numberOfCells;
		}

		for (int k = 0; k < cols; ++k)
		{
			mTableViewCellGameObjects.Insert(numberOfCells + k, temp[k]);
			JALRATOTableViewCellController cellController = temp[k].GetComponent<JALRATOTableViewCellController>();
			cellController.Row += mNumberOfDisplayCellRows;
			GetItemDataAndUpdateCellController(cellController);
		}
		mCachedScrollView.InvalidateBounds();

		temp = null;
	}
	
	/// <summary>
	/// Mirror of ReuseTopmostRow: the last row moves one step above slot 0 and to the front of the
	/// list, and its data row drops by M.
	/// </summary>
	private void ReuseBottommostRow()
	{
		int cols = this.Columns;
		int numberOfCells = mTableViewCellGameObjects.Count;
		GameObject[] temp = new GameObject[cols];
		float newY = mTableViewCellGameObjects[0].transform.localPosition.y;
		newY += (mCellControllerHeight + this.VSpace);
		
		for (int i = 0; i < cols; ++i)
		{
			temp[i] = mTableViewCellGameObjects[numberOfCells - cols + i];
		}
		
		for (int i = 0; i < cols; ++i)
		{
			Vector3 cachedV = temp[i].transform.localPosition;
			cachedV.y = newY;
			temp[i].transform.localPosition = cachedV;
			
			mTableViewCellGameObjects.Remove(temp[i]);
		}
		
		for (int k = 0; k < cols; ++k)
		{
			mTableViewCellGameObjects.Insert(k, temp[k]);
			JALRATOTableViewCellController cellController = temp[k].GetComponent<JALRATOTableViewCellController>();
			cellController.Row -= mNumberOfDisplayCellRows;
			GetItemDataAndUpdateCellController(cellController);
		}
		
		mCachedScrollView.InvalidateBounds();
		
		temp = null;
	}

	/// <summary>
	/// A null controller (coordinate not on screen) returns false. UpdateContent runs even for null
	/// data so the cell can hide itself; the return value says whether data exists, and the callers
	/// here ignore it.
	/// </summary>
	private bool GetItemDataAndUpdateCellController(JALRATOTableViewCellController cellController)
	{
		if (cellController == null)
		{
			return false;
		}

		int row = cellController.Row;
		int col = cellController.Col;

		object returnVariable = TableViewGetItemDataAt(this, row, col);
		bool isSelected = false;
		for (int i = 0; i < mSelectedCells.Count; ++i)
		{
			if (mSelectedCells[i].Column == col)
			{
				if (mSelectedCells[i].Row == row)
				{
					isSelected = true;
				}
			}
		}
		cellController.UpdateContent(returnVariable, isSelected);

		// Looks like this cell controller and corresponding game object cannot be removed
		// and remain a hole of data. (A hole of data means no actual UIPanel or any other renderings)

		if (returnVariable == null)
		{
			// Cell controller is not always returning item data
			return false;
		}

		return true;
	}

	// Position based on center
	private Bounds GetScrollViewBoundsInWorldSpace()
	{
		Bounds boundsOfUIScrollViewInWorldSpace = mCachedScrollView.bounds;

		// Bounds == WorldSpace
		Vector3 transformedScrollViewCenterPointInWorldSpace = mCachedTransform.TransformPoint(boundsOfUIScrollViewInWorldSpace.center);
		boundsOfUIScrollViewInWorldSpace.center = transformedScrollViewCenterPointInWorldSpace;

		// Use parent's scale factor
		boundsOfUIScrollViewInWorldSpace.size = boundsOfUIScrollViewInWorldSpace.size.ConvertScaleFromLocalToWorldSpace(mCachedTransform.parent);

		return boundsOfUIScrollViewInWorldSpace;
	}

	// Position based on center
	private Bounds GetUIPanelClippingBoundsInWorldSpace()
	{
		// Computed on the first call after Awake and reused for every later call; nothing in this
		// class sets the flag again.
		if (mShouldRecalculateUIPanelClippingBoundInWorldSpace)
		{
			Bounds boundsInWorldSpace = new Bounds();
			
			// Form Bounds in local space
			boundsInWorldSpace.center = new Vector3(mCachedUIPanel.finalClipRegion.x, mCachedUIPanel.finalClipRegion.y, 0f);
			boundsInWorldSpace.size = new Vector3(mCachedUIPanel.finalClipRegion.z, mCachedUIPanel.finalClipRegion.w, 0f);
			
			// Bounds == WorldSpace
			boundsInWorldSpace.center = mCachedTransform.TransformPoint(boundsInWorldSpace.center);
			
			// Use parent's scale factor
			boundsInWorldSpace.size = boundsInWorldSpace.size.ConvertScaleFromLocalToWorldSpace(mCachedTransform.parent);

			__mUIPanelClippingBoundInWorldSpace = boundsInWorldSpace;
			mShouldRecalculateUIPanelClippingBoundInWorldSpace = false;
		}

		return __mUIPanelClippingBoundInWorldSpace;
	}

	/// <summary>
	/// Editor gizmos: red outlines the content bounds and magenta the clip region, both in world
	/// space; nothing is drawn until Awake has cached the scroll view.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (mCachedScrollView == null) return;

		Gizmos.color = Color.red;
		Bounds scrollViewBoundInWorldSpace = GetScrollViewBoundsInWorldSpace();
		Vector3 drawCenter = scrollViewBoundInWorldSpace.center;
		Vector3 drawSize = scrollViewBoundInWorldSpace.size;
		// Default wireframe has its z axis equals to 1
		// Hence we cannot scale z axis
		drawSize.z = 0f;
		// Scale it for more visible wire frame
		drawSize *= 0.975f;

		Gizmos.DrawWireCube(drawCenter, drawSize);

		Gizmos.color = Color.magenta;
		Bounds uiPanelClippingInWorldSpace = GetUIPanelClippingBoundsInWorldSpace();
		drawCenter = uiPanelClippingInWorldSpace.center;
		drawSize = uiPanelClippingInWorldSpace.size;
		drawSize.z = 0f;
		drawSize *= 0.975f;

		Gizmos.DrawWireCube(drawCenter, drawSize);
	}

	#endregion
}
