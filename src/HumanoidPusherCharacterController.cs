/*
 * Moves a humanoid with a CharacterController instead of a Rigidbody: each fixed step turns the
 * input stick into a camera-relative horizontal displacement of full movementSpeed length, adds a
 * constant downward step for gravity, and moves by it. The horizontal length drives the animation
 * speed, and the object turns to face any non-zero move. Collisions are only forwarded to the
 * animation controller, and a coroutine randomly points the head at the pushed or target position.
 */
using UnityEngine;
using System.Collections;
using InControl;

public class HumanoidPusherCharacterController : Pusher
{
    public float movementSpeed = 5f;
    public CharacterController myCharacterController;
    public PusherCharacterAnimationControllerScript animator;
    /// <summary>
    /// Downward distance per second, applied per step, e.g. -5 at a 0.02 fixed step moves 0.1 down.
    /// </summary>
    public float gravity = -5;

    protected override void Start()
    {
        base.Start();
        StartCoroutine(HeadAnimations());
    }

    protected virtual void FixedUpdate()
    {
        var device = GetInput();

        // Keyboard devices supply their own stick vectors, other devices InControl's sticks; left
        // players use the left stick.
        var move = (!isLeft) ? (GetInput().GetType() != typeof (KeyboardDeviceInput)) ? device.RightStick.Value : ((device as KeyboardDeviceInput)).rightStick : (GetInput().GetType() != typeof (KeyboardDeviceInput)) ? device.LeftStick.Value : ((device as KeyboardDeviceInput)).leftStick; 

        // Convert movement to be based on camera angle
        var camForward = playerCamera.transform.TransformDirection(Vector3.forward);
        camForward.y = 0;
        camForward = camForward.normalized;
        Vector3 camRight = new Vector3(camForward.z, 0, -camForward.x);

        var targetMove = movementSpeed * Time.fixedDeltaTime * (move.x * camRight + move.y * camForward).normalized;
        targetMove.y = Time.fixedDeltaTime * gravity;
        // Move takes a displacement for this step, not a velocity.
        myCharacterController.Move(targetMove);
        var currentVel = targetMove;
        currentVel.y = 0;
        var speed = currentVel.magnitude;

        animator.SetSpeed(speed);
        // A zero move keeps the current facing; LookRotation gets only a non-zero horizontal
        // vector.
        if (speed > 0)
        {
            transform.rotation = Quaternion.LookRotation(currentVel, Vector2.up);
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        animator.OnCollisionEnter(collision);
    }

    public void OnCollisionExit(Collision collision)
    {
        animator.OnCollisionExit(collision);
    }

    /// <summary>
    /// After two frames, every 1 to 10 seconds the head may track the pushed position (one-in-two
    /// chance) or, on a second roll, the target position, for 1 to 10 seconds before clearing it.
    /// </summary>
    private IEnumerator HeadAnimations()
    {
        yield return null;
        yield return null;
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(1f, 10f));
            if (Random.value < 0.5f && pushedPosition != null)
            {
                animator.SetHeadTrackingTransform(pushedPosition);
                yield return new WaitForSeconds(Random.Range(1f, 10f));
                animator.SetHeadTrackingTransform(null);
            }
            else if (Random.value < 0.5f && targetPosition != null)
            {
                animator.SetHeadTrackingTransform(targetPosition);
                yield return new WaitForSeconds(Random.Range(1f, 10f));
                animator.SetHeadTrackingTransform(null);
            }
        }
    }
}
