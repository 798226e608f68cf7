namespace MusicTwist.UI
{
	/// <summary>
	/// Gets the back key; returns true when it handled it.
	/// </summary>
	public interface BackPressListener
	{
		bool onBackPress();
	}
}
