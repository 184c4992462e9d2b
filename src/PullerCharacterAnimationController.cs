/*
 * Rope-pulling variant of the pusher animation controller: at start it aims hand IK at the rope
 * handle transforms with full weight, and each IK pass keeps the hands there while fading head IK
 * in or out.
 */
using UnityEngine;

public class PullerCharacterAnimationController : PusherCharacterAnimationControllerScript {
	
	public GameObject ropeEndGameObject;
	public Transform ropeLeftHand;
	public Transform ropeRightHand;
	
	protected override void Start () {
		base.Start();
		leftHandTouchPosition = ropeLeftHand;
		rightHandTouchPosition = ropeRightHand;
		handIKWeight = 1;
	}
	
	public void SetMultiSpeed(float forwardSpeed, float rightSpeed) {
		animator.SetFloat("ForwardSpeed", forwardSpeed);
		animator.SetFloat("RightSpeed", rightSpeed);
	}

	protected override void OnAnimatorIK() {
		MoveHandsToIKPosition();
		
		if (performingHeadIK && (headTrackingTransform != null)) {
			// The weight rises at 2 per second, so it goes from 0 to 1 in about half a second; it
			// falls faster, at 3 per second.
			if (headdIKWeight < 1) {
				headdIKWeight += 2f * Time.deltaTime;
			}
			SetHeadIKPositions();
 		} else {
			if(headdIKWeight > 0) {
				headdIKWeight -= 3f * Time.deltaTime;
			}
			SetHeadIKPositions();
		}
	}

    /// <summary>
    /// These overrides have empty bodies, so the pusher's collision handling does not run for a
    /// puller.
    /// </summary>
    public override void OnCollisionEnter(Collision collision)
    {

    }

    public override void OnCollisionExit(Collision collision)
    {

    }
}
