using LanreTec;
using Lean.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The Summary scene, loaded over the ended round: shows the result, keeps the best score and
	/// stars, counts results for rate-us, and offers Continue, Restart and Home.
	/// </summary>
	public class SummaryScene : MonoBehaviour
	{
		public const string SCENE = "TwistTheBall-PlatformJumper/Scene/Summary";
		public const string SONGBOOK_SCENE = "TwistTheBall-PlatformJumper/Scene/Songbook";

		public Text textScore;
		public Text textBest;
		public Text textStars;
		public Text textPercent;
		public Text textDiamonds;
		public Text textContinuePrice;
		public GameObject buttonContinue;
		public GameObject buttonContinueAd;

		GameManager gameManager;

		void Start()
		{
			gameManager = FindObjectOfType<GameManager>();
			SongData songData = GameManager.songData;
			int score = gameManager.canvasManager.getPoint();
			int stars = gameManager.getCheckpoint();
			int bestScore = Score.loadBestScore(songData.file);
			int bestStars = Score.loadBestStars(songData.file);
			Score.saveScore(songData.file, score, stars);
			// Only the stars above the song's old best are new to the user (User keeps them saved).
			if (stars > bestStars) {
				User.main.stars += stars - bestStars;
			}
			StarUIDirector.updateAllObjects();
			DiamondUIDirector.updateAllObjects();

			textScore.text = score.ToString();
			textBest.text = Mathf.Max(score, bestScore).ToString();
			textStars.text = stars + "/3";
			textPercent.text = gameManager.getCompleteNotePercent() + "%";
			textDiamonds.text = "+" + gameManager.numCollectedDiamonds;

			// An endless-mode continue would only start the track over, so it is not offered there.
			bool canContinue = GameManager.getGameMode() != GameManager.MODE_ENDLESS
				&& gameManager.timeContinue < RemoteConfig.getInstance().getMaxTimeContinue();
			buttonContinue.SetActive(canContinue);
			buttonContinueAd.SetActive(canContinue);
			textContinuePrice.text = Diamond.getDiamondNeedContinue() + " diamonds";

			RateUsManager rateUs = RateUsManager.getInstance();
			if (stars >= RemoteConfig.getInstance().getMinStarsForRateCounting()) {
				rateUs.increaseCounter2();
			}
			if (stars > 0) {
				rateUs.checkToIncreaseCounter1(songData.songId);
			}
			if (rateUs.needShowRateDialog()) {
				rateUs.show(() => { });
			} else {
				AdsService.Instance.showInterstitial();
			}
		}

		public void onClickContinue()
		{
			SoundManager.playSoundOnClick();
			int price = Diamond.getDiamondNeedContinue();
			if (User.main.diamonds < price) {
				DialogUtil.showDialog2Buttons(LeanLocalization.GetTranslationText("error"), LeanLocalization.GetTranslationText("not_enough_diamond"),
					LeanLocalization.GetTranslationText("no"), LeanLocalization.GetTranslationText("yes")).setOnButton2Click(SongHolder.openDiamondStore);
				return;
			}
			Diamond.updateUserDiamond(-price);
			Diamond.increaseDiamondNeedContinue();
			DiamondUIDirector.updateAllObjects();
			continueGame();
		}

		public void onClickContinueAd()
		{
			SoundManager.playSoundOnClick();
			if (AdsService.checkRewardVideoIncludeErrorDialog()) {
				FindObjectOfType<AdsService>().ShowRewardedVideo("continue", result => continueGame());
			}
		}

		void continueGame()
		{
			RubyAnalytics.logEventAction("summary", RubyAnalytics.ACTION_CONTINUE);
			gameManager.timeContinue++;
			SceneManager.UnloadSceneAsync(SCENE);
			// The round's camera and HUD moved out when it ended; they come back in with the round.
			gameManager.startAppearanceEffect(null);
			EventManager.TriggerEvent(new GameEvent("GameContinue"));
		}

		public void onClickRestart()
		{
			SoundManager.playSoundOnClick();
			RubyAnalytics.logEventAction("summary", RubyAnalytics.ACTION_RESTART);
			if (GameManager.getGameMode() == GameManager.MODE_NOMAL) {
				SceneManager.UnloadSceneAsync(SCENE);
				gameManager.startAppearanceEffect(null);
				EventManager.TriggerEvent(new GameEvent("GameRestart"));
			} else {
				// GameManager.onRestart rebuilds the level only in normal mode: other rounds reload their scene.
				SceneManager.LoadSceneAsync(GameSystem.currentTheme == GameSystem.THEME.THEME_1 ? "TwistTheBall-PlatformJumper/Scene/TwistTheme1" : "TwistTheBall-PlatformJumper/Scene/TwistTheme2");
			}
		}

		public void onClickHome()
		{
			SoundManager.playSoundOnClick();
			RubyAnalytics.logEventAction("summary", RubyAnalytics.ACTION_HOME);
			if (GameManager.getGameMode() == GameManager.MODE_CHALLENGE) {
				GameManager.gobackToChallengeScene(gameManager);
			} else {
				SceneManager.LoadSceneAsync(SONGBOOK_SCENE, LoadSceneMode.Single);
			}
		}
	}
}
