// Stand-in for Unity's Application, SystemInfo and Debug (UnityEngine); not the engine.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	/// <summary>A desktop (Linux) player, not the editor; data in MUSICTWIST_DATA (default ~/.musictwist).</summary>
	public static class Application
	{
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static int targetFrameRate { get; set; } = -1;

		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("MUSICTWIST_DATA");
				if (string.IsNullOrEmpty(path)) {
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".musictwist");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		/// <summary>As a desktop player: no advertising id; the answer comes on the next frame.</summary>
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			EngineLoop.nextFrame.Add(() => delegateMethod("", false, "not supported"));
			return true;
		}
	}

	public static class SystemInfo
	{
		/// <summary>A random id made once and kept in the data folder.</summary>
		public static string deviceUniqueIdentifier {
			get {
				string file = Path.Combine(Application.persistentDataPath, "device_id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message) => EngineLoop.log(message?.ToString() ?? "Null");

		public static void LogWarning(object message) => EngineLoop.log("Warning: " + message);

		public static void LogError(object message) => EngineLoop.log("Error: " + message);
	}
}
