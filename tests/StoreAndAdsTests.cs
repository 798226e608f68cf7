/*
 * Covers in-app purchases and ads: diamond packs, the ad-free product, rewarded videos,
 * interstitial capping and the product list. StoreStandIn.pays decides whether a purchase
 * succeeds. Dispose turns paying off and clears the remote config override after each test.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CloudOnce;
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreAndAdsTests : GameTest, IDisposable
{
	public void Dispose()
	{
		StoreStandIn.pays = false;
		useRemoteConfig(null);
	}

	[Fact]
	public void diamondStoreSellsPacksOnlyWhenPaid()
	{
		start();
		SongHolder.openDiamondStore();
		EngineLoop.run(0.5f);
		Assert.Contains("Packs/Pack400/Price: $1.99", Launcher.look());
		// With pays off, the purchase fails: no diamonds are added, a failure message is shown,
		// and first_purchase is not reached.
		Assert.True(Launcher.tap("Buy100"));
		EngineLoop.run(0.5f);
		Assert.Equal(0, User.main.diamonds);
		Assert.Contains("Message: The purchase did not go through.", Launcher.look());
		Assert.Equal(0, Achievements.first_purchase.getLocalLevel());

		StoreStandIn.pays = true;
		Launcher.tap("Buy100");
		EngineLoop.run(0.5f);
		Assert.Equal(100, User.main.diamonds);
		Assert.Contains("UserDiamonds/Text: 100", Launcher.look());
		Assert.DoesNotContain("did not go through", Launcher.look());
		Assert.Equal(1, Achievements.first_purchase.getLocalLevel());
		// A second pack adds to the balance, 100 + 400 = 500, yet first_purchase is unlocked only
		// once.
		Launcher.tap("Buy400");
		EngineLoop.run(0.5f);
		Assert.Equal(500, User.main.diamonds);
		Assert.Equal(1, count("unlock first_purchase"));
	}

	[Fact]
	public void adFreePurchaseStopsInterstitialsAndBanner()
	{
		useRemoteConfig("{\"enable_banner\": true}");
		start();
		until(() => count("IronSource: load banner") > 0);
		Assert.False(IAPManager.isUnlockAds());
		Launcher.tap("Shop");
		EngineLoop.run(0.5f);
		StoreStandIn.pays = true;
		capture();
		Launcher.tap("AdFree");
		EngineLoop.run(0.5f);
		Assert.True(IAPManager.isUnlockAds());
		Assert.True(count("IronSource: hide banner") > 0);

		AdsService.Instance.showInterstitial();
		AdsService.Instance.updateBanner();
		EngineLoop.run(0.5f);
		// Once ad-free, asking for an interstitial or a banner update logs none of their messages.
		Assert.Equal(0, count("AdsService: interstitial") + count("IronSource: load banner") + count("IronSource: display banner"));
	}

	[Fact]
	public void rewardedVideoClosedEarlyGivesNoReward()
	{
		start();
		int rewards = 0;
		IronSourceStandIn.makeRewardedVideoAvailable();
		AdsService.Instance.ShowRewardedVideo("test", result => rewards++);
		// JUST_CLOSE, a video closed early, never calls the reward callback.
		AdsService.Instance.OnFinishRewardVideo(RewardVideoResult.JUST_CLOSE);
		Assert.Equal(0, rewards);
	}

	[Fact]
	public void interstitialAtRoundEndWaitsForTheCappingTime()
	{
		start();
		// Interstitials are made available twice, so availability is not what holds back the
		// second round.
		IronSourceStandIn.makeInterstitialAvailable();
		IronSourceStandIn.makeInterstitialAvailable();
		playRound();
		Assert.Equal(1, count("IronSource: show interstitial"));
		Launcher.tap("Home");
		EngineLoop.run(1);
		playRound();
		Assert.Equal(1, count("IronSource: show interstitial"));
		// The second round falls inside the capping time and is logged as capped. After 120 s of
		// game time the third round shows an interstitial again.
		Assert.Equal(1, count("AdsService: interstitial capped"));
		Launcher.tap("Home");
		EngineLoop.run(120);
		playRound();
		Assert.Equal(2, count("IronSource: show interstitial"));
	}

	[Fact]
	public void productListFromPrefsElseDefaultsAndUnknownProductNotSold()
	{
		Func<string> products = () => string.Join(" ", IAPManager.products.Select(p => p.productId + ":" + p.value + ":" + p.productType));
		string adFree = Constant.APP_ID + ".adfree:0:NonConsumable";
		string defaults = string.Join(" ", new[] { "small:100", "medium:400", "big:1500" }.Select(p => Constant.APP_ID + ".diamondpack." + p + ":Consumable")) + " " + adFree;
		PlayerPrefs.SetString("iap_products", "[{\"productId\": \"x.diamondpack.50\", \"value\": 50}]");
		IAPManager.loadProductsFromLocal();
		// A stored list replaces the diamond packs. An entry without a type becomes Consumable,
		// and the ad-free product is appended in every case here.
		Assert.Equal("x.diamondpack.50:50:Consumable " + adFree, products());
		// An empty JSON array and an empty stored text both fall back to the three default packs.
		foreach (string stored in new[] { "[]", "" }) {
			PlayerPrefs.SetString("iap_products", stored);
			IAPManager.loadProductsFromLocal();
			Assert.Equal(defaults, products());
		}

		start();
		StoreStandIn.pays = true;
		// An unknown product id is refused: no diamonds are added and Not purchasing product is
		// logged once.
		IAPManager.getInstance().purchaseProduct(Constant.APP_ID + ".diamondpack.huge");
		EngineLoop.run(0.5f);
		Assert.Equal(0, User.main.diamonds);
		Assert.Equal(1, count("Not purchasing product"));
	}
}
