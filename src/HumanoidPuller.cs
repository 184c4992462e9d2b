/*
 * A pusher variant tethered by a SpringJoint. While moving it faces along the line to the joint's
 * anchor point, and it feeds directional speeds to a puller animator. On enable it nudges the
 * spring stiffness over a few frames, and on Kill it removes the joint and its line visuals before
 * running the base kill.
 */
using System.Collections;
using UnityEngine;

public class HumanoidPuller : HumanoidPusher
{
    public SpringJoint springJoint;
    /// <summary>
    /// Never set to true here, so the spring-facing rotation is used whenever a joint exists.
    /// </summary>
    bool useBasicRotation = false;
    float maxAngle = 90.0f;

    public void OnEnable()
    {
        if (springJoint != null)
        {
            StartCoroutine(SpringFix());
        }
    }

    /// <summary>
    /// Alternates the stiffness by -1 and +1 across four frames, ending at its starting value, so
    /// the net change is zero.
    /// </summary>
    IEnumerator SpringFix()
    {
        springJoint.spring = springJoint.spring - 1.0f;
        yield return null;

        springJoint.spring = springJoint.spring + 1.0f;
        yield return null;

        springJoint.spring = springJoint.spring - 1.0f;
        yield return null;

        springJoint.spring = springJoint.spring + 1.0f;
        yield return null;
    }

    protected override void SetCharacterRotation(Vector3 movementVector)
    {
        if (animator is PullerCharacterAnimationController)
        {
            // The move is rotated by this object's rotation and normalized, then its z and x parts
            // drive the forward and sideways animation speeds.
            Vector3 transformedMovement = transform.rotation * movementVector;
            transformedMovement = transformedMovement.normalized;
            (animator as PullerCharacterAnimationController).SetMultiSpeed(transformedMovement.z, transformedMovement.x);
        }
        if (useBasicRotation || springJoint == null)
        {
            base.SetCharacterRotation(movementVector);
            return;
        }
        // With no input the current facing is kept.
        if (movementVector.sqrMagnitude <= 0.0f)
        {
            return;
        }
        if (setVelocity)
        {

            // The anchor point is the connected body's position plus connectedAnchor added as an
            // unrotated offset. With setVelocity the whole body faces away from that point;
            // otherwise only the animator's parent turns, toward it unless invertAnimator is set.
            Vector3 difference = (springJoint.connectedBody.transform.position + springJoint.connectedAnchor - transform.position);
            difference.y = 0;
            transform.rotation = Quaternion.LookRotation(-difference, (Vector2.up));
        }
        else
        {

            Vector3 difference = (springJoint.connectedBody.transform.position + springJoint.connectedAnchor - transform.position);
            difference.y = 0;
            animator.transform.parent.rotation = Quaternion.LookRotation(invertAnimator ? -difference : difference, (Vector2.up));
        }
    }

    public override void Kill(GameObject requesting, PusherKillMode killMode = PusherKillMode.none)
    {
        if (isKilled)
        {
            return;
        }
        // The line visuals are removed along with the joint, so no line is left drawn and the body
        // is no longer tethered when the base kill runs.
        if (springJoint != null)
        {
            LineRenderHelper lrh = springJoint.gameObject.GetComponent<LineRenderHelper>();
            if (lrh != null)
            {
                Destroy(lrh);
            }

            LineRenderer lr = springJoint.gameObject.GetComponent<LineRenderer>();
            if (lr != null)
            {
                Destroy(lr);
            }

            Destroy(springJoint);
        }

        base.Kill(requesting, killMode);
    }

}
