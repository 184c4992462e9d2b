/*
 * Drives the feedback and round hooks of a physics object a player pushes around. It runs a
 * looping scrape sound whose volume and pitch follow speed while touching terrain, plays collision
 * sounds and impact particles limited by a cooldown, and can freeze after contact and end the
 * round. Initialize must supply the controller, camera and owning round before tutorials,
 * positioned sounds or round ending can work. Update watches for a player who stays still without
 * pressing lock and spawns a lock tutorial, and OnRoundEnd tears down the sound and any tutorial
 * pop-ups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class Pushed : MonoBehaviour
{
	public ControllerID playerControls { get; protected set; }
	public GameCamera playerCamera { get; protected set; }
	public RoundInstance ownerRoundInstance;

	protected bool initialized;
	//Freeze
	public bool freezeOnContact;
	/// <summary>
	/// Set once the object counts as frozen, through FreezeLentil or after the freeze delay; it
	/// stops OnCollisionEnter from starting another freeze.
	/// </summary>
	private bool hasFrozen;
	public float freezeTime;
    /// <summary>
    /// Set as soon as a freeze starts, so a second contact during the freezeTime wait starts no
    /// second coroutine.
    /// </summary>
    private bool isFreezing;
	public Rigidbody myRigidBody;
	public SoundEnum[] collisionSounds;

	/// <summary>
	/// Relative collision speed above which any hit plays an effect; it is compared squared, so the
	/// default 2 means a squared speed over 4.
	/// </summary>
	public float collisionVelocityToPlaySound=2f;

	public Transform overrideCameraTrackingPosition;
	public Transform overrideCameraDirectionPosition;

	/// <summary>
	/// Number of terrain colliders touching right now, raised on enter and lowered on exit; the
	/// scrape sound only follows speed while it is above zero.
	/// </summary>
	private int touchedTerrainCounts = 0;

    /// <summary>
    /// Scrape ranges: silent up to 0.75 volume, and 0.9 up to 1.2 pitch, as speed rises.
    /// </summary>
    private float volHigh = 0.75f;
	private float volLow = 0f;
    private float freqHigh = 1.2f;
	private float freqLow = 0.9f;
	AudioSource scrapeSound;

    public float hitEffectCoolDown = 0.15f;
    /// <summary>
    /// Counts down each physics step; while it is above zero, unforced collision effects are
    /// skipped.
    /// </summary>
    protected float coolDownTimer;

	public bool checkForInputToTutorial;
	Vector3 posLastFrame = Vector3.zero;
	Vector3 rotLastFrame = Vector3.zero;
	float checkTimer;
	/// <summary>
	/// Seconds without movement, rotation or a lock press before the lock tutorial appears.
	/// </summary>
	float checkTime = 5;

	protected PushedLockTutorial pushedLockTutorial;
	protected PushedPushTutorial pushedPushTutorial;

	public bool playSoundOnTerrainReconnect = true;

	public Vector3 tutorialSpawnPosition = new Vector3(0f, 2.5f, 0f);

	public bool HasFrozen() {
		return hasFrozen;
	}

	// Start is called before the first frame update
	protected virtual void Start() {

		// The looping scrape starts silent at low pitch and follows this transform; FixedUpdate
		// raises it with speed.
		scrapeSound = AudioController.instance.PlayMovingPositioned(SoundEnum.RockScrape2, transform, null, 1f);
		scrapeSound.loop = true;
		scrapeSound.volume = volLow;
		scrapeSound.pitch = freqLow;
		initialized = true;
	}
	public virtual void CreatePushTutorial() {
		// Loads the pop-up from Resources, parents it keeping world position, then places it at
		// tutorialSpawnPosition; it needs playerCamera from Initialize.
		GameObject pushTutorial = (GameObject) Instantiate(Resources.Load("Prefab/PushedPushTutorialPopUp"));
		pushTutorial.transform.SetParent(transform, true);
		pushTutorial.transform.localPosition = tutorialSpawnPosition;

		pushedPushTutorial = pushTutorial.GetComponent<PushedPushTutorial>();
		pushedPushTutorial.Initialize(playerCamera.transform);
	}
	public virtual void CreateLockTutorial() {
		GameObject lockTutorial = (GameObject) Instantiate(Resources.Load("Prefab/PushedLockTutorialPopUp"));
		lockTutorial.transform.SetParent(transform, true);
		lockTutorial.transform.localPosition = tutorialSpawnPosition;

		pushedLockTutorial = lockTutorial.GetComponent<PushedLockTutorial>();
		pushedLockTutorial.Initialize(playerControls, playerCamera.transform);
	}

	/// <summary>
	/// The camera tracks the override transform when set and this object otherwise; the direction
	/// target falls back further to the tracked position.
	/// </summary>
	public virtual Transform GetObjectTrackedPosition() {
		return overrideCameraTrackingPosition != null ? overrideCameraTrackingPosition : transform;
	}
	public virtual Transform GetCameraDirectionPosition() {
		return overrideCameraDirectionPosition != null ? overrideCameraDirectionPosition : GetObjectTrackedPosition();
	}

	//Freezing Function:
	public void FreezeLentil(bool frozen) {
			// Kinematic stops physics from moving the body while frozen; hasFrozen set here also
			// blocks a contact freeze later.
			myRigidBody.isKinematic = frozen;
			hasFrozen = frozen;
	}

	protected virtual void OnDisable() {
		if(scrapeSound != null) {
			// After Destroy, Unity's null check on scrapeSound fails, so OnRoundEnd can run the
			// same cleanup without error.
			Destroy(scrapeSound.gameObject);
		}
	}
	public virtual void Initialize(ControllerID playerControls, GameCamera playerCamera, RoundInstance ownerRoundInstance) {
		this.playerControls = playerControls;
		this.playerCamera = playerCamera;
		this.ownerRoundInstance = ownerRoundInstance;
	}
	
	// Update is called once per frame
	protected virtual void FixedUpdate() {
		//This needs to be in FixedUpdate because it relies on velocity changes
		if(scrapeSound != null) {
			// Speed counts only while touching terrain, so the scrape is silent in the air.
			// Example: 1.75 units per second gives speedRatio 0.5 and volume 0.375.
			float speed = touchedTerrainCounts > 0 ? myRigidBody.velocity.magnitude : 0;

			// The ratio reaches 1 at 3.5 units per second and is capped there.
			float speedRatio = Mathf.Min(1f, speed / 3.5f);

			scrapeSound.volume = Mathf.Lerp(volLow, volHigh, speedRatio);
			scrapeSound.pitch = Mathf.Lerp(freqLow, freqHigh, Easing.Sinusoidal.In(speedRatio));
		}

		coolDownTimer -= Time.fixedDeltaTime;
	}

	// Update is called once per frame
	protected virtual void Update() {
		if(checkForInputToTutorial) {
			InputDevice input = ControllerInputManager.instance.GetInputInstance(playerControls);

			if(input != null) {

				//If the player has already used their input
				bool lockInput = input.GetType() == typeof(KeyboardDeviceInput)
							? (input as KeyboardDeviceInput).AButtonPressed
							: input.Action1.IsPressed;

				// A lock press means the player found the control, so the idle check stops for
				// good.
				if(lockInput) {
					checkForInputToTutorial = false;
					return;
				}

				// Small motion is tolerated: the squared position change must exceed 0.25 ×
				// deltaTime, or the squared Euler change 20 × deltaTime, to reset the idle timer.
				Vector3 changePos = transform.position - posLastFrame;
				Vector3 changeRot = transform.rotation.eulerAngles - rotLastFrame;
				//Check to see if they are moving
				if(changePos.sqrMagnitude > Time.deltaTime*0.25f)
					checkTimer = 0;
				//Check to see if they are rotating
				else if(changeRot.sqrMagnitude > Time.deltaTime* 20f) 
					checkTimer = 0;

				checkTimer += Time.deltaTime;
				//If they havent moved recently, they probably need a tutorial.
				if(checkTimer > checkTime) {
					// Spawned once; clearing the flag ends the idle check.
					CreateLockTutorial();
					checkForInputToTutorial = false;
				}

				posLastFrame = transform.position;
				rotLastFrame = transform.rotation.eulerAngles;
			}
		}
	}

	protected virtual InputDevice GetInput() {

		InputDevice input = null;
		// Both branches ask ControllerInputManager for the device matching playerControls.
		if(playerControls == ControllerID.Any) {
			input = ControllerInputManager.instance.GetInputInstance(ControllerID.Any);
		}
		else {
			input = ControllerInputManager.instance.GetInputInstance(playerControls);
		}

		return input;
	}
	//Freezing
	protected virtual void OnCollisionEnter(Collision collision) {
		
		if(collision.gameObject.tag == "Terrain") {


			// The first contact after leaving all terrain plays an effect, forced past the
			// cooldown when playSoundOnTerrainReconnect is set.
			if(touchedTerrainCounts <= 0) {
				DoCollisionEffect(collision, 
					forced: playSoundOnTerrainReconnect);
			}

			touchedTerrainCounts++;
		}
		

		// Any fast hit also plays an effect; if a forced terrain effect just played a sound, the
		// cooldown it set skips this one.
		if(collision.relativeVelocity.sqrMagnitude > collisionVelocityToPlaySound* collisionVelocityToPlaySound)
			DoCollisionEffect(collision);

        if (!freezeOnContact) {
			return;
		}

		if (hasFrozen || isFreezing) {
			return;
		}
	
		// A freeze starts only on contact with another pushed object, terrain or a post; a
		// freezeTime of zero or less freezes and ends the round at once.
		if (collision.gameObject.tag == "Pushed" || collision.gameObject.tag == "Terrain" || collision.gameObject.tag == "Post") {
			if (freezeTime > 0f) {
				isFreezing = true;
				StartCoroutine(WaitAndFreeze());
			}
			else {
                isFreezing = true;
                hasFrozen = true;
				EndRound();
			}
		}
	}
	public void DoCollisionEffect(Collision collision, bool forced = false) {
		if(!forced && coolDownTimer > 0f) {
			return;
		}

		// Intensity is relative speed over 3, capped at 1: a 1.8 hit gives 0.6 and passes the
		// particle threshold, while any hit at or below 1.5 spawns no particles.
		float magnitude = collision.relativeVelocity.magnitude;

		var intensity = Mathf.Min(1f, magnitude / 3f);
					// The sound plays at the first contact point with the camera transform and
					// intensity, and only a played sound restarts the cooldown.
					if(AudioController.instance != null && collisionSounds != null && collision.contacts != null && playerCamera) {
						AudioController.instance.PlayPositionedOneShot(collisionSounds, collision.contacts[0].point, playerCamera.transform, intensity);
						coolDownTimer = hitEffectCoolDown;
					}

		//avoid playing particles on low speed
		if(intensity > 0.5f) {
			if (collision.gameObject.tag == "Pushed" || collision.gameObject.tag == "Terrain" || collision.gameObject.tag == "Post") {
				int playedParticle = 0;
				foreach(var contact in collision.contacts) {
					//Hit contacttt!
					//Instantly set off the particle to spawn
					if(ownerRoundInstance != null && ownerRoundInstance.levelDefinition != null) {
						ownerRoundInstance.levelDefinition.PlayImpactPS(contact.point);
					}

					//Only play a few particles per frame
					playedParticle++;
					// The counter rises after each play, so at most six particles spawn per
					// collision.
					if(playedParticle > 5) {
						break;
					}
				}
			}
		}
	}
	void OnCollisionExit(Collision collision) {
		if(collision.gameObject.tag == "Terrain") {
			touchedTerrainCounts--;
		}

	}

	/// <summary>
	/// Waits freezeTime seconds before marking the object frozen and ending the round; isFreezing
	/// already blocks a second start.
	/// </summary>
	IEnumerator WaitAndFreeze() {
  	  yield return new WaitForSeconds(freezeTime);

		hasFrozen = true;
		EndRound();
   }

    protected virtual void EndRound() {
		StartCoroutine(EndRoundSoon());
	}
	/// <summary>
	/// Delays ForceEndRound by one frame, so it runs outside the collision callback; it needs
	/// ownerRoundInstance from Initialize.
	/// </summary>
	IEnumerator EndRoundSoon() {
		yield return null;
		ownerRoundInstance.ownerRoundController.ForceEndRound(gameObject);
	}

	//Round Controller is telling me to clean up
	public virtual void OnRoundEnd() {
		
		
		// Same teardown as OnDisable; the null check makes a second call harmless.
		if (scrapeSound != null) {
			Destroy(scrapeSound.gameObject);
		}

		// Stops the idle check so no lock tutorial appears after the round.
		checkForInputToTutorial = false;

		if(pushedLockTutorial != null) {
			// Any spawned pop-up is told to fade out and destroy itself.
			pushedLockTutorial.FadeOutAndDestroy();
		}
        if(pushedPushTutorial != null) {
			pushedPushTutorial.FadeOutAndDestroy();
		}

		
		
	}
}
