/*
 * Plays a pulse on each player jump. The emission rings, sun, skyline and sunlight tween up over
 * timeUp; the first ring's completion then starts zoomIn, which eases them back down over
 * timeDown.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handle player jumping event to create the sun emission effect
/// </summary>
public class SunEmission : MonoBehaviour, LanreTec.EventListener<LanreTec.PlayerJumpingEvent>
{
    public List<Transform> emissions;
    public Transform sun;
    public Transform skylineEffect;
    public Image sunlight;
    public float timeUp = 0.15f;
    public float timeDown = 0.5f;
    public float scaleOfMin = 0.2f;
    public float scaleOfMax = 0.25f;
    public float minRange = 0.05f;
    public float maxRange = 0.15f;

    private int tweenId = 8102;

    private void OnEnable()
    {
        LanreTec.EventRegister.StartEventListener<LanreTec.PlayerJumpingEvent>(this);
    }

    private void OnDisable()
    {
        LanreTec.EventRegister.StopEventListener<LanreTec.PlayerJumpingEvent>(this);
    }

    public void emit()
    {
        // A new jump kills the running pulse in place without completing it, so the next pulse
        // starts from wherever the previous one stopped.
        DOTween.Kill(tweenId, false);
        for (int i = 0; i < emissions.Count; i++)
        {
            // Ring i grows to scaleOfMax + i*maxRange, so with defaults ring 2 reaches 0.25 + 0.3
            // = 0.55. If emissions is empty, no ring carries the OnComplete hook and zoomIn never
            // runs.
            var tweenEffet = emissions[i].DOScale(scaleOfMax + i * maxRange, timeUp).SetId(tweenId).SetEase(Ease.InQuad);
            if (i == 0)
            {
                tweenEffet.OnComplete(zoomIn);
            }
        }
        // With defaults the sun grows to 0.25/0.2 = 1.25, and zoomIn returns it to 1.
        sun.DOScale(scaleOfMax / scaleOfMin, timeUp).SetId(tweenId);
        skylineEffect.DOScale(1, timeUp).SetId(tweenId);
        sunlight.DOFade(1f, timeUp).SetId(tweenId);
    }

    public void OnEvent(LanreTec.PlayerJumpingEvent newEvent)
    {
        emit();
    }

    void zoomIn()
    {
        for (int i = 0; i < emissions.Count; i++)
        {
            emissions[i].DOScale(scaleOfMin + i * minRange, timeDown).SetId(tweenId);
        }
        sun.DOScale(1, timeDown).SetId(tweenId);
        skylineEffect.DOScale(0.7f, timeDown).SetId(tweenId);
        sunlight.DOFade(0.8f, timeDown).SetId(tweenId);
    }
}
