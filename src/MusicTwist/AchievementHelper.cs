/*
 * Unlocks the CloudOnce achievement matching a game key, and logs the key just before unlocking.
 */
using CloudOnce;
using CloudOnce.Internal;

namespace MusicTwist
{
	/// <summary>
	/// Maps the game's achievement keys to the CloudOnce achievements.
	/// </summary>
	public static class AchievementHelper
	{
		public static void unlockAchievement(string key)
		{
			UnifiedAchievement achievement = null;
			// The three perfect keys map to the achievements for 5, 10 and 30 perfects in a row.
			switch (key) {
			case "first_purchase":
				achievement = Achievements.first_purchase;
				break;
			case "perfect_5":
				achievement = Achievements.get_5_perfects_in_a_row;
				break;
			case "perfect_10":
				achievement = Achievements.get_10_perfects_in_a_row;
				break;
			case "perfect_30":
				achievement = Achievements.get_30_perfects_in_a_row;
				break;
			}
			Utils.Log("AchievementHelper", "unlock " + key);
			achievement.Unlock();
		}
	}
}
