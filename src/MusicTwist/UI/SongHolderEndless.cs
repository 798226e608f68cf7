/*
 * Shows a song's best score in the endless-mode list and starts an endless run from it, swapping
 * the songbook for the theme's gameplay scene.
 */
using System.Collections;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	public class SongHolderEndless : MonoBehaviour
	{
		public Text textBestScore;

		public SongData songData;

		internal void setSongData (SongData songData)
		{
			this.songData = songData;
			textBestScore.text = Score.loadBestScore (songData.@file).ToString();
		}

		public void updateUI ()
		{
			textBestScore.text = Score.loadBestScore(songData.file).ToString();
		}

		public void onClickButtonPlay ()
		{
			// Needs a Songbook in the scene; isAnimating is set so later taps are ignored.
			if(GameObject.FindObjectOfType<Songbook>().isAnimating == false){
				GameManager.songData = songData;
				SongPreviewer.instance.stop();
				SoundManager.playSoundOnClick ();
				StartCoroutine(loadGameplayScene());
				GameObject.FindObjectOfType<Songbook>().isAnimating = true;
                RubyAnalytics.logEventCount("endless_play_count");
            }
		}

		/// <summary>
		/// Unlike normal mode, the gameplay scene loads additively, 0.7 seconds after the Songbook
		/// starts its disappear-and-destroy.
		/// </summary>
		private IEnumerator loadGameplayScene(){
			GameManager.setGameMode(GameManager.MODE_ENDLESS);
			GameObject.FindObjectOfType<Songbook>().disappearNDestroy ();
			yield return new WaitForSeconds(0.7f);
			// xử lý tên theme
			string ingameScene = GameSystem.currentTheme == GameSystem.THEME.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
			SceneManager.LoadSceneAsync(ingameScene, LoadSceneMode.Additive);
		}
	}
}
