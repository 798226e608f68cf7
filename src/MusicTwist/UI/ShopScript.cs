using System;
using DG.Tweening;
using Lean.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The ball shop panel of the songbook: owned balls are put in use, others are tried in a round
	/// (GameManager.testBall) and offered for diamonds after it; also the ad-free item.
	/// </summary>
	public class ShopScript : MonoBehaviour
	{
		public int[] ballIds = { 0, 1, 2, 3 };
		public int[] ballPrices = { 0, 100, 200, 300 };
		public Text[] ballLabels;
		public GameObject content;
		public GameObject itemNoAds;

		int triedBall = -1;

		void OnEnable()
		{
			if (IAPManager.isUnlockAds()) {
				removeItemNoAds();
			}
			updateUI();
			startAppearanceEffect(null);
		}

		public void updateUI()
		{
			for (int i = 0; i < ballIds.Length; i++) {
				if (ballIds[i] == BallHelper.getCurrentBall()) {
					ballLabels[i].text = "In use";
				} else {
					ballLabels[i].text = BallHelper.isBallOwned(ballIds[i]) ? "Use" : "Try (" + ballPrices[i] + ")";
				}
			}
		}

		/// <summary>
		/// An owned ball is put in use; another is tried in a round of the first free song.
		/// </summary>
		public void onClickBall(int index)
		{
			SoundManager.playSoundOnClick();
			if (BallHelper.isBallOwned(ballIds[index])) {
				BallHelper.setCurrentBall(ballIds[index]);
				updateUI();
				return;
			}
			SongData song = SongData.loadSongList().Find(s => s.type != "ads" && s.type != "diamonds" && s.starsToUnlock <= 0);
			triedBall = index;
			if (SongPreviewer.instance != null) {
				SongPreviewer.instance.stop();
			}
			SongHelper.loadSong(song, () => {
				GameManager.testBall = true;
				GameManager.testBallID = ballIds[index];
				GameManager.songData = song;
				GameManager.setGameMode(GameManager.MODE_NOMAL);
				startDisappearanceEffect(() => {
					string ingameScene = GameSystem.currentTheme == GameSystem.THEME.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2";
					SceneManager.LoadSceneAsync(ingameScene, LoadSceneMode.Additive);
				});
			});
		}

		public void onClickClose()
		{
			SoundManager.playSoundOnClick();
			startDisappearanceEffect(() => gameObject.SetActive(false));
		}

		public void onClickNoAds()
		{
			IAPManager.getInstance().OnPurchaseClicked(IAPManager.AD_FREE_PRODUCT_ID);
		}

		public void removeItemNoAds()
		{
			if (itemNoAds != null) {
				itemNoAds.SetActive(false);
			}
		}

		/// <summary>
		/// The shop returns after a ball trial.
		/// </summary>
		public void appearFromInGame(Action onDone)
		{
			updateUI();
			startAppearanceEffect(onDone);
		}

		/// <summary>
		/// Shows the content and fades it in; the shop object itself stays active during a trial.
		/// </summary>
		public void startAppearanceEffect(Action onDone)
		{
			content.SetActive(true);
			CanvasGroup group = GetComponent<CanvasGroup>();
			group.alpha = 0;
			group.DOFade(1, 0.3f).OnComplete(() => {
				if (onDone != null) onDone();
			});
		}

		public void startDisappearanceEffect(Action onDone)
		{
			GetComponent<CanvasGroup>().DOFade(0, 0.3f).OnComplete(() => {
				content.SetActive(false);
				if (onDone != null) onDone();
			});
		}

		/// <summary>
		/// Offers the tried ball for diamonds; bought, it is owned and put in use.
		/// </summary>
		public void ShowDialogConfirmBuy()
		{
			if (triedBall < 0) {
				return;
			}
			int ballId = ballIds[triedBall];
			int price = ballPrices[triedBall];
			triedBall = -1;
			DialogUtil.showDialog2Buttons("Buy ball", string.Format("Buy this ball for {0} diamonds?", price),
				LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes"))
				.setOnButton2Click(() => {
					if (User.main.diamonds < price) {
						DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("not_enough_diamond"),
							LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes")).setOnButton2Click(SongHolder.openDiamondStore);
						return;
					}
					Diamond.updateUserDiamond(-price);
					BallHelper.setBallOwned(ballId);
					BallHelper.setCurrentBall(ballId);
					DiamondUIDirector.updateAllObjects();
					updateUI();
				});
		}
	}
}
