/*
 * Plain data holder pairing one ChallengeRecord with a list of them, without logic.
 */
using System.Collections.Generic;

namespace MusicTwist.Parse
{
    public class UpdateChallengeRecordResponse
    {
        public ChallengeRecord myRecord;
        public List<ChallengeRecord> records;
    }
}
