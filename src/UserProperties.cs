using UnityEngine;

/// <summary>
/// Counters about the player for analytics; the songs played are kept in PlayerPrefs.
/// </summary>
public static class UserProperties
{
	const string PREFS_PLAYED_SONGS = "played_songs";

	public static float totalMoneySpend;
	public static float ingameTime;
	public static int totalSongBuy;
	public static int totalSongStart;

	/// <summary>Records songId as played; returns the number of different songs played so far.</summary>
	public static int checkTotalSongPlayed(string songId)
	{
		string played = PlayerPrefs.GetString(PREFS_PLAYED_SONGS, "");
		string[] ids = played.Length == 0 ? new string[0] : played.Split('|');
		if (System.Array.IndexOf(ids, songId) >= 0) {
			return ids.Length;
		}
		PlayerPrefs.SetString(PREFS_PLAYED_SONGS, played.Length == 0 ? songId : played + "|" + songId);
		PlayerPrefs.Save();
		return ids.Length + 1;
	}
}
