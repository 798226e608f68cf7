/*
 * Registers with EngineLoop the builders for the Summary and ChallengeScene scenes, and gives the
 * songbook builder two helpers that add the shop panel and the challenge button. Each builder
 * makes a root object and adds the scene's component. It then fills that component's public fields
 * with the texts and buttons it creates, so the component must exist before its children are
 * wired. Button clicks go straight to the component's handlers.
 */
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The Summary and ChallengeScene scenes, and the ball shop panel that the songbook setup adds.
/// </summary>
public static class AfterRoundScenes
{
	/// <summary>
	/// Full scene path, used both to register the builder and by the Challenge button to load the
	/// scene.
	/// </summary>
	public const string CHALLENGE_SCENE = "TwistTheBall-PlatformJumper/Scene/ChallengeScene";

	public static void register()
	{
		EngineLoop.registerScene(SummaryScene.SCENE, delegate {
			GameObject root = Build.go("Summary");
			SummaryScene scene = root.AddComponent<SummaryScene>();
			scene.textScore = Build.text(root.transform, "score");
			scene.textBest = Build.text(root.transform, "best");
			scene.textStars = Build.text(root.transform, "stars");
			scene.textPercent = Build.text(root.transform, "percent");
			scene.textDiamonds = Build.text(root.transform, "diamonds");
			Button buttonContinue = Build.button(root.transform, "Continue", scene.onClickContinue, "");
			scene.buttonContinue = buttonContinue.gameObject;
			// The continue price is the Continue button's own label, found as its child Text.
			scene.textContinuePrice = buttonContinue.GetComponentInChildren<Text>();
			scene.buttonContinueAd = Build.button(root.transform, "ContinueAd", scene.onClickContinueAd, "Watch ad").gameObject;
			Build.button(root.transform, "Restart", scene.onClickRestart, "Restart");
			Build.button(root.transform, "Home", scene.onClickHome, "Home");
		});

		EngineLoop.registerScene(CHALLENGE_SCENE, delegate {
			GameObject root = Build.go("ChallengeScene");
			ChallengeScene scene = root.AddComponent<ChallengeScene>();
			scene.textTitles = new Text[3];
			scene.textScores = new Text[3];
			scene.textCompletions = new Text[3];
			for (int i = 0; i < 3; i++) {
				// Copied on each pass so each Play button's lambda keeps its own row number, 0 to
				// 2, rather than sharing the loop variable.
				int index = i;
				Transform row = Build.go("Song" + (i + 1), root.transform).transform;
				scene.textTitles[i] = Build.text(row, "title");
				scene.textScores[i] = Build.text(row, "best");
				scene.textCompletions[i] = Build.text(row, "completion");
				Build.button(row, "Play" + (i + 1), () => scene.onClickPlay(index), "Play");
			}
			Build.button(root.transform, "Back", scene.onClickBack, "Back");
		});
	}

	/// <summary>
	/// The ball shop panel (hidden) and the "Shop" button that opens it, for the songbook scene.
	/// </summary>
	public static void addShop(Transform parent)
	{
		GameObject panel = Build.go("ShopPanel", parent);
		panel.AddComponent<CanvasGroup>();
		ShopScript shop = panel.AddComponent<ShopScript>();
		shop.content = Build.go("Content", panel.transform);
		// One label per id in shop.ballIds, so both arrays have the same length and label i
		// belongs to ball i.
		shop.ballLabels = new Text[shop.ballIds.Length];
		for (int i = 0; i < shop.ballIds.Length; i++) {
			int index = i;
			Button ball = Build.button(shop.content.transform, "Ball" + shop.ballIds[i], () => shop.onClickBall(index), "");
			shop.ballLabels[i] = ball.GetComponentInChildren<Text>();
		}
		shop.itemNoAds = Build.button(shop.content.transform, "AdFree", shop.onClickNoAds, "Remove ads").gameObject;
		Build.button(shop.content.transform, "CloseShop", shop.onClickClose, "Close");
		// Hidden only after it is filled; the Shop button made next reactivates it, and only then
		// do its children show.
		panel.SetActive(false);
		Build.button(parent, "Shop", () => panel.SetActive(true), "Shop");
	}

	/// <summary>
	/// A "Challenge" button for the songbook scene that opens the ChallengeScene.
	/// </summary>
	public static void addChallengeButton(Transform parent)
	{
		// Shown when remote config enables challenges, as the songbook's challenge entry.
		Build.button(parent, "Challenge", () => SceneManager.LoadSceneAsync(CHALLENGE_SCENE), "Challenge")
			.gameObject.SetActive(RemoteConfig.getInstance().getConfigChallengeEnabled());
	}
}
