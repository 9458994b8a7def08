using System;
using System.Collections.Generic;

namespace BellaRo
{
    /// <summary>
    /// The record of gem purchases that are paid but not yet credited, so that TitleScene credits
    /// them on the next start, even after a crash. The store tells through the WP8StaticInterop
    /// hooks: a consumable it still holds as active is unfulfilled. With no store hook set there is
    /// no store, so the record stays empty.
    /// </summary>
    public class IAPManager
    {
        private static readonly string[] mProductIds =
        {
            CashStore.IAP_GEM_OFFER_01_PRODUCT_ID,
            CashStore.IAP_GEM_OFFER_02_PRODUCT_ID,
            CashStore.IAP_GEM_OFFER_03_PRODUCT_ID,
            CashStore.IAP_GEM_OFFER_04_PRODUCT_ID,
            CashStore.IAP_GEM_OFFER_05_PRODUCT_ID
        };

        private static IAPManager mInstance;

        private readonly List<IAPTransaction> mUnfulfilledTransactions = new List<IAPTransaction>();

        public static IAPManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new IAPManager();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Asks the store again and calls back with every unfulfilled purchase (none without a store).
        /// </summary>
        public void AsyncGetAllUnfulfilledTransactions(Action<IAPTransaction[]> callback)
        {
            if (WP8StaticInterop.ExternCheckIAPProductsAreActive == null)
            {
                callback(mUnfulfilledTransactions.ToArray());
                return;
            }
            WP8StaticInterop.CheckIAPProductsAreActive(mProductIds, (string[] productIds, bool[] isActive) =>
            {
                mUnfulfilledTransactions.Clear();
                for (int i = 0; i < productIds.Length; ++i)
                {
                    if (isActive[i])
                    {
                        mUnfulfilledTransactions.Add(new IAPTransaction(productIds[i], string.Empty, string.Empty));
                    }
                }
                callback(mUnfulfilledTransactions.ToArray());
            });
        }

        /// <summary>
        /// Takes the purchase off the record once the store has been told it is credited.
        /// </summary>
        public bool MarkTransactionAsFulfilled(IAPTransaction transaction, out string errCode, out string errMessage)
        {
            errCode = string.Empty;
            errMessage = string.Empty;
            if (transaction == null)
            {
                errCode = "NO_TRANSACTION";
                errMessage = "No transaction to mark as fulfilled";
                return false;
            }
            mUnfulfilledTransactions.RemoveAll((IAPTransaction t) => t.ProductID == transaction.ProductID);
            return true;
        }
    }
}
