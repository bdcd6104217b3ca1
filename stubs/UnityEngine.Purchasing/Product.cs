// Stand-in for Unity IAP's Product, ProductMetadata and ProductDefinition (UnityEngine.Purchasing).
// No store runs here: nothing in the stand-in makes or approves a purchase. A paid Product exists
// only when a test builds one with the public constructor and hands it to a purchase callback.
namespace UnityEngine.Purchasing
{
    /// <summary>
    /// A purchased product: its definition, store metadata and the transaction that paid for it.
    /// </summary>
    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string transactionID { get; }

        /// <summary>For tests: a product as the store would report it after a purchase.</summary>
        public Product(string id, string transactionID, string localizedTitle, string isoCurrencyCode, decimal localizedPrice)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(localizedTitle, isoCurrencyCode, localizedPrice);
            this.transactionID = transactionID;
        }
    }

    /// <summary>
    /// Store-localized details of a product.
    /// </summary>
    public class ProductMetadata
    {
        public string localizedTitle { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }

        internal ProductMetadata(string localizedTitle, string isoCurrencyCode, decimal localizedPrice)
        {
            this.localizedTitle = localizedTitle;
            this.isoCurrencyCode = isoCurrencyCode;
            this.localizedPrice = localizedPrice;
        }
    }

    /// <summary>
    /// The product's identity in the catalog.
    /// </summary>
    public class ProductDefinition
    {
        public string id { get; }

        internal ProductDefinition(string id)
        {
            this.id = id;
        }
    }
}
