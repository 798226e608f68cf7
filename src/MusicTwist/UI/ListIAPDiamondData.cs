using System.Collections.Generic;

namespace MusicTwist.UI
{
	/// <summary>
	/// The diamond packs, saved as JSON between starts.
	/// </summary>
	public class ListIAPDiamondData
	{
		public List<ItemDiamondData> products = new List<ItemDiamondData>();
	}
}
