/*
 * Lazily created singleton that supplies gameplay, pricing, ad and revive settings. init registers
 * a table of default values with Firebase Remote Config, fetches, activates the fetched values,
 * logs them, calls onComplete and may swap the default ball. After that, the getters that use
 * FirebaseRemoteConfig.GetValue return remote or registered-default values. Many getters ignore
 * the remote service and return a field or a literal, so only keys read through GetValue can
 * change remotely. Most parsing getters fall back to their field default when parsing throws.
 */
using System;
using System.Collections.Generic;
using Firebase.Messaging;
using Firebase.RemoteConfig;
using UnityEngine;
using TapBattle;

namespace MusicTwist
{
    public class RemoteConfig
    {
        /// <summary>
        /// Created on the first getInstance call and shared by every later caller.
        /// </summary>
        static RemoteConfig instance;

        string KEY_SERVER_URL = "server_url";
        string KEY_ENABLE_EVENT_EASTER_EGG = "event_easter_egg_enabled";

        /// <summary>
        /// Registered as the server_url default, so getParseURL returns it until a fetched value
        /// replaces it.
        /// </summary>
        string SERVER_URL_DEFAUL = "https://musictwist.example/parse";

        string SERVER_URL_TEST = "http://localhost:8081/parse";

        string KEY_MAX_TIME_CONTINUE = "max_revive_times";
        string KEY_INTERSITIAL_CAPPING_TIME = "interstitial_capping_time";

        /// <summary>
        /// Registered under interstitial_capping_time and also returned by
        /// getConfigInterstitialCappingTime when the stored text does not parse as a float.
        /// </summary>
        float defaultIntersitialCappingTime = 120;
        long MAX_TIME_CONTINUE_DEFAULT = 3;
        /// <summary>
        /// This field and those down to defaultSecondCheckpointPercent are returned as is by their
        /// getters and are never looked up in Remote Config.
        /// </summary>
        float defaultPlatformHeadExpansion = 0.6f;
        float defaultPlatformTailExpansion = 0.4f;
        float defaultEarlyJumpSupportedTime = 0.05f;

        int defaultTypeHeadLengthOnContinue = 1;
        float defaultHeadLengthOnContinue = 0.1f;
        float defaultDecrementPerPlatformOnContinue = 0.05f;

        float defaultFirstCheckpointPercent = 0.33f;
        float defaultSecondCheckpointPercent = 0.66f;

        //NEW PRICING FOR COIN MODE
        string KEY_NEW_PRICING = "new_pricing";
        /// <summary>
        /// getConfigNewPricing and getConfigUnlockSongByDiamond return these two flags directly,
        /// with no remote lookup.
        /// </summary>
        bool defaultNewPricing = true;
        string KEY_SONG_UNLOCK_PRICE = "song_unlock_price";
        /// <summary>
        /// Registered as the song_unlock_price default and returned by getConfigSongUnlockPrice
        /// when parsing fails.
        /// </summary>
        int defaultSongUnlockPrice = 100;

        string KEY_ENABLE_UNLOCK_SONG_BY_DIAMOND = "unlock_song_by_diamond";
        bool defaultEnableUnlockSongByDiamond = true;

        //NEW SONG ORDER LIKE SEVENTH TOUCH
        string KEY_ENABLE_NEW_SONG_ORDER = "new_song_order_make_them_move";
        bool defaultEnableNewSongOrder;

        //ENDLESS MODE
        string KEY_ENABLE_ENDLESS_MODE = "enable_endless_mode";
        /// <summary>
        /// Returned directly by getConfigEnableEndlessMode.
        /// </summary>
        bool defaultEnableEndlessMode = true;

        //CONFIG SKIP REVIVE TIME
        string KEY_SKIP_REVIVE_TIME = "skip_revive_time";
        /// <summary>
        /// Registered as the skip_revive_time default and used as the fallback when parsing fails.
        /// </summary>
        float defaultSkipReviveTime = 3;

        //ENABLE BANNER AD
        string KEY_ENABLE_BANNER = "enable_banner";
        bool defaultEnableBanner = false;

        //DEFAULT BALL ID
        string KEY_DEFAULT_BALL_ID = "default_ball_id";
        /// <summary>
        /// Also the value init compares against: a ball swap happens only when the active
        /// default_ball_id differs from this 0.
        /// </summary>
        int defaultBallId = 0;

        //STAR ORDER
        string KEY_STAR_ORDER = "star_order";
        int defaultStarOrder = 1;

        /// <summary>
        /// Public constant that getGameplayThemeId returns.
        /// </summary>
        public const int DEFAULT_THEME_ID = 1;

        //revive countdown time
        string KEY_REVIVE_COUNTDOWN = "revive_countdown";
        int defaultReviveCountdown = 10;// seconds

        //config challenge options
        string KEY_ENABLE_CHALLENGE = "challenge_enabled";
        /// <summary>
        /// Registered as the challenge_enabled default. getConfigChallengeEnabled falls back to a
        /// literal false rather than this field, and returns true in the editor.
        /// </summary>
        bool defaultEnableChallenge = false;

        string KEY_NUMBER_FREE_PLAY_CHALLENGE_SONG = "number_free_play_challenge_song";
        int defaultNumberFreePlayChallengeSong = 1;

        //remote configs
        string KEY_REVIVE_TYPE = "revive_type";
        /// <summary>
        /// getConfigContinueType returns the stored string unparsed, so this is what callers see
        /// unless a fetched value replaces it.
        /// </summary>
        string defaultReviveType = "sequence";

        string KEY_CHALLENGE_REVIVE_PRICE = "challenge_replay_price";
        /// <summary>
        /// Registered and returned when the stored replay price does not parse as an int.
        /// </summary>
        int defaultChallengeReplayPrice = -1;

        string KEY_SONG_URL_INDEX = "song_url_index";
        int defaultSongUrlIndex = 0;

        /// <summary>
        /// Rebuilt on each init call. Dictionary.Add throws on a repeated key, so each key constant
        /// added here must be distinct.
        /// </summary>
        Dictionary<string, object> defaults;

        /// <summary>
        /// Private, so instances come only from getInstance.
        /// </summary>
        private RemoteConfig()
        {

        }

        public static RemoteConfig getInstance()
        {
            if (instance == null)
            {
                instance = new RemoteConfig();
            }

            return instance;
        }

        static void Log(object message)
        {
            Utils.Log("RemoteConfig", message);
        }


        /// <summary>
        /// Called after ActivateFetched, so it prints the active values, including the ones that
        /// are hard-coded.
        /// </summary>
        void logDebug()
        {
            Log("SERVER_URL=" + getParseURL());
            Log("MAX_TIME_CONTINUE=" + getMaxTimeContinue());
            Log("ENABLE_EVENT_EASTER_EGG=" + checkEasterEggEventEnabled());
            Log("PLATFORM_HEAD_EXPANSION=" + getPlatformHeadExpansion());
            Log("PLATFORM_TAIL_EXPANSION=" + getPlatformTailExpansion());
            Log("GAMEPLAY_THEME_ID=" + getGameplayThemeId());
            Log("EARLY_JUMP_SUPPORTED_TIME=" + getEarlyJumpSupportedTime());
            Log("ENABLE_SUPERPOWERED_AUDIO=" + checkSuperpoweredAudioEnabled());

            Log("HEAD_LENGTH_ON_CONTINUE_TYPE=" + getTypeHeadLengthOnContinue());
            Log("HEAD_LENGTH_ON_CONTINUE_VALUE=" + getHeadLengthOnContinue());
            Log("DECREMENT_PER_PLATFORM_ON_CONTINUE=" + getDecrementPerPlatformOnContinue());
            Log("FIRST_CHECKPOINT_PERCENT=" + getFirstCheckpointPercent());
            Log("SECOND_CHECKPOINT_PERCENT=" + getSecondCheckpointPercent());
            Log("CONTINUE_AT_CHECKPOINT=" + getConfigContinueAtCheckpoint());
            Log("KEY_SKIP_REVIVE_TIME=" + getConfigSkipReviveTime());
            Log("KEY_ENABLE_BANNER=" + getConfigEnableBanner());
            Log("KEY_DEFAULT_BALL_ID=" + getDefaultBallId());
            Log("KEY_INTERSITIAL_CAPPING_TIME=" + getConfigInterstitialCappingTime());
        }

        /// <summary>
        /// Call before relying on remote values. A second call builds a new defaults table and
        /// fetches again.
        /// </summary>
        public void init(Action onComplete)
        {
            defaults = new Dictionary<string, object>();
            defaults.Add(KEY_SERVER_URL, SERVER_URL_DEFAUL);
            defaults.Add(KEY_MAX_TIME_CONTINUE, MAX_TIME_CONTINUE_DEFAULT);
            defaults.Add(KEY_INTERSITIAL_CAPPING_TIME, defaultIntersitialCappingTime);
            defaults.Add(KEY_SONG_UNLOCK_PRICE, defaultSongUnlockPrice);
            defaults.Add(KEY_SKIP_REVIVE_TIME, defaultSkipReviveTime);
            defaults.Add(KEY_ENABLE_BANNER, defaultEnableBanner);
            defaults.Add(KEY_DEFAULT_BALL_ID, defaultBallId);
            defaults.Add(KEY_ENABLE_CHALLENGE, defaultEnableChallenge);
            defaults.Add(KEY_NUMBER_FREE_PLAY_CHALLENGE_SONG, defaultNumberFreePlayChallengeSong);
            defaults.Add(KEY_STAR_ORDER, defaultStarOrder);
            defaults.Add(KEY_REVIVE_COUNTDOWN, defaultReviveCountdown);
            defaults.Add(KEY_REVIVE_TYPE, defaultReviveType);
            defaults.Add(KEY_CHALLENGE_REVIVE_PRICE, defaultChallengeReplayPrice);
            defaults.Add(KEY_SONG_URL_INDEX, defaultSongUrlIndex);
            FirebaseRemoteConfig.SetDefaults(defaults);
            // The continuation's task status is never checked, so activation, logging and
            // onComplete run whether the fetch succeeded, faulted or was canceled. Without a
            // scheduler argument the continuation may run on a worker thread, and the ball swap
            // runs there as well.
            FirebaseRemoteConfig.FetchAsync().ContinueWith(t =>
            {
                FirebaseRemoteConfig.ActivateFetched();
                logDebug();
                // onComplete runs before the ball swap, so code reacting to it can still see the
                // old default ball.
                onComplete();
                //swap the default ball if needed
                int ballId = getDefaultBallId();
                // For example, a remote id of 0 makes no swap, while 3 calls swapDefaultBall(3).
                if (ballId != defaultBallId)
                {
                    BallHelper.swapDefaultBall(ballId);
                }
            });

            //instace Id token
            Firebase.InstanceId.FirebaseInstanceId.DefaultInstance.GetTokenAsync().ContinueWith(task => {
                // IsCompleted is also true for a faulted or canceled task, so the other two checks
                // are what limit logging to a real token.
                if (!task.IsCanceled && !task.IsFaulted && task.IsCompleted)
                {
                    Log(System.String.Format("Instance ID Token {0}", task.Result));
                }
            });
            
        }

        public string getParseURL()
        {
            // Has no try block, unlike the parsing getters below.
            return FirebaseRemoteConfig.GetValue(KEY_SERVER_URL).StringValue;
        }

        public int getMaxTimeContinue()
        {
            // The unchecked cast keeps the low 32 bits, so 4294967299 becomes 3.
            return (int)FirebaseRemoteConfig.GetValue(KEY_MAX_TIME_CONTINUE).LongValue;
        }

        public bool checkEasterEggEventEnabled()
        {
            return false;
        }

        internal float getEarlyJumpSupportedTime()
        {
            return defaultEarlyJumpSupportedTime;
        }

        public float getPlatformHeadExpansion()
        {
            return defaultPlatformHeadExpansion;
        }

        public float getPlatformTailExpansion()
        {
            return defaultPlatformTailExpansion;
        }

        public int getGameplayThemeId()
        {
            return DEFAULT_THEME_ID;
        }

        internal bool checkSuperpoweredAudioEnabled()
        {
            return false;
        }

        internal int getTypeHeadLengthOnContinue()
        {
            return defaultTypeHeadLengthOnContinue;
        }

        internal float getHeadLengthOnContinue()
        {
            return defaultHeadLengthOnContinue;
        }

        internal float getDecrementPerPlatformOnContinue()
        {
            return defaultDecrementPerPlatformOnContinue;
        }

        internal float getFirstCheckpointPercent()
        {
            return defaultFirstCheckpointPercent;
        }

        internal float getSecondCheckpointPercent()
        {
            return defaultSecondCheckpointPercent;
        }

        internal bool getConfigContinueAtCheckpoint()
        {
            return true;
        }

        /// <summary>
        /// Returns 0 for every songId; the argument is not read.
        /// </summary>
        internal float getMaxDurationOfSong(string songId)
        {
            return 0;
        }

        /// <summary>
        /// These three literals are the thresholds RateUsManager.needShowRateDialog compares with.
        /// getNumberReachedMinStarsForRating (2) is checked against its min-stars counter and
        /// getNumberReachedOneStarOfDiffSong (3) against its distinct-song counter.
        /// </summary>
        public int getMinStarsForRateCounting()
        {
            return 2;
        }

        public int getNumberReachedMinStarsForRating()
        {
            return 2;
        }

        public int getNumberReachedOneStarOfDiffSong()
        {
            return 3;
        }

        //Pricing stuff
        public bool getConfigNewPricing()
        {
            return defaultNewPricing;
        }

        public bool getConfigUnlockSongByDiamond()
        {
            return defaultEnableUnlockSongByDiamond;
        }

        internal int getConfigSongUnlockPrice()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_SONG_UNLOCK_PRICE);
                // Int32.Parse accepts only whole numbers: "150" gives 150, while "12.5" or "abc"
                // throws, and the catch returns 100.
                int price = Int32.Parse(val.StringValue);
                return price;
            }
            catch (System.Exception e)
            {
                return defaultSongUnlockPrice;
            }
        }

        public bool getConfigNewOrderSongMakeThemMove()
        {
            return false;
        }

        internal bool getConfigEnableEndlessMode()
        {
            return defaultEnableEndlessMode;
        }

        internal float getCacheTimeInHoursForLeaderboard()
        {
            //We don't use firebase to get the config
            return 24f;
        }

        internal float getConfigSkipReviveTime()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_SKIP_REVIVE_TIME);
                // Parsed with the current culture's number format. Any exception is logged, and 3
                // is returned.
                return float.Parse(val.StringValue);
            }
            catch (System.Exception e)
            {
                Log("getConfigSkipReviveTime exception: " + e);
                return defaultSkipReviveTime;
            }
        }

        internal bool getConfigEnableBanner()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_ENABLE_BANNER);
                // A BooleanValue that throws gives the registered false.
                return val.BooleanValue;
            }
            catch (System.Exception e)
            {
                return defaultEnableBanner;
            }
        }

        public int getDefaultBallId()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_DEFAULT_BALL_ID);
                // Called from init's continuation. A parse failure is logged and yields 0, which
                // equals defaultBallId, so no swap follows.
                return int.Parse(val.StringValue);
            }
            catch (System.Exception e)
            {
                Log("getDefaultBallId exception: " + e);
                return defaultBallId;
            }
        }

        public bool getConfigChallengeEnabled()
        {
            // In the Unity editor the remote value is never read.
            if (UnityEngine.Application.isEditor)
                return true;

            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_ENABLE_CHALLENGE);
                return val.BooleanValue;
            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        public int getConfigNumberFreePlayChallengeSong()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_NUMBER_FREE_PLAY_CHALLENGE_SONG);
                // A non-integer value falls back to 1.
                return int.Parse(val.StringValue);
            }
            catch (System.Exception e)
            {
                return defaultNumberFreePlayChallengeSong;
            }
        }

        public int getConfigStarOrder()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_STAR_ORDER);
                return int.Parse(val.StringValue);
            }
            catch
            {
                return defaultStarOrder;
            }
        }

        public int getConfigReviveCountdown()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_REVIVE_COUNTDOWN);
                return int.Parse(val.StringValue);
            }
            catch
            {
                return defaultReviveCountdown;
            }
        }

        internal float getConfigInterstitialCappingTime()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_INTERSITIAL_CAPPING_TIME);
                // On failure the exception is logged and 120 is returned.
                return float.Parse(val.StringValue);
            }
            catch (System.Exception e)
            {
                Log("getConfigInterstitialCappingTime exception: " + e);
                return defaultIntersitialCappingTime;
            }
        }

        public string getConfigContinueType()
        {
            // Unlike most getters, no parse and no fallback; the string comes straight from
            // GetValue.
            ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_REVIVE_TYPE);
            return val.StringValue;
        }

        public int getConfigChallengeReplayPrice()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_CHALLENGE_REVIVE_PRICE);
                // A non-integer value falls back to -1.
                return int.Parse(val.StringValue);
            }
            catch
            {
                return defaultChallengeReplayPrice;
            }
        }

        public int getConfigSongUrlIndex()
        {
            try
            {
                ConfigValue val = FirebaseRemoteConfig.GetValue(KEY_SONG_URL_INDEX);
                // A non-integer value falls back to 0.
                return int.Parse(val.StringValue);
            }
            catch
            {
                return defaultSongUrlIndex;
            }
        }
    }
}
