/*
 * Moves a player character only forward and back, along the camera's flattened forward axis, using
 * the right stick unless isLeft picks the left one.
 */
using UnityEngine;
using InControl;

public class PlungerGuy : HumanoidPusher {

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

        float scaledMoveSpeed = movementSpeed * Time.fixedDeltaTime;

        // Only the stick's y counts, and normalizing keeps just its sign, so any push gives full
        // speed; the rigidbody's vertical velocity is left as it was.
        Vector3 finalDesiredMovement = scaledMoveSpeed * (inputVector.y * camForward).normalized;
        Vector3 finalMovement = myRigidBody.velocity;
        finalMovement.x = finalDesiredMovement.x;
        finalMovement.z = finalDesiredMovement.z;
        myRigidBody.velocity = finalMovement;

        finalMovement.y = 0f;

        float horizontalSpeed = finalMovement.magnitude;

        animator.SetSpeed(horizontalSpeed);
    }

    /// <summary>
    /// Empty, so calls with a movement vector leave the rotation unchanged.
    /// </summary>
    protected override void SetCharacterRotation(Vector3 movementVector)
    {
        
    }
}
