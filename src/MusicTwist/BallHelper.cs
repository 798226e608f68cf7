using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// Keeps the balls in PlayerPrefs: the default ball (remote config), the balls bought and the one in use.
	/// </summary>
	public static class BallHelper
	{
		const string KEY_DEFAULT_BALL = "default_ball";
		const string KEY_CURRENT_BALL = "current_ball";
		const string KEY_OWNED_BALL = "owned_ball_";

		/// <summary>
		/// Called from a worker thread (RemoteConfig's fetch continuation), so it touches only PlayerPrefs.
		/// </summary>
		public static void swapDefaultBall(int ballId)
		{
			PlayerPrefs.SetInt(KEY_DEFAULT_BALL, ballId);
		}

		public static int getDefaultBall()
		{
			return PlayerPrefs.GetInt(KEY_DEFAULT_BALL, 0);
		}

		/// <summary>
		/// The ball chosen by the user, else the default ball.
		/// </summary>
		public static int getCurrentBall()
		{
			return PlayerPrefs.GetInt(KEY_CURRENT_BALL, getDefaultBall());
		}

		public static void setCurrentBall(int ballId)
		{
			PlayerPrefs.SetInt(KEY_CURRENT_BALL, ballId);
			PlayerPrefs.Save();
		}

		public static bool isBallOwned(int ballId)
		{
			return ballId == getDefaultBall() || PlayerPrefs.GetInt(KEY_OWNED_BALL + ballId, 0) == 1;
		}

		public static void setBallOwned(int ballId)
		{
			PlayerPrefs.SetInt(KEY_OWNED_BALL + ballId, 1);
			PlayerPrefs.Save();
		}
	}
}
