/*
 * Drives whole rounds to the summary that follows them and checks where its buttons lead: Restart
 * replays the song, Continue spends diamonds at a doubling price and resumes at the last star, and
 * Home returns to the songbook, the endless row or the challenge scene with the new best or
 * record. A tried shop ball instead ends at a buy dialog. Rounds either run under autoplay,
 * started with start(true), or stop getting taps so that the ball falls. Dispose puts back the
 * static song, mode, challenge and test-ball state that rounds change, because xUnit makes a new
 * instance for each test and disposes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lean.Localization;
using MusicTwist;
using MusicTwist.JumpingBall;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AfterRoundTests : GameTest, IDisposable
{
	/// <summary>
	/// Song file path that keys the stored best score and stars checked after rounds.
	/// </summary>
	const string EDM = "Songs/emotional_edm.json";

	public void Dispose()
	{
		ChallengeScene.challengeData = null;
		GameManager.testBall = false;
		set(null, "songData", null);
		GameManager.setGameMode(GameManager.MODE_NOMAL);
	}

	/// <summary>
	/// Waits for the summary, then steps one more frame so the summary has run once before the
	/// caller reads its texts.
	/// </summary>
	static SummaryScene summary()
	{
		Assert.True(until(() => find<SummaryScene>() != null));
		EngineLoop.step();
		return find<SummaryScene>();
	}

	/// <summary>Autoplay until the checkpoint star, then nobody taps until the ball falls.</summary>
	static SummaryScene fallAfterTheStar(GameManager gm, int star, int morePoints = 0)
	{
		// Also stops waiting if the summary shows first, so a fall before the star fails on the
		// next line instead of waiting on; the equality also fails if autoplay got past the star.
		Assert.True(until(() => gm.getCheckpoint() >= star || find<SummaryScene>() != null));
		Assert.Equal(star, gm.getCheckpoint());
		// morePoints keeps autoplay scoring past the star; with 10, the score at the fall is at
		// least 10 above the score seen at the star.
		int points = gm.canvasManager.getPoint() + morePoints;
		Assert.True(until(() => gm.canvasManager.getPoint() >= points));
		gm.player.lockTouch();
		return summary();
	}

	/// <summary>A player's taps: once on each platform, when the jump lands on the next one.</summary>
	static void tapAlong(GameManager gm, Func<bool> done)
	{
		// Name of the platform last tapped from, so each platform gets at most one tap however
		// many frames the ball stays over it.
		string tapped = null;
		until(() => {
			if (done()) return true;
			Transform ball = gm.player.transform;
			Dictionary<int, PlatformData> lanes = get<Dictionary<int, PlatformData>>(gm, "platformNoteMapping");
			// Casts up to 10 units straight down in the ball's own frame; a hit counts only on a
			// platform's Cube0 whose parent is named by its platform number.
			foreach (RaycastHit hit in Physics.RaycastAll(ball.position, ball.TransformDirection(Vector3.down), 10)) {
				int id;
				Transform on = hit.transform.parent;
				if (hit.transform.name != "Cube0" || !int.TryParse(on.name, out id) || on.name == tapped) continue;
				Transform next = gm.transform.Find((id + 1).ToString());
				// No tap is needed when there is no next platform yet or it lies on the same lane
				// (equal distanceChannel).
				if (next == null || lanes[id + 1].distanceChannel == lanes[id].distanceChannel) continue;
				// Taps once the jump, which covers gameSpeed × animationTime in z, would land 0.2
				// past the next platform's near edge (its centre minus half its first child's
				// length). With speed 5 and 0.4 s, for example, a ball at z 10 taps once that edge
				// is under 11.8.
				if (ball.position.z + GameManager.gameSpeed * gm.player.animationTime > next.position.z - next.GetChild(0).localScale.z / 2 + 0.2f) {
					tapped = on.name;
					Launcher.tap("screen");
				}
			}
			return false;
		});
	}

	[Fact]
	public void summaryKeepsTheBestScoreAndStarsAndRestartPlaysTheSongAgain()
	{
		start(true);
		GameManager gm = play();
		SummaryScene end = fallAfterTheStar(gm, 1);
		int first = gm.canvasManager.getPoint();
		// After the first round, the score and the best are equal and one of three stars shows.
		Assert.Equal(first + " " + first + " 1/3", end.textScore.text + " " + end.textBest.text + " " + end.textStars.text);
		Assert.Equal(1, User.main.stars);

		Assert.True(Launcher.tap("Summary/Restart"));
		EngineLoop.step();
		Assert.Null(find<SummaryScene>());
		Assert.Equal("Stars 0/3", gm.canvasManager.starsText.text);
		Assert.Equal(0, gm.getCheckpoint());
		Assert.True(Launcher.tap("screen"));
		Assert.True(until(() => SoundManager.instance.isPlaying()));
		// The music starts again from 0 s, not from where the first round stopped.
		Assert.Equal(0, SoundManager.instance.currentMp3Time());
		end = fallAfterTheStar(gm, 2);
		int best = gm.canvasManager.getPoint();
		Assert.Equal(best + " 2/3", end.textBest.text + " " + end.textStars.text);
		// Only the star above the song's best is new to the user.
		Assert.Equal(2, User.main.stars);
		Assert.Equal(best, Score.loadBestScore(EDM));
		Assert.Equal(2, Score.loadBestStars(EDM));
	}

	[Fact]
	public void continueAfterAFallResumesAtTheStarWithTheMusicSoughtBack()
	{
		User.main.diamonds = 25;
		start(true);
		GameManager gm = play();
		SummaryScene end = fallAfterTheStar(gm, 1, 10);
		Assert.Equal("10 diamonds", end.textContinuePrice.text);
		int diamonds = User.main.diamonds;
		Assert.True(Launcher.tap("Summary/Continue"));
		EngineLoop.run(1.5f);
		Assert.Null(find<SummaryScene>());
		Assert.Equal(diamonds - 10, User.main.diamonds);
		// Continue takes the score back to the one saved at the star and drops the points earned
		// after it.
		Assert.Equal(get<int>(gm, "checkpointScore"), gm.canvasManager.getPoint());
		// Play resumes at note 12 (8.4 s) after the star's note: the music goes back 2 s less the 0.4 s latency.
		Assert.Equal(6.8f, SoundManager.instance.currentMp3Time(), 3);
		Assert.Equal("38%", gm.canvasManager.progressText.text);
		SkyBackground sky = find<SkyBackground>();
		// The sky leaves the out-of-game colours of the summary for one of the theme's runtime
		// colours.
		Assert.Contains(find<Theme1Director>().runtimeColors, c => c.top.Equals(sky.top.color));

		Assert.True(Launcher.tap("screen"));
		Assert.True(until(() => SoundManager.instance.isPlaying()));
		Assert.True(GameManager.isPlaying);
		Assert.Equal(12, get<Dictionary<int, PlatformData>>(gm, "platformNoteMapping")[get<int>(gm, "platformRollingOn")].noteIndex);
	}

	[Fact]
	public void continueWithTooFewDiamondsShowsTheDialogAndTheRoundStaysEnded()
	{
		// Nine diamonds are one short of the first price of 10, so Continue shows a dialog, spends
		// nothing and keeps the price.
		User.main.diamonds = 9;
		start();
		play();
		summary();
		Assert.True(Launcher.tap("Summary/Continue"));
		EngineLoop.run(1.5f);
		Assert.Equal(LeanLocalization.GetTranslationText("not_enough_diamond"), dialogMessage());
		Assert.NotNull(find<SummaryScene>());
		Assert.False(GameManager.isPlaying);
		Assert.Equal(9, User.main.diamonds);
		Assert.Equal(10, Diamond.getDiamondNeedContinue());
	}

	[Fact]
	public void continuePriceDoublesUpToTheLimitAndRestartResetsIt()
	{
		// 70 is exactly 10 + 20 + 40, so three continues leave 0 diamonds.
		User.main.diamonds = 70;
		start();
		GameManager gm = play();
		// Without autoplay each resumed round falls again; each continue doubles the price on the
		// next summary.
		foreach (int price in new[] { 10, 20, 40 }) {
			SummaryScene end = summary();
			Assert.True(end.buttonContinue.activeSelf);
			Assert.Equal(price + " diamonds", end.textContinuePrice.text);
			Launcher.tap("Summary/Continue");
			EngineLoop.run(1.5f);
			Launcher.tap("screen");
		}
		Assert.Equal(0, User.main.diamonds);
		SummaryScene last = summary();
		// After the remote limit of three continues, both the paid button and the ad button are
		// hidden.
		Assert.Equal(3, RemoteConfig.getInstance().getMaxTimeContinue());
		Assert.False(last.buttonContinue.activeSelf);
		Assert.False(last.buttonContinueAd.activeSelf);
		Launcher.tap("Summary/Restart");
		EngineLoop.step();
		Launcher.tap("screen");
		Assert.Equal(10, Diamond.getDiamondNeedContinue());
		Assert.Equal(0, gm.timeContinue);
	}

	[Fact]
	public void homeShowsTheSongbookWithTheSongsBestStars()
	{
		// Stored before start, so the summary's best stays 30, and the songbook shows two stars
		// for this song.
		Score.saveScore(EDM, 30, 2);
		start();
		play();
		Assert.Equal("30", summary().textBest.text);
		Assert.True(Launcher.tap("Summary/Home"));
		Assert.True(until(() => find<SongHolder>() != null));
		Transform stars = UnityEngine.Object.FindObjectsOfType<SongHolder>().First(h => h.songData.file == EDM).starLevel;
		Assert.True(stars.gameObject.activeInHierarchy);
		// starLevel's first three children are the star icons; a set sprite marks an earned star.
		Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(i => stars.GetChild(i).GetComponent<Image>().sprite != null));
	}

	[Fact]
	public void endlessRoundsBestScoreShowsOnTheEndlessRow()
	{
		start();
		Assert.True(Launcher.tap("Endless/Play"));
		Assert.True(until(() => find<GameManager>() != null));
		GameManager gm = find<GameManager>();
		EngineLoop.run(1);
		Launcher.tap("screen");
		// Plays by hand until 8 points, then stops tapping so the ball falls; endless rounds offer
		// no continue.
		tapAlong(gm, () => gm.canvasManager.getPoint() >= 8);
		SummaryScene end = summary();
		Assert.False(end.buttonContinue.activeSelf);
		string score = end.textScore.text;
		Assert.True(int.Parse(score) >= 8);
		Assert.True(Launcher.tap("Summary/Home"));
		Assert.True(until(() => find<SongHolderEndless>() != null));
		Assert.Equal(score, find<SongHolderEndless>().textBestScore.text);
	}

	[Fact]
	public void challengeSongPlayedToItsEndReturnsWithTheRecord()
	{
		start(true);
		// Opens the challenge scene directly; until keeps retrying the tap until a Play3 button
		// exists.
		SceneManager.LoadSceneAsync(AfterRoundScenes.CHALLENGE_SCENE);
		Assert.True(until(() => Launcher.tap("Play3")));
		Assert.True(until(() => find<GameManager>() != null));
		EngineLoop.run(1);
		Launcher.tap("screen");
		GameManager gm = find<GameManager>();
		// Autoplay takes the song to its completion point; in the next lap nobody taps.
		Assert.True(until(() => gm.comboDirector.comboText.text != ""));
		GameSystem.instance.isAutoplay = false;
		SummaryScene end = summary();
		Assert.Equal("100%", end.textPercent.text);
		int score = gm.canvasManager.getPoint();
		Assert.True(Launcher.tap("Summary/Home"));
		Assert.True(until(() => find<ChallengeScene>() != null));
		EngineLoop.step();
		Assert.Equal(score, ChallengeScene.challengeData.myRecord.score3);
		Assert.Equal(123, ChallengeScene.challengeData.completion);
		ChallengeScene scene = find<ChallengeScene>();
		Assert.Equal(score + " 100%", scene.textScores[2].text + " " + scene.textCompletions[2].text);
	}

	[Fact]
	public void challengeSlotsKeepTheBestScoreAndRaiseTheCompletion()
	{
		start();
		Launcher.tap("Emotional EDM/Play");
		Assert.True(until(() => find<GameManager>() != null));
		GameManager gm = find<GameManager>();
		// gobackToChallengeScene writes into this data, which the lambda reads back after each
		// call.
		ChallengeData challenge = ChallengeScene.challengeData = ChallengeHelper.loadChallengeData();
		// Sets the static song, the score and whether the completion point was collected, as a
		// round's end would, then reports the three slot scores and the completion.
		Func<SongData, int, bool, string> back = (song, score, finished) => {
			set(null, "songData", song);
			gm.canvasManager.setPoint(score);
			set(gm, "isCompletionPointCollected", finished);
			GameManager.gobackToChallengeScene(gm);
			MyRecord r = challenge.myRecord;
			return r.score1 + " " + r.score2 + " " + r.score3 + " " + challenge.completion;
		};
		// Traced: slot 1 gets 40 and completion 1; slot 2 makes it 12; a lower 10 keeps slot 1 at
		// 40; an unfinished 50 fills slot 3 but completion stays 12; finishing slot 3 with 20
		// keeps 50 and gives 123.
		Assert.Equal("40 0 0 1", back(challenge.song1, 40, true));
		Assert.Equal("40 30 0 12", back(challenge.song2, 30, true));
		Assert.Equal("40 30 0 12", back(challenge.song1, 10, true));
		Assert.Equal("40 30 50 12", back(challenge.song3, 50, false));
		Assert.Equal("40 30 50 123", back(challenge.song3, 20, true));
		// A fresh load shows the record was saved, not only changed in memory.
		ChallengeData cached = ChallengeHelper.loadChallengeData();
		Assert.Equal("50 123", cached.myRecord.score3 + " " + cached.completion);
	}

	[Fact]
	public void triedBallReturnsToTheShopWithTheBuyDialog()
	{
		User.main.diamonds = 150;
		start();
		Assert.True(Launcher.tap("Shop"));
		EngineLoop.run(0.5f);
		// Trying Ball1 opens a round with that ball; after the start tap, the round ends and a buy
		// dialog replaces the game.
		Assert.True(Launcher.tap("Ball1"));
		Assert.True(until(() => find<GameManager>() != null));
		EngineLoop.run(1);
		Launcher.tap("screen");
		Assert.True(until(() => dialogMessage() == "Buy this ball for 100 diamonds?"));
		Assert.Null(find<GameManager>());
		Assert.True(Launcher.tap("Dialog(Clone)/Yes"));
		// Yes spends 100 of the 150 diamonds and makes ball 1 the current ball.
		Assert.Equal(50, User.main.diamonds);
		Assert.Equal(1, BallHelper.getCurrentBall());
		Assert.Equal("In use", find<ShopScript>().ballLabels[1].text);
	}
}
