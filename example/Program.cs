using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MusicTwist;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: does Unity's part (scenes, frames) and feeds the user's steps from the arguments:
/// `look`, `tap NAME`, `tap screen`, `wait SECONDS`; `--autoplay` lets GameSystem tap the notes.
/// </summary>
public static class Launcher
{
	public const string FIRST_SCENE = "TwistTheBall-PlatformJumper/Scene/Start";

	public static void registerAll()
	{
		SongbookScenes.register();
		GameplayScenes.register();
		AfterRoundScenes.register();
		StoreScenes.register();
		LeaderboardScenes.register();
	}

	/// <summary>Registers the setups, loads the first scene (GameSystem opens the songbook) and runs its first frames.</summary>
	public static void start(bool autoplay)
	{
		registerAll();
		EngineLoop.loadScene(FIRST_SCENE);
		GameSystem.instance.isAutoplay = autoplay;
		EngineLoop.run(1);
	}

	public static int Main(string[] args)
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		start(Array.IndexOf(args, "--autoplay") >= 0);
		for (int i = 0; i < args.Length; i++) {
			switch (args[i]) {
			case "look":
				Console.WriteLine(look());
				break;
			case "wait":
				EngineLoop.run(float.Parse(args[++i], CultureInfo.InvariantCulture));
				break;
			case "tap":
				string name = args[++i];
				Console.WriteLine("> tap " + name + (tap(name) ? "" : ": nothing to tap"));
				EngineLoop.run(0.5f);
				break;
			}
		}
		EngineLoop.quit();
		return 0;
	}

	static string path(Transform t)
	{
		return t.parent == null ? t.name : path(t.parent) + "/" + t.name;
	}

	/// <summary>The active scenes' visible texts and buttons, standing in for the screen.</summary>
	public static string look()
	{
		StringBuilder screen = new StringBuilder("--- screen ---\n");
		foreach (GameObject obj in EngineLoop.sceneObjects()) {
			if (!visible(obj.transform)) continue;
			if (obj.GetComponent<Button>() != null) {
				Text label = obj.GetComponentInChildren<Text>();
				screen.Append("[" + path(obj.transform) + "]" + (label != null && !string.IsNullOrEmpty(label.text) ? " " + label.text : "") + "\n");
			} else if (obj.GetComponent<Text>() != null && !string.IsNullOrEmpty(obj.GetComponent<Text>().text)
				&& (obj.transform.parent == null || obj.transform.parent.GetComponent<Button>() == null)) {
				screen.Append(path(obj.transform) + ": " + obj.GetComponent<Text>().text + "\n");
			}
		}
		return screen.ToString();
	}

	/// <summary>Active and not under a faded-out CanvasGroup.</summary>
	static bool visible(Transform t)
	{
		for (Transform p = t; p != null; p = p.parent) {
			CanvasGroup group = p.GetComponent<CanvasGroup>();
			if (group != null && group.alpha == 0) return false;
		}
		return t.gameObject.activeInHierarchy;
	}

	/// <summary>Presses the visible button (or click handler) that the name matches; "screen" is the game.</summary>
	public static bool tap(string name)
	{
		if (name == "screen") {
			GameObject input = GameObject.FindGameObjectWithTag("InputTouch");
			if (input == null) return false;
			return click(input);
		}
		foreach (GameObject obj in EngineLoop.sceneObjects()) {
			string p = path(obj.transform);
			if (visible(obj.transform) && matches(p, name) && click(obj)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>The path ends with the name's last part and holds its other parts in order, e.g. "Crystal Rain/Unlock".</summary>
	static bool matches(string path, string name)
	{
		string[] parts = name.Split('/');
		string[] segments = path.Split('/');
		if (segments[segments.Length - 1] != parts[parts.Length - 1]) return false;
		int next = 0;
		for (int i = 0; i < segments.Length - 1 && next < parts.Length - 1; i++) {
			if (segments[i] == parts[next]) next++;
		}
		return next == parts.Length - 1;
	}

	/// <summary>As Unity's event system: an exception from a click handler is logged and the game goes on.</summary>
	static bool click(GameObject obj)
	{
		Button button = obj.GetComponent<Button>();
		if (button != null) {
			try {
				button.onClick.Invoke();
			} catch (Exception e) {
				Debug.LogError(e.ToString());
			}
			return true;
		}
		bool clicked = false;
		foreach (IPointerClickHandler handler in obj.GetComponents<IPointerClickHandler>()) {
			try {
				handler.OnPointerClick(new PointerEventData());
			} catch (Exception e) {
				Debug.LogError(e.ToString());
			}
			clicked = true;
		}
		return clicked;
	}
}
