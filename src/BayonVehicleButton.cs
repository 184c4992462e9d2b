/*
 * Moves a physical button mesh between two positions depending on whether a collider tagged
 * "Pusher" is touching its trigger. Trigger callbacks only raise a flag, and FixedUpdate reads and
 * clears that flag each physics step, so contact has to be renewed every step to keep the button
 * held. Each change of state stops the opposite coroutine, starts a 0.1 second slide and plays a
 * sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BayonVehicleButton : MonoBehaviour
{
    public GameObject button;
    public Transform inpos;
    public Transform outpos;
    /// <summary>
    /// Set by OnTriggerStay and cleared by FixedUpdate at the end of every step.
    /// </summary>
    private bool triggered;

    public bool buttonPressed { get; protected set; }

    private void Awake() {
        buttonPressed = false;
    }

    private void OnTriggerStay(Collider collider) {
        if (collider.gameObject.tag == "Pusher") {
            triggered = true;
        }
    }

    private void FixedUpdate() {
            if (triggered) {
                if (!buttonPressed) {
                    // The coroutines are started by name so that this name-based stop can
                    // interrupt a slide still running in the other direction.
                    StopCoroutine("MoveButtonIn");
                    StartCoroutine("MoveButtonOut");
                }
                buttonPressed = true;
            } else {
                if (buttonPressed) {
                    StopCoroutine("MoveButtonOut");
                    StartCoroutine("MoveButtonIn");
                }
                buttonPressed = false;
            }
            triggered = false;
    }

    private IEnumerator MoveButtonOut() {
        float moveTimer = 0;
        float moveTime = 0.1f;
        Vector3 buttonStart = button.transform.localPosition;
        AudioController.instance.PlayPositionedOneShot(SoundEnum.PhysicalButtonOff, transform.position, null);
        while (moveTimer < moveTime) {
            moveTimer += Time.deltaTime;
            yield return null;
            // The lerp runs after the yield, so the first frame does not move. With 0.02 s frames,
            // t goes 0.2, 0.4, and so on up to 1.
            button.transform.localPosition = Vector3.Lerp(buttonStart, outpos.localPosition, moveTimer / moveTime);
        }
        // Snaps to the exact end point, because the last t can overshoot 1.
        button.transform.localPosition = outpos.localPosition;
    }

    private IEnumerator MoveButtonIn() {
        float moveTimer = 0;
        float moveTime = 0.1f;
        Vector3 buttonStart = button.transform.localPosition;
        AudioController.instance.PlayPositionedOneShot(SoundEnum.PhysicalButtonOn, transform.position, null);
        while (moveTimer < moveTime) {
            moveTimer += Time.deltaTime;
            yield return null;
            button.transform.localPosition = Vector3.Lerp(buttonStart, inpos.localPosition, moveTimer / moveTime);
        }
        button.transform.localPosition = inpos.localPosition;
    }
}
