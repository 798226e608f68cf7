using UnityEngine;

namespace MusicTwist
{
	/// <summary>
	/// The player: stars and diamonds, kept in PlayerPrefs. There is no sign-in.
	/// </summary>
	public class User
	{
		const string PREFS_STARS = "user_stars";
		const string PREFS_DIAMONDS = "user_diamonds";

		public static User main = new User();

		public int stars {
			get { return PlayerPrefs.GetInt(PREFS_STARS, 0); }
			set { PlayerPrefs.SetInt(PREFS_STARS, value); PlayerPrefs.Save(); }
		}

		public int diamonds {
			get { return PlayerPrefs.GetInt(PREFS_DIAMONDS, 0); }
			set { PlayerPrefs.SetInt(PREFS_DIAMONDS, value); PlayerPrefs.Save(); }
		}
	}
}
