namespace MusicTwist.JumpingBall
{
	/// <summary>
	/// What GameManager knows about one spawned platform: its note, its lane (45° per lane in twist
	/// mode) and the lane step from the platform before it.
	/// </summary>
	public class PlatformData
	{
		public int noteIndex;
		public int distanceChannel;
		public int direction;

		public PlatformData(int noteIndex)
		{
			this.noteIndex = noteIndex;
		}
	}
}
