/*
 * Wraps Unity IAP in one object that persists across scenes. Get creates it once and registers
 * every store id as a consumable. StartPurchase checks that initialization finished and succeeded
 * and that the network is up, then asks the server to start the purchase before starting it with
 * the store. ProcessPurchase records the product; PurchaseRoutine, which ProcessPurchase starts
 * off iPhone and AppStoreProcessPurchase starts otherwise, reports the receipt to the server and
 * only then confirms it. Results go to the callback from the latest StartPurchase and to
 * onBuyFinish.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using Api.Buy;

public class dmStoreManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Store codes reuse Unity IAP's enum values, so a PurchaseFailureReason can be cast straight
    /// into this type; codes defined here use fixed values of 100000 and above.
    /// </summary>
    public enum FailureReason
    {
        // IStoreListener Error codes
        PurchasingUnavailable = (int)InitializationFailureReason.PurchasingUnavailable,
        ExistingPurchasePending = (int)PurchaseFailureReason.ExistingPurchasePending,
        ProductUnavailable = (int)PurchaseFailureReason.ProductUnavailable,
        SignatureInvalid = (int)PurchaseFailureReason.SignatureInvalid,
        UserCancelled = (int)PurchaseFailureReason.UserCancelled,
        PaymentDeclined = (int)PurchaseFailureReason.PaymentDeclined,
        DuplicateTransaction = (int)PurchaseFailureReason.DuplicateTransaction,
        Unknown = (int)PurchaseFailureReason.Unknown,

        // From InitializationFailureReason
        NoProductsAvailable = 1000001,
        AppNotKnown = 1000002,

        // Another
        NetworkUnavailable = 1000003,

        // Success
        Success = 100000,

        // from StoreManager
        YetInitialized = 100001,

        // Specific
        ApiServerError = 100002,
    }

    /// <summary>
    /// The bool is true only after the server accepts a completed purchase.
    /// </summary>
    [System.Serializable]
    public class OnBuyFinishEvent : UnityEngine.Events.UnityEvent<bool>{
    }

    private static dmStoreManager instance_;

    private IStoreController storeController_;
    private IExtensionProvider extensionsProvider_;
    /// <summary>
    /// Null before initialization and after success, so initialized_ must be checked first.
    /// </summary>
    private System.Nullable<InitializationFailureReason> initializefailureReason_;
    /// <summary>
    /// Callback of the latest StartPurchase; later store and server results report through it too.
    /// </summary>
    private System.Action<string, FailureReason> call_;
    private bool initialized_;
    public OnBuyFinishEvent onBuyFinish = new OnBuyFinishEvent();
    /// <summary>
    /// Store products waiting for server confirmation, keyed by transaction id.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, Product> pendingPurchaseProducts = new System.Collections.Generic.Dictionary<string, Product>();

    public static dmStoreManager Instance
    {
        get
        {
            return instance_;
        }
    }

    /// <summary>
    /// Creates the object on the first call and keeps it across scene loads; buyitems is used only
    /// then, and later calls return the same instance unchanged.
    /// </summary>
    public static dmStoreManager Get(System.Collections.Generic.IEnumerable<dmBuyItem> buyitems)
    {
        if (instance_ == null)
        {
            GameObject gameObject = new GameObject("StoreManager");
            instance_ = gameObject.AddComponent<dmStoreManager>();
            instance_.Setup(buyitems);
            DontDestroyOnLoad(gameObject);
        }

        return instance_;
    }

    /// <summary>
    /// Linear search by store-specific id; gives null before the store controller exists or when
    /// nothing matches.
    /// </summary>
    public Product findProduct(string storeid)
    {
        if (storeController_ == null)
        {
            return null;
        }

        foreach (Product p in storeController_.products.all)
        {
            if (p.definition.storeSpecificId == storeid)
            {
                return p;
            }
        }

        return null;
    }

    /// <summary>
    /// Gives initialization 120 seconds; if no callback has come by then, it counts as failed with
    /// AppNotKnown, so StartPurchase stops answering YetInitialized.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(120.0f);

        if (!initialized_)
        {
            initializefailureReason_ = InitializationFailureReason.AppNotKnown;
            initialized_ = true;
        }
    }

    void Setup(System.Collections.Generic.IEnumerable<dmBuyItem> buyitems)
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.useCloudCatalog = false;
        // The set drops repeated store ids, because several buy items can share one.
        var setup = new System.Collections.Generic.HashSet<string>();

        foreach (var item in buyitems)
        {
            setup.Add(item.storeId);
        }

        foreach (var key in setup)
        {
            Debug.Log("AddProduct:" + key);
            builder.AddProduct(key, ProductType.Consumable, MakeIDs(key));
        }

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Registers the same product id for both the Apple App Store and Google Play.
    /// </summary>
    IDs MakeIDs(string storeId)
    {
        IDs ret = new IDs();
        ret.Add(storeId, AppleAppStore.Name);
        ret.Add(storeId, GooglePlay.Name);
        return ret;
    }

    /// <summary>
    /// Success clears any failure, including the AppNotKnown set by the timeout if the store
    /// answers late.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController_ = controller;
        extensionsProvider_ = extensions;
        this.initializefailureReason_ = null;
        this.initialized_ = true;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("dmStoneManager::OnInitializeFailed => " + error);
        this.initializefailureReason_ = error;
        // Marks initialization finished even on failure, so StartPurchase reports the mapped
        // reason.
        this.initialized_ = true;
    }

    public void StartPurchase(dmBuyItem item, System.Action<string, FailureReason> call)
    {
        Debug.Log("StartPurchase:"+item.storeId);
        if (!initialized_)
        {
            Debug.Log("StartPurchase:" + item.storeId + " => YetInitialized");
            if (call != null)
            {
                call(item.storeId, FailureReason.YetInitialized);
            }
            return;
        }

        // Checks run in order: unfinished init, failed init, then no network; each one answers
        // once and returns.
        if (this.initializefailureReason_ != null)
        {
            Debug.Log("StartPurchase:" + item.storeId + " => " + this.initializefailureReason_);
            if (call != null)
            {
                call(item.storeId, InitializationfailurReasonToFailureReason(this.initializefailureReason_.Value));
            }
            return;
        }

        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("StartPurchase:" + item.storeId + " => NetworkReachability.NotReachable");
            if (call != null)
            {
                call(item.storeId, FailureReason.NetworkUnavailable);
            }
            return;
        }

        // Stored before the server call so the store results that arrive later reach this caller.
        this.call_ = call;
        Api.CallApi.Call<Start>(this
            , new Start(item.itemId, item.storeId)
            , (api, status) =>
            {
                Debug.Log("StartPurchase:" + item.storeId + " => Api.Buy.Start Done at " + status);
                // If the server refuses, the store purchase is never started.
                if (status != Api.Status.Success)
                {
                    if (call_ != null)
                    {
                        call_(item.storeId, FailureReason.ApiServerError);
                    }
                    this.onBuyFinish.Invoke(false);
                    return;
                }

                Debug.Log("STORE PURCHASE START:" + item);
                // The item id goes to the store as the purchase payload string.
                storeController_.InitiatePurchase(item.storeId, item.itemId);
            });
    }

    public void AppStoreProcessPurchase(string jsonstring)
    {
        Debug.Log("AppStoreProcessPurchase:" + jsonstring);

        var productId = (string)null;
        var transactId = (string)null;
        var receipt = (string)null;
        var applicationUsername = (string)null;
        var node = new JSONObject(jsonstring);

        // All four fields are required; a message that lacks any of them is dropped without a
        // callback.
        if (!node.GetField(ref productId, "productId")) { return; }
        if (!node.GetField(ref transactId, "transactId")) { return; }
        if (!node.GetField(ref receipt, "receipt")) { return; }
        if (!node.GetField(ref applicationUsername, "applicationUsername")) { return; }

        this.StartCoroutine(this.PurchaseRoutine(
            productId,
            transactId,
            receipt,
            applicationUsername));
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.LogFormat("PurchaseOK => guid:{0}, product:{1}, transaction:{2}"
            , dmPlayer.Instance.guid
            , e.purchasedProduct.definition.storeSpecificId
            , e.purchasedProduct.transactionID);

        // 成功
        if (this.pendingPurchaseProducts.ContainsKey(e.purchasedProduct.transactionID))
        {
            this.pendingPurchaseProducts.Remove(e.purchasedProduct.transactionID);
        }

        // Removing first lets a repeated transaction id replace the old product instead of making
        // Add throw.
        this.pendingPurchaseProducts.Add(e.purchasedProduct.transactionID, e.purchasedProduct);

        // Off iPhone the receipt is sent right away; on iPhone this only keeps the product for
        // later confirmation.
        if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer)
        {
            this.StartCoroutine(this.PurchaseRoutine(
                e.purchasedProduct.definition.storeSpecificId,
                e.purchasedProduct.transactionID,
                e.purchasedProduct.receipt,
                null));
        }

        // Pending leaves the purchase unconfirmed with the store until PurchaseRoutine calls
        // ConfirmPendingPurchase.
        return PurchaseProcessingResult.Pending;
    }

    IEnumerator PurchaseRoutine(string productId, string transactId, string receipt, string applicationUsername)
    {
        Debug.LogFormat("StartPurchaseRoutine Start => guid:{0}, product:{1}, transaction:{2}"
            , dmPlayer.Instance.guid
            , productId
            , transactId) ;

        // A Unity IAP receipt is a JSON wrapper; when it has a Payload field, only that payload is
        // sent.
        var receiptjson = new JSONObject(receipt);
        if (receiptjson.IsObject)
        {
            string payload = null;
            if (receiptjson.GetField(ref payload, "Payload"))
            {
                receipt = payload;
            }
        }
        // Both callbacks write status, so the check below sees the result whichever callback runs.
        var status = Api.Status.Success;
        yield return Api.CallApi.Call<Complete>(new Complete(applicationUsername, productId, transactId, receipt)
            , (a, s) => { status = s; }
            , (a, s) => { status = s; });
        // On failure the product stays in pendingPurchaseProducts and is still unconfirmed with
        // the store.
        if (status != Api.Status.Success)
        {
            Debug.LogFormat("StartPurchaseRoutine API Error {3} => guid:{0}, product:{1}, transaction:{2}"
                , dmPlayer.Instance.guid
                , productId
                , transactId
                , status);
            if (this.call_ != null)
            {
                this.call_(productId, FailureReason.ApiServerError);
            }
            this.onBuyFinish.Invoke(false); // INTERNAL SERVER ERROR
            yield break;
        }

        if (this.call_ != null)
        {
            // 成功
            this.call_(productId, FailureReason.Success);
        }

        Debug.LogFormat("StartPurchaseRoutine Done => guid:{0}, product:{1}, transaction:{2}"
            , dmPlayer.Instance.guid
            , productId
            , transactId); 

        this.onBuyFinish.Invoke(true);

        Product product = null;
        // Only a transaction that ProcessPurchase recorded is confirmed and tracked; any other id
        // is just logged.
        if (this.pendingPurchaseProducts.TryGetValue(transactId, out product))
        {

            this.pendingPurchaseProducts.Remove(transactId);
            storeController_.ConfirmPendingPurchase(product);

            //AppsFlyer
            AppsFlyerRevenueEvents(product);

            Debug.LogFormat("StartPurchaseRoutine Success => guid:{0}, product:{1}, transaction:{2}"
            , dmPlayer.Instance.guid
            , productId
            , transactId);
        }
        else
        {
            Debug.LogFormat("StartPurchaseRoutine UnknownTransactID => guid:{0}, product:{1}, transaction:{2}"
                , dmPlayer.Instance.guid
                , productId
                , transactId);
        }
    }

    /// <summary>
    /// Sends the localized price as text together with its ISO currency code.
    /// </summary>
    private void AppsFlyerRevenueEvents(Product product)
    {
        string eventName = AFInAppEvents.PURCHASE;
        System.Collections.Generic.Dictionary<string, string> eventValues = new System.Collections.Generic.Dictionary<string, string>();
        eventValues.Add(AFInAppEvents.CONTENT_ID, product.definition.storeSpecificId); //ストレージID
        eventValues.Add(AFInAppEvents.CONTENT_TYPE, "stone");    //購入タイプ（ストーン）
        eventValues.Add(AFInAppEvents.REVENUE, product.metadata.localizedPrice.ToString());  //現地通貨での価格
        eventValues.Add(AFInAppEvents.CURRENCY, product.metadata.isoCurrencyCode); //現地通貨ステータス(USD/JPY/…)
        AppsFlyer.trackRichEvent(eventName, eventValues);
    }

     public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.LogFormat("OnPurchaseFailed => guid:{0}, product:{1}, transaction:{2}, reason:{3}"
            , dmPlayer.Instance.guid
            , i.definition.storeSpecificId
            , i.transactionID
            , p.ToString());

        // The server is told of the cancel without waiting for or handling its reply.
        Api.CallApi.Call<Cancel>(this
            , new Cancel(i.definition.storeSpecificId)
            , null
            , null);

        this.onBuyFinish.Invoke(false);
        if (this.call_ != null)
        {
            // The cast works because FailureReason reuses the PurchaseFailureReason values.
            this.call_(i.definition.storeSpecificId, (FailureReason)p);
        }
    }

    /// <summary>
    /// Maps the three known initialization reasons; any other value becomes Unknown.
    /// </summary>
    static FailureReason InitializationfailurReasonToFailureReason(InitializationFailureReason reason)
    {
        switch (reason)
        {
            case InitializationFailureReason.PurchasingUnavailable:
                return FailureReason.PurchasingUnavailable;
            case InitializationFailureReason.NoProductsAvailable:
                return FailureReason.NoProductsAvailable;
            case InitializationFailureReason.AppNotKnown:
                return FailureReason.AppNotKnown;
        }

        return FailureReason.Unknown;
    }
}
