/*
 * Stateless helpers for the game, except for the first-play flag, which is kept in PlayerPrefs
 * under one key that isPlayInTheFirstTime reads and setPlayedInTheFirstTime writes.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// Small helpers shared by the game: logging, files, enums, first-play flag.
	/// </summary>
	public static class Utils
	{
		const string KEY_PLAYED_FIRST_TIME = "played_first_time";

		public static void Log(string tag, object message)
		{
			Debug.Log(tag + ": " + message);
		}

		public static T randomEnumValue<T>()
		{
			Array values = Enum.GetValues(typeof(T));
			// The int overload of Random.Range excludes its maximum, so every index from 0 to
			// Length-1 can come out.
			return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
		}

		/// <summary>
		/// Android API level; 0 on other platforms.
		/// </summary>
		public static int getSDKInt()
		{
			if (Application.platform != RuntimePlatform.Android) {
				return 0;
			}
			AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION");
			return version.GetStatic<int>("SDK_INT");
		}

		public static void ensureFolderExists(string dir)
		{
			if (!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
		}

		public static IEnumerator loadFromPath(string path, Action<WWW> onLoaded)
		{
			WWW www = new WWW(path);
			// Polls once a frame, so it must run as a coroutine; onLoaded gets the WWW whether or
			// not the load failed.
			while (!www.isDone) {
				yield return null;
			}
			onLoaded(www);
		}

		public static bool isPlayInTheFirstTime()
		{
			// A missing key reads as 0, so this reports true until setPlayedInTheFirstTime stores
			// 1.
			return PlayerPrefs.GetInt(KEY_PLAYED_FIRST_TIME, 0) == 0;
		}

		public static void setPlayedInTheFirstTime()
		{
			PlayerPrefs.SetInt(KEY_PLAYED_FIRST_TIME, 1);
			PlayerPrefs.Save();
		}

		public static Color setAlpha(Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}
	}
}
