// Stand-in for Unity IAP's UnityEngine.Purchasing.ConfigurationBuilder, IDs, StandardPurchasingModule and the store names. See README.md.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    // The module of this machine answers as the Google Play store (the game is built for Android).
    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        internal string storeName { get { return GooglePlay.Name; } }

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    /// <summary>The product id to use on each store.</summary>
    public class IDs
    {
        readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores)
            {
                ids[store] = id;
            }
        }

        internal string Find(string store)
        {
            string id;
            return ids.TryGetValue(store, out id) ? id : null;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly StandardPurchasingModule module;
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// Only stored here; nothing in this stub reads it.
        /// </summary>
        public bool useCloudCatalog { get; set; }

        ConfigurationBuilder(StandardPurchasingModule module)
        {
            this.module = module;
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules after the first are ignored, and a first module that is not a
            // StandardPurchasingModule is replaced by the singleton; Unity IAP uses every module
            // passed.
            return new ConfigurationBuilder(first as StandardPurchasingModule ?? StandardPurchasingModule.Instance());
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs == null ? null : storeIDs.Find(module.storeName);
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, storeId ?? id, type));
            return this;
        }
    }
}
