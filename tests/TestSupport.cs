using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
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
	static void offlineRemoteConfig()
	{
		if (Environment.GetEnvironmentVariable("MUSICTWIST_REMOTE_CONFIG") != null) return;
		string file = Path.Combine(Path.GetTempPath(), "musictwist-tests-offline-" + Environment.ProcessId + ".json");
		File.WriteAllText(file, "{\"server_url\": \"http://127.0.0.1:1/parse\"}");
		Environment.SetEnvironmentVariable("MUSICTWIST_REMOTE_CONFIG", file);
	}

	protected GameTest()
	{
		offlineRemoteConfig();
		EngineLoop.reset();
		EngineLoop.pacing = false;
		PlayerPrefs.DeleteAll();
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
}
