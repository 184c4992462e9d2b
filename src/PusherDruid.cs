/*
 * Moves a druid each physics step using one stick of its input device, picked by isLeft. Movement
 * is relative to the player camera's forward flattened onto the ground. The druid turns to face
 * the movement.
 */
using UnityEngine;
using InControl;

public class PusherDruid : Pusher {
	public Rigidbody myRigidBody;

	public DruidAnimator druidAnimator;

	protected float movementSpeed = 100;

	public override void OnCollisionEnter(Collision collision) {
		base.OnCollisionEnter(collision);
	}

	protected virtual void FixedUpdate() {


		var inputDevice = GetInput();

        Vector2 movementVector;

        // Keyboard devices expose the stick values as fields instead of through LeftStick and
        // RightStick.
        if (isLeft) {
            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ?  inputDevice.LeftStick.Value : (inputDevice as KeyboardDeviceInput).leftStick;
        } else {
            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ? inputDevice.RightStick.Value : (inputDevice as KeyboardDeviceInput).rightStick;
        }



		Vector3 camForward = playerCamera.gameObject.transform.TransformDirection(Vector3.forward);
		camForward.y = 0;
		camForward = camForward.normalized;




		// Turns camForward 90 degrees about Y, so a forward of (0,0,1) gives a right of (1,0,0).
		Vector3 finalCamRight = new Vector3(camForward.z, 0, -camForward.x); 



		// The direction is normalized, so how far the stick is tilted doesn't change the speed. At
		// speed 100 and a 0.02 s step, the horizontal speed is 2.
		Vector3 moveForce = movementSpeed * Time.fixedDeltaTime * ((movementVector.x * finalCamRight) + (movementVector.y * camForward)).normalized;


		Vector3 velocity = myRigidBody.velocity;
        velocity.x = moveForce.x;
        velocity.z = moveForce.z;
        
        myRigidBody.velocity = velocity;

		// Facing changes only on nonzero movement, because LookRotation needs a nonzero direction.
		if (moveForce.sqrMagnitude > 0) {
			druidAnimator.UpdateFacingVector(moveForce);
		}
	}
}
