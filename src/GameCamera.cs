/*
 * Drives a Unity camera through a round and then an end-of-game sequence, using a MonsterLove
 * state machine that calls this component's State_Enter and State_FixedUpdate methods for
 * whichever GameCameraMode is active. InitializeRoundCamera records the tracked object, the target
 * and a horizontal offset direction, then a coroutine flies the camera from a preset pose to its
 * orbit pose and switches to InRoundMain. In every later mode, each fixed step tilts
 * offsetDirection up by angleUp, turns it about the vertical by nearTargetRotAngle, and places the
 * camera cameraRetractedDistance along that direction, looking back at the tracked object.
 * CheckTrackedObjectZoom pushes that distance out when other tracked objects near the viewport
 * edge. Fog and near-clip changes are eased in by short coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MonsterLove.StateMachine;
using Kino;

public class GameCamera : MonoBehaviour {

    public Camera camera;

	/// <summary>
	/// Speed in units per second at which cameraRetractedDistance grows or shrinks.
	/// CheckTrackedObjectZoom raises it while zoom is needed and lets it fall back to
	/// targetRetractSpeed, never below it.
	/// </summary>
	private float retractSpeed = 4;
	private float targetRetractSpeed = 4;
	/// <summary>
	/// Seconds the widened distance is held after the last out-of-margin object before the camera
	/// pulls back in.
	/// </summary>
	private float zoomOutWaitTime = 1;
	/// <summary>
	/// Viewport margin on each side as a fraction of the screen. With 0.13, an object at x below
	/// 0.13 or above 0.87 (likewise for y) triggers zoom.
	/// </summary>
	private float zoomThreshold = 0.13f;
	/// <summary>
	/// default_ values apply when a round has no override. target_ values are those in force for
	/// the current round. angleUp and cameraRetractedDistance are the live values that zooming
	/// changes.
	/// </summary>
	private float default_angleUp = 45;
	private float default_cameraRetractedDistance = 15;
	private float default_nearTargetThreshold = 3;
	private float default_nearTargetRotTarget = 75;
	private float target_angleUp = 45;
	private float target_cameraRetractedDistance = 15;
	private float target_nearTargetThreshold = 3;
	private float target_nearTargetRotTarget = 75;
	private float angleUp = 45;
	private float cameraRetractedDistance = 15;

	/// <summary>
	/// Rotation speeds are in degrees per second. EndRound and EndGame start at MAX and lose RAMP
	/// per second down to MIN, so going from 25 to 2.5 takes 22.5 seconds.
	/// </summary>
	private const float NEAR_TARGET_ROT_SPEED_MAX = 25;
	private const float NEAR_TARGET_ROT_SPEED_MIN = 2.5f;
	private const float NEAR_TARGET_ROT_SPEED_RAMP = 1f;
	private float nearTargetRotSpeed = NEAR_TARGET_ROT_SPEED_MAX;
	/// <summary>
	/// Yaw in degrees about the vertical, added to the tilted offset direction to orbit the camera
	/// around the tracked object.
	/// </summary>
	private float nearTargetRotAngle;

	private Transform trackedPushedObject;
	private List<Transform> otherObjects;
	/// <summary>
	/// Horizontal base direction from the tracked object toward the camera. Both tilt and yaw are
	/// applied to it.
	/// </summary>
	private Vector3 offsetDirection;
	private Transform targetPosition;
    private Vector3 additionalOffset = Vector3.zero;
    public Kino.Fog fogScript;

	private float zoomInTimer;
    /// <summary>
    /// Half-width in degrees of the EndRound sweep around endRoundEntryAngle. A value of 0 turns
    /// off the back-and-forth, and the camera keeps turning one way.
    /// </summary>
    private float maxAngle = 0;
    
    private float endRoundEntryAngle;
    
    private float endGameMaxAngle;
    private float endGameTargetAngle;
    private float endGameAngle;

    public StateMachine<GameCameraMode> cameraStateMachine { get; protected set; }

    void Awake() {
		// Starting in None means no mode's FixedUpdate runs until a round or end game is
		// initialized.
		cameraStateMachine = StateMachine<GameCameraMode>.Initialize(this);
		cameraStateMachine.ChangeState(GameCameraMode.None);
    }

    void Start() {
        // Subscribes for later changes, then applies the current setting once so the first frame
        // already uses it.
        Singleton<OptionsModel>.instance.fovUpdated += FOVUpdated;

        FOVUpdated(Singleton<OptionsModel>.instance.fovSetting);
    }

    void OnDestroy() {
        // Unsubscribes so the options singleton stops calling a destroyed camera.
        Singleton<OptionsModel>.instance.fovUpdated -= FOVUpdated;
    }

    private void FOVUpdated(float fov) {
        camera.fieldOfView = fov;
    }

    public void InitializeRoundCamera(RoundInstance roundInstance, List<Transform> otherObjects = null) {
        // An overriding round supplies all four target values and the end-round sweep width.
        // Otherwise the defaults apply and the sweep is disabled.
        if(roundInstance.overrideCamera) {
            this.target_angleUp = roundInstance.override_angleUp;
            this.target_cameraRetractedDistance = roundInstance.override_cameraRetractedDistance;
            this.target_nearTargetThreshold = roundInstance.override_nearPostsThreshold;
            this.target_nearTargetRotTarget = roundInstance.override_nearTargetRotTarget;
            maxAngle = roundInstance.endroundMaxAngle;
        } else {
            this.target_angleUp = default_angleUp;
            this.target_cameraRetractedDistance = default_cameraRetractedDistance;
            this.target_nearTargetThreshold = default_nearTargetThreshold;
            this.target_nearTargetRotTarget = default_nearTargetRotTarget;
            maxAngle = 0;
        }

        // The extra offset is taken from the round whether or not overrideCamera is set.
        this.additionalOffset = roundInstance.override_additionalOffset;

        // Live values are reset to the targets, which discards any zoom left from the previous
        // round.
        this.angleUp = this.target_angleUp;
        this.cameraRetractedDistance = this.target_cameraRetractedDistance;
        trackedPushedObject = roundInstance.activePushedObject.GetObjectTrackedPosition();
		// A null list becomes an empty one so the zoom loop and RemoveTrackedObject can always
		// iterate.
		this.otherObjects = otherObjects != null ? otherObjects : new List<Transform>();
        targetPosition = roundInstance.targetPosition;
        // The direction runs from the round's camera-direction transform to the pushed object's.
        // Zeroing y keeps it flat, so angleUp measures tilt from the ground plane.
        offsetDirection = roundInstance.activePushedObject.GetCameraDirectionPosition().position - roundInstance.GetCameraDirectionTransform().position;
        offsetDirection.y = 0;

        // The axis is perpendicular to both offsetDirection and up. Rotating about it tilts the
        // direction out of the horizontal plane by angleUp degrees.
        Vector3 axis = Vector3.Cross(offsetDirection, Vector3.up);
        Vector3 direction = Quaternion.AngleAxis(angleUp, axis) * offsetDirection.normalized;

		// Vector3.Angle is unsigned (0 to 180), so offsetDirection equal to Vector3.back uses
		// additionalOffset unchanged, while a direction 90 degrees to either side turns it by 90
		// the same way.
		Vector3 finalPosition =
            trackedPushedObject.position +
            cameraRetractedDistance * (direction.normalized) +
            (Quaternion.AngleAxis(Vector3.Angle(offsetDirection, Vector3.back), Vector3.up)) * additionalOffset;
        // Looking along -direction points the camera from its position back toward the tracked
        // object.
        Quaternion finalRotation = Quaternion.LookRotation(-direction, Vector3.up);
        StartCoroutine(PerformStartOfRound(roundInstance.cameraInitialPosition, finalPosition, finalRotation));
    }

    /// <summary>
    /// Fixes the start pose, then eases position and rotation with a quadratic in-out curve over
    /// 2.5 seconds before handing control to InRoundMain. The coroutine is started after the fields
    /// above are set, so InRoundMain finds them ready.
    /// </summary>
    private IEnumerator PerformStartOfRound(Transform roundCameraInitialTransform, Vector3 targetPosition, Quaternion targetRotation) {
        cameraStateMachine.ChangeState(GameCameraMode.InRoundEnter);

        transform.position = roundCameraInitialTransform.position;
        transform.rotation = roundCameraInitialTransform.rotation;
        // The duration is the value of NEAR_TARGET_ROT_SPEED_MIN, which is 2.5, used here as
        // seconds.
        float scanTime = NEAR_TARGET_ROT_SPEED_MIN;
        for (float timer = 0; timer < scanTime; ) {
            // Yielding before advancing the timer means each applied pose uses a nonzero percent.
            // The last percent can exceed 1, which Lerp clamps.
            yield return null;
            timer += Time.deltaTime;
            float percent = timer / scanTime;
            percent = Easing.Quadratic.InOut(percent);
            transform.position = Vector3.Lerp(roundCameraInitialTransform.position, targetPosition, percent);
            transform.rotation = Quaternion.Lerp(roundCameraInitialTransform.rotation, targetRotation, percent);
        }

        // Snaps to the exact target, since the last loop step is based on a timer that may
        // overshoot.
        transform.position = targetPosition;
        transform.rotation = targetRotation;
        cameraStateMachine.ChangeState(GameCameraMode.InRoundMain);
    }

    public void RemoveTrackedObject(GameObject removeThis) {
		// Walks backward so RemoveAt does not shift unvisited items. Every entry matching
		// removeThis is removed, and null entries are left in place.
		for (int i = otherObjects.Count - 1; i >= 0; i--) {
			if (otherObjects [i] == null) {
				continue;
			}
			if (otherObjects [i].gameObject == removeThis) {
				otherObjects.RemoveAt (i);
			}
		}
    }

    public void SetFogDistance(float fogDistance) {
        // Compares against the current fog start, so a request equal to it starts no coroutine.
        if(fogDistance != fogScript.startDistance) {
            StartCoroutine(ChangeFogDistance(fogDistance));
        }
    }

    private IEnumerator ChangeFogDistance(float fogDistance) {
        // Linear change of the fog start distance over 0.2 seconds, ending with an exact
        // assignment.
        float changeTime = 0.2f;
        float startDistance = fogScript.startDistance;

        for (float timer = 0; timer < changeTime; ) {
            yield return null;
            timer += Time.deltaTime;
            fogScript.startDistance = Mathf.Lerp(startDistance, fogDistance, timer / changeTime);
        }
        fogScript.startDistance = fogDistance;
    }

    public void SetClippingDistance(float clippingDistance) {
        // Unlike the fog setter, this always starts a transition, even when the value is
        // unchanged.
        StartCoroutine(ChangeClippingDistance(clippingDistance));
    }

    private IEnumerator ChangeClippingDistance(float clippingDistance) {
        float changeTime = 0.2f;
        float startDistance = camera.nearClipPlane;

        for (float timer = 0; timer < changeTime; ) {
            yield return null;
            timer += Time.deltaTime;
            camera.nearClipPlane = Mathf.Lerp(startDistance, clippingDistance, timer / changeTime);
        }
        camera.nearClipPlane = clippingDistance;
    }

	/// <summary>
	/// Called from each orbiting mode's fixed step. It checks tracked objects in list order and
	/// stops at the first one inside the margin, so requiredZoomAmount is that object's overshoot.
	/// It then adjusts retractSpeed and moves cameraRetractedDistance out, or back toward its
	/// target once the wait has run out.
	/// </summary>
	public void CheckTrackedObjectZoom () {
		float requiredZoomAmount = 0;
		bool zoomON = false;
		foreach (Transform tracked in this.otherObjects) {
			if (tracked == null) {
				continue;
			}
			// Viewport coordinates run from 0 to 1 across the screen in x and y.
			Vector3 viewportPosition = camera.WorldToViewportPoint (tracked.position);
			if (viewportPosition.x < zoomThreshold) {
				// Example: x = 0.05 gives an overshoot of 0.13 − 0.05 = 0.08.
				float amount = zoomThreshold - viewportPosition.x;
				if (amount > requiredZoomAmount) {
					requiredZoomAmount = amount;
				}
				zoomON = true;
				break;
			} else if (viewportPosition.y < zoomThreshold) {
				float amount = zoomThreshold - viewportPosition.y;
				if (amount > requiredZoomAmount) {
					requiredZoomAmount = amount;
				}
				zoomON = true;
				break;
			} else if (viewportPosition.x > 1 - zoomThreshold) {
				float amount =  viewportPosition.x - (1 - zoomThreshold);
				if (amount > requiredZoomAmount) {
					requiredZoomAmount = amount;
				}
				zoomON = true;
				break;
			} else if (viewportPosition.y > 1 - zoomThreshold) {
				float amount = viewportPosition.y - (1 - zoomThreshold);
				if (amount > requiredZoomAmount) {
					requiredZoomAmount = amount;
				}
				zoomON = true;
				break;
			} 
		}
		// At targetRetractSpeed 4 and a 0.02 s fixed step, the bar is 0.08. A larger overshoot
		// speeds the zoom up by 0.08 per step; otherwise the speed decays back to 4.
		if (requiredZoomAmount > this.targetRetractSpeed * Time.fixedDeltaTime) {
			this.retractSpeed += this.targetRetractSpeed * Time.fixedDeltaTime;
		} else {
			this.retractSpeed -= this.targetRetractSpeed * Time.fixedDeltaTime;
			if (this.retractSpeed < targetRetractSpeed) {
				this.retractSpeed = this.targetRetractSpeed;
			}
		}
		if (zoomON) {
			this.cameraRetractedDistance += this.retractSpeed * Time.fixedDeltaTime;
			// Every step with an object in the margin restarts the one-second wait before zooming
			// in.
			zoomInTimer = zoomOutWaitTime;
		} else {
			zoomInTimer -= Time.fixedDeltaTime;
			if (zoomInTimer < 0) {
				// Pulls in only while beyond the round's target distance, and clamps so it never
				// ends up nearer than the target.
				if (this.cameraRetractedDistance > this.target_cameraRetractedDistance) {
					this.cameraRetractedDistance -= this.retractSpeed * Time.fixedDeltaTime;
					if (this.cameraRetractedDistance < this.target_cameraRetractedDistance) {
						this.cameraRetractedDistance = this.target_cameraRetractedDistance;
					}
				}
			}
		}
	}

    public void SwitchToEndRound() {
        cameraStateMachine.ChangeState(GameCameraMode.EndRound);
    }

    #region InRoundMain

    /// <summary>
    /// Follows the tracked object with exponential smoothing and switches to InRoundNearTarget once
    /// the tracked object is within target_nearTargetThreshold of targetPosition.
    /// </summary>
    private void InRoundMain_FixedUpdate() {
		CheckTrackedObjectZoom ();
        Vector3 pushedPositionDifference = this.trackedPushedObject.position - this.targetPosition.position;
        Vector3 axis = Vector3.Cross(this.offsetDirection, Vector3.up);
        Vector3 direction = Quaternion.AngleAxis(this.angleUp, axis) * this.offsetDirection.normalized;
        Vector3 finalPosition =
            trackedPushedObject.position +
            cameraRetractedDistance * (direction.normalized) +
            (Quaternion.AngleAxis(Vector3.Angle(offsetDirection, Vector3.back), Vector3.up)) * additionalOffset;
        Quaternion finalRotation = Quaternion.LookRotation(-direction, Vector3.up);
        // At a 0.02 s step, t is 0.06, so each step closes 6% of the remaining gap. The cap of 0.4
        // limits the jump when steps are long.
        float t = Mathf.Min(3f * Time.fixedDeltaTime, 0.4f);
        transform.position = Vector3.Lerp(transform.position, finalPosition, t);
        transform.rotation = Quaternion.Lerp(transform.rotation, finalRotation, t);

        // Example: with the default threshold of 3, a tracked object 2.9 units from the target
        // triggers the switch.
        if (pushedPositionDifference.magnitude < this.target_nearTargetThreshold) {
            this.cameraStateMachine.ChangeState(GameCameraMode.InRoundNearTarget);
        }
    }

    #endregion

    #region InRoundNearTarget

    /// <summary>
    /// Measures the camera's current horizontal angle around the tracked object relative to
    /// offsetDirection, so the orbit starts from where the camera already is. Vector3.Angle gives 0
    /// to 180, without sign.
    /// </summary>
    private void InRoundNearTarget_Enter() {
        Vector3 vector = transform.position - additionalOffset - trackedPushedObject.position;
        vector.y = 0;
        float angle = Vector3.Angle(vector, this.offsetDirection);
        nearTargetRotAngle = angle;
        UnityEngine.Debug.Log("InRoundNearTarget_Enter calculated angle " + angle);
    }

    private void InRoundNearTarget_FixedUpdate() {
		// Moves the angle toward target_nearTargetRotTarget at nearTargetRotSpeed and clamps it so
		// it cannot pass the target. Example: from 10 to 75 at 25 degrees per second takes 2.6
		// seconds.
		if (nearTargetRotAngle < target_nearTargetRotTarget) {
			nearTargetRotAngle += Time.fixedDeltaTime * nearTargetRotSpeed;
			nearTargetRotAngle = Mathf.Min(target_nearTargetRotTarget, nearTargetRotAngle);
		} else if (nearTargetRotAngle > target_nearTargetRotTarget) {
			nearTargetRotAngle -= Time.fixedDeltaTime * nearTargetRotSpeed;
			nearTargetRotAngle = Mathf.Max(target_nearTargetRotTarget, nearTargetRotAngle);
		}
        Vector3 guideCross = Vector3.Cross(offsetDirection.normalized, Vector3.up);
		Vector3 guideDirection = Quaternion.AngleAxis(angleUp, guideCross) * offsetDirection.normalized;
		// Yaw is applied after the tilt, so the camera circles at a constant height angle.
		guideDirection = Quaternion.AngleAxis(nearTargetRotAngle, Vector3.up) * guideDirection;

		CheckTrackedObjectZoom ();

        Vector3 finalPosition =
            trackedPushedObject.position +
            cameraRetractedDistance * (guideDirection.normalized) +
            (Quaternion.AngleAxis(Vector3.Angle(guideDirection, Vector3.back), Vector3.up)) * additionalOffset;
        Quaternion finalRotation = Quaternion.LookRotation(-guideDirection, Vector3.up);
        // t is a third of InRoundMain's, so the camera follows the orbit more slowly.
        float t = Mathf.Min(1f * Time.fixedDeltaTime, 0.4f);
        transform.position = Vector3.Lerp(transform.position, finalPosition, t);
        transform.rotation = Quaternion.Lerp(transform.rotation, finalRotation, t);
    }

    #endregion

    #region EndRound

    private void EndRound_Enter() {
        // Resets the sweep speed to its maximum, then measures the entry angle. Its sign follows
        // the sign of target_nearTargetRotTarget, and the result anchors the sweep limits.
        this.nearTargetRotSpeed = NEAR_TARGET_ROT_SPEED_MAX;
        Vector3 vector = transform.position - this.trackedPushedObject.position;
        vector.y = 0;
		float angle = Vector3.Angle(vector, this.offsetDirection);
		this.nearTargetRotAngle = this.target_nearTargetRotTarget >= 0 ? angle : -angle;
        this.endRoundEntryAngle = this.nearTargetRotAngle;
    }

    private void EndRound_FixedUpdate() {
        // Pulls back in at five times retractSpeed. There is no zoom check in this mode.
        if (this.cameraRetractedDistance > this.target_cameraRetractedDistance) {
            this.cameraRetractedDistance -= this.retractSpeed * 5f * Time.fixedDeltaTime;
            if (cameraRetractedDistance < this.target_cameraRetractedDistance) {
                this.cameraRetractedDistance = this.target_cameraRetractedDistance;
            }
        }
        this.nearTargetRotSpeed -= Time.fixedDeltaTime * NEAR_TARGET_ROT_SPEED_RAMP;
        if (this.nearTargetRotSpeed < NEAR_TARGET_ROT_SPEED_MIN) {
            this.nearTargetRotSpeed = NEAR_TARGET_ROT_SPEED_MIN;
        }

        // Here the sign of target_nearTargetRotTarget only picks the turning direction: zero or
        // above turns positive, below zero turns negative.
        this.nearTargetRotAngle += ((this.target_nearTargetRotTarget >= 0) ? Time.fixedDeltaTime : -Time.fixedDeltaTime) * this.nearTargetRotSpeed;

        // Bounces between the entry angle ± maxAngle by flipping the direction flag. Example:
        // entry 30, max 20: the angle rises to 50, flips to −1, falls to 10, then flips to 1.
        if (this.maxAngle > 0) {
            if (this.nearTargetRotAngle > this.endRoundEntryAngle + this.maxAngle) {
                this.nearTargetRotAngle = this.endRoundEntryAngle + this.maxAngle;
                this.target_nearTargetRotTarget = -1;
            } else if (this.nearTargetRotAngle < this.endRoundEntryAngle - this.maxAngle) {
                this.nearTargetRotAngle = this.endRoundEntryAngle - this.maxAngle;
                this.target_nearTargetRotTarget = 1;
            }
        }

        Vector3 guideCross = Vector3.Cross (this.offsetDirection.normalized, Vector3.up);
        Vector3 guideDirection = Quaternion.AngleAxis (this.angleUp, guideCross) * this.offsetDirection.normalized;
        guideDirection = Quaternion.AngleAxis (this.nearTargetRotAngle, Vector3.up) * guideDirection;
        Vector3 finalPosition = Vector3.zero;
        // When the tracked object is gone, the position target is the world origin, while the
        // rotation is still computed.
        if (this.trackedPushedObject != null) {
            finalPosition =
                trackedPushedObject.position +
                cameraRetractedDistance * (guideDirection.normalized);
        }
        Quaternion finalRotation = Quaternion.LookRotation (-guideDirection, Vector3.up);
        float t = Mathf.Min (3f * Time.fixedDeltaTime, 0.4f);
        transform.position = Vector3.Lerp (transform.position, finalPosition, t);
        transform.rotation = Quaternion.Lerp (transform.rotation, finalRotation, t);
    }

    #endregion

    #region EndGame

    /// <summary>
    /// Replaces the tracked object and sets both live and target values for distance and tilt, so
    /// no zoom-back happens. The object's own forward becomes the base direction.
    /// nearTargetRotAngle carries over from the previous mode.
    /// </summary>
    public void InitializeEndGameCamera(Transform trackedObject, float angle, float distance, float endGameMaxAngle, float endGameTargetAngle) {
        this.trackedPushedObject = trackedObject;
        this.cameraRetractedDistance = distance;
        this.target_cameraRetractedDistance = distance;
        this.target_angleUp = angle;
        this.angleUp = angle;

        this.endGameMaxAngle = endGameMaxAngle;
        this.endGameTargetAngle = endGameTargetAngle;

        this.nearTargetRotSpeed = NEAR_TARGET_ROT_SPEED_MAX;

        this.offsetDirection = trackedObject.forward;

        cameraStateMachine.ChangeState(GameCameraMode.EndGame);
    }
    
    /// <summary>
    /// The state machine runs this enter method as a coroutine. The carried-over angle is first
    /// clamped into endGameTargetAngle ± endGameMaxAngle, and then the camera moves linearly to
    /// that pose over one second.
    /// </summary>
    private IEnumerator EndGame_Enter() {
        Vector3 posAtEndGameEnter = transform.position;
        Quaternion rotAtEndGameEnter = transform.rotation;
        Vector3 cross = Vector3.Cross(offsetDirection.normalized, Vector3.up);
        Vector3 direction = Quaternion.AngleAxis(angleUp, cross) * offsetDirection.normalized;

		if (endGameMaxAngle > 0) {
            if (nearTargetRotAngle > endGameTargetAngle + endGameMaxAngle) {
				nearTargetRotAngle = endGameTargetAngle + endGameMaxAngle;
				target_nearTargetRotTarget = -1;
			} else if (nearTargetRotAngle < endGameTargetAngle - endGameMaxAngle) {
                nearTargetRotAngle = endGameTargetAngle - endGameMaxAngle;
				target_nearTargetRotTarget = 1;
			}
        }
        direction = Quaternion.AngleAxis(nearTargetRotAngle, Vector3.up) * direction;
        
        Vector3 posTarget = trackedPushedObject.position + cameraRetractedDistance *(direction.normalized);
        Quaternion rotTarget = Quaternion.LookRotation(-direction, Vector3.up);

        float moveTime = 1f;
        // The timer advances after each frame's pose, so the first frame applies the start pose
        // exactly and the final pose is set after the loop.
        for (float moveTimer = 0; moveTimer < moveTime; moveTimer += Time.deltaTime) {
            transform.position = Vector3.Lerp(posAtEndGameEnter, posTarget, moveTimer / moveTime);
            transform.rotation = Quaternion.Lerp(rotAtEndGameEnter, rotTarget, moveTimer / moveTime);
            yield return null;
        }
        transform.position = posTarget;
        transform.rotation = rotTarget;
    }

    /// <summary>
    /// Same sweep as EndRound, but centred on endGameTargetAngle instead of the entry angle.
    /// </summary>
    private void EndGame_FixedUpdate() {
        if (this.cameraRetractedDistance > this.target_cameraRetractedDistance) {
            this.cameraRetractedDistance -= this.retractSpeed * 5f * Time.fixedDeltaTime;
            if (cameraRetractedDistance < this.target_cameraRetractedDistance) {
                this.cameraRetractedDistance = this.target_cameraRetractedDistance;
            }
        }
        this.nearTargetRotSpeed -= Time.fixedDeltaTime * NEAR_TARGET_ROT_SPEED_RAMP;
        if (this.nearTargetRotSpeed < NEAR_TARGET_ROT_SPEED_MIN) {
            this.nearTargetRotSpeed = NEAR_TARGET_ROT_SPEED_MIN;
        }

        this.nearTargetRotAngle += ((this.target_nearTargetRotTarget >= 0) ? Time.fixedDeltaTime : -Time.fixedDeltaTime) * this.nearTargetRotSpeed;

		if (endGameMaxAngle > 0) {
			if (this.nearTargetRotAngle > this.endGameTargetAngle + this.endGameMaxAngle) {
				this.nearTargetRotAngle = this.endGameTargetAngle + this.endGameMaxAngle;
				this.target_nearTargetRotTarget = -1;
			} else if (this.nearTargetRotAngle < this.endGameTargetAngle - this.endGameMaxAngle) {
				this.nearTargetRotAngle = this.endGameTargetAngle - this.endGameMaxAngle;
				this.target_nearTargetRotTarget = 1;
			}
		}

		Vector3 guideCross = Vector3.Cross(this.offsetDirection.normalized, Vector3.up);
		Vector3 guideDirection = Quaternion.AngleAxis(this.angleUp, guideCross) * this.offsetDirection.normalized;
		guideDirection = Quaternion.AngleAxis(this.nearTargetRotAngle, Vector3.up) * guideDirection;
		// The pose is assigned directly without smoothing, so the camera tracks the sweep exactly
		// each fixed step.
		transform.position = trackedPushedObject.position + cameraRetractedDistance*(guideDirection.normalized);
		transform.rotation = Quaternion.LookRotation(-guideDirection, Vector3.up);
    }

    #endregion
}
