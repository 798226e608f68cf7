/*
 * Drives the gameplay HUD's texts and top bar. Gameplay code calls it, and it also follows
 * GameManager's OnGameStarted event while enabled. The score is kept in point as well as shown, so
 * it can be read back, cached for endless mode and restored. The bar slides with DOTween between
 * two heights that setAppearanceValues measures, so that call must come before moveIn or moveOut.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The in-game HUD: score, song progress, checkpoint stars, the ready texts, and the bar that
	/// slides in and out with the scene.
	/// </summary>
	public class CanvasManager : MonoBehaviour
	{
		public Transform topBar;
		public CanvasGroup menu;
		public Text scoreText;
		public Text progressText;
		public Text starsText;
		public Text readyText;

		int point;
		int cachedEndlessScore;
		float topBarInY;
		float topBarOutY;

		void OnEnable()
		{
			GameManager.OnGameStarted += onGameStarted;
		}

		void OnDisable()
		{
			GameManager.OnGameStarted -= onGameStarted;
		}

		void onGameStarted()
		{
			readyText.gameObject.SetActive(false);
			showScore();
		}

		public int getPoint()
		{
			return point;
		}

		public void setPoint(int point)
		{
			this.point = point;
			scoreText.text = point.ToString();
		}

		public void hideCheckpointStar()
		{
			starsText.gameObject.SetActive(false);
		}

		public void initProgressBar()
		{
			setValueToProgressBar(0);
			resetProgressStar();
		}

		public void setAppearanceValues()
		{
			topBarInY = topBar.localPosition.y;
			// The hidden height is 300 above the resting one: resting at y 50 puts the hidden
			// height at 350.
			topBarOutY = topBarInY + 300;
		}

		public void moveIn()
		{
			// Jumps to the hidden height first, so the bar always slides in from above.
			Vector3 pos = topBar.localPosition;
			pos.y = topBarOutY;
			topBar.localPosition = pos;
			topBar.DOLocalMoveY(topBarInY, 0.35f);
		}

		public void moveOut()
		{
			topBar.DOLocalMoveY(topBarOutY, 0.35f);
		}

		public void hideScore()
		{
			scoreText.gameObject.SetActive(false);
		}

		public void showScore()
		{
			scoreText.gameObject.SetActive(true);
		}

		public void resetProgressStar()
		{
			createCheckPointSeed(0);
		}

		public void gettingReady()
		{
			readyText.gameObject.SetActive(true);
			readyText.text = "Get ready...";
		}

		public void readyToTap()
		{
			readyText.gameObject.SetActive(true);
			readyText.text = "Tap to start";
		}

		/// <summary>
		/// The colour of what flies to the bar: white, yellow once the completion point is taken.
		/// </summary>
		public void setSeedColor(Color color)
		{
			progressText.color = color;
		}

		public void setValueToProgressBar(float value)
		{
			// Truncates: 0.456 shows 45%, and 1.0 shows 100%.
			progressText.text = (int)(value * 100) + "%";
		}

		public void createProgressSeed(float percent)
		{
			setValueToProgressBar(percent);
		}

		/// <summary>
		/// Past the full bar a jump pulses the score instead.
		/// </summary>
		public void createPointSeed()
		{
			// Grows to 1.2 over 0.1 s, then shrinks back to 1 over another 0.1 s.
			scoreText.transform.DOScale(1.2f, 0.1f).OnComplete(() => scoreText.transform.DOScale(1, 0.1f));
		}

		public void createCheckPointSeed(int star)
		{
			starsText.text = "Stars " + star + "/3";
		}

		public void createDiamondSeed()
		{
			DiamondUIDirector.updateAllObjects();
		}

		public void hideOnEndlessMode()
		{
			progressText.gameObject.SetActive(false);
			starsText.gameObject.SetActive(false);
		}

		public void startFadeInMenu()
		{
			// Alpha is set to 0 first, so the fade always starts from invisible.
			menu.alpha = 0;
			menu.DOFade(1, 0.5f);
		}

		public void cacheEndlessScore()
		{
			// Saves the current score so setCachedEndlessScore can restore and redraw it.
			cachedEndlessScore = point;
		}

		public void setCachedEndlessScore()
		{
			setPoint(cachedEndlessScore);
		}
	}
}
