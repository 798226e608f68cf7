using System;
using System.Collections.Generic;
using Evvezo.Utils;
using Lean.Localization;
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;

/// <summary>
/// The ad service: drives IronSourceAdsManager, caps interstitials, keeps the pending reward
/// callback and counts shown ads.
/// </summary>
public class AdsService : SingletonMono<AdsService>
{
	public bool isCanShowLog = Constant.DEBUG_MODE;
	public IronSourceAdsManager ironSourceAdsManager;

	/// <summary>
	/// Time of the last interstitial (realtimeSinceStartup); below 0 = none yet.
	/// </summary>
	float lastInterstitialTime = -1;
	Action<RewardVideoResult> onRewarded;

	static void Log(object message)
	{
		Utils.Log("AdsService", message);
	}

	public IronSourceAdsManager ironSource {
		get {
			if (ironSourceAdsManager == null) {
				ironSourceAdsManager = GetComponent<IronSourceAdsManager>();
			}
			return ironSourceAdsManager;
		}
	}

	public void LogEvent(string category, Dictionary<string, string> param)
	{
		string info = category;
		foreach (KeyValuePair<string, string> pair in param) {
			info += " " + pair.Key + "=" + pair.Value;
		}
		Log(info);
	}

	/// <summary>
	/// Shows an interstitial at a round's end unless ads are bought off or the capping time has
	/// not passed since the last one.
	/// </summary>
	public void showInterstitial()
	{
		if (IAPManager.isUnlockAds()) {
			return;
		}
		float cappingTime = RemoteConfig.getInstance().getConfigInterstitialCappingTime();
		if (lastInterstitialTime >= 0 && Time.realtimeSinceStartup - lastInterstitialTime < cappingTime) {
			Log("interstitial capped");
			return;
		}
		ironSource.ShowInterstitial();
	}

	/// <summary>
	/// Shows the banner when the remote config enables it and ads are not bought off; else hides it.
	/// </summary>
	public void updateBanner()
	{
		if (RemoteConfig.getInstance().getConfigEnableBanner() && !IAPManager.isUnlockAds()) {
			ironSource.displayOrLoadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM);
		} else {
			ironSource.hideBanner();
		}
	}

	public void ResetRoutineAds()
	{
		lastInterstitialTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// The interstitial ended (shown, clicked, closed): the capping time counts from now.
	/// </summary>
	public void ResetDefaultInterstitialAds()
	{
		lastInterstitialTime = Time.realtimeSinceStartup;
	}

	public void AdsInterstitialQueueError()
	{
		Log("interstitial not shown");
	}

	public void LogIncFullAds()
	{
		PlayerPrefs.SetInt("full_ads_count", PlayerPrefs.GetInt("full_ads_count", 0) + 1);
	}

	public void LogIncVideoAds()
	{
		PlayerPrefs.SetInt("video_ads_count", PlayerPrefs.GetInt("video_ads_count", 0) + 1);
	}

	public void ResetQueueVideoReward()
	{
		if (isCanShowLog) Log("rewarded video queue reset");
	}

	/// <summary>
	/// The video could not be shown: no reward will come.
	/// </summary>
	public void AdsVideoRewardQueueError()
	{
		Log("rewarded video not shown");
		onRewarded = null;
	}

	public void ShowRewardedVideo(string placement, Action<RewardVideoResult> onRewarded)
	{
		Log("ShowRewardedVideo " + placement);
		this.onRewarded = onRewarded;
		ironSource.ShowRewardedVideo();
	}

	/// <summary>
	/// Calls the pending reward callback only when the video was watched to the reward.
	/// </summary>
	public void OnFinishRewardVideo(RewardVideoResult result)
	{
		Action<RewardVideoResult> callback = onRewarded;
		onRewarded = null;
		Log("OnFinishRewardVideo " + result);
		if (result == RewardVideoResult.FINISH_REWARD_ADS && callback != null) {
			callback(result);
		}
	}

	/// <summary>
	/// True when a rewarded video is ready; else shows an error dialog.
	/// </summary>
	public static bool checkRewardVideoIncludeErrorDialog()
	{
		if (IronSource.Agent.isRewardedVideoAvailable()) {
			return true;
		}
		DialogUtil.showDialogConfirm(LeanLocalization.GetTranslationText("error"),
			LeanLocalization.GetTranslationText("video_not_available"), LeanLocalization.GetTranslationText("ok"));
		return false;
	}
}
