using System.Collections.Generic;
using MusicTwist.Parse;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// Loads the current challenge (the cached copy, else the shipped Challenge data file) and keeps its progress.
	/// </summary>
	public static class ChallengeHelper
	{
		const string KEY_CHALLENGE_DATA = "challenge_data";
		const string KEY_SONG_COMPLETION = "challenge_completion_";

		/// <summary>
		/// The cache is used while it holds the shipped challenge; a new challenge file replaces it.
		/// </summary>
		public static ChallengeData loadChallengeData()
		{
			ChallengeData shipped = JsonReader.Deserialize<ChallengeData>(((TextAsset)Resources.Load("Challenge")).text);
			string cached = PlayerPrefs.GetString(KEY_CHALLENGE_DATA, string.Empty);
			if (!string.IsNullOrEmpty(cached)) {
				ChallengeData data = JsonReader.Deserialize<ChallengeData>(cached);
				if (data != null && data.challengeId == shipped.challengeId) {
					return data;
				}
			}
			return shipped;
		}

		public static int getSongCompletion(string challengeId, string songId)
		{
			return PlayerPrefs.GetInt(KEY_SONG_COMPLETION + challengeId + "_" + songId, 0);
		}

		/// <summary>
		/// Keeps the best percent reached in each song of the challenge.
		/// </summary>
		public static void saveSongCompletion(string challengeId, string songId, int percent)
		{
			if (percent > getSongCompletion(challengeId, songId)) {
				PlayerPrefs.SetInt(KEY_SONG_COMPLETION + challengeId + "_" + songId, percent);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Copies myRecord into the user's row of the records (by player id), orders them by total score and caches.
		/// </summary>
		public static void resyncMyRecordToLeaderboard(ChallengeData data)
		{
			if (data.records == null) {
				data.records = new List<ChallengeRecord>();
			}
			string playerId = ParseClient.playerId();
			ChallengeRecord mine = data.records.Find(r => r.playerId == playerId);
			if (mine == null) {
				mine = new ChallengeRecord();
				mine.playerId = playerId;
				data.records.Add(mine);
			}
			mine.score1 = data.myRecord.score1;
			mine.score2 = data.myRecord.score2;
			mine.score3 = data.myRecord.score3;
			mine.completion = data.completion;
			data.records.Sort((a, b) => (b.score1 + b.score2 + b.score3).CompareTo(a.score1 + a.score2 + a.score3));
			cacheChallengeData(data);
		}

		public static void cacheChallengeData(ChallengeData data)
		{
			PlayerPrefs.SetString(KEY_CHALLENGE_DATA, JsonWriter.Serialize(data));
			PlayerPrefs.Save();
		}
	}
}
