// Stand-in for the store's billing (UnityEngine.Purchasing): a billing service is not rebuilt here.
// It answers unpaid: a purchase fails with PaymentDeclined and no product has a receipt. Only a
// test's own call may set paymentAccepted; then a purchase reaches ProcessPurchase and its product
// keeps a receipt for as long as this process runs, as the store's account would.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable,
        PaymentDeclined
    }

    public class ProductDefinition
    {
        public string id;

        public ProductType type;
    }

    public class Product
    {
        public ProductDefinition definition;

        public bool hasReceipt => UnityPurchasing.receipts.Contains(this.definition.id);
    }

    public class ProductCollection
    {
        public Product[] all;

        public Product WithID(string id) => System.Array.Find(this.all, p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller);

        void OnInitializeFailed(InitializationFailureReason error);

        void ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public static class UnityPurchasing
    {
        /// <summary>Off: the store answers unpaid. Only a test's own call switches it on.</summary>
        public static bool paymentAccepted;

        /// <summary>The ids of the products bought in this process.</summary>
        public static readonly HashSet<string> receipts = new HashSet<string>();

        public static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
        {
            if (definitions.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            var products = new ProductCollection { all = definitions.ConvertAll(d => new Product { definition = d }).ToArray() };
            listener.OnInitialized(new StoreController(listener, products));
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                var product = this.products.WithID(productId);
                if (product == null)
                {
                    this.listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                }
                else if (!paymentAccepted)
                {
                    this.listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else
                {
                    receipts.Add(productId);
                    this.listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                }
            }
        }
    }
}
