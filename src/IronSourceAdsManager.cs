/*
 * Connects the IronSource ads SDK to the game's AdsService singleton and to analytics for
 * interstitial, rewarded video and banner ads. OnEnable subscribes a handler to each IronSource
 * callback, and OnDisable removes the same set. Initialize, which callers invoke, starts the SDK
 * with the key for the current platform. Show methods check SDK readiness first and report a queue
 * error to AdsService when nothing is ready; callbacks then reset or advance AdsService state.
 * Every status log reuses the single paramData dictionary, clearing it and setting "from" and
 * "status" before each AdsService.LogEvent call.
 */
using Evvezo.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IronSourceAdsManager : MonoBehaviour
{
	/// <summary>
	/// Event names counted through RubyAnalytics.logEventCount, separate from the categorized
	/// AdsService.LogEvent calls.
	/// </summary>
	private static string eventInterstitialShow = "rad_impression";
	private static string eventInterstitialStartShow = "FullAds_StartShow";
	private static string eventInterstitialShowFailed = "FullAds_ShowFailed";
	
	private static string eventRewardedVideoShow = "VideoAds_Show";
	private static string eventRewardedVideoStartShow = "VideoAds_StartShow";
	private static string eventRewardedVideoShowFailed = "VideoAds_ShowFailed";

	private static string eventBannerShow = "BannerAds_Show";

	/// <summary>
	/// Set only by LoadInterstitial; while it is true, an interstitial load failure triggers one
	/// more load.
	/// </summary>
	private bool isFirstTime = false;

	/// <summary>
	/// Category names passed to AdsService.LogEvent; the specific step is carried in the "status"
	/// entry of paramData.
	/// </summary>
	private const string	eventInterstitial = "interstitial_ads";
	private const string	eventRewardedVideo = "rewardedvideo_ads";
	private const string	eventBanner = "banner_ads";

	/// <summary>
	/// Public so they can be set on the component; Initialize picks the Android key on Android and
	/// the iOS key on every other platform.
	/// </summary>
	public string ironSourceAndroidKey = string.Empty;
	public string ironSourceIOSKey = string.Empty;


	/// <summary>
	/// Shared by every handler: each one clears it and writes both keys again, so a LogEvent call
	/// never sees a "status" left over from an earlier event.
	/// </summary>
	private Dictionary<string, string> paramData = new Dictionary<string, string>(5);
	

	private static void Log(object message)
	{
		// Tags every message with this class name through the game's shared logger.
		MusicTwist.Utils.Log("IronSourceAdsManager", message);
	}

	private static void logEvent(string eventName)
	{
		// Increments a named counter through RubyAnalytics, with no parameters.
		RubyAnalytics.logEventCount(eventName);
	}

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Each subscription here has a matching removal in OnDisable, so enabling the component again
	/// after a disable does not attach a handler twice, and a disabled component receives no SDK
	/// callbacks.
	/// </summary>
	void OnEnable()
	{
		// Add Interstitial Events
		IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
		IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
		IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
		IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailEvent;
		IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
		IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
		IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
		IronSourceEvents.onInterstitialAdRewardedEvent += InterstitialAdRewardedEvent;

		// Add Rewarded Video Events
		IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

		// Add Banner Events
		IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
		IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
		IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
		IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
		IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
	}

	/// <summary>
	/// Must remove exactly the delegates OnEnable added; a handler added there but missing here
	/// would keep firing on this object after it is disabled.
	/// </summary>
	void OnDisable()
	{
		// Remove Interstitial Events
		IronSourceEvents.onInterstitialAdReadyEvent -= InterstitialAdReadyEvent;
		IronSourceEvents.onInterstitialAdLoadFailedEvent -= InterstitialAdLoadFailedEvent;
		IronSourceEvents.onInterstitialAdShowSucceededEvent -= InterstitialAdShowSucceededEvent;
		IronSourceEvents.onInterstitialAdShowFailedEvent -= InterstitialAdShowFailEvent;
		IronSourceEvents.onInterstitialAdClickedEvent -= InterstitialAdClickedEvent;
		IronSourceEvents.onInterstitialAdOpenedEvent -= InterstitialAdOpenedEvent;
		IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialAdClosedEvent;
		IronSourceEvents.onInterstitialAdRewardedEvent -= InterstitialAdRewardedEvent;

		// Remove Rewarded Video Events
		IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;

		// Remove Banner Events
		IronSourceEvents.onBannerAdLoadedEvent -= BannerAdLoadedEvent;
		IronSourceEvents.onBannerAdLoadFailedEvent -= BannerAdLoadFailedEvent;
		IronSourceEvents.onBannerAdClickedEvent -= BannerAdClickedEvent;
		IronSourceEvents.onBannerAdScreenPresentedEvent -= BannerAdScreenPresentedEvent;
		IronSourceEvents.onBannerAdScreenDismissedEvent -= BannerAdScreenDismissedEvent;
	}

	public void Initialize()
	{
		// Startup order: report the app start, enable client-side callbacks, read the advertiser
		// id, validate the integration, then init the SDK for the interstitial, rewarded video and
		// banner units.
		Log("IronSource Start Initialize");

		IronSource.Agent.reportAppStarted();
		IronSourceConfig.Instance.setClientSideCallbacks(true);
		string userID = IronSource.Agent.getAdvertiserId();

		Log("IronSource.Agent.getAdvertiserId : " + userID);
		Log("IronSource.Agent.validateIntegration");
		IronSource.Agent.validateIntegration();

		Log("unity version" + IronSource.unityVersion());

		{
			Log("IronSource.Agent.init");
			// The advertiser id read above doubles as the SDK user id.
			IronSource.Agent.setUserId(userID);

			// Adapter debug output follows the same AdsService isCanShowLog switch that gates this
			// class's verbose logs.
			if (SingletonMono<AdsService>.Instance.isCanShowLog)
			{
				IronSource.Agent.setAdaptersDebug(true);
			}

			// The iOS key is the default, so the editor and any platform other than Android use
			// it.
			string appKey = ironSourceIOSKey;

			if (Application.platform == RuntimePlatform.Android)
			{
				appKey = ironSourceAndroidKey;
			}

			IronSource.Agent.init(appKey, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.BANNER);
		}
	}

	// this key can be used for android and ios
	public string GetAdvertiserId()
	{
		// Reads the id from the SDK on each call instead of reusing the value Initialize logged.
		return IronSource.Agent.getAdvertiserId();
	}

	private void OnApplicationPause(bool isPaused)
	{
		// Forwards the app's pause and resume to the SDK as Unity reports them.
		IronSource.Agent.onApplicationPause(isPaused);
	}

	//LOAD INTERSTITIAL
	public void LoadInterstitial(bool isFirstTime = false)
	{
		// Records the retry flag, asks the SDK for a new interstitial and logs "request_ads"; the
		// outcome arrives later through InterstitialAdReadyEvent or InterstitialAdLoadFailedEvent.
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("IronSourceAdsManager->LoadInterstitial");
		}

		// Calls that omit the argument, such as the retry after a failed load and the reload after
		// a close, reset this to false.
		this.isFirstTime = isFirstTime;

		IronSource.Agent.loadInterstitial();

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "request_ads";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
	}

	//SHOW INTERSTITIAL
	public void ShowInterstitial()
	{
		// Shows only when the SDK reports an interstitial ready; otherwise it starts a fresh load,
		// reports a queue error to AdsService and logs "request_ads_failed".
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("IronSourceAdsManager->ShowInterstitial");
		}

		if (IronSource.Agent.isInterstitialReady())
		{
			// The AdsService routine is reset before the show call, and the start-show counter is
			// logged after it.
			SingletonMono<AdsService>.Instance.ResetRoutineAds();
			IronSource.Agent.showInterstitial();

			logEvent(eventInterstitialStartShow);
		}
		else
		{
			IronSource.Agent.loadInterstitial();
			SingletonMono<AdsService>.Instance.AdsInterstitialQueueError();

			Log("IronSource.Agent.isInterstitialReady - False");

			paramData.Clear();
			paramData["from"] = "IronSource";
			paramData["status"] = "request_ads_failed";
			SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
		}
	}

	/************* Interstitial AdInfo Delegates *************/

	//Invoked when the interstitial ad is ready to be shown.
	private void InterstitialAdReadyEvent()
	{
		// Only logs a successful load; no AdsService state changes here, since ShowInterstitial
		// asks the SDK for readiness directly.
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("IronSourceAdsManager->I got InterstitialAdReadyEvent");
		}

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "request_ads_success";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
	}

	//Invoked when the ad fails to load.
	private void InterstitialAdLoadFailedEvent(IronSourceError error)
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("IronSourceAdsManager->I got InterstitialAdLoadFailedEvent, code: " + error.getCode() + ", description : " + error.getDescription());
		}

		// Retries at most once per first-time request: LoadInterstitial(true) sets the flag, the
		// first failure calls LoadInterstitial() which clears it, and a second failure arrives
		// here with the flag false and stops.
		if (isFirstTime)
		{
			LoadInterstitial();
		}

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "request_ads_failed";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
	}

	//Invoked when the interstitial ad has been shown.
	private void InterstitialAdShowSucceededEvent()
	{
		// A completed show resets the default interstitial state in AdsService and increments its
		// full-ads count before the success status and impression counter are logged.
		SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds();
		SingletonMono<AdsService>.instance.LogIncFullAds();
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "show_success";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);


		logEvent(eventInterstitialShow);
	}

	//Invoked when the ad fails to show.
	private void InterstitialAdShowFailEvent(IronSourceError error)
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got InterstitialAdShowFailEvent, code :  " + error.getCode() + ", description : " + error.getDescription());
		}
		// The failure is reported to AdsService as a queue error, then logged with status
		// "ads_expired" plus the show-failed counter.
		SingletonMono<AdsService>.Instance.AdsInterstitialQueueError();

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_expired";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);

		logEvent(eventInterstitialShowFailed);
	}

	//Invoked when end user clicked on the interstitial ad
	private void InterstitialAdClickedEvent()
	{
		// A click also resets the default interstitial state in AdsService, as a completed show, a
		// reward and a close do.
		SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds();
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got InterstitialAdClickedEvent");
		}

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_click";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
	}

	//Invoked when the Interstitial Ad Unit has opened
	private void InterstitialAdOpenedEvent()
	{
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_open";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
	}

	//Invoked when the interstitial ad closed and the user goes back to the application screen.
	private void InterstitialAdClosedEvent()
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got InterstitialAdClosedEvent");
		}
		SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds();

		// A new interstitial is requested as soon as one closes, with the retry flag cleared.
		LoadInterstitial();

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_close";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
	}

	//Invoked when the user completed the video and should be rewarded. If using server-to-server callbacks you may ignore this events and wait for the callback from the ironSource server.
	private void InterstitialAdRewardedEvent()
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got InterstitialAdRewardedEvent");
		}
		// This interstitial reward callback only resets AdsService state and logs; it reports
		// nothing through OnFinishRewardVideo.
		SingletonMono<AdsService>.Instance.ResetDefaultInterstitialAds();

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_rewarded";
		SingletonMono<AdsService>.Instance.LogEvent(eventInterstitial, paramData);
	}

	//SHOW REWARDED VIDEO
	public void ShowRewardedVideo()
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("ShowRewardedVideo");
		}

		// Availability is read from the SDK at call time; an available video is shown and the
		// AdsService video queue is reset, otherwise AdsService receives a video queue error.
		if (IronSource.Agent.isRewardedVideoAvailable())
		{
			IronSource.Agent.showRewardedVideo();

			SingletonMono<AdsService>.Instance.ResetQueueVideoReward();

			paramData.Clear();
			paramData["from"] = "IronSource";
			paramData["status"] = "ads_show";
			SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);

            logEvent(eventRewardedVideoStartShow);
		}
		else
		{
			if (SingletonMono<AdsService>.Instance.isCanShowLog)
			{
				Log("IronSource.Agent.isRewardedVideoAvailable - False");
			}

			SingletonMono<AdsService>.Instance.AdsVideoRewardQueueError();

			paramData.Clear();
			paramData["from"] = "IronSource";
			paramData["status"] = "ads_request_failed";
			SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);
		}

		// Runs after either branch, so a shown video logs "ads_show" then "ads_request", and an
		// unavailable one logs "ads_request_failed" then "ads_request".
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_request";
		SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);
	}

	void RewardedVideoAvailabilityChangedEvent(bool canShowAd)
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got RewardedVideoAvailabilityChangedEvent, value = " + canShowAd);
		}

		// The SDK's availability flag maps directly to a success or failed request status; no
		// other state changes.
		if (canShowAd)
		{
			paramData.Clear();
			paramData["from"] = "IronSource";
			paramData["status"] = "ads_request_success";
			SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);
		}
		else
		{
			paramData.Clear();
			paramData["from"] = "IronSource";
			paramData["status"] = "ads_request_failed";
			SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);
		}
	}

	//Invoked when the RewardedVideo ad view has opened.
	//Your Activity will lose focus. Please avoid performing heavy 
	//tasks till the video ad will be closed.
	void RewardedVideoAdOpenedEvent()
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got RewardedVideoAdOpenedEvent");
		}

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_open";
		SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);

        // Opening the video, not earning the reward, is what increments the AdsService video-ad
        // count and the show counter.
        SingletonMono<AdsService>.instance.LogIncVideoAds();
        logEvent(eventRewardedVideoShow);
    }

	//Invoked when the user completed the video and should be rewarded.
	void RewardedVideoAdRewardedEvent(IronSourcePlacement ssp)
	{
		// Reports FINISH_REWARD_ADS to AdsService, logs success and resets the video queue; this
		// handler and RewardedVideoAdClosedEvent each report their own result, with no check here
		// of whether the other already ran.
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got RewardedVideoAdRewardedEvent, amount = " + ssp.getRewardAmount() + " name = " + ssp.getRewardName());
		}

		//Invoke callback
		SingletonMono<AdsService>.Instance.OnFinishRewardVideo(RewardVideoResult.FINISH_REWARD_ADS);

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_success";
		SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);

		SingletonMono<AdsService>.Instance.ResetQueueVideoReward();
	}

	void RewardedVideoAdClosedEvent()
	{
		// Reports JUST_CLOSE to AdsService whenever the video closes, whether or not a reward
		// event came first.
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got RewardedVideoAdClosedEvent");
		}

		//Invoke callback
		SingletonMono<AdsService>.Instance.OnFinishRewardVideo(RewardVideoResult.JUST_CLOSE);

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_close";
		SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);

		SingletonMono<AdsService>.Instance.ResetQueueVideoReward();
	}

	//Invoked when the video ad starts playing.
	void RewardedVideoAdStartedEvent()
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got RewardedVideoAdStartedEvent");
		}

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_start";
		SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);
	}

	//Invoked when the video ad finishes playing.
	void RewardedVideoAdEndedEvent()
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got RewardedVideoAdEndedEvent");
		}

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_end";
		SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);
	}

	//Invoked when the video ad fails to show.
	void RewardedVideoAdShowFailedEvent(IronSourceError error)
	{
		if (SingletonMono<AdsService>.Instance.isCanShowLog)
		{
			Log("I got RewardedVideoAdShowFailedEvent, code :  " + error.getCode() + ", description : " + error.getDescription());
		}
		// A show failure goes to AdsService as a video queue error, the same call
		// ShowRewardedVideo makes when no video is available.
		SingletonMono<AdsService>.Instance.AdsVideoRewardQueueError();

		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_show_failed";
		SingletonMono<AdsService>.Instance.LogEvent(eventRewardedVideo, paramData);
	}

	//SHOW BANNER
	public void loadBanner(IronSourceBannerSize bannerSize, IronSourceBannerPosition bannerPosition)
	{
		// Clearing hide first means a banner requested here stays visible when its load completes.
		hide = false;
		IronSource.Agent.loadBanner(bannerSize, bannerPosition);

		Log("loadBanner");
	}

	public void displayBanner()
	{
		// Shows the already loaded banner and cancels any pending hide for a load still in
		// progress.
		hide = false;
		IronSource.Agent.displayBanner();

		Log("displayBanner");
	}

	public bool displayOrLoadBanner(IronSourceBannerSize bannerSize, IronSourceBannerPosition bannerPosition)
	{
		// A loaded banner is only displayed and the method returns true; otherwise a load starts
		// and it returns false, with the banner appearing once BannerAdLoadedEvent fires. For
		// example, after hideBanner the banner is still marked loaded, so the next call just
		// redisplays it.
		if (isBannerLoaded)
		{
			displayBanner();
			return true;
		}
		else
		{
			loadBanner(bannerSize, bannerPosition);
			return false;
		}
	}

	public void hideBanner()
	{
		// Only hides; isBannerLoaded stays true, so displayOrLoadBanner can show the same banner
		// again without a new load.
		hide = true;
		IronSource.Agent.hideBanner();

		Log("hideBanner");
	}

	public void destroyBanner()
	{
		// Destroying also clears isBannerLoaded, so the next displayOrLoadBanner call starts a new
		// load.
		hide = true;
		IronSource.Agent.destroyBanner();
		isBannerLoaded = false;

		Log("destroyBanner");
	}
	/************* Banner AdInfo Delegates *************/
	bool hide = false;

	/// <summary>
	/// Set by BannerAdLoadedEvent and cleared only by destroyBanner; load failures leave it
	/// unchanged.
	/// </summary>
	private bool isBannerLoaded = false;

	void BannerAdLoadedEvent()
	{
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_loaded";
		SingletonMono<AdsService>.Instance.LogEvent(eventBanner, paramData);

		// If hideBanner or destroyBanner ran while the load was pending, hide is still true, so
		// the freshly loaded banner is hidden at once instead of appearing.
		if (hide)
		{
			hideBanner();
		}

		isBannerLoaded = true;

		Log("BannerAdLoadedEvent");
	}
	/// <summary>
	/// A failed load only logs; isBannerLoaded keeps its previous value and no retry is made.
	/// </summary>
	void BannerAdLoadFailedEvent(IronSourceError err)
	{
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_load_failed";
		SingletonMono<AdsService>.Instance.LogEvent(eventBanner, paramData);

		Log("BannerAdLoadFailedEvent: " + err.getCode() + ": " + err.getDescription());
	}
	void BannerAdClickedEvent()
	{
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_click";
		SingletonMono<AdsService>.Instance.LogEvent(eventBanner, paramData);

		Log("BannerAdClickedEvent");
	}
	/// <summary>
	/// The presented-screen callback, not the load, is what increments the banner show counter.
	/// </summary>
	void BannerAdScreenPresentedEvent()
	{
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_screen_presented";
		SingletonMono<AdsService>.Instance.LogEvent(eventBanner, paramData);

		Log("BannerAdScreenPresentedEvent");

		logEvent(eventBannerShow);
	}
	/// <summary>
	/// Dismissal is only logged; the banner visibility flags are not changed.
	/// </summary>
	void BannerAdScreenDismissedEvent()
	{
		paramData.Clear();
		paramData["from"] = "IronSource";
		paramData["status"] = "ads_screen_dismissed";
		SingletonMono<AdsService>.Instance.LogEvent(eventBanner, paramData);

		Log("BannerAdScreenDismissedEvent");
	}
}
