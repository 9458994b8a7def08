/*
 * Holds the fields of one special offer: cash price, length in minutes, gem and gold amounts,
 * names of granted crews, modules and ships, a sprite name and purchase state. All values come in
 * through the constructor, and the two store product ids are kept private.
 */
using UnityEngine;

namespace BellaRo
{
	public class SpecialOfferItem : Item
	{
		public BellaRo.Entity.Offer.SpecialOffer.OfferType OfferType;
		public float CashPrice;
		public float OfferLenghtInMin;
		public int GemAmount;
		public int GoldAmount;
		public string[] CrewList;
		public string[] ModuleList;
		public string[] ShipList;
		public string SpriteName;
		public bool AlreadyBought;
		public string FormattedPrice;
		
		private string mIAPiOSProductID;
		private string mIAPAndroidProductID;

		public string IAPProductId
		{
			// Always returns the Android product id.
			get { return mIAPAndroidProductID; }
		}

		public SpecialOfferItem(
			BellaRo.Entity.Offer.SpecialOffer.OfferType offerType,
			float cash,
			float offerLenght,
			int gemAmount,
			int goldAmount,
			string[] crew,
			string[] module,
			string[] ship,
			string iosProductId,
			string androidProductId,
			string spriteName,
			bool isAlreadyBought
			)
		{
			OfferType = offerType;
			CashPrice = cash;
			OfferLenghtInMin = offerLenght;
			GemAmount = gemAmount;
			GoldAmount = goldAmount;
			// The arrays are stored by reference, so later changes made by the caller show up
			// here.
			CrewList = crew;
			ModuleList = module;
			ShipList = ship;
			mIAPiOSProductID = iosProductId;
			mIAPAndroidProductID = androidProductId;
			SpriteName = spriteName;
			AlreadyBought = isAlreadyBought;
			// Starts empty; nothing in this class fills it in.
			FormattedPrice = string.Empty;
		}
		
	}
}
