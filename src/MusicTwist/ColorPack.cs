using System;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// The two colours of the sky gradient.
	/// </summary>
	[Serializable]
	public class ColorPack
	{
		public Color top;
		public Color bottom;
	}
}
