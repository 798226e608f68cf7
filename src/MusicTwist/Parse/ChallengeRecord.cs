using MusicTwist.UI;

namespace MusicTwist.Parse
{
    /// <summary>
    /// The server's name for a challenge record; the same record as MyRecord.
    /// </summary>
    public class ChallengeRecord : MyRecord
    {
    }
}
