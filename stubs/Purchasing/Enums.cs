// Stand-in for Unity IAP's UnityEngine.Purchasing enums (ProductType, PurchaseProcessingResult, the failure reasons). See README.md.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
    }

    public enum PurchaseProcessingResult
    {
        Pending = 1,
    }

    // The numbers are Unity IAP's: dmStoreManager casts a PurchaseFailureReason to its own enum by value.
    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
        NoProductsAvailable = 1,
        AppNotKnown = 2,
    }

    public enum PurchaseFailureReason
    {
        ExistingPurchasePending = 1,
        ProductUnavailable = 2,
        SignatureInvalid = 3,
        UserCancelled = 4,
        PaymentDeclined = 5,
        DuplicateTransaction = 6,
        Unknown = 7,
    }
}
