// Stand-in for the Facebook SDK (Facebook.Unity.FB): initialised by Init; prints what it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init()
		{
			IsInitialized = true;
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			string values = parameters == null ? "" : string.Join(",", parameters.Select(p => p.Key + "=" + p.Value));
			Debug.Log("Facebook: event " + logEvent + " sum=" + valueToSum + " {" + values + "}");
		}
	}
}
