using DG.Tweening;
using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// The mark on a platform where a jump is perfect; it pops when hit.
	/// </summary>
	public class PerfectPoint : MonoBehaviour
	{
		public void setInitState()
		{
			DOTween.Kill(transform, false);
			transform.localScale = Vector3.one;
		}

		public void showPerfect()
		{
			gameObject.SetActive(true);
			transform.DOScale(1.6f, 0.25f).OnComplete(() => gameObject.SetActive(false));
		}
	}
}
