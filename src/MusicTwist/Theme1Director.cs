/*
 * Ties the theme's sky and background effects to game flow. On wake it hands its color packs to
 * the shared GradientController, keeps or destroys the background line and cube groups by graphics
 * level, and starts in-game colors. While enabled it listens for game-state events: it switches to
 * result colors when the game ends, and back to in-game colors on continue or restart. It also
 * maps combo counts onto combo color packs.
 */
using System.Collections.Generic;
using DG.Tweening;
using MusicTwist.UI;
using UnityEngine;

namespace MusicTwist
{
    /// <summary>
    /// Effects control handler for theme 1 in-game UI
    /// </summary>
    public class Theme1Director : MonoBehaviour, LanreTec.EventListener<LanreTec.GameEvent>, LanreTec.EventListener<LanreTec.ComboGainEvent>
    {
        public GameObject bgLineGroup;
        public GameObject bgCubeGroup;

        public SkyBackground outGameSkyColor;

        public List<ColorPack> runtimeColors;
        public List<ColorPack> comboColors;

        // Use this for initialization
        void Awake()
        {
            GradientController.instance.setupForTheme(outGameSkyColor, runtimeColors, comboColors);
            // The line group survives only at graphics level 1 or higher with the bgLine setting
            // on. Otherwise it is destroyed rather than hidden, so nothing later can re-enable it.
            if (GameSystem.graphicLevel < 1 || !GameSystem.instance.bgLine)
            {
                Destroy(bgLineGroup);
            }
            else
            {
                bgLineGroup.SetActive(true);
            }

            // The cubes need graphics level 2 or higher, one step above the lines.
            if (GameSystem.graphicLevel < 2)
            {
                Destroy(bgCubeGroup);
            }
            else
            {
                bgCubeGroup.SetActive(true);
            }
            GradientController.instance.switchToColorInGame();
        }

        public void OnEvent(LanreTec.GameEvent newEvent)
        {
            if (newEvent.EventName.Equals("GameComplete") ||
                newEvent.EventName.Equals("GameOver"))
            {
                GradientController.instance.switchToColorSceneResult();
            }
            else if (newEvent.EventName.Equals("GameContinue"))
            {
                GradientController.instance.switchToColorInGame();
                if (GalaxyBackGround2.instance != null)
                {
                    GalaxyBackGround2.instance.onRestart();
                }
            }
            else if (newEvent.EventName.Equals("GameRestart"))
            {
                GradientController.instance.switchToColorInGame();
                if (GalaxyBackGround2.instance != null)
                {
                    GalaxyBackGround2.instance.onRestart();
                }
            }
        }

        public void OnEvent(LanreTec.ComboGainEvent newEvent)
        {
            // Combo 0 means the streak broke, so colors fall back to the runtime set. Combo n uses
            // pack n-1, so combo 1 picks comboColors index 0.
            if (newEvent.combo == 0)
            {
                GradientController.instance.resetToRuntimeColor();
            }
            else
            {
                GradientController.instance.switchToComboColor(newEvent.combo - 1);
            }
        }

        void OnEnable()
        {
            // Registration is paired with OnDisable, so a disabled director stops receiving
            // events.
            LanreTec.EventRegister.StartEventListener<LanreTec.GameEvent>(this);
            LanreTec.EventRegister.StartEventListener<LanreTec.ComboGainEvent>(this);
        }

        void OnDisable()
        {
            LanreTec.EventRegister.StopEventListener<LanreTec.GameEvent>(this);
            LanreTec.EventRegister.StopEventListener<LanreTec.ComboGainEvent>(this);
        }
    }
}
