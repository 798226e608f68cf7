// Stand-in for Unity's Transform and RectTransform (UnityEngine); not the engine.
using System.Collections;
using System.Collections.Generic;
using N = System.Numerics;

namespace UnityEngine
{
	/// <summary>Position, rotation and scale relative to the parent; the children in sibling order.</summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		internal N.Vector3 lp = N.Vector3.Zero, ls = N.Vector3.One;
		internal N.Quaternion lr = N.Quaternion.Identity;

		internal void copyPose(Transform t)
		{
			lp = t.lp;
			lr = t.lr;
			ls = t.ls;
		}

		internal N.Matrix4x4 localMatrix => N.Matrix4x4.CreateScale(ls) * N.Matrix4x4.CreateFromQuaternion(lr) * N.Matrix4x4.CreateTranslation(lp);

		internal N.Matrix4x4 worldMatrix => parentT is null ? localMatrix : localMatrix * parentT.worldMatrix;

		N.Quaternion worldRotation => parentT is null ? lr : parentT.worldRotation * lr;

		public Vector3 localPosition {
			get { return Vector3.of(lp); }
			set { lp = value.n; }
		}

		public Vector3 position {
			get { return Vector3.of(worldMatrix.Translation); }
			set {
				if (parentT is null) {
					lp = value.n;
				} else if (N.Matrix4x4.Invert(parentT.worldMatrix, out N.Matrix4x4 inverse)) {
					lp = N.Vector3.Transform(value.n, inverse);
				}
			}
		}

		public Quaternion rotation {
			get { return Quaternion.of(worldRotation); }
			set {
				N.Quaternion q = value.normalized;
				lr = parentT is null ? q : N.Quaternion.Normalize(N.Quaternion.Inverse(parentT.worldRotation) * q);
			}
		}

		public Vector3 localEulerAngles {
			get { return Quaternion.toEuler(lr); }
			set { lr = Quaternion.fromEuler(value); }
		}

		public Vector3 eulerAngles {
			get { return Quaternion.toEuler(worldRotation); }
			set { rotation = Quaternion.of(Quaternion.fromEuler(value)); }
		}

		public Vector3 localScale {
			get { return Vector3.of(ls); }
			set { ls = value.n; }
		}

		internal Vector3 lossyScale => parentT is null ? localScale : Vector3.of(parentT.lossyScale.n * ls);

		public Vector3 TransformDirection(Vector3 direction) => Vector3.of(N.Vector3.Transform(direction.n, worldRotation));

		public Transform parent {
			get { return parentT; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			attachTo(p);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p is null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
			}
			EngineLoop.refreshTree(go);
		}

		/// <summary>Moves this to the end of p's children; the local values stay. A new root keeps its scene.</summary>
		internal void attachTo(Transform p)
		{
			if (ReferenceEquals(p, parentT)) return;
			if (parentT is not null) {
				if (p is null) go.ownScene = go.scene;
				parentT.children.Remove(this);
			}
			parentT = p;
			if (p is not null) p.children.Add(this);
		}

		public Transform GetChild(int index) => children[index];

		/// <summary>A direct child by name.</summary>
		public Transform Find(string n)
		{
			foreach (Transform child in children) {
				if (child.name == n) return child;
			}
			return null;
		}

		public void SetAsLastSibling()
		{
			// A root returns here unchanged; in Unity SetAsLastSibling also moves a root object to
			// the end of its scene's root order.
			if (parentT is null) return;
			parentT.children.Remove(this);
			parentT.children.Add(this);
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}
	}

	/// <summary>A UI object's Transform with its size.</summary>
	public class RectTransform : Transform
	{
		[SerializeField]
		Vector2 size = new Vector2(100, 100);

		public Vector2 sizeDelta {
			get { return size; }
			set { size = value; }
		}
	}
}
