/*
 * Exercises the game's service layer: analytics session counting and install attribution, remote
 * config parsing, the rate-us prompt, achievements, the two audio back ends and theme selection.
 * Each test drives the game through the GameTest helpers and then inspects PlayerPrefs, the
 * message log and the recorded Firebase events and user properties. Private statics are reached by
 * reflection, so a test can force a fresh RateUsManager or an analytics layer that is not yet
 * initialised. The Firebase collections are only ever read under a lock on the collection itself.
 * Dispose drops the RateUsManager singleton and the remote config override, so no test inherits
 * another's state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Firebase.Analytics;
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;
using Xunit;

public class ServicesTests : GameTest, IDisposable
{
	/// <summary>
	/// Handle on RateUsManager's private static instance field. Nulling it makes the next
	/// getInstance build a manager that reloads its counters.
	/// </summary>
	static readonly FieldInfo rateUsInstance = typeof(RateUsManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
	/// <summary>
	/// Handle on RubyAnalytics' private static isInitted flag. A test resets it to false so the
	/// next start goes through initialisation again.
	/// </summary>
	static readonly FieldInfo analyticsInitted = typeof(RubyAnalytics).GetField("isInitted", BindingFlags.NonPublic | BindingFlags.Static);

	public void Dispose()
	{
		// xUnit disposes the test class after every fact, passing or failing, so these resets
		// always run between tests.
		rateUsInstance.SetValue(null, null);
		useRemoteConfig(null);
	}

	/// <summary>A new RateUsManager that loads these counters, as on the next start.</summary>
	static RateUsManager rateUs(int counter1, int counter2)
	{
		PlayerPrefs.SetInt(RateUsManager.PREFS_COUNTER1, counter1);
		PlayerPrefs.SetInt(RateUsManager.PREFS_COUNTER2, counter2);
		// The order matters: the prefs are written first and the cached instance is dropped after,
		// so getInstance reads these values instead of returning the old manager.
		rateUsInstance.SetValue(null, null);
		return RateUsManager.getInstance();
	}

	static string userProperty(string name)
	{
		// Gives null for a property that was never set, which the tests use to assert that no
		// Source or Campaign was written.
		lock (FirebaseAnalytics.userProperties) return FirebaseAnalytics.userProperties.GetValueOrDefault(name);
	}

	[Fact]
	public void sessionsAreCountedFromTheFirstOpen()
	{
		// As in a new process, nothing is initialised yet.
		analyticsInitted.SetValue(null, false);
		// The first start logs firstopen once and sends it to Firebase as session 1.
		start();
		Assert.Equal(1, count("Analytics: firstopen "));
		Assert.Equal(1, count("Firebase: event firstopen {session=1}"));
		// EngineLoop.reset followed by start acts as a relaunch. The stored session_count reaches
		// 2, and AppsFlyer has seen firstopen only once plus one session_2 event.
		EngineLoop.reset();
		start();
		Assert.Equal(2, PlayerPrefs.GetInt("session_count", -1));
		Assert.Equal(1, count("AppsFlyer: event firstopen "));
		Assert.Equal(1, count("AppsFlyer: event session_2 "));

		// With the count forced to 9, init is called twice in a row and each call counts a session
		// although analytics is already initialised. The first becomes session 10, and the second,
		// session 11, is sent under the name session_N.
		PlayerPrefs.SetInt("session_count", 9);
		int logged;
		// logged marks where the two init calls' events begin, so GetRange checks exactly those
		// two, in order.
		lock (FirebaseAnalytics.loggedEvents) logged = FirebaseAnalytics.loggedEvents.Count;
		RubyAnalytics.init();
		RubyAnalytics.init();
		Assert.Equal(1, count("AppsFlyer: event session_10 "));
		Assert.Equal(1, count("AppsFlyer: event session_N "));
		lock (FirebaseAnalytics.loggedEvents) {
			Assert.Equal(new[] { "session_10 {session=10}", "session_N {session=11}" }, FirebaseAnalytics.loggedEvents.GetRange(logged, 2));
		}
	}

	[Fact]
	public void aFirstStartSetsTheInstallSource()
	{
		// Properties are cleared before each start, so each assertion sees only what that start
		// wrote.
		lock (FirebaseAnalytics.userProperties) FirebaseAnalytics.userProperties.Clear();
		start();
		// A first start sets Source to Organic. After a reset, a second start writes no Source at
		// all.
		Assert.Equal("Organic", userProperty("Source"));
		lock (FirebaseAnalytics.userProperties) FirebaseAnalytics.userProperties.Clear();
		EngineLoop.reset();
		start();
		Assert.Null(userProperty("Source"));
	}

	[Fact]
	public void conversionDataSetsSourceAndCampaignOnFirstLaunch()
	{
		RubyAnalytics.init();
		// None of these sets Source or Campaign: a null payload, one without is_first_launch, and
		// one whose is_first_launch is the string false.
		string[] noSource = {
			null,
			"{\"af_status\": \"Organic\"}",
			"{\"is_first_launch\": \"false\", \"af_status\": \"Organic\", \"campaign\": \"c\"}",
		};
		foreach (string data in noSource) {
			lock (FirebaseAnalytics.userProperties) FirebaseAnalytics.userProperties.Clear();
			RubyAnalytics.processConversionData(data);
			Assert.Null(userProperty("Source"));
			Assert.Null(userProperty("Campaign"));
		}
		// On a first launch a Non-organic status is joined to media_source with a colon, giving
		// Non-organic:net, and campaign becomes the Campaign property.
		RubyAnalytics.processConversionData("{\"is_first_launch\": \"true\", \"af_status\": \"Non-organic\", \"media_source\": \"net\", \"campaign\": \"spring\"}");
		Assert.Equal("Non-organic:net", userProperty("Source"));
		Assert.Equal("spring", userProperty("Campaign"));
		// is_first_launch is also accepted as the number 1 and as a JSON true. An Organic status
		// ignores media_source and stays plain Organic.
		RubyAnalytics.processConversionData("{\"is_first_launch\": 1, \"af_status\": \"Organic\", \"media_source\": \"net\"}");
		Assert.Equal("Organic", userProperty("Source"));
		RubyAnalytics.processConversionData("{\"is_first_launch\": true, \"af_status\": \"Non-organic\", \"media_source\": \"web\"}");
		Assert.Equal("Non-organic:web", userProperty("Source"));
	}

	[Fact]
	public void remoteConfigFileSetsValuesAndSwapsTheDefaultBall()
	{
		// skip_revive_time is not a number, so its logged value falls back to 3, while
		// enable_banner and default_ball_id take effect.
		useRemoteConfig("{\"server_url\": \"http://localhost:9/parse\", \"skip_revive_time\": \"x\", \"enable_banner\": true, \"default_ball_id\": 2}");
		start();
		// Both effects can arrive after start returns, so the test waits for the default ball and
		// the banner load together.
		until(() => BallHelper.getDefaultBall() == 2 && count("IronSource: load banner") > 0);
		Assert.Equal("http://localhost:9/parse", RemoteConfig.getInstance().getParseURL());
		Assert.True(count("RemoteConfig: KEY_SKIP_REVIVE_TIME=3") > 0);
		Assert.True(count("RemoteConfig: KEY_ENABLE_BANNER=True") > 0);
		Assert.True(count("IronSource: load banner") > 0);
		Launcher.tap("Shop");
		EngineLoop.run(0.5f);
		// In the shop, the row for ball 2 reads In use, so the configured default is the ball in
		// use.
		Assert.Contains("[Canvas/Songbook/ShopPanel/Content/Ball2] In use", Launcher.look());
	}

	[Fact]
	public void remoteConfigGettersFallBackOnBadValues()
	{
		// Every key holds the string x, so each getter below has to fall back instead of parsing.
		useRemoteConfig("{\"default_ball_id\": \"x\", \"star_order\": \"x\", \"revive_countdown\": \"x\", \"challenge_replay_price\": \"x\", \"song_url_index\": \"x\", "
			+ "\"number_free_play_challenge_song\": \"x\", \"challenge_enabled\": \"x\", \"interstitial_capping_time\": \"x\", \"enable_banner\": \"x\"}");
		RemoteConfig config = RemoteConfig.getInstance();
		// Each getter returns its own fallback. The capping time also logs its exception before
		// reporting 120, and the banner flag is logged as False.
		Assert.Equal(0, config.getDefaultBallId());
		Assert.Equal(1, config.getConfigStarOrder());
		Assert.Equal(10, config.getConfigReviveCountdown());
		Assert.Equal(-1, config.getConfigChallengeReplayPrice());
		Assert.Equal(0, config.getConfigSongUrlIndex());
		Assert.Equal(1, config.getConfigNumberFreePlayChallengeSong());
		Assert.False(config.getConfigChallengeEnabled());
		Assert.True(count("getConfigInterstitialCappingTime exception") > 0);
		Assert.True(count("RemoteConfig: KEY_INTERSITIAL_CAPPING_TIME=120") > 0);
		Assert.True(count("RemoteConfig: KEY_ENABLE_BANNER=False") > 0);
		// The config has no continue keys, so these two getters give their ordinary defaults.
		Assert.Equal(3, config.getMaxTimeContinue());
		Assert.Equal("sequence", config.getConfigContinueType());
		// The unparseable default_ball_id leaves BallHelper on ball 0.
		Assert.Equal(0, BallHelper.getDefaultBall());
	}

	[Fact]
	public void rateUsAsksAtRoundEndAndNoOpensFeedbackMail()
	{
		// Counter1 starts at 2 and two songs are already recorded as counted, so one more round
		// can bring the prompt up at the end of the round.
		rateUs(2, 0);
		PlayerPrefs.SetString(RateUsManager.PREFS_COUNTER1_COUNTED_SONGS, "_Night Pulse_Far Horizon");
		start();
		playRound(true);
		Assert.Contains("Title: Do you like Music Twist?", Launcher.look());
		// No interstitial is shown at a round end that shows the rate prompt.
		Assert.Equal(0, count("IronSource: show interstitial"));
		Launcher.tap("No");
		EngineLoop.run(0.5f);
		Assert.Contains("Title: Feedback", Launcher.look());
		Launcher.tap("OK");
		EngineLoop.run(0.5f);
		// Answering No and then OK opens a feedback mail whose subject has its spaces encoded as
		// %20 and whose body is empty.
		Assert.Equal(1, count("OpenURL: mailto:feedback@mail.example?subject=Elvorio%20Music%20Twist%20Feedback&body="));
		// The No path resets counter1 to 0 and leaves a manager that no longer prompts, even at
		// (3, 2), which would otherwise qualify.
		Assert.Equal(0, PlayerPrefs.GetInt(RateUsManager.PREFS_COUNTER1, -1));
		Assert.False(rateUs(3, 2).needShowRateDialog());
	}

	[Fact]
	public void rateUsThresholdsAndLaterKeepsThePrompt()
	{
		start();
		// Counter1 prompts from 3 and counter2 from 2. With (2, 1), neither counter is high
		// enough.
		Assert.False(rateUs(2, 1).needShowRateDialog());
		Assert.True(rateUs(3, 0).needShowRateDialog());
		RateUsManager rate = rateUs(0, 2);
		Assert.True(rate.needShowRateDialog());
		rate.show(() => { });
		EngineLoop.run(0.5f);
		// Yes on the first question leads on to the Rate us dialog.
		Launcher.tap("Yes");
		EngineLoop.run(0.5f);
		Assert.Contains("Title: Rate us", Launcher.look());
		Launcher.tap("Later");
		EngineLoop.run(0.5f);
		// Later clears counter2 only, so unlike No, a fresh manager at (0, 2) below still prompts.
		Assert.False(rate.needShowRateDialog());
		Assert.Equal(0, PlayerPrefs.GetInt(RateUsManager.PREFS_COUNTER2, -1));

		rate = rateUs(0, 2);
		Assert.True(rate.needShowRateDialog());
		rate.show(() => { });
		EngineLoop.run(0.5f);
		Assert.Contains("Title: Rate us", Launcher.look());
		// Rate now opens the store URL and, like No, stops all later prompts.
		Launcher.tap("Rate now");
		EngineLoop.run(0.5f);
		Assert.Equal(1, count("OpenURL: " + Constant.STORE_URL));
		Assert.False(rateUs(3, 2).needShowRateDialog());
	}

	[Fact]
	public void achievementsUnlockOnce()
	{
		start();
		playRound(true);
		Launcher.tap("Home");
		EngineLoop.run(1);
		playRound(true);
		// Across two rounds with a trip home between them, perfect_5 is unlocked only once and its
		// local level stays at 1.
		Assert.Equal(1, count("unlock perfect_5"));
		Assert.Equal(1, CloudOnce.Achievements.get_5_perfects_in_a_row.getLocalLevel());
	}

	[Fact]
	public void songPlaysAndHoldsItsPositionWhilePaused()
	{
		start(true);
		Launcher.tap("Emotional EDM/Play");
		EngineLoop.run(4);
		Launcher.tap("screen");
		SoundManager sound = SoundManager.instance;
		// The test waits until playback has really begun before timing it.
		until(() => sound.isPlaying());
		EngineLoop.run(1);
		// After one second of game time the position is between 0.5 and 1 s, which allows for the
		// delay before playback begins.
		Assert.InRange(sound.currentMp3Time(), 0.5f, 1f);
		sound.pauseMp3();
		float paused = sound.currentMp3Time();
		EngineLoop.run(1);
		// The position stays frozen while paused and moves on by 0.5 s, within 0.05, once
		// unpaused.
		Assert.Equal(paused, sound.currentMp3Time());
		sound.unPauseMp3();
		EngineLoop.run(0.5f);
		Assert.Equal(paused + 0.5f, sound.currentMp3Time(), 0.05f);

		// Play stops a fade-out that is still running.
		call(sound, "fadeOutMusic", 1);
		EngineLoop.run(0.5f);
		call(sound, "playMp3");
		EngineLoop.run(1);
		// Half a second into the 1 s fade, playMp3 stops it, so a second later the UnityAudio
		// source is back at full volume.
		Assert.Equal(1, GameObject.Find("UnityAudio").GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void aSoundManagerLoadedAgainLeavesTheFirstInCharge()
	{
		start();
		SoundManager first = SoundManager.instance;
		// A second SoundManager is added after start. One step later the original is still the
		// instance and the newcomer has been removed.
		new GameObject("SoundManager").AddComponent<SoundManager>();
		EngineLoop.step();
		Assert.Same(first, SoundManager.instance);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<SoundManager>());
	}

	[Fact]
	public void superpoweredSeeksACachedSongInSecondsAndPlayStopsAFade()
	{
		SuperpoweredSDK sdk = new SuperpoweredSDK();
		sdk.init();
		SongData song = new SongData { songId = "s", mp3 = "/music/s.mp3", isEncrypted = true, fromDevice = true };
		// The first load does not seek. The second, from 2.5 s, sets the player position in
		// milliseconds: 2.5 × 1000 = 2500.
		sdk.loadSong(null, song, false, 0, null);
		sdk.loadSong(null, song, true, 2.5f, null);
		Assert.Equal(1, count("MusicPlayer.SetPosition(2500)"));

		sdk.fadeOutMusic(1);
		EngineLoop.run(0.5f);
		sdk.play();
		// volumes is a snapshot of the SetVolume calls so far. None follow once play has stopped
		// the fade halfway.
		int volumes = count("MusicPlayer.SetVolume(");
		EngineLoop.run(1);
		Assert.Equal(volumes, count("MusicPlayer.SetVolume("));
	}

	[Fact]
	public void unityAudioKeepsTheLoadedSongAndSkipsAMissingFile()
	{
		start();
		UnityAudio audio = new UnityAudio();
		audio.init();
		SongData song = SongData.loadSongList()[0];
		bool loaded = false;
		// Loads the first listed song from 1.5 s and waits for its completion callback.
		audio.loadSong(SoundManager.instance, song, true, 1.5f, () => loaded = true);
		until(() => loaded);
		int loads = count("UnityAudio: loaded");
		// Loading the same song again does not reload it: no new load is logged, and the position
		// jumps straight to 3.
		audio.loadSong(SoundManager.instance, song, false, 3, () => { });
		Assert.Equal(3, audio.currentTime());
		Assert.Equal(loads, count("UnityAudio: loaded"));
		bool missing = false;
		// A song whose file is missing logs one read error and never calls its completion
		// callback.
		audio.loadSong(SoundManager.instance, new SongData { songId = "x", mp3 = "Songs/none.mp3", revision = -99 }, true, 0, () => missing = true);
		until(() => count("read file error") > 0);
		Assert.False(missing);
		Assert.Equal(1, count("read file error"));
	}

	[Fact]
	public void themeFromStoredIdThenRemoteConfig()
	{
		// A stored theme id of 2 is replaced during start, which ends with id 1 in prefs and
		// THEME_1 as the current theme.
		PlayerPrefs.SetInt("current_theme_id", 2);
		start();
		until(() => PlayerPrefs.GetInt("current_theme_id", -1) == 1);
		Assert.Equal(1, PlayerPrefs.GetInt("current_theme_id", -1));
		Assert.Equal(GameSystem.THEME.THEME_1, GameSystem.currentTheme);

		// initTheme on its own follows the stored id: 2 gives THEME_2, and with no key it gives
		// THEME_1.
		PlayerPrefs.SetInt("current_theme_id", 2);
		ThemeHelper.initTheme();
		Assert.Equal(GameSystem.THEME.THEME_2, GameSystem.currentTheme);
		PlayerPrefs.DeleteKey("current_theme_id");
		ThemeHelper.initTheme();
		Assert.Equal(GameSystem.THEME.THEME_1, GameSystem.currentTheme);
		// A stored 0 makes initTheme pick a theme on each call. Over 64 calls exactly two
		// different themes must come up.
		PlayerPrefs.SetInt("current_theme_id", 0);
		HashSet<GameSystem.THEME> drawn = new HashSet<GameSystem.THEME>();
		for (int i = 0; i < 64; i++) {
			ThemeHelper.initTheme();
			drawn.Add(GameSystem.currentTheme);
		}
		Assert.Equal(2, drawn.Count);
	}
}
