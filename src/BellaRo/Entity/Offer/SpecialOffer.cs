/*
 * Describes one purchasable bundle: a product id for each store platform, a cash price, gem and
 * gold amounts, name arrays for crew, modules and ships, a sprite name, and a type that sets how
 * long the bundle stays valid. The type decides which timing field matters: OfferLenghtInMin for
 * EarlyOffer, OfferEndAt for LimitTimeOffer, and neither for ForeverOffer. Being serializable lets
 * a list of these live inside a Unity asset. Three constructors build an offer from explicit
 * values, from another offer, or from placeholder values.
 */
using UnityEngine;

namespace BellaRo.Entity.Offer
{
    /// <summary>
    /// Serializable so Unity can store instances inside SpecialOfferTable.OfferList in the offer
    /// asset.
    /// </summary>
    [System.Serializable]
    public class SpecialOffer
    {
        /*
         * 1. EarlyOffer is a time based offer, counted from the moment the player started playing
         * 
         * 2. LimitTimeOffer is valid until a fixed end date
         * 
         * 3. ForeverOffer is always valid
         */

        public enum OfferType
        {
            EarlyOffer, LimitTimeOffer, ForeverOffer
        }

        /// <summary>
        /// SpecialOfferManager uses this id as the key for its bought and non-valid lists, for both
        /// platforms.
        /// </summary>
        public string IAPiOSProductId;
        public string IAPAndroidProductId;
        public OfferType Type;

        public float CashPrice;	// mean $
        /* Mean that the offer will last this many minutes after user start game, 
         * offer after that will be ignored */
        public float OfferLenghtInMin;
        
        // this variable will only filled when we use LimitTimeOffer
        public System.DateTime OfferEndAt;
        
        public int GemAmount;
        public int GoldAmount;

        public string[] CrewList;
        public string[] ModuleList;
        public string[] ShipList;

        public string SpriteName;

        /// <summary>
        /// OfferEndAt is not a parameter here, so for a LimitTimeOffer it must be assigned after
        /// construction.
        /// </summary>
        public SpecialOffer(
            OfferType type, 
            float cash,
            float offerLenght,
            int gemAmount, 
            int goldAmount,
            string[] crew,
            string[] module,
            string[] ship,
            string productIdIOS,
            string productIdAndroid,
            string spriteName)
        {
            this.Type = type;
            this.IAPiOSProductId = productIdIOS;
            this.IAPAndroidProductId = productIdAndroid;
            this.CashPrice = cash;
            this.OfferLenghtInMin = offerLenght;
            this.GemAmount = gemAmount;
            this.GoldAmount = goldAmount;
            this.CrewList = crew;
            this.ModuleList = module;
            this.ShipList = ship;
            this.SpriteName = spriteName;
        }

        // copy constructor 
        public SpecialOffer(SpecialOffer otherOffer)
        {
            this.Type = otherOffer.Type;
            this.IAPiOSProductId = otherOffer.IAPiOSProductId;
            this.IAPAndroidProductId = otherOffer.IAPAndroidProductId;
            this.CashPrice = otherOffer.CashPrice;
            this.OfferLenghtInMin = otherOffer.OfferLenghtInMin;
            this.GemAmount = otherOffer.GemAmount;
            this.GoldAmount = otherOffer.GoldAmount;

            // Each array is rebuilt element by element, so resizing or reassigning entries in the
            // copy leaves the source untouched. All three source arrays must be non-null because
            // their Length is read; an offer made by the parameterless constructor has null arrays
            // and would throw here.
            this.CrewList = new string[otherOffer.CrewList.Length];
            for (int i = 0; i < otherOffer.CrewList.Length; ++i)
            {
                this.CrewList[i] = otherOffer.CrewList[i];
            }

            this.ModuleList = new string[otherOffer.ModuleList.Length];
            for (int i = 0; i < otherOffer.ModuleList.Length; ++i)
            {
                this.ModuleList[i] = otherOffer.ModuleList[i];
            }

            this.ShipList = new string[otherOffer.ShipList.Length];
            for (int i = 0; i < otherOffer.ShipList.Length; ++i)
            {
                this.ShipList[i] = otherOffer.ShipList[i];
            }

            this.SpriteName = otherOffer.SpriteName;
        }

        // default constructor
        public SpecialOffer()
        {
            // Placeholder values for a new editor row; the lists stay null until filled, which
            // matters for the copy constructor.
            this.Type = OfferType.EarlyOffer;
            this.IAPiOSProductId = "IAP_KEY_iOS";
            this.IAPAndroidProductId = "IAP_KEY_ANDROID";
            this.CashPrice = 0;
            this.OfferLenghtInMin = 0;
            this.GemAmount = 0;
            this.GoldAmount = 0;
            this.CrewList = null;
            this.ModuleList = null;
            this.ShipList = null;
            this.SpriteName = "SPRITENAME";
        }
    }
}
