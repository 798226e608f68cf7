// Stand-in for DOTween's tween manager (DG.Tweening): the engine ticks it once a frame; not DOTween.
using System.Collections.Generic;

namespace DG.Tweening
{
	internal static class TweenEngine
	{
		static readonly List<Tween> tweens = new List<Tween>();
		static readonly object gate = new object();

		internal static void add(Tween tween)
		{
			lock (gate) tweens.Add(tween);
		}

		/// <summary>Advances the tweens alive when the frame's tick starts; callbacks may start or kill tweens.</summary>
		internal static void tick(float deltaTime)
		{
			Tween[] now;
			lock (gate) now = tweens.ToArray();
			foreach (Tween tween in now)
			{
				if (tween.active) tween.update(deltaTime);
			}
			lock (gate) tweens.RemoveAll(t => !t.active);
		}

		internal static void clear()
		{
			lock (gate)
			{
				foreach (Tween tween in tweens) tween.active = false;
				tweens.Clear();
			}
		}

		internal static int kill(object targetOrId)
		{
			if (targetOrId == null) return 0;
			List<Tween> hit;
			lock (gate) hit = tweens.FindAll(t => t.active && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId)));
			foreach (Tween tween in hit) tween.active = false;
			return hit.Count;
		}
	}
}
