/*
 * Holds the in-game store catalogue as one lazily created shared instance. It gathers module and
 * weapon-module items read from data files under the game data folder, five fixed gem offers,
 * three fixed hangar enhancements and the special offers returned by SpecialOfferManager. Load
 * must run before the indexed getters return anything, because each getter checks its index
 * against a counter that only the loaders set and Unload zeroes. Store-formatted prices arriving
 * per product ID are written onto the matching gem and offer items and also kept in a price
 * dictionary.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using BellaRo;

	public class CashStore {
		#region Singleton
		private static CashStore mInstance;
		#endregion
		
		//Product ID - constant content
		public const string IAP_GEM_OFFER_01_PRODUCT_ID = "gem_offer_01";
		public const string IAP_GEM_OFFER_02_PRODUCT_ID = "gem_offer_02";
		public const string IAP_GEM_OFFER_03_PRODUCT_ID = "gem_offer_03";
		public const string IAP_GEM_OFFER_04_PRODUCT_ID = "gem_offer_04";
		public const string IAP_GEM_OFFER_05_PRODUCT_ID = "gem_offer_05";
		public const string IAP_SPECIAL_OFFER_01_ID = "special_offer_01_survive_pack";
		public const string IAP_SPECIAL_OFFER_02_ID = "special_offer_02_striker_pack";
		public const string IAP_SPECIAL_OFFER_03_ID = "special_offer_03_solid_pack";
		/// <summary>
		/// Gem offer product IDs, in the same order as mGemSpriteList, so index i of both lists
		/// describes one offer.
		/// </summary>
		private List<string> mGemProductIdList;
		//Product Prices - item (Item will store price formatted)
		Dictionary<string,string> mAllProductPriceFormatted;
		/// <summary>
		/// Sprite names paired by index with mGemProductIdList; its count decides how many gem
		/// offers LoadGemItems builds.
		/// </summary>
		List<string> mGemSpriteList;
        #region Public Instancing
        //The number of item
        public int NumberOfTotalCrews = 0;
        /// <summary>
        /// These counters bound the indexed getters below; each is set by its loader together with
        /// the matching list and reset to zero by Unload.
        /// </summary>
        public int NumberOfTotalModuleItems = 0;
        public int NumberOfTotalWeaponModuleItems = 0;
        public int NumberOfTotalGemOffers = 0;
        public int NumberOfTotalHangarEnhanceItems = 0;
        public int NumberOfOfferItems = 0;

        //Items
        List<GemOfferItem> mGemItems;
        List<ModuleItem> mModuleItems;
        List<ModuleItem> mWeaponModuleItems;
        List<CrewDataItem> mCrewDataItems;
        List<HangarEnhanceItem> mHangarEnhanceItems;
        List<SpecialOfferItem> mOfferItems;
        #endregion

        #region Public Methods
        //This means every singleton only can be used after Load Call.
        CashStore()
	    {
            // The constructor is private, so instances come only from Current; the sprite and
            // product ID lists filled here last for the life of the instance and Unload leaves
            // them alone.
            NumberOfTotalCrews = 0;
            NumberOfTotalGemOffers = 0;
            NumberOfTotalModuleItems = 0;
            NumberOfTotalWeaponModuleItems = 0;
            NumberOfTotalHangarEnhanceItems = 0;
			mGemItems = new List<GemOfferItem>(5);
			mModuleItems = new List<ModuleItem>(20);
            mWeaponModuleItems = new List<ModuleItem>(20);
            mCrewDataItems = new List<CrewDataItem>(10);
            mHangarEnhanceItems = new List<HangarEnhanceItem>(3);
			mOfferItems = new List<SpecialOfferItem> (3);
			mAllProductPriceFormatted = new Dictionary<string, string> ();

            mGemSpriteList = new List<string> ();
			mGemSpriteList.Add ("gem_small");
			mGemSpriteList.Add ("gem_regular");
			mGemSpriteList.Add ("gem_medium");
			mGemSpriteList.Add ("gem_large");
			mGemSpriteList.Add ("gem_jumbo");

			mGemProductIdList = new List<string> ();
			mGemProductIdList.Add (IAP_GEM_OFFER_01_PRODUCT_ID);
			mGemProductIdList.Add (IAP_GEM_OFFER_02_PRODUCT_ID);
			mGemProductIdList.Add (IAP_GEM_OFFER_03_PRODUCT_ID);
			mGemProductIdList.Add (IAP_GEM_OFFER_04_PRODUCT_ID);
			mGemProductIdList.Add (IAP_GEM_OFFER_05_PRODUCT_ID);
	    }

		//Singleton instancing
		public static CashStore Current{
			get 
			{
				// The instance is created on first access, but nothing here loads data, so callers
				// still need Load before reading items.
				if (mInstance == null) {
					mInstance = new CashStore ();
				}
				return mInstance;
			}
		}

	    /// <summary>
	    /// Each loader clears its own list first, so calling Load again rebuilds the catalogue
	    /// instead of appending to it.
	    /// </summary>
	    public void Load () {
            LoadModuleItems();
			LoadWeaponModuleItems();
            LoadGemItems();
	        LoadHangarEnhanceItem();
			LoadOfferItem ();
	    }

        /// <summary>
        /// Zeroing the counters makes every indexed getter return null until the next Load; the
        /// formatted-price dictionary and the fixed ID and sprite lists are kept.
        /// </summary>
        public void Unload()
        {
            NumberOfTotalCrews = 0;
            NumberOfTotalGemOffers = 0;
            NumberOfTotalModuleItems = 0;
            NumberOfTotalWeaponModuleItems = 0;
            NumberOfTotalHangarEnhanceItems = 0;
			NumberOfOfferItems = 0;
            mGemItems.Clear();
            mModuleItems.Clear();
            mWeaponModuleItems.Clear();
            mCrewDataItems.Clear();
            mHangarEnhanceItems.Clear();
			mOfferItems.Clear ();
        }
        #endregion

        #region Internal Methods
        //Load cashstore data from file
        private void LoadCrewDataItems() {
            // Reads a version int, then a count, then that many crew records, each restored with
            // that version. FileMode.Open throws if the file is missing, and the using block
            // closes the reader and stream either way.
            using (BinaryReader binaryReader = new BinaryReader(File.Open(GetCrewDataItemSavedFileName(), FileMode.Open))) {
                mCrewDataItems.Clear();

                int itemVersion = binaryReader.ReadInt32();
                NumberOfTotalCrews = binaryReader.ReadInt32();
                for (int i = 0; i < NumberOfTotalCrews; i++) {
                    CrewDataItem crewDataItem = new CrewDataItem(new CrewData(), 0);
                    crewDataItem.RestoreData(binaryReader, itemVersion);
                    mCrewDataItems.Add(crewDataItem);
                }
            }
        }

        //Load cashstore data
        private void LoadModuleItems() {
            mModuleItems.Clear();
            ModuleItemDB moduleItemDB = new ModuleItemDB();
            // Items are taken after Sort, so index i in GetModuleITemAt follows the DB's sorted
            // order, not the file order.
            moduleItemDB.LoadFromFile(GetModuleItemDataSavedFileName(), false);
            moduleItemDB.Sort();
            NumberOfTotalModuleItems = moduleItemDB.GetNumberOfTotalItem();
            for (int i = 0; i < NumberOfTotalModuleItems; i++) {
                ModuleItem moduleItem = moduleItemDB.GetModuleItemAtIndex(i);
                moduleItem.Currency = 2;
                mModuleItems.Add(moduleItem);
            }
        }

		//Load cashstore data
		private void LoadWeaponModuleItems() {
			mWeaponModuleItems.Clear();
			ModuleItemDB weaponModuleItemDB = new ModuleItemDB();
			// Same flow as LoadModuleItems but with the weapon data file; it feeds
			// GetWeaponModuleItemAt.
			weaponModuleItemDB.LoadFromFile(GetWeaponModuleItemDataSavedFileName(), false);
			weaponModuleItemDB.Sort();
			NumberOfTotalWeaponModuleItems = weaponModuleItemDB.GetNumberOfTotalItem();
			for (int i = 0; i < NumberOfTotalWeaponModuleItems; i++) {
                ModuleItem weaponModuleItem = weaponModuleItemDB.GetModuleItemAtIndex(i);
				weaponModuleItem.Currency = 2;
                mWeaponModuleItems.Add(weaponModuleItem);
			}
		}

        //Load cashstore data
        private void LoadGemItems() {
            // Builds one offer per sprite by pairing mGemSpriteList[i] with mGemProductIdList[i],
            // taking the gem count and price from the static lookups. For example, gem_offer_03
            // gives 150 gems at 4.99. The ID list must be at least as long as the sprite list, or
            // the indexing throws.
            NumberOfTotalGemOffers = mGemSpriteList.Count;
            mGemItems.Clear();
			for (int i = 0; i < mGemSpriteList.Count; i++) {
				mGemItems.Add (new GemOfferItem (GetNumberOfGemFromIAPProductId (mGemProductIdList [i]),
					GetGemOfferPriceFromIAPProductId (mGemProductIdList [i]),
					mGemProductIdList [i],
					mGemSpriteList [i]));
			}
		}            
	
		//Load cashStore data
	    private void LoadHangarEnhanceItem() {
            // Fixed at 3 to match the three items added below; GetHangarEnhanceItemAt bounds on
            // this number, so it must change along with the list.
            NumberOfTotalHangarEnhanceItems = 3;
            mHangarEnhanceItems.Clear();
            mHangarEnhanceItems.Add(new HangarEnhanceItem(3, 10) { Price = 50, Currency = 2 });
            mHangarEnhanceItems.Add(new HangarEnhanceItem(1, 5) { Price = 50, Currency = 2 });
            mHangarEnhanceItems.Add(new HangarEnhanceItem(2, 1) { Price = 100, Currency = 2 });
        }

		//Load Offer Item
		private void LoadOfferItem() {
			mOfferItems.Clear ();
			// The list is replaced by the one the manager returns rather than filled, and the
			// counter follows its size.
			mOfferItems = SpecialOfferManager.Current.GetValidSpecialOffer ();
			NumberOfOfferItems = mOfferItems.Count;
		}

		/// <summary>
		/// Refreshes the special offers alone, without rebuilding the other catalogues.
		/// </summary>
		public void ReloadOfferItem() {
			LoadOfferItem ();
		}

		//When player bought the set
		public void RemoveOfferItem(string offerIAPKey) {
			// Drops offers with the bought product ID, then re-syncs the counter so GetOfferItemAt
			// stays in range.
			for (int i = 0; i < mOfferItems.Count; i++) {
				if (mOfferItems [i].IAPProductId == offerIAPKey) {
					mOfferItems.Remove (mOfferItems [i]);
				}
			}
			NumberOfOfferItems = mOfferItems.Count;
		}

		public GemOfferItem GetGemOfferItemAt(int index) {
			// Bounds come from the counter rather than mGemItems.Count, so out-of-range and
			// pre-Load indices return null instead of throwing; the getters below follow the same
			// pattern.
			if (index < 0 || index >= NumberOfTotalGemOffers) {
				return null;
			}
			return mGemItems[index];
		}

		public GemOfferItem GetGemOfferItemByID(string productID) {
			for (int i = 0; i < mGemItems.Count; i++) {
				if (mGemItems[i].IAPProductId == productID) {
					return mGemItems[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Sets the string on the first gem offer and the first special offer that carry this ID,
		/// then records it. Dictionary.Add throws on a repeated ID, so
		/// ClearProductItemPriceFormatted must run before the same prices are set again.
		/// </summary>
		public void SetProductItemWithCurrencyFormatted(string productID, string currencyFormatted) {
			string priceFormatted = currencyFormatted;
			for (int i = 0; i < mGemItems.Count; i++) {
				if (productID == mGemItems [i].IAPProductId) {
					mGemItems [i].FormattedPrice = priceFormatted;
					break;
				}
			}
			Debug.LogFormat ("[CashStore] find product ID: {0} from offerItems", productID);
			for (int i = 0; i < mOfferItems.Count; i++) {
				if (productID == mOfferItems [i].IAPProductId) {
					mOfferItems [i].FormattedPrice = priceFormatted;
					break;
				}
			}
			mAllProductPriceFormatted.Add (productID, currencyFormatted);
		}

		public void ClearProductItemPriceFormatted() {
			mAllProductPriceFormatted.Clear ();
		}

		public bool CheckContainsProductID(string productID) {
			// Only gem offer IDs are matched; special-offer IDs return false.
			return mGemProductIdList.Contains (productID);
		}

		public ModuleItem GetModuleITemAt(int index) {
			if (index < 0 || index >= NumberOfTotalModuleItems) {
				return null;
			}
			return mModuleItems[index];
		}

		public SpecialOfferItem GetOfferItemAt(int index) {
			if (index < 0 || index >= NumberOfOfferItems) {
				return null;
			}
			return mOfferItems [index];
		}

		public SpecialOfferItem GetSpecialOfferItemByProductID(string productID) {
			for (int i = 0; i < mOfferItems.Count; i++) {
				if (mOfferItems [i].IAPProductId == productID) {
					return mOfferItems [i];
				}
			}
			return null;
		}

		public ModuleItem GetWeaponModuleItemAt(int index) {
			if (index < 0 || index >= NumberOfTotalWeaponModuleItems) {
				return null;
			}
			return mWeaponModuleItems[index];

		}

		public CrewDataItem GetCrewDataAt(int index) {
			if (index < 0 || index >= NumberOfTotalCrews) {
				return null;
			}
			return mCrewDataItems[index];
		}

		public HangarEnhanceItem GetHangarEnhanceItemAt (int index) {
			if (index < 0 || index >= NumberOfTotalHangarEnhanceItems) {
				return null;
			}
			return mHangarEnhanceItems[index];
		}
        #endregion

        #region Media Support (to move to Media.cs?)
        public static string GetSaveDataCashStoreDirectory() {
			// All cash store data files sit in a CashStoreData folder under FileManager's game
			// data folder.
			return Path.Combine (FileManager.GetGameDataFolder (), "CashStoreData");
        }

        public static string GetCrewDataItemSavedFileName() {
            return Path.Combine (GetSaveDataCashStoreDirectory(), string.Format("CrewDataItem.dat"));
        }

        public static string GetModuleItemDataSavedFileName() {
            return Path.Combine(GetSaveDataCashStoreDirectory(), string.Format("ModuleItemData.dat"));
        }

		public static string GetWeaponModuleItemDataSavedFileName() {
			return Path.Combine(GetSaveDataCashStoreDirectory(), string.Format("WeaponModuleItemData.dat"));
		}

		/// <summary>
		/// Maps each gem product ID to its gem count, from 25 for gem_offer_01 up to 1000 for
		/// gem_offer_05; any other ID gives -1.
		/// </summary>
		public static int GetNumberOfGemFromIAPProductId(string productId) {
			if (productId == IAP_GEM_OFFER_01_PRODUCT_ID) {
				return 25;
			} else if (productId == IAP_GEM_OFFER_02_PRODUCT_ID) {
				return 55;
			} else if (productId == IAP_GEM_OFFER_03_PRODUCT_ID) {
				return 150;
			} else if (productId == IAP_GEM_OFFER_04_PRODUCT_ID) {
				return 350;
			} else if (productId == IAP_GEM_OFFER_05_PRODUCT_ID) {
				return 1000;
			} else {
				return -1;
			}
		}

		/// <summary>
		/// Numeric prices in the same ID order, from 0.99 to 24.99, with -1.0 for unknown IDs;
		/// these are separate from the formatted strings set by
		/// SetProductItemWithCurrencyFormatted.
		/// </summary>
		public static float GetGemOfferPriceFromIAPProductId(string productId) {
			if (productId == IAP_GEM_OFFER_01_PRODUCT_ID) {
				return 0.99f;
			} else if (productId == IAP_GEM_OFFER_02_PRODUCT_ID) {
				return 1.99f;
			} else if (productId == IAP_GEM_OFFER_03_PRODUCT_ID) {
				return 4.99f;
			} else if (productId == IAP_GEM_OFFER_04_PRODUCT_ID) {
				return 9.99f;
			} else if (productId == IAP_GEM_OFFER_05_PRODUCT_ID) {
				return 24.99f;
			} else {
				return -1.0f;
			}
		}
        #endregion
    }
