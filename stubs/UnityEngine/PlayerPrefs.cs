// Stand-in for Unity's PlayerPrefs (UnityEngine); not the engine.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>Keys and values kept in &lt;persistentDataPath&gt;/PlayerPrefs.json, read on first use, written by Save.</summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static readonly object gate = new object();
		static Store store;

		static string file => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		/// <summary>The store of the data folder, read once.</summary>
		static Store prefs {
			get {
				if (store == null) {
					string f = file;
					store = File.Exists(f) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(f)) ?? new Store() : new Store();
				}
				return store;
			}
		}

		static void remove(Store s, string key)
		{
			s.ints.Remove(key);
			s.floats.Remove(key);
			s.strings.Remove(key);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (gate) return prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (gate) return prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
		}

		public static string GetString(string key) => GetString(key, "");

		public static string GetString(string key, string defaultValue)
		{
			lock (gate) return prefs.strings.TryGetValue(key, out string v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			lock (gate) {
				remove(prefs, key);
				store.ints[key] = value;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (gate) {
				remove(prefs, key);
				store.strings[key] = value;
			}
		}

		public static void DeleteKey(string key)
		{
			lock (gate) remove(prefs, key);
		}

		public static void DeleteAll()
		{
			lock (gate) store = new Store();
		}

		/// <summary>
		/// Only this call writes the file, so values set after the last Save are gone when the
		/// process ends; Unity also writes unsaved preferences to disk when the application quits.
		/// </summary>
		public static void Save()
		{
			lock (gate) {
				string text = JsonConvert.SerializeObject(prefs, Formatting.Indented);
				File.WriteAllText(file, text);
			}
		}
	}
}
