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

        Vector3 pCP = playerCamera.transform.TransformDirection(Vector3.forward);
        pCP.y = 0f;
        pCP = pCP.normalized;
        Vector3 cR = new Vector3(pCP.z, 0, -pCP.x);

        float scaledMoveSpeed = movementSpeed * Time.fixedDeltaTime;

        Vector3 finalDesiredMovement = scaledMoveSpeed * (inputVector.y * pCP).normalized;
        Vector3 finalMovement = myRigidBody.velocity;
        finalMovement.x = finalDesiredMovement.x;
        finalMovement.z = finalDesiredMovement.z;
        myRigidBody.velocity = finalMovement;

        finalMovement.y = 0f;

        float magX = finalMovement.magnitude;

        animator.SetSpeed(magX);
    }

    protected override void SetCharacterRotation(Vector3 movementVector)
    {
        
    }
}
