using System.Collections.Generic;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Leaderboard scene: a title, ten record rows and a Back button wired to LeaderboardScene.
/// </summary>
public static class LeaderboardScenes
{
	public static void register()
	{
		EngineLoop.registerScene("TwistTheBall-PlatformJumper/Scene/Leaderboard", delegate {
			GameObject root = Build.go("Leaderboard");
			LeaderboardScene scene = root.AddComponent<LeaderboardScene>();
			scene.title = Build.text(root.transform, "Title");
			scene.rows = new List<Text>();
			for (int i = 0; i < 10; i++) {
				scene.rows.Add(Build.text(root.transform, "Row" + (i + 1)));
			}
			Build.button(root.transform, "Back", scene.onClickBack, "Back");
		});
	}
}
