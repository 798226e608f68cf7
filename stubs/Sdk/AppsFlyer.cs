// Stand-in for the AppsFlyer SDK (AppsFlyer, AFInAppEvents): prints what it is given; answers the conversion
// data request for an organic install.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AFInAppEvents
{
	public const string PURCHASE = "af_purchase";
}

public class AppsFlyer
{
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		Debug.Log("AppsFlyer: event " + eventName + " {" + string.Join(",", eventValues.Select(p => p.Key + "=" + p.Value)) + "}");
	}

	/// <summary>
	/// Next frame, sends didReceiveConversionData to the named object: no campaign brought this install, so it is
	/// organic; is_first_launch is "true" on the first start of the data folder only.
	/// </summary>
	public static void loadConversionData(string callbackObject)
	{
		bool firstLaunch = PlayerPrefs.GetInt("AppsFlyer.launched", 0) == 0;
		PlayerPrefs.SetInt("AppsFlyer.launched", 1);
		string data = "{\"af_status\": \"Organic\", \"is_first_launch\": \"" + (firstLaunch ? "true" : "false") + "\"}";
		EngineLoop.nextFrame.Add(() => {
			GameObject target = GameObject.Find(callbackObject);
			if (target != null) target.SendMessage("didReceiveConversionData", data);
		});
	}
}
