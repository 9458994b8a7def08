/*
 * Keeps a per-beacon shop stock, saved as one binary file per sector, galaxy and beacon under the
 * user's BeaconShopData folder. GetOrCreateShop loads a shop, or creates and saves an empty one.
 * Restock fills four regular items drawn from the tier 1 and tier 2 module databases.
 * CheckRestockingItemOfTheDay keeps one tier 3 special item in slot 0 that changes once per
 * calendar day. Regular restocks follow a static CentralRestockTime, shared by all shops, that
 * moves in four-hour steps: UpdateCentralRestockTime advances and saves it, ShouldRestock compares
 * each shop against it, and UpdateLastRestockTime marks a shop as current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BellaRo.Utilities;
using Random = UnityEngine.Random;

namespace BellaRo
{
    public class BeaconShop
    {
        /// <summary>
        /// Restock window in hours, used by ShouldRestock; the same four-hour step appears as a
        /// literal in UpdateCentralRestockTime, LoadCentralRestockTime and UpdateLastRestockTime.
        /// </summary>
        private const int DEFAULT_STOCK_EXPIRE_HOURS = 4;
        private const int DEFAULT_STOCK_ITEM_OF_THE_DAY_EXPIRE_HOURS = 24;
        /// <summary>
        /// Shared by every shop; DateTime.MinValue means it has never been set.
        /// </summary>
        public static DateTime CentralRestockTime;
        public string Name;
        public DateTime StockExpireDate;
        public bool CanStockExpire;
        /// <summary>
        /// Mirrors Items.Count; WriteData, Restock and IssueItem bring it back in step with the
        /// list.
        /// </summary>
        public int NumberOfItems;
		public List<Item> Items;
		public DateTime LastRestockTime;
        public DateTime LastRestockTimeItemOfTheDay;
        /// <summary>
        /// Scratch values for RandomItemPrice only; they carry nothing between calls.
        /// </summary>
        private double randomPriceMod;
        private int randomMod;

		private static bool CheckResetItemsList = false;

		/// <summary>
		/// Private, so instances come from GetOrCreateShop or from the rebasing pass in
		/// LoadCentralRestockTime. The MinValue dates make ShouldRestock and the item-of-the-day
		/// date check treat a new shop as due.
		/// </summary>
		private BeaconShop ()
		{
			Name = string.Empty;
			Items = new List<Item> (4);
			NumberOfItems = 0;
            CanStockExpire = true;
			StockExpireDate = DateTime.MinValue;
			LastRestockTime = DateTime.MinValue;
            LastRestockTimeItemOfTheDay = DateTime.MinValue;
		}

		#region Save&Load
		public void WriteData (BinaryWriter writer)
		{
			// Format version; RestoreData gates later fields on it and passes it to each item, so
			// a layout change needs a higher number here and a matching check there.
			writer.Write (74); // version
			writer.Write (Name);
			long timeLongBin = StockExpireDate.ToBinary ();
			writer.Write (timeLongBin);
			writer.Write (CanStockExpire);
			timeLongBin = LastRestockTime.ToBinary ();
			writer.Write (timeLongBin);
            timeLongBin = LastRestockTimeItemOfTheDay.ToBinary();
            writer.Write(timeLongBin);
			// Taken from the list so the stored count always matches the item records that follow.
			NumberOfItems = Items.Count;
			writer.Write (NumberOfItems);
			for (int i = 0; i < NumberOfItems; i++) {
				// The type code comes before each item so RestoreData can pick the factory before
				// reading the item's own fields.
				writer.Write (Items [i].ItemType);
				Items [i].WriteData (writer);
			}
		}

		public void RestoreData (BinaryReader reader)
		{
			// Cleared first so a reused instance holds only the items read from this stream;
			// fields must be read in exactly the order WriteData writes them.
			Items.Clear ();
			int version = reader.ReadInt32 ();
			string readname = reader.ReadString ();
			Name = readname;

			long timelongbin = reader.ReadInt64 ();
			StockExpireDate = DateTime.FromBinary (timelongbin);

			CanStockExpire = reader.ReadBoolean ();

            // Files older than version 43 have no LastRestockTime, and files older than 70 no
            // item-of-the-day time; those fields then keep their current values, MinValue on a
            // fresh instance.
            if (version >= 43) {
                timelongbin = reader.ReadInt64();
                LastRestockTime = DateTime.FromBinary(timelongbin);
            }

            if (version >= 70) {
                timelongbin = reader.ReadInt64();
                LastRestockTimeItemOfTheDay = DateTime.FromBinary(timelongbin);
            }

			NumberOfItems = reader.ReadInt32 ();
			// indeed this.NumberOfItems == this.Items.Count
			for (int i = 0; i < NumberOfItems; i++) {
				Item item = null;
				int itemType = reader.ReadInt32 ();
				// Only module items are rebuilt: the family and module type come from the stored
				// type code, a default item of that module type is created, and item.RestoreData
				// then reads its fields.
				int itemFamily = Item.ExtractItemFamilyFromItemType (itemType);
				if (itemFamily == Settings.ITEM_FAMILY_MODULE) {
					byte moduleType = ModuleItem.ExtractModuleTypeFromItemType (itemType);
					var moduleData = ModuleData.CreateModuleData (moduleType);
					item = ModuleItem.CreateFromModuleData (moduleType, moduleData, 0);
				} else {
					// not support!!
					Debug.LogError (string.Format ("[Shop] Cannot restore - Unsupported item type: {0}", itemType));
				}
				item.RestoreData (reader, version);
				Items.Add (item);
			}
		}
		#endregion Save&Load

		#region Restock
		/// <summary>
		/// Returns the integers in [from_inclusive, to_exclusive) in shuffled order; an empty range
		/// gives an empty list.
		/// </summary>
		private List<int> GenerateRandomIndexes (int from_inclusive, int to_exclusive)
		{
			List<int> result = new List<int> ();
			for (int i = from_inclusive; i < to_exclusive; i++) {
				result.Add (i);
			}
			Utility.ShuffleList (result);
			return result;
		}

		/// <summary>
		/// Restock 
		/// </summary>
		public void Restock ()
		{
			// Issue all items except special ones (item of the day)
			for (int i = Items.Count - 1; i >= 0; i--) {
				if (Items [i].IsSpecialItem) {
					continue;
				}
				Items.RemoveAt (i);
			}
			// Both tier databases are reloaded from disk and filtered by the player's overall
			// progress on every restock, so the offer follows current progress.
			var moduleItemTable = FileManager.GetGameDataModuleItemDBFolder ();
			ModuleItemDB db_tier_1 = new ModuleItemDB ();
			db_tier_1.LoadFromFile (Path.Combine (moduleItemTable, string.Format ("ModuleItemsTier{0}.dat", 1)), false);
			// filter items by progress
			db_tier_1.FilterItemByPlayerProgress (global::Game.Current.CurrentPlayerProfile.OverallProgress);

			List<int> chanceForTier1 = GenerateRandomIndexes (0, db_tier_1.GetNumberOfTotalItem ());
			ModuleItemDB db_tier_2 = new ModuleItemDB ();
			db_tier_2.LoadFromFile (Path.Combine (moduleItemTable, string.Format ("ModuleItemsTier{0}.dat", 2)), false);
			// filter items by progress
			db_tier_2.FilterItemByPlayerProgress (global::Game.Current.CurrentPlayerProfile.OverallProgress);

			List<int> chanceForTier2 = GenerateRandomIndexes (0, db_tier_2.GetNumberOfTotalItem ());
			int currentItemCount = 0;
			float tempRand = Random.value;
			// Four draws: each has a 30% chance to take tier 2 while unused tier 2 entries remain,
			// and otherwise takes tier 1. A drawn index is removed from its list, so one restock
			// never offers the same database entry twice. For example, a Random.value of 0.25 with
			// tier 2 exhausted falls back to tier 1.
			for (currentItemCount = 0; currentItemCount < 4; currentItemCount++) {
				tempRand = Random.value;
				if (tempRand < 0.3f) {
					if (chanceForTier2.Count > 0) {
						var randTier2 = Random.Range (0, chanceForTier2.Count);
						Items.Add (RandomItemPrice(db_tier_2.GetModuleItemAtIndex (chanceForTier2 [randTier2]), 0.1f, 0.1f));
						chanceForTier2.RemoveAt (randTier2);
					} else {
						var randTier1 = Random.Range (0, chanceForTier1.Count);
						Items.Add (RandomItemPrice(db_tier_1.GetModuleItemAtIndex (chanceForTier1 [randTier1]), 0.1f, 0.1f));
						chanceForTier1.RemoveAt (randTier1);
					}
				} else {
					var randTier1 = Random.Range (0, chanceForTier1.Count);
					Items.Add (RandomItemPrice(db_tier_1.GetModuleItemAtIndex (chanceForTier1 [randTier1]), 0.1f, 0.1f));
					chanceForTier1.RemoveAt (randTier1);
				}

			}
			NumberOfItems = Items.Count;
		}

        /// <summary>
        /// Restock the item of the day if it's not already.
        /// </summary>
        /// <returns>Return TRUE if the restocking was succesful</returns>
        public bool CheckRestockingItemOfTheDay()
        {
            bool result = false;
			var moduleItemTable = FileManager.GetGameDataModuleItemDBFolder ();
			var nextRestockTime = DateTime.Now.AddDays(1).Date;
            // Compares local calendar dates, so the special item changes on the first call after
            // midnight, not 24 hours after the last change.
            bool restockItem = LastRestockTimeItemOfTheDay.Date != DateTime.Now.Date;
            if (restockItem)
            {
                // Removes only the old special item; the regular stock stays.
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    if (Items[i].IsSpecialItem)
                    {
                        Items.RemoveAt(i);
                    }
                }

				ModuleItemDB module_item_db = new ModuleItemDB ();
				module_item_db.LoadFromFile (Path.Combine(moduleItemTable, string.Format("ModuleItemsTier{0}.dat", 3)), false);
				module_item_db.FilterItemByPlayerProgress (global::Game.Current.CurrentPlayerProfile.OverallProgress);

                // If the filtered tier 3 database is empty, the old special item is already gone,
                // false is returned and the date is not updated, so the next call tries again.
                if (module_item_db.GetNumberOfTotalItem() > 0)
                {
					List<int> randomIndice = GenerateRandomIndexes (0, module_item_db.GetNumberOfTotalItem());
					if (randomIndice.Count > 0) {
						int rand = Random.Range (0, randomIndice.Count);
						var specialItem = RandomItemPrice(module_item_db.GetModuleItemAtIndex (randomIndice[rand]), 0.1f, 0.1f);
						specialItem.IsSpecialItem = true;
						// Inserted at index 0 so the special item stays ahead of the regular
						// stock.
						Items.Insert (0, specialItem);
						randomIndice.RemoveAt (rand);
						LastRestockTimeItemOfTheDay = DateTime.Now;
						result = true;
					}
                }
            }

            return result;
        }
        #endregion Restock

        /// <summary>
        /// Randoms the item prices.
        /// </summary>
        /// <returns>The item price.</returns>
        /// <param name="originalItem">Original item.</param>
        /// <param name="minRandomRange">Minimum random range. E.g. 0.20f is 20%</param>
        /// <param name="maxRandomRange">Max random range. E.g. 0.20f is 20%</param>
        private Item RandomItemPrice(Item originalItem, float minRandomRange, float maxRandomRange)
        {
            // The offset is drawn between minus the min fraction and plus the max fraction of the
            // price, rounded by Convert.ToInt32, then cut toward zero to a multiple of ten. With
            // Price 250 and 0.1 each way the range is -25 to 25: a draw of 17.3 gives 17, 17 - 7 =
            // 10, price 260; a draw of -13.2 gives -13, -13 - (-3) = -10, price 240. The passed
            // item itself is changed and returned.
            randomPriceMod = UnityEngine.Random.Range(-(originalItem.Price * minRandomRange), originalItem.Price * maxRandomRange);
            randomMod = Convert.ToInt32(randomPriceMod);
            originalItem.Price = originalItem.Price + (randomMod - (randomMod % 10));
            return originalItem;
        }

		/// <summary>
		/// Loads the given tier directly, without the progress filter or price change that Restock
		/// applies, and overwrites the slot in place; shopSlot must be a valid index. NumberOfItems
		/// stays the same because the count does not change.
		/// </summary>
		public Item ReplaceItemInShop(int shopSlot, int itemTier, int itemIndex)
		{
			var moduleItemTable = FileManager.GetGameDataModuleItemDBFolder ();
			ModuleItemDB itemDb = new ModuleItemDB ();
			itemDb.LoadFromFile (Path.Combine (moduleItemTable, string.Format ("ModuleItemsTier{0}.dat", itemTier)), false);
			var result = itemDb.GetModuleItemAtIndex (itemIndex);
			Debug.Log("Replace slot " + shopSlot + "(" + Items[shopSlot].Name + ") with "+result.Name);
			Items [shopSlot] = result;
			return result;
		}

		public bool IssueItem (Item item)
		{
			// Contains and Remove use the item's equality, so only the first matching entry goes;
			// NumberOfItems drops by one to stay in step with Items.
			if (Items.Contains (item) == true) {
				Items.Remove (item);
				NumberOfItems--;
				return true;	
			}
			return false;
		}
		#region Save & Load
		public static void SaveShop (int sector, int galaxy, Beacon beacon, BeaconShop shop)
		{
			var path = GetShopSaveFileName (sector, galaxy, beacon);
			var folderPath = Path.GetDirectoryName (path);
			if (!Directory.Exists(folderPath)) {
				Directory.CreateDirectory (folderPath);
			}
			// FileMode.Create replaces any existing file, so each save writes the whole shop
			// again.
			using(var writer = new BinaryWriter(File.Open (path, FileMode.Create))) {
				shop.WriteData (writer);
			}
		}

		public static BeaconShop GetOrCreateShop(int sector, int galaxy, Beacon beacon)
		{
			BeaconShop result = null;
			var path = GetShopSaveFileName (sector, galaxy, beacon);
			if (!File.Exists (path)) {
				// A new shop has no items and is saved at once, so later calls load it from disk;
				// its name takes a number from 10 to 99. Stocking it is left to the caller.
				result = new BeaconShop ();
				result.Name = "Shop[" + UnityEngine.Random.Range (10, 100) + "]";
				SaveShop (sector, galaxy, beacon, result);
				Debug.Log ("Create new Shop: " + path);
			}
			else {
				result = new BeaconShop ();
				using (var reader = new BinaryReader(File.Open(path, FileMode.Open))) {
					result.RestoreData (reader);
				}
				Debug.Log ("Load existing Shop from: " + path);
			}
			return result;
		}

		private static string GetShopSaveFileName(int sector, int galaxy, Beacon beacon)
		{
			var beaconShopDataFolder = Path.Combine (FileManager.GetUserDataFolder (global::Game.Current.CurrentRemoteUser), "BeaconShopData");
			// One file per sector, galaxy and beacon ID; for example, sector 2, galaxy 5, beacon 7
			// maps to 2_5_7.dat.
			var path = Path.Combine (beaconShopDataFolder, string.Format("{0}_{1}_{2}.dat", sector, galaxy, beacon.GetBeaconID()));
			return path;
		}

		private static void GetAllExistingShopFileName(List<string> result)
		{
			var beaconShopDataFolder = Path.Combine (FileManager.GetUserDataFolder (global::Game.Current.CurrentRemoteUser), "BeaconShopData");
			// Collects files from each immediate subfolder of BeaconShopData; files lying directly
			// in that folder are not listed.
			var childFolders = Directory.GetDirectories (beaconShopDataFolder);
			foreach(var folder in childFolders) {
				var files = Directory.GetFiles (folder);
				for (var i = 0; i < files.Length; i++) {
					result.Add (files [i]);
				}
			}
		}

		private static string GetBeaconShopGlobalParamsFileName()
		{
			var beaconShopDataFolder = Path.Combine (FileManager.GetUserDataFolder (global::Game.Current.CurrentRemoteUser), "BeaconShopData");
			var path = Path.Combine (beaconShopDataFolder, "BeaconShopGolbalParams.dat");
			return path;
		}

		public static void LoadCentralRestockTime()
		{
			// Starts from MinValue so a missing file leaves the central time unset;
			// UpdateCentralRestockTime then sets it to four hours from now.
			CentralRestockTime = DateTime.MinValue;
			var path = GetBeaconShopGlobalParamsFileName ();
			if (File.Exists (path)) {
				using (var reader = new BinaryReader (File.Open (path, FileMode.Open))) {
					var dataBin = reader.ReadInt64 ();
					CentralRestockTime = DateTime.FromBinary (dataBin);
				}

				// A saved time is normally at most four hours ahead, so one more than eight hours
				// ahead is treated as a clock inconsistency. The central time moves to now plus
				// four hours, and each listed shop's LastRestockTime shifts back by the same span,
				// keeping its gap to the central time. For example, with now at 10:00 and a stored
				// 22:00, the new time is 14:00, the shift is 8 hours, and a shop at 18:00 moves to
				// 10:00.
				var preCentralRestockTime =  DateTime.Now.AddHours (8);
				if (preCentralRestockTime.CompareTo (CentralRestockTime) < 0) {
					// 处理时间不一致的问题
					var newCenterTime = DateTime.Now.AddHours (4);
					var tSpanFix = CentralRestockTime.Subtract (newCenterTime);
					Debug.LogWarning ("Inconsistency time settings!!");
                    Debug.Log(string.Format("Now: {0} CentralRestockTime: {1}", DateTime.Now, CentralRestockTime));
					var shopFiles = new List<string> (10);
					GetAllExistingShopFileName (shopFiles);
					for (var i = 0; i < shopFiles.Count; i++) {
						var shopPath = shopFiles [i];
						Debug.Log("Beacon shop filename: " + shopPath);
						var shop = new BeaconShop ();
						using (var reader = new BinaryReader (File.Open (shopPath, FileMode.Open))) {
							Debug.Log("Load shop ...");
							shop.RestoreData (reader);
							shop.LastRestockTime = shop.LastRestockTime.Subtract (tSpanFix);
							Debug.Log("Change shop LastRestockTime to " + shop.LastRestockTime);
						}
						using (var writer = new BinaryWriter (File.Open (shopPath, FileMode.Create))) {
							shop.WriteData (writer);
							Debug.Log("Save shop ...");
						}
					}
					// The corrected value lives in memory only; the global file is rewritten by
					// UpdateCentralRestockTime once this time has passed.
					CentralRestockTime = newCenterTime;
					Debug.Log("Change CentralRestockTime to " + CentralRestockTime);	
				}
				GC.Collect ();
			}
		}
		#endregion Save&Load

		#region Restock Mechanism

		/// <summary>
		/// Updates the central restock time.
		/// </summary>
		public static void UpdateCentralRestockTime()
		{
			// Acts only after the central time has passed. From an unset time it starts four hours
			// from now; otherwise it steps in four-hour increments until the time is strictly in
			// the future, keeping the original four-hour grid. For example, 09:00 with now at
			// 17:30 becomes 13:00, then 17:00, then 21:00. Only then is the value saved.
			if (CentralRestockTime.CompareTo (DateTime.Now) < 0) {
				if(CentralRestockTime.CompareTo(DateTime.MinValue) == 0) {
					CentralRestockTime = DateTime.Now.AddHours (4);
				}
				else {
					while (CentralRestockTime.CompareTo(DateTime.Now) <= 0) {
						CentralRestockTime = CentralRestockTime.AddHours (4);
					}
				}
				var path = GetBeaconShopGlobalParamsFileName ();
				var folderPath = Path.GetDirectoryName (path);
				if (!Directory.Exists (folderPath)) {
					Directory.CreateDirectory (folderPath);
				}
				using (var writer = new BinaryWriter (File.Open (path, FileMode.Create))) {
					var dataBin = CentralRestockTime.ToBinary ();
					writer.Write (dataBin);
				}
			}
		}

		/// <summary>
		/// Determines whether this shop should restock.
		/// </summary>
		public bool ShouldRestock()
		{
			// True while the central time has passed but has not yet been advanced by
			// UpdateCentralRestockTime.
			if (DateTime.Now > CentralRestockTime) {
				return true;
			}

			// UpdateLastRestockTime sets LastRestockTime exactly four hours before the central
			// time, which fails this test; one step of the central time widens the gap to eight
			// hours and the shop is due. With the central time at 21:00, a shop at 17:00 is
			// current and one at 13:00 is due.
			if (CentralRestockTime.Subtract (LastRestockTime).TotalHours > BeaconShop.DEFAULT_STOCK_EXPIRE_HOURS) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Updates this shop's restock time based on the CentralRestockTime
		/// </summary>
		public void UpdateLastRestockTime()
		{
			// Skipped while the central time is unset, because subtracting four hours from
			// DateTime.MinValue falls outside the DateTime range.
			if (CentralRestockTime.CompareTo (DateTime.MinValue) != 0) {
				LastRestockTime = CentralRestockTime.Subtract (new TimeSpan(4, 0, 0));
                Debug.Log("Last restock time: " + LastRestockTime);
            }
            else
            {
                Debug.LogError("Update last restock time while Central restock has never been set");
            }
		}

        /// <summary>
        /// Get time until restock
        /// </summary>
        public TimeSpan GetTimeLeftBeforeRestock()
        {
			// Negative once the central time has passed and before it is advanced.
			return CentralRestockTime.Subtract(DateTime.Now);
        }

        /// <summary>
        /// Get Time left before the item of the day restock
        /// </summary>
        public TimeSpan GetTimeLeftBeforeItemOfTheDayRestock()
        {
            // Time until the next local midnight, the point where the date comparison in
            // CheckRestockingItemOfTheDay changes.
            var tomorrow = DateTime.Now.AddDays(1).Date;
            return tomorrow.Subtract(DateTime.Now);
        }
		#endregion Restock Mechanism
	}
}
