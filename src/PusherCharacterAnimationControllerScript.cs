/*
 * Drives a character's hand and head inverse kinematics on top of its Animator. Collisions with
 * objects tagged Pushed are counted. While any contact remains, OnAnimatorIK blends the hand
 * weights up and places both hands on the touched rigidbody's bounds near the shoulders, and after
 * the last contact ends it blends them back down. A separate head weight blends toward whatever
 * transform SetHeadTrackingTransform gives, and back to zero when that transform is cleared.
 * Virtual methods let subclasses add more IK steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// For head and hand IK
public class PusherCharacterAnimationControllerScript : MonoBehaviour {
	public Animator animator;

	public Transform leftHandTouchPosition;
	public Transform rightHandTouchPosition;

	public Transform leftShoulder;
	public Transform rightShoulder;

	public GameObject leftShoe;
	public GameObject rightShow;

	public GameObject hat;
	public GameObject hair;

	public SkinnedMeshRenderer characterMesh;

	public List<SoundEnum> characterSounds;

	protected bool performingArmIK;
	protected float handIKWeight;
	/// <summary>
	/// Rigidbody of the most recent Pushed contact; the hands aim at this one even when several are
	/// touched.
	/// </summary>
	protected Rigidbody handTouchedObject;
	protected Collider mostRecentCollided;

	protected bool performingHeadIK;
	protected float headdIKWeight;
	protected Transform headTrackingTransform;

	/// <summary>
	/// Count of Pushed contacts in progress; arm IK stays on while it is above zero.
	/// </summary>
	private int touchedPusherPoints;

	[Range (0.0f, 0.5f)]
	public float handSpread = 0.05f;

	[Range (0.0f, 1.0f)]
	public float forwardProbe = 0.15f;

	[Range (-1.0f, 1.0f)]
	public float upwardProbe = 0.5f;

	[Range (0.0f, 360.0f)]
	public float ik_handRotation = 150;

	[Range (0.0f, 360.0f)]
	public float handRoll = 100;
	
	protected virtual void Start() {

	}

	public void SetHeadTrackingTransform(Transform headTrackingTransform=null) {
		this.headTrackingTransform = headTrackingTransform;
	
		if(headTrackingTransform == null) {
			performingHeadIK = false;
		} else {
			performingHeadIK = true;
		}
	}

	public void SetSpeed(float speed) {
		animator.SetFloat("WalkSpeed",speed);
	}
	
	public void SetToFalling() {
		// Resets the hand blend to zero, so any hand placement restarts its fade-in.
		handIKWeight = 0.0f;
		animator.CrossFade("Fall",0.25f);
	}

	public void SetToSittingOnGround() {
		animator.CrossFade("SitOnGround",0.25f);
	}
	
	public virtual void OnCollisionEnter(Collision collision) {
		if(collision.gameObject.tag == "Pushed") {
			touchedPusherPoints++;
			// Only the first contact restarts the blend from zero; extra contacts keep the current
			// weight.
			if(touchedPusherPoints == 1) {
				handIKWeight = 0.0f;
			}
			performingArmIK = touchedPusherPoints > 0;
			handTouchedObject = collision.collider.attachedRigidbody;
			mostRecentCollided = collision.collider;
		}
	}

	public virtual void OnCollisionExit(Collision collision) {
		if(collision.gameObject.tag == "Pushed") {
			touchedPusherPoints--;
			performingArmIK = touchedPusherPoints > 0;
		}
	}

	protected virtual void OnAnimatorIK() {
		if(performingArmIK) {
			if(handIKWeight < 1.0f) {
				// Weight rises 2 per second, so full weight takes 0.5 s. It falls 3 per second,
				// taking about 0.33 s, and the hands keep their last targets while fading.
				handIKWeight += Time.deltaTime*2.0f;
			}
			CalculateIKPositions();
			MoveHandsToIKPosition();
		} else if(handIKWeight > 0.0f) {
			handIKWeight -= Time.deltaTime*3.0f;
			MoveHandsToIKPosition();
		}

		
		if(performingHeadIK && headTrackingTransform != null) {
			if(headdIKWeight < 1.0f) {
				headdIKWeight += Time.deltaTime*2.0f;
			}
			SetHeadIKPositions();
		} else {
			if(headdIKWeight > 0.0f) {
				headdIKWeight -= Time.deltaTime*3.0f;
			}
			// Called in both branches so the look weight keeps being sent while it fades to zero.
			SetHeadIKPositions();
		}
	}

	protected virtual void SetHeadIKPositions() {
		animator.SetLookAtWeight(headdIKWeight);

		if(headTrackingTransform != null) {
			animator.SetLookAtPosition(headTrackingTransform.position);
		}
	}
	
	protected virtual void CalculateIKPositions() {
		// Check for null. There's a brief overlap between colliding with Pushed and the rigibody being destroyed.
		if(handTouchedObject == null) {
			return;
		}

		// The probe point is the shoulder moved outward sideways by handSpread, forward by
		// forwardProbe and up by upwardProbe. ClosestPointOnBounds then snaps it to the touched
		// rigidbody's bounding box.
		leftHandTouchPosition.position = handTouchedObject.ClosestPointOnBounds((leftShoulder.position + -handSpread*transform.right + forwardProbe*transform.forward + Vector3.up*upwardProbe));
		rightHandTouchPosition.position = handTouchedObject.ClosestPointOnBounds((rightShoulder.position + handSpread*transform.right + forwardProbe*transform.forward + Vector3.up*upwardProbe));
		
		var leftDir = leftShoulder.position - leftHandTouchPosition.position;	// get the opposite (-z) of the goal direction
		// The hand faces from its target back toward the shoulder. It is then yawed by
		// ik_handRotation, mirrored for the right hand, and rolled by handRoll about the left
		// axis.
		leftHandTouchPosition.rotation = Quaternion.LookRotation(leftDir) * Quaternion.AngleAxis(ik_handRotation, Vector3.up) * (handRoll != 0.0f ? Quaternion.AngleAxis(handRoll,Vector3.left) : Quaternion.identity);
		var rightDir = rightShoulder.position - rightHandTouchPosition.position;	// get the opposite (-z) of the goal direction
		rightHandTouchPosition.rotation = Quaternion.LookRotation(rightDir) * Quaternion.AngleAxis(-ik_handRotation, Vector3.up) * (handRoll != 0.0f ? Quaternion.AngleAxis(handRoll,Vector3.left) : Quaternion.identity);
	}

	protected virtual void MoveHandsToIKPosition() {
		// Right Hand
		animator.SetIKPositionWeight(AvatarIKGoal.RightHand, handIKWeight);
		animator.SetIKRotationWeight(AvatarIKGoal.RightHand, handIKWeight);
		animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandTouchPosition.position);
		animator.SetIKRotation(AvatarIKGoal.RightHand,rightHandTouchPosition.rotation);

		// Left Hand
		animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, handIKWeight);
		animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, handIKWeight);
		animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandTouchPosition.position);
		animator.SetIKRotation(AvatarIKGoal.LeftHand,leftHandTouchPosition.rotation);
	}
}
