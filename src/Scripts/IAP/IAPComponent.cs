/*
 * Unity IAP store listener, created as a single instance on first use of Instance. It registers
 * twelve consumables: coins_0 to coins_5 and offer_0 to offer_5, one pair per entry of the pack
 * tables. Purchases fail through OnPurchaseFailedEvent until the store calls OnInitialized. Each
 * finished purchase sends its receipt to the billing model, raises OnPurchaseReceipt and is marked
 * complete.
 */
using System;
using Solitaire.Global.Model;
using UnityEngine.Purchasing;

namespace Solitaire.IAP
{
    public class IAPComponent : IStoreListener
    {
        /// <summary>
        /// Entry i of each table describes the same pack; every offer quantity is twice the plain
        /// quantity at the same index, e.g. 3000 and 6000.
        /// </summary>
        public static readonly int[] Quantities = { 1000, 3000, 7000, 15000, 40000, 100000 };
        public static readonly int[] OfferQuantities = { 2000, 6000, 14000, 30000, 80000, 200000 };
        public static readonly string[] Prices = { "0.99", "1.99", "4.99", "9.99", "19.99", "49.99" };

        static IAPComponent instance;

        IStoreController controller;
        IExtensionProvider extensions;

        public event Action<string> OnPurchaseReceipt;
        public event Action<string> OnPurchaseFailedEvent;

        public static IAPComponent Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IAPComponent();
                }

                return instance;
            }
        }

        IAPComponent()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            for (int i = 0; i < Quantities.Length * 2; i++)
            {
                builder.AddProduct(ProductId(i), ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        static string ProductId(int index)
        {
            // Indexes 0 to 5 give coins_0 to coins_5, and 6 to 11 give offer_0 to offer_5; e.g. 8
            // becomes offer_2.
            return index < Quantities.Length ? "coins_" + index : "offer_" + (index - Quantities.Length);
        }

        /// <summary>
        /// index follows ProductId's numbering, so an offer is bought with 6 plus its offer number.
        /// </summary>
        public void BuyConsumable(int index)
        {
            if (this.controller == null)
            {
                OnPurchaseFailedEvent.SafeInvoke("Store is not initialized");
                return;
            }

            this.controller.InitiatePurchase(ProductId(index));
        }

        public void RestorePurchases()
        {
            if (this.extensions != null)
            {
                // Only logs the outcome; restored purchases arrive through ProcessPurchase like
                // new ones.
                this.extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => DebugOut.Log("Restore purchases: {0}", result));
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string receipt = e.purchasedProduct.receipt;
            StaticModel.Billing.SendReceipt(receipt);
            OnPurchaseReceipt.SafeInvoke(receipt);
            // Complete tells Unity IAP the purchase is finished without waiting for the billing
            // server's reply to SendReceipt.
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            DebugOut.Log("Purchase of {0} failed: {1}", product.definition.id, reason);
            OnPurchaseFailedEvent.SafeInvoke(reason.ToString());
        }
    }
}
