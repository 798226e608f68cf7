using DG.Tweening;
using LanreTec;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The completion point near the end of the song's last platform, with the next lap's title and
	/// speed (or "FINISH" and a flag). The ball reaching it raises CollectingItemEvent(2).
	/// </summary>
	public class EndlessCheckPoint : MonoBehaviour
	{
		public GameObject flag;
		public Text titleText;
		public Text contentText;
		public Player player;

		int level;
		bool reached;

		public void show()
		{
			reached = false;
			gameObject.SetActive(true);
			transform.localScale = Vector3.one * 0.01f;
			transform.DOScale(1, 0.3f);
		}

		public void setLevel(int lap)
		{
			level = lap;
		}

		public void setText(string title, string content)
		{
			titleText.text = title;
			contentText.text = content;
		}

		void Update()
		{
			if (!reached && player.transform.position.z >= transform.position.z) {
				reached = true;
				Utils.Log("EndlessCheckPoint", "completion point of lap " + level + " reached");
				EventManager.TriggerEvent(new CollectingItemEvent(2, gameObject));
			}
		}
	}
}
