using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world and empty PlayerPrefs in a temporary data folder.
/// </summary>
public abstract class GameTest
{
	static GameTest()
	{
		string dir = Path.Combine(Path.GetTempPath(), "musictwist-tests-" + Environment.ProcessId);
		Environment.SetEnvironmentVariable("MUSICTWIST_DATA", dir);
	}

	/// <summary>Unless a test sets its own, the settings point the game server at a closed port of this
	/// machine, so that no test looks up the default server's host.</summary>
	const string OFFLINE = "{\"server_url\": \"http://127.0.0.1:1/parse\"}";

	static readonly List<string> log = new List<string>();

	static void writeRemoteConfig(string json)
	{
		string file = Path.Combine(Path.GetTempPath(), "musictwist-tests-config-" + Environment.ProcessId + ".json");
		File.WriteAllText(file, json);
		Environment.SetEnvironmentVariable("MUSICTWIST_REMOTE_CONFIG", file);
	}

	protected GameTest()
	{
		if (Environment.GetEnvironmentVariable("MUSICTWIST_REMOTE_CONFIG") == null) writeRemoteConfig(OFFLINE);
		EngineLoop.reset();
		EngineLoop.pacing = false;
		PlayerPrefs.DeleteAll();
		capture();
	}

	/// <summary>Points the game at the settings json (null: the offline ones) as a fetch at start would,
	/// and waits for it.</summary>
	protected static void useRemoteConfig(string json)
	{
		writeRemoteConfig(json ?? OFFLINE);
		ManualResetEventSlim fetched = new ManualResetEventSlim();
		RemoteConfig.getInstance().init(fetched.Set);
		Assert.True(fetched.Wait(5000));
	}

	/// <summary>Collects the game's log (Debug.Log*) from all threads, from now on.</summary>
	protected static void capture()
	{
		lock (log) log.Clear();
		EngineLoop.log = line => { lock (log) log.Add(line); };
	}

	protected static int count(string text)
	{
		lock (log) return log.Count(line => line.Contains(text));
	}

	/// <summary>Starts the program as the example does.</summary>
	protected static void start(bool autoplay = false)
	{
		Launcher.start(autoplay);
	}

	/// <summary>Steps frames until the condition holds; false after 10 s of real time (replies and
	/// song parsing run on other threads).</summary>
	internal static bool until(Func<bool> condition)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition()) {
			if (watch.Elapsed.TotalSeconds > 10) return false;
			EngineLoop.step();
			Thread.Sleep(1);
		}
		return true;
	}

	protected static T find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	protected static string dialogMessage()
	{
		Dialog dialog = find<Dialog>();
		return dialog == null ? null : dialog.textMessage.text;
	}

	/// <summary>Plays the first song, the first lap by autoplay if asked, until the ball falls and the summary comes.</summary>
	protected static void playRound(bool autoplay = false)
	{
		Launcher.tap("Emotional EDM/Play");
		EngineLoop.run(4);
		GameSystem.instance.isAutoplay = autoplay;
		Launcher.tap("screen");
		EngineLoop.run(12);
		GameSystem.instance.isAutoplay = false;
		until(() => find<SummaryScene>() != null);
		EngineLoop.run(0.5f);
	}

	static FieldInfo member(Type type, string name)
	{
		return type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
	}

	/// <summary>A GameManager field without a public path (static ones with a null target).</summary>
	internal static T get<T>(object target, string name)
	{
		return (T)member(target == null ? typeof(GameManager) : target.GetType(), name).GetValue(target);
	}

	internal static void set(object target, string name, object value)
	{
		member(target == null ? typeof(GameManager) : target.GetType(), name).SetValue(target, value);
	}

	internal static object call(object target, string name, params object[] args)
	{
		return target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, args.Select(a => a.GetType()).ToArray()).Invoke(target, args);
	}

	/// <summary>Opens the song from the songbook and starts the ball.</summary>
	internal static GameManager play(string song = "Emotional EDM")
	{
		Assert.True(Launcher.tap(song + "/Play"));
		Assert.True(until(() => find<GameManager>() != null));
		return startBall();
	}

	internal static GameManager startBall()
	{
		// The music file is read on another thread, in real time.
		AudioSource music = GameObject.Find("UnityAudio").GetComponent<AudioSource>();
		until(() => music.clip != null);
		EngineLoop.run(1);
		Assert.True(Launcher.tap("screen"));
		return find<GameManager>();
	}

	internal static int freePort()
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		return port;
	}

	/// <summary>An HTTP server on a free loopback port; each request is answered on its own thread.</summary>
	internal static HttpListener listen(Action<HttpListenerContext> answer, out string url)
	{
		url = "http://" + IPAddress.Loopback + ":" + freePort();
		HttpListener http = new HttpListener();
		http.Prefixes.Add(url + "/");
		http.Start();
		new Thread(() => {
			try {
				while (true) {
					HttpListenerContext c = http.GetContext();
					new Thread(() => { try { answer(c); c.Response.Close(); } catch (Exception) { } }) { IsBackground = true }.Start();
				}
			} catch (Exception) { }
		}) { IsBackground = true }.Start();
		return http;
	}

	internal static void relaunch()
	{
		EngineLoop.reset();
		start();
	}

	internal static SongHolder row(string songId)
	{
		return UnityEngine.Object.FindObjectsOfType<SongHolder>().First(h => h.songData.songId == songId);
	}
}
