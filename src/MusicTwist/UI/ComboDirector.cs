using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The combo HUD: the perfects in a row, and the "+N" bonus of each perfect, which it adds to
	/// the score.
	/// </summary>
	public class ComboDirector : MonoBehaviour
	{
		public CanvasManager canvasManager;
		public Text comboText;
		public Text gainText;

		public void fillProgress(int perfectCount)
		{
			comboText.text = perfectCount > 0 ? "Perfect x" + perfectCount : "";
		}

		public void fadeInComboGain(int count)
		{
			canvasManager.setPoint(canvasManager.getPoint() + count);
			DOTween.Kill("combo_gain", false);
			gainText.text = "+" + count;
			gainText.gameObject.SetActive(true);
			DOVirtual.DelayedCall(0.6f, () => gainText.gameObject.SetActive(false)).SetId("combo_gain");
		}
	}
}
