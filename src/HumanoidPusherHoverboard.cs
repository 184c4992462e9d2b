/*
 * Adds hoverboard behaviour to the humanoid pusher: a looping motor sound whose volume and pitch
 * follow the body's speed, an explosion when the sit-on-ground kill lands, and feeding the
 * animator the speed vector instead of a scalar. With flyingfix set it keeps its own terrain
 * contact count and, in force mode, pushes the board down while nothing is touched. The animation
 * controller must be a PusherHoverAnimationController for the casts to work.
 */
using System.Collections;
using UnityEngine;

public class HumanoidPusherHoverboard : HumanoidPusher
{
    public PSPool explosionPool;
    public GameObject myHoverBoard;

    private AudioSource hoverboardSound;
    private float volLow = 0;
    private float volHigh = 0.5f;
    private float freqLow = 1f;
    private float freqHigh = 2f;

    /// <summary>
    /// Counted only while flyingfix is set, apart from the base class's count.
    /// </summary>
    private int touchedTerrainsCoutns;

    public bool flyingfix = false;

    private void OnEnable()
    {
        // Sound starts quiet and at base pitch; FixedUpdate raises both with speed.
        hoverboardSound = AudioController.instance.PlayMovingPositioned(SoundEnum.ElectricMotorLoop, transform, null, 1);
        hoverboardSound.loop = true;
        hoverboardSound.volume = volLow;
        hoverboardSound.pitch = freqLow;
    }

    private void OnDisable()
    {
        // Disabling the component, as the kill coroutines do, stops the motor sound by destroying
        // its object.
        if (hoverboardSound != null)
        {
            Destroy(hoverboardSound.gameObject);
        }
    }

    public override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);
        if (flyingfix && collision.gameObject.tag == "Terrain")
        {
            touchedTerrainsCoutns++;
        }
    }

    public override void OnCollisionExit(Collision collision)
    {
        base.OnCollisionExit(collision);
        if (flyingfix && collision.gameObject.tag == "Terrain")
        {
            touchedTerrainsCoutns--;
        }
    }

    protected override IEnumerator FallAndSit()
    {
        animator.SetToFalling();
        while (!internalTouchingTerrain())
        {
            myRigidBody.AddForce(100 * Time.deltaTime * Vector3.down);
            yield return null;
        }
        // play sound
        if (myHoverBoard != null && explosionPool != null)
        {
            myHoverBoard.SetActive(false);
            explosionPool.PlayImpactPS(myHoverBoard.transform.position);
            AudioController.instance.PlayPositionedOneShot(SoundEnum.FireExplosion6, myHoverBoard.transform.position);
        }
        (animator as PusherHoverAnimationController).footIKWeight = 0;
        animator.SetToSittingOnGround();
        this.enabled = false;
        yield break;
    }

    protected override void FixedUpdate()
    {
        if (isKilled)
        {
            return;
        }

        // Movement Code
        var device = GetInput();
        var move = (!isLeft) ? (GetInput().GetType() != typeof (KeyboardDeviceInput)) ? device.RightStick.Value : ((device as KeyboardDeviceInput)).rightStick : (GetInput().GetType() != typeof (KeyboardDeviceInput)) ? device.LeftStick.Value : ((device as KeyboardDeviceInput)).leftStick; 

        var camForward = playerCamera.transform.TransformDirection(Vector3.forward);
        camForward.y = 0;
        camForward = camForward.normalized;
        Vector3 camRight = new Vector3(camForward.z, 0, -camForward.x);


        if (setVelocity)
        {
            var targetMove = movementSpeed * Time.fixedDeltaTime * (move.x * camRight + move.y * camForward).normalized;
            
            var currentVel = myRigidBody.velocity;
            currentVel.x = targetMove.x;
            currentVel.z = targetMove.z;
            myRigidBody.velocity = currentVel;
            currentVel.y = 0;
            float horVelSpeed = currentVel.magnitude;

            if (horVelSpeed > 0)
            {
                transform.rotation = Quaternion.LookRotation(targetMove, Vector2.up);
            }
            (animator as PusherHoverAnimationController).SetCharacterSpeed(currentVel);
        }
        else
        {
            var targetMove = movementSpeed * Time.fixedDeltaTime * (move.x * camRight + move.y * camForward).normalized;
            if (slopeHelper && targetMove.sqrMagnitude > 0)
            {
                targetMove.y = slopeHelpFactor;
            }
            else if (!slopeHelper)
            {
                targetMove.y = 0;
            }

            // Off terrain the force gains an extra downward part, e.g. 25 times a 0.02 step gives
            // 0.5.
            if (flyingfix && touchedTerrainsCoutns <= 0)
            {
                targetMove.y -= Time.fixedDeltaTime * 25;
            }


            myRigidBody.AddForce(targetMove, forceMode);
            // Animator gets the body's actual horizontal velocity after the force, not the
            // intended move.
            targetMove = myRigidBody.velocity;
            targetMove.y = 0;
            (animator as PusherHoverAnimationController).SetCharacterSpeed(targetMove);
        }
        // adjust sound
        if (hoverboardSound != null)
        {
            var vel = myRigidBody.velocity.magnitude;
            // Speed over 2 is mapped onto 0 to 1 and capped, e.g. speed 1 gives 0.5, volume 0.25
            // and pitch 1.5; speed 2 or more gives the highs.
            float horVelSpeed = Mathf.Min(1, vel / 2f);
            hoverboardSound.volume = Mathf.Lerp(volLow, volHigh, horVelSpeed);
            hoverboardSound.pitch = Mathf.Lerp(freqLow, freqHigh, horVelSpeed);
        }
    }
}
