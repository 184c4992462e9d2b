/*
 * Moves a rigidbody back and forth indefinitely. It glides to start plus moveAmount over moveTime,
 * waits downTime, glides back over moveTime, waits upTime, and then restarts. An optional looping
 * servo sound is audible only during glides, with a gas release one-shot at each stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class StepperBepper : MonoBehaviour {

    public Vector3 moveAmount;

    public float upTime = 1f;
    public float downTime = 1f;
    public float moveTime = 2f;

    private Rigidbody myRigidBody;
    private Vector3 startPosition;
    private Vector3 endPosition;

    public bool playSound;
    private AudioSource moveSound;

    private void Start()
    {
        // Both endpoints are captured once, so moving the object later does not shift the cycle.
        startPosition = transform.position;
        endPosition = startPosition + moveAmount;
        myRigidBody = GetComponent<Rigidbody>();

        if(playSound)
        {
            moveSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ServoLoop, transform);
            moveSound.loop = true;
            moveSound.volume = 0f;
            moveSound.pitch = 0.5f;
        }

        // Clearing first ensures that only one cycle coroutine runs.
        StopAllCoroutines();
        StartCoroutine(DoStepCycle());
    }

    private void OnDisable()
    {
        if(moveSound != null)
        {
            Destroy(moveSound.gameObject);
        }
    }

    private IEnumerator DoStepCycle()
    {
        // The null check covers playSound being turned on after Start, when no sound was created.
        if (playSound && moveSound != null)
        {
            moveSound.volume = 1f;
        }

        float timer = 0f;

        while (timer < moveTime)
        {
            float percent = timer / moveTime;
            myRigidBody.MovePosition(Vector3.Lerp(startPosition, endPosition, percent)); 

            yield return new WaitForFixedUpdate();

            timer += Time.deltaTime;
        }

        // The loop exits before percent reaches 1, so the exact end position is set here.
        myRigidBody.MovePosition(endPosition);

        if (playSound && moveSound != null)
        {
            moveSound.volume = 0f;
            AudioController.instance.PlayPositionedOneShot(SoundEnum.GasRelease, transform.position);
        }

        timer = 0f;

        while (timer < downTime)
        {
            yield return new WaitForFixedUpdate();

            timer += Time.deltaTime;
        }

        if (playSound && moveSound != null)
        {
            moveSound.volume = 1f;
        }

        timer = 0f;

        while (timer < moveTime)
        {
            float percent = timer / moveTime;
            myRigidBody.MovePosition(Vector3.Lerp(endPosition, startPosition, percent));

            yield return new WaitForFixedUpdate();

            timer += Time.deltaTime;
        }

        myRigidBody.MovePosition(startPosition);

        if (playSound && moveSound != null)
        {
            moveSound.volume = 0f;
            AudioController.instance.PlayPositionedOneShot(SoundEnum.GasRelease, transform.position);
        }

        timer = 0f;

        // The upTime wait ends each cycle back at the start position.
        while (timer < upTime)
        {

            yield return new WaitForFixedUpdate();

            timer += Time.deltaTime;
        }


        // Each cycle starts a fresh coroutine and then ends, so one cycle is live at a time and
        // the loop repeats indefinitely.
        StartCoroutine(DoStepCycle());
    }
}
