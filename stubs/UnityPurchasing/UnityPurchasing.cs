// Stand-in for Unity IAP (UnityEngine.Purchasing) over Google Play billing: a store that
// initialises, lists the products it was given (with no store price, so the game shows its own
// prices), and answers every purchase unpaid (PaymentDeclined). The store's answers come on the frame loop, a frame after the call.
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
	}

	/// <summary>Why the store could not start; this store always starts.</summary>
	public enum InitializationFailureReason
	{
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
		DuplicateTransaction,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public interface IPurchasingModule
	{
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			// The modules passed in are ignored in this stub.
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			// The type argument is dropped here; Unity's ProductDefinition keeps it.
			products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }

		internal ProductDefinition(string id)
		{
			this.id = id;
			storeSpecificId = id;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		readonly List<Product> all;

		internal ProductCollection(List<Product> all)
		{
			this.all = all;
		}

		public Product WithID(string id)
		{
			return all.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Debug.Log("Billing: initialise with " + builder.products.Count + " products");
			List<Product> products = builder.products.Select(d => new Product {
				definition = d,
				metadata = new ProductMetadata(),
				availableToPurchase = true,
			}).ToList();
			Store store = new Store(listener, new ProductCollection(products));
			Later(() => listener.OnInitialized(store, store));
		}

		static void Later(Action answer)
		{
			FrameLoopScheduler.Instance.EveryFrame(() => {
				answer();
				return false;
			});
		}

		sealed class Store : IStoreController, IExtensionProvider
		{
			readonly IStoreListener listener;

			public ProductCollection products { get; private set; }

			public Store(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(Product product)
			{
				Debug.Log("Billing: purchase of " + product.definition.id + " asked; not paid");
				Later(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
			}

			public void ConfirmPendingPurchase(Product product)
			{
				// In this stub a confirmation is only logged; Unity's controller finishes the
				// pending transaction with the store.
				Debug.Log("Billing: purchase " + product.transactionID + " of " + product.definition.id + " confirmed");
			}
		}
	}
}
