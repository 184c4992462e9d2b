/*
 * Animates a bouncing pogo character from a sine phase and moves it from stick input in
 * FixedUpdate. Update advances the phase, feeds it to two SineMove components and fires a spring
 * effect near each zero of the sine. The collision callbacks count contacts with Terrain or Pushed
 * objects, so the phase can pause in the air. Depending on setVelocity, movement either sets the
 * horizontal velocity and faces the character along it, or adds a force.
 */
using UnityEngine;
using InControl;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class PogoPusher : HumanoidPusher {

    public SineMove humanoidMover;
    public SineMove pogoMover;
    public float cyclesPerSecond = 1f;

    public List<ParticleSystem> sproingPS;

    public float timerStart;

    private float sineTimer;
    private int touchedTerrainCounts = 0;
    private bool canSproing = true;

	protected override void Start()
    {
        // timerStart sets the starting phase in radians.
        sineTimer = timerStart;
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
        // The phase moves on while in contact, or while the sine is away from zero. In the air it
        // stops once |sin| drops below 0.15 and waits for a contact. One cycle is 2π, so
        // cyclesPerSecond 1 at 50 frames per second adds π/25 per frame.
        if (touchedTerrainCounts > 0 || Mathf.Abs(Mathf.Sin(sineTimer)) > 0.15f)
        {
            sineTimer += 2 * Mathf.PI * cyclesPerSecond * Time.deltaTime;
        }

        // The humanoid runs 0.1 rad behind the pogo.
        humanoidMover.UpdateSineTimer(sineTimer - 0.1f);
        pogoMover.UpdateSineTimer(sineTimer);

        // Fires once near each zero of the sine and rearms only after |sin| passes 0.9, so with
        // cyclesPerSecond 1 it fires at most twice a second.
        if(canSproing && Mathf.Abs(Mathf.Sin(sineTimer)) < 0.05f)
        {
            foreach(ParticleSystem ps in sproingPS)
            {
                ps.Play();
            }
            AudioController.instance.PlayPositionedOneShot(new SoundEnum[] { SoundEnum.Spring1, SoundEnum.Spring2, SoundEnum.Spring3 },
                transform.position, null, 0.25f);
            canSproing = false;
        }else if(!canSproing && Mathf.Abs(Mathf.Sin(sineTimer)) > 0.9f)
        {
            canSproing = true;
        }
    }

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
        Vector3 camRight = new Vector3(camForward.z, 0, -camForward.x);


        if (setVelocity)
        {
            float scaledMoveSpeed = movementSpeed * Time.fixedDeltaTime;
            Vector3 finalDesiredMovement = scaledMoveSpeed * (inputVector.x * camRight + inputVector.y * camForward).normalized;
            Vector3 finalMovement = myRigidBody.velocity;
            finalMovement.x = finalDesiredMovement.x;
            finalMovement.z = finalDesiredMovement.z;
            myRigidBody.velocity = finalMovement;

            finalMovement.y = 0f;

            float horizontalSpeed = finalMovement.magnitude;

            if (horizontalSpeed > 0)
            {
                // Guarded because LookRotation needs a nonzero direction; the vector is flat
                // because both camera axes have y set to 0.
                transform.rotation = Quaternion.LookRotation(finalDesiredMovement, Vector3.up);
            }

            (animator as PogoCharacterAnimationController).SetCharacterSpeed(finalMovement);
        }
        else
        {
            Vector3 finalDesiredMovement = movementSpeed * Time.fixedDeltaTime * (inputVector.x * camRight + inputVector.y * camForward).normalized;

            //We wanna add more force as a player gets faster on an incline to make the player more controllable
            if (slopeHelper && finalDesiredMovement.sqrMagnitude > 0.0f)
            {
                // With no input the vector is zero, so standing still adds no lift.
                finalDesiredMovement.y = slopeHelpFactor;
            }
            else if (!slopeHelper)
            {
                finalDesiredMovement.y = 0f;
            }

            myRigidBody.AddForce(finalDesiredMovement, forceMode);
            finalDesiredMovement = myRigidBody.velocity;
            finalDesiredMovement.y = 0f;

            (animator as PogoCharacterAnimationController).SetCharacterSpeed(finalDesiredMovement);
        }

    }

    public override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);

        // A counter rather than a flag, so touching several such objects keeps the phase running
        // until the last one is left.
        if(collision.gameObject.tag == "Terrain" || collision.gameObject.tag == "Pushed")
        {
            touchedTerrainCounts++;
        }
    }

    public override void OnCollisionExit(Collision collision)
    {
        base.OnCollisionExit(collision);

        if (collision.gameObject.tag == "Terrain" || collision.gameObject.tag == "Pushed")
        {
            touchedTerrainCounts--;
        }
    }
}
