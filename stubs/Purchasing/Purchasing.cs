// Stand-in of Unity IAP (UnityEngine.Purchasing): not the real store; every purchase ends unpaid and restore finds nothing unless a test's own StandInStore call says otherwise.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Every store answer arrives synchronously inside the call that asks for it, where Unity IAP
    /// answers later: Initialize calls OnInitialized or OnInitializeFailed before it returns,
    /// InitiatePurchase reports the purchase or a PaymentDeclined failure at once, and
    /// RestoreTransactions replays owned products before its callback.
    /// </summary>
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public ProductType type { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        readonly string productId;

        internal ProductMetadata(string productId)
        {
            this.productId = productId;
        }

        // The price text the store gives for this product: none unless a test set one with StandInStore.SetPrice.
        public string localizedPriceString
        {
            get
            {
                string price;
                return StandInStore.prices.TryGetValue(productId, out price) ? price : "";
            }
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true here, while in Unity IAP it reflects whether the store offers the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            this.metadata = new ProductMetadata(definition.id);
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        internal ProductCollection(Product[] all)
        {
            this.all = all;
        }

        public Product WithID(string id)
        {
            foreach (Product product in all)
            {
                if (product.definition.id == id)
                {
                    return product;
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;

        public static StandardPurchasingModule Instance()
        {
            if (instance == null)
            {
                instance = new StandardPurchasingModule();
            }
            return instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        /// <summary>
        /// The given modules are ignored, unlike Unity IAP, which configures its store from them.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.RemoveAll(d => d.id == id);
            definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.definitions.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.definitions)
            {
                products.Add(new Product(definition));
            }
            StandInStoreController controller = new StandInStoreController(listener, new ProductCollection(products.ToArray()));
            listener.OnInitialized(controller, controller);
        }
    }

    // Control surface for tests: what the player has paid for and the prices the store shows.
    public static class StandInStore
    {
        // Product id -> price text the store gives; empty by default.
        public static readonly Dictionary<string, string> prices = new Dictionary<string, string>();

        // Non-consumables the player owns; a restore hands these back. Empty by default.
        public static readonly HashSet<string> owned = new HashSet<string>();

        // Product ids whose next purchase the player pays.
        static readonly List<string> paidNext = new List<string>();

        // Product ids of every purchase started, in order.
        public static readonly List<string> purchaseRequests = new List<string>();

        public static void SetPrice(string productId, string price)
        {
            prices[productId] = price;
        }

        // The next purchase of this product ends paid (once per call).
        public static void PayNextPurchase(string productId)
        {
            paidNext.Add(productId);
        }

        public static void Reset()
        {
            prices.Clear();
            owned.Clear();
            paidNext.Clear();
            purchaseRequests.Clear();
        }

        internal static bool takePayment(string productId)
        {
            return paidNext.Remove(productId);
        }
    }

    class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;

        public ProductCollection products { get; private set; }

        internal StandInStoreController(IStoreListener listener, ProductCollection products)
        {
            this.listener = listener;
            this.products = products;
        }

        public void InitiatePurchase(Product product)
        {
            string id = product.definition.id;
            StandInStore.purchaseRequests.Add(id);

            if (StandInStore.takePayment(id))
            {
                if (product.definition.type != ProductType.Consumable)
                {
                    StandInStore.owned.Add(id);
                }
                // The listener's PurchaseProcessingResult is discarded, so Pending never holds a
                // purchase back for later delivery as Unity IAP would.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T)
            {
                return (T)(object)this;
            }
            return default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in products.all)
            {
                if (StandInStore.owned.Contains(product.definition.id))
                {
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
            if (callback != null)
            {
                callback(true);
            }
        }
    }
}
