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

	protected GameTest()
	{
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
