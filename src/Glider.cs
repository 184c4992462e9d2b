/*
 * Moves a rigidbody tip toward a target point and then hands it over to physics, while tilting it
 * in response to "Pusher" contacts. The coroutine started on enable doubles the distance to the
 * target and interpolates toward it. It stops when the time runs out or pushedObject reports
 * frozen, then destroys the listed components and makes the tip non-kinematic. OnCollisionStay
 * adds up a signed angle during each step. FixedUpdate turns its sign into an accelerating tilt
 * speed that sets the clamped angle, the shifted target, the wing particles and the wind sound,
 * and then clears the sum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Glider : MonoBehaviour {

	public Pushed pushedObject;
	public bool secondGlider;

	public Vector3 rotationAxis = new Vector3(1,0,1);
	public Vector3 compareAxis = new Vector3(-1,0,1);
	public Vector3 targetAxis = new Vector3(1,0,-1);

	public float moveSpeed = 3.0f;
	
	public Rigidbody tipObject;

	public Transform targetTransform;

	public List<Component> destroyAtEnd;

	/// <summary>
	/// startPos is the tip's position when motion begins; movedPos is that position shifted by the
	/// current angle, and it serves as the lerp origin when secondGlider is set.
	/// </summary>
	private Vector3 startPos = Vector3.zero;
	private Vector3 targetStart;
	
	private Vector3 movedPos = Vector3.zero;
	
	/// <summary>
	/// FixedUpdate does nothing until the coroutine has waited two fixed steps and set this.
	/// </summary>
	private bool doTips;

	/// <summary>
	/// Sum of push angles for the current step; only its sign matters, and FixedUpdate resets it to
	/// 0 every step.
	/// </summary>
	private float tiltOffset;
	private float tiltSpeed;
	public float tiltMaxSpeed = 5.0f;
	public float tiltAccel = 1.0f;
	public float maxAngle = 25.0f;

	private float currentAngle;

	private AudioSource windSound;
	private Vector3 windSoundOriginalPos;

	public ParticleSystem leftwingPS;
	public ParticleSystem rightwingPS;

	void Start() {
	}

	void OnEnable() {
		// Normalized so that currentAngle*targetAxis moves the target exactly currentAngle units.
		rotationAxis = rotationAxis.normalized;
		compareAxis = compareAxis.normalized;
		targetAxis = targetAxis.normalized;
		
		// Stops any earlier run so that only one movement coroutine is active.
		StopAllCoroutines();
		StartCoroutine(DoMoveToTarget());
	}

	void OnDisable() {
		if(windSound != null) {
			windSound.Stop();
		}
	}
	
	IEnumerator DoMoveToTarget() {
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();

		windSound = AudioController.instance.PlayMovingPositioned(SoundEnum.WindLoop,transform,null,1.0f);
		windSound.loop = true;
		windSound.volume = 0.01f;
		windSoundOriginalPos = windSound.gameObject.transform.localPosition;
		
		doTips = true;
		
		startPos = tipObject.transform.position;

		// Example: a target 5 units away is moved to 10 units away. With moveSpeed 3, moveTime is
		// 10/3, about 3.33 seconds.
		var moveDelta = targetTransform.transform.position-tipObject.transform.position;

		// Extend the axis by double just to be safe
		targetTransform.transform.position += moveDelta;
		targetStart = targetTransform.position;
		moveDelta += moveDelta;

		var timer = 0.0f;
		var moveTime = moveDelta.magnitude/moveSpeed;
		while(timer < moveTime && !pushedObject.HasFrozen()) {
			var percent = timer/moveTime;

			// The target is shifted every FixedUpdate, so the end point follows the tilt during
			// the move.
			var lerpedPos = Vector3.Lerp((secondGlider ? movedPos : startPos),targetTransform.position,percent);
			
			tipObject.MovePosition(lerpedPos);
			timer += Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}

		foreach(var component in destroyAtEnd) {
			Destroy(component);
		}
		destroyAtEnd.Clear(); 

		// From here on, physics moves the tip instead of MovePosition.
		tipObject.isKinematic = false;
	}

	void OnCollisionStay(Collision collision) {
		if(collision.gameObject.tag == "Pusher") {
			// Converts the pusher position to this object's local space and flattens it. The angle
			// from compareAxis is then signed by the cross product's y, so pushes from opposite
			// sides tilt opposite ways.
			var pushPos = transform.InverseTransformPoint(collision.transform.position);
			pushPos.y = 0.0f;
			
			var angle = Vector3.Angle(compareAxis,pushPos);

			var crossZ = Vector3.Cross(compareAxis, pushPos);
        	if(crossZ.y < 0) {
        		angle = -angle;
        	}

			tiltOffset += angle;
		}
	}

	void FixedUpdate() {
		if (!doTips) {
			return;
		}
	
		// When the offset is exactly 0, the speed keeps its value and does not decay.
		if(tiltOffset < 0.0f) {
			tiltSpeed -= Time.fixedDeltaTime * tiltAccel;
			if(tiltSpeed < -tiltMaxSpeed) {
				tiltSpeed = -tiltMaxSpeed;
			}
		} else if(tiltOffset > 0.0f) {
			tiltSpeed += Time.fixedDeltaTime * tiltAccel;
			if(tiltSpeed > tiltMaxSpeed) {
				tiltSpeed = tiltMaxSpeed;
			}
		}
		if(windSound != null) {
			// Volume rises from 0.01 to 1 as |tiltSpeed| goes from 0 to the maximum. The source
			// also slides up to 2 units sideways.
			windSound.volume = Mathf.Lerp(0.01f,1.0f,Mathf.Abs(tiltSpeed)/tiltMaxSpeed);
			windSound.gameObject.transform.localPosition = windSoundOriginalPos + 2.0f*(tiltSpeed/tiltMaxSpeed)*Vector3.right;
		}

		// Example: at speed 5 and dt 0.02 the angle changes by 0.1 per step, clamped to ±maxAngle.
		var currentAngleTarget = currentAngle + Time.fixedDeltaTime*tiltSpeed;
		if(currentAngleTarget > maxAngle) {
			currentAngleTarget = maxAngle;
		}
		if(currentAngleTarget < -maxAngle) {
			currentAngleTarget = -maxAngle;
		}

		var difference = currentAngleTarget - currentAngle;
		currentAngle = currentAngleTarget;

		var percent = tiltSpeed/tiltMaxSpeed;

		// Negative speed raises the left wing's rate and positive speed raises the right's, each
		// from 1 to 10.
		leftwingPS.emissionRate = Mathf.Lerp(1.0f,10.0f,Mathf.Max(0.0f,-percent));
		rightwingPS.emissionRate = Mathf.Lerp(1.0f,10.0f,Mathf.Max(0.0f,percent));

		targetTransform.position = targetStart + currentAngle*targetAxis;
		movedPos = startPos + currentAngle*targetAxis;

		if(secondGlider) {
			// The tip leans up to ±15° about rotationAxis in proportion to the tilt speed, and
			// secondGlider adds a half turn about up.
			tipObject.MoveRotation(Quaternion.AngleAxis(180.0f,Vector3.up) * Quaternion.AngleAxis(tiltSpeed/tiltMaxSpeed*15.0f,rotationAxis));	
		} else {
			tipObject.MoveRotation(Quaternion.AngleAxis(tiltSpeed/tiltMaxSpeed*15.0f,rotationAxis));	
		}
		
		tiltOffset = 0.0f;
	}
}
