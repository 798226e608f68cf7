// Stand-in for the AppsFlyer SDK (AppsFlyer, AFInAppEvents): prints what it is given.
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
}
