using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
}
