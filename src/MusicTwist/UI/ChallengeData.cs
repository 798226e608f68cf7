using System.Collections.Generic;

namespace MusicTwist.UI
{
	/// <summary>
	/// A challenge: three songs, the user's record and completion (1 / 12 / 123), and the leaderboard records.
	/// </summary>
	public class ChallengeData
	{
		public string challengeId;
		public SongData song1;
		public SongData song2;
		public SongData song3;
		public MyRecord myRecord;
		public int completion;
		public List<MusicTwist.Parse.ChallengeRecord> records;
	}
}
