namespace MusicTwist.UI
{
	/// <summary>
	/// A player's record in a challenge: best score per song slot and completion (1 / 12 / 123).
	/// </summary>
	public class MyRecord
	{
		public string playerId;
		public int score1;
		public int score2;
		public int score3;
		public int completion;
	}
}
