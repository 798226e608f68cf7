/*
 * Offers two ways to open a locked song: pay diamonds for a lasting unlock, or watch a rewarded ad
 * for a 30-minute one. setData must run first, because the price and the song id come from the
 * song it stores. setCallback supplies the handler that each success path calls with "diamond" or
 * "ad", after the dialog scene starts unloading.
 */
using System;
using Lean.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// Scene DialogUnlockSong for a star-locked song: pay diamonds (callback "diamond") or watch an
	/// ad for a 30-minute trial (callback "ad").
	/// </summary>
	public class DialogUnlockSong : MonoBehaviour
	{
		public const string SCENE = "TwistTheBall-PlatformJumper/Scene/DialogUnlockSong";

		public Text textSongTitle;
		public Text textPrice;

		SongData songData;
		Action<string> onUnlocked;

		public void setData(SongData songData)
		{
			this.songData = songData;
			textSongTitle.text = songData.title;
			textPrice.text = getPrice().ToString();
		}

		public void setCallback(Action<string> onUnlocked)
		{
			this.onUnlocked = onUnlocked;
		}

		int getPrice()
		{
			// A song price of 0 or less falls back to the remote-config price; for example, price
			// 0 with a configured 50 charges 50.
			return songData.price > 0 ? songData.price : RemoteConfig.getInstance().getConfigSongUnlockPrice();
		}

		public void onClickPayDiamonds()
		{
			SoundManager.playSoundOnClick();
			int price = getPrice();
			// When the player is short of diamonds, nothing is charged, and the dialog's second
			// button opens the diamond store.
			if (User.main.diamonds < price) {
				DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("not_enough_diamond"), LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes"))
					.setOnButton2Click(SongHolder.openDiamondStore);
				return;
			}
			Diamond.init();
			Diamond.updateUserDiamond(-price);
			SongHelper.setUnlockedByDiamond(songData.songId);
			DiamondUIDirector.updateAllObjects();
			close();
			onUnlocked("diamond");
		}

		public void onClickWatchAd()
		{
			SoundManager.playSoundOnClick();
			if (AdsService.checkRewardVideoIncludeErrorDialog()) {
				FindObjectOfType<AdsService>().ShowRewardedVideo("song_trial", (result) => {
					SongHelper.setUnlocked30Mins(songData.songId);
					close();
					onUnlocked("ad");
				});
			}
		}

		public void onClickClose()
		{
			SoundManager.playSoundOnClick();
			close();
		}

		void close()
		{
			SceneManager.UnloadSceneAsync(SCENE);
		}
	}
}
