/*
 * Animation controller for a pogo rider. During IK it pins both feet and the left hand to target
 * objects, and the right hand only while the inherited handIKWeight is below 0.1.
 * SetCharacterSpeed takes a velocity and leans and turns the parent transform toward the motion.
 */
using UnityEngine;

public class PogoCharacterAnimationController : PusherCharacterAnimationControllerScript {

    public GameObject leftFootPos;
    public GameObject rightFootPos;
    public GameObject leftHandPos;
    public GameObject rightHandPos;

    private float leanAmount;
    private float maxLean = 10f;
    private float leanSpeed = 2.5f;
    private float rotSpeed = 5f;

    Vector3 speedLastFrame = Vector3.zero;

    protected override void OnAnimatorIK()
    {
        base.OnAnimatorIK();

        animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
        animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1);
        animator.SetIKPosition(AvatarIKGoal.RightFoot, rightFootPos.transform.position);
        animator.SetIKRotation(AvatarIKGoal.RightFoot, rightFootPos.transform.rotation);

        animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1);
        animator.SetIKPosition(AvatarIKGoal.LeftFoot, leftFootPos.transform.position);
        animator.SetIKRotation(AvatarIKGoal.LeftFoot, leftFootPos.transform.rotation);

        // When handIKWeight is 0.1 or more, the right hand keeps whatever the base call set.
        if (handIKWeight < .1f)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1);
            animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandPos.transform.position);
            animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandPos.transform.rotation);
        }

        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
        animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandPos.transform.position);
        animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandPos.transform.rotation);

    }

    public void SetCharacterSpeed(Vector3 speed)
    {
        // Lean grows while speed is increasing and shrinks otherwise, at 2.5 per second, and is
        // then clamped to 0..1.
        if (speed.sqrMagnitude > speedLastFrame.sqrMagnitude)
        {
            leanAmount += leanSpeed * Time.deltaTime;
        }else
        {
            leanAmount -= leanSpeed * Time.deltaTime;
        }

        leanAmount = Mathf.Max(0, Mathf.Min(leanAmount, 1f));

        Quaternion lookDir;

        // Near-zero speed keeps only the parent's current yaw and drops pitch and roll, so the
        // rider straightens up rather than facing a zero vector.
        if (speed.sqrMagnitude > 0.01f)
        {
            lookDir = Quaternion.LookRotation(speed, Vector3.up);
        }else
        {
            lookDir = Quaternion.Euler(new Vector3(0, transform.parent.localRotation.eulerAngles.y, 0));
        }

        // The lean tilts about the local x axis by up to maxLean degrees; for example, leanAmount
        // 0.5 gives 5 degrees.
        lookDir *= Quaternion.AngleAxis(leanAmount * maxLean, Vector3.right);

        // A factor of 5 * deltaTime, about 0.083 at 60 fps, eases the rotation toward the target
        // instead of snapping.
        transform.parent.localRotation = Quaternion.Lerp(transform.parent.localRotation, lookDir, rotSpeed * Time.deltaTime);

        speedLastFrame = speed;
    }

}
