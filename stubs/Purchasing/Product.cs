// Stand-in for Unity IAP's UnityEngine.Purchasing.Product, ProductDefinition, ProductMetadata, ProductCollection and PurchaseEventArgs. See README.md.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }

        /// <summary>
        /// The type is dropped here, unlike Unity IAP's definition, which keeps and exposes it.
        /// </summary>
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }
    }

    // No store answers here, so a product carries no localized price.
    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; } = string.Empty;
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; } = string.Empty;
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; } = new ProductMetadata();
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }

        internal ProductCollection(Product[] products)
        {
            all = products;
        }

        /// <summary>
        /// This is internal here, though it is public in Unity IAP; an id matches either the
        /// product id or the store-specific id.
        /// </summary>
        internal Product WithID(string id)
        {
            foreach (var p in all)
            {
                if (p.definition.id == id || p.definition.storeSpecificId == id)
                {
                    return p;
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }
}
