using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// Scene DialogSongRewarded: tells which song was unlocked; OK closes it.
	/// </summary>
	public class DialogSongRewarded : MonoBehaviour
	{
		public const string SCENE = "TwistTheBall-PlatformJumper/Scene/DialogSongRewarded";

		public Text textSongTitle;

		public void setData(SongData songData)
		{
			textSongTitle.text = songData.title;
		}

		public void onClickOK()
		{
			SoundManager.playSoundOnClick();
			SceneManager.UnloadSceneAsync(SCENE);
		}
	}
}
