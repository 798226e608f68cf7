using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist
{
	/// <summary>
	/// The sky behind the track: a top and a bottom image tinted as a gradient. Its own colours are
	/// the out-of-game (result screen) sky.
	/// </summary>
	public class SkyBackground : MonoBehaviour
	{
		public Image top;
		public Image bottom;
		public ColorPack outGameColors;

		public void setColors(ColorPack colors)
		{
			top.color = colors.top;
			bottom.color = colors.bottom;
		}
	}
}
