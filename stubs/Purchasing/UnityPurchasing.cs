// Stand-in for Unity IAP (UnityEngine.Purchasing): a plain store that declines every payment unless a test sets StandardPurchasingModule.TestPays.
using System;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }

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
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return this; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store { listener = listener };
            // Initialization succeeds at once here and the builder's products are ignored, unlike
            // Unity IAP, which fetches product details from the store first.
            listener.OnInitialized(store, store);
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal IStoreListener listener;

        public void InitiatePurchase(string productId)
        {
            var product = new Product { definition = new ProductDefinition { id = productId } };
            if (!StandardPurchasingModule.TestPays)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
            else
            {
                string tx = "GPA." + Guid.NewGuid().ToString("N");
                string payload = JsonSerializer.Serialize(new { json = JsonSerializer.Serialize(new { orderId = tx, productId }), signature = "" });
                product.receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = tx, Payload = payload });
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
        }

        public T GetExtension<T>() { return (T)(object)this; }

        /// <summary>
        /// Reports success at once and restores nothing, unlike Unity IAP, which replays past
        /// purchases to ProcessPurchase.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) { callback(true); }
    }
}
