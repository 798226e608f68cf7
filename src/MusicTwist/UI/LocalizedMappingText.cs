using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// A Text showing a translated phrase with values filled into its {0}, {1}... places.
	/// </summary>
	public class LocalizedMappingText : MonoBehaviour
	{
		public string phraseName;
		string[] values = new string[0];

		public void updatePhraseName(string phraseKey)
		{
			phraseName = phraseKey;
			updateText();
		}

		public void updateValues(string[] args)
		{
			values = args;
			updateText();
		}

		void updateText()
		{
			if (string.IsNullOrEmpty(phraseName)) {
				return;
			}
			string phrase = LeanLocalization.GetTranslationText(phraseName) ?? phraseName;
			GetComponent<Text>().text = string.Format(phrase, values);
		}
	}
}
