namespace MusicTwist.UI
{
	/// <summary>
	/// A diamond pack built from a store product (IAPDiaMondManager).
	/// </summary>
	public class ItemBuyDiamonData : ItemDiamondData
	{
		public ItemBuyDiamonData(int diamond, float multiples, float price, string priceString, string productId, int index)
		{
			this.diamond = diamond;
			this.multiples = multiples;
			this.price = price;
			this.priceString = priceString;
			this.productId = productId;
			this.index = index;
		}
	}
}
