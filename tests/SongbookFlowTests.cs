/*
 * Drives the songbook end to end: downloading a song from a local HTTP host, download failures,
 * and each way a locked song opens (rewarded video, diamonds, stars, scores and the 30-minute ad
 * trial). Each test checks the screen and what survives a relaunch. serveSongs starts the host and
 * maps the game's song address to it through MUSICTWIST_URL_MAP. The host's handler reads failing,
 * trackDelay and mp3Drop and counts requests, so tests set those fields before or while a download
 * runs. Dispose removes the variable, closes the listener, and resets the remote config only when
 * a test changed it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Lean.Localization;
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SongbookFlowTests : GameTest, IDisposable
{
	/// <summary>
	/// REVISION is the PlayerPrefs key that holds the downloaded revision of Far Horizon's track.
	/// </summary>
	const string FAR = "Far Horizon", NEON = "Neon Drive", REVISION = "revision_Songs/far_horizon.json";

	HttpListener songHost;
	/// <summary>
	/// Incremented with Interlocked from the listener's handler.
	/// </summary>
	int requests;
	/// <summary>
	/// File-name suffix that gets a 404. Tests set it to an extension to make every file of that
	/// kind fail.
	/// </summary>
	string failing = "none";
	/// <summary>
	/// Milliseconds each .json request sleeps before it is answered.
	/// </summary>
	int trackDelay;
	/// <summary>
	/// When negative, mp3s are sent whole. When zero or more, half the bytes are sent, the handler
	/// waits that many ms, and the response is aborted.
	/// </summary>
	int mp3Drop = -1;
	/// <summary>
	/// Set by a test that overrides the remote config, so that Dispose resets the config only then.
	/// </summary>
	bool configChanged;

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("MUSICTWIST_URL_MAP", null);
		if (songHost != null) songHost.Close();
		if (configChanged) useRemoteConfig(null);
	}

	/// <summary>Serves example/server/songs as the song host; names ending with `failing` answer 404; with mp3Drop set,
	/// the mp3 sends half its bytes and drops its connection that many ms later.</summary>
	void serveSongs()
	{
		// The songs folder is resolved relative to the test binary's directory.
		string dir = Path.Combine(AppContext.BaseDirectory, "../../../../example/server/songs"), url;
		songHost = listen(c => {
			string name = Path.GetFileName(c.Request.Url.AbsolutePath);
			Interlocked.Increment(ref requests);
			// The json delay comes before the 404 check, so a failing json is also answered late.
			if (name.EndsWith(".json")) Thread.Sleep(trackDelay);
			if (name.EndsWith(failing)) {
				c.Response.StatusCode = 404;
				return;
			}
			byte[] bytes = File.ReadAllBytes(Path.Combine(dir, name));
			if (name.EndsWith(".mp3") && mp3Drop >= 0) {
				// The full length is announced but only half is written, so the abort leaves the
				// client with a truncated transfer.
				c.Response.ContentLength64 = bytes.Length;
				c.Response.OutputStream.Write(bytes, 0, bytes.Length / 2);
				Thread.Sleep(mp3Drop);
				c.Response.Abort();
				return;
			}
			c.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}, out url);
		Environment.SetEnvironmentVariable("MUSICTWIST_URL_MAP", "https://songs.musictwist.example=" + url);
	}

	[Fact]
	public void playDownloadsASongOncePerRevision()
	{
		serveSongs();
		start();
		Assert.True(Launcher.tap(FAR + "/Play"));
		// One step after the tap, the loading screen already shows the song's title.
		EngineLoop.step();
		Assert.Equal(FAR, find<LoadingProgress>().textTitle.text);
		Assert.True(until(() => find<GameManager>() != null));
		Assert.Equal(1, PlayerPrefs.GetInt(REVISION, 0));
		// Two requests: one for the track json and one for its mp3.
		Assert.Equal(2, requests);

		// After a relaunch the stored files are used and no request is made.
		relaunch();
		Launcher.tap(FAR + "/Play");
		Assert.True(until(() => find<GameManager>() != null));
		Assert.Equal(2, requests);

		// A new revision is downloaded although the files are there.
		SongData far = SongData.loadSongList().First(s => s.songId == FAR);
		// Raising the revision in the loaded song list makes both files download again, and the
		// stored revision follows. The finally block puts the revision back.
		far.revision = 2;
		try {
			relaunch();
			Launcher.tap(FAR + "/Play");
			Assert.True(until(() => find<GameManager>() != null));
			Assert.Equal(4, requests);
			Assert.Equal(2, PlayerPrefs.GetInt(REVISION, 0));
		} finally {
			far.revision = 1;
		}
	}

	[Fact]
	public void failedDownloadShowsNetworkErrorAndTakesTapsAgain()
	{
		// The mp3's progress starts the 10 s stall timer before both files fail. The timer runs in game
		// time: frames are paced as on a device while the song downloads.
		failing = ".json";
		mp3Drop = 300;
		serveSongs();
		start();
		EngineLoop.pacing = true;
		Launcher.tap(FAR + "/Play");
		// The failing json and the dropped mp3 both end in the network error dialog.
		Assert.True(until(() => dialogMessage() == LeanLocalization.GetTranslationText("network_error_msg")));
		EngineLoop.pacing = false;
		EngineLoop.step();
		// The loading screen is gone, and no revision was stored for the failed download.
		Assert.Null(find<LoadingProgress>());
		Assert.Equal(0, PlayerPrefs.GetInt(REVISION, 0));
		Assert.True(Launcher.tap("Dialog(Clone)/OK"));
		// Eleven seconds after OK, longer than the 10 s stall timer, no second error dialog has
		// appeared.
		EngineLoop.run(11);
		Assert.Null(dialogMessage());
		// With the host healthy again, the same Play button downloads the song and reaches the
		// game.
		failing = "none";
		mp3Drop = -1;
		EngineLoop.pacing = true;
		Assert.True(Launcher.tap(FAR + "/Play"));
		Assert.True(until(() => find<GameManager>() != null));
	}

	[Fact]
	public void downloadWithOneFileFailingFirstIsAnError()
	{
		// The mp3 fails at once while the json is held back 500 ms, so one file fails before the
		// other finishes. The download must still end in the error dialog rather than the game.
		failing = ".mp3";
		trackDelay = 500;
		serveSongs();
		start();
		Launcher.tap(FAR + "/Play");
		Assert.True(until(() => dialogMessage() != null || find<GameManager>() != null));
		Assert.Equal(LeanLocalization.GetTranslationText("network_error_msg"), dialogMessage());
		Assert.Equal(0, PlayerPrefs.GetInt(REVISION, 0));
	}

	[Fact]
	public void adSongUnlocksByRewardedVideo()
	{
		start();
		Launcher.tap("Sky Runner/Watch");
		// With no rewarded video available, Watch only shows the not-available dialog.
		Assert.Equal(LeanLocalization.GetTranslationText("video_not_available"), dialogMessage());
		Launcher.tap("Dialog(Clone)/OK");

		// Once a video is available, Watch plays it, the reward dialog names the song, and the
		// Play button is still there after a relaunch.
		IronSourceStandIn.makeRewardedVideoAvailable();
		Assert.True(Launcher.tap("Sky Runner/Watch"));
		Assert.True(until(() => find<DialogSongRewarded>() != null && find<DialogSongRewarded>().textSongTitle.text == "Sky Runner"));
		Assert.True(row("Sky Runner").buttonPlay.activeInHierarchy);
		relaunch();
		Assert.True(row("Sky Runner").buttonPlay.activeInHierarchy);
	}

	[Fact]
	public void diamondSongPlaysWithEnoughDiamondsElseOffersTheStore()
	{
		User.main.diamonds = 50;
		start();
		// At 50 diamonds the unlock offers the store instead, and opening the store costs nothing.
		Launcher.tap("Crystal Rain/Locked/Unlock");
		Assert.Equal(LeanLocalization.GetTranslationText("not_enough_diamond"), dialogMessage());
		Launcher.tap("Dialog(Clone)/Yes");
		Assert.True(until(() => find<DiamondStore>() != null));
		Assert.Equal(50, User.main.diamonds);

		User.main.diamonds = 150;
		relaunch();
		Launcher.tap("Crystal Rain/Locked/Unlock");
		// At 150 diamonds the 100-diamond price is confirmed and deducted, and the song starts.
		Assert.Equal("Unlock this song for 100 diamonds?", dialogMessage());
		Launcher.tap("Dialog(Clone)/Yes");
		Assert.Equal(50, User.main.diamonds);
		Assert.True(until(() => find<GameManager>() != null));

		// The bought song stays unlocked.
		relaunch();
		Assert.True(row("Crystal Rain").buttonPlay.activeInHierarchy);
		Assert.False(row("Crystal Rain").btnUnlock.activeInHierarchy);
	}

	[Fact]
	public void starLockedSongUnlocksByDiamondsAndPlays()
	{
		start();
		Launcher.tap(NEON + "/Locked/Unlock");
		// The unlock dialog for a star-locked song asks 100. Paying with no diamonds shows
		// not_enough_diamond, and No leaves the unlock dialog open for the next attempt.
		Assert.True(until(() => find<DialogUnlockSong>() != null && find<DialogUnlockSong>().textPrice.text == "100"));
		Launcher.tap("DialogUnlockSong/Pay");
		Assert.Equal(LeanLocalization.GetTranslationText("not_enough_diamond"), dialogMessage());
		Launcher.tap("Dialog(Clone)/No");

		User.main.diamonds = 100;
		Launcher.tap("DialogUnlockSong/Pay");
		// With exactly 100 diamonds the payment goes through and leaves 0.
		Assert.Equal(0, User.main.diamonds);
		Assert.True(until(() => find<GameManager>() != null));
		relaunch();
		Assert.True(row(NEON).buttonPlay.activeInHierarchy);
	}

	[Fact]
	public void adTrialOfAStarLockedSongCountsDownAndRelocks()
	{
		IronSourceStandIn.makeRewardedVideoAvailable();
		start();
		Launcher.tap(NEON + "/Locked/Unlock");
		// The tap is retried until the WatchAd button can be hit.
		Assert.True(until(() => Launcher.tap("DialogUnlockSong/WatchAd")));
		Assert.True(until(() => find<DialogSongRewarded>() != null && find<DialogSongRewarded>().textSongTitle.text == NEON));
		SongHolder neon = row(NEON);
		Assert.True(neon.buttonPlay.activeInHierarchy);
		EngineLoop.run(1);
		// One second after unlocking, the countdown reads 29:5x, counting down from 30 minutes.
		Assert.StartsWith("29:5", neon.textCountdown.text);

		// A trial started 30 minutes less 2 s ago runs out on screen.
		PlayerPrefs.SetString("30mins_unlocked_" + NEON, DateTime.Now.AddMinutes(-30).AddSeconds(2).ToString());
		relaunch();
		neon = row(NEON);
		Assert.True(neon.buttonPlay.activeInHierarchy);
		// When the trial runs out, Play hides, Unlock returns and the countdown is hidden. A
		// further relaunch keeps the song locked.
		Assert.True(until(() => !neon.buttonPlay.activeInHierarchy));
		Assert.True(neon.btnUnlock.activeInHierarchy);
		Assert.False(neon.textCountdown.gameObject.activeSelf);
		relaunch();
		Assert.False(row(NEON).buttonPlay.activeInHierarchy);
	}

	[Fact]
	public void newSongGlowGoesAfterOnePlay()
	{
		start();
		Assert.True(row("Night Pulse").bgNewSong.gameObject.activeSelf);
		Launcher.tap("Night Pulse/Play");
		Assert.True(until(() => find<GameManager>() != null));
		relaunch();
		Assert.False(row("Night Pulse").bgNewSong.gameObject.activeSelf);
	}

	[Fact]
	public void newSongStatesMoveOnlyFromUnplayedToPlayed()
	{
		SongData song = new SongData { songId = "new", isNewSong = true };
		// Marking a song played that was never installed does not install it. setUnplayed then
		// installs it as unplayed, and once it is played a later setUnplayed cannot return it to
		// unplayed.
		SongHelper.setPlayedForNewSong(song);
		Assert.False(SongHelper.isNewSongInstalled(song));
		SongHelper.setUnplayedForNewSong(song);
		Assert.True(SongHelper.isNewSongInstalled(song));
		Assert.False(SongHelper.isNewSongPlayed(song));
		SongHelper.setPlayedForNewSong(song);
		SongHelper.setUnplayedForNewSong(song);
		Assert.True(SongHelper.isNewSongPlayed(song));
	}

	[Fact]
	public void starSongsUnlockByStarsScoreOrDiamondFlagAdSongsOnlyByAds()
	{
		User.main.stars = 2;
		// Two stars and a score on another song leave Neon Drive locked, while the ad song still
		// only offers Watch.
		Score.saveScore("Songs/sky_runner.json", 10, 1);
		start();
		Assert.False(row(NEON).buttonPlay.activeInHierarchy);
		Assert.True(row(NEON).btnUnlock.activeInHierarchy);
		Assert.True(row("Sky Runner").btnWatchAds.activeInHierarchy);

		// With three stars the song unlocks.
		User.main.stars = 3;
		relaunch();
		Assert.True(row(NEON).buttonPlay.activeInHierarchy);

		// Each later case starts from wiped PlayerPrefs and sets one other source of unlock: a
		// saved score for the song itself, then the local unlock list for ad songs.
		PlayerPrefs.DeleteAll();
		Score.saveScore("Songs/neon_drive.json", 10, 1);
		relaunch();
		Assert.True(row(NEON).buttonPlay.activeInHierarchy);

		PlayerPrefs.DeleteAll();
		SongHelper.unlockAdSongsInLocal(new List<string> { NEON });
		relaunch();
		Assert.True(row(NEON).buttonPlay.activeInHierarchy);
	}

	[Fact]
	public void unsetSongPriceFallsBackToTheRemotePrice()
	{
		// This is set before useRemoteConfig, so Dispose restores the config even if an assertion
		// fails.
		configChanged = true;
		useRemoteConfig("{\"song_unlock_price\": 7}");
		start();
		SongHolder crystal = row("Crystal Rain");
		Text label = crystal.btnUnlock.GetComponentInChildren<Text>();
		// A price of 0 shows the remote song_unlock_price, 7. A set price of 5 wins once updateUI
		// runs, and the finally block puts 0 back.
		Assert.Equal("7", label.text);
		crystal.songData.price = 5;
		try {
			crystal.updateUI();
			Assert.Equal("5", label.text);
		} finally {
			crystal.songData.price = 0;
		}
	}
}
