/*
 * Registers the diamond store scene, whose DiamondStore component gets a parent for the pack list,
 * a hidden PackRow template and a message text.
 */
using MusicTwist.UI;
using UnityEngine;

/// <summary>
/// The diamond store scene.
/// </summary>
public static class StoreScenes
{
	public static void register()
	{
		EngineLoop.registerScene(DiamondStore.SCENE, () => {
			GameObject root = Build.go("DiamondStore");
			DiamondStore store = root.AddComponent<DiamondStore>();
			Build.text(root.transform, "Title", "Diamond Store");
			Build.text(Build.add<DiamondUIDirector>(root.transform, "UserDiamonds").transform, "Text");
			store.listParent = Build.go("Packs", root.transform).transform;
			GameObject row = Build.go("PackRow", root.transform);
			Build.text(row.transform, "Diamonds");
			Build.text(row.transform, "Price");
			Build.button(row.transform, "Buy", null, "Buy");
			// The template row is hidden and stays under the root; its Buy button has no handler
			// here.
			row.SetActive(false);
			store.itemTemplate = row;
			store.messageText = Build.text(root.transform, "Message");
			Build.button(root.transform, "Close", store.close, "Close");
		});
	}
}
