/*
 * Shows a challenge's three songs with the player's best score and completion, and starts one in
 * challenge mode. Start loads the static challengeData only when nothing has set it yet. updateUI
 * then fills the three Text arrays by index, in song1, song2, song3 order. onClickPlay sets
 * GameManager's song and mode before loading the song, and switches scene only in the load
 * callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The ChallengeScene: the current challenge's three songs with the user's best score and completion,
	/// each played in challenge mode.
	/// </summary>
	public class ChallengeScene : MonoBehaviour
	{
		public static ChallengeData challengeData;

		public Text[] textTitles;
		public Text[] textScores;
		public Text[] textCompletions;

		void Start()
		{
			if (challengeData == null) {
				challengeData = ChallengeHelper.loadChallengeData();
			}
			updateUI();
		}

		SongData[] getSongs()
		{
			return new SongData[] { challengeData.song1, challengeData.song2, challengeData.song3 };
		}

		public void updateUI()
		{
			SongData[] songs = getSongs();
			// With no record yet, a new MyRecord supplies the scores so that every row still
			// fills.
			MyRecord record = challengeData.myRecord != null ? challengeData.myRecord : new MyRecord();
			int[] scores = { record.score1, record.score2, record.score3 };
			// Each Text array needs at least three entries, one per song.
			for (int i = 0; i < songs.Length; i++) {
				textTitles[i].text = songs[i].title;
				textScores[i].text = scores[i].ToString();
				textCompletions[i].text = ChallengeHelper.getSongCompletion(challengeData.challengeId, songs[i].songId) + "%";
			}
		}

		public void onClickPlay(int index)
		{
			SoundManager.playSoundOnClick();
			SongData song = getSongs()[index];
			GameManager.songData = song;
			GameManager.setGameMode(GameManager.MODE_CHALLENGE);
			SongHelper.loadSong(song, () => {
				SceneManager.LoadSceneAsync(GameSystem.currentTheme == GameSystem.THEME.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2");
			});
		}

		public void onClickBack()
		{
			SoundManager.playSoundOnClick();
			SceneManager.LoadSceneAsync(SummaryScene.SONGBOOK_SCENE);
		}
	}
}
