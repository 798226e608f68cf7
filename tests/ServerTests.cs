/*
 * Runs the game's server features against a local ParseStandInServer on a free port, seeded with
 * three friend scores for the EDM song, with the remote config's server_url pointing at it. The
 * tests cover an ad-unlocked song reaching the server, the friend rank and leaderboard built from
 * fetched records, a challenge round sending its record, how long a fetched leaderboard stays
 * cached, how rank is counted, and failed fetches leaving the cache alone. The constructor and
 * Dispose run around every test, so each test gets its own server and a freshly written score
 * file, and the config and challenge data are reset after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using MusicTwist;
using MusicTwist.Parse;
using MusicTwist.UI;
using UnityEngine;
using Xunit;

public class ServerTests : GameTest, IDisposable
{
	const string EDM = "Songs/emotional_edm.json";
	static readonly HttpClient http = new HttpClient();

	readonly ParseStandInServer server = new ParseStandInServer();

	public ServerTests()
	{
		// The process id keeps test processes that run at the same time from sharing one score
		// file.
		string scores = Path.Combine(Path.GetTempPath(), "musictwist-scores-" + Environment.ProcessId + ".json");
		File.WriteAllText(scores, "{\"" + EDM + "\": [{\"playerId\": \"f1\", \"name\": \"Mia\", \"score\": 40},"
			+ " {\"playerId\": \"f2\", \"name\": \"Ann\", \"score\": 40}, {\"playerId\": \"f3\", \"name\": \"Leo\", \"score\": 12}]}");
		server.start(freePort(), scores);
		useRemoteConfig("{\"server_url\": \"" + server.url + "\", \"challenge_enabled\": true}");
		ChallengeScene.challengeData = null;
	}

	public void Dispose()
	{
		server.stop();
		useRemoteConfig(null);
		ChallengeScene.challengeData = null;
	}

	/// <summary>
	/// Posts straight to the server, bypassing the game, and blocks until the reply body arrives.
	/// </summary>
	string post(string path, string json)
	{
		return http.PostAsync(server.url + path, new StringContent(json)).Result.Content.ReadAsStringAsync().Result;
	}

	static List<LeaderboardRecord> cached()
	{
		return ParseClient.getCachedRecords(EDM);
	}

	static int ownCachedScore()
	{
		LeaderboardRecord own = cached().Find(r => r.playerId == ParseClient.playerId());
		// -1 when the cache holds no record for this player.
		return own == null ? -1 : own.score;
	}

	/// <summary>
	/// About 0.3 s of frames with real time between them, so a background fetch, if one started,
	/// has time to finish before the check.
	/// </summary>
	static void runAWhile()
	{
		for (int i = 0; i < 30; i++) {
			EngineLoop.step();
			Thread.Sleep(10);
		}
	}

	[Fact]
	public void adsUnlockReachesTheServer()
	{
		IronSourceStandIn.makeRewardedVideoAvailable();
		start();
		Launcher.tap("Sky Runner/Watch");
		string mine = "{\"playerId\": \"" + ParseClient.playerId() + "\", \"songId\": \"Emotional EDM\"}";
		Assert.True(until(() => post("/unlockedSongs", mine).Contains("Sky Runner")));
	}

	[Fact]
	public void friendRankShowsOnTheSongRowAfterARoundFetchedIt()
	{
		Score.saveScore(EDM, 20, 1);
		start();
		Launcher.tap("Emotional EDM/Play");
		// Four records: the three seeded ones plus the player's own.
		Assert.True(until(() => cached().Count == 4));
		relaunch();
		// Mia and Ann at 40 are above the own 20, so the rank is 3, read from the cache after a
		// relaunch.
		Assert.Equal("3", row("Emotional EDM").textRank.text);
	}

	[Fact]
	public void leaderboardListsTheRecordsAndBackReturnsToTheSongbook()
	{
		Score.saveScore(EDM, 20, 1);
		start();
		Assert.True(Launcher.tap("Emotional EDM/Leaderboard"));
		Assert.True(until(() => find<LeaderboardScene>() != null && find<LeaderboardScene>().rows[3].gameObject.activeSelf));
		LeaderboardScene board = find<LeaderboardScene>();
		// Tied scores keep the seeded order, the own record shows as You, and only four rows are
		// used.
		Assert.Equal(new[] { "1. Mia  40", "2. Ann  40", "3. You  20", "4. Leo  12" }, board.rows.Take(4).Select(r => r.text));
		Assert.False(board.rows[4].gameObject.activeSelf);
		Assert.Equal("3", row("Emotional EDM").textRank.text);

		Assert.True(Launcher.tap("Leaderboard/Back"));
		Assert.True(until(() => find<LeaderboardScene>() == null && !find<Songbook>().isAnimating));
		Assert.True(Launcher.tap("Emotional EDM/Play"));
	}

	[Fact]
	public void challengeEndSendsTheRecordAndKeepsTheReplysRecords()
	{
		// A rival's record is on the server before the game starts, so it can reach the game only
		// through the reply to the round's record.
		post("/challengeRecord", "{\"challengeId\": \"challenge_1\", \"playerId\": \"rival\", \"record\": {\"name\": \"Rival\", \"score1\": 5}, \"completion\": 1}");
		start(true);
		Assert.True(Launcher.tap("Challenge"));
		Assert.True(until(() => Launcher.tap("Play3")));
		Assert.True(until(() => find<GameManager>() != null));
		EngineLoop.run(1);
		Launcher.tap("screen");
		// Autoplay scores; then the player stops tapping and the ball falls.
		Assert.True(until(() => find<CanvasManager>().getPoint() >= 10));
		find<Player>().lockTouch();
		Assert.True(until(() => Launcher.tap("Summary/Home")));
		Assert.True(until(() => ChallengeScene.challengeData.records.Exists(r => r.playerId == "rival")));
		MyRecord mine = ChallengeScene.challengeData.myRecord;
		Assert.True(mine.score3 > 0);
		Assert.Equal(mine.score3, ChallengeScene.challengeData.records.Find(r => r.playerId == ParseClient.playerId()).score3);
	}

	[Fact]
	public void freshCacheIsNotFetchedAgain()
	{
		Score.saveScore(EDM, 20, 1);
		start();
		ParseClient.checkToFetchFriendLeaderboard(EDM);
		Assert.True(until(() => ownCachedScore() == 20));
		Score.saveScore(EDM, 30, 1);
		// The cache is still fresh, so nothing is fetched, and the cached score stays 20 although
		// 30 is saved.
		ParseClient.checkToFetchFriendLeaderboard(EDM);
		runAWhile();
		Assert.Equal(20, ownCachedScore());

		// Sets the stored fetch time 25 hours back, in UTC ticks, so the cache is old enough to
		// fetch again.
		PlayerPrefs.SetString("leaderboard_time_" + EDM, DateTime.UtcNow.AddHours(-25).Ticks.ToString());
		ParseClient.checkToFetchFriendLeaderboard(EDM);
		Assert.True(until(() => ownCachedScore() == 30));
	}

	[Fact]
	public void rankCountsOnlyHigherScoresAndNeedsAnOwnScore()
	{
		start();
		ParseClient.fetchFriendLeaderboard(EDM, null);
		Assert.True(until(() => cached().Count == 4));
		// With no own score saved, the rank is 0; a score of 40 ties Mia and Ann and still ranks
		// 1, since only higher scores count.
		Assert.Equal(0, Score.getRankInFriendLeaderboard(EDM));
		Score.saveScore(EDM, 40, 1);
		Assert.Equal(1, Score.getRankInFriendLeaderboard(EDM));
	}

	[Fact]
	public void errorReplyOrServerDownLeavesTheCache()
	{
		start();
		ParseClient.fetchFriendLeaderboard(EDM, null);
		Assert.True(until(() => cached().Count == 4));
		string url;
		// Answers 500 with a body that would parse as a record named Bad, so the test can show
		// that an error reply is not read.
		HttpListener failing = listen(c => {
			c.Response.StatusCode = 500;
			byte[] body = System.Text.Encoding.UTF8.GetBytes("[{\"playerId\": \"x\", \"name\": \"Bad\", \"score\": 99}]");
			c.Response.OutputStream.Write(body, 0, body.Length);
		}, out url);
		useRemoteConfig("{\"server_url\": \"" + url + "/parse\"}");
		bool fetched = false;
		// Counts the logged errors for this leaderboard, one per failed fetch.
		Func<int> errors = () => count("ParseClient: leaderboard " + EDM);
		ParseClient.fetchFriendLeaderboard(EDM, records => fetched = true);
		Assert.True(until(() => errors() == 1));
		// With the listener closed, the next fetch finds no server at all.
		failing.Close();
		ParseClient.fetchFriendLeaderboard(EDM, records => fetched = true);
		Assert.True(until(() => errors() == 2));
		Assert.False(fetched);
		Assert.Equal(4, cached().Count);
		Assert.DoesNotContain(cached(), r => r.name == "Bad");
	}
}
