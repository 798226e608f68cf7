// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement); not the engine.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	/// <summary>Loads the scenes EngineLoop.registerScene names, at the start of the next frame.</summary>
	public static class SceneManager
	{
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!Scenes.registered.ContainsKey(sceneName)) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			return Scenes.enqueue(sceneName, mode, false);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			if (Scenes.find(sceneName) is null) {
				Debug.LogError("Scene to unload is invalid: " + sceneName);
				return null;
			}
			// Unity refuses to unload the last loaded scene and returns null; this stub queues it
			// anyway, and unload can then leave no scene loaded and no active scene.
			return Scenes.enqueue(sceneName, LoadSceneMode.Additive, true);
		}
	}
}

namespace UnityEngine
{
	internal sealed class LoadedScene
	{
		internal readonly string name;
		internal bool loaded = true;

		internal LoadedScene(string name)
		{
			this.name = name;
		}
	}

	internal static class Scenes
	{
		internal static readonly Dictionary<string, Action> registered = new Dictionary<string, Action>();
		internal static readonly List<LoadedScene> loaded = new List<LoadedScene>();
		internal static readonly LoadedScene ddol = new LoadedScene("DontDestroyOnLoad");
		static LoadedScene active, building;
		static readonly List<(AsyncOperation op, string name, LoadSceneMode mode, bool unload)> queue = new List<(AsyncOperation, string, LoadSceneMode, bool)>();

		/// <summary>Where a new object goes: nowhere while a prefab is built, else the scene being built or the active one.</summary>
		internal static LoadedScene current()
		{
			if (EngineLoop.assetDepth > 0) return null;
			if (building is not null) return building;
			if (active is null) {
				active = new LoadedScene("");
				loaded.Add(active);
			}
			return active;
		}

		internal static LoadedScene find(string name) => loaded.Find(s => s.name == name);

		internal static AsyncOperation enqueue(string name, LoadSceneMode mode, bool unload)
		{
			AsyncOperation op = new AsyncOperation();
			queue.Add((op, name, mode, unload));
			return op;
		}

		internal static void processQueue()
		{
			var jobs = queue.ToArray();
			queue.Clear();
			foreach (var job in jobs) {
				if (job.unload) {
					LoadedScene s = find(job.name);
					if (s is not null) unload(s);
				} else {
					load(job.name, job.mode);
				}
				// Every queued job finishes within one processQueue call; in Unity an async load
				// may take several frames.
				job.op.isDone = true;
			}
		}

		/// <summary>Single: every object not kept by DontDestroyOnLoad goes first. Awake/OnEnable run after the build.</summary>
		internal static void load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) {
				foreach (LoadedScene s in loaded.ToArray()) unload(s);
			}
			LoadedScene scene = new LoadedScene(name);
			loaded.Add(scene);
			if (mode == LoadSceneMode.Single || active is null) active = scene;
			LoadedScene outer = building;
			building = scene;
			EngineLoop.deferDepth++;
			try {
				registered[name]();
			} finally {
				building = outer;
				EngineLoop.endDefer();
			}
		}

		static void unload(LoadedScene s)
		{
			foreach (GameObject g in EngineLoop.objects.ToArray()) {
				if (!g.destroyed && g.transform.parentT is null && ReferenceEquals(g.ownScene, s)) EngineLoop.destroyNow(g);
			}
			s.loaded = false;
			loaded.Remove(s);
			if (ReferenceEquals(active, s)) active = loaded.Count > 0 ? loaded[loaded.Count - 1] : null;
		}

		internal static void clear()
		{
			loaded.Clear();
			queue.Clear();
			active = building = null;
		}
	}
}
