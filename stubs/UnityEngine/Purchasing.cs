// Stand-in of Unity IAP (UnityEngine.Purchasing): a store that initialises, lists the products of its catalog (Resources/IAPProductCatalog) at their prices, and fails every purchase as unpaid unless a test sets UnityPurchasing.PurchasesSucceed.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Initialize builds a Store from the builder's products and posts its Initialized call to a
	/// later frame. Purchases then run through InitiatePurchase, Deliver and the listener's
	/// ProcessPurchase. Pending transactions sit in one static table that every Store shares.
	/// </summary>
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public interface IPurchasingModule { }
	public interface IStoreExtension { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule sInstance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return sInstance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> mProducts = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!mProducts.Exists(p => p.id == id))
				mProducts.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		/// <summary>
		/// The price string is always in dollars with two decimals and the currency is always USD,
		/// the title is the product id and the description is empty, whereas Unity reports the
		/// store's localised metadata.
		/// </summary>
		internal Product(ProductDefinition definition, decimal price)
		{
			this.definition = definition;
			metadata = new ProductMetadata(price.ToString("$0.00", System.Globalization.CultureInfo.InvariantCulture), definition.id, "", "USD", price);
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get; internal set; }
		public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		readonly Product[] mProducts;

		internal ProductCollection(Product[] products) { mProducts = products; }

		public Product[] all { get { return mProducts; } }
		public Product WithID(string id) { return Array.Find(mProducts, p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

		public Product purchasedProduct { get; private set; }
	}

	public static class UnityPurchasing
	{
		/// <summary>Test-only switch (src never sets it): true makes every purchase paid, false (the default) fails each as unpaid.</summary>
		public static bool PurchasesSucceed { get; set; }

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, builder.mProducts);
			Later.Post(store.Initialized);
		}
	}

	// One initialised store: answers come on a later frame; a purchase left Pending is delivered again at the next initialisation until confirmed.
	class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		static readonly Dictionary<string, string> sPendingTransactions = new Dictionary<string, string>();
		static int sNextTransaction = 1000;

		readonly IStoreListener mListener;
		readonly ProductCollection mProducts;

		internal Store(IStoreListener listener, List<ProductDefinition> definitions)
		{
			mListener = listener;
			// The store lists the products its catalog holds, at the catalog's prices ({"products": [{"id", "googlePrice": {"num"}}]}).
			TextAsset catalog = Resources.Load<TextAsset>("IAPProductCatalog");
			var prices = new Dictionary<string, decimal>();
			if (catalog != null)
				foreach (Dictionary<string, object> p in (List<object>)((Dictionary<string, object>)Json.Parse(catalog.text))["products"])
					prices[(string)p["id"]] = decimal.Parse(((Json.Number)((Dictionary<string, object>)p["googlePrice"])["num"]).Text, System.Globalization.CultureInfo.InvariantCulture);
			mProducts = new ProductCollection(definitions.FindAll(d => prices.ContainsKey(d.id)).ConvertAll(d => new Product(d, prices[d.id])).ToArray());
		}

		internal void Initialized()
		{
			mListener.OnInitialized(this, this);
			foreach (KeyValuePair<string, string> pending in new List<KeyValuePair<string, string>>(sPendingTransactions))
			{
				Product product = mProducts.WithID(pending.Key);
				if (product != null)
					Deliver(product, pending.Value);
			}
		}

		void Deliver(Product product, string transactionID)
		{
			product.transactionID = transactionID;
			product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + transactionID + "\",\"Payload\":\"\"}";
			if (mListener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
				sPendingTransactions[product.definition.id] = transactionID;
			else
				sPendingTransactions.Remove(product.definition.id);
		}

		public ProductCollection products { get { return mProducts; } }

		public void InitiatePurchase(string productId) { InitiatePurchase(mProducts.WithID(productId)); }
		public void InitiatePurchase(Product product)
		{
			Later.Post(() =>
			{
				if (product == null)
					return;
				if (sPendingTransactions.ContainsKey(product.definition.id))
					mListener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				else if (!UnityPurchasing.PurchasesSucceed)
					mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				else
					Deliver(product, "T" + sNextTransaction++);
			});
		}

		public void ConfirmPendingPurchase(Product product)
		{
			if (product != null)
				sPendingTransactions.Remove(product.definition.id);
		}

		public T GetExtension<T>() where T : IStoreExtension { return this is T ? (T)(object)this : default(T); }

		// Nothing was bought before on this device, so there is nothing to restore.
		public void RestoreTransactions(Action<bool> callback) { Later.Post(() => callback(true)); }
	}
}
