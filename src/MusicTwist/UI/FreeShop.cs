namespace MusicTwist.UI
{
	/// <summary>
	/// The ball shop without the ad-free item (itemNoAds left unset); SongHolder and GameManager look it up by this name.
	/// </summary>
	public class FreeShop : ShopScript
	{
	}
}
