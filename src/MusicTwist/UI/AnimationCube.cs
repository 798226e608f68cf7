using DG.Tweening;
using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// A platform: rises into place when spawned, shows its perfect point when the ball lands on
	/// it, and goes back to the pool (inactive) once the ball is well past it.
	/// </summary>
	public class AnimationCube : MonoBehaviour
	{
		public GameObject completionPoint;
		public Transform perfectPoint;

		Player player;

		void Start()
		{
			player = FindObjectOfType<Player>();
		}

		void Update()
		{
			if (player != null && player.transform.position.z > transform.position.z + transform.GetChild(0).localScale.z / 2 + 10) {
				gameObject.SetActive(false);
			}
		}

		public void DoPosition()
		{
			Transform cube = transform.GetChild(0);
			cube.DOLocalMoveY(cube.localPosition.y - 3, 0.4f).From().SetEase(Ease.OutQuad);
		}

		public void onJumpIn(Transform ball)
		{
			if (perfectPoint != null) {
				perfectPoint.gameObject.SetActive(true);
			}
		}

		public void onJumpOut(Transform ball, bool isPerfect)
		{
			if (perfectPoint == null) {
				return;
			}
			if (isPerfect) {
				perfectPoint.GetComponent<PerfectPoint>().showPerfect();
			} else {
				perfectPoint.gameObject.SetActive(false);
			}
		}
	}
}
