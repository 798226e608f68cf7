namespace MusicTwist.UI
{
	/// <summary>
	/// A checkpoint star on the platform of its note.
	/// </summary>
	public class CheckPointItem : CollectibleItem
	{
		public int noteIndex;

		protected override void onCollected()
		{
			gameManager.onGetCheckPointItem(noteIndex);
		}
	}
}
