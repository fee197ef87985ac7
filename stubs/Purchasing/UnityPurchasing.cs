// Stand-in for Unity IAP (UnityEngine.Purchasing): a plain store that declines every payment unless a test sets StandardPurchasingModule.TestPays.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static bool TestPays;

        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly HashSet<string> Products = new HashSet<string>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { listener = listener, products = builder.Products };
            listener.OnInitialized(store, store);
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal IStoreListener listener;
        internal HashSet<string> products;

        public void InitiatePurchase(string productId)
        {
            var product = new Product { definition = new ProductDefinition { id = productId } };
            if (!products.Contains(productId))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            }
            else if (!StandardPurchasingModule.TestPays)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
            else
            {
                string tx = "GPA." + Guid.NewGuid().ToString("N");
                string order = Json("orderId", tx, "productId", productId, "purchaseToken", Guid.NewGuid().ToString("N"));
                product.receipt = Json("Store", "GooglePlay", "TransactionID", tx, "Payload", Json("json", order, "signature", ""));
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
        }

        static string Json(params string[] pairs)
        {
            var parts = new List<string>();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                parts.Add(Quote(pairs[i]) + ":" + Quote(pairs[i + 1]));
            }
            return "{" + string.Join(",", parts) + "}";
        }

        static string Quote(string s) { return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }

        public T GetExtension<T>() { return (T)(object)this; }

        public void RestoreTransactions(Action<bool> callback) { callback(true); }
    }
}
