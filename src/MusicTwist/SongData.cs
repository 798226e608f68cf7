using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// One song of the song list (Resources "SongList"): its files, how it unlocks and its gameplay values.
	/// </summary>
	public class SongData
	{
		public const string END_LESS = "endless";

		/// <summary>Endless songs: resource name under Resources/SongEndless and the track index.</summary>
		public static IEnumerable<object[]> endlessSongData = new List<object[]> {
			new object[] { "endless_1", 0 },
			new object[] { "endless_2", 0 }
		};

		public string songId;
		public string title;
		public string file;
		public string mp3;
		public string type = "";
		public int starsToUnlock;
		public int price;
		public bool isNewSong;
		public bool isEncrypted;
		public bool fromDevice;
		public int revision;
		public string urlTrack;
		public string urlAudio;
		public float EMThreshold;
		public float offsetTime;

		static List<SongData> songList;

		/// <summary>A song bundled in StreamingAssets.</summary>
		public bool isLocalSong()
		{
			return revision == -99;
		}

		public static List<SongData> loadSongList()
		{
			if (songList == null) {
				TextAsset asset = (TextAsset)Resources.Load("SongList");
				songList = JsonReader.Deserialize<List<SongData>>(asset.text);
			}
			return songList;
		}

		/// <summary>The id of the song fromEnd places before the last one of the list (0 = the last).</summary>
		public static string getLastSongId(int fromEnd)
		{
			List<SongData> songs = loadSongList();
			return songs[songs.Count - 1 - fromEnd].songId;
		}
	}
}
