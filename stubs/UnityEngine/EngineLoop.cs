// Stand-in for Unity's player loop (UnityEngine): the driver the example and tests run; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Runs frames: scene loads, Start, Update, coroutines, tweens, then the frame's Destroy calls.
	/// Awake/OnEnable are deferred while a scene is built or Instantiate copies.
	/// </summary>
	public static class EngineLoop
	{
		public static bool pacing = true;
		public static Action<string> log = Console.WriteLine;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Action> nextFrame = new List<Action>();
		internal static int deferDepth, assetDepth;
		static List<Behaviour> pending = new List<Behaviour>();
		static readonly HashSet<Behaviour> pendingSet = new HashSet<Behaviour>();

		public static void registerScene(string name, Action build) => Scenes.registered[name] = build;

		public static void registerPrefab(string resourcePath, Func<GameObject> build) => Resources.prefabs[resourcePath] = build;

		public static void loadScene(string name)
		{
			// An unknown name throws here, unlike Unity, which logs an error and loads nothing
			// when a scene is not in the build.
			if (!Scenes.registered.ContainsKey(name)) throw new ArgumentException("No scene registered as " + name);
			Scenes.load(name, SceneManagement.LoadSceneMode.Single);
			flushDestroyed();
		}

		public static void step()
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Every frame lasts exactly 1/targetFrameRate seconds, or 1/60 when none is set,
			// unlike Unity, where deltaTime is the measured length of the last frame; at 30 fps
			// that gives 0.0333 s per step.
			float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
			Time.frameCount++;
			Time.dt = dt;
			Time.now += dt;
			AudioSource.tickAll(dt);
			Scenes.processQueue();
			Action[] calls = nextFrame.ToArray();
			nextFrame.Clear();
			foreach (Action call in calls) call();
			foreach (Behaviour b in behaviours.ToArray()) {
				if (b.live && !b.started) {
					b.started = true;
					if (send(b, "Start") is IEnumerator routine && b is MonoBehaviour m) m.StartCoroutine(routine);
				}
			}
			foreach (Behaviour b in behaviours.ToArray()) {
				if (b.live && b.started) send(b, "Update");
			}
			Coroutines.tick();
			DG.Tweening.TweenEngine.tick(Time.deltaTime);
			while (destroyQueue.Count > 0) {
				Object[] queued = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in queued) destroyNow(o);
			}
			flushDestroyed();
			if (pacing) {
				TimeSpan rest = TimeSpan.FromSeconds(dt) - watch.Elapsed;
				if (rest > TimeSpan.Zero) Thread.Sleep(rest);
			}
		}

		public static void run(float seconds)
		{
			double end = Time.now + seconds;
			while (Time.now < end - 1e-6) step();
		}

		public static void reset()
		{
			foreach (GameObject g in objects.ToArray()) {
				if (g.transform.parentT is null) destroyNow(g);
			}
			objects.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			nextFrame.Clear();
			pending.Clear();
			pendingSet.Clear();
			deferDepth = assetDepth = 0;
			Coroutines.running.Clear();
			DG.Tweening.TweenEngine.clear();
			Scenes.clear();
			Resources.clear();
			Time.now = 0;
			Time.dt = 0;
			Time.frameCount = 0;
			Application.targetFrameRate = -1;
		}

		public static void quit()
		{
			PlayerPrefs.Save();
		}

		/// <summary>The live objects of the loaded scenes, in hierarchy order.</summary>
		public static List<GameObject> sceneObjects()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject g in objects) {
				if (!g.destroyed && g.transform.parentT is null && g.inLoadedScene) addTree(g, list);
			}
			return list;
		}

		static void addTree(GameObject g, List<GameObject> list)
		{
			list.Add(g);
			foreach (Transform child in g.transform.children) addTree(child.go, list);
		}

		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Calls a message method (private ones too) if the object's class has one; logs what it throws.</summary>
		internal static object send(Behaviour target, string message, params object[] args)
		{
			Type type = target.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method)) {
				for (Type t = type; method == null && t != typeof(Behaviour); t = t.BaseType) {
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (m.Name == message && m.GetParameters().Length == args.Length) method = m;
					}
				}
				messages[(type, message)] = method;
			}
			if (method == null) return null;
			try {
				return method.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException.ToString());
				return null;
			}
		}

		internal static void endDefer()
		{
			if (--deferDepth > 0) return;
			List<Behaviour> list = pending;
			pending = new List<Behaviour>();
			pendingSet.Clear();
			foreach (Behaviour b in list) refresh(b);
		}

		internal static void refreshTree(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) {
				if (c is Behaviour b) refresh(b);
			}
			foreach (Transform child in g.transform.children.ToArray()) refreshTree(child.go);
		}

		/// <summary>Brings a behaviour's Awake/OnEnable/OnDisable up to date with its object's state.</summary>
		internal static void refresh(Behaviour b)
		{
			if (b.destroyed || b.go is null || b.go.destroyed || !b.go.inScene) return;
			if (deferDepth > 0) {
				if (pendingSet.Add(b)) pending.Add(b);
				return;
			}
			if (!b.go.activeInHierarchy) {
				if (b.live) {
					b.live = false;
					send(b, "OnDisable");
				}
				if (b is MonoBehaviour m) Coroutines.stopAll(m);
				return;
			}
			if (!b.awoken) {
				b.awoken = true;
				send(b, "Awake");
				refresh(b);
				return;
			}
			if (b.isEnabled && !b.live) {
				b.live = true;
				send(b, "OnEnable");
			} else if (!b.isEnabled && b.live) {
				b.live = false;
				send(b, "OnDisable");
			}
		}

		/// <summary>Destroys at once: OnDisable, then OnDestroy, for an object's whole subtree.</summary>
		internal static void destroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject g) {
				disableTree(g);
				destroyTree(g);
				g.transform.attachTo(null);
			} else if (o is Component c && c is not Transform) {
				if (c is Behaviour b) disable(b);
				if (c is Behaviour a && a.awoken) send(a, "OnDestroy");
				c.destroyed = true;
				c.go?.components.Remove(c);
			} else if (o is not Component) {
				o.destroyed = true;
			}
		}

		static void disable(Behaviour b)
		{
			if (b.live) {
				b.live = false;
				send(b, "OnDisable");
			}
			if (b is MonoBehaviour m) Coroutines.stopAll(m);
		}

		static void disableTree(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) {
				if (c is Behaviour b) disable(b);
			}
			foreach (Transform child in g.transform.children.ToArray()) disableTree(child.go);
		}

		static void destroyTree(GameObject g)
		{
			foreach (Component c in g.components.ToArray()) {
				if (c is Behaviour b && b.awoken) send(b, "OnDestroy");
				c.destroyed = true;
			}
			g.destroyed = true;
			foreach (Transform child in g.transform.children.ToArray()) destroyTree(child.go);
		}

		internal static void flushDestroyed()
		{
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}
	}

	public static class Time
	{
		internal static double now;
		internal static float dt;

		public static float deltaTime => dt;
		public static float time => (float)now;
		/// <summary>
		/// This is the simulated clock, the same value as time, unlike Unity, where it counts real
		/// seconds since startup.
		/// </summary>
		public static float realtimeSinceStartup => (float)now;
		internal static int frameCount;
	}
}
