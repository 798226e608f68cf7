// Stand-in for Unity's Object, Component, Behaviour and MonoBehaviour (UnityEngine); not the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Root of engine objects: a name, fake-null after Destroy, Instantiate, Find.</summary>
	public class Object
	{
		string objectName;
		internal bool destroyed;

		public string name {
			// The name can still be read after Destroy here, unlike Unity, which throws when a
			// destroyed object's name is accessed.
			get { return this is Component c && c.go is not null ? c.go.name : objectName; }
			set { if (this is Component c && c.go is not null) c.go.name = value; else objectName = value; }
		}

		/// <summary>False once destroyed, and for a component made with `new` and never added.</summary>
		internal virtual bool alive => !destroyed;

		public static bool operator ==(Object x, Object y)
		{
			if (x is null) return y is null || !y.alive;
			if (y is null) return !x.alive;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public override bool Equals(object other)
		{
			if (other is null) return !alive;
			return other is Object o && this == o;
		}

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj)
		{
			if (obj is not null && !obj.destroyed) EngineLoop.destroyQueue.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target as Component)?.go;
			if (g is null) return;
			if (g.transform.parentT is not null) {
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			g.ownScene = Scenes.ddol;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject g in EngineLoop.objects) {
				if (g.destroyed || !g.inLoadedScene || !g.activeInHierarchy) continue;
				if (g is T t) found.Add(t);
				foreach (Component c in g.components) {
					if (c is T ct) found.Add(ct);
				}
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object => Cloner.instantiate(original, null, true);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.instantiate(original, parent, false);

		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
			=> Cloner.instantiate(original, parent, instantiateInWorldSpace);

		internal Object shallowCopy() => (Object)MemberwiseClone();
	}

	/// <summary>A part of a GameObject.</summary>
	public class Component : Object
	{
		internal GameObject go;

		internal override bool alive => !destroyed && go is not null && !go.destroyed;

		public GameObject gameObject => go;
		public Transform transform => go?.transform;

		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	/// <summary>A component that can be enabled; gets the engine's messages.</summary>
	public class Behaviour : Component
	{
		internal bool isEnabled = true;
		internal bool awoken, live, started;

		public bool enabled {
			get { return isEnabled; }
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				EngineLoop.refresh(this);
			}
		}
	}

	/// <summary>Base of the game's scripts: coroutines and print.</summary>
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.start(this, routine);

		public void StopCoroutine(Coroutine routine) => Coroutines.stop(routine);

		public void StopAllCoroutines() => Coroutines.stopAll(this);

		public static void print(object message) => Debug.Log(message);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
