using System.Collections.Generic;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// Tints the theme's sky: a runtime colour picked per round, the combo colours while a streak
	/// lasts, and the sky's own colours on the result screen.
	/// </summary>
	public class GradientController : MonoBehaviour
	{
		public static GradientController instance;

		SkyBackground sky;
		List<ColorPack> runtimeColors;
		List<ColorPack> comboColors;
		int runtimeIndex;

		void Awake()
		{
			instance = this;
		}

		public void setupForTheme(SkyBackground sky, List<ColorPack> runtimeColors, List<ColorPack> comboColors)
		{
			this.sky = sky;
			this.runtimeColors = runtimeColors;
			this.comboColors = comboColors;
		}

		public void switchToColorInGame()
		{
			runtimeIndex = Random.Range(0, runtimeColors.Count);
			apply(runtimeColors[runtimeIndex], "in-game " + runtimeIndex);
		}

		public void switchToColorSceneResult()
		{
			apply(sky.outGameColors, "result");
		}

		public void resetToRuntimeColor()
		{
			apply(runtimeColors[runtimeIndex], "runtime " + runtimeIndex);
		}

		public void switchToComboColor(int index)
		{
			index = Mathf.Min(index, comboColors.Count - 1);
			apply(comboColors[index], "combo " + index);
		}

		void apply(ColorPack colors, string name)
		{
			sky.setColors(colors);
			Utils.Log("GradientController", "sky colour: " + name);
		}
	}
}
