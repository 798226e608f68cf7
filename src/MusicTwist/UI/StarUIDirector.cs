/*
 * Shows the user's star count in a child Text and forces layout rebuilds so surrounding UI fits
 * the new text width. Instances refresh on enable, and updateAllObjects lets callers refresh every
 * active instance at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MusicTwist.UI {
    public class StarUIDirector : MonoBehaviour
    {
        public void updateUI()
        {
            // Any exception, such as a missing Text component, is swallowed, leaving the previous
            // text in place.
            try {
                GetComponentInChildren<Text>().text = User.main.stars.ToString();

                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                // Rebuilding the parent group too lets sibling elements shift to match the resized
                // counter.
                if (GetComponentInParent<HorizontalLayoutGroup>() != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponentInParent<HorizontalLayoutGroup>().GetComponent<RectTransform>());
                }
            } catch (Exception)
            {
            }
        }

        private void OnEnable()
        {
            updateUI();
        }

        internal static void updateAllObjects()
        {
            StarUIDirector[] uiDirectors = FindObjectsOfType<StarUIDirector>();
            
            foreach (StarUIDirector uiDir in uiDirectors)
            {
                uiDir.updateUI();
            }

        }
    }
}
