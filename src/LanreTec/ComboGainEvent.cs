namespace LanreTec
{
	/// <summary>
	/// The combo level changed: 0 = streak broken, 1..3 = combo tiers.
	/// </summary>
	public struct ComboGainEvent
	{
		public int combo;

		public ComboGainEvent(int combo)
		{
			this.combo = combo;
		}
	}
}
