/*
 * Unity button whose look is partly driven by other code. In play mode it drops automatic returns
 * to Normal, so it keeps its Highlighted or Pressed look until Deselect, called from OnPointerExit
 * or from outside, resets it. Highlight, Deselect and PulsePressed call the base transition
 * directly, so they bypass that filter, and they do nothing while the button is not interactable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MultiButton : Button
{
    public bool disableAllInteraction { get; set; }

    protected override void Awake()
    {
        base.Awake();
        disableAllInteraction = false;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        Deselect();
    }

    /// <summary>
    /// In play mode a non-interactable button only accepts Disabled, and Normal requests are
    /// dropped. In the editor every state passes through.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        if (Application.isPlaying)
        {
            if (!interactable && state != SelectionState.Disabled)
            {
                return;
            }

            if (!interactable)
            {
                state = SelectionState.Disabled;
            }

            if (state == SelectionState.Normal)
            {
                return;
            }

            base.DoStateTransition(state, instant);
        }
        else
        {
            base.DoStateTransition(state, instant);
        }
    }

    public void Highlight()
    {
        if (!interactable)
        {
            return;
        }

        base.DoStateTransition(SelectionState.Highlighted, false);
    }

    public void Deselect()
    {
        if (!interactable)
        {
            return;
        }

        base.DoStateTransition(SelectionState.Normal, false);
    }

    /// <summary>
    /// This must be run with StartCoroutine. It shows Pressed for 0.05 s of scaled time, then
    /// Highlighted.
    /// </summary>
    public IEnumerator PulsePressed()
    {
        if (!interactable)
        {
            yield break;
        }

        base.DoStateTransition(SelectionState.Pressed, false);
        yield return new WaitForSeconds(0.05f);
        base.DoStateTransition(SelectionState.Highlighted, false);
    }

}
