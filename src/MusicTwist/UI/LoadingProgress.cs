using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The download dialog (scene LoadingSong): song title and progress in percent.
	/// </summary>
	public class LoadingProgress : MonoBehaviour
	{
		public const string SCENE = "TwistTheBall-PlatformJumper/Scene/LoadingSong";

		public Text textTitle;
		public Text textProgress;
		bool closed;

		public void setSongTitle(string title)
		{
			textTitle.text = title;
		}

		public void setProgress(float progress)
		{
			textProgress.text = Mathf.RoundToInt(progress * 100) + "%";
		}

		/// <summary>Unloads the dialog's scene and lets the songbook take taps again, then calls onClosed.</summary>
		public void closeDialog(Action onClosed)
		{
			if (!closed) {
				closed = true;
				SceneManager.UnloadSceneAsync(SCENE);
				Songbook songbook = FindObjectOfType<Songbook>();
				if (songbook != null) {
					songbook.isAnimating = false;
				}
			}
			if (onClosed != null) {
				onClosed();
			}
		}
	}
}
