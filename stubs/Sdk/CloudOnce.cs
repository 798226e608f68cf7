// Stand-in for CloudOnce achievements (CloudOnce, CloudOnce.Internal): unlocks kept in PlayerPrefs; no cloud service here.
using CloudOnce.Internal;
using UnityEngine;

namespace CloudOnce
{
	public static class Achievements
	{
		public static UnifiedAchievement first_purchase { get; } = new UnifiedAchievement("first_purchase");
		public static UnifiedAchievement get_5_perfects_in_a_row { get; } = new UnifiedAchievement("get_5_perfects_in_a_row");
		public static UnifiedAchievement get_10_perfects_in_a_row { get; } = new UnifiedAchievement("get_10_perfects_in_a_row");
		public static UnifiedAchievement get_30_perfects_in_a_row { get; } = new UnifiedAchievement("get_30_perfects_in_a_row");
	}
}

namespace CloudOnce.Internal
{
	public class UnifiedAchievement
	{
		readonly string id;

		internal UnifiedAchievement(string id)
		{
			this.id = id;
		}

		string key { get { return "cloudonce_achievement_" + id; } }

		/// <summary>0 until unlocked on this device, then 1.</summary>
		public int getLocalLevel()
		{
			return PlayerPrefs.GetInt(key, 0);
		}

		public void Unlock()
		{
			PlayerPrefs.SetInt(key, 1);
			PlayerPrefs.Save();
			Debug.Log("CloudOnce: achievement " + id + " unlocked (kept on this device)");
		}
	}
}
