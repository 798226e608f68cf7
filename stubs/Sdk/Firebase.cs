// Stand-in for the Firebase SDK (Analytics, Remote Config, Instance ID, Messaging): records and prints; fetched values come from the file MUSICTWIST_REMOTE_CONFIG names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		readonly string name;
		readonly object value;

		public Parameter(string parameterName, string parameterValue) { name = parameterName; value = parameterValue; }

		public Parameter(string parameterName, long parameterValue) { name = parameterName; value = parameterValue; }

		public Parameter(string parameterName, double parameterValue) { name = parameterName; value = parameterValue; }

		public override string ToString()
		{
			return name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	public static class FirebaseAnalytics
	{
		/// <summary>Every logged event as "name {k=v,...}", for tests to read (lock it while reading).</summary>
		public static readonly List<string> loggedEvents = new List<string>();
		public static readonly Dictionary<string, string> userProperties = new Dictionary<string, string>();

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			string text = name + " {" + string.Join(",", (object[])parameters) + "}";
			lock (loggedEvents) loggedEvents.Add(text);
			Debug.Log("Firebase: event " + text);
		}

		public static void SetUserProperty(string name, string property)
		{
			lock (userProperties) userProperties[name] = property;
			Debug.Log("Firebase: user property " + name + "=" + property);
		}

		/// <summary>
		/// In this stub the screen is only printed and is not added to loggedEvents, whereas
		/// Firebase Analytics records the screen for later events.
		/// </summary>
		public static void SetCurrentScreen(string screenName, string screenClass)
		{
			Debug.Log("Firebase: screen " + screenName + " (" + screenClass + ")");
		}
	}
}

namespace Firebase.RemoteConfig
{
	public struct ConfigValue
	{
		readonly string text;

		internal ConfigValue(string text)
		{
			this.text = text;
		}

		public string StringValue { get { return text ?? string.Empty; } }

		public long LongValue { get { return long.Parse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture); } }

		public bool BooleanValue
		{
			get
			{
				switch (StringValue.ToLowerInvariant())
				{
					case "1": case "true": case "t": case "yes": case "y": case "on": return true;
					case "0": case "false": case "f": case "no": case "n": case "off": case "": return false;
				}
				throw new FormatException("ConfigValue '" + StringValue + "' is not a boolean");
			}
		}
	}

	public static class FirebaseRemoteConfig
	{
		static readonly object gate = new object();
		static Dictionary<string, string> defaults = new Dictionary<string, string>();
		static Dictionary<string, string> active = new Dictionary<string, string>();
		static Dictionary<string, string> fetched;

		static string text(object value)
		{
			if (value is bool b) return b ? "true" : "false";
			return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
		}

		public static void SetDefaults(IDictionary<string, object> values)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> pair in values) d[pair.Key] = text(pair.Value);
			lock (gate) defaults = d;
		}

		/// <summary>Reads the JSON object in the file named by MUSICTWIST_REMOTE_CONFIG; with no setting nothing is fetched.</summary>
		public static Task FetchAsync()
		{
			return Task.Run(() =>
			{
				string path = Environment.GetEnvironmentVariable("MUSICTWIST_REMOTE_CONFIG");
				Dictionary<string, string> values = new Dictionary<string, string>();
				if (!string.IsNullOrEmpty(path))
				{
					foreach (JProperty p in JObject.Parse(File.ReadAllText(path)).Properties())
						values[p.Name] = p.Value is JValue v ? text(v.Value) : p.Value.ToString(Formatting.None);
				}
				lock (gate) fetched = values;
				Debug.Log("Firebase: remote config fetched " + values.Count + " values" + (string.IsNullOrEmpty(path) ? "" : " from " + path));
			});
		}

		public static bool ActivateFetched()
		{
			lock (gate)
			{
				if (fetched == null) return false;
				active = fetched;
				fetched = null;
				return true;
			}
		}

		public static ConfigValue GetValue(string key)
		{
			lock (gate)
			{
				if (active.TryGetValue(key, out string s) || defaults.TryGetValue(key, out s)) return new ConfigValue(s);
			}
			return new ConfigValue(string.Empty);
		}
	}
}

namespace Firebase.InstanceId
{
	public class FirebaseInstanceId
	{
		static readonly FirebaseInstanceId instance = new FirebaseInstanceId();
		/// <summary>
		/// In this stub the token is a random value made once per run, whereas Firebase returns a
		/// token issued by its servers.
		/// </summary>
		readonly string token = Guid.NewGuid().ToString("N");

		public static FirebaseInstanceId DefaultInstance { get { return instance; } }

		public Task<string> GetTokenAsync()
		{
			return Task.FromResult(token);
		}
	}
}

namespace Firebase.Messaging
{
	/// <summary>
	/// Empty in this stub; Firebase Messaging has TokenReceived and MessageReceived events, which
	/// code cannot subscribe to here.
	/// </summary>
	public static class FirebaseMessaging { }
}
