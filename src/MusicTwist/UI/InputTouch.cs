using UnityEngine;
using UnityEngine.EventSystems;

namespace MusicTwist.UI
{
	/// <summary>
	/// The game's touch area ("screen", tag "InputTouch"), tapped through its TouchListener. Once the
	/// track is ready (OnGameStarted, OnGameContinue) the first tap starts the round; later taps make
	/// the ball jump.
	/// </summary>
	public class InputTouch : MonoBehaviour
	{
		public GameManager gameManager;

		bool waitingForStart;

		void Awake()
		{
			GetComponent<TouchListener>().onClick = onTap;
		}

		public void OnGameStarted()
		{
			waitingForStart = true;
		}

		public void OnGameContinue()
		{
			waitingForStart = true;
		}

		void onTap(PointerEventData eventData)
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
