using UnityEngine;

namespace MusicTwist.UI
{
	/// <summary>
	/// The songbook's song preview player; here it only keeps and logs its state.
	/// </summary>
	public class SongPreviewer : MonoBehaviour
	{
		public static SongPreviewer instance;

		public string state = "stopped";

		void Awake()
		{
			instance = this;
		}

		public void stop()
		{
			setState("stopped");
		}

		public void pause()
		{
			setState("paused");
		}

		void setState(string newState)
		{
			state = newState;
			Utils.Log("SongPreviewer", state);
		}
	}
}
