/*
 * Checks UI helpers: the dialog's opening zoom and fade, TextShrinkDirector cutting a song title
 * that is too long, and the platform test scene's layout of nine platforms.
 */
using System.Linq;
using MusicTwist.UI;
using UnityEngine;
using Xunit;

public class UiHelpersTests : GameTest
{
	[Fact]
	public void dialogZoomsInAndLongTitlesShrink()
	{
		start();
		Launcher.tap("Sky Runner/Watch");
		EngineLoop.step();
		Dialog dialog = find<Dialog>();
		// One step after opening, the dialog is still scaled below 1. Half a second later it is at
		// full scale and full opacity.
		Assert.True(dialog.transform.localScale.x < 1);
		EngineLoop.run(0.5f);
		Assert.Equal(1, dialog.transform.localScale.x, 3);
		Assert.Equal(1, dialog.GetComponent<CanvasGroup>().alpha, 3);

		SongHolder holder = Object.FindObjectsOfType<SongHolder>().First();
		holder.title.text = "A title much longer than the row";
		TextShrinkDirector.updateAllObjects();
		// The title is cut to its first 20 characters, keeping the trailing space.
		Assert.Equal("A title much longer ", holder.title.text);
	}

	[Fact]
	public void platformTestSceneLaysOutNinePlatforms()
	{
		Launcher.registerAll();
		EngineLoop.loadScene("TwistTheBall-PlatformJumper/Scene/TestScene");
		EngineLoop.run(0.5f);
		Launcher.tap("Test");
		Transform[] platforms = find<testScene>().transform.Cast<Transform>().ToArray();
		// The first platform sits at z 0.5, the second is turned 45 degrees and the ninth 270. The
		// ninth platform's first child is stretched to 10 in z and its third child is hidden.
		Assert.Equal(9, platforms.Length);
		Assert.Equal(0.5f, platforms[0].position.z, 3);
		Assert.Equal(45, platforms[1].eulerAngles.z, 1);
		Assert.Equal(270, platforms[8].eulerAngles.z, 1);
		Assert.Equal(10, platforms[8].GetChild(0).localScale.z, 3);
		Assert.False(platforms[8].GetChild(0).GetChild(2).gameObject.activeSelf);
	}
}
