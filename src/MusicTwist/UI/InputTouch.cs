using UnityEngine;
using UnityEngine.EventSystems;

namespace MusicTwist.UI
{
	/// <summary>
	/// The game's touch area ("screen", tag "InputTouch"). Once the track is ready (OnGameStarted,
	/// OnGameContinue) the first tap starts the round; later taps make the ball jump.
	/// </summary>
	public class InputTouch : MonoBehaviour, IPointerClickHandler
	{
		public GameManager gameManager;

		bool waitingForStart;

		public void OnGameStarted()
		{
			waitingForStart = true;
		}

		public void OnGameContinue()
		{
			waitingForStart = true;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (waitingForStart) {
				waitingForStart = false;
				gameManager.OnGameStart();
			} else {
				gameManager.player.MoveLeft();
			}
		}
	}
}
