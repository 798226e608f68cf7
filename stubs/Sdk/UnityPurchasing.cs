// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid unless a test's own call sets StoreStandIn.pays.
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
	/// <summary>Test-only switch: set by a test's own code, nothing else; purchases fail as declined while false.</summary>
	public static class StoreStandIn
	{
		public static bool pays;
	}

	public enum ProductType { Consumable, NonConsumable }

	public enum PurchaseProcessingResult { Complete }

	public enum PurchaseFailureReason { PaymentDeclined }

	public enum InitializationFailureReason { NoProductsAvailable }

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
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			// Every module passed in is ignored here and the builder starts empty, unlike Unity
			// IAP, where the modules choose and configure the store.
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!definitions.Exists(d => d.id == id)) definitions.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; }
		public ProductType type { get; }

		internal ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; }
		public string localizedPriceString { get; }
		public string localizedTitle { get; }
		public string localizedDescription { get; }

		internal ProductMetadata(decimal price, string title, string description)
		{
			localizedPrice = price;
			// The price string is always a dollar sign with two invariant decimals, unlike Unity
			// IAP, where the store supplies the string in the buyer's own currency and format.
			localizedPriceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
			localizedTitle = title;
			localizedDescription = description;
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		public ProductMetadata metadata { get; }
		/// <summary>
		/// Always true here, unlike Unity IAP, where the store's product metadata decides whether a
		/// product can be bought.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		/// <summary>Only a non-consumable bought earlier in this run keeps a receipt.</summary>
		public bool hasReceipt { get { return definition.type == ProductType.NonConsumable && UnityPurchasing.bought.Contains(definition.id); } }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}
	}

	public class ProductCollection
	{
		public Product[] all { get; }

		internal ProductCollection(Product[] all)
		{
			this.all = all;
		}

		public Product WithID(string id)
		{
			return Array.Find(all, p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }

		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public static class UnityPurchasing
	{
		internal static readonly HashSet<string> bought = new HashSet<string>();

		/// <summary>Answers on the next frame, as the store does asynchronously.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, builder.definitions);
			Debug.Log("Store: initialize with " + store.products.all.Length + " products");
			DOVirtual.DelayedCall(0, () =>
			{
				// Initialization fails here only when no product was added; Unity IAP can also
				// fail for other reasons, such as purchasing being unavailable or the app not
				// being known to the store.
				if (store.products.all.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(store, store);
			});
		}
	}

	/// <summary>The controller and extensions handed to the listener.</summary>
	class Store : IStoreController, IExtensionProvider, IAppleExtensions
	{
		readonly IStoreListener listener;

		public ProductCollection products { get; }

		internal Store(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			Product[] all = new Product[definitions.Count];
			int consumables = 0, nonConsumables = 0;
			for (int i = 0; i < all.Length; i++)
			{
				ProductDefinition d = definitions[i];
				// Price list: consumables $0.99, $1.99, ... in the order added; non-consumables from $2.99.
				decimal price = d.type == ProductType.Consumable ? 0.99m + consumables++ : 2.99m + nonConsumables++;
				// The title is the id's text after its last dot, and the description is the whole
				// id, unlike Unity IAP, where both come from the store's listing.
				string title = d.id.Substring(d.id.LastIndexOf('.') + 1);
				all[i] = new Product(d, new ProductMetadata(price, title, d.id));
			}
			products = new ProductCollection(all);
		}

		public void InitiatePurchase(Product product)
		{
			bool paid = StoreStandIn.pays;
			Debug.Log("Store: purchase " + product.definition.id + " " + product.metadata.localizedPriceString + (paid ? ": paid" : ": payment declined"));
			DOVirtual.DelayedCall(0, () =>
			{
				if (!paid)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				if (product.definition.type == ProductType.NonConsumable) UnityPurchasing.bought.Add(product.definition.id);
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			});
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T extension ? extension : default(T);
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			Debug.Log("Store: no App Store here, nothing restored");
			// Always reports failure, unlike Unity IAP on Apple platforms, where the callback gets
			// true once a restore completes.
			DOVirtual.DelayedCall(0, () => callback(false));
		}
	}
}
