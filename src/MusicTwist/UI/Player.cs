using System;
using DG.Tweening;
using LanreTec;
using MusicTwist.JumpingBall;
using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// The ball, a child of its rig (transformParent) whose z axis runs along the track. Once
	/// started the rig rolls forward at GameManager.gameSpeed; a tap jumps, turning the rig 45° per
	/// lane to the next platform's lane over animationTime. No platform under the ball: it falls
	/// and the round is over (GameOver).
	/// </summary>
	public class Player : MonoBehaviour
	{
		public delegate void OnJump(int direction);
		public delegate bool OnJumpDone();

		const float DEFAULT_ANIMATION_TIME = 0.2f;

		public OnJump onJump;
		public OnJumpDone dlg_onJumpDone;
		public float animationTime = DEFAULT_ANIMATION_TIME;
		public bool freePlay;
		public bool isStarted;
		public Transform transformParent;
		public Vector3 parentOriginalPos;
		/// <summary>The ball's place in its rig, on the platforms' top.</summary>
		public Vector3 originalPosition;
		public GameManager gameManager;
		public GameObject ballMesh;
		public GameObject trail;
		public float ballSize = 0.4f;
		public float jumpHeight = 0.8f;
		public float dropHeight = 2f;

		bool jumping;
		bool earlyTap;
		bool falling;
		float jumpTime;
		float fallTime;
		float angle;
		float startAngle;
		float targetAngle;

		public bool enableTheme1BallTrail {
			get { return trail.activeSelf; }
			set { trail.SetActive(value); }
		}

		void OnEnable()
		{
			GameManager.OnGameStarted += onGameStarted;
			GameManager.OnGameEnded += onGameEnded;
		}

		void OnDisable()
		{
			GameManager.OnGameStarted -= onGameStarted;
			GameManager.OnGameEnded -= onGameEnded;
		}

		void onGameStarted()
		{
			isStarted = true;
			EventManager.TriggerEvent(new GameEvent("PlayerStartRunning"));
		}

		void onGameEnded()
		{
			isStarted = false;
			jumping = false;
			animationTime = DEFAULT_ANIMATION_TIME;
		}

		void Update()
		{
			if (!isStarted) {
				return;
			}
			if (falling) {
				fallTime += Time.deltaTime;
				transform.localPosition -= Vector3.up * (10 * Time.deltaTime);
				if (fallTime >= 0.5f) {
					isStarted = false;
					ballMesh.SetActive(false);
					EventManager.TriggerEvent(new GameEvent("GameOver"));
				}
				return;
			}
			transformParent.position += Vector3.forward * (GameManager.gameSpeed * Time.deltaTime);
			if (jumping) {
				jumpTime += Time.deltaTime;
				float t = Mathf.Min(jumpTime / animationTime, 1);
				angle = Mathf.Lerp(startAngle, targetAngle, t);
				transformParent.eulerAngles = Vector3.forward * angle;
				transform.localPosition = originalPosition + Vector3.up * (jumpHeight * 4 * t * (1 - t));
				if (t < 1) {
					return;
				}
				jumping = false;
				if (dlg_onJumpDone()) {
					gameManager.canvasManager.setPoint(gameManager.canvasManager.getPoint() + 1);
					if (earlyTap) {
						MoveLeft();
					}
				} else {
					fall();
				}
			} else if (platformUnder() == null) {
				fall();
			}
		}

		/// <summary>
		/// The platform whose top ("Cube0", or the continue head "Cube1") is under the ball.
		/// </summary>
		Transform platformUnder()
		{
			foreach (RaycastHit hit in Physics.RaycastAll(transform.position, transform.TransformDirection(Vector3.down), 10)) {
				if (hit.transform.name == "Cube0" || hit.transform.name == "Cube1") {
					return hit.transform.parent;
				}
			}
			return null;
		}

		void fall()
		{
			Utils.Log("Player", "no platform under the ball at z = " + transform.position.z);
			falling = true;
			fallTime = 0;
		}

		/// <summary>
		/// A tap: jumps to the lane of the platform after the one under the ball (platform names
		/// are their spawn order). The start cube is the run-up: taps there are ignored. A tap just
		/// before landing (the remote early-jump time) jumps again at landing.
		/// </summary>
		public void MoveLeft()
		{
			if (jumping) {
				earlyTap = animationTime - jumpTime <= RemoteConfig.getInstance().getEarlyJumpSupportedTime();
				return;
			}
			earlyTap = false;
			if (!isStarted || !freePlay || falling) {
				return;
			}
			Transform platform = platformUnder();
			if (platform == null || platform.name == "CubeStart") {
				return;
			}
			PlatformData next;
			gameManager.platformNoteMapping.TryGetValue(int.Parse(platform.name) + 1, out next);
			onJump(next != null ? next.direction : 0);
			startAngle = angle;
			targetAngle = next != null ? next.distanceChannel * 45 : angle;
			jumpTime = 0;
			jumping = true;
		}

		public void lockTouch()
		{
			freePlay = false;
		}

		/// <summary>
		/// Faster laps shorten the jump so it still covers the same distance.
		/// </summary>
		public void updateJumpingSpeed(float speedPercent)
		{
			animationTime = DEFAULT_ANIMATION_TIME / speedPercent;
		}

		/// <summary>
		/// The ball waits above its place in the rig until it drops in.
		/// </summary>
		public void setStartPosition()
		{
			jumping = false;
			falling = false;
			angle = 0;
			transform.localPosition = originalPosition + Vector3.up * dropHeight;
		}

		public float getBallSize()
		{
			return ballSize;
		}

		public void fadeIn()
		{
			ballMesh.SetActive(true);
			ballMesh.transform.localScale = Vector3.one * 0.01f;
			ballMesh.transform.DOScale(ballSize, 0.3f);
		}

		public void moveDownOnStart()
		{
			moveDown(() => {
				gameManager.startGame();
				isStarted = true;
			});
		}

		public void moveDownOnContinue(Action onDone)
		{
			moveDown(onDone);
		}

		void moveDown(Action onDone)
		{
			transform.DOLocalMoveY(originalPosition.y, 0.3f).OnComplete(() => onDone());
		}
	}
}
