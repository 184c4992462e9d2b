/*
 * Scores a colosseum round as a percentage, from how close the pushed object's comparer transform
 * ends to a target transform in both position and rotation. Position and rotation each give a 0..1
 * score, and rotation counts less the farther away the object lies. The two scores are blended by
 * distanceRotationSplit. Update fades the target once, the first time the object comes near it.
 */
using UnityEngine;

public class RoundInstanceColosseum : RoundInstance {

    public Transform targetPushedComparer;

    public override float ScoreRound()
    {
        float maxForTheRotAngle = 360f;
        float maxForMyRotAngle = 360f;

        ColosseumPushed pushed = (activePushedObject as ColosseumPushed);

        Vector3 pushedPos = pushed.pushedTargetComparer.position;
        Vector3 pushedRot = pushed.pushedTargetComparer.rotation.eulerAngles;

        Vector3 targetPos = targetPushedComparer.position;
        Vector3 targetRot = targetPushedComparer.rotation.eulerAngles;

        Vector3 posDif = (pushedPos - targetPos);
        Vector3 rotDif = (pushedRot - targetRot);

        float distanceMagnitude = posDif.magnitude;
        // graceDistance is subtracted so that small misses count as exact.
        distanceMagnitude = Mathf.Max(0f, -graceDistance + distanceMagnitude);

        float spinDif = rotDif.y;

        // Euler angles lie in 0..360, so the difference is above -360 and one pass is enough; for
        // example, 350 against 10 gives -340, then 20.
        while(spinDif < 0)
        {
            spinDif += 360f;
        }

        float yAngle = Mathf.Abs(spinDif % maxForTheRotAngle);
        if(yAngle > maxForTheRotAngle / 2f)
        {
            yAngle = maxForTheRotAngle - yAngle;
        }

        yAngle = Mathf.Max(yAngle - graceRotation, 0f);

        // Each axis is folded into 0..180, so a difference of 350 counts as 10; the x and z
        // results are summed into one tilt.
        float xAngle = Mathf.Abs(rotDif.x % maxForMyRotAngle);
        if (xAngle > maxForMyRotAngle / 2f)
        {
            xAngle = maxForMyRotAngle - xAngle;
        }

        float tiltAngle = xAngle;

        xAngle = Mathf.Abs(rotDif.z % maxForMyRotAngle);
        if (xAngle > maxForMyRotAngle / 2f)
        {
            xAngle = maxForMyRotAngle - xAngle;
        }

        tiltAngle += xAngle;

        tiltAngle = Mathf.Max(tiltAngle - graceRotation, 0f);

        //At near threshold and under, this scales linearly from the near threshold score up to 100% of the positional score
        float distanceScore = 0f;

        if(distanceMagnitude < nearDistance)
        {
            // For example, nearDistance 2, threshold 0.5 and distance 1 give 0.5 + 0.5 * 0.5 =
            // 0.75; at farDistance and beyond, the score stays 0.
            distanceScore = (nearDistanceScoreThreshold) + (1f - distanceMagnitude / nearDistance) * (1f - nearDistanceScoreThreshold);
        } else if (distanceMagnitude < farDistance)
        {
            //Else, it represents from 0% up to the near threshold score in a non-linear growth
            distanceScore = Easing.Quadratic.Out(1f - (distanceMagnitude - nearDistance) / (farDistance - nearDistance)) * nearDistanceScoreThreshold;
        }

        // An angle of 180 or more, including a summed tilt, scores 0.
        float spinPercentScore = 1f - Mathf.Min(maxForTheRotAngle / 2f, yAngle) / (maxForTheRotAngle / 2f);
        float tiltPercentScore = 1f - Mathf.Min(maxForMyRotAngle / 2f, tiltAngle) / (maxForMyRotAngle / 2f);

        float combinedRotationalValue = verticalHorizontalRotationSplit * tiltPercentScore + (1f - verticalHorizontalRotationSplit) * spinPercentScore;

        float rotationalScore = 0f;

        // Rotation counts fully inside nearRotation and fades to nothing at farRotation, so a
        // far-off object gets no credit for its orientation.
        if(distanceMagnitude < nearRotation)
        {
            rotationalScore = combinedRotationalValue;
        } else if (distanceMagnitude < farRotation)
        {
            rotationalScore = Easing.Quadratic.Out(1f - (distanceMagnitude - nearRotation) / (farRotation - nearRotation)) * combinedRotationalValue;
        }

        Debug.LogWarning("Score compsoed by distanceMagnitude: " + distanceMagnitude + ", posScore: " + distanceScore + ", spinScore: " + spinPercentScore +
            ", tiltScore: " + tiltPercentScore + ", combinedRotationalValue: " + combinedRotationalValue + ", rotScore: " + rotationalScore);

        float finalPercentScore = distanceRotationSplit * 100f * distanceScore + (1f - distanceRotationSplit) * 100f * rotationalScore;

        return finalPercentScore;
    }

    protected override void Update()
    {
        base.Update();

        if (!hasDoneFade)
        {
            // Squared distances avoid a square root, and hasDoneFade keeps the fade from starting
            // twice.
            if ((activePushedObject.transform.position - targetPushedComparer.position).sqrMagnitude < targetFadeDistance * targetFadeDistance)
            {
                hasDoneFade = true;
                StartCoroutine(FadeTargetObject());
            }
        }
    }
}
