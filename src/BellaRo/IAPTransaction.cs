namespace BellaRo
{
    /// <summary>
    /// One store purchase: the product bought, the store's id of the transaction and its receipt.
    /// </summary>
    public class IAPTransaction
    {
        public IAPTransaction(string productID, string transactionID, string receipt)
        {
            ProductID = productID;
            TransactionID = transactionID;
            Receipt = receipt;
        }

        public string ProductID { get; private set; }
        public string TransactionID { get; private set; }
        public string Receipt { get; private set; }
    }
}
