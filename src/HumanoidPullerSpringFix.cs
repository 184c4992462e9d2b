/*
 * After the base puller's physics step, pulls the body toward the joint's anchor point with an
 * acceleration of 300 × fixedDeltaTime per unit of distance, which is 6 at a 0.02 s step.
 */
using UnityEngine;

public class HumanoidPullerSpringFix : HumanoidPuller
{

    float zipForce = 10;
    protected override void FixedUpdate()
    {
        if (isKilled)
        {
            return;
        }
        base.FixedUpdate();

        Vector3 connectedCenterPoint = springJoint.connectedBody.transform.position + springJoint.connectedAnchor;
        myRigidBody.AddForce(Time.fixedDeltaTime * 30.0f * zipForce * (connectedCenterPoint - transform.position), ForceMode.Acceleration);

    }
}
