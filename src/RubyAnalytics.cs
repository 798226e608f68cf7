using Firebase.Analytics;
using MusicTwist;
using Soomla.Traceback;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Fans events out to Unity Analytics, Facebook, Firebase and AppsFlyer; events and user properties
/// are dropped until init has run.
/// </summary>
public class RubyAnalytics : MonoBehaviour
{
    public const string ACTION_HOME = "home";
    public const string ACTION_CONTINUE = "continue";
    public const string ACTION_RESTART = "restart";
    public const string ACTION_SHARE = "share";

    public static int sessionCount = 0;

    static bool isInitted = false;

    static void Log(object message)
    {
        Utils.Log("RubyAnalytics", message);
    }

    public static void init()
    {
        sessionCount = PlayerPrefs.GetInt("session_count", 0);
        // Counts app launches across installs of the data; the first launch gives 1.
        sessionCount++;
        PlayerPrefs.SetInt("session_count", sessionCount);

        // Soomla and Tapstream are set up only inside this callback, after the advertising id
        // request answers.
        Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) =>
        {
            Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
            if (!string.IsNullOrEmpty(advertisingId))
            {
                setUserProperty("UID", advertisingId);
            }

            string idfa = advertisingId;
            // With no advertising id, the device identifier is used instead so Soomla still gets
            // an id.
            if (string.IsNullOrEmpty(idfa))
                idfa = SystemInfo.deviceUniqueIdentifier;

            SoomlaTraceback.Initialize(Constant.SOOMLA_KEY, idfa, Constant.DEBUG_MODE);

            Tapstream.Config config = new Tapstream.Config();
            if (!string.IsNullOrEmpty(advertisingId))
            {
                Log("set idfa=" + advertisingId);
            }
            Tapstream.Create("YOUR_TAPSTREAM_ACCOUNT", "YOUR_TAPSTREAM_SECRET", config);
        });

        string category = "session_" + sessionCount;

        // Sessions 1 to 10 get their own category, later ones share "session_N"; session 1 is
        // reported as "firstopen".
        if (sessionCount > 10)
            category = "session_N";
        //The first open is reversed for the first time user opens the app and will incude a unique uid which is generated each time the app is being downloaded it will be uninstalled and again being downloaded, (just not to count twice the users)
        if (sessionCount == 1)
            category = "firstopen";

        // Set before the session events are logged, so the isInitted checks in logEvent and
        // logFirebaseEvent let them through.
        isInitted = true;
        logEventCount(category);
        logAppFlyerEvent(category);
        // AppsFlyer answers with a message to the start scene's object of this name: didReceiveConversionData.
        AppsFlyer.loadConversionData("RubyAnalytics");
    }

    /// <summary>
    /// Sets the user property.  Note: user property names (not values) will be truncated beyond 24 characters.
    /// Also, there is a limit of 25 unique user property names per application.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="property"></param>
    public static void setUserProperty(string name, string property)
    {
        if (!isInitted)
            return;
        Log("setUserProperty: " + name + "=" + property);
        FirebaseAnalytics.SetUserProperty(name, property);
    }

    public static void logCurrentScene(string sceneName, string sceneClass)
    {
        if (!isInitted)
            return;
        // The name of the current screen in your app.
        FirebaseAnalytics.SetCurrentScreen(sceneName, sceneClass);
    }

    /// <summary>
    /// https://firebase.google.com/docs/analytics/android/events#track_sales_events
    /// </summary>
    public static void logInAppEvent(string price, string quantity, string currency)
    {
        if (!isInitted)
            return;

        Dictionary<string, string> af_inAppParameters = new Dictionary<string, string>();
        af_inAppParameters.Add("af_currency", currency);
        af_inAppParameters.Add("af_revenue", price);
        af_inAppParameters.Add("af_quantity", quantity);
        AppsFlyer.trackRichEvent(AFInAppEvents.PURCHASE, af_inAppParameters);
    }

    public static void logEventAction(string category, string action)
    {
        logEventAction(category, "action", action);
    }

    public static void logEventCount(string category)
    {
        logEvent(category, null, null, null, null, null, 0);
        logFirebaseEvent(new FirebaseEventBuilder(category));
    }

    public static void logEventAction(string category, string keyAction, string valueAction)
    {
        logEvent(category, keyAction, valueAction, null, null, null, 0);
    }

    public static void logEventValue(string category, string keyNumber, long number)
    {
        logEvent(category, null, null, null, null, keyNumber, number);
    }

    public static void logEventActionLabel(string category, string keyAction, string valueAction, string keyLabel, string valueLabel)
    {
        logEvent(category, keyAction, valueAction, keyLabel, valueLabel, null, 0);
    }

    public static void logEventActionValue(string category, string keyAction, string valueAction, string keyNumber, long valueNumber)
    {
        logEvent(category, keyAction, valueAction, null, null, keyNumber, valueNumber);
    }

    public static void logEvent(string category, string keyAction, string valueAction, string keyLabel, string valueLabel, string keyNumber, long valueNumber)
    {
        if (!isInitted)
            return;

        // Events without a category are dropped; spaces become underscores, so "rate popup" is
        // logged as "rate_popup".
        if (category == null || category == string.Empty)
            return;
        category = category.Replace(' ', '_');
        Dictionary<string, object> dict = new Dictionary<string, object>();
        string info = "RubyAnalytics.logEvent:";
        info += "category=" + category;
        info += ";" + keyAction + "=" + valueAction;
        info += ";" + keyLabel + "=" + valueLabel;
        info += ";" + keyNumber + "=" + valueNumber;

        Log(info);

        // Only pairs with a non-empty key are sent, so an action with a null key adds nothing.
        if (keyAction != null && keyAction != string.Empty)
            dict.Add(keyAction, valueAction);
        if (keyLabel != null && keyLabel != string.Empty)
            dict.Add(keyLabel, valueLabel);
        if (keyNumber != null && keyNumber != string.Empty)
            dict.Add(keyNumber, valueNumber);

        Analytics.CustomEvent(category, dict);
        if (Facebook.Unity.FB.IsInitialized)
        {
            // Facebook gets valueNumber as the value to sum, which is 0 for events without a
            // number.
            Facebook.Unity.FB.LogAppEvent(category, valueNumber, dict);
        }
    }

    public static void logFirebaseEvent(FirebaseEventBuilder builder)
    {
        if (!isInitted)
            return;

        // Builders made with an empty name leave name and parameters null and are dropped here.
        if (string.IsNullOrEmpty(builder.name))
            return;

        // Every Firebase event carries the session count; the builder is changed, so reusing it
        // adds a second "session" parameter.
        builder.addLongValue("session", sessionCount);
        FirebaseAnalytics.LogEvent(builder.name, builder.parameters.ToArray());
    }

    public static void processConversionData(string conversionData)
    {
        Log("RubyAnalytics: processConversionData = " + conversionData);
        if (conversionData != null)
        {
            var dict = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, object>>(conversionData);
            if (dict != null)
            {

                string source = string.Empty;
                Log("checking is_first_launch");
                //We only extract the campaign and getting the source information only when the user have happened to be the attributed user counter, ie: the first time the user opens the app after downloading through the specific medium source
                if (dict.ContainsKey("is_first_launch"))
                {
                    // The flag is matched as text in any case, so "true", a JSON true and "1" count as a
                    // first launch.
                    if (dict["is_first_launch"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase) || dict["is_first_launch"].ToString().Equals("1"))
                    {
                        Log("checking af_status");


                        if (dict.ContainsKey("af_status"))
                            source = dict["af_status"].ToString();

                        //The af_status will send out info stating the user is either "Non-organic" or "organic"
                        if (source.Contains("Non"))
                        {
                            Log("checking media_source");
                            if (dict.ContainsKey("media_source"))
                                source = source + ":" + dict["media_source"];
                        }

                        setUserProperty("Source", source);
                        Log("checking campaign");
                        if (dict.ContainsKey("campaign"))
                            setUserProperty("Campaign", dict["campaign"].ToString());
                    }
                }
            }
        }
    }

    public void didReceiveConversionData(string conversionData)
    {
        Log("didReceiveConversionData" + conversionData);
        processConversionData(conversionData);
    }

    /// <summary>
    /// Called when Attribution failes to retrieve conversion data.
    /// </summary>
    /// <param name="error">Error free text description of a problem.</param>
    public void didReceiveConversionDataWithError(string error)
    {
        Log("got conversion data error = " + error);
    }

    /// <summary>
    /// Called after te user opens the app with validation result provided.
    /// </summary>
    /// <param name="validateResult">Validate result.</param>
    public void onAppOpenAttribution(string validateResult)
    {
        Log("got onAppOpenAttribution  = " + validateResult);
    }

    /// <summary>
    /// Called when `onAppOpenAttribution` failes to validate deeplink.
    /// </summary>
    /// <param name="error">Error description.</param>
    public void onAppOpenAttributionFailure(string error)
    {
        Log("got onAppOpenAttributionFailure error = " + error);
    }

    public static void logAppFlyerEvent(string eventName)
    {
        Log("track AppsFlyer event=" + eventName);

        Dictionary<string, string> inAppParameters = new Dictionary<string, string>();
        // A fixed placeholder parameter is sent since these events carry no value.
        inAppParameters.Add("value", "no_value");

        AppsFlyer.trackRichEvent(eventName, inAppParameters);
    }

}
