/*
 * A flying pusher variant. Each physics step it reads one stick, turns it into a camera-relative
 * horizontal move, adds lift, and applies the result as a force. The autoSpinScript speed and two
 * looping helicopter sounds switch between a hover state and an active state depending on whether
 * there is input. Both loops are destroyed on Kill or OnDisable. When duplicated for a slingshot
 * round, the copy registers itself with that round, disables itself and shifts sideways.
 */
using UnityEngine;
using System.Collections.Generic;

public class HumanoidHelicopterMan : HumanoidPuller
{
    public AutoSpinScript autoSpinScript;
    AudioSource helicopterLoop;
    /// <summary>
    /// One loop plays in each state: the first while moving, the second while hovering. FixedUpdate
    /// swaps their volumes.
    /// </summary>
    AudioSource helicopterLoop2;
    float highVolume = 0.1f;
    /// <summary>
    /// Never assigned here, so it stays 0, and whichever loop is "low" is silent rather than just
    /// quieter.
    /// </summary>
    float lowVolume;
    public RoundInstanceBayonSlingshot slingshotRound;
    /// <summary>
    /// Both lift values are per second and are multiplied by fixedDeltaTime before use; input
    /// selects the stronger active value.
    /// </summary>
    public float upwardHelicopterForceActive = 10.0f;
    public float upwardHelicopterForceInactive = 1.0f;

    protected override void Start()
    {
        base.Start();
        // Start begins in the hover state, with the moving loop muted and the hover loop audible,
        // until the first FixedUpdate sets volumes from input. Start runs only once, so a
        // re-enabled copy does not recreate destroyed loops; the null checks in FixedUpdate cover
        // that case.
        helicopterLoop = AudioController.instance.PlayMovingPositioned(SoundEnum.HelicopterLoop, this.transform);
        helicopterLoop.volume = lowVolume;
        helicopterLoop.loop = true;

        helicopterLoop2 = AudioController.instance.PlayMovingPositioned(SoundEnum.HelicopterLoop2, this.transform);
        helicopterLoop2.volume = highVolume;
        helicopterLoop2.loop = true;

    }

    public override void Kill(GameObject requesting, PusherKillMode killMode = PusherKillMode.none)
    {
        // The isKilled guard makes a second call do nothing, so base.Kill and the sound cleanup
        // run only once.
        if (isKilled)
        {
            return;
        }
        base.Kill(requesting, killMode);

        // Destroying the whole GameObject of each AudioSource stops the loop and removes the
        // object that follows this character.
        if(helicopterLoop != null)    
            Destroy(helicopterLoop.gameObject);

        if (helicopterLoop2 != null)
            Destroy(helicopterLoop2.gameObject);
    }

    void OnDisable()
    {
        // Disabling the component ends the loops even when it was not killed, including the
        // disable done by FixAfterDuplicate.
        if(helicopterLoop != null)    
            Destroy(helicopterLoop.gameObject);

        if (helicopterLoop2 != null)
            Destroy(helicopterLoop2.gameObject);
    }

    /// <summary>
    /// Only copies that reference a slingshot round are changed. Their co-op instruction lists are
    /// replaced with empty ones, they register with the round, and they disable themselves so this
    /// FixedUpdate no longer drives them.
    /// </summary>
    public override void FixAfterDuplicate(GameObject original)
    {
        base.FixAfterDuplicate(original);

        if (slingshotRound != null)
        {
            twoPlayerInstructions = new List<CoopBehaviour>();
            threePlayerInstructions = new List<CoopBehaviour>();
            fourPlayerInstructions = new List<CoopBehaviour>();
            slingshotRound.helicopterMenGos.Add(this.gameObject);
            slingshotRound.helicopterInputScripts.Add(this);
            this.enabled = false;

            // Count is read after this copy was added. The second copy moves 1.5 units along its
            // right, and any other count (first, third and so on) moves 1.5 units to the left.
            if (slingshotRound.helicopterMenGos.Count == 2)
            {
                transform.position = transform.position + 1.5f * transform.right;
            }
            else
            {
                transform.position = transform.position - 1.5f * transform.right;
            }
        }
    }

    protected override void FixedUpdate()
    {
        if (isKilled)
        {
            return;
        }
        // Get the input manager reference (or the keyboard input manager reference, if player asks for it) and then get right stick or left stick value 
        var inputDevice = GetInput();
        // isLeft chooses the left or right stick. Keyboard input exposes its own stick fields and
        // is matched by exact type, so a subclass of KeyboardDeviceInput would take the InControl
        // stick path instead.
        var analogVector = (isLeft) ? (GetInput().GetType() == typeof(KeyboardDeviceInput)) ? (((KeyboardDeviceInput)(inputDevice)).leftStick) : inputDevice.LeftStick.Value : (GetInput().GetType() == typeof(KeyboardDeviceInput)) ? (((KeyboardDeviceInput)(inputDevice)).rightStick) : inputDevice.RightStick.Value;
        // Getting the direction the camera is facing as XZ planar vector
        Vector3 camForward = playerCamera.transform.TransformDirection(Vector3.forward);
        camForward.y = 0.0f;
        camForward = camForward.normalized;
        // Get the directional right vector from our forward vector via Cross product of perpendicular vectors with right hand rule!
        Vector3 camRight = new Vector3(camForward.z, 0.0f, -camForward.x);

        // The two branches compute the same movement and differ only in force mode. VelocityChange
        // ignores the body's mass, while Impulse below is divided by it.
        if (setVelocity)
        {
            // Normalizing drops the stick's deflection, so any input gives full movementSpeed. For
            // example, speed 5 at a 0.02 s step adds 0.1 per step. No input normalizes to zero,
            // which selects hover.
            Vector3 movement = movementSpeed * Time.fixedDeltaTime * ((analogVector.x * camRight) + (analogVector.y * camForward)).normalized;

            // Hover uses weak lift and a slow 1.5 spin; active flight uses strong lift and a 2.5
            // spin, with the loops swapped.
            if (movement.sqrMagnitude <= 0.0f)
            {
                movement.y = Time.fixedDeltaTime * upwardHelicopterForceInactive;
                autoSpinScript.spinSpeed = new Vector3(0, 1.5f, 0);
                if (helicopterLoop != null)
                {
                    helicopterLoop.volume = lowVolume;
                }
                if (helicopterLoop2 != null)
                {
                    helicopterLoop2.volume = highVolume;
                }
            }
            else
            {

                movement.y = Time.fixedDeltaTime * upwardHelicopterForceActive;
                autoSpinScript.spinSpeed = new Vector3(0, 2.5f, 0);

                if (helicopterLoop != null)
                {
                    helicopterLoop.volume = highVolume;
                }
                if (helicopterLoop2 != null)
                {
                    helicopterLoop2.volume = lowVolume;
                }
            }

            myRigidBody.AddForce(movement, ForceMode.VelocityChange);

            // Lift is removed before animating and turning, so speed and facing use horizontal
            // motion only. The magnitude check avoids LookRotation on a zero vector.
            movement.y = 0;
            float magnitude = movement.magnitude;
            animator.SetSpeed(magnitude);

            if (magnitude > 0.0f)
            {
                // Vector2.up converts implicitly to the Vector3 (0,1,0) used as the up direction.
                this.transform.rotation = Quaternion.LookRotation(movement, Vector2.up);
            }
        }
        else
        {
            Vector3 movement = movementSpeed * Time.fixedDeltaTime * ((analogVector.x * camRight) + (analogVector.y * camForward)).normalized;

            if (movement.sqrMagnitude <= 0.0f)
            {
                movement.y = Time.fixedDeltaTime * upwardHelicopterForceInactive;
                autoSpinScript.spinSpeed = new Vector3(0, 1.5f, 0);

                if (helicopterLoop != null)
                {
                    helicopterLoop.volume = lowVolume;
                }
                if (helicopterLoop2 != null)
                {
                    helicopterLoop2.volume = highVolume;
                }
            }
            else
            {
                movement.y = Time.fixedDeltaTime * upwardHelicopterForceActive;
                autoSpinScript.spinSpeed = new Vector3(0, 2.5f, 0);
                if (helicopterLoop != null)
                {
                    helicopterLoop.volume = highVolume;
                }
                if (helicopterLoop2 != null)
                {
                    helicopterLoop2.volume = lowVolume;
                }
            }

            // Impulse divides by mass, so heavier bodies gain less speed than in the
            // VelocityChange branch.
            myRigidBody.AddForce(movement, ForceMode.Impulse);

            movement.y = 0;
            float magnitude = movement.magnitude;
            animator.SetSpeed(magnitude);
            if (magnitude > 0.0f)
            {
                this.transform.rotation = Quaternion.LookRotation(movement, Vector2.up);
            }
        }

    }
}
