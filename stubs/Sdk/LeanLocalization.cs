// Stand-in for Lean Localization (Lean.Localization.LeanLocalization): phrases from Resources/Localization/English, lines "key=text".
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Localization
{
	public class LeanLocalization
	{
		static Dictionary<string, string> phrases;

		/// <summary>The phrase's text, or null when the phrase file lacks it.</summary>
		public static string GetTranslationText(string phraseName)
		{
			if (phrases == null) phrases = load();
			return phraseName != null && phrases.TryGetValue(phraseName, out string text) ? text : null;
		}

		static Dictionary<string, string> load()
		{
			Dictionary<string, string> found = new Dictionary<string, string>();
			TextAsset file = Resources.Load("Localization/English") as TextAsset;
			if (file == null)
			{
				Debug.LogWarning("LeanLocalization: no phrase file Localization/English");
				return found;
			}
			foreach (string raw in file.text.Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				int eq = line.IndexOf('=');
				if (eq <= 0) continue;
				found[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
			}
			return found;
		}
	}
}
