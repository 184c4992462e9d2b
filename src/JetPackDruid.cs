/*
 * A druid that flies. Each physics step reads one stick the way PusherDruid does, but with a
 * randomized speed. It sets horizontal velocity, pushes against gravity, leans toward its motion
 * and switches two flame effects on with movement.
 */
using UnityEngine;
using InControl;

public class JetPackDruid : PusherDruid {

	public ParticleSystem flamePS1;
	public ParticleSystem flamePS2;

	/// <summary>
	/// Applied as gravityMultiplier times Physics.gravity as an acceleration. The default -1.001
	/// slightly outweighs gravity, so the body drifts upward.
	/// </summary>
	public float gravityMultiplier = -1.001f;

	protected override void Start() {
		base.Start();
		flamePS1.Stop();
		flamePS2.Stop();
	}

	protected override void FixedUpdate() {

		var inputDevice = GetInput();

        Vector2 movementVector;

        if (isLeft) {
            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ?  inputDevice.LeftStick.Value : (inputDevice as KeyboardDeviceInput).leftStick;
        } else {
            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ? inputDevice.RightStick.Value : (inputDevice as KeyboardDeviceInput).rightStick;
        }


        // The speed is drawn again every physics step between 100 and 600, so the horizontal speed
        // varies from step to step.
        movementSpeed = Random.Range(100f, 600f);

		Vector3 camForward = playerCamera.gameObject.transform.TransformDirection(Vector3.forward);
		camForward.y = 0;
		camForward = camForward.normalized;




		Vector3 finalCamRight = new Vector3(camForward.z, 0, -camForward.x); 




		Vector3 moveForce = movementSpeed * Time.fixedDeltaTime * ((movementVector.x * finalCamRight) + (movementVector.y * camForward)).normalized;


		Vector3 velocity = myRigidBody.velocity;
        velocity.x = moveForce.x;
        velocity.z = moveForce.z;

        
        myRigidBody.velocity = velocity;
        myRigidBody.AddForce(gravityMultiplier*Physics.gravity, ForceMode.Acceleration);

		///Rotate player
		druidAnimator.LeanIntoFacingVector(moveForce);

		// Only flamePS1 is checked, since both systems are always started and stopped together.
		if (flamePS1.isPlaying && moveForce.sqrMagnitude <= 0) {
			flamePS1.Stop();
			flamePS2.Stop();
		} else if (!flamePS1.isPlaying && moveForce.sqrMagnitude > 0) {
			flamePS1.Play();
			flamePS2.Play();
		}
	}
}
