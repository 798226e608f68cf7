namespace MusicTwist.UI
{
	/// <summary>
	/// A diamond: the user's as soon as the ball passes it.
	/// </summary>
	public class DiamondItem : CollectibleItem
	{
		protected override void onCollected()
		{
			Diamond.updateUserDiamond(1);
			gameManager.onGetItemDimond();
		}
	}
}
