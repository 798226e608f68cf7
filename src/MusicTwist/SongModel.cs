using System.Collections.Generic;
using System.IO;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// A song's tracks as read from its JSON track file: track 0 is the main track of notes.
	/// </summary>
	public class SongModel
	{
		public class Song
		{
			public float duration;
			public List<Track> tracks;

			/// <summary>
			/// Reads the song's track file (StreamingAssets for a bundled song, else the downloaded
			/// file). It is read as plain JSON; no decoder.
			/// </summary>
			public static Song fromEncryptedFile(MonoBehaviour host, SongData songData)
			{
				string folder = songData.isLocalSong() ? Application.streamingAssetsPath : Application.persistentDataPath;
				return JsonReader.Deserialize<Song>(File.ReadAllText(Path.Combine(folder, songData.file)));
			}
		}

		public class Track
		{
			public List<Note> notes;
			public List<int> checkPoints = new List<int>();
		}

		public class Note
		{
			public float time;
		}
	}
}
