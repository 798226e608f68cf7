/*
 * Sends JSON requests to the game server and passes replies to the success and error handlers that
 * the caller sets on a Response. request builds the address from RemoteConfig, serializes the body
 * and starts a coroutine on GameSystem.instance. That coroutine polls the HttpClient tasks once
 * per frame, so the handlers run on Unity's main thread. The public calls report unlocked songs,
 * fetch friend leaderboards and cache them in PlayerPrefs with a timestamp, and update the open
 * challenge's records. A reply with bad JSON is logged and treated as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MusicTwist.Parse;
using MusicTwist.UI;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace MusicTwist
{
    /// <summary>
    /// Talks JSON over HTTP to the game server at RemoteConfig.getParseURL(); replies reach the
    /// game on the main thread through a coroutine on GameSystem.instance.
    /// </summary>
    public static class ParseClient
    {
        /// <summary>
        /// Key prefixes for PlayerPrefs; the song file is appended, so each song has its own cached
        /// text and fetch time.
        /// </summary>
        const string PREFS_LEADERBOARD = "leaderboard_";
        const string PREFS_LEADERBOARD_TIME = "leaderboard_time_";

        /// <summary>
        /// One client is shared by all requests; a request still pending after 10 seconds ends as a
        /// canceled task.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        private static void Log(object message)
        {
            Utils.Log("ParseClient", message);
        }

        public static string playerId()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>
        /// Posts the body as JSON to the server path; the handlers set on the returned Response are
        /// called on a later frame.
        /// </summary>
        public static Response request(string path, object body)
        {
            Response response = new Response();
            string url = RemoteConfig.getInstance().getParseURL() + path;
            // GameSystem.instance must exist to run the coroutine. The coroutine yields before its
            // first check, so the handlers the caller attaches after this returns are in place
            // before any reply is handled.
            GameSystem.instance.StartCoroutine(post(url, JsonWriter.Serialize(body), response));
            return response;
        }

        static IEnumerator post(string url, string json, Response response)
        {
            Task<HttpResponseMessage> sending = http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
            do { yield return null; } while (!sending.IsCompleted);
            if (!sending.IsCompletedSuccessfully) {
                // A faulted task carries its exception. A canceled task, as when the 10-second
                // timeout hits, has none, so a TimeoutException supplies the message. The error
                // handler gets that message and no body.
                Exception e = sending.Exception != null ? sending.Exception.GetBaseException() : new TimeoutException();
                if (response.onError != null) response.onError(e.Message, null);
                yield break;
            }
            HttpResponseMessage reply = sending.Result;
            Task<string> reading = reply.Content.ReadAsStringAsync();
            while (!reading.IsCompleted) yield return null;
            // A failed body read becomes null and is reported as an error below, even under a
            // success status.
            string text = reading.IsCompletedSuccessfully ? reading.Result : null;
            if (reply.IsSuccessStatusCode && text != null) {
                if (response.onSuccess != null) response.onSuccess(text);
            } else {
                // A status that is not a success gives its enum name, such as NotFound, along with
                // the body text if it was read.
                if (response.onError != null) response.onError(reply.StatusCode.ToString(), text);
            }
        }

        public static void addUnlockedSong(string songId)
        {
            var body = new Dictionary<string, object> { { "playerId", playerId() }, { "songId", songId } };
            request("/unlockedSongs", body)
                .OnSuccess(text => Log("unlocked song sent: " + songId))
                .OnError((reason, error) => Log("addUnlockedSong " + songId + ": " + reason));
        }

        /// <summary>
        /// Fetches the song's friend records unless the cached ones are younger than the cache time.
        /// </summary>
        public static void checkToFetchFriendLeaderboard(string songFile)
        {
            // A missing, unparsable or old timestamp all lead to a fetch. With a cache time of 6
            // hours, a stamp 2 hours old returns early and one 7 hours old fetches.
            string time = PlayerPrefs.GetString(PREFS_LEADERBOARD_TIME + songFile, null);
            long ticks;
            if (time != null && long.TryParse(time, out ticks)
                && (DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc)).TotalHours < RemoteConfig.getInstance().getCacheTimeInHoursForLeaderboard()) {
                return;
            }
            fetchFriendLeaderboard(songFile, null);
        }

        /// <summary>
        /// Sends the player's best score, caches the song's records and hands them to onFetched;
        /// on an error the cache stays and onFetched is not called.
        /// </summary>
        public static void fetchFriendLeaderboard(string songFile, Action<List<LeaderboardRecord>> onFetched)
        {
            var body = new Dictionary<string, object> {
                { "songFile", songFile }, { "playerId", playerId() }, { "score", Score.loadBestScore(songFile) }
            };
            request("/leaderboard", body)
                .OnSuccess(text => {
                    List<LeaderboardRecord> records = parse<List<LeaderboardRecord>>(text);
                    // An unparsable reply leaves the old cache and timestamp untouched.
                    if (records == null) return;
                    // The raw reply text is cached, not the parsed list; getCachedRecords parses
                    // it again.
                    PlayerPrefs.SetString(PREFS_LEADERBOARD + songFile, text);
                    PlayerPrefs.SetString(PREFS_LEADERBOARD_TIME + songFile, DateTime.UtcNow.Ticks.ToString());
                    PlayerPrefs.Save();
                    if (onFetched != null) onFetched(records);
                })
                .OnError((reason, error) => Log("leaderboard " + songFile + ": " + reason));
        }

        public static List<LeaderboardRecord> getCachedRecords(string songFile)
        {
            string text = PlayerPrefs.GetString(PREFS_LEADERBOARD + songFile, null);
            // Never returns null: a missing key or bad cached text gives an empty list.
            List<LeaderboardRecord> records = text == null ? null : parse<List<LeaderboardRecord>>(text);
            return records ?? new List<LeaderboardRecord>();
        }

        /// <summary>
        /// Sends the challenge record (completion -1 = unchanged); the reply's records replace the
        /// current challenge's ones when it is still the same challenge.
        /// </summary>
        public static void updateChallengeRecord(string challengeId, MyRecord record, int completion)
        {
            var body = new Dictionary<string, object> {
                { "challengeId", challengeId }, { "playerId", playerId() }, { "record", record }, { "completion", completion }
            };
            request("/challengeRecord", body)
                .OnSuccess(text => {
                    UpdateChallengeRecordResponse reply = parse<UpdateChallengeRecordResponse>(text);
                    // Read when the reply arrives, so the id check leaves alone any challenge
                    // opened in the meantime.
                    ChallengeData data = ChallengeScene.challengeData;
                    if (reply == null || data == null || data.challengeId != challengeId) return;
                    // Each part replaces the stored data only when the reply has it; missing parts
                    // keep their old values.
                    if (reply.myRecord != null) data.myRecord = reply.myRecord;
                    if (reply.records != null) data.records = reply.records;
                    ChallengeHelper.cacheChallengeData(data);
                })
                .OnError((reason, error) => Log("updateChallengeRecord " + challengeId + ": " + reason));
        }

        static T parse<T>(string text) where T : class
        {
            try {
                return JsonReader.Deserialize<T>(text);
            } catch (Exception e) {
                Log("bad reply: " + e.Message);
                return null;
            }
        }
    }
}
