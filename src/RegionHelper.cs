/*
 * Looks up the device's country with a web geolocation request and caches its name and lowercase
 * code in PlayerPrefs; the getters read that cache back. Because PlayerPrefs persist, a code from
 * an earlier session stays until a later lookup overwrites it.
 */
using UnityEngine;
using System;
using TapBattle;
using Pathfinding.Serialization.JsonFx;
using MusicTwist;
using TapBattle.Networking;

public class RegionHelper
{
    const string PREFS_COUNTRY_NAME = "prefs_country_name";
    const string PREFS_COUNTRY_CODE = "prefs_country_code";

    class RegionInformation
    {
        public RegionAddress address;
    }

    class RegionAddress
    {
        public string country;
        public string country_code;
    }

    public static void detectCountry(MonoBehaviour monoBehaviour, Action callback=null)
    {
        string url = "http://api.wipmania.com/jsonp";

        NetworkRequest.sendGetRequest(monoBehaviour, url).OnError(callback).OnSuccess((responseData) =>
        {
            // The reply is JSONP, so dropping its first and last characters, for example "(" and
            // ")", leaves the JSON object.
            responseData = responseData.Substring(1, responseData.Length - 2);
            RegionInformation region = JsonReader.Deserialize<RegionInformation>(responseData);
            string countryCode = region.address.country_code.ToLower();
            string countryName = region.address.country;
            // An "xx" code is not stored, so any earlier cached country stays; callback runs
            // either way.
            if (!string.IsNullOrEmpty(countryCode) && !countryCode.Equals("xx"))
            {
                PlayerPrefs.SetString(PREFS_COUNTRY_NAME, countryName);
                PlayerPrefs.SetString(PREFS_COUNTRY_CODE, countryCode);
                PlayerPrefs.Save();
            }
            if (callback != null)
                callback();
        });
    }

    public static string getCountryCode()
    {
        string countryCode = PlayerPrefs.GetString(PREFS_COUNTRY_CODE, null);
        // Returns null for a stored "xx", matching the filter in detectCountry.
        if (!string.IsNullOrEmpty(countryCode) && !countryCode.Equals("xx"))
            return countryCode;
        return null;
    }

    public static string getCountryName()
    {
        return PlayerPrefs.GetString(PREFS_COUNTRY_NAME, null);
    }


}
