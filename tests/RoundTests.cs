/*
 * Checks a round from the inside: autoplayed scoring, stars and the final speed-up, the fall that
 * brings the summary, theme 2's trail and sky tint, a track laid out from a written note file, the
 * perfect window and combo levels, and the checkpoint percentages. Several tests reach private
 * fields and methods by name through set, get and call. Combos records the level of every
 * ComboGainEvent while it is registered with the static EventManager, so it must be disposed
 * before other tests can reach it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LanreTec;
using MusicTwist;
using MusicTwist.JumpingBall;
using MusicTwist.UI;
using UnityEngine;
using Xunit;

public class RoundTests : GameTest, IDisposable
{
	/// <summary>The song and mode are static: back to the start's (no song, normal mode).</summary>
	public void Dispose()
	{
		set(null, "songData", null);
		GameManager.setGameMode(GameManager.MODE_NOMAL);
	}

	internal sealed class Combos : EventListener<ComboGainEvent>, IDisposable
	{
		public readonly List<int> levels = new List<int>();

		public Combos()
		{
			EventManager.AddListener(this);
		}

		public void OnEvent(ComboGainEvent e)
		{
			levels.Add(e.combo);
		}

		public void Dispose()
		{
			EventManager.RemoveListener(this);
		}
	}

	[Fact]
	public void autoplayedRoundScoresPerfectsEarnsStarsAndSpeedsUpAtTheEnd()
	{
		start(true);
		using (Combos combos = new Combos()) {
			GameManager gm = play();
			Assert.True(until(() => gm.getCheckpoint() == 1));
			Assert.Equal("Stars 1/3", gm.canvasManager.starsText.text);
			Assert.Equal(5f, GameManager.gameSpeed);
			Assert.True(until(() => GameManager.gameSpeed > 5.5f));
			// 35 perfect landings: a point each and k + 1 for the k-th perfect in a row.
			Assert.Equal("Perfect x35", gm.comboDirector.comboText.text);
			// 35 + (2 + … + 36) = 35 + 665 = 700.
			Assert.Equal(35 + Enumerable.Range(2, 35).Sum(), gm.canvasManager.getPoint());
			Assert.Equal(new[] { 1, 2, 3 }, combos.levels);
			Assert.Equal("Stars 3/3", gm.canvasManager.starsText.text);
			// 6 is the starting speed of 5 raised by the 20% that the finish shows.
			Assert.Equal(6f, GameManager.gameSpeed, 3);
			EndlessCheckPoint finish = gm.completionPoint.GetComponent<EndlessCheckPoint>();
			Assert.Equal("ENDLESS MODE", finish.titleText.text);
			Assert.Equal("Speed +20%", finish.contentText.text);
			Assert.Equal(100, gm.getCompleteNotePercent());
		}
	}

	[Fact]
	public void missedJumpEndsTheRoundWithTheSummary()
	{
		start();
		GameManager gm = play();
		// Without autoplay or taps, the round is still on after 1 s; the ball then falls.
		EngineLoop.run(1);
		Assert.True(GameManager.isPlaying);
		Assert.True(until(() => find<SummaryScene>() != null));
		Assert.False(GameManager.isPlaying);
		Assert.False(gm.player.ballMesh.activeSelf);
		EngineLoop.step();
		Assert.Equal("0%", find<SummaryScene>().textPercent.text);
		SkyBackground sky = find<SkyBackground>();
		// After the fall the sky shows its out-of-game colours.
		Assert.Equal(sky.outGameColors.top, sky.top.color);
	}

	[Fact]
	public void theme2TrailsAPerfectStreakAndTintsTheSky()
	{
		start(true);
		// Loaded as Play does with theme 2 (set there, a late remote config fetch could set the theme back).
		set(null, "songData", SongData.loadSongList()[0]);
		GameManager.setGameMode(GameManager.MODE_NOMAL);
		EngineLoop.loadScene("TwistTheBall-PlatformJumper/Scene/TwistTheme2");
		GameManager gm = startBall();
		Theme2Director director = find<Theme2Director>();
		SkyBackground sky = find<SkyBackground>();
		Assert.Contains(director.runtimeColors, c => c.top.Equals(sky.top.color));
		Assert.True(until(() => director.liveBallTrail.activeSelf));
		Assert.False(gm.player.enableTheme1BallTrail);
		// A jump that is not perfect ends the streak's trail; the next streak uses the copy.
		EventManager.TriggerEvent(new PlayerJumpingEvent(1, false));
		Assert.False(director.liveBallTrail.activeSelf);
		Assert.True(gm.player.enableTheme1BallTrail);
		Transform copy = gm.player.transform.Find("LiveBallTrail(Clone)");
		Assert.True(until(() => copy.gameObject.activeSelf));
		Assert.False(director.liveBallTrail.activeSelf);
		Assert.True(until(() => sky.top.color.Equals(director.comboColors[0].top)));

		gm.player.lockTouch();
		Assert.True(until(() => find<SummaryScene>() != null));
		Assert.Equal(sky.outGameColors.top, sky.top.color);
		Assert.False(copy.gameObject.activeSelf);
		Assert.True(gm.player.enableTheme1BallTrail);
	}

	[Fact]
	public void rapidRunsLaneStepsAndShrinkingExpansionsOfATrack()
	{
		// Gaps 0.5, 0.1, 0.1, 0.5, 0.1 (alone), 0.5, then 0.2 and 0.6 by turns.
		List<float> times = new List<float> { 1, 1.5f, 1.6f, 1.7f, 2.2f, 2.3f, 2.8f };
		while (times.Count < 31) times.Add(times[times.Count - 1] + (times.Count % 2 == 1 ? 0.2f : 0.6f));
		// Times are written with the invariant culture, so a locale with comma decimals cannot
		// break the JSON.
		string notes = string.Join(",", times.Select(t => "{\"time\": " + t.ToString(CultureInfo.InvariantCulture) + "}"));
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "track.json"), "{\"duration\": 30, \"tracks\": [{\"notes\": [" + notes + "]}]}");
		start();
		set(null, "songData", new SongData { songId = "Track", file = "track.json", mp3 = "none.mp3", isEncrypted = true, EMThreshold = 0.15f });
		GameManager.setGameMode(GameManager.MODE_NOMAL);
		EngineLoop.loadScene("TwistTheBall-PlatformJumper/Scene/TwistTheme1");
		GameManager gm = find<GameManager>();
		// Only runs of two or more gaps under the threshold are rapid runs.
		Assert.Equal(new List<int> { 1, 2 }, get<List<int>>(gm, "EMPlatformIndexes"));
		set(gm, "decrementPerPlatformHead", 0.05f);
		set(gm, "decrementPerPlatformTail", 0.05f);
		set(gm, "minExpansionLength", 0.2f);
		// The decrements and minimum length were set before these six seconds, in which the
		// platforms are built.
		EngineLoop.run(6);

		Dictionary<int, PlatformData> data = get<Dictionary<int, PlatformData>>(gm, "platformNoteMapping");
		Func<int, Transform> platform = k => gm.transform.Find(k.ToString());
		Func<int, float> near = k => platform(k).position.z - platform(k).GetChild(0).localScale.z / 2;
		Func<int, float> far = k => platform(k).position.z + platform(k).GetChild(0).localScale.z / 2;
		int mirrored = 0, k = 5;
		// Starts at platform 5 and walks on until no platform with the next number exists.
		for (; platform(k) != null; k++) {
			int note = data[k].noteIndex;
			float gap = times[note] - times[note - 1];
			// Gaps under the threshold give the rapid platform, which has no continue head.
			Assert.Equal(gap < 0.15f, platform(k).Find("Cube1") == null);
			if (gap >= 0.15f) {
				// Example: note 6 has a 0.5 s gap, with head max(0.6 − 0.25, 0.2) = 0.35 and tail
				// max(0.4 − 0.25, 0.2) = 0.2, so its length is 0.5 × 5 + 0.35 + 0.2 = 3.05. From
				// note 9 on, both head and tail sit at the 0.2 minimum.
				float head = Mathf.Max(0.6f - 0.05f * (note - 1), 0.2f), tail = Mathf.Max(0.4f - 0.05f * (note - 1), 0.2f);
				Assert.Equal(gap * 5 + head + tail, platform(k).GetChild(0).localScale.z, 3);
			}
			// Consecutive platforms are always exactly one lane apart.
			Assert.Equal(1, Mathf.Abs(data[k].distanceChannel - data[k - 1].distanceChannel));
			// A lane step that would land next to the platform two back on its lane is mirrored.
			if (k > 6 && far(k - 2) + 0.8f > near(k)) {
				mirrored++;
				Assert.NotEqual(data[k - 2].distanceChannel, data[k].distanceChannel);
			}
		}
		// More than 20 platforms and at least 5 mirrored steps; if the check fails, the message
		// gives both counts.
		Assert.True(k > 20 && mirrored >= 5, k + " platforms, " + mirrored + " close");
		// A rapid run steps one way, one step more after it, then one back.
		int[] steps = Enumerable.Range(6, 4).Select(p => data[p].direction).ToArray();
		Assert.Equal(new[] { steps[0], steps[0], steps[0], -steps[0] }, steps);
	}

	[Fact]
	public void perfectWindowAndComboLevels()
	{
		start();
		Launcher.tap("Emotional EDM/Play");
		Assert.True(until(() => find<GameManager>() != null));
		GameManager gm = find<GameManager>();
		// Puts platform 20's perfect spot at z 50.
		get<Dictionary<int, float>>(gm, "comboPositionMapping")[20] = 50;
		Func<float, bool> jump = z => {
			gm.player.transform.position = new Vector3(0, -3, z);
			return (bool)call(gm, "checkComboxNormalMode", 20);
		};
		// Offsets of ±0.29 are perfect and ±0.31 are not, so the window's edge lies between 0.29
		// and 0.31 on both sides.
		Assert.True(jump(50.29f));
		Assert.True(jump(49.71f));
		Assert.Equal("Perfect x2", gm.comboDirector.comboText.text);
		// The first and second perfects in a row add 2 and 3.
		Assert.Equal(2 + 3, gm.canvasManager.getPoint());
		Assert.False(jump(50.31f));
		Assert.Equal("", gm.comboDirector.comboText.text);
		Assert.True(jump(50));
		Assert.False(jump(49.69f));
		Assert.True(jump(50));
		// Platform 21 has no mapped spot, so the jump is never perfect and the streak ends.
		Assert.False((bool)call(gm, "checkComboxNormalMode", 21));
		Assert.Equal("", gm.comboDirector.comboText.text);

		Theme1Director director = find<Theme1Director>();
		SkyBackground sky = find<SkyBackground>();
		using (Combos combos = new Combos()) {
			List<int> at = new List<int>();
			for (int i = 1; i <= 31; i++) {
				jump(50);
				if (combos.levels.Count > at.Count) at.Add(i);
			}
			// New levels come at the 5th, 15th and 30th perfect of the new streak; at level 3 the
			// sky takes the third combo colour.
			Assert.Equal(new[] { 5, 15, 30 }, at);
			Assert.Equal(director.comboColors[2].top, sky.top.color);
			jump(52);
			// The miss at z 52 sends level 0, and the sky goes back to a runtime colour.
			Assert.Equal(new[] { 1, 2, 3, 0 }, combos.levels);
			Assert.Contains(director.runtimeColors, c => c.top.Equals(sky.top.color));
		}
	}

	[Fact]
	public void checkpointPercentsFollowTheNoteTimes()
	{
		start();
		Launcher.tap("Emotional EDM/Play");
		Assert.True(until(() => find<GameManager>() != null));
		GameManager gm = find<GameManager>();
		// Notes 5, 11 (checkpoint 1) and 34 (the last) are at 4.9, 7.8 and 21.7 s.
		Func<int, int, int, string> percents = (note, checkpoint, lap) => {
			set(gm, "comingNoteIndex", note);
			set(gm, "checkpoint", checkpoint);
			set(gm, "endlessLap", lap);
			return gm.getCompleteNotePercent() + " " + gm.getPercentToNextCheckPoint();
		};
		// The expected values are note times as shares of 21.7 s, rounded down: 4.9/21.7 ≈ 22.6%
		// gives 22, (7.8 − 4.9)/21.7 ≈ 13.4% gives 13, and 7.8/21.7 ≈ 35.9% gives 35.
		Assert.Equal("0 35", percents(0, 0, 0));
		Assert.Equal("22 13", percents(5, 0, 0));
		Assert.Equal("35 1", percents(11, 0, 0));
		// At the last note the completion stays 99 until the third checkpoint counts; in a later
		// endless lap it is 100 at any note.
		Assert.Equal("99 1", percents(34, 2, 0));
		Assert.Equal("100 0", percents(34, 3, 0));
		Assert.Equal("100 0", percents(5, 3, 1));
	}
}
