/*
 * Base behaviour for a player-driven pusher. Initialize assigns the controller and camera, and
 * optionally the positions. GetScrubbedMovementVector reads the left or right stick depending on
 * isLeft. Update counts down a collision-effect cooldown and, when enabled, shows a tutorial popup
 * if no movement arrives within five seconds. Fast collisions play a positioned sound relative to
 * the camera: always against "Pushed" objects, otherwise with a 35% chance, and at most once per
 * cooldown unless forced. Kill removes the pusher from camera tracking and, in the default mode,
 * disables it; the empty virtual methods are hooks for subclasses.
 */
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class Pusher : MonoBehaviour {
	public ControllerID playerControls;
	public GameObject playerCamera;

	public Transform targetPosition;
	public Transform pushedPosition;
	public bool isLeft;
	/// <summary>
	/// Set by Initialize.
	/// </summary>
	protected bool initialized;
	
	public SoundEnum[] collisionSounds;

	public float collisionVelocityToPlaySound = 4.0f;

	public float hitEffectCoolDown = 0.1f;
	
	public List<CoopBehaviour> twoPlayerInstructions;
	public List<CoopBehaviour> threePlayerInstructions;
	public List<CoopBehaviour> fourPlayerInstructions;

	protected CharacterMovementTutorial characterMovementTutorial;

	public RoundInstance myRoundInstance;
	
	protected float coolDownTimer;

	/// <summary>
	/// Seconds without movement input before the tutorial appears.
	/// </summary>
	private float checkTime = 5.0f;
	public bool checkForInputToTutorial;
	private float checkTimer;

	protected bool isKilled;
	
	protected virtual void Start() {
	}

	public virtual void OnCollisionEnter(Collision collision) {
		// The sound needs the camera transform, so collisions before a camera is assigned are
		// ignored.
		if(playerCamera == null) {
			return;
		}

		// Squared comparison: the default of 4 requires a relative speed above 4 (squared, 16).
		if(collision.relativeVelocity.sqrMagnitude > collisionVelocityToPlaySound*collisionVelocityToPlaySound) {
			if(collision.gameObject.tag == "Pushed") {
				DoCollisionEffect(collision);
			} else if(Random.value < 0.35f) {
				DoCollisionEffect(collision);
			}
		}
	}

	public void DoCollisionEffect(Collision collision, bool forced=false) {
		if(!forced && coolDownTimer > 0.0f) {
			return;
		}

		var relativeVelocity = collision.relativeVelocity.magnitude;
		// Volume reaches full at relative speed 3. For example, speed 1.5 gives 0.5 and speed 4
		// gives 1.
		var volumeScale = Mathf.Min(1.0f,relativeVelocity/3.0f);

		// The sound plays at the first contact point.
		AudioController.instance.PlayPositionedOneShot(collisionSounds,
			collision.contacts[0].point,
			playerCamera.transform,
			volumeScale);
		
		coolDownTimer = hitEffectCoolDown;
	}

	protected virtual void Update() {
		if(isKilled) {
			return;
		}
		
		// The timer keeps falling while idle; any value at or below 0 allows the next effect.
		coolDownTimer -= Time.deltaTime;
		
		if(checkForInputToTutorial) {
			// Any nonzero stick input ends the check for good. Otherwise, once the time passes,
			// the tutorial is created a single time.
			if (GetScrubbedMovementVector().sqrMagnitude > 0.0f) {
				checkForInputToTutorial = false;
			} else {
				checkTimer += Time.deltaTime;
				if(checkTimer > checkTime) {
					CreateTutorial();
					checkForInputToTutorial = false;
				}
			}
		}
	}

	public virtual void Initialize(ControllerID playerControls, GameObject playerCamera,Transform targetPosition = null, Transform pushedPosition=null) {
		this.playerControls = playerControls;
		this.playerCamera = playerCamera;
		// Null arguments keep the values already assigned.
		if(targetPosition != null) {
			this.targetPosition = targetPosition;
		}
		if(pushedPosition != null) {
			this.pushedPosition = pushedPosition;
		}

		initialized = true;
	}

	public virtual void FixAfterDuplicate(GameObject original) {
		
	}

	protected virtual InputDevice GetInput() {
		InputDevice inputDevice;

		if(playerControls == ControllerID.Any) {
			inputDevice = ControllerInputManager.instance.GetInputInstance(ControllerID.Any);
		} else {
			inputDevice = ControllerInputManager.instance.GetInputInstance(playerControls);
		}
		
		return inputDevice;
	}

	public Vector2 GetScrubbedMovementVector() {
		var input = GetInput();
		// Keyboard devices expose their own stick fields, so those are read instead of the stick
		// controls. The exact type check means subclasses of KeyboardDeviceInput take the generic
		// path.
		var move = !isLeft ? (GetInput().GetType() == typeof(KeyboardDeviceInput) ? (input as KeyboardDeviceInput).rightStick : input.RightStick.Value) : (GetInput().GetType() == typeof(KeyboardDeviceInput) ?  (input as KeyboardDeviceInput).leftStick : input.LeftStick.Value);
		return move;
	}

	public virtual void Kill(GameObject requesting, PusherKillMode killMode = PusherKillMode.none) {
		// Repeat calls are ignored. Only the none mode disables the component; other modes just
		// set isKilled, which makes Update return early.
		if(isKilled) {
			return;
		}
		Debug.Log("Killing "+this.gameObject.name);
		playerCamera.GetComponent<GameCamera>().RemoveTrackedObject(this.gameObject);
		isKilled = true;

		switch(killMode) {
			case PusherKillMode.none:
				this.enabled = false;
				break;
		}
		
	}

	public virtual void CreateTutorial() {
		// Without player info for this controller no popup is made; otherwise it is parented here
		// and placed 2.5 units up.
		if(MultiplayerController.instance.GetPlayerInfoByControllerID(playerControls) == null) {
			return;
		}
		
		var tutorialPopUp = Instantiate(Resources.Load("Prefab/CharacterTutorialPopUp")) as GameObject;
		tutorialPopUp.transform.SetParent(transform,true);
		tutorialPopUp.transform.localPosition = Vector3.up*2.5f;
		characterMovementTutorial = tutorialPopUp.GetComponent<CharacterMovementTutorial>();

		if(characterMovementTutorial != null) {
			characterMovementTutorial.Initialize(isLeft,playerControls,MultiplayerController.instance.GetPlayerInfoByControllerID(playerControls).playerName,playerCamera.transform);
		}
	}

	public virtual void SwapSkin(SkinTone skinTone) {

	}

	public virtual void SwapTeamColour(TeamColor teamColor) {

	}

	public virtual void SwapHat(HatID hatID) {

	}
}
