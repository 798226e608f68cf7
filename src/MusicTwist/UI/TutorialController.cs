using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// One step of the first-time tutorial: a hint that fades in, stays a moment and fades out.
	/// </summary>
	public class TutorialController : MonoBehaviour
	{
		const string KEY_LAUNCHED = "tutorial_launched";

		public Text hint;
		public CanvasGroup group;

		public static bool launchedTutorial()
		{
			return PlayerPrefs.GetInt(KEY_LAUNCHED, 0) == 1;
		}

		public static void setLaunchedTutorial(bool launched)
		{
			PlayerPrefs.SetInt(KEY_LAUNCHED, launched ? 1 : 0);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Hidden until its step comes (fadeIn).
		/// </summary>
		public void initialize()
		{
			gameObject.SetActive(false);
		}

		public void fadeIn()
		{
			gameObject.SetActive(true);
			group.alpha = 0;
			group.DOFade(1, 0.3f).OnComplete(() => {
				group.DOFade(0, 0.3f).SetDelay(2f).OnComplete(() => gameObject.SetActive(false));
			});
		}

		public void showCheeringText()
		{
			hint.text = "Great! Keep tapping to the beat";
		}
	}
}
