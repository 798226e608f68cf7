/*
 * Shows a song's friend leaderboard in an additive scene. setSongData shows the cached records at
 * once, then replaces them with the server's answer and raises onFriendRankUpdated. Back unloads
 * the scene and then calls the listener set by setOnBackPressListener.
 */
using System;
using System.Collections.Generic;
using MusicTwist.Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The song's friend leaderboard (additive scene "Leaderboard"): cached records at once, then
	/// fresh ones from the server.
	/// </summary>
	public class LeaderboardScene : MonoBehaviour
	{
		public Text title;
		public List<Text> rows;

		public Action onFriendRankUpdated;

		private SongData songData;
		private Action onBackPressListener;

		public void setSongData(SongData songData)
		{
			this.songData = songData;
			title.text = songData.title;
			showRecords(ParseClient.getCachedRecords(songData.file));
			ParseClient.fetchFriendLeaderboard(songData.file, delegate (List<LeaderboardRecord> records) {
				// Unity's null check is true once this component is destroyed, so an answer that
				// arrives after the scene closed is dropped.
				if (this == null) return;
				showRecords(records);
				if (onFriendRankUpdated != null) onFriendRankUpdated();
			});
		}

		public void setOnBackPressListener(Action listener)
		{
			onBackPressListener = listener;
		}

		private void showRecords(List<LeaderboardRecord> records)
		{
			// Rows past the record count are hidden; for example, 3 records in 5 rows show only
			// rows 1 to 3.
			for (int i = 0; i < rows.Count; i++) {
				bool shown = i < records.Count;
				rows[i].gameObject.SetActive(shown);
				if (shown) {
					LeaderboardRecord record = records[i];
					string name = record.playerId == ParseClient.playerId() ? "You" : record.name;
					rows[i].text = (i + 1) + ". " + name + "  " + record.score;
				}
			}
		}

		public void onClickBack()
		{
			SoundManager.playSoundOnClick();
			SceneManager.UnloadSceneAsync("TwistTheBall-PlatformJumper/Scene/Leaderboard");
			if (onBackPressListener != null) onBackPressListener();
		}
	}
}
