using System.Collections.Generic;
using MusicTwist.Parse;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// Best score and best stars per song file, kept in PlayerPrefs.
	/// </summary>
	public static class Score
	{
		const string PREFS_BEST_SCORE = "best_score_";
		const string PREFS_BEST_STARS = "best_stars_";

		public static int loadBestScore(string songFile)
		{
			return PlayerPrefs.GetInt(PREFS_BEST_SCORE + songFile, 0);
		}

		public static int loadBestStars(string songFile)
		{
			return PlayerPrefs.GetInt(PREFS_BEST_STARS + songFile, 0);
		}

		/// <summary>Keeps the higher of the stored and the given score, and likewise for stars.</summary>
		public static void saveScore(string songFile, int score, int stars)
		{
			if (score > loadBestScore(songFile)) {
				PlayerPrefs.SetInt(PREFS_BEST_SCORE + songFile, score);
			}
			if (stars > loadBestStars(songFile)) {
				PlayerPrefs.SetInt(PREFS_BEST_STARS + songFile, stars);
			}
			PlayerPrefs.Save();
		}

		/// <summary>0 without an own score; else 1 + the cached friends' records that score higher.</summary>
		public static int getRankInFriendLeaderboard(string songFile)
		{
			int best = loadBestScore(songFile);
			if (best == 0) {
				return 0;
			}
			int rank = 1;
			foreach (LeaderboardRecord record in ParseClient.getCachedRecords(songFile)) {
				if (record.score > best) {
					rank++;
				}
			}
			return rank;
		}
	}
}
