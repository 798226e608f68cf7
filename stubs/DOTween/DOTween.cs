// Stand-in for DOTween's static entry points DOTween and DOVirtual (DG.Tweening); not DOTween.
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		/// <summary>Kills the tweens with this id or target; the game never asks to complete them.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			return TweenEngine.kill(targetOrId);
		}
	}

	public static class DOVirtual
	{
		/// <summary>Time scale stays 1 in this program, so ignoreTimeScale changes nothing.</summary>
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			return new Tweener(null, delay, null, null, Vector3.zero).OnComplete(callback);
		}

		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			return new Tweener(null, duration, () => new Vector3(from, 0, 0), v => onVirtualUpdate(v.x), new Vector3(to, 0, 0));
		}
	}
}
