using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// Coroutines that fetch a URL with WWW and save the bytes to a file (folders made).
	/// </summary>
	public static class DownloadHelper
	{
		public static IEnumerator download(string url, string savePath, Action<bool> onComplete)
		{
			return download(url, savePath, null, onComplete);
		}

		/// <summary>onStarted gets the WWW so the caller can follow its progress.</summary>
		public static IEnumerator download(string url, string savePath, Action<WWW> onStarted, Action<bool> onComplete)
		{
			WWW www = new WWW(url);
			if (onStarted != null) {
				onStarted(www);
			}
			while (!www.isDone) {
				yield return null;
			}
			bool success = string.IsNullOrEmpty(www.error) && www.bytes != null && www.bytes.Length > 0;
			if (success) {
				Utils.ensureFolderExists(Path.GetDirectoryName(savePath));
				File.WriteAllBytes(savePath, www.bytes);
			} else {
				Utils.Log("DownloadHelper", "download failed: " + url + " " + www.error);
			}
			if (onComplete != null) {
				onComplete(success);
			}
		}
	}
}
