// Stands in for Unity IAP (UnityEngine.Purchasing): a local store that answers unpaid unless a test lets it take payment.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public class ProductDefinition
    {
        public string id;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public string localizedPriceString;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
    }

    public class ProductCollection
    {
        public Product[] all;

        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public string price;
    }

    // Reads Resources/IAPProductCatalog: { "products": [ { "id": "...", "type": "Consumable", "price": "$0.99" } ] }
    public class ProductCatalog
    {
        public List<ProductCatalogItem> allProducts = new List<ProductCatalogItem>();

        public static ProductCatalog LoadDefaultCatalog()
        {
            var catalog = new ProductCatalog();
            foreach (JsonElement p in JsonDocument.Parse(Resources.Load<TextAsset>("IAPProductCatalog").text).RootElement.GetProperty("products").EnumerateArray())
                catalog.allProducts.Add(new ProductCatalogItem
                {
                    id = p.GetProperty("id").GetString(),
                    type = Enum.Parse<ProductType>(p.GetProperty("type").GetString()),
                    price = p.GetProperty("price").GetString()
                });
            return catalog;
        }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition { id = id, type = type });
            return this;
        }
    }

    // Test-only: while takesPayment is true, purchases go through; owned holds the account's non-consumables.
    public static class FakeStore
    {
        public static bool takesPayment;
        public static readonly HashSet<string> owned = new HashSet<string>();
    }

    public static class UnityPurchasing
    {
        // Answers on the next frame with the builder's products priced from the catalog.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<ProductCatalogItem> catalog = ProductCatalog.LoadDefaultCatalog().allProducts;
            var store = new Store { listener = listener };
            store.products = new ProductCollection
            {
                all = builder.products.Select(d => new Product
                {
                    definition = d,
                    metadata = new ProductMetadata { localizedPriceString = catalog.FirstOrDefault(c => c.id == d.id)?.price }
                }).ToArray()
            };
            StubTimer.After(0, () => listener.OnInitialized(store, store));
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal IStoreListener listener;

        public ProductCollection products { get; internal set; }

        public void InitiatePurchase(string productId)
        {
            Product product = products.WithID(productId);
            StubTimer.After(0, () =>
            {
                if (!FakeStore.takesPayment)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                if (product.definition.type == ProductType.NonConsumable)
                    FakeStore.owned.Add(productId);
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            });
        }

        public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

        // Each owned non-consumable goes through ProcessPurchase again, then the callback.
        public void RestoreTransactions(Action<bool> callback)
        {
            StubTimer.After(0, () =>
            {
                foreach (Product p in products.all.Where(p => FakeStore.owned.Contains(p.definition.id)))
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
                callback(true);
            });
        }
    }
}
