// Stand-in for Unity's coroutines and yield instructions (UnityEngine); not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	/// <summary>Waits this much game time; one instance may be yielded again and again.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>A scene load or unload; done at the start of the frame after it was asked for.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	/// <summary>A running routine.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int resumeFrame;
		internal Func<bool> ready;
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine start(MonoBehaviour owner, IEnumerator routine)
		{
			if (owner.go is null || owner.destroyed || !owner.go.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			running.Add(c);
			advance(c);
			return c;
		}

		/// <summary>Runs the routine up to its next yield and notes what it waits for.</summary>
		static void advance(Coroutine c)
		{
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Debug.LogError(e.ToString());
				c.done = true;
				return;
			}
			if (c.done) return;
			if (!more) {
				c.done = true;
				return;
			}
			c.resumeFrame = Time.frameCount + 1;
			c.ready = waitFor(c.routine.Current);
		}

		static Func<bool> waitFor(object y)
		{
			switch (y) {
			case WaitForSeconds w:
				double until = Time.now + w.seconds;
				return () => Time.now >= until - 1e-6;
			case AsyncOperation op:
				return () => op.isDone;
			default:
				return null;
			}
		}

		/// <summary>Each frame after Update: resumes the routines whose wait is over.</summary>
		internal static void tick()
		{
			foreach (Coroutine c in running.ToArray()) {
				if (c.done) continue;
				if (c.owner.destroyed || c.owner.go.destroyed || !c.owner.go.activeInHierarchy) {
					c.done = true;
					continue;
				}
				if (Time.frameCount < c.resumeFrame || (c.ready != null && !c.ready())) continue;
				advance(c);
			}
			running.RemoveAll(c => c.done);
		}

		internal static void stop(Coroutine c)
		{
			if (c is not null) c.done = true;
		}

		internal static void stopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running) {
				if (ReferenceEquals(c.owner, owner)) c.done = true;
			}
		}
	}
}
