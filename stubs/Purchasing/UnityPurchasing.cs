// Stand-in for Unity IAP's UnityEngine.Purchasing.UnityPurchasing and its store controller. No store can take a payment
// here: every purchase fails (PaymentDeclined) unless a test sets StandInStore.PurchaseSucceeds. See README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>The test switch of the store stand-in. Only tests set it; the program leaves it unpaid.</summary>
    public static class StandInStore
    {
        /// <summary>When true, InitiatePurchase completes the purchase (ProcessPurchase with a receipt).</summary>
        public static bool PurchaseSucceeds = false;
    }

    public static class UnityPurchasing
    {
        /// <summary>Calls back at once: OnInitialized with the products of the builder, or NoProductsAvailable when there is none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var products = new List<Product>();
            foreach (var definition in builder.products)
            {
                products.Add(new Product(definition));
            }
            listener.OnInitialized(new StoreController(listener, builder.module.storeName, products.ToArray()), new ExtensionProvider());
        }

        class ExtensionProvider : IExtensionProvider
        {
        }

        class StoreController : IStoreController
        {
            readonly IStoreListener listener;
            readonly string storeName;
            readonly HashSet<string> pending = new HashSet<string>();

            public ProductCollection products { get; private set; }

            public StoreController(IStoreListener listener, string storeName, Product[] products)
            {
                this.listener = listener;
                this.storeName = storeName;
                this.products = new ProductCollection(products);
            }

            public void InitiatePurchase(string productId, string payload)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!StandInStore.PurchaseSucceeds)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                product.transactionID = Guid.NewGuid().ToString("N");
                var body = "{\"orderId\":\"" + product.transactionID + "\",\"productId\":\"" + product.definition.storeSpecificId
                    + "\",\"developerPayload\":\"" + (payload ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";
                product.receipt = "{\"Store\":\"" + storeName + "\",\"TransactionID\":\"" + product.transactionID
                    + "\",\"Payload\":\"" + body.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                {
                    pending.Add(product.transactionID);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product != null && product.transactionID != null)
                {
                    pending.Remove(product.transactionID);
                }
            }
        }
    }
}
