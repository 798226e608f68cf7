/*
 * Chooses the gameplay theme. A positive theme id maps to enum member id-1, so id 1 gives the
 * first member; zero or less picks a random member.
 */
using UnityEngine;
using Themes = MusicTwist.GameSystem.THEME;

namespace MusicTwist
{
    /// <summary>
    /// Class that help to pick the single theme in a random session
    /// </summary>
    public class ThemeHelper : MonoBehaviour
    {
        public static void initTheme()
        {
            // initTheme reads the last stored id and falls back to the remote-config default.
            GameSystem.currentThemeId = PlayerPrefs.GetInt("current_theme_id", RemoteConfig.DEFAULT_THEME_ID);
            if (GameSystem.currentThemeId > 0)
            { 
                GameSystem.currentTheme = (Themes)(GameSystem.currentThemeId - 1);
            }
            else
            {
                GameSystem.currentTheme = Utils.randomEnumValue<Themes>();
            }
        }

        public static void switchTheme()
        {
            GameSystem.currentThemeId = RemoteConfig.getInstance().getGameplayThemeId();
            if (GameSystem.currentThemeId > 0)
            {
                GameSystem.currentTheme = (Themes)(GameSystem.currentThemeId - 1);
            }
            else
            {
                // A random pick is redrawn until it differs from the current theme, so in random
                // mode each switch changes the theme.
                var oldTheme = GameSystem.currentTheme;
                GameSystem.currentTheme = Utils.randomEnumValue<Themes>();
                while (oldTheme == GameSystem.currentTheme)
                {
                    GameSystem.currentTheme = Utils.randomEnumValue<Themes>();
                }
            }
            // The id is stored, not the picked theme, so a random session saves a non-positive id
            // and the next initTheme picks randomly again.
            PlayerPrefs.SetInt("current_theme_id", GameSystem.currentThemeId);
            PlayerPrefs.Save();
        }
    }
}
