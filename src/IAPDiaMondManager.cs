/*
 * Sells diamond packs as consumable store products and credits the bought diamonds. The static
 * products list must be filled by loadProductsFromLocal or loadDefaultProducts before init
 * registers each id with the store. init creates the singleton, and the store then calls back into
 * it through OnInitialized, OnInitializeFailed, ProcessPurchase and OnPurchaseFailed.
 * getListItemData pairs the store's live products with the local list and keeps the result in
 * listItemData. ProcessPurchase needs that list to price and reward a purchase.
 */
using MusicTwist;
using MusicTwist.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class IAPDiaMondManager : IStoreListener
{
    public delegate void OnComplete(bool isSuccess);
    /// <summary>
    /// Local catalogue of product ids and the diamonds each grants; it stays null until one of the
    /// two load methods runs.
    /// </summary>
    public static List<IAPProduct> products = null;
    private IStoreController controller;
    private IExtensionProvider extensions;
    Action onInitialized;
    Action onInitializeFailed;
    Action onProcessPurchaseDone;

    static bool isInited = false;
    static IAPDiaMondManager instance = null;
    /// <summary>
    /// Set only by getListItemData, so that method must have run before any purchase is processed.
    /// </summary>
    static List<ItemBuyDiamonData> listItemData;
    public static IAPDiaMondManager getInstance()
    {
        if (instance == null)
        {
            instance = new IAPDiaMondManager();
        }
        return instance;
    }

    public static void loadProductsFromLocal()
    {
        //read product from local product
        string data = PlayerPrefs.GetString("iap_products");
        // A missing key and a stored value that parses to an empty list both fall back to the
        // built-in defaults, so products is never left empty here.
        if (!string.IsNullOrEmpty(data))
        {
            List<IAPProduct> list = IAPProduct.parse(data);
            Debug.Log("loadProductsFromLocal count = " + list.Count);
            if (list.Count == 0)
            {
                loadDefaultProducts();
            }
            else
                products = list;
        }
        else
        {
            loadDefaultProducts();
        }

    }
    public static void loadDefaultProducts()
    {
        products = new List<IAPProduct>();
        // Android uses numeric suffixes and other platforms use size names, but the diamond values
        // match by position. The first pack of either set grants 100.
        if (Application.platform == RuntimePlatform.Android)
        {
            products.Add(new IAPProduct(Constant.APP_ID + ".diamondpack.100", 100));
            products.Add(new IAPProduct(Constant.APP_ID + ".diamondpack.500", 400));
            products.Add(new IAPProduct(Constant.APP_ID + ".diamondpack.1000", 1500));
        }
        else
        {
            products.Add(new IAPProduct(Constant.APP_ID + ".diamondpack.small", 100));
            products.Add(new IAPProduct(Constant.APP_ID + ".diamondpack.medium", 400));
            products.Add(new IAPProduct(Constant.APP_ID + ".diamondpack.big", 1500));
        }
    }
    /// <summary>
    /// Reads products directly, so it needs one of the load methods to have run first.
    /// </summary>
    public static void init(Action onInitialized, Action onInitializeFailed, Action onProcessPurchaseDone)
    {
        getInstance();
        // When the store is already up, only the purchase-done callback is replaced and success is
        // reported at once. The failure callback is kept from the first call.
        if (IsInitialized())
        {
            instance.onProcessPurchaseDone = onProcessPurchaseDone;
            onInitialized?.Invoke();
            return;
        }

        //Create our builder
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Every pack is registered as consumable, so the store lets the same id be bought again.
        for (int i = 0; i < products.Count; i++)
        {
            builder.AddProduct(products[i].productId, ProductType.Consumable);
        }
        setListener(onInitialized, onInitializeFailed, onProcessPurchaseDone);
        //Initialize IAP for this application
        UnityPurchasing.Initialize(instance, builder);
    }

    public static void setListener(Action onInitialized, Action onInitializeFailed, Action onProcessPurchaseDone)
    {
        instance.onInitialized = onInitialized;
        instance.onInitializeFailed = onInitializeFailed;
        instance.onProcessPurchaseDone = onProcessPurchaseDone;
    }

    /// <summary>
    /// The controller and extensions stored here are what IsInitialized checks, so purchases can
    /// only start after this callback.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        //Save our controller and extensions for later use
        this.controller = controller;
        this.extensions = extensions;

        onInitialized?.Invoke();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed");
        onInitializeFailed?.Invoke();
    }

    private static IAPProduct getProductData(string productId)
    {
        for (int i = 0; i < products.Count; i++)
        {
            if (productId == products[i].productId)
            {
                return products[i];
            }
        }
        return null;
    }

    private static ItemBuyDiamonData getItemData(string productId)
    {

        for (int i = 0; i < listItemData.Count; i++)
        {
            if (productId == listItemData[i].productId)
            {
                return listItemData[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returning Complete tells the store the transaction is finished and consumed. This happens
    /// even when the id is unknown, and then nothing is granted.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        string productId = e.purchasedProduct.definition.id;
        IAPProduct product = getProductData(productId);
        ItemBuyDiamonData itemData = getItemData(productId);
        // Both lookups must hit: the local product gives the diamond count, and the item data
        // gives the price. For example, on Android with the defaults, ".diamondpack.500" adds 400
        // diamonds.
        if (product == null || itemData == null)
        {
            Debug.LogError("ProcessPurchase Error: Product is not valid with id=" + productId);
            return PurchaseProcessingResult.Complete;
        }
        UserProperties.totalMoneySpend += itemData.price;
        RubyAnalytics.logEventActionLabel("diamond_purchase", "package", productId, "state", "success");
        RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("iap_click").addStringValue("pack_id", productId).addDoubleValue("price", itemData.price));
        //add diamond
        Diamond.updateUserDiamond(product.value);
        Diamond.logEventCurrencyIncome("iap", product.value);
        PurchaseListener.notifyOnPurchaseSuccess(productId);
        if (onProcessPurchaseDone != null)
            onProcessPurchaseDone();
        if (CloudOnce.Achievements.first_purchase.getLocalLevel() == 0)
        {
            AchievementHelper.unlockAchievement("first_purchase");
        }
        return PurchaseProcessingResult.Complete;
    }
    internal static void restorePurchasesIOS(OnComplete onComplete)
    {

    }
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.Log("OnPurchaseFailed" + p.ToString());
        PurchaseListener.notifyOnPurchaseFailure(i, p);
    }

    /// <summary>
    /// Needs the store controller, so call it after OnInitialized. Each entry keeps i, the index in
    /// the store's product array.
    /// </summary>
    public static List<ItemBuyDiamonData> getListItemData()
    {
        List<ItemBuyDiamonData> listData = new List<ItemBuyDiamonData>();

        for (int i = 0; i < instance.controller.products.all.Length; i++)
        {
            Product p = instance.controller.products.all[i];
            string productId = p.definition.id;
            // A store product gets one entry for every local product with the same id. Store
            // products with no local match are left out.
            foreach (IAPProduct product in products)
            {
                if (productId.Equals(product.productId))
                {
                    var item_data = new ItemBuyDiamonData(product.value, 1, (float)p.metadata.localizedPrice,
                        p.metadata.localizedPriceString, productId, i);
                    listData.Add(item_data);
                }
            }
        }
        listItemData = listData;
        return listData;
    }

    public void OnPurchaseClicked(string productId)
    {
        BuyProductID(productId);
    }
    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            Product product = controller.products.WithID(productId);

            // A null product means the id was not registered in init. Either a null product or an
            // unavailable one only logs.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                RubyAnalytics.logEventActionLabel("diamond_purchase", "package", productId, "state", "open");
                RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("iap_impression"));
                controller.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }
    /// <summary>
    /// Both references come from OnInitialized, so this stays false until the store has reported
    /// success.
    /// </summary>
    static bool IsInitialized()
    {
        if (instance == null) return false;
        return (instance.controller != null && instance.extensions != null);
    }
}
