using MusicTwist.UI;
using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// Theme 2's floor grid on the ball's rig: while running it slides back at the game speed,
	/// wrapping every cell, so it seems to pass under the ball.
	/// </summary>
	public class GridMoving : MonoBehaviour
	{
		public float cellSize = 2f;

		bool running;
		float startZ;

		void Awake()
		{
			startZ = transform.localPosition.z;
		}

		void Update()
		{
			if (!running) {
				return;
			}
			Vector3 pos = transform.localPosition;
			pos.z -= GameManager.gameSpeed * Time.deltaTime;
			if (pos.z < startZ - cellSize) {
				pos.z += cellSize;
			}
			transform.localPosition = pos;
		}

		public void pause()
		{
			running = false;
		}

		public void resume()
		{
			running = true;
		}
	}
}
