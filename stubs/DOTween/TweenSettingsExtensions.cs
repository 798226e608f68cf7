// Stand-in for DOTween's chained tween settings (DG.Tweening.TweenSettingsExtensions); not DOTween.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetId<T>(this T t, object objectId) where T : Tween
		{
			t.id = objectId;
			return t;
		}

		/// <summary>
		/// This stub has only the Ease overload, while DOTween also accepts an AnimationCurve.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetRelative<T>(this T t) where T : Tween
		{
			t.relative = true;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T From<T>(this T t) where T : Tweener
		{
			t.makeFrom();
			return t;
		}
	}
}
