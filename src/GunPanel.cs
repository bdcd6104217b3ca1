/*
 * Slides the panel open and shut with a DOTween move and an arrow rotation, and cycles through the
 * Guns list in one of two modes. ScrollGuns briefly selects each gun in turn and stops once it is
 * back at the selected one. Autorotate keeps selecting the next reachable gun every
 * AutorotateDelay seconds until it is cancelled. Starting either mode cancels the other, and the
 * flags stop a mode from being started twice. All timing uses unscaled time, so Time.timeScale
 * does not affect it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class GunPanel : MonoBehaviour
{
    public float OpenDistance;
    public float ChangeStateDuration;
    public AnimationCurve ChangeStateEase;
    public RectTransform ArrowImage;
    public float ArrowRotationDuration;
    public AnimationCurve ArrowRotationEase;
    public float ScrollGunsDelay;
    public float AutorotateDelay;
    public AutorotateButton AutorotateButton;
    public List<Gun> Guns;
    RectTransform rectTransform;
    Tween changeStateTween;
    bool state;
    bool scrollingGuns;
    bool autorotating;

    void Start()
    {
        rectTransform = transform as RectTransform;
    }

    public void ChangeState()
    {
        // A toggle is ignored while the last slide is still playing, because the target is offset
        // from the current position and a mid-slide start would leave the panel at a partial
        // offset.
        if (changeStateTween == null || !changeStateTween.IsPlaying())
        {
            // With state false the panel moves down by OpenDistance and the arrow turns to 90
            // degrees; with state true it moves up and turns to 270.
            changeStateTween = rectTransform.DOAnchorPos(rectTransform.anchoredPosition + Vector2.up * OpenDistance * (state ? 1 : -1), ChangeStateDuration).SetEase(ChangeStateEase).SetUpdate(true);
            ArrowImage.DORotate(Vector3.forward * (state ? 270 : 90), ArrowRotationDuration).SetEase(ArrowRotationEase).SetUpdate(true);
            state = !state;
        }
    }

    public void CancelScrollingGuns()
    {
        scrollingGuns = false;
        // Stopping by name only affects coroutines started by name, so both modes are started with
        // strings.
        StopCoroutine("scrollGuns");
    }

    public void CancelAutorotate()
    {
        autorotating = false;
        AutorotateButton.Toggle(false);
        StopCoroutine("autorotate");
    }

    public void ScrollGuns()
    {
        CancelAutorotate();

        if (!scrollingGuns)
        {
            scrollingGuns = true;
            StartCoroutine("scrollGuns");
        }
    }

    public void Autorotate()
    {
        CancelScrollingGuns();

        if (!autorotating)
        {
            autorotating = true;
            StartCoroutine("autorotate");
        }
    }

    IEnumerator scrollGuns()
    {
        // Steps from the gun after the selected one and wraps around, e.g. 4 guns with index 1
        // selected visits 2, 3, 0, then 1, which ends the loop without a further wait.
        int currentI = Guns.IndexOf(Gun.SelectedGun);
        int i = currentI;

        while (true)
        {
            i++;

            if (i == Guns.Count)
                i = 0;

            Guns[i].SelectTemporarily();

            if (i == currentI)
                break;

            yield return new WaitForSecondsRealtime(ScrollGunsDelay);
        }

        scrollingGuns = false;
    }

    IEnumerator autorotate()
    {
        int i = Guns.IndexOf(Gun.SelectedGun);

        while (true)
        {
            yield return new WaitForSecondsRealtime(AutorotateDelay);

            // Skips guns whose UnlockLevel - 1 is above the current level, so only reachable guns
            // are selected.
            do
            {
                i++;

                if (i == Guns.Count)
                    i = 0;
            }
            while (Guns[i].UnlockLevel - 1 > Singleton<LevelsManager>.I.CurrentLevel);

            Guns[i].Select();
        }
    }
}
