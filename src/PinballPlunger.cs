/*
 * Drives a pinball plunger from a separately moved puller object. Each physics step, the plunger
 * and a pushed rigidbody copy the puller's displacement, while a column rescales and a looping
 * groan rises in pitch with distance from the start. Once the pull exceeds a minimum and the first
 * PlungerGuy's scrubbed input points up, the guys are disabled. A coroutine then eases everything
 * back to the start and applies a final acceleration scaled by how far it was pulled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PinballPlunger : MonoBehaviour {

    public GameObject pullGuy;
    public Rigidbody pushedPiece;
    public GameObject column;
    public Vector3 columnScale = new Vector3(2f, 0.1f, 2f);

    public List<PlungerGuy> plungerGuys;

    public float maxForce = 50f;

    /// <summary>
    /// This is the pull distance at which pitch and column scale reach their end values; beyond it,
    /// percent exceeds 1 and Lerp clamps.
    /// </summary>
    private float maxDistance = 9f;
    private float minDistance = 3f;

    private Vector3 startPos;
    private Vector3 myPos;
    private Vector3 pullGuyPos;
    private Vector3 pushedPiecePos;
    private float myDelta;

    /// <summary>
    /// Cleared once on release and never set back, so the plunger launches a single time.
    /// </summary>
    private bool plunging = true;

    private AudioSource metalGroan;

    private void Awake()
    {
        startPos = transform.position;
        myPos = transform.position;
        pullGuyPos = pullGuy.transform.position;
        pushedPiecePos = pushedPiece.transform.position;
    }

    private void Start()
    {
        metalGroan = AudioController.instance.PlayMovingPositioned(SoundEnum.MetalGroan, transform);
        metalGroan.loop = true;
        metalGroan.volume = 0f;
        metalGroan.pitch = 0.25f;
    }

    private void OnDisable()
    {
        if(metalGroan != null)
        {
            Destroy(metalGroan.gameObject);
        }
    }

    private void FixedUpdate()
    {
        if (plunging)
        {
            Vector3 delta = pullGuy.transform.position - pullGuyPos;
            pullGuyPos = pullGuy.transform.position;

            if(delta.sqrMagnitude > 0.0001f)
            {
                metalGroan.volume = 0.5f;
            }else
            {
                // While the puller is still, the groan fades at one volume unit per second;
                // AudioSource keeps volume from going below 0.
                metalGroan.volume -= Time.fixedDeltaTime;
            }

            transform.position += delta;
            myPos = transform.position;

            pushedPiece.MovePosition(pushedPiece.transform.position + delta);
            pushedPiecePos = pushedPiece.transform.position;

            // This is the straight-line distance from the start; for example, pulling 4.5 units
            // gives percent 0.5 and pitch 0.625.
            myDelta = (startPos - transform.position).magnitude;

            float percent = myDelta / maxDistance;

            metalGroan.pitch = Mathf.Lerp(0.25f, 1f, percent);

            column.transform.localScale = Vector3.Lerp(Vector3.one, columnScale, percent);

            if (myDelta > minDistance)
            {
                // Only the first guy's input is read, so the list must hold at least one entry.
                if (plungerGuys[0].GetScrubbedMovementVector().y > 0.1f)
                {
                    plunging = false;
                    foreach (PlungerGuy pg in plungerGuys)
                    {
                        pg.enabled = false;
                    }
                    StartCoroutine(Eject(percent));
                }
            }
        }
    }

    private IEnumerator Eject(float forcePercent)
    {
        Vector3 distance = startPos - transform.position;
        Vector3 start = transform.position;

        float launchTimer = 0f;
        float launchTime = 0.25f;

        Vector3 scaleStart = column.transform.localScale;

        AudioController.instance.PlayPositionedOneShot(SoundEnum.PinballLaunch, transform.position);
        metalGroan.Stop();

        while (launchTimer < launchTime)
        {
            launchTimer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
            float percent = launchTimer / launchTime;
            // Squaring gives an ease-in: halfway through the timer, the plunger has covered a
            // quarter of the way back.
            percent *= percent;

            transform.position = Vector3.Lerp(start, start + distance, percent);

            column.transform.localScale = Vector3.Lerp(scaleStart, Vector3.one, percent);

            // The per-step change is taken from myPos, so the pushed piece moves by the same
            // amount as the plunger each step.
            Vector3 delta = transform.position - myPos;
            myPos = transform.position;

            pushedPiece.MovePosition(pushedPiece.transform.position + delta);
            pushedPiecePos = pushedPiece.transform.position;
        }

        //Final addForce!
        pushedPiece.AddForce(maxForce * forcePercent * distance.normalized, ForceMode.Acceleration);
    }

}
