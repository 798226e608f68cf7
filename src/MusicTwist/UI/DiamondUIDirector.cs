using System;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// Shows the user's diamonds in its child Text, like StarUIDirector does for stars.
	/// </summary>
	public class DiamondUIDirector : MonoBehaviour
	{
		public void updateUI()
		{
			try {
				GetComponentInChildren<Text>().text = User.main.diamonds.ToString();

				LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
				if (GetComponentInParent<HorizontalLayoutGroup>() != null) {
					LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInParent<RectTransform>());
				}
			} catch (Exception) {
			}
		}

		private void OnEnable()
		{
			updateUI();
		}

		/// <summary>Refreshes every active diamond display, for use after the diamond count changes.</summary>
		public static void updateAllObjects()
		{
			foreach (DiamondUIDirector uiDir in FindObjectsOfType<DiamondUIDirector>()) {
				uiDir.updateUI();
			}
		}
	}
}
