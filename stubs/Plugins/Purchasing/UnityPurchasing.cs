// Stand-in for Unity IAP (UnityEngine.Purchasing; no app store here): initialises at once with the products it
// was given; a purchase answers unpaid (OnPurchaseFailed, PaymentDeclined) and no product has a receipt.
// Stand-in only: StandardPurchasingModule.AllowNextPurchase(receipt), a test's own call, makes the next purchase
// succeed with that receipt; StandardPurchasingModule.Calls records the purchases asked for and confirmed.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, Subscription }
	public enum PurchaseProcessingResult { Pending }
	public enum PurchaseFailureReason { UserCancelled, PaymentDeclined }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider { }
	public interface IStoreConfiguration { }
	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		internal ProductDefinition(string id) { this.id = id; }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public bool hasReceipt { get { return receipt != null; } }
		public string receipt { get; internal set; }
		internal Product(ProductDefinition definition) { this.definition = definition; }
	}

	public class ProductCollection
	{
		readonly List<Product> list;
		internal ProductCollection(List<Product> list) { this.list = list; }
		public Product[] all { get { return list.ToArray(); } }
		public Product WithID(string id) { return list.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
	}

	public class StandardPurchasingModule
	{
		internal static string allowedReceipt;
		public static readonly List<string> Calls = new List<string>();

		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }

		// Stand-in only (tests): the next purchase succeeds and its product carries this receipt.
		public static void AllowNextPurchase(string receipt) { allowedReceipt = receipt; }
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
		public T Configure<T>() where T : IStoreConfiguration { return (T)(IStoreConfiguration)this; }
		public void SetPublicKey(string key) { }
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var controller = new StoreController(listener, builder.definitions.ConvertAll(d => new Product(d)));
			listener.OnInitialized(controller, controller);
		}

		class StoreController : IStoreController, IExtensionProvider
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; private set; }

			public StoreController(IStoreListener listener, List<Product> list)
			{
				this.listener = listener;
				products = new ProductCollection(list);
			}

			public void InitiatePurchase(Product product)
			{
				StandardPurchasingModule.Calls.Add("InitiatePurchase " + product.definition.id);
				string receipt = StandardPurchasingModule.allowedReceipt;
				StandardPurchasingModule.allowedReceipt = null;
				if (receipt == null)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.receipt = receipt;
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			public void ConfirmPendingPurchase(Product product)
			{
				StandardPurchasingModule.Calls.Add("ConfirmPendingPurchase " + product.definition.id);
				product.receipt = null;
			}
		}
	}
}
