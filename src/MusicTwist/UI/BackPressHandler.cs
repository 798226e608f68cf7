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

		public static bool onBackPress()
		{
			BackPressListener[] current = listeners.ToArray();
			for (int i = current.Length - 1; i >= 0; i--) {
				if (current[i].onBackPress()) {
					return true;
				}
			}
			return false;
		}
	}
}
