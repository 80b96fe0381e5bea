// Stand-in for Unity IAP (UnityEngine.Purchasing): the products the game configures, with titles
// and prices from this stand-in's own settings (StoreSettings). Every purchase answers unpaid and no
// product has a receipt, unless a test's own call (Store.MarkPaid) marks a product paid.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum PurchaseProcessingResult { Complete, Pending }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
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
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class IDs : IEnumerable
    {
        readonly Dictionary<string, string[]> ids = new Dictionary<string, string[]>();
        public void Add(string id, params string[] stores) { ids[id] = stores; }
        public IEnumerator GetEnumerator() { return ids.GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        /// <summary>
        /// Both modules are ignored here and each call returns a fresh, empty builder; in Unity IAP
        /// the modules decide which stores the configuration targets.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
        /// <summary>
        /// The per-store IDs are dropped in this stub, so products are known only by their own id,
        /// unlike Unity IAP, where these IDs map a product to each store's own identifier.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) { return AddProduct(id, type); }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
    }

    public class Product
    {
        internal string receipt;
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt { get { return receipt != null; } }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        /// <summary>
        /// Every product is offered as available in this stub; in Unity IAP availableToPurchase
        /// comes from the store's answer.
        /// </summary>
        internal Product(ProductDefinition d, ProductMetadata m) { definition = d; metadata = m; availableToPurchase = true; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) { return all.Find(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Initialization finishes before this returns, and OnInitialized is called straight away;
        /// in Unity IAP it runs asynchronously, and OnInitializeFailed may be called instead.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) { Store.Initialize(listener, builder); }
    }

    /// <summary>The store itself: its catalogue settings and the state of each product.</summary>
    public static class Store
    {
        /// <summary>Title and localized price of each product id, as the store's console would list them.</summary>
        public static readonly Dictionary<string, string[]> Settings = new Dictionary<string, string[]>
        {
            { "money_1", new[] { "5000 coins", "$0.99" } },
            { "money_2", new[] { "15000 coins", "$1.99" } },
            { "money_3", new[] { "40000 coins", "$4.99" } },
            { "money_4", new[] { "100000 coins", "$9.99" } },
            { "money_5", new[] { "250000 coins", "$19.99" } },
            { "vip", new[] { "VIP subscription", "$2.99" } },
        };
        static readonly HashSet<string> paid = new HashSet<string>();
        static Controller controller;
        public static readonly List<string> Attempts = new List<string>();

        /// <summary>For tests only: the next purchase of this product is paid, and a subscription shows a receipt.</summary>
        public static void MarkPaid(string id) { paid.Add(id); }
        public static void Reset() { paid.Clear(); controller = null; Attempts.Clear(); }

        internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            controller = new Controller { listener = listener };
            foreach (ProductDefinition d in builder.products)
            {
                string[] s;
                if (!Settings.TryGetValue(d.id, out s)) s = new[] { d.id, "-" };
                Product p = new Product(d, new ProductMetadata { localizedTitle = s[0], localizedPriceString = s[1] });
                if (d.type == ProductType.Subscription && paid.Contains(d.id)) p.receipt = "receipt-" + d.id;
                controller.products.all.Add(p);
            }
            listener.OnInitialized(controller, controller);
        }

        class Controller : IStoreController, IExtensionProvider
        {
            internal IStoreListener listener;
            readonly ProductCollection coll = new ProductCollection();
            public ProductCollection products { get { return coll; } }
            public void InitiatePurchase(Product product)
            {
                Attempts.Add(product.definition.id);
                if (!paid.Contains(product.definition.id))
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                if (product.definition.type == ProductType.Consumable) paid.Remove(product.definition.id);
                else product.receipt = "receipt-" + product.definition.id;
                // The listener's result is ignored here; in Unity IAP, returning Pending makes the
                // store deliver the purchase again later until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
