using System.Collections.Generic;

namespace MusicTwist.UI
{
	/// <summary>
	/// Hands the back key to the listeners, the most recent first, until one handles it.
	/// </summary>
	public static class BackPressHandler
	{
		static List<BackPressListener> listeners = new List<BackPressListener>();

		public static void addListener(BackPressListener listener)
		{
			listeners.Remove(listener);
			listeners.Add(listener);
		}

		public static void removeListener(BackPressListener listener)
		{
			listeners.Remove(listener);
		}
	}
}
