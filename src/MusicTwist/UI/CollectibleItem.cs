using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// An item on a platform, taken when the ball passes it. It leaves with its platform, so a
	/// pooled platform never brings an old item back.
	/// </summary>
	public abstract class CollectibleItem : MonoBehaviour
	{
		public GameManager gameManager;

		protected abstract void onCollected();

		void Update()
		{
			if (gameManager.player.transform.position.z >= transform.position.z) {
				onCollected();
				Destroy(gameObject);
			}
		}

		void OnDisable()
		{
			Destroy(gameObject);
		}
	}
}
