namespace MusicTwist.UI
{
	/// <summary>
	/// A diamond pack as the store lists it.
	/// </summary>
	public class ItemDiamondData
	{
		public int diamond;
		public float multiples;
		public float price;
		public string priceString;
		public string productId;
		public int index;
	}
}
