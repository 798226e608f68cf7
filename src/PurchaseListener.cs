/*
 * Relays store-listener reports to whoever subscribes to its three static events, such as the
 * diamond store.
 */
using System;
using MusicTwist.UI;
using UnityEngine.Purchasing;

/// <summary>
/// Tells the store screen and the UI what the store listener reports.
/// </summary>
public static class PurchaseListener
{
	public static event Action onProductInited;
	public static event Action<string> onPurchaseSuccess;
	public static event Action<Product, PurchaseFailureReason> onPurchaseFailure;

	public static void notifyOnProductInited()
	{
		if (onProductInited != null) onProductInited();
	}

	public static void notifyOnPurchaseSuccess(string productId)
	{
		// Diamond counters refresh on every success, and the ad-free product also refreshes the
		// banner, before subscribers hear of it.
		DiamondUIDirector.updateAllObjects();
		if (productId == IAPManager.AD_FREE_PRODUCT_ID) {
			AdsService.Instance.updateBanner();
		}
		if (onPurchaseSuccess != null) onPurchaseSuccess(productId);
	}

	public static void notifyOnPurchaseFailure(Product product, PurchaseFailureReason reason)
	{
		if (onPurchaseFailure != null) onPurchaseFailure(product, reason);
	}
}
