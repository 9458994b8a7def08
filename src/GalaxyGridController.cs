/*
 * Keeps the visible part of one GalaxyGrid loaded as pooled cell objects. ReloadArea turns a view
 * rectangle into a range of cell rows and columns and fades a per-grid copy of the beacon material
 * with zoom. It returns cells outside the range to the controller's pool and builds the missing
 * ones with generated and static beacons. Cells maps each cell id to its live cell.
 */
using UnityEngine;
using System.Collections.Generic; // For list

using BellaRo;
using BellaRo.Utilities;

public class GalaxyGridController : MonoBehaviour 
{
	/// <summary>
	/// Stores All the cell controller in this grid. 
	/// </summary>
	public KeyList<int, GalaxyCellController> Cells;
	
	// Beacon controller take over this reference
	internal Material mBeaconMaterial;
	
	
	public GalaxyGrid Grid;

	Transform mBody;
	int mLeftColumn, mRightColumn, mTopRow, mBottomRow;

    public float Alpha;
    private float mAlpha = 1.0f;

	public void Awake ()
	{
		Cells = new KeyList<int, GalaxyCellController>();

        if (GalaxyController.Current != null)
        {
            // Each grid gets its own copy of the material, so changing its alpha does not affect
            // other grids. OnDestroy destroys this copy.
            this.mBeaconMaterial = (Material)Instantiate(GalaxyController.Current.BeaconMaterial);
        }

		mBody = transform;
	}

    public void OnDestroy()
    {
        if (this.mBeaconMaterial != null)
        {
            DestroyImmediate(this.mBeaconMaterial);
        }
        this.mBeaconMaterial = null;
    }

    public void OnDrawGizmos()
    {
        if (Grid == null)
        {
            return;
        }
        
        Color c = Color.white;
        c.a = Alpha;
        Gizmos.color = c;

        int toRight = mRightColumn + 1;
        int bottomRow = mBottomRow + 1;
        // Draws the lines of the cell range loaded by the last ReloadArea, scaled by 0.03 to world
        // units.
        Vector3 topleft = new Vector3(mLeftColumn*Grid.CellSize*0.03f, mTopRow*Grid.CellSize*0.03f);
        Vector3 bottomright = new Vector3(toRight*Grid.CellSize*0.03f, bottomRow*Grid.CellSize*0.03f);

        for (int col = mLeftColumn; col <= toRight; ++col)
        {
            float u = col * Grid.CellSize * 0.03f;
            Gizmos.DrawLine(new Vector3(u, topleft.y), new Vector3(u, bottomright.y));
        }

        for (int row = mTopRow; row <= bottomRow; ++row)
        {
            float v = row * Grid.CellSize * 0.03f;
            Gizmos.DrawLine(new Vector3(topleft.x, v), new Vector3(bottomright.x, v));
        }
    }

    /// <summary>
    /// Destroy the cell, and
    /// release the resource without destroying it
    /// </summary>
    /// <param name="cell"></param>
    private void DestroyCell(GalaxyCellController cell)
    {
        // Removing the id from Cells lets ReloadArea take a cell for this id from the pool again
        // later.
        cell.OnDestroyCell();
        cell.gameObject.SetActive(false);
        GalaxyController.Current.EnqueueCell(cell);
        Cells.Remove(cell.CellId);
    }

    private void ReloadAlpha()
    {
        if (this.mBeaconMaterial == null)
        {
            return;
        }

        // Skips the material write when the alpha has not changed since the last call.
        if (this.mAlpha == this.Alpha)
        {
            return;
        }
        this.mAlpha = Alpha;
        Color lc = this.mBeaconMaterial.color;
        lc.a = this.mAlpha;
        this.mBeaconMaterial.color = lc;
    }

	/// <summary>
	/// Destroy all cell inside the grid.
	/// Collect the prefab for later reuse. 
	/// </summary>
	public void UnloadAllCells()
	{
		// Iterates backwards because DestroyCell removes each entry from Cells.
		for (int i = Cells.Count - 1; i >= 0; --i)
		{
			GalaxyCellController cell = Cells.ElementAt(i);
            this.DestroyCell(cell);
		}
	}
	
	
	/// <summary>
	/// Reloads the area.
	/// Load/Unload specified cell based on the given area info
	/// </summary>
	/// <param name="area"> X = center.x, Y = center.y, Z = width, W = height</param>
	public void ReloadArea (Vector4 area)
	{
        // Alpha is 1 when the view width is at most one cell and 0 at five cells or wider. With
        // CellSize 100, a width of 300 gives (300-500)/(100-500) = 0.5. At 0 every cell is
        // unloaded.
        float alpha = Mathf.Clamp01(Mathf.InverseLerp(Grid.CellSize * 5, Grid.CellSize, area.z));
        this.Alpha = alpha;
        this.ReloadAlpha();

        if (alpha <= 0.0f)
        {
            for (int i = Cells.Count-1; i >= 0; --i)
            {
                GalaxyCellController cell = Cells.ElementAt(i);
                this.DestroyCell(cell);
            }
            return;
        }

		float halfW = area.z/2;
		float halfH = area.w/2;

        // The float edge is cast to int before the integer division. A centre x of 250 and a width
        // of 300 give columns 100/100 = 1 to 400/100 = 4. Right and bottom are clamped to the grid
        // here; left and top are clamped to 0 further down.
        this.mLeftColumn = (int)(area.x - halfW) / Grid.CellSize;
        this.mRightColumn = (int)(area.x + halfW) / Grid.CellSize;
        this.mRightColumn = Mathf.Min(this.Grid.GetNumberOfColumns() - 1, this.mRightColumn);       

        this.mTopRow = (int)(area.y - halfH) / Grid.CellSize;
        this.mBottomRow = (int)(area.y + halfH) / Grid.CellSize;
        this.mBottomRow = Mathf.Min(this.Grid.GetNumberOfRows() - 1, this.mBottomRow);

        if (mLeftColumn + 4 < mRightColumn)
        {
            // If Area Contain more than 5 columns,
            // limit it to 5x5 cells around the focus cell

            int focusColumn = (int)area.x / Grid.CellSize;
            int focusRow = (int)area.y / Grid.CellSize;

            mLeftColumn = focusColumn - 2;
            mRightColumn = focusColumn + 2;
            mTopRow = focusRow - 2;
            mBottomRow = focusRow + 2;
            mRightColumn = Mathf.Min(this.Grid.GetNumberOfColumns() - 1, mRightColumn);
            mBottomRow = Mathf.Min(this.Grid.GetNumberOfRows() - 1, mBottomRow);
        }

        if (mLeftColumn < 0)
        {
            mLeftColumn = 0;
        }

        if (mTopRow < 0)
        {
            mTopRow = 0;
        }

		// Destroy all cells not in area
		for (int i = Cells.Count-1; i >= 0; --i)
		{			
			GalaxyCellController cell = Cells.ElementAt(i);
			
			// Cells already inside the new range are kept as they are, so only newly exposed cells
			// are built below.
			if (mLeftColumn <= cell.Column && cell.Column <= mRightColumn && mTopRow <= cell.Row && cell.Row <= mBottomRow) 
			{
				continue;		
			}
            this.DestroyCell(cell);

		}
		
		// Add new cell
		for (int row = mTopRow; row <= mBottomRow; ++row)
		{
			for (int col = mLeftColumn; col <= mRightColumn; ++col)
			{
				int cellId = Grid.GetCellId(row, col);
				GalaxyCellController cell;
				
				// New cells come from the pool at this object's position, then are parented here
				// with zero local offset.
				if (!Cells.TryGetValue(cellId, out cell))
				{
					/// When TryGetValue() return false - Means the galaxy cell has not been instantiated/created
					
					cell = GalaxyController.Current.DequeueOrInstantiateCell(mBody.position, Quaternion.identity);
                    cell.GridController = this;
					cell.gameObject.SetActive(true);
					cell.CellId = cellId;
					cell.CellSize = Grid.CellSize;
					cell.Row = row;
					cell.Column = col;
                    cell.ReloadVisibility();
                    cell.ReloadAlpha();

					Transform tr = cell.transform;
					tr.parent = mBody;
					tr.localPosition = Vector3.zero;
					int totalBeacons = Grid.GetCellTotalBeacons(cellId);
					for (int iBeacon = 0; iBeacon < totalBeacons; ++iBeacon)
					{						
						Beacon bc = Grid.GetCellBeacon(cellId, iBeacon);						
						Vector3 pos = new Vector3(bc.x * 0.03f, bc.y * 0.03f, 0);
						// Generated beacons are added first, then the cell's static beacons, whose
						// object names get a [STATIC] marker.
						cell.AddBeacon(bc, pos);
					}

                    List<Beacon> additionalBeacons = StaticBeaconManager.Current.GetAdditionalBeacons(cellId);
                    if (additionalBeacons != null)
                    {
                        for (int iBeacon = 0; (iBeacon < additionalBeacons.Count); ++iBeacon)
                        {
                            Beacon bc = additionalBeacons[iBeacon];
                            Vector3 pos = new Vector3(bc.x * 0.03f, bc.y * 0.03f, 0);
                            BeaconController newBC = cell.AddBeacon(bc, pos);
                            newBC.gameObject.name += "[STATIC] ";
                        }
                    }

					// The cell is registered last, so it enters Cells only after all its beacons
					// are added.
					Cells.Add(cellId, cell);
				}
			}
		}
	}
	
	
}
