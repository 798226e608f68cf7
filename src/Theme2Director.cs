/*
 * Drives theme 2's in-game effects. On wake it registers its color packs with GradientController
 * and drops the dust rain or ball trail at low graphics levels. While enabled it reacts to
 * game-state events by tuning the dust rain, hiding trails, pausing or resuming the GridMoving and
 * switching color sets. It reacts to combo changes by setting dust intensity and combo colors, and
 * to jumps by showing one of two ball trails during a run of perfect jumps.
 */
using System.Collections.Generic;
using DG.Tweening;
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;

/// <summary>
/// Effects control handler for theme 2 in-game UI
/// </summary>
public class Theme2Director : MonoBehaviour, LanreTec.EventListener<LanreTec.GameEvent>, LanreTec.EventListener<LanreTec.ComboGainEvent>, LanreTec.EventListener<LanreTec.PlayerJumpingEvent>
{
    public ParticleSystem dustRain;

    public GameObject liveBallTrail;
    public Player player;
    public SkyBackground outGameSkyColor;
    public List<ColorPack> runtimeColors;
    public List<ColorPack> comboColors;

    /// <summary>
    /// This is a second copy of the live trail, parented to the player. isCloneTurn picks which of
    /// the two shows during the next run of perfect jumps.
    /// </summary>
    GameObject ballTrailClone;
    bool isCloneTurn = false;

    // Use this for initialization
    void Awake()
    {
        GradientController.instance.setupForTheme(outGameSkyColor, runtimeColors, comboColors);
        // Objects are destroyed, not hidden, and Unity then reports them as null. That is why
        // later handlers test dustRain and liveBallTrail against null.
        if (GameSystem.graphicLevel < 2)
        {
            Destroy(dustRain.gameObject);
        }
        if (GameSystem.graphicLevel < 1)
        {
            Destroy(liveBallTrail);
        }
        else
        {
            // The clone exists only when liveBallTrail survives, so the liveBallTrail null checks
            // also guard every use of ballTrailClone.
            ballTrailClone = Instantiate(liveBallTrail, player.transform);
        }
        GradientController.instance.switchToColorInGame();
    }

    public void OnEvent(LanreTec.GameEvent newEvent)
    {
        if (newEvent.EventName.Equals("GameComplete") ||
            newEvent.EventName.Equals("GameOver"))
        {
            if (dustRain != null)
            {
                var emission = dustRain.emission;
                emission.rateOverTime = 0.5f;
                var main = dustRain.main;
                main.simulationSpeed = 1f;
            }
            if (liveBallTrail != null)
            {
                liveBallTrail.SetActive(false);
                ballTrailClone.SetActive(false);
            }
            // Sets the trail flag back to true after hiding both trails, which is the state the
            // jump handler expects when no trail is shown.
            player.enableTheme1BallTrail = true;
            GradientController.instance.switchToColorSceneResult();
        }
        else if (newEvent.EventName.Equals("GameContinue"))
        {
            FindObjectOfType<GridMoving>().pause();
            GradientController.instance.switchToColorInGame();
        }
        else if (newEvent.EventName.Equals("GameRestart"))
        {
            FindObjectOfType<GridMoving>().pause();
            GradientController.instance.switchToColorInGame();
        }
        else if (newEvent.EventName.Equals("PlayerStartRunning") && GameSystem.graphicLevel > 0)
        {
            FindObjectOfType<GridMoving>().resume();
        }
    }

    public void OnEvent(LanreTec.ComboGainEvent newEvent)
    {
        int combo = newEvent.combo;
        if (combo == 0)
        {
            GradientController.instance.resetToRuntimeColor();
            if (dustRain != null)
            {
                var emission = dustRain.emission;
                emission.rateOverTime = 0.3f;
                var main = dustRain.main;
                main.simulationSpeed = 1f;
            }
        }
        else
        {
            // Only the step to combo 1 speeds the dust up to rate 1 at double simulation speed;
            // higher combos leave it as it was set.
            if (combo == 1 && dustRain != null)
            {
                var emission = dustRain.emission;
                emission.rateOverTime = 1f;
                var main = dustRain.main;
                main.simulationSpeed = 2f;
            }
            GradientController.instance.switchToComboColor(combo - 1);
        }
    }

    public void OnEvent(LanreTec.PlayerJumpingEvent newEvent)
    {
        // player.enableTheme1BallTrail is true while this class shows no trail. The first perfect
        // jump clears the flag and shows one trail, and later perfect jumps do nothing. A
        // non-perfect jump then hides both trails, sets the flag back and flips isCloneTurn, so
        // successive perfect runs alternate between the original and the clone.
        if (newEvent.isPerfect)
        {
            if (liveBallTrail != null)
            {
                if (player.enableTheme1BallTrail)
                {
                    player.enableTheme1BallTrail = false;
                    if (isCloneTurn)
                    {
                        ballTrailClone.SetActive(true);
                    }
                    else
                    {
                        liveBallTrail.SetActive(true);
                    }
                }
            }
        }
        else
        {
            if (liveBallTrail != null)
            {
                if (!player.enableTheme1BallTrail)
                {
                    isCloneTurn = !isCloneTurn;
                    player.enableTheme1BallTrail = true;
                    liveBallTrail.SetActive(false);
                    ballTrailClone.SetActive(false);
                }
            }
        }
    }

    void OnEnable()
    {
        LanreTec.EventRegister.StartEventListener<LanreTec.GameEvent>(this);
        LanreTec.EventRegister.StartEventListener<LanreTec.ComboGainEvent>(this);
        LanreTec.EventRegister.StartEventListener<LanreTec.PlayerJumpingEvent>(this);
    }

    void OnDisable()
    {
        LanreTec.EventRegister.StopEventListener<LanreTec.GameEvent>(this);
        LanreTec.EventRegister.StopEventListener<LanreTec.ComboGainEvent>(this);
        LanreTec.EventRegister.StopEventListener<LanreTec.PlayerJumpingEvent>(this);
    }
}
