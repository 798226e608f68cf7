using UnityEngine;

namespace LanreTec
{
	/// <summary>
	/// The ball reached an item; type 2 is the completion point at the song's end.
	/// </summary>
	public struct CollectingItemEvent
	{
		public int itemType;
		public GameObject gameObject;

		public CollectingItemEvent(int itemType, GameObject gameObject)
		{
			this.itemType = itemType;
			this.gameObject = gameObject;
		}
	}
}
