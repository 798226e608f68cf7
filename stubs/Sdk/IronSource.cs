// Stand-in for the ironSource ads SDK (IronSource, IronSourceEvents, ...): no ad is available unless a test's own call makes one available.
using System;
using DG.Tweening;
using UnityEngine;

/// <summary>Test-only switches: a test's own call makes an ad available; nothing else does.</summary>
public static class IronSourceStandIn
{
	public static void makeInterstitialAvailable()
	{
		IronSource.Agent.interstitials++;
		Debug.Log("IronSource: an interstitial is available");
	}

	public static void makeRewardedVideoAvailable()
	{
		if (IronSource.Agent.rewardedVideos++ == 0) later(() => IronSourceEvents.rewardedVideoAvailabilityChanged(true));
		Debug.Log("IronSource: a rewarded video is available");
	}

	/// <summary>The SDK answers on the next frame.</summary>
	internal static void later(Action answer)
	{
		DOVirtual.DelayedCall(0, () => answer());
	}
}

public class IronSource
{
	static readonly IronSource agent = new IronSource();
	internal int interstitials;
	internal int rewardedVideos;

	public static IronSource Agent { get { return agent; } }

	/// <summary>
	/// Returns fixed text in this stub, whereas ironSource returns its plugin's version.
	/// </summary>
	public static string pluginVersion()
	{
		return "stand-in";
	}

	public static string unityVersion()
	{
		return "stand-in engine";
	}

	static void log(string message)
	{
		Debug.Log("IronSource: " + message);
	}

	public void reportAppStarted() { log("app started"); }

	public void validateIntegration() { log("validateIntegration: no mediation adapters on this machine"); }

	/// <summary>A desktop has no advertising id.</summary>
	public string getAdvertiserId() { return string.Empty; }

	public void setUserId(string userId) { log("user id '" + userId + "'"); }

	public void setAdaptersDebug(bool enabled) { log("adapters debug " + enabled); }

	/// <summary>
	/// Only logged in this stub, whereas ironSource starts its SDK with the app key for the listed
	/// ad units.
	/// </summary>
	public void init(string appKey, params string[] adUnits) { log("init app key '" + appKey + "' for " + string.Join(", ", adUnits)); }

	public void onApplicationPause(bool isPaused) { log("application pause " + isPaused); }

	public void loadInterstitial()
	{
		log("load interstitial");
		IronSourceStandIn.later(() => IronSourceEvents.interstitialLoaded(interstitials > 0));
	}

	public bool isInterstitialReady() { return interstitials > 0; }

	public void showInterstitial()
	{
		bool shown = interstitials > 0;
		if (shown) interstitials--;
		log(shown ? "show interstitial" : "show interstitial: none ready");
		IronSourceStandIn.later(() => IronSourceEvents.interstitialShown(shown));
	}

	public bool isRewardedVideoAvailable() { return rewardedVideos > 0; }

	public void showRewardedVideo()
	{
		bool shown = rewardedVideos > 0;
		if (shown) rewardedVideos--;
		log(shown ? "show rewarded video" : "show rewarded video: none available");
		IronSourceStandIn.later(() =>
		{
			IronSourceEvents.rewardedVideoShown(shown);
			if (shown && rewardedVideos == 0) IronSourceEvents.rewardedVideoAvailabilityChanged(false);
		});
	}

	/// <summary>
	/// Always reports a load on the next frame in this stub, whereas ironSource can report a load
	/// failure instead.
	/// </summary>
	public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
	{
		log("load banner " + size.description + " at " + position);
		IronSourceStandIn.later(IronSourceEvents.bannerLoaded);
	}

	/// <summary>
	/// These three only log in this stub, whereas ironSource shows, hides or destroys the banner
	/// view.
	/// </summary>
	public void displayBanner() { log("display banner"); }

	public void hideBanner() { log("hide banner"); }

	public void destroyBanner() { log("destroy banner"); }
}

public class IronSourceAdUnits
{
	public static string REWARDED_VIDEO { get { return "rewardedvideo"; } }
	public static string INTERSTITIAL { get { return "interstitial"; } }
	public static string BANNER { get { return "banner"; } }
}

public enum IronSourceBannerPosition { TOP, BOTTOM }

public class IronSourceBannerSize
{
	/// <summary>
	/// Only BANNER exists in this stub, whereas ironSource also defines LARGE, RECTANGLE and SMART
	/// sizes.
	/// </summary>
	public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");
	internal readonly string description;

	public IronSourceBannerSize(string description)
	{
		this.description = description;
	}
}

public class IronSourceConfig
{
	static readonly IronSourceConfig instance = new IronSourceConfig();

	public static IronSourceConfig Instance { get { return instance; } }

	public void setClientSideCallbacks(bool status)
	{
		Debug.Log("IronSource: client side callbacks " + status);
	}
}

public class IronSourceError
{
	readonly int code;
	readonly string description;

	public IronSourceError(int code, string description)
	{
		this.code = code;
		this.description = description;
	}

	public int getCode() { return code; }

	public string getDescription() { return description; }
}

public class IronSourcePlacement
{
	readonly string rewardName;
	readonly int rewardAmount;

	public IronSourcePlacement(string rewardName, int rewardAmount)
	{
		this.rewardName = rewardName;
		this.rewardAmount = rewardAmount;
	}

	public int getRewardAmount() { return rewardAmount; }

	public string getRewardName() { return rewardName; }
}

public class IronSourceEvents
{
	public static event Action onInterstitialAdReadyEvent;
	public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
	public static event Action onInterstitialAdShowSucceededEvent;
	public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
	public static event Action onInterstitialAdClickedEvent;
	public static event Action onInterstitialAdOpenedEvent;
	public static event Action onInterstitialAdClosedEvent;
	public static event Action onInterstitialAdRewardedEvent;

	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

	public static event Action onBannerAdLoadedEvent;
	public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
	public static event Action onBannerAdClickedEvent;
	public static event Action onBannerAdScreenPresentedEvent;
	public static event Action onBannerAdScreenDismissedEvent;

	static IronSourceError noAds()
	{
		return new IronSourceError(509, "No ads to show");
	}

	static void log(string message)
	{
		Debug.Log("IronSource: " + message);
	}

	internal static void interstitialLoaded(bool ready)
	{
		if (ready)
		{
			log("interstitial ready");
			onInterstitialAdReadyEvent?.Invoke();
		}
		else
		{
			log("interstitial load failed: no fill");
			onInterstitialAdLoadFailedEvent?.Invoke(noAds());
		}
	}

	/// <summary>
	/// Opened, show-succeeded and closed fire back to back in this stub, whereas in ironSource the
	/// close comes only when the user dismisses the ad.
	/// </summary>
	internal static void interstitialShown(bool shown)
	{
		if (!shown)
		{
			log("interstitial show failed");
			onInterstitialAdShowFailedEvent?.Invoke(noAds());
			return;
		}
		log("interstitial opened");
		onInterstitialAdOpenedEvent?.Invoke();
		log("interstitial show succeeded");
		onInterstitialAdShowSucceededEvent?.Invoke();
		log("interstitial closed");
		onInterstitialAdClosedEvent?.Invoke();
	}

	internal static void rewardedVideoShown(bool shown)
	{
		if (!shown)
		{
			log("rewarded video show failed");
			onRewardedVideoAdShowFailedEvent?.Invoke(noAds());
			return;
		}
		log("rewarded video opened");
		onRewardedVideoAdOpenedEvent?.Invoke();
		log("rewarded video started");
		onRewardedVideoAdStartedEvent?.Invoke();
		log("rewarded video ended");
		onRewardedVideoAdEndedEvent?.Invoke();
		log("rewarded video rewarded");
		onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement("Virtual Item", 1));
		log("rewarded video closed");
		onRewardedVideoAdClosedEvent?.Invoke();
	}

	internal static void rewardedVideoAvailabilityChanged(bool available)
	{
		log("rewarded video availability " + available);
		onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
	}

	internal static void bannerLoaded()
	{
		log("banner loaded");
		onBannerAdLoadedEvent?.Invoke();
	}
}
