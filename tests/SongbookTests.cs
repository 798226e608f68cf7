/*
 * Starts the game and checks that the songbook holds one SongHolder per listed song. Emotional EDM
 * is playable, an ads song offers only Watch, and the endless row has song data.
 */
using System.Linq;
using MusicTwist.UI;
using UnityEngine;
using Xunit;

public class SongbookTests : GameTest
{
	[Fact]
	public void startShowsEverySongWithItsLockState()
	{
		start();
		SongHolder[] holders = Object.FindObjectsOfType<SongHolder>();
		Assert.Equal(MusicTwist.SongData.loadSongList().Count, holders.Length);
		SongHolder free = holders.First(h => h.songData.songId == "Emotional EDM");
		Assert.True(free.buttonPlay.activeInHierarchy);
		SongHolder ads = holders.First(h => h.songData.type == "ads");
		Assert.True(ads.btnWatchAds.activeInHierarchy);
		Assert.False(ads.buttonPlay.activeInHierarchy);
		Assert.NotNull(find<SongHolderEndless>().songData);
	}
}
