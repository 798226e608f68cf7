namespace LanreTec
{
	/// <summary>
	/// The ball took off: the lane step of the jump and whether it was a perfect.
	/// </summary>
	public struct PlayerJumpingEvent
	{
		public int direction;
		public bool isPerfect;

		public PlayerJumpingEvent(int direction, bool isPerfect)
		{
			this.direction = direction;
			this.isPerfect = isPerfect;
		}
	}
}
