// Stand-in for DOTween's shortcuts on Transform, Image and CanvasGroup (ShortcutExtensions, DOTweenModuleUI); not DOTween.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>
		/// DOTween's DOLocalMoveX and DOLocalMoveY take an optional snapping argument, which this
		/// stub lacks.
		/// </summary>
		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () => new Vector3(target.localPosition.x, 0, 0),
				v => { Vector3 p = target.localPosition; p.x = v.x; target.localPosition = p; }, new Vector3(endValue, 0, 0));
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () => new Vector3(target.localPosition.y, 0, 0),
				v => { Vector3 p = target.localPosition; p.y = v.x; target.localPosition = p; }, new Vector3(endValue, 0, 0));
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, true);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, duration, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue));
		}
	}

	public static class DOTweenModuleUI
	{
		public static Tweener DOFade(this Image target, float endValue, float duration)
		{
			return new Tweener(target, duration, () => new Vector3(target.color.a, 0, 0),
				v => { Color c = target.color; c.a = v.x; target.color = c; }, new Vector3(endValue, 0, 0));
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return new Tweener(target, duration, () => new Vector3(target.alpha, 0, 0), v => target.alpha = v.x, new Vector3(endValue, 0, 0));
		}
	}
}
