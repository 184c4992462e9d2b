/*
 * Moves a player character only sideways, along the camera's flattened right axis, and knocks back
 * any rigidbody it touches. The collision callbacks collect touching bodies into a dictionary
 * keyed by instance ID, so a body seen in both Enter and Stay is stored once. The next FixedUpdate
 * pushes each collected body away from the character and plays a bounce sound for each one. It
 * then wiggles once if any body was hit and empties the set, so each body is pushed at most once
 * per physics step. Awake must create the dictionary before any collision arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using InControl;
using DarkTonic.MasterAudio;

public class PinballBumperCharacter : HumanoidPusher
{
    public float upForce = 3f;
    public float bounceLimit = 15f;

    public Wiggler wiggler;

    private Dictionary<int, Collision> bounceThese;

    public GameObject bouncePSPrefab;

    private SoundEnum[] bounceSound = new SoundEnum[] { SoundEnum.Bounce1, SoundEnum.Bounce2, SoundEnum.Bounce3 }; 

    protected override void FixedUpdate()
    {
        if (isKilled)
        {
            return;
        }

        InputDevice inputDevice = GetInput();

        Vector2 inputVector = (!isLeft) ? ((GetInput().GetType() == typeof(KeyboardDeviceInput)) ? (inputDevice as KeyboardDeviceInput).rightStick : inputDevice.RightStick.Value) : ((GetInput().GetType() == typeof(KeyboardDeviceInput)) ? (inputDevice as KeyboardDeviceInput).leftStick : inputDevice.LeftStick.Value);

        Vector3 camForward = playerCamera.transform.TransformDirection(Vector3.forward);
        camForward.y = 0f;
        camForward = camForward.normalized;
        // The forward vector turned 90 degrees about Y; for example, forward (0,0,1) gives right
        // (1,0,0).
        Vector3 camRight = new Vector3(camForward.z, 0, -camForward.x);

        float scaledMoveSpeed = movementSpeed * Time.fixedDeltaTime;

        // Normalizing keeps only the sign of the stick's x, so any tilt gives full speed and zero
        // input gives zero; vertical velocity is kept as it was.
        Vector3 finalDesiredMovement = scaledMoveSpeed * (inputVector.x * camRight).normalized;
        Vector3 finalMovement = myRigidBody.velocity;
        finalMovement.x = finalDesiredMovement.x;
        finalMovement.z = finalDesiredMovement.z;
        myRigidBody.velocity = finalMovement;

        finalMovement.y = 0f;

        float horizontalSpeed = finalMovement.magnitude;

        animator.SetSpeed(horizontalSpeed);

        foreach (int id in bounceThese.Keys)
        {
            AudioController.instance.PlayPositionedOneShot(bounceSound, transform.position, playerCamera.transform);
            // The strength scales with the body's vertical speed, clamped to 1..bounceLimit: with
            // upForce 3 and bounceLimit 15, a fall at 20 gives 45 and a rest at 0.5 gives 3. The
            // push points from this character to the body, and Acceleration mode ignores the
            // body's mass.
            Vector3 realForce = upForce * Mathf.Max(1f, Mathf.Min(bounceLimit, Mathf.Abs(bounceThese[id].rigidbody.velocity.y))) * (bounceThese[id].transform.position - transform.position).normalized;

            bounceThese[id].rigidbody.AddForce(realForce, ForceMode.Acceleration);
        }

        if (bounceThese.Count > 0)
        {
            wiggler.Wiggle(0.33f, 1f);
        }

        bounceThese.Clear();

    }

    private void Awake()
    {
        bounceThese = new Dictionary<int, Collision>();
    }

    public override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);

        if (collision.rigidbody != null)
        {
            if (!bounceThese.ContainsKey(collision.rigidbody.GetInstanceID()))
            {
                bounceThese.Add(collision.rigidbody.GetInstanceID(), collision);
            }
        }
    }

    private void OnCollisionStay(Collision collision)
    {

        if (collision.rigidbody != null)
        {
            if (!bounceThese.ContainsKey(collision.rigidbody.GetInstanceID()))
            {
                bounceThese.Add(collision.rigidbody.GetInstanceID(), collision);
            }
        }
    }

}
