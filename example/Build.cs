using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers for the scene setups: what a Unity scene or prefab file would hold, built in code.
/// </summary>
public static class Build
{
	/// <summary>A new GameObject under parent (local position zero).</summary>
	public static GameObject go(string name, Transform parent = null)
	{
		GameObject obj = new GameObject(name);
		if (parent != null) {
			obj.transform.SetParent(parent, false);
		}
		return obj;
	}

	/// <summary>A new GameObject under parent holding one component of type T.</summary>
	public static T add<T>(Transform parent, string name) where T : Component
	{
		return go(name, parent).AddComponent<T>();
	}

	/// <summary>A Text object; `look` prints it while it is active.</summary>
	public static Text text(Transform parent, string name, string value = "")
	{
		Text t = add<Text>(parent, name);
		t.text = value;
		return t;
	}

	/// <summary>A button (Image + Button) with an optional label child "Text"; `tap NAME` presses it.</summary>
	public static Button button(Transform parent, string name, Action onClick, string label = null)
	{
		GameObject obj = go(name, parent);
		obj.AddComponent<Image>();
		Button b = obj.AddComponent<Button>();
		if (onClick != null) {
			b.onClick.AddListener(onClick);
		}
		if (label != null) {
			text(obj.transform, "Text", label);
		}
		return b;
	}
}
