// Stand-in for Unity's Resources, TextAsset and Sprite (UnityEngine); not the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>Text from a data file in the Resources folder.</summary>
	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];

		public string text {
			get {
				using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8)) return reader.ReadToEnd();
			}
		}
	}

	/// <summary>An image; art is not here, so every sprite is a blank placeholder.</summary>
	public class Sprite : Object { }

	/// <summary>
	/// Prefabs registered by EngineLoop.registerPrefab, text files under &lt;output&gt;/Resources, and blank
	/// placeholders for art (sprites, sounds).
	/// </summary>
	public static class Resources
	{
		internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<string, GameObject> built = new Dictionary<string, GameObject>();
		static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();
		static readonly string[] textExtensions = { ".txt", ".json", ".bytes" };

		public static Object Load(string path) => load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => load(path, typeof(T)) as T;

		static Object load(string path, Type type)
		{
			if (prefabs.TryGetValue(path, out Func<GameObject> build) && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))) {
				if (!built.TryGetValue(path, out GameObject prefab) || prefab == null) {
					EngineLoop.assetDepth++;
					try {
						prefab = build();
					} finally {
						EngineLoop.assetDepth--;
					}
					built[path] = prefab;
				}
				return type == typeof(Object) || type == typeof(GameObject) ? prefab : prefab.getComponent(type);
			}
			if (loaded.TryGetValue((type, path), out Object known)) return known;
			Object found = null;
			if (type == typeof(Object) || type == typeof(TextAsset)) {
				foreach (string ext in textExtensions) {
					string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
					if (File.Exists(file)) {
						found = new TextAsset { name = Path.GetFileName(path), data = File.ReadAllBytes(file) };
						break;
					}
				}
			} else if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) {
				found = (Object)Activator.CreateInstance(type, true);
				found.name = Path.GetFileName(path);
			}
			if (found is not null) loaded[(type, path)] = found;
			return found;
		}

		internal static void clear()
		{
			built.Clear();
			loaded.Clear();
		}
	}
}
