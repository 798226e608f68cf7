// Stand-in for Unity's GameObject and Instantiate's copying (UnityEngine); not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>An object in a scene (or a prefab asset): a Transform plus components.</summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		/// <summary>The scene of a root object; null for a prefab asset. Children use their root's.</summary>
		internal LoadedScene ownScene;

		public string tag = "Untagged";

		public GameObject(string name) : this(name, Scenes.current()) { }

		internal GameObject(string name, LoadedScene scene)
		{
			this.name = name;
			ownScene = scene;
			Transform t = new Transform();
			t.go = this;
			components.Add(t);
			EngineLoop.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;

		internal LoadedScene scene {
			get {
				Transform t = transform;
				while (t.parentT is not null) t = t.parentT;
				return t.go.ownScene;
			}
		}

		internal bool inScene => scene is not null;
		internal bool inLoadedScene => scene is LoadedScene s && s.loaded;

		public bool activeSelf => activeFlag;

		public bool activeInHierarchy => activeFlag && (transform.parentT is null || transform.parentT.go.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			activeFlag = value;
			EngineLoop.refreshTree(this);
		}

		public T AddComponent<T>() where T : Component => (T)addComponent(typeof(T));

		/// <summary>Calls the method on each of the object's behaviours that has it.</summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (Component c in components.ToArray()) {
				// A message that no behaviour handles passes silently here, unlike Unity, whose
				// default SendMessage logs an error when nothing receives it.
				if (c is Behaviour b) EngineLoop.send(b, methodName, value);
			}
		}

		internal Component addComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (r.m_Type0 != null && getComponent(r.m_Type0) is null) addComponent(r.m_Type0);
			}
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type.IsInstanceOfType(transform)) return transform;
				Transform t = (Transform)Activator.CreateInstance(type, true);
				replaceTransform(t);
				return t;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			attach(c);
			return c;
		}

		internal void attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (c is Behaviour b && inScene) {
				EngineLoop.behaviours.Add(b);
				EngineLoop.refresh(b);
			}
		}

		/// <summary>A RectTransform takes the Transform's place, parent and children.</summary>
		internal void replaceTransform(Transform t)
		{
			Transform old = transform;
			t.go = this;
			t.copyPose(old);
			t.parentT = old.parentT;
			t.children = old.children;
			if (old.parentT is not null) {
				List<Transform> siblings = old.parentT.children;
				siblings[siblings.IndexOf(old)] = t;
			}
			foreach (Transform child in t.children) child.parentT = t;
			components[0] = t;
			old.destroyed = true;
		}

		internal Component getComponent(Type type)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) {
				if (c is T t) return t;
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components) {
				if (c is T t) found.Add(t);
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			collect(this, includeInactive, found);
			return found.ToArray();
		}

		static void collect<T>(GameObject g, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (Component c in g.components) {
				if (c is T t) found.Add(t);
			}
			foreach (Transform child in g.transform.children) collect(child.go, includeInactive, found);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t is not null; t = t.parentT) {
				if (!t.go.activeInHierarchy) continue;
				T found = t.go.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject g in EngineLoop.objects) {
				// Only an exact name match counts here, unlike Unity, where a name containing '/'
				// is read as a path through the hierarchy.
				if (!g.destroyed && g.name == name && g.inLoadedScene && g.activeInHierarchy) return g;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in EngineLoop.objects) {
				if (!g.destroyed && g.tag == tag && g.inLoadedScene && g.activeInHierarchy) return g;
			}
			// An unknown tag gives null here, unlike Unity, which throws when the tag is not
			// defined in the tag manager.
			return null;
		}
	}

	/// <summary>Instantiate: copies a hierarchy, its components and their serialized fields.</summary>
	internal static class Cloner
	{
		internal static T instantiate<T>(T original, Transform parent, bool worldSpace) where T : Object
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.go;
			if (source is null) {
				// A non-GameObject asset is copied member by member, so its lists and other
				// reference fields stay shared with the original, unlike Unity, which gives the
				// copy its own serialized data.
				Object copy = original.shallowCopy();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			EngineLoop.deferDepth++;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root;
			try {
				LoadedScene scene = parent is null ? Scenes.current() : parent.go.scene;
				root = cloneTree(source, scene, map);
				root.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map) {
					if (pair.Key is Component c) copyFields(c, (Component)pair.Value, map);
				}
				Transform st = source.transform, rt = root.transform;
				if (parent is not null) {
					rt.attachTo(parent);
				}
				if (parent is null || worldSpace) {
					rt.position = st.position;
					rt.rotation = st.rotation;
					Vector3 lossy = st.lossyScale, parentScale = parent is null ? Vector3.one : parent.lossyScale;
					rt.localScale = new Vector3(div(lossy.x, parentScale.x), div(lossy.y, parentScale.y), div(lossy.z, parentScale.z));
				}
			} finally {
				EngineLoop.endDefer();
			}
			return original is GameObject ? (T)(Object)root : (T)map[original];
		}

		static float div(float a, float b) => b == 0 ? a : a / b;

		static GameObject cloneTree(GameObject source, LoadedScene scene, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(source.name, scene);
			g.activeFlag = source.activeFlag;
			g.tag = source.tag;
			Transform st = source.transform;
			if (st.GetType() != typeof(Transform)) g.replaceTransform((Transform)Activator.CreateInstance(st.GetType(), true));
			g.transform.copyPose(st);
			map[source] = g;
			map[st] = g.transform;
			foreach (Component c in source.components) {
				if (c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
				g.attach(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.children) {
				cloneTree(child.go, scene, map).transform.attachTo(g.transform);
			}
			return g;
		}

		static bool engineBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component)
			|| t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);

		/// <summary>Public and [SerializeField] fields, as Unity serializes them (no delegates or dictionaries).</summary>
		static void copyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); !engineBase(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					if (f.IsInitOnly || f.IsNotSerialized || !serializable(f.FieldType)) continue;
					f.SetValue(target, remap(f.GetValue(source), map));
				}
			}
		}

		static bool serializable(Type t) => !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface
			&& !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>));

		internal static object remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
			if (value is Array a) {
				Array list = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) list.SetValue(remap(a.GetValue(i), map), i);
				return list;
			}
			if (value is IList l) {
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in l) list.Add(remap(item, map));
				return list;
			}
			if (value is UI.Button.ButtonClickedEvent e) return e.copy(map);
			// Any other object, including an instance of a plain class, is kept as the same
			// reference, so the clone and the original share it, unlike Unity, which deep-copies
			// [Serializable] classes and drops fields of classes that are not serializable.
			return value;
		}
	}
}
