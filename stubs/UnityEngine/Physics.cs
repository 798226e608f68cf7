// Stand-in for Unity's Physics raycasts, BoxCollider and Renderer bounds (UnityEngine); not the engine.
using System;
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
	/// <summary>A unit cube around the object's origin, turned and scaled with it.</summary>
	public class BoxCollider : Component { }

	/// <summary>Draws a unit cube; bounds is its world box.</summary>
	public class Renderer : Component
	{
		public Bounds bounds {
			get {
				N.Matrix4x4 world = transform.worldMatrix;
				N.Vector3 min = new N.Vector3(float.MaxValue), max = new N.Vector3(float.MinValue);
				for (int i = 0; i < 8; i++) {
					N.Vector3 corner = new N.Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
					N.Vector3 p = N.Vector3.Transform(corner, world);
					min = N.Vector3.Min(min, p);
					max = N.Vector3.Max(max, p);
				}
				return new Bounds { size = Vector3.of(max - min) };
			}
		}
	}

	public struct RaycastHit
	{
		public Transform transform { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			RaycastHit[] hits = RaycastAll(origin, direction, maxDistance);
			hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		/// <summary>Every BoxCollider of an active object the ray enters within maxDistance, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.n.Length() < 1e-6f) return hits.ToArray();
			N.Vector3 o = origin.n, d = N.Vector3.Normalize(direction.n);
			foreach (GameObject g in EngineLoop.objects) {
				if (g.destroyed || !g.inLoadedScene || !g.activeInHierarchy) continue;
				foreach (Component c in g.components) {
					if (c is not BoxCollider box || !N.Matrix4x4.Invert(g.transform.worldMatrix, out N.Matrix4x4 inverse)) continue;
					float t = enter(N.Vector3.Transform(o, inverse), N.Vector3.TransformNormal(d, inverse), new N.Vector3(-0.5f), new N.Vector3(0.5f));
					if (t >= 0 && t <= maxDistance) {
						hits.Add(new RaycastHit { transform = g.transform, distance = t });
					}
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		/// <summary>Where the ray enters the box (slab test), or -1 when it misses or starts inside.</summary>
		static float enter(N.Vector3 o, N.Vector3 d, N.Vector3 min, N.Vector3 max)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++) {
				float oi = o[i], di = d[i];
				if (Math.Abs(di) < 1e-9f) {
					if (oi < min[i] || oi > max[i]) return -1;
					continue;
				}
				float t1 = (min[i] - oi) / di, t2 = (max[i] - oi) / di;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far) return -1;
			}
			return far < 0 || near < 0 ? -1 : near;
		}
	}
}
