/*
 * Holds shared limits on how far ahead and how many platforms spawn.
 */
using UnityEngine;

namespace MusicTwist.UI
{
	public class GameManagerSetting
	{
		public const int SCORE = 0;
		public const int HIGH_SCORE = 1;
		public static int platformsNumber = 20;
		public static int platformsSize = 100;
	}
}
