/*
 * Wraps Unity IAP for the game. A static product catalog comes from PlayerPrefs or built-in
 * defaults, and init registers every entry with a ConfigurationBuilder, then starts
 * UnityPurchasing with the single shared instance as store listener. When the store answers,
 * OnInitialized sorts products into diamond packs and non-consumables, records owned items, and
 * caches both lists as JSON in PlayerPrefs so screens can read them without the store. Purchases
 * start in purchaseProduct and finish in ProcessPurchase, which credits diamonds, sets the ad-free
 * flag and notifies PurchaseListener. loadProductsFromLocal must run before init, since it sets
 * the ad-free id and fills the catalog that init iterates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Pathfinding.Serialization.JsonFx;


	
public class IAPManager : IStoreListener
{
	/// <summary>
	/// Catalog of product ids, diamond values and types; null until loadProductsFromLocal or
	/// loadDefaultProducts runs, and both init and getIAPProductData iterate it.
	/// </summary>
	public static List<IAPProduct> products;
	/// <summary>
	/// PlayerPrefs key holding 1 when the ad-free item is owned and 0 otherwise; rewritten on every
	/// store initialization and set to 1 on purchase.
	/// </summary>
	private static string AD_FREE_KEY = "mtadfr";
	
	/// <summary>
	/// Set only by OnInitialized; IsInitialized treats the manager as ready once both this and
	/// extensions are non-null.
	/// </summary>
	private IStoreController controller;
	private IExtensionProvider extensions;
	private static bool isInited;
	
	/// <summary>
	/// The one listener handed to UnityPurchasing, created lazily by getInstance.
	/// </summary>
	private static IAPManager instance = null;
	/// <summary>
	/// This and the lists below are rebuilt empty by each init call that gets past the ready check,
	/// then filled by OnInitialized.
	/// </summary>
	private static MusicTwist.UI.ListIAPDiamondData listItemDiamondData;
	private static ListNonConsumableProducts nonConsumableProducts = null;
	/// <summary>
	/// Every product the store returned, available or not; ProcessPurchase only handles ids found
	/// here.
	/// </summary>
	private static List<Product> availableProducts;
	/// <summary>
	/// Products holding a receipt at initialization; isPurchased consults this list, and
	/// ProcessPurchase does not add to it.
	/// </summary>
	private static List<Product> purchasedProducts;
	/// <summary>
	/// Built as the app id plus ".adfree" in loadProductsFromLocal and appended to every catalog as
	/// a non-consumable with value 0.
	/// </summary>
	public static string AD_FREE_PRODUCT_ID;
	

	public static void Log (object message) {
		MusicTwist.Utils.Log("IAPManager", message);
	}
	
	/// <summary>
	/// Lazily creates the shared listener; there is no locking around the null check.
	/// </summary>
	public static IAPManager getInstance () {
		if (instance == null) {
			instance = new IAPManager ();
			
		}
		
		return instance;
	}
	
	/// <summary>
	/// Prefers the catalog saved under "iap_products"; an empty string or a parse yielding zero
	/// items falls back to the platform defaults. Either way the ad-free item is appended, so a
	/// saved list of three packs becomes four products.
	/// </summary>
	public static void loadProductsFromLocal () {
		AD_FREE_PRODUCT_ID = Constant.APP_ID + ".adfree";
		string data = PlayerPrefs.GetString("iap_products");
		if (!string.IsNullOrEmpty(data)) {
			List<IAPProduct> iapProducts = IAPProduct.parse(data);
			Log("loadProductsFromLocal count = " + iapProducts.Count);
			if (iapProducts.Count == 0) {
				loadDefaultProducts();
			}
			else {
				products = iapProducts;
				products.Add(new IAPProduct(AD_FREE_PRODUCT_ID, 0, ProductType.NonConsumable));
			}
		}
		else {
			loadDefaultProducts();
		}
		
		foreach (IAPProduct iapProduct in products) {
			Log("create product: id="+iapProduct.productId+" type="+iapProduct.productType);
		}
		
	}
	
	/// <summary>
	/// Android and other platforms use different id suffixes (100/500/1000 versus small/medium/big)
	/// but the same diamond values 100, 400 and 1500, so the Android .500 pack grants 400 diamonds.
	/// </summary>
	public static void loadDefaultProducts () {
		products = new List<IAPProduct>();
		if (Application.platform == RuntimePlatform.Android) {
			products.Add(new IAPProduct(Constant.APP_ID+".diamondpack.100", 100, ProductType.Consumable));
			products.Add(new IAPProduct(Constant.APP_ID+".diamondpack.500", 400, ProductType.Consumable));
			products.Add(new IAPProduct(Constant.APP_ID+".diamondpack.1000", 1500, ProductType.Consumable));
			
		}else {
			

			products.Add(new IAPProduct(Constant.APP_ID+".diamondpack.small", 100, ProductType.Consumable));
			products.Add(new IAPProduct(Constant.APP_ID+".diamondpack.medium", 400, ProductType.Consumable));
			products.Add(new IAPProduct(Constant.APP_ID+".diamondpack.big", 1500, ProductType.Consumable));

		}
		products.Add(new IAPProduct(AD_FREE_PRODUCT_ID, 0, ProductType.NonConsumable));
		
		Log ("loadDefaultProducts:"+products.Count);
	}
	
	/// <summary>
	/// The callback runs only when the store is already ready; otherwise it is never invoked, and
	/// completion is signalled by PurchaseListener.notifyOnProductInited from OnInitialized. A
	/// second call before the store answers resets the lists and initializes again.
	/// </summary>
	public static void init (System.Action onInitialized) {
		Log("start init");
		
		getInstance();
		if (IsInitialized()) {
			Log("IAPManager already inited");
			if (onInitialized != null) onInitialized();
			return;
		}
		
		// Fresh lists are made here so OnInitialized can append to them without null checks.
		availableProducts = new List<Product>();
		purchasedProducts = new List<Product>();
		listItemDiamondData = new MusicTwist.UI.ListIAPDiamondData();
		listItemDiamondData.products = new List<MusicTwist.UI.ItemDiamondData>();
		nonConsumableProducts = new ListNonConsumableProducts();
		nonConsumableProducts.products = new List<NonComsumableProduct>();
		
		// Only catalog products are requested, so ids missing from the catalog never reach
		// OnInitialized.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (IAPProduct iapProduct in products) {
			Log("add product to builder: id="+iapProduct.productId+" type="+iapProduct.productType);
			builder.AddProduct(iapProduct.productId, iapProduct.productType);
		}
		
		

		Log("UnityPurchasing.Initialize");
		UnityPurchasing.Initialize (instance, builder);
		
	}
	
	/// <summary>
	/// Store callback after a successful UnityPurchasing.Initialize; storing controller and
	/// extensions is what makes IsInitialized true.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		
		Log("OnInitialized:");
		
		this.controller = controller;
		this.extensions = extensions;
		
		// diamondIndex counts only packs actually added, so skipped packs leave no gap: with
		// medium unavailable, small and big get indexes 0 and 1.
		int diamondIndex = 0;
		int adfree = 0;
		foreach (var item in controller.products.all) {
			availableProducts.Add(item);
			string prodID = item.definition.id;
			// Unavailable products are still recorded as owned below when they carry a receipt.
			if (item.availableToPurchase) {
				if (isDiamondProduct(prodID)) {
					Log("add Diamond item:" + item.definition.id);
					// A pack id absent from the catalog is skipped, because its diamond value is
					// unknown.
					IAPProduct iapProduct = getIAPProductData(prodID);
					if (iapProduct != null) {
						MusicTwist.UI.ItemDiamondData itemDiamondData = new MusicTwist.UI.ItemDiamondData();
						itemDiamondData.diamond = iapProduct.value;
						itemDiamondData.multiples = 1.0f;
						itemDiamondData.price = (float)item.metadata.localizedPrice;
						itemDiamondData.priceString = item.metadata.localizedPriceString;
						itemDiamondData.productId = prodID;
						itemDiamondData.index = diamondIndex;
						diamondIndex ++;
						listItemDiamondData.products.Add(itemDiamondData);
					}
				}
				else if (item.definition.type ==  ProductType.NonConsumable){
					Log("NonConsumable:" + item.definition.id);
					
					NonComsumableProduct nonConsumableProduct = new NonComsumableProduct();
					nonConsumableProduct.productId = item.definition.id;
					nonConsumableProduct.title = item.metadata.localizedTitle;
					nonConsumableProduct.description = item.metadata.localizedDescription;
					nonConsumableProduct.localizedPrice = item.metadata.localizedPriceString;
					nonConsumableProducts.products.Add(nonConsumableProduct);
				}
			}
			
			if (item.hasReceipt) {
				purchasedProducts.Add(item);
				Log("purchased:" + item.definition.id);
				if (item.definition.id == AD_FREE_PRODUCT_ID) {
					adfree = 1;
				}
			}
		}
		// Written from receipts every time, so the flag drops to 0 if the store reports no ad-free
		// receipt.
		PlayerPrefs.SetInt(AD_FREE_KEY, adfree);
		PlayerPrefs.Save();
		// Caches are overwritten only when non-empty, so an initialization that yields nothing
		// keeps the previous JSON.
		if (listItemDiamondData.products.Count > 0) {
			string str = JsonWriter.Serialize(listItemDiamondData);
			Log("save diamond products:" + str);
			PlayerPrefs.SetString("diamond_products", str);
		}
		if (nonConsumableProducts.products.Count > 0) {
			string str = JsonWriter.Serialize(nonConsumableProducts);
			Log("save nonConsumableProducts:" + str);
			PlayerPrefs.SetString("non_consumable_products", str);
		}
		
		PurchaseListener.notifyOnProductInited();
		
		
		
	}
	
	/// <summary>
	/// Returns the list deserialized from the JSON cached by OnInitialized; a parse failure is
	/// logged and the fresh instance is kept.
	/// </summary>
	public static ListNonConsumableProducts getLocalNonConsumableProducts () {
		ListNonConsumableProducts list = new ListNonConsumableProducts();
		string data = PlayerPrefs.GetString("non_consumable_products", null);
		if (!string.IsNullOrEmpty(data)) {
			try {
				list = JsonReader.Deserialize<ListNonConsumableProducts>(data);
			}catch (System.Exception e) {
				Log("getLocalNonConsumableProducts exception:" + e.Message);
			}
		}
		Log("getLocalNonConsumableProducts: data=" + data + "; count=" + list.products.Count);
		return list;
	}
	
	/// <summary>
	/// Live list from the last initialization; null before init runs.
	/// </summary>
	public static ListNonConsumableProducts getListNonConsumableProducts () {
		return nonConsumableProducts; 
	}
	
	/// <summary>
	/// Deserializes the diamond packs cached by OnInitialized, keeping an empty instance when
	/// nothing is stored or parsing throws.
	/// </summary>
	public static MusicTwist.UI.ListIAPDiamondData getLocalDiamondData () {
		MusicTwist.UI.ListIAPDiamondData diamondData = new MusicTwist.UI.ListIAPDiamondData();
		string data = PlayerPrefs.GetString("diamond_products", null);
		if (!string.IsNullOrEmpty(data)) {
			try {
				diamondData = JsonReader.Deserialize<MusicTwist.UI.ListIAPDiamondData>(data);
			}catch (System.Exception e) {
				Log("getLocalNonConsumableProducts exception:" + e.Message);
			}
		}
		return diamondData;
	}
	
	
	public static MusicTwist.UI.ListIAPDiamondData getListItemDiamondData () {
		return listItemDiamondData;
	}
	
	
	/// <summary>
	/// Only logs; controller stays null, so IsInitialized remains false and purchaseProduct refuses
	/// to buy.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error) {
		Log("OnInitializeFailed");
	}
	
	/// <summary>
	/// Linear search by exact id; null when the id is not in the catalog.
	/// </summary>
	private static IAPProduct getIAPProductData(string productId) {
		foreach (IAPProduct prod in products) {                          
			if (prod.productId.Equals(productId)) {
				return prod;
			}
		}
		return null;
	}
	
	private static MusicTwist.UI.ItemDiamondData getItemDiamondData(string productId) {
		foreach (MusicTwist.UI.ItemDiamondData itemDiamond in listItemDiamondData.products) {
			if (itemDiamond.productId.Equals(productId)) {
				return itemDiamond;
			}
		}
		return null;
	}
	
	private Product getAvailableProduct (string productId) {
		foreach (Product prod in availableProducts) {
			if (prod.definition.id.Equals(productId))
				return prod;
		}
		return null;
	}
	
	/// <summary>
	/// Any id containing "diamondpack" counts, which matches every default pack id.
	/// </summary>
	public static bool isDiamondProduct (string productId) {
		if (!string.IsNullOrEmpty(productId))
			return productId.Contains("diamondpack");
		return false;
	}
	
	
	/// <summary>
	/// Store callback for a completed purchase. Every path returns Complete, so the store treats
	/// the transaction as finished even when the id is empty or unknown. Any known product adds its
	/// localized price to the spend total; a diamond pack also adds its diamond value to the user's
	/// balance.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
		Log("ProcessPurchase:" + e);
		string productId = e.purchasedProduct.definition.id;
		if (string.IsNullOrEmpty(productId)) {
			Debug.LogError("ProcessPurchase Error: no product id");
			return PurchaseProcessingResult.Complete;
		}
		Product product = getAvailableProduct(productId);
		if (product == null) {
			Debug.LogError("ProcessPurchase Error: unexpected product");
			return PurchaseProcessingResult.Complete;
		}
		// localizedPrice is a decimal in store currency cast to float, so a 0.99 price adds about
		// 0.99 to totalMoneySpend.
		float amount = (float)product.metadata.localizedPrice;
		UserProperties.totalMoneySpend += amount;
		// Ad-free takes effect through the PlayerPrefs flag that isUnlockAds reads.
		if (productId == AD_FREE_PRODUCT_ID) PlayerPrefs.SetInt(AD_FREE_KEY, 1);
		// Looks up the list built in OnInitialized, so only packs that were available at
		// initialization credit diamonds.
		MusicTwist.UI.ItemDiamondData itemDiamondData = getItemDiamondData(productId);
		if (itemDiamondData != null) {
			RubyAnalytics.logEventActionLabel("diamond_purchase", "package", productId, "state", "success");
			MusicTwist.Diamond.updateUserDiamond(itemDiamondData.diamond);
			MusicTwist.Diamond.logEventCurrencyIncome("iap", itemDiamondData.diamond);

			string productShortId = productId.Replace(Constant.APP_ID, string.Empty);
			productShortId = productShortId.Replace(".", "_");
			RubyAnalytics.logAppFlyerEvent("iap_pkg_" + productId);
		}
		RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("iap_click").addStringValue("pack_id", productId).addDoubleValue("price", amount));
		
		PurchaseListener.notifyOnPurchaseSuccess(productId);
		
		//unlock achievement
		if (CloudOnce.Achievements.first_purchase.getLocalLevel() == 0) {
			// Runs only while the achievement's local level is still 0, that is, on the first
			// purchase.
			MusicTwist.AchievementHelper.unlockAchievement("first_purchase");
		}

		return PurchaseProcessingResult.Complete;
	}
	
	
	internal static void restorePurchasesIOS (OnComplete onComplete) {
	}
	
	/// <summary>
	/// Forwards the failed product and reason to PurchaseListener.
	/// </summary>
	public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
		Log("OnPurchaseFailed" + p);
		PurchaseListener.notifyOnPurchaseFailure(i, p);
	}
	
	private bool productIsDiamondPack(Product product) {
		return (product.definition.id.Contains("diamondpack"));
		
	}
	
	public void OnPurchaseClicked (string productId) {
		purchaseProduct(productId);
	}
	
	/// <summary>
	/// The result arrives asynchronously through the store callbacks; nothing is returned to the
	/// caller.
	/// </summary>
	public void purchaseProduct(string productId) {
		if (IsInitialized())
		{
			// ... look up the Product reference with the general product identifier and the Purchasing 
			// system's products collection.
			Product product = controller.products.WithID(productId);
			
			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				// The impression event is logged only when a purchase is actually started.
				RubyAnalytics.logFirebaseEvent(new FirebaseEventBuilder("iap_impression"));
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
				// asynchronously.
				controller.InitiatePurchase(product);
			}
			// Otherwise ...
			else
			{
				// ... report the product look-up failure situation  
				Log("TwistIAP:IAPDiamond BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		else
		{
			// ... report the fact Purchasing has not succeeded initializing yet.
			Log("BuyProductID FAIL. Not initialized.");
		}
	}
	
	/// <summary>
	/// True only after OnInitialized has run on the shared instance.
	/// </summary>
	private static bool IsInitialized()
	{
		if (instance == null) {
			return false;
		}
		// Only say we are initialized if both the Purchasing references are set.
		return instance.controller != null && instance.extensions != null;
	}
	
	/// <summary>
	/// Before initialization it starts init and answers false at once, even for owned items;
	/// afterwards it checks receipts seen at initialization.
	/// </summary>
	public static bool isPurchased (string productId) {
		if (!IsInitialized()) {
			init(null);
			return false;
		}
		foreach (Product prod in purchasedProducts) {
			if (productId.Equals(prod.definition.id)) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Reads the cached flag, so it works without the store being ready; false when the key was
	/// never written.
	/// </summary>
	public static bool isUnlockAds () {
		bool isUnlocked = PlayerPrefs.GetInt(AD_FREE_KEY, 0) == 1;
		Log("isUnlocked = " + isUnlocked);
		return isUnlocked;
	}
	
	public delegate void OnComplete (bool isSuccess);

}

/// <summary>
/// Plain fields serialized by JsonWriter into the non-consumable cache.
/// </summary>
public class NonComsumableProduct {
	public string productId;
	public string title;
	public string description;
	public string localizedPrice;
	
}

/// <summary>
/// Wrapper so the list serializes as a JSON object with a products field.
/// </summary>
public class ListNonConsumableProducts {
	public List<NonComsumableProduct> products;
}
