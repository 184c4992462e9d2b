/*
 * Runs one round of play as a Unity component. Awake hides and freezes the round's objects, then
 * Initialize (single player) or InitializeCooperative (per team) binds the pushers and the pushed
 * object to controllers. StartRound shows and unfreezes everything and starts a coroutine that
 * waits for the camera to leave its round-entry state before ActivateRound turns on input and
 * tutorials. Update watches how close the pushed object is to the target graphic and starts a
 * one-time fade. EndRound freezes the pushed object, CleanUpRound hides objects and destroys
 * listed components, and co-op duplication extends the shared lists that the toggle methods walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
public class RoundInstance : MonoBehaviour {

	/// <summary>
	/// Switched on and off together by ToggleInputsEnabled, with null or destroyed entries skipped.
	/// Pushers in this list are bound to controls in Initialize, and co-op duplication appends
	/// clones to it.
	/// </summary>
	public List<MonoBehaviour> inputComponents;

	/// <summary>
	/// True from the start of StartRoundHelper until the camera leaves GameCameraMode.InRoundEnter;
	/// false at every other time.
	/// </summary>
	public bool startingRound { get; private set; }

	/// <summary>
	/// Bodies set kinematic while the round is frozen. A co-op clone's body is added here only when
	/// the original pusher's body is already listed.
	/// </summary>
	public List<Rigidbody> freezeTheseToo;
	public Pushed activePushedObject;
	/// <summary>
	/// Within this class it is only extended: a co-op clone's transform is added when its
	/// original's transform is present.
	/// </summary>
	public List<Transform> otherTrackedObjects;
	public GameCamera playerCamera { get; protected set; }
	public ControllerID playerControls { get; protected set; }

	public Transform targetPosition;
	public List<GameObject> monumentObjects;
	public List<GameObject> roundObjects;
	public GameObject targetGraphicObject;
	/// <summary>
	/// Distance at which the target starts to fade. A value of zero or less still sets hasDoneFade
	/// and runs the tutorial step in Update, with a threshold of value + 2, but the fade coroutine
	/// is skipped.
	/// </summary>
	public float targetFadeDistance = 4.5f;
	public List<Pusher> activePusherObjects;
	public float roundTime = 60.0f;
	public float fogDistance = 25.0f;
	public float nearClippingDistance = 1f;

	/// <summary>
	/// CleanUpRound destroys the whole GameObject for Transform entries and only the component
	/// itself for any other entry.
	/// </summary>
	public List<Component> cleanUpTheseComponents;

	public Transform cameraInitialPosition;

	/// <summary>
	/// Disabled in StartRound and re-enabled in ActivateRound. Both loops cast each entry to
	/// MonoBehaviour, so every entry has to be one.
	/// </summary>
	public List<Component> disableUntilCameraMove;

	public List<Renderer> targetFillRenderers;
	public List<Renderer> targetOutlineRenderers;
	/// <summary>
	/// Set once the pushed object first comes within fade range; after that, Update does nothing
	/// more for the life of this instance.
	/// </summary>
	protected bool hasDoneFade = false;

	public bool overrideCamera; // Use override settings below to make custom camera for this round
	public float override_angleUp = 45f;
	public float override_cameraRetractedDistance = 15f;
	public float override_nearPostsThreshold = 3f;
	public float override_nearTargetRotTarget = 45f;
	public Vector3 override_additionalOffset = Vector3.zero;
	public float endroundMaxAngle;
    public int roundNumber;

    [Range(0f,2f)]
    public float graceDistance= .1f;

    [Range(0f,10f)]
    public float nearDistance= 2;

    [Range(2f,30f)]
    public float farDistance = 10;

    [Range(0f,10f)]
    public float graceRotation = 5;

    [Range(0f,10f)]
    public float nearRotation = 3;

    [Range(2f,30f)]
    public float farRotation = 6;

    [Range(0f,1f)]
    public float nearDistanceScoreThreshold= .5f;

    [Range(0f,1f)]
    public float distanceRotationSplit = .7f;

    [Range(0f,1f)]
    public float verticalHorizontalRotationSplit = .5f;
	public bool definitelyShowCharacterTutorials;
    public LevelDefinition levelDefinition;
	/// <summary>
	/// Starts false, which ToggleInputsEnabled reads as "inputs enabled", so the call in Awake
	/// really does disable them.
	/// </summary>
	protected bool inputLocked = false;
	public RoundController ownerRoundController;
	/// <summary>
	/// When assigned, it replaces targetPosition as the transform returned by
	/// GetCameraDirectionTransform.
	/// </summary>
	public Transform overrideCameraDirectionTransform;

	/// <summary>
	/// Leaves the round inert until StartRound. activePushedObject and targetGraphicObject are
	/// dereferenced here without null checks, so both must be assigned in the scene. The pushed
	/// object is frozen before it is deactivated.
	/// </summary>
	protected virtual void Awake () {
		this.startingRound = false;
		ToggleInputsEnabled (false);
		this.activePushedObject.FreezeLentil (true);
		FreezeTheOthers (true);
		ToggleMonumentObjects (false);
		ToggleRoundObjects (false);
		ToggleTargetGraphicObject (false);
		TogglePushedObject (false);
		TogglePusherObjects (false);
	}

	/// <summary>
	/// Returns the override transform when one is set and targetPosition otherwise, so the caller
	/// always gets the override first.
	/// </summary>
	public Transform GetCameraDirectionTransform() {
		if (overrideCameraDirectionTransform != null) {
			return overrideCameraDirectionTransform;
		}

		return targetPosition;
	}

	/// <summary>
	/// Setting isKinematic to true takes each body out of the physics simulation, and false puts it
	/// back; missing entries are skipped.
	/// </summary>
	protected virtual void FreezeTheOthers(bool freeze) {
		foreach (var rigidbody in freezeTheseToo) {
			if (rigidbody == null) {
				continue;
			}

			rigidbody.isKinematic = freeze;

		}
	}

	/// <summary>
	/// Stores the owner, camera and controls, then binds every Pusher in inputComponents to this
	/// controller, camera, target and pushed object. Entries that are not Pushers are left as they
	/// are. The pushed object is initialized last, with this round as its owner.
	/// </summary>
	public virtual void Initialize(ControllerID playerControls, GameCamera playerCamera, RoundController ownerRoundController) {
		this.ownerRoundController = ownerRoundController;
		this.playerCamera = playerCamera;
		this.playerControls = playerControls;
		foreach (var inputComponent in inputComponents) {
			if (inputComponent == null) {
				continue;
			}

			if (inputComponent is Pusher) {
                Pusher pusher = inputComponent as Pusher;
                pusher.Initialize (playerControls, playerCamera.gameObject, targetPosition, activePushedObject.transform);
			}

		}
        activePushedObject.Initialize(playerControls,playerCamera,this);
	}

	public virtual void InitializeCooperative(GameCamera playerCamera, RoundController ownerRoundController, int teamIndex) {
	  	this.ownerRoundController = ownerRoundController;
	  	this.playerCamera = playerCamera;
	  	// Walks backwards from the count taken at the start. Clones that DoCoopRulesCheck appends
	  	// land at higher indices and are never visited, so a duplicate is not processed again.
	  	for (int i = inputComponents.Count-1 ; i >= 0; i--) {
			DoCoopRulesCheck(inputComponents[i], playerCamera, teamIndex);
	  	}
	  	// In co-op the pushed object accepts ControllerID.Any. playerControls is not assigned on
	  	// this path.
	  	activePushedObject.Initialize(ControllerID.Any, playerCamera, this);
	}

  	/// <summary>
  	/// The team's size picks the pusher's instruction list: 2, 3 or 4 players. Any other size
  	/// leaves the list empty and the pusher is left alone. Behaviours run in list order. "PlayerN"
  	/// means slot N-1 of teams[teamIndex], which is mapped through registeredPlayers to a
  	/// controller ID, so the team must have at least N members.
  	/// </summary>
  	protected void DoCoopRulesCheck(Component inputComponent, GameCamera playerCamera, int teamIndex) {
    	if (inputComponent == null) {
    		return;
    	}

  		if (inputComponent is Pusher) {
    		Pusher pusher = inputComponent as Pusher;
    		List<CoopBehaviour> behaviorList = new List<CoopBehaviour>();
    		if (Singleton<MultiplayerController>.instance.teams[teamIndex].Count == 2) {
    			behaviorList = pusher.twoPlayerInstructions;
    		}
    		else if (Singleton<MultiplayerController>.instance.teams[teamIndex].Count == 3) {
    			behaviorList = pusher.threePlayerInstructions;
    		}
    		else if (Singleton<MultiplayerController>.instance.teams[teamIndex].Count == 4) {
    			behaviorList = pusher.fourPlayerInstructions;
    		}

    		foreach(CoopBehaviour behavior in behaviorList){
    			// Unity defers Destroy until the end of the frame, so later behaviours in the same
    			// list still act on this pusher. Its list entries then compare equal to null,
    			// which the null checks in the toggle and activation loops skip.
    			if (behavior == CoopBehaviour.Delete) {
    				GameObject.Destroy(pusher.gameObject);
    			}

	    		else if (behavior == CoopBehaviour.AssignLeftPlayer1) {
	    			// Binds the existing pusher to the team's first player and marks it as the
	    			// left-hand pusher. The Assign cases below differ only in slot and side.
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][0]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = true;
	    		}

	    		else if (behavior == CoopBehaviour.AssignLeftPlayer2) {
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][1]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = true;
	    		}

	    		else if (behavior == CoopBehaviour.AssignLeftPlayer3) {
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][2]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = true;
	    		}

	    		else if (behavior == CoopBehaviour.AssignLeftPlayer4) {
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][3]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = true;
	    		}

	    		else if (behavior == CoopBehaviour.AssignRightPlayer1) {
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][0]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = false;
	    		}

	    		else if (behavior == CoopBehaviour.AssignRightPlayer2) {
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][1]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = false;
	    		}

	    		else if (behavior == CoopBehaviour.AssignRightPlayer3) {
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][2]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = false;
	    		}

	    		else if (behavior == CoopBehaviour.AssignRightPlayer4) {
	    			pusher.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][3]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			pusher.isLeft = false;
	    		}

	    		else if (behavior == CoopBehaviour.DuplicateLeftPlayer1) {
		    		// Clones the pusher one unit ahead along its own forward axis, because
		    		// transform.forward has length 1, keeping its rotation. The clone is
		    		// reparented under the same parent, and SetParent keeps that world position by
		    		// default.
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position + pusher.transform.forward, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			// FixAfterDuplicate receives the original so the clone can adjust itself
	    			// against it before it is bound to the first player's controls.
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][0]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = true;
	    			// Registering the clone in both lists lets TogglePusherObjects,
	    			// ToggleInputsEnabled and ActivateRound reach it like any scene-placed pusher.
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			// The null check keeps Contains from searching for a body the original does
	    			// not have. The clone's body is frozen and unfrozen with the others only when
	    			// the original's body already is.
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
	    		}

	    		else if (behavior == CoopBehaviour.DuplicateRightPlayer1) {
		    		// Right-hand counterpart of the first-player duplicate: the same forward
		    		// offset, bound to the first player, with isLeft false.
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position + pusher.transform.forward, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][0]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = false;
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
	    		}

	    		else if (behavior == CoopBehaviour.DuplicateLeftPlayer2) {
		    		// The second player's clone sits one unit behind the original. For a pusher at
		    		// the origin facing +z, it lands at (0,0,-1).
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position - pusher.transform.forward, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][1]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = true;
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
		    	}

	    		else if (behavior == CoopBehaviour.DuplicateRightPlayer2) {
		    		// Right-hand version of the second-player duplicate, at the same offset behind
		    		// the original.
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position - pusher.transform.forward, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][1]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = false;
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
	    		}

	    		else if (behavior == CoopBehaviour.DuplicateLeftPlayer3) {
		    		// The third player's clone is one unit back and one unit to the pusher's left.
		    		// For a pusher at the origin facing +z with right along +x, it lands at
		    		// (-1,0,-1).
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position - pusher.transform.forward - pusher.transform.right, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][2]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = true;
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
	    		}

	    		else if (behavior == CoopBehaviour.DuplicateRightPlayer3) {
		    		// Right-hand version of the third-player duplicate, at the same back-left
		    		// offset.
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position - pusher.transform.forward - pusher.transform.right, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][2]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = false;
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
	    		}

	    		else if (behavior == CoopBehaviour.DuplicateLeftPlayer4) {
		    		// The fourth player's clone is one unit back and one unit to the right, at
		    		// (1,0,-1) in the same example, mirroring the third player's placement.
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position - pusher.transform.forward + pusher.transform.right, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][3]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = true;
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
	    		}

	    		else if (behavior == CoopBehaviour.DuplicateRightPlayer4) {
		    		// Right-hand version of the fourth-player duplicate, at the same back-right
		    		// offset.
		    		GameObject newPusher = GameObject.Instantiate(pusher.gameObject, pusher.transform.position - pusher.transform.forward + pusher.transform.right, pusher.transform.rotation);
	    			newPusher.transform.SetParent(pusher.transform.parent);
	    			Pusher newPusherScript = newPusher.GetComponent<Pusher>();
	    			newPusherScript.FixAfterDuplicate(pusher.gameObject);
	    			newPusherScript.Initialize(Singleton<MultiplayerController>.instance.registeredPlayers[Singleton<MultiplayerController>.instance.teams[teamIndex][3]].playerControllerID, playerCamera.gameObject, targetPosition, activePushedObject.transform);
	    			newPusherScript.isLeft = false;
	    			activePusherObjects.Add(newPusherScript);
	    			inputComponents.Add(newPusherScript);
	    			if (otherTrackedObjects.Contains(pusher.transform)) {
	    				otherTrackedObjects.Add(newPusher.transform);
	    			}
	    			if (pusher.gameObject.GetComponent<Rigidbody>() != null && freezeTheseToo.Contains(pusher.gameObject.GetComponent<Rigidbody>())) {
	    				freezeTheseToo.Add(newPusher.GetComponent<Rigidbody>());
	    			}
	    		}
    		}

	   	}
  	}

	protected virtual void Start () {
	}

	/// <summary>
	/// Unlike the pusher toggle, this has no null check, so every entry must exist.
	/// </summary>
	public void ToggleMonumentObjects(bool isActive) {
		foreach (var monumentObject in monumentObjects) {
			monumentObject.SetActive (isActive);
		}
	}

	/// <summary>
	/// Activates or deactivates every round object. Entries are not null-checked.
	/// </summary>
	public void ToggleRoundObjects(bool isActive) {
		foreach (var roundObject in roundObjects) {
			roundObject.SetActive (isActive);
		}
	}

	/// <summary>
	/// Destroyed pushers, such as those removed by a co-op Delete rule, compare equal to null and
	/// are skipped.
	/// </summary>
	public void TogglePusherObjects(bool isActive) {
		foreach (var pusherObject in activePusherObjects) {
			if(pusherObject == null)
				continue;
			if (pusherObject != null) {
				pusherObject.gameObject.SetActive (isActive);
			}
		}
	}

	public void ToggleTargetGraphicObject(bool isActive) {
		targetGraphicObject.SetActive (isActive);
	}

	public void TogglePushedObject(bool isActive) {
		this.activePushedObject.gameObject.SetActive (isActive);
	}

	/// <summary>
	/// Returns early when the requested state already holds, because inputLocked is the inverse of
	/// "enabled". Trace: inputLocked starts false; Awake's call with false goes through and sets it
	/// true; ActivateRound's call with true goes through and sets it false; a second call with true
	/// then returns at once.
	/// </summary>
	public virtual void ToggleInputsEnabled(bool enabled) {
		if (enabled != inputLocked) {
			return;
		}

		foreach (var inputComponent in inputComponents) {
			if(inputComponent == null)
				continue;
			inputComponent.enabled = enabled;
		}

		inputLocked = !enabled;
	}

	/// <summary>
	/// Compares squared lengths to avoid a square root. With the default 4.5, the threshold is
	/// 20.25, so the fade triggers once the pushed object is under 4.5 units from the target
	/// graphic.
	/// </summary>
	protected virtual void Update() {
		if (!hasDoneFade) {
			Vector3 adjustedPos = activePushedObject.transform.position - targetGraphicObject.transform.position;
			float adjustedTargetFadeDistance = targetFadeDistance;
			if (adjustedTargetFadeDistance <= 0) {
				adjustedTargetFadeDistance += 2.0f;
			}
			adjustedTargetFadeDistance *= adjustedTargetFadeDistance;

			if (adjustedPos.sqrMagnitude < adjustedTargetFadeDistance) {
				hasDoneFade = true;
				if (targetFadeDistance > 0) {
					StartCoroutine(FadeTargetObject());
				}
	            // The first round shows the lock tutorial at this point. Later rounds only set a
	            // flag on the pushed object.
	            if (roundNumber == 1) {
	                activePushedObject.CreateLockTutorial();
	            }
	            else {
	                activePushedObject.checkForInputToTutorial = true;
	            }
        	}
		}
	}

	/// <summary>
	/// Fades over five seconds. The fill alpha goes from 0.5 to 0 and the outline alpha from 1 to
	/// 0; at 2.5 s they are 0.25 and 0.5. Mathf.Lerp clamps the last overshooting step to 0. The
	/// renderers are then disabled.
	/// </summary>
	protected IEnumerator FadeTargetObject() {
		Debug.Log("Fade target!");
		float fadeTime = 5.0f;
		float timer = 0.0f;
		while (timer < fadeTime) {
			timer += Time.deltaTime;
			// The yield comes before the colour update, so each frame's colour uses the time
			// already advanced by that frame's deltaTime.
			yield return null;

			float percent = timer / fadeTime;

			float alpha = Mathf.Lerp(0.5f, 0.0f, percent);
			Color fillColor = new Color(1,1,1,alpha);
			foreach (var filler in targetFillRenderers) {
				// Renderer.materials returns per-renderer material instances, so only this
				// renderer's copy of the first material is recoloured.
				filler.materials[0].SetColor("_Color", fillColor);
			}

			alpha = Mathf.Lerp(1.0f, 0.0f, percent);
			Color outlineColor = new Color(1,1,1,alpha);
			foreach (var outliner in targetOutlineRenderers) {
				outliner.materials[0].SetColor("_OutlineColor", outlineColor);
			}
		}

		foreach (var filler in targetFillRenderers) {
			filler.enabled = false;
		}
		foreach (var outliner in targetOutlineRenderers) {
			outliner.enabled = false;
		}
	}

	/// <summary>
	/// Reveals the round, unfreezes the pushed object and the listed bodies, and holds the
	/// camera-move components disabled. The coroutine then finishes activation once the camera is
	/// ready.
	/// </summary>
	public virtual void StartRound (GameCamera gameCamera) {
		ToggleMonumentObjects (true);
		ToggleTargetGraphicObject (true);
		TogglePushedObject (true);
		TogglePusherObjects (true);
        if (roundNumber == 3) {
            Debug.Log("unfreezing three");
        }
		this.activePushedObject.FreezeLentil (false);
		FreezeTheOthers (false);  

		foreach (MonoBehaviour component in disableUntilCameraMove) {
			component.enabled = false;
		}

		this.ToggleRoundObjects (true);
		StartCoroutine (StartRoundHelper (gameCamera));
	}

	protected IEnumerator StartRoundHelper(GameCamera gameCamera) {
		this.startingRound = true;
		// Wait once so that the camera has time to change its state
		yield return null;
		// Polls once per frame. If the camera never leaves InRoundEnter, startingRound stays true
		// and ActivateRound never runs.
		while (gameCamera.cameraStateMachine.State == GameCameraMode.InRoundEnter) {
			yield return null;
		}
		this.startingRound = false;

		ActivateRound();
	}

	/// <summary>
	/// Enables inputs and the deferred components, then picks a tutorial path for each pusher.
	/// Co-op mode always creates the tutorial. Otherwise it is created in round 1 or lower, or when
	/// definitelyShowCharacterTutorials is set; in any other round the pusher is only flagged to
	/// check input first.
	/// </summary>
	public virtual void ActivateRound() {
		Debug.Log ("Activate round: " + gameObject.name);
		ToggleInputsEnabled (true);
		// Repeats the unfreeze from StartRound, so calling ActivateRound on its own still leaves
		// the pushed object free.
		this.activePushedObject.FreezeLentil (false);

		foreach (MonoBehaviour component in disableUntilCameraMove) {
			component.enabled = true;
		}

		foreach (var inputComponent in inputComponents) {
			if (inputComponent == null) {
				continue;
			}

			if (inputComponent is Pusher) {
                if (Singleton<MultiplayerController>.instance.isCooperativeMode) {
                	Pusher pusher = inputComponent as Pusher;
                	pusher.CreateTutorial();
                }
                else if (roundNumber <= 1 || definitelyShowCharacterTutorials) {
                    Pusher pusher = inputComponent as Pusher;
                    pusher.CreateTutorial();
                }
                else {
                    Pusher pusher = inputComponent as Pusher;
                    pusher.checkForInputToTutorial = true;
                }
			}
		}

        // The push tutorial for the pushed object appears only in round 1.
        if (roundNumber == 1) {
            activePushedObject.CreatePushTutorial();
        }
	}

	/// <summary>
	/// Freezes the pushed object, lets it run its end-of-round handling, then hides the target
	/// graphic.
	/// </summary>
	public void EndRound () {
		this.activePushedObject.FreezeLentil (true);
        this.activePushedObject.OnRoundEnd();
		ToggleTargetGraphicObject (false);
	}

	/// <summary>
	/// Shows the monuments again and hides the round objects and pushers before the listed
	/// components are destroyed.
	/// </summary>
	public void CleanUpRound() {
		ToggleMonumentObjects (true);
		ToggleRoundObjects (false);
		TogglePusherObjects (false);

		foreach (var component in cleanUpTheseComponents) {
			// A Transform cannot be destroyed on its own, so these entries remove their whole
			// GameObject.
			if (component is Transform) {
				GameObject.Destroy(component.gameObject);
			}
			else {
				GameObject.Destroy(component);
			}
		}
	}

	/// <summary>
	/// Returns a fixed score of 5; subclasses can override it.
	/// </summary>
	public virtual float ScoreRound() {
		return 5.0f;
	}


}
