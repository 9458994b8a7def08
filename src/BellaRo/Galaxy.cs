/*
 * Holds one galaxy's beacon grids together with the player's bookmarks and travel history for it,
 * and answers spatial queries over those grids. CreateGalaxy derives a seed from the sector and
 * galaxy numbers and builds a single grid. FindBeacons scans grid cells plus extra beacons from
 * StaticBeaconManager, and the nearest-beacon search calls it repeatedly to walk outward from a
 * source beacon. Bookmarks get rising IDs from mLastBookmarkID and raise add and remove events.
 * Bookmarks and travel history are written to per-user binary files named by sectorId and
 * galaxyId, so both must be set before saving or loading. CountAllNode must run before
 * GetTotalBeaconCount or TotalVisited give meaningful totals.
 */
namespace BellaRo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ICSharpCode.SharpZipLib.Zip;

    using UnityEngine;

    public class Galaxy
    {
        /// <summary>
        /// Base seeds per sector; CreateGalaxy picks one by sectorID, and the debug galaxies reuse
        /// them for their stacked grids.
        /// </summary>
        private const int BASE_SEED_SECTOR_01 = 111211;
        private const int BASE_SEED_SECTOR_02 = 222323;
        private const int BASE_SEED_SECTOR_03 = 333435;
        private const int BASE_SEED_SECTOR_04 = 444547;
        private const int BASE_SEED_SECTOR_05 = 555659;
        //
        public GalaxyGrid[] Grids;
        /// <summary>
        /// Last ID handed out by AddBeaconBookmark, which pre-increments it, so a fresh Galaxy
        /// issues 1 first; LoadBookMarks resets it to the largest loaded ID, or leaves it at -1
        /// when nothing is loaded.
        /// </summary>
        private int mLastBookmarkID;
        /// <summary>
        /// Keyed by BookMarkID; several methods also walk it by position through Count and
        /// ElementAt.
        /// </summary>
        public KeyList<int, BeaconBookmark> Bookmarks;
        /// <summary>
        /// sectorId and galaxyId form the save file names, so they must match the galaxy being
        /// saved or loaded.
        /// </summary>
        public int sectorId;
        public int galaxyId;
        private Vector2 origin;
        /// <summary>
        /// Beacons the player has visited, in visit order; MarkBeaconVisited keeps stargate,
        /// hangar, shop and arena beacons out of it.
        /// </summary>
        private List<TravelHistoryEntry> mTravelHistory;
        /// <summary>
        /// Per-type counts filled by CountAllNode; StaticBeaconManager holds the matching counts
        /// for its extra beacons, and the two are added together when totals are reported.
        /// </summary>
        private int TotalNodeCount;
        private int HangarNodeCount;
        private int ArenaNodeCount;
        private int ShopNodeCount;
        private int StargateNodeCount;
        /// <summary>
        /// Keeps the given grid array as is; bookmarks and history start empty, with history
        /// pre-sized for 100 entries.
        /// </summary>
        public Galaxy(GalaxyGrid[] grids)
        {
            Grids = grids;
            mLastBookmarkID = 0;
            Bookmarks = new KeyList<int, BeaconBookmark>();
            mTravelHistory = new List<TravelHistoryEntry>(100);
        }

        /// <summary>
        /// Raised after the new bookmark is numbered and stored in Bookmarks.
        /// </summary>
        public event Action<BeaconBookmark> OnBeaconBookmarkAdded;
        /// <summary>
        /// Raised before the bookmark leaves Bookmarks, so handlers can still look it up by ID.
        /// </summary>
        public event Action<BeaconBookmark> OnBeaconBookmarkRemoved;


        /// <summary>
        /// Maps origin into display space by scaling 1000 units to 850 and shifting by 100 on each
        /// axis; e.g. origin (500, 200) becomes (0.5, 0.2) × 850 = (425, 170), then (525, 270).
        /// </summary>
        public Vector2 DisplayedPoint
        {
            get
            {
                var result = this.origin;
                result /= 1000f;
                result *= 850f;
                result += new Vector2(100f, 100f);

                return result;
            }
        }

        public static Galaxy CreateGalaxy(int sectorID, int galaxyID)
        {
            // Sector IDs outside 1 to 5 keep the seed at 1.
            int galaxySeedNumber = 1;

            if (sectorID == 1)
            {
                galaxySeedNumber = BASE_SEED_SECTOR_01;
            }
            else if (sectorID == 2)
            {
                galaxySeedNumber = BASE_SEED_SECTOR_02;
            }
            else if (sectorID == 3)
            {
                galaxySeedNumber = BASE_SEED_SECTOR_03;
            }
            else if (sectorID == 4)
            {
                galaxySeedNumber = BASE_SEED_SECTOR_04;
            }
            else if (sectorID == 5)
            {
                galaxySeedNumber = BASE_SEED_SECTOR_05;
            }
            
            // Galaxy 1 uses the sector's base seed unchanged; later galaxies add an offset taken
            // from GenerateRandomNumber(galaxyID) modulo 1000, so each galaxy in a sector gets its
            // own seed near the base.
            if (galaxyID > 1)
            {
                int sect = BellaRo.Utilities.Utility.GenerateRandomNumber(galaxyID);
                sect = sect % 1000;
                galaxySeedNumber = galaxySeedNumber + sect;
            }

            // The galaxy gets exactly one grid; sectorId and galaxyId are set through the
            // initializer so the save file names identify this galaxy.
            return new Galaxy(new GalaxyGrid[]
                                  {
                                      new GalaxyGrid(500, galaxySeedNumber, 36), 
                                  })
            {
                sectorId = sectorID, 
                galaxyId = galaxyID
            };
        }

        /// <summary>
        /// Builds a fixed three-grid galaxy from the sector base seeds; sectorId and galaxyId stay
        /// 0, so its saves use the _0_0 file names.
        /// </summary>
        public static Galaxy DebugGalaxy01()
        {
            return new Galaxy(new GalaxyGrid[]
                                  {
                                      new GalaxyGrid(100, BASE_SEED_SECTOR_01, 10), 
                                      new GalaxyGrid(200, BASE_SEED_SECTOR_02, 10), 
                                      new GalaxyGrid(400, BASE_SEED_SECTOR_03, 10), 
                                  });
        }

        /// <summary>
        /// Builds a fixed ten-grid galaxy; like DebugGalaxy01 it leaves sectorId and galaxyId at 0.
        /// </summary>
        public static Galaxy DebugGalaxy02()
        {
            return new Galaxy(new GalaxyGrid[]
                                  {
                                      new GalaxyGrid(100, BASE_SEED_SECTOR_01, 10), 
                                      new GalaxyGrid(200, BASE_SEED_SECTOR_02, 10), 
                                      new GalaxyGrid(400, BASE_SEED_SECTOR_03, 5), 
                                      new GalaxyGrid(800, BASE_SEED_SECTOR_04, 5), 
                                      new GalaxyGrid(1600, BASE_SEED_SECTOR_05, 5), 
                                      new GalaxyGrid(3200, 666661, 5), 
                                      new GalaxyGrid(6400, 777773, 5), 
                                      new GalaxyGrid(12800, 888885, 5), 
                                      new GalaxyGrid(25600, 999997, 15),
                                      new GalaxyGrid(51200, 345678, 30),
                                  });
        }

        /// <summary>
        /// E.g. sector 2, galaxy 5 gives BeaconBookmarks_2_5.dat, which SaveBookmarks and
        /// LoadBookMarks place in the current remote user's data folder.
        /// </summary>
        private string GetBeaconBookmarkSavedFilename()
        {
            return string.Format("BeaconBookmarks_{0}_{1}.dat", sectorId, galaxyId);
        }
       
        /// <summary>
        /// Same naming scheme as the bookmark file, e.g. TravelHistory_2_5.dat.
        /// </summary>
        private string GetTravelHistorySavedFilename()
        {
            return string.Format("TravelHistory_{0}_{1}.dat", sectorId, galaxyId);
        }

        /// <summary>
        /// Shorthand for the full overload with marker type 0.
        /// </summary>
        public BeaconBookmark AddBeaconBookmark(Beacon beacon, string title, int bookmarkType, bool isRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
        {
            return this.AddBeaconBookmark(beacon, title, bookmarkType, isRemoveSelfWhenMissionEndOrPlayerLeaveBeacon, 0);
        }
        
        public BeaconBookmark AddBeaconBookmark(Beacon beacon, string title, int bookmarkType, bool isRemoveSelfWhenMissionEndOrPlayerLeaveBeacon, int markerType)
        {
            var beaconBookmark = new BeaconBookmark
                                     {
                                         Beacon = beacon, 
                                         Title = title, 
                                         BookmarkType = bookmarkType, 
                                         MarkerType = markerType,
                                         IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon = isRemoveSelfWhenMissionEndOrPlayerLeaveBeacon
                                     };
                
            // Pre-increment so IDs rise from the last issued or loaded one; after LoadBookMarks
            // finds IDs up to 7, the next bookmark gets 8.
            ++mLastBookmarkID;
            beaconBookmark.BookMarkID = this.mLastBookmarkID;
            this.Bookmarks.Add(beaconBookmark.BookMarkID, beaconBookmark);
            
            // Handlers see the bookmark already stored and numbered.
            if (this.OnBeaconBookmarkAdded != null)
            {
                this.OnBeaconBookmarkAdded(beaconBookmark);
            }

            return beaconBookmark;
        }

        /// <summary>
        /// Removal goes by ID, so a bookmark object whose ID is no longer in Bookmarks is ignored.
        /// </summary>
        public void RemoveBeaconBookmark(BeaconBookmark bookmark)
        {
            this.RemoveBeaconBookmark(bookmark.BookMarkID);
        }
        
        public void RemoveBeaconBookmark(int bookMarkID)
        {
            // Unknown IDs are a no-op: no event and no removal.
            if (this.Bookmarks.ContainsKey(bookMarkID))
            {
                BeaconBookmark removedBookmark = null;
                this.Bookmarks.TryGetValue(bookMarkID, out removedBookmark);
                
                // Notify first and remove afterwards, so handlers run while the entry is still in
                // Bookmarks.
                if (this.OnBeaconBookmarkRemoved != null)
                {
                    this.OnBeaconBookmarkRemoved(removedBookmark);
                }

                this.Bookmarks.Remove(bookMarkID);
            }
        }

        /// <summary>
        /// Returns null when no bookmark has that ID.
        /// </summary>
        public BeaconBookmark GetBookmark(int bookmarkID)
        {
            BeaconBookmark beaconBookmark = null;
            if (Bookmarks.TryGetValue(bookmarkID, out beaconBookmark))
            {
                return beaconBookmark;
            }

            return null;
        }

        /// <summary>
        /// Walks from the last position down so that removals inside the loop only touch positions
        /// already checked. Each removal goes through RemoveBeaconBookmark and so raises
        /// OnBeaconBookmarkRemoved.
        /// </summary>
        public void RemoveAllBeanBookmarkAssociatedToQuest(Guid questGuid)
        {
            for (int i = this.Bookmarks.Count - 1; i >= 0; --i)
            {
                BeaconBookmark bookmark = this.Bookmarks.ElementAt(i);
                if (bookmark.QuestGuid == questGuid)
                {
                    this.RemoveBeaconBookmark(bookmark);
                }
            }
        }

        /// <summary>
        /// E.g. x 12, y 34, key 5 gives 12-34-5.
        /// </summary>
        public string GetBeaconInfo(Beacon beacon)
        {
            return string.Format("{0}-{1}-{2}", beacon.x, beacon.y, beacon.key);
        }

        /// <summary>
        /// Scans only the first grid's planet beacons and returns the first stargate found; on
        /// failure the out value is Beacon.Empty.
        /// </summary>
        public bool TryGetStarGateBeacon(out Beacon starGateBeacon)
        {
            Beacon[] planetBeacons = this.Grids[0].GetAllPlanetTypeBeacons();

            starGateBeacon = Beacon.Empty;
            for (int i = 0; i < planetBeacons.Length; ++i)
            {
                if (planetBeacons[i].GetPlanetType() == Settings.PLANET_STARGATE)
                {
                    starGateBeacon = planetBeacons[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Depends on CountAllNode having filled TotalNodeCount; before that only the
        /// StaticBeaconManager part counts.
        /// </summary>
        public int GetTotalBeaconCount()
        {
            return TotalNodeCount + StaticBeaconManager.Current.TotalNodeCount;
        }

        public void CountAllNode()
        {
            int[] planetTypeCounter = new int[5];
            for (int i = 0; i < this.Grids.Length; i++)
            {
                // The returned array is read by position: 0 total, 1 hangar, 2 arena, 3 shop, 4
                // stargate.
                planetTypeCounter = this.Grids[i].CountAllPlanetTypeBeacons();
                this.TotalNodeCount = planetTypeCounter[0];
                this.HangarNodeCount = planetTypeCounter[1];
                this.ArenaNodeCount = planetTypeCounter[2];
                this.ShopNodeCount = planetTypeCounter[3];
                this.StargateNodeCount = planetTypeCounter[4];
            }
        }

        /// <summary>
        /// Scans from the end, so when several bookmarks sit on one beacon the one at the highest
        /// position is returned; the out value is null when none match.
        /// </summary>
        public bool TryGetBookmark(Beacon beacon, out BeaconBookmark bookmark)
        {
            bookmark = null;

            for (int i = this.Bookmarks.Count - 1; i >= 0; --i)
            {
                if (this.Bookmarks.ElementAt(i).Beacon == beacon)
                {
                    bookmark = this.Bookmarks.ElementAt(i);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Removes only the first match found from the end, raising the removed event through
        /// RemoveBeaconBookmark.
        /// </summary>
        public bool TryToClearBookmark(Beacon beacon)
        {
            for (int i = this.Bookmarks.Count - 1; i >= 0; --i)
            {
                if (this.Bookmarks.ElementAt(i).Beacon == beacon)
                {
                    this.RemoveBeaconBookmark(this.Bookmarks.ElementAt(i));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears directly, without OnBeaconBookmarkRemoved and without resetting mLastBookmarkID,
        /// so later IDs keep counting up.
        /// </summary>
        public void ClearBookmark()
        {
            Bookmarks.Clear();
        }

        public bool HasBookmarked(Beacon beacon)
        {
            for (int i = this.Bookmarks.Count - 1; i >= 0; --i)
            {
                if (this.Bookmarks.ElementAt(i).Beacon == beacon)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// File layout is an int version (74), an int count, then each bookmark's WriteData in
        /// collection order; FileMode.Create replaces any earlier file. LoadBookMarks reads the
        /// same layout and passes the version on to RestoreData.
        /// </summary>
        public bool SaveBookmarks()
        {
            const int CURRENT_SAVE_FILE_VERSION = 74;
            int bookmarkCount = this.Bookmarks.Count;

            string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), this.GetBeaconBookmarkSavedFilename());
            
            using (var writer = new BinaryWriter(File.Open(saveFilePath, FileMode.Create)))
            {
                writer.Write(CURRENT_SAVE_FILE_VERSION);
                writer.Write(bookmarkCount);
                for (int i = 0; i < bookmarkCount; i++)
                {
                    this.Bookmarks.ElementAt(i).WriteData(writer);
                }
            }

            return true;
        }

        /// <summary>
        /// Clears Bookmarks first, so a missing file leaves the galaxy with no bookmarks and
        /// returns false.
        /// </summary>
        public bool LoadBookMarks()
        {
            this.Bookmarks.Clear();
            
            string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), this.GetBeaconBookmarkSavedFilename());

            // Starts below any issued ID and rises to the highest loaded one, so new IDs never
            // collide with loaded bookmarks.
            this.mLastBookmarkID = -1;
            if (File.Exists(saveFilePath))
            {
                using (var reader = new BinaryReader(File.Open(saveFilePath, FileMode.Open)))
                {
                    int version = reader.ReadInt32();
                    int bookmarkCount = reader.ReadInt32();

                    Debug.Log("Load bookmarks: " + bookmarkCount);
                    
                    for (int i = 0; i < bookmarkCount; i++)
                    {
                        BeaconBookmark beaconBookmark = new BeaconBookmark();
                        beaconBookmark.RestoreData(reader, version);

                        // Bookmarks whose quest MissionManager no longer knows are skipped, so
                        // they are also gone from the next save.
                        if (MissionManager.Current.GetQuestFromGuid(beaconBookmark.QuestGuid) == null)
                        {
                            continue;
                        }
                        
                        Bookmarks.Add(beaconBookmark.BookMarkID, beaconBookmark);
                        Debug.Log(string.Format("Loaded bookmark: {0}", beaconBookmark.MissionName));
                        if (mLastBookmarkID < beaconBookmark.BookMarkID)
                            mLastBookmarkID = beaconBookmark.BookMarkID;
                    }
                }
            }
            
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Spreads beacons over subfolders of BeaconData by y / 1000, padded to three digits, and
        /// names the file by the beacon ID padded to 20 digits; e.g. y 2500 goes to subfolder 002.
        /// </summary>
        private static string GetBeaconSaveFileName(Beacon beacon)
        {
            string path = Path.Combine(FileManager.GetGameDataFolder(), "BeaconData");
            int subFolder = beacon.y / 1000;

            path = Path.Combine(path, subFolder.ToString("000"));

            string fileName = beacon.GetBeaconID().ToString("00000000000000000000");

            fileName = Path.Combine(path, fileName);

            return fileName;
        }
        /// <summary>
        /// Linear scan of the history with ==, so its cost grows with the number of visits.
        /// </summary>
        public bool IsBeaconVisited(Beacon beacon)
        {
            for (int i = 0; i < this.mTravelHistory.Count; ++i)
            {
                if (this.mTravelHistory[i].VisitedBeacon == beacon)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts the special beacons of each unlocked kind as visited in bulk, from this galaxy's
        /// counts and StaticBeaconManager's, then adds the history length; e.g. hangar unlocked
        /// with 3 local and 2 static hangars plus 10 history entries gives 15.
        /// </summary>
        public int TotalVisited()
        {
            int count = 0;
            if (Game.Current.CurrentPlayerProfile.IsUnlockHangar)
            {
                count += this.HangarNodeCount + StaticBeaconManager.Current.HangarNodeCount;
            }
            if (Game.Current.CurrentPlayerProfile.IsUnlockShop)
            {
                count += this.ShopNodeCount + StaticBeaconManager.Current.ShopNodeCount;
            }
            if (Game.Current.CurrentPlayerProfile.IsUnlockStarGate)
            {
                count += this.StargateNodeCount + StaticBeaconManager.Current.StargateNodeCount;
            }
            if (Game.Current.CurrentPlayerProfile.IsUnlockArena)
            {
                count += this.ArenaNodeCount + StaticBeaconManager.Current.ArenaNodeCount;
            }
            
            count += this.mTravelHistory.Count;
            return count;
        }

        /// <summary>
        /// Returns true only when a new entry is added; repeats and special planet types return
        /// false.
        /// </summary>
        public bool MarkBeaconVisited(Beacon beacon)
        {
            if (this.IsBeaconVisited(beacon))
            {
                return false;
            }

            // Stargate, hangar, shop and arena beacons never enter the history; TotalVisited counts
            // them through the unlock flags instead.
            if (beacon.GetPlanetType() == Settings.PLANET_STARGATE || beacon.GetPlanetType() == Settings.PLANET_HANGAR || beacon.GetPlanetType() == Settings.PLANET_SHOP || beacon.GetPlanetType() == Settings.PLANET_ARENA)
            {
                return false;
            }

            // DateTime.Now records local time.
            TravelHistoryEntry entry = new TravelHistoryEntry { VisitedBeacon = beacon, VisitedDateTime = DateTime.Now };
            mTravelHistory.Add(entry);
            return true;
        }

        /// <summary>
        /// Removes only the first matching entry.
        /// </summary>
        public bool MarkBeaconUnvisited(Beacon beacon)
        {
            int foundBeaconIndex = -1;
            for (int i = 0; i < this.mTravelHistory.Count; ++i)
            {
                if (this.mTravelHistory[i].VisitedBeacon == beacon)
                {
                    foundBeaconIndex = i;
                    break;
                }
            }

            if (foundBeaconIndex >= 0)
            {
                this.mTravelHistory.RemoveAt(foundBeaconIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the history before reading, so a missing file leaves it empty and returns false.
        /// The layout matches SaveTravelHistoryData: version, count, then entries restored with
        /// that version.
        /// </summary>
        public bool LoadTravelHistoryData()
        {
            mTravelHistory.Clear();

            string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), this.GetTravelHistorySavedFilename());
            if (File.Exists(saveFilePath))
            {
                using (var reader = new BinaryReader(File.Open(saveFilePath, FileMode.Open)))
                {
                    int version = reader.ReadInt32();
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var entry = new TravelHistoryEntry();
                        entry.RestoreData(reader, version);
                        this.mTravelHistory.Add(entry);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes version 74, the count, then each entry in visit order, replacing any earlier
        /// file.
        /// </summary>
        public bool SaveTravelHistoryData()
        {
            string saveFilePath = Path.Combine(FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser), this.GetTravelHistorySavedFilename());

            const int CURRENT_SAVE_FILE_VERSION = 74;
            int count = this.mTravelHistory.Count;
            
            using (var writer = new BinaryWriter(File.Open(saveFilePath, FileMode.Create)))
            {
                writer.Write(CURRENT_SAVE_FILE_VERSION);
                writer.Write(count);
                for (int i = 0; i < count; i++)
                {
                    this.mTravelHistory[i].WriteData(writer);
                }
            }

            return true;
        }
        
        /// <summary>
        /// area.x and area.y are the centre, and area.z and area.w are the full width and height.
        /// For each grid the rectangle becomes a clamped range of cells. Every beacon in those
        /// cells, and every extra beacon StaticBeaconManager lists for the same cell ID, is kept
        /// only if it lies inside the rectangle, edges included.
        /// </summary>
        public void FindBeacons(Vector4 area, List<Beacon> resultList, bool append = false) // area(x,y,w,h)
        {
            // Without append the caller's list is emptied first; FindNearestBeaconRecursively
            // relies on this to reuse one list.
            if (!append)
            {
                resultList.Clear();
            }

            for (int k = 0; k < this.Grids.Length; k++)
            {
                GalaxyGrid grid = this.Grids[k];

                float halfWidth = area.z / 2.0f;
                float halfHeight = area.w / 2.0f;

                // The cast truncates the float edge before dividing by the cell size; e.g. centre
                // 1000 and width 400 with cell size 100 give columns 800 / 100 = 8 through 1200 /
                // 100 = 12.
                int startColumn = (int)(area.x - halfWidth) / grid.CellSize;
                int endColumn = (int)(area.x + halfWidth) / grid.CellSize;
                int startRow = (int)(area.y - halfHeight) / grid.CellSize;
                int endRow = (int)(area.y + halfHeight) / grid.CellSize;

                // Clamping keeps queries that reach past the grid on valid cells; the exact
                // rectangle test below drops beacons outside the area.
                startColumn = Mathf.Clamp(startColumn, 0, grid.GetNumberOfColumns() - 1);
                endColumn = Mathf.Clamp(endColumn, 0, grid.GetNumberOfColumns() - 1);
                startRow = Mathf.Clamp(startRow, 0, grid.GetNumberOfRows() - 1);
                endRow = Mathf.Clamp(endRow, 0, grid.GetNumberOfRows() - 1);

                for (int i = startRow; i <= endRow; ++i)
                {
                    for (int j = startColumn; j <= endColumn; ++j)
                    {
                        int cellId = grid.GetCellId(i, j);
                        
                        int total = grid.GetCellTotalBeacons(cellId);

                        // from my grid
                        for (int u = 0; u < total; u++)
                        {
                            Beacon found = grid.GetCellBeacon(cellId, u);
                            // Cells are only a coarse filter, so each beacon is still tested
                            // against the exact rectangle.
                            if (found.x >= area.x - halfWidth && found.x <= area.x + halfWidth && found.y >= area.y - halfHeight && found.y <= area.y + halfHeight)
                            {
                                resultList.Add(found);
                            }
                        }
                        
                        // from other sources
                        List<Beacon> otherBeacons = StaticBeaconManager.Current.GetAdditionalBeacons(cellId);
                        if (otherBeacons != null)
                        {
                            for (int c = 0; c < otherBeacons.Count; ++c)
                            {
                                Beacon found = otherBeacons[c];
                                if (found.x >= area.x - halfWidth && found.x <= area.x + halfWidth && found.y >= area.y - halfHeight && found.y <= area.y + halfHeight)
                                {
                                    resultList.Add(found);
                                } 
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// An iterative depth-first walk over a stack of frontier beacons, capped at 100 pops. Each
        /// pop queries a square around that beacon and accepts the first blank planet beacon that
        /// is not bookmarked, has no enemy token and lies farther than minimumRange from source.
        /// Distances are always measured from source, not from the popped beacon, and the answer is
        /// the first qualifying beacon in query order, not the closest one.
        /// </summary>
        private bool FindNearestBeaconRecursively(Beacon source, float minimumRange, bool isShuffled, out Beacon targetBeacon)
        {
            Stack<Beacon> frontiers = new Stack<Beacon>();
            List<Beacon> foundBeacons = new List<Beacon>(10);
            List<Beacon> visitedBeacons = new List<Beacon>(20);

            targetBeacon = Beacon.Empty;
            bool isFound = false;

            // Caps the walk at 100 popped beacons; reaching the cap returns false even if
            // frontiers remain.
            int iterationCounter = 100;

            frontiers.Push(source);
            while (!isFound && iterationCounter > 0)
            {
                iterationCounter--;

                if (frontiers.Count == 0)
                {
                    isFound = false;
                    break;
                }

                //get first frontier for each iteration
                Beacon currentBeacon = frontiers.Pop();
                visitedBeacons.Add(currentBeacon);

                float beaconQueryX = currentBeacon.x;
                float beaconQueryY = currentBeacon.y;
                // With a star map the square's side is 2 × (minimumRange + MoveRadius); e.g. range
                // 50 and move radius 100 give 300. Without one a fixed 400 by 400 square is used.
                float beaconQueryWidth = 2.0f * minimumRange;
                float beaconQueryHeight = 2.0f * minimumRange;
                float minimumRangeSquare = minimumRange * minimumRange;

                if (StarMapController.Instance != null)
                {
                    beaconQueryWidth = 2.0f * minimumRange + 2.0f * StarMapController.Instance.PlayerToken.MoveRadius;
                    beaconQueryHeight = 2.0f * minimumRange + 2.0f * StarMapController.Instance.PlayerToken.MoveRadius;
                }
                else
                {
                    beaconQueryWidth = 400;
                    beaconQueryHeight = 400;
                }

                // Reuses foundBeacons; FindBeacons clears it because append is false.
                this.FindBeacons(new Vector4(beaconQueryX, beaconQueryY, beaconQueryWidth, beaconQueryHeight), foundBeacons);

                // An empty result just moves on to the next frontier.
                if (foundBeacons.Count == 0)
                {
                    continue;
                }

                //suffle
                if (isShuffled)
                {
                    // Fisher–Yates shuffle; Random.Range with int arguments excludes the upper
                    // bound, so k falls in 0 to n.
                    int n = foundBeacons.Count;
                    while (n > 1)
                    {
                        n--;
                        Beacon val;
                        int k = UnityEngine.Random.Range(0, n + 1);
                        val = foundBeacons[k];
                        foundBeacons[k] = foundBeacons[n];
                        foundBeacons[n] = val;
                    }
                }

                for (int i = 0; i < foundBeacons.Count; ++i)
                {
                    Beacon bacon = foundBeacons[i];

                    // Only planet beacons whose planet type is blank qualify.
                    if (bacon.GetBeaconType() == Settings.BEACON_PLANET)
                    {
                        if (bacon.GetPlanetType() != Settings.PLANET_BLANK)
                        {
                            continue;
                        }

                        //if the beacon is bookmarked
                        if (this.HasBookmarked(bacon))
                        {
                            continue;
                        }

                        // The enemy check runs only while a Game exists.
                        if (Game.Current != null && Game.Current.IsEnemyTokenStayOnBeacon(bacon))
                        {
                            continue;
                        }

                        float tDeltaX = bacon.x;
                        float tDeltaY = bacon.y;

                        float tSquareDistance = Mathf.Pow(tDeltaX - source.x, 2f) + Mathf.Pow(tDeltaY - source.y, 2f);

                        // Must be strictly farther than minimumRange from source; a beacon exactly
                        // at that distance is not accepted.
                        if (tSquareDistance > minimumRangeSquare)
                        {
                            targetBeacon = bacon;
                            isFound = true;
                            break;
                        }
                    }

                }

                // find nothing 
                // add more frontiers
                if (!isFound)
                {
                    // Beacons at least minimumRange from source that are not the source, not yet
                    // visited and not already queued are pushed, so the next pop continues from
                    // the most recently pushed one.
                    for (int i = 0; i < foundBeacons.Count; ++i)
                    {
                        //reject the same.
                        if (foundBeacons[i] == source)
                        {
                            continue;
                        }

                        //reject the not-longer-path ones
                        if (Mathf.Pow(foundBeacons[i].x - source.x, 2) + Mathf.Pow(foundBeacons[i].y - source.y, 2) < minimumRangeSquare)
                        {
                            continue;
                        }

                        bool tIsUsed = false;
                        // check visited
                        foreach (Beacon beacon in visitedBeacons)
                        {
                            if (beacon == foundBeacons[i])
                            {
                                tIsUsed = true;
                                break;
                            }
                        }

                        if (tIsUsed)
                        {
                            continue;
                        }

                        //check frontiers
                        foreach (Beacon beacon in frontiers)
                        {
                            if (beacon == foundBeacons[i])
                            {
                                tIsUsed = true;
                                break;
                            }
                        }

                        if (tIsUsed)
                        {
                            continue;
                        }

                        //add frontier
                        frontiers.Push(foundBeacons[i]);
                    }
                }
            }

            return isFound;
        }

        //===== new system
        public Beacon? FindNearestBeacon(Beacon source, float minimumRange, bool isShuffled = true)
        {
            // Wraps the search result in a nullable, null when the walk finds nothing.
            Beacon targetBeacon = Beacon.Empty;

            bool isFound = FindNearestBeaconRecursively(source, minimumRange, isShuffled, out targetBeacon);

            if (isFound)
            {
                return targetBeacon;
            }

            return null;
        }
        
        public Beacon? FindNearestFreeBeacon(Beacon source, float minimumRange, bool isShuffled = true)
        {
            Beacon targetBeacon = Beacon.Empty;

            bool isFound = FindNearestBeaconRecursively(source, minimumRange, isShuffled, out targetBeacon);

            if (isFound)
            {
				// If an enemy token sits on the result, the whole search runs again with the same
				// arguments; with shuffling it can land on a different beacon.
				if (Game.Current.IsEnemyTokenStayOnBeacon(targetBeacon))
				{
					// find another
					targetBeacon = this.FindNearestFreeBeacon(source, minimumRange, isShuffled).Value;
				}
				return targetBeacon;
            }

            return null;
        }

        /// <summary>
        /// True when any planet-type beacon of any grid lies within playerMoveRadius of the given
        /// beacon, by Euclidean distance, edge included. The break only ends the current grid's
        /// scan; later grids are still walked but result stays true.
        /// </summary>
        public bool IsBeaconReachable(Beacon beacon, int playerMoveRadius)
        {
            var grids = this.Grids;
            var result = false;

            for (var i = 0; i < grids.Length; i++)
            {
                var grid = grids[i];
                var nearbyBeacons = grid.GetAllPlanetTypeBeacons();
                
                foreach (var nearbyBeacon in nearbyBeacons)
                {
                    var beaconPos = new Vector3(beacon.x, beacon.y, 0);
                    var nearbyBeaconPos = new Vector3(nearbyBeacon.x, nearbyBeacon.y, 0);

                    var distance = Vector3.Distance(beaconPos, nearbyBeaconPos);
                    if (distance <= playerMoveRadius)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Bookmarks a beacon for a mission: title and MissionName are both nextMissionName, and
        /// the bookmark is not removed automatically when the mission ends or the player leaves.
        /// </summary>
        public static BeaconBookmark AddGalaxyBookmark(Galaxy galaxy, Beacon beacon, byte bookmarkType, Mission mission, string nextMissionName, int markerType)
        {
            var returnBean = galaxy.AddBeaconBookmark(beacon, nextMissionName, bookmarkType, false, markerType);
            
            // QuestGuid links the bookmark to the mission's quest;
            // RemoveAllBeanBookmarkAssociatedToQuest and the quest check in LoadBookMarks go by
            // it.
            returnBean.QuestGuid = mission.QuestReferenceGuid;
            returnBean.MissionName = nextMissionName;
            Debug.Log(string.Format("Add bookmark {4} @ beacon: {0} {1} {2} {3}", beacon.x, beacon.y, beacon.key, beacon.index, nextMissionName));
            // OnBeaconBookmarkAdded handlers ran before QuestGuid and MissionName were set, so the
            // update notice follows the assignments.
            returnBean.NotifyUpdate();

            return returnBean;
        }
    }
}
