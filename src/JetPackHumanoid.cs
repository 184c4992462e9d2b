/*
 * Flies a humanoid with a jetpack on each physics step. It reads the stick for this player's side
 * and turns it into a camera-relative horizontal push. It then adds a constant counter-gravity
 * acceleration and leans the body toward the push. When isSlippy is set, the push is added as
 * acceleration, so motion keeps momentum; otherwise it overwrites the horizontal velocity. Flame
 * particles and a looping wind sound, set up in Start and destroyed in OnDisable, switch between
 * idle and thrusting whenever the push becomes zero or nonzero.
 */
using UnityEngine;
using InControl;

public class JetPackHumanoid : HumanoidPusher {

	public ParticleSystem flamePS1;
	public ParticleSystem flamePS2;

	/// <summary>
	/// Applied on every step as gravityMultiplier times Physics.gravity; at -1.001 the added
	/// acceleration points against Physics.gravity and is 0.1 percent larger than it.
	/// </summary>
	public float gravityMultiplier = -1.001f;
	AudioSource jetSound;

	public bool isSlippy = false;

	/// <summary>
	/// Destroys the wind sound's game object; every later volume change in FixedUpdate is guarded
	/// by a null check on jetSound.
	/// </summary>
	void OnDisable() {
		if (jetSound != null) {
			Destroy(jetSound.gameObject);
		}
	}

	protected override void Start() {
		base.Start();
		flamePS1.Stop();
		flamePS2.Stop();

		// The sound starts at the idle volume of 0.15, which FixedUpdate raises to 0.45 while
		// thrusting and lowers again when the push drops to zero.
		jetSound = AudioController.instance.PlayMovingPositioned(SoundEnum.WindLoop, transform);
		jetSound.loop = true;
		jetSound.volume = 0.15f;
		jetSound.pitch = 0.25f;
	}


	protected override void FixedUpdate() {
		if (isKilled) { return; }
		if (isSlippy) {

			var inputDevice = GetInput();

	        Vector2 movementVector;

	        if (isLeft) {
	            // Keyboard devices carry their own stick vectors, so the exact type check reads
	            // those instead of the stick values on the input device.
	            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ?  inputDevice.LeftStick.Value : (inputDevice as KeyboardDeviceInput).leftStick;
	        } else {
	            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ? inputDevice.RightStick.Value : (inputDevice as KeyboardDeviceInput).rightStick;
	        }


	        // Drawn anew on each step, so the push length varies between 100 and 600 times the
	        // fixed step.
	        movementSpeed = Random.Range(100f, 600f);

			Vector3 camForward = playerCamera.gameObject.transform.TransformDirection(Vector3.forward);
			camForward.y = 0;
			camForward = camForward.normalized;




			// Rotates the flattened forward 90 degrees clockwise about Y to get the camera's
			// right; for example, forward (0,0,1) gives (1,0,0).
			Vector3 finalCamRight = new Vector3(camForward.z, 0, -camForward.x); 




			// Normalizing keeps only the stick's direction. With a speed of 300 and a 0.02 s step,
			// the push has length 6, and a centered stick yields zero, which stops the flames
			// below.
			Vector3 moveForce = movementSpeed * Time.fixedDeltaTime * ((movementVector.x * finalCamRight) + (movementVector.y * camForward)).normalized;

	        
			// Slippy mode: the push builds up as acceleration, so the body keeps sliding after the
			// input stops.
			myRigidBody.AddForce(moveForce, ForceMode.Acceleration);

	        myRigidBody.AddForce(gravityMultiplier*Physics.gravity, ForceMode.Acceleration);

			///Rotate player
			SetCharacterRotation(moveForce);

			// Only flamePS1 is checked; both systems are always started and stopped together, so
			// it stands for the pair.
			if (flamePS1.isPlaying && moveForce.sqrMagnitude <= 0) {
				flamePS1.Stop();
				flamePS2.Stop();
				if (jetSound != null) {
					jetSound.volume = 0.15f;
				}
			} else if (!flamePS1.isPlaying && moveForce.sqrMagnitude > 0) {
				flamePS1.Play();
				flamePS2.Play();
				if (jetSound != null) {
					jetSound.volume = 0.45f;
				}
			}
		} else {
			var inputDevice = GetInput();

	        Vector2 movementVector;

	        if (isLeft) {
	            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ?  inputDevice.LeftStick.Value : (inputDevice as KeyboardDeviceInput).leftStick;
	        } else {
	            movementVector = (GetInput().GetType() != typeof(KeyboardDeviceInput)) ? inputDevice.RightStick.Value : (inputDevice as KeyboardDeviceInput).rightStick;
	        }


	        movementSpeed = Random.Range(100f, 600f);

			Vector3 camForward = playerCamera.gameObject.transform.TransformDirection(Vector3.forward);
			camForward.y = 0;
			camForward = camForward.normalized;




			Vector3 finalCamRight = new Vector3(camForward.z, 0, -camForward.x); 




			Vector3 moveForce = movementSpeed * Time.fixedDeltaTime * ((movementVector.x * finalCamRight) + (movementVector.y * camForward)).normalized;


			Vector3 velocity = myRigidBody.velocity;
	        // Replaces the horizontal velocity outright but keeps y, so vertical motion comes only
	        // from gravity and the counter-gravity force.
	        velocity.x = moveForce.x;
	        velocity.z = moveForce.z;

	        
	        myRigidBody.velocity = velocity;
	        myRigidBody.AddForce(gravityMultiplier*Physics.gravity, ForceMode.Acceleration);

			///Rotate player
			SetCharacterRotation(moveForce);

			if (flamePS1.isPlaying && moveForce.sqrMagnitude <= 0) {
				flamePS1.Stop();
				flamePS2.Stop();
				if (jetSound != null) {
					jetSound.volume = 0.15f;
				}
			} else if (!flamePS1.isPlaying && moveForce.sqrMagnitude > 0) {
				flamePS1.Play();
				flamePS2.Play();
				if (jetSound != null) {
					jetSound.volume = 0.45f;				
				}
			}
		}
	}



	private float leanAmount = 0;
	/// <summary>
	/// leanAmount rises or falls by the frame time and is clamped to 0..1, giving a tilt of up to
	/// 45 degrees about the local x axis; for example, half a second of thrust from rest gives 0.5,
	/// which is 22.5 degrees.
	/// </summary>
	protected override void SetCharacterRotation(Vector3 movementVector) {
		if (movementVector.sqrMagnitude > 0) {
			leanAmount += Time.deltaTime;
		} else {
			leanAmount -= Time.deltaTime;
		}
		leanAmount = Mathf.Max(0, Mathf.Min(leanAmount, 1));

		// The facing is rebuilt from a flat direction, and with no push the current forward is
		// flattened first, so the previous lean is removed before the new one is applied.
		movementVector.y = 0;
		if (movementVector.sqrMagnitude > 0) {
			transform.rotation = Quaternion.LookRotation(movementVector, Vector3.up);
		} else {
			Vector3 flattened = new Vector3(transform.forward.x, 0, transform.forward.z);
			transform.rotation = Quaternion.LookRotation(flattened, Vector3.up);
		}
   		
		transform.rotation = transform.rotation * Quaternion.AngleAxis(leanAmount * 45f, Vector3.right);
	}
}
