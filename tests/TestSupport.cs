using System;
using System.IO;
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

	protected static T find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}
}
