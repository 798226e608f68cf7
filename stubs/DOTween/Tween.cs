// Stand-in for DOTween's Tween, Tweener, Ease and callbacks (DG.Tweening); not DOTween.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate void TweenCallback<T>(T value);

	public enum Ease { Linear, InQuad, OutQuad, InBack, OutBack }

	public abstract class Tween
	{
		public TweenCallback onComplete;
		internal object id;
		internal object target;
		internal float duration;
		internal float delay;
		internal Ease ease = Ease.OutQuad;
		internal bool relative;
		internal bool started;
		internal volatile bool active = true;
		float waited;
		float elapsed;

		internal Tween(object target, float duration)
		{
			this.target = target;
			this.duration = duration;
			TweenEngine.add(this);
		}

		internal virtual void startup() { }

		internal virtual void apply(float eased) { }

		bool targetGone()
		{
			return target is UnityEngine.Object o && o == null;
		}

		internal void update(float deltaTime)
		{
			if (targetGone())
			{
				active = false;
				return;
			}
			if (waited < delay)
			{
				waited += deltaTime;
				if (waited < delay) return;
				deltaTime = waited - delay;
			}
			elapsed += deltaTime;
			float p = duration > 0 ? Math.Min(1f, elapsed / duration) : 1f;
			if (!run(() => { if (!started) { started = true; startup(); } apply(evaluate(ease, p)); })) return;
			if (p >= 1f) finish();
		}

		void finish()
		{
			active = false;
			TweenCallback callback = onComplete;
			if (callback != null) run(() => callback());
		}

		/// <summary>An error in a tween or its callback is logged and the tween dropped, as DOTween's safe mode does.</summary>
		bool run(Action step)
		{
			try
			{
				step();
				return true;
			}
			catch (Exception e)
			{
				active = false;
				Debug.LogError("DOTween: error in a tween or its callback: " + e);
				return false;
			}
		}

		static float evaluate(Ease ease, float p)
		{
			const float s = 1.70158f;
			switch (ease)
			{
				case Ease.InQuad: return p * p;
				case Ease.OutQuad: return -p * (p - 2);
				case Ease.InBack: return p * p * ((s + 1) * p - s);
				case Ease.OutBack: p -= 1; return p * p * ((s + 1) * p + s) + 1;
				default: return p;
			}
		}
	}

	/// <summary>Tweens a value of up to three parts between a start read from the target and an end.</summary>
	public class Tweener : Tween
	{
		readonly Func<Vector3> getter;
		readonly Action<Vector3> setter;
		readonly bool angles;
		Vector3 startValue;
		Vector3 endValue;
		Vector3 change;

		internal Tweener(object target, float duration, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, bool angles = false)
			: base(target, duration)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.angles = angles;
		}

		internal override void startup()
		{
			if (getter == null) return;
			startValue = getter();
			if (relative) endValue = new Vector3(startValue.x + endValue.x, startValue.y + endValue.y, startValue.z + endValue.z);
			setChange();
		}

		/// <summary>From(): the current value becomes the end and the target jumps to the given value at once.</summary>
		internal void makeFrom()
		{
			Vector3 now = getter();
			startValue = endValue;
			endValue = now;
			setChange();
			started = true;
			setter(startValue);
		}

		void setChange()
		{
			change = new Vector3(part(endValue.x - startValue.x), part(endValue.y - startValue.y), part(endValue.z - startValue.z));
		}

		float part(float d)
		{
			// Rotations take the short way round, as DOTween's default rotate mode.
			return angles ? ((d % 360f) + 540f) % 360f - 180f : d;
		}

		internal override void apply(float eased)
		{
			if (setter == null) return;
			setter(new Vector3(startValue.x + change.x * eased, startValue.y + change.y * eased, startValue.z + change.z * eased));
		}
	}
}
