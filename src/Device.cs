using UnityEngine;

/// <summary>
/// Screen and platform facts: the height the UI canvas is matched to.
/// </summary>
public static class Device
{
	public static float matchedHeightHeight = 1920f;

	public static bool isEditor()
	{
		return Application.isEditor;
	}
}
