/*
 * Lays out a 1500-unit square galaxy as a grid of cells and derives each beacon in a cell from the
 * grid seed, the cell id and the beacon index. Cell ids map to a row and column and back. Each
 * cell is split into square sub-cells, and the beacon index picks the sub-cell in which that
 * beacon is jittered. Indices 7, 10, 25 and 28 get a forced star seed in every cell, and in cells
 * 0 to 8 they are also re-indexed. The two scan methods walk every cell, either to collect planet
 * beacons including static extras or to tally generated beacons by planet type.
 */
using System.Collections.Generic;
using UnityEngine;
using BellaRo.Utilities;

namespace BellaRo
{
    public class GalaxyGrid
    {
        public int Seed;
        public int CellSize;
        public int BeaconsPerCell;
        public Vector3 Center;
        int mColumns, mRows;

        float mSubCellSize;
        int mNumberOfSubCellRows;
        int mNumberOfSubCellCols;

        /// <summary>
        /// Columns and rows are 1500 / cellSize with integer division, so 100 gives 15x15. The
        /// sub-cell side is CellSize / sqrt(beacons): with 100 and 25 beacons it is 20, giving 5
        /// sub-cell rows and 5 sub-cell columns.
        /// </summary>
        public GalaxyGrid(int cellSize,int seed, int beacons)
        {
            this.CellSize = cellSize;
            this.Seed = seed;
            this.BeaconsPerCell = beacons;
            this.mColumns = 1500 / cellSize;
            this.mRows = mColumns;
            this.mSubCellSize = this.CellSize/Mathf.Sqrt(beacons);
            this.mNumberOfSubCellRows = Mathf.FloorToInt(CellSize/mSubCellSize);
            this.mNumberOfSubCellCols = mNumberOfSubCellRows;
        }

        /// <summary>
        /// Gets how many columns in galaxy grid. 
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfColumns()
        {
            return mColumns;
        }

        public int GetNumberOfRows()
        {            
            return mRows;
        }

        /// <summary>
        /// Different offsets feed Utility.GenerateRandomNumber different inputs derived from the
        /// same grid seed.
        /// </summary>
        public int Generate(int value)
        {
            return BellaRo.Utilities.Utility.GenerateRandomNumber(Seed + value);
        }

        /// <summary>
        /// Gets the cell identifier.  
        /// This method depends only on Column and Row indices. 
        /// </summary>
        /// <returns>The cell identifier.</returns>
        /// <param name="row">Row.</param>
        /// <param name="column">Column.</param>
        public int GetCellId(int row, int column)
        {
            // The id is row-major. With 15 columns, row 2 column 3 is 2*15+3 = 33, and
            // GetCellBeacon recovers row 33/15 = 2 and column 33%15 = 3.
            return row * mColumns + column;
        }

        /// <summary>
        /// Gets the cell identifier.
        /// This method depends on world size. 
        /// This method will calculate row and column from world size automatically.
        /// </summary>
        /// <param name="point">Point.</param>
        public int GetCellId(Vector3 point)
        {
            // Expects galaxy units, the same space as beacon x and y. Coordinates are truncated to
            // integers before the division.
            int row = (int)point.y / CellSize;
            int column = (int)point.x / CellSize;
            return row * mColumns + column;
        }

        /// <summary>
        /// Gets the cell total beacons. 
        /// Current implementation made all cells has the same number of beacons. 
        /// </summary>
        /// <returns>The cell total beacons.</returns>
        /// <param name="cellId">Cell identifier.</param>
        public int GetCellTotalBeacons(int cellId)
        {
            return BeaconsPerCell;
        }

        public Beacon GetCellBeacon(int cellId, int index)
        {
            int row = cellId / mColumns;
            int column = cellId % mColumns;
            
            // Each beacon uses three seed offsets: cellId + index*9 plus 0, 1 and 2. The first
            // becomes the beacon's star seed, and the other two jitter its position.
            int starseed = Generate(cellId + index * 9);
            
            // For testing Special Planet
            if (index == 7 || index == 10 || index == 25 || index == 28)
            {
                starseed = __ForceBeaconTypeToSpecial(starseed);
            }

            int x = 0;
            int y = 0;

            // The index picks a sub-cell in row-major order. With 5 sub-cells per side, index 7 is
            // row 1, column 2, so its corner is (40, 20) for a 20-unit sub-cell. For non-negative
            // generated values, u and v lie in [0,1) and add at most 19 more on each axis.
            int subcellRow = index / this.mNumberOfSubCellRows; 
            int subcellCol = index % this.mNumberOfSubCellCols; 
            float u = (Generate(cellId + index * 9 + 1) % CellSize) / (float)CellSize;
            float v = (Generate(cellId + index * 9 + 2) % CellSize) / (float)CellSize;

            x = Mathf.RoundToInt(subcellCol * this.mSubCellSize);
            y = Mathf.RoundToInt(subcellRow * this.mSubCellSize);
            x += Mathf.FloorToInt(u*this.mSubCellSize);
            y += Mathf.FloorToInt(v*this.mSubCellSize);

            // In cells 0 to 8, indices 7, 10, 25 and 28 are replaced by values from 251 to 254
            // before reaching the Beacon. Cells 0, 2, 6 and 8 use one assignment, cell 4 another,
            // and cells 1, 3, 5 and 7 a third that leaves index 25 as it is. The position has
            // already been computed from the original index.
            if (cellId == 0 || cellId == 2 || 
                cellId == 6 || cellId == 8)
            {
                if (index == 7)
                {
                    index = 254;
                }
                else if (index == 10)
                {
                    index = 251;
                }
                else if (index == 25)
                {
                    index = 251;
                }
                else if (index == 28)
                {
                    index = 252;
                }
            }
            else if (cellId == 4)
            {
                if (index == 7)
                {
                    index = 254;
                }
                else if (index == 10)
                {
                    index = 253;
                }
                else if (index == 25)
                {
                    index = 251;
                }
                else if (index == 28)
                {
                    index = 251;
                }
            }
            else if (cellId == 1 || cellId == 3 ||
                cellId == 5 || cellId == 7)
            {
                if (index == 7)
                {
                    index = 251;
                }
                else if (index == 10)
                {
                    index = 251;
                }
                else if (index == 28)
                {
                    index = 254;
                }
            }
            
            // The position is the cell's origin plus the in-cell offset, in galaxy units.
            return new Beacon(column * CellSize + x, row * CellSize + y, CellSize, index, starseed);
        }

        /// <summary>
        /// Rounds the seed down to a multiple of 16 and adds 15, so its remainder mod 16 becomes
        /// 15: 1234 becomes 1232 + 15 = 1247.
        /// </summary>
        private int __ForceBeaconTypeToSpecial(int starseed)
        {
            starseed -= starseed % 16;
            starseed += 15; // Modulo 16 = 15
            return starseed;
        }

        /// <summary>
        /// Visits every cell and keeps generated beacons whose type is BEACON_PLANET. It also
        /// appends the cell's static additional beacons without filtering them by type.
        /// </summary>
        public Beacon[] GetAllPlanetTypeBeacons()
        {
            List<Beacon> beaconList = new List<Beacon>();
            int numberOfColumns = 1500 / CellSize;
            int numberOfRows = 1500 / CellSize;
            for (int i = 0; i < numberOfColumns; ++i)
            {
                for (int j = 0; j < numberOfRows; ++j)
                {
                    int cellId = GetCellId(j, i);
                    int beaconsTotal = GetCellTotalBeacons(cellId);

                    for (int iBeacon = 0; iBeacon < beaconsTotal; ++iBeacon)
                    {
                        Beacon bc = GetCellBeacon(cellId, iBeacon);

                        if (bc.GetBeaconType() == Settings.BEACON_PLANET)
                        {
                            beaconList.Add(bc);
                        }
                    }

                    // Static Additional beacons.
                    var additionalBeacons = StaticBeaconManager.Current.GetAdditionalBeacons(cellId);

                    if (additionalBeacons != null)
                    {
                        beaconList.AddRange(additionalBeacons);
                    }
                }
            }
            return beaconList.ToArray();
        }

        /// <summary>
        /// Returns five counts over generated beacons only, leaving out static extras: [0] all
        /// beacons, [1] hangars, [2] arenas, [3] shops that are counted, [4] star gates.
        /// </summary>
        public int[] CountAllPlanetTypeBeacons()
        {
            int numberOfColumns = 1500 / CellSize;
            int numberOfRows = 1500 / CellSize;
            int[] counter = new int[5];

            for (int i = 0; i < numberOfColumns; ++i)
            {
                for (int j = 0; j < numberOfRows; ++j)
                {
                    int cellId = GetCellId(j, i);
                    int beaconsTotal = GetCellTotalBeacons(cellId);

                    for (int iBeacon = 0; iBeacon < beaconsTotal; ++iBeacon)
                    {
                        counter[0]++;
                        Beacon bc = GetCellBeacon(cellId, iBeacon);

                        if (bc.GetPlanetType() == Settings.PLANET_HANGAR)
                        {
                            counter[1]++;
                        }
                        else if (bc.GetPlanetType() == Settings.PLANET_ARENA)
                        {
                            counter[2]++;
                        }
                        else if (bc.GetPlanetType() == Settings.PLANET_SHOP)
                        {
                            // A shop beacon is counted only when it is not hidden by the shop
                            // rule or the galaxy has already visited it.
                            if (Beacon.HideShopBeaconCondition(bc) && !GalaxyController.Current.Galaxy.IsBeaconVisited(bc))
                            { }
                            else
                            {
                                counter[3]++;
                            }
                        }
                        else if (bc.GetPlanetType() == Settings.PLANET_STARGATE)
                        {
                            counter[4]++;
                        }
                    }
                }
            }
            return counter;
        }
    }
}
