/*
 * Extends the pusher IK controller for a hovering character. SetCharacterSpeed turns and pitches
 * the parent transform toward the movement direction, leaning forward while speed rises.
 * OnAnimatorIK adds foot placement after the base hand and head IK.
 */
using UnityEngine;

// For head and hand IK
public class PusherHoverAnimationController : PusherCharacterAnimationControllerScript {
	private float leanAmount;
	private float maxLean = 20.0f;
	private float leanSpeed = 2.5f;
	private float rotSpeed = 5.0f;
	private Vector3 speedLastFrame = Vector3.zero;

	public GameObject leftFootPos;
	public GameObject rightFootPos;
	public float footIKWeight = 1.0f;
	
	public void SetCharacterSpeed(Vector3 speed) {
		if(speed.sqrMagnitude > speedLastFrame.sqrMagnitude) {
			leanAmount += leanSpeed*Time.deltaTime;
		} else {
			leanAmount -= leanSpeed*Time.deltaTime;
		}
		// Lean moves 2.5 per second and stays between 0 and 1, so the full lean of 20 degrees
		// takes 0.4 s of accelerating.
		leanAmount = Mathf.Max(0.0f,Mathf.Min(leanAmount,1.0f));

		Quaternion rot; 
		if(speed.sqrMagnitude > 0.01f) {
			rot = Quaternion.LookRotation(speed,Vector3.up);
		} else {
			// At speeds up to 0.1, the facing keeps its current yaw and gets no pitch from
			// movement.
			rot = Quaternion.Euler(new Vector3(0.0f,transform.parent.localRotation.eulerAngles.y,0.0f));
		}

		rot = rot*Quaternion.AngleAxis(leanAmount*maxLean,Vector3.right);
		transform.parent.localRotation = Quaternion.Lerp(transform.parent.localRotation,rot,rotSpeed*Time.deltaTime);
		speedLastFrame = speed;
	}

	protected override void OnAnimatorIK() {
		// Move Legs
		base.OnAnimatorIK();
		animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, footIKWeight);
		// A rotation weight of zero means the feet follow only the target positions.
		animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 0.0f);
		animator.SetIKPosition(AvatarIKGoal.RightFoot, rightFootPos.transform.position);
		animator.SetIKRotation(AvatarIKGoal.RightFoot, rightFootPos.transform.rotation);
		
		// Left Foot
		animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, footIKWeight);
		animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 0.0f);
		animator.SetIKPosition(AvatarIKGoal.LeftFoot, leftFootPos.transform.position);
		animator.SetIKRotation(AvatarIKGoal.LeftFoot, leftFootPos.transform.rotation);

		// Cancels the head look-at that the base call set, so head tracking has no effect here.
		animator.SetLookAtWeight(0.0f);
	}
}
