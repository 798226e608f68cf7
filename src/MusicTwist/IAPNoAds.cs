/*
 * Sells a single non-consumable ad-free product and remembers the purchase in PlayerPrefs. The
 * singleton registers the product in init, caches its localized price and asks the Apple extension
 * to restore past transactions once the store is ready. onPurchaseItem starts a purchase only
 * after initialization. ProcessPurchase then sets the stored flag, adds the cached price to the
 * user's spend and removes the shop's no-ads item. noAdsIsActive reads that flag without touching
 * the store, so it works before or without initialization.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace MusicTwist
{
    public class IAPNoAds : IStoreListener
    {
        /// <summary>
        /// Instance
        /// </summary>
        private static IAPNoAds instance;

        /// <summary>
        /// Store controller.
        /// </summary>
        private IStoreController controller;

        /// <summary>
        /// Extension provider.
        /// </summary>
        private IExtensionProvider extensions;

        /// <summary>
        /// PlayerPrefs key whose value 1 marks the ad-free purchase as owned; the flag persists
        /// across sessions.
        /// </summary>
        private static string KEY_BUY_ITEM = "NO_ADS_ACTIVE";

        private string productId = Constant.APP_ID + ".adfree";

        private IAPNoAds()
        {
            productId = Constant.APP_ID + ".adfree";
        }

        /// <summary>
        /// Gets the instance of Singleton IAPNoAds.
        /// </summary>
        public static IAPNoAds getinstance()
        {
            if (instance == null)
            {
                instance = new IAPNoAds();
            }
            return instance;
        }

        /// <summary>
        /// Init purchasing for the ad-free product.
        /// </summary>
        /// <param name="initCallback">Called when purchasing has been initialized.</param>
        public void init(Action initCallback)
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Non-consumable, so the store treats the purchase as owned once and can restore it
            // later.
            builder.AddProduct(productId, ProductType.NonConsumable);

            UnityPurchasing.Initialize(this, builder);
            this.initCallback = initCallback;
        }

        bool needPlaySound;

        Action initCallback;
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.Log("xxx OnInitialized");

            // Purchasing has succeeded initializing. Collect our Purchasing references.
            // Overall Purchasing system, configured with products for this application.
            this.controller = controller;
            // Store specific subsystem, for accessing device-specific store features.
            this.extensions = extensions;

            // Cached in a static field because ProcessPurchase adds it to the money spent without
            // looking up the product again.
            price = (float)controller.products.WithID(productId).metadata.localizedPrice;
            
            // The empty callback ignores the outcome. Restored transactions come back through
            // ProcessPurchase, which sets the owned flag again.
            extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result => { });
            if (initCallback != null)
                initCallback();
        }

        /// <summary>
        /// Reads from the controller, so it may only be called after OnInitialized has run.
        /// </summary>
        public string getLocalizedPrice()
        {
            return controller.products.WithID(productId).metadata.localizedPriceString;
        }

        public void onPurchaseItem()
        {
            Debug.Log("xxx onPurchaseItem 1");
            // If Purchasing has been initialized ...
            if (IsInitialized())
            {
                Debug.Log("xxx2 onPurchaseItem 1");

                Product product = controller.products.WithID(productId);
                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    RubyAnalytics.logEventAction("ad_free_purchase", "state", "open");
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    controller.InitiatePurchase(product);
                    needPlaySound = true;

                }
                // Otherwise ...
                else
                {
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("xxxOnInitializeFailed");
        }

        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.Log("xxxOnPurchaseFailed");
        }

        static float price;
        /// <summary>
        /// Only the ad-free product is registered with this listener, so every purchase reaching
        /// here is treated as that product without checking its id.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            RubyAnalytics.logEventAction("ad_free_purchase", "state", "success");

            Debug.Log("xxx ProcessPurchase");
            PlayerPrefs.SetInt(KEY_BUY_ITEM, 1);

            UserProperties.totalMoneySpend += price;

            RubyAnalytics.logAppFlyerEvent("iap_removead");
            try {
                // Any exception while finding the shop or removing its item is ignored, so the
                // flag and the spend are still recorded.
                GameObject.FindObjectOfType<MusicTwist.UI.ShopScript>().removeItemNoAds();
            }
            catch { }
            if (needPlaySound)
            {
                needPlaySound = false;
            }
            if (CloudOnce.Achievements.first_purchase.getLocalLevel() == 0)
            {
                AchievementHelper.unlockAchievement("first_purchase");
            }
            // Complete tells the store the transaction is finished. Ownership is kept through the
            // PlayerPrefs flag.
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Determines whether this instance is initialized.
        /// </summary>
        private bool IsInitialized()
        {
            return (controller != null && extensions != null);
        }

        public static bool noAdsIsActive()
        {
            // Defaults to 0, so the flag reads as not bought until ProcessPurchase has stored 1.
            return PlayerPrefs.GetInt(KEY_BUY_ITEM, 0) == 1;
        }

        static Action<bool> agf;
    }
}
