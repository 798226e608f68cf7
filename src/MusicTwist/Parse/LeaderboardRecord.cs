namespace MusicTwist.Parse
{
    /// <summary>
    /// One player's best score for a song, as the server lists it.
    /// </summary>
    public class LeaderboardRecord
    {
        public string playerId;
        public string name;
        public int score;
    }
}
