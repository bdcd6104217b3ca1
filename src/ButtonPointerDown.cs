/*
 * A Selectable that fires its onPressDown event as soon as the left pointer button goes down, and
 * also on a submit action. Both paths go through Press, which drops the event while the component
 * is inactive or not interactable. A submit also shows the Pressed state for colors.fadeDuration
 * of unscaled time through a coroutine, then restores whatever selection state is current at that
 * point.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

[AddComponentMenu("UI/ButtonPointerDown", 30)]
public class ButtonPointerDown : Selectable, IPointerDownHandler, ISubmitHandler
{
    [Serializable]
    public class ButtonPressedDownEvent : UnityEvent { }

    [FormerlySerializedAs("onPressDown")]
    [SerializeField]
    private ButtonPressedDownEvent m_OnPressDown = new ButtonPressedDownEvent();

    protected ButtonPointerDown()
    { }

    public ButtonPressedDownEvent onPressDown
    {
        get { return m_OnPressDown; }
        set { m_OnPressDown = value; }
    }

    private void Press()
    {
        if (!IsActive() || !IsInteractable())
            return;

        UISystemProfilerApi.AddMarker("Button.onPressDown", this);
        m_OnPressDown.Invoke();
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // Right and middle presses return here, so only the left button can raise the event.
        if (eventData.button != PointerEventData.InputButton.Left)
            return;

        Press();
    }

    public virtual void OnSubmit(BaseEventData eventData)
    {
        Press();

        // if we get set disabled during the press
        // don't run the coroutine.
        if (!IsActive() || !IsInteractable())
            return;

        DoStateTransition(SelectionState.Pressed, false);
        StartCoroutine(OnFinishSubmit());
    }

    private IEnumerator OnFinishSubmit()
    {
        var fadeTime = colors.fadeDuration;
        var elapsedTime = 0f;

        // Counts unscaled time, so the Pressed look still ends while Time.timeScale is 0; a
        // fadeDuration of 0 skips the loop and restores the state on the next step.
        while (elapsedTime < fadeTime)
        {
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }

        DoStateTransition(currentSelectionState, false);
    }
}
