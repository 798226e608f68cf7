/*
 * Puts diamond and checkpoint items on top of a platform as the platform's children, and points
 * each item at the GameManager on this same object.
 */
using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// Places the checkpoint stars and the diamonds on platforms (on GameManager's object).
	/// </summary>
	public class ItemManager : MonoBehaviour
	{
		public GameObject diamondPrefab;
		public GameObject checkPointPrefab;

		public void addNewItemDiamond(GameObject platform)
		{
			addItem(diamondPrefab, platform, 0);
		}

		public void addNewItemCheckPoint(GameObject platform, int noteIndex, float zOffset)
		{
			addItem(checkPointPrefab, platform, zOffset).GetComponent<CheckPointItem>().noteIndex = noteIndex;
		}

		GameObject addItem(GameObject prefab, GameObject platform, float zOffset)
		{
			Transform cube = platform.transform.GetChild(0);
			GameObject item = Instantiate(prefab, platform.transform, false);
			// Platform child 0 is the cube, and the item sits 0.4 above its top; for example, cube
			// y 1 and height 2 give y 2.4.
			item.transform.localPosition = new Vector3(0, cube.localPosition.y + cube.localScale.y / 2 + 0.4f, zOffset);
			item.GetComponent<CollectibleItem>().gameManager = GetComponent<GameManager>();
			return item;
		}
	}
}
