/*
 * Scores a Bayon round on a 0–100 scale from how closely the pushed piece's comparer transform
 * matches the target comparer. Distance and rotation scores are each eased down between near and
 * far limits. They are then blended using split and grace values that this class uses without
 * declaring.
 */
using UnityEngine;

public class RoundInstanceBayon : RoundInstance {
    public Transform targetPushedComparer;

    /// <summary>
    /// activePushedObject must be a BayonPushed. The distance error is first reduced by
    /// graceDistance and floored at zero.
    /// </summary>
    public override float ScoreRound() {
        float rotationMaxAmount = 90;
        float spinMaxAmount = 360;

        var pushedBayonBase = activePushedObject as BayonPushed;
        var pushedPosition = pushedBayonBase.pushedTargetComparer.position;
        var pushedRotationEu = pushedBayonBase.pushedTargetComparer.rotation.eulerAngles;
        var targetPosition = targetPushedComparer.position;
        var targetRotationEU = targetPushedComparer.rotation.eulerAngles;
        var distance = pushedPosition - targetPosition;
        var rotationDifferenceEu = pushedRotationEu - targetRotationEU;
        var distanceMagnitude = distance.magnitude;

        distanceMagnitude = Mathf.Max(0, -graceDistance + distanceMagnitude);
        float spinDifference = rotationDifferenceEu.y;
        // The yaw error is moved into 0–360 and then folded to its distance from the nearest
        // multiple of 90, giving 0–45. This treats quarter turns as equivalent. For example, -20
        // becomes 340, then 70, then 20; a yaw error of 100 gives 10.
        while (spinDifference < 0) {
            spinDifference += 360;
        }
        float spinLeftoverRot = Mathf.Abs(spinDifference % rotationMaxAmount);
        if (spinLeftoverRot > rotationMaxAmount / 2) {
            spinLeftoverRot = rotationMaxAmount - spinLeftoverRot;
        }
        spinLeftoverRot = Mathf.Max(spinLeftoverRot - graceRotation, 0);
        // The X and Z errors are each folded to 0–180 and summed before graceRotation is removed.
        float tLeftoverRot = Mathf.Abs(rotationDifferenceEu.x % spinMaxAmount);
        if (tLeftoverRot > spinMaxAmount / 2) {
            tLeftoverRot = spinMaxAmount - tLeftoverRot;
        }
        float tiltSum = tLeftoverRot;
        tLeftoverRot = Mathf.Abs(rotationDifferenceEu.z % spinMaxAmount);
        if (tLeftoverRot > spinMaxAmount / 2) {
            tLeftoverRot = spinMaxAmount - tLeftoverRot;
        }
        tiltSum += tLeftoverRot;
        tLeftoverRot = Mathf.Max(tiltSum - graceRotation, 0);

        float distanceScore = 0;
        // Below nearDistance, the score falls linearly from 1 to nearDistanceScoreThreshold. For
        // example, with near 1, threshold 0.8 and distance 0.5, the score is 0.8 + 0.5 × 0.2 =
        // 0.9. Between near and far it eases from the threshold down to 0, and beyond farDistance
        // it is 0.
        if (distanceMagnitude < nearDistance) {
            distanceScore = nearDistanceScoreThreshold + (1 - (distanceMagnitude / nearDistance)) * (1 - nearDistanceScoreThreshold);
        } else if (distanceMagnitude < farDistance) {
            distanceScore = Easing.Quadratic.Out(1 - ((distanceMagnitude - nearDistance) / (farDistance - nearDistance))) * nearDistanceScoreThreshold;
        }

        // Spin error maps from 0–45 onto 1–0, and tilt error from 0–180 onto 1–0.
        // verticalHorizontalRotationSplit is the weight given to tilt.
        float rotationFrontValue = 1 - (Mathf.Min(rotationMaxAmount / 2, spinLeftoverRot) / (rotationMaxAmount / 2));
        float rotationSideValue = 1 - (Mathf.Min(spinMaxAmount / 2, tLeftoverRot) / (spinMaxAmount / 2));
        float combinedRotationalValue = (verticalHorizontalRotationSplit * rotationSideValue) + ((1 - verticalHorizontalRotationSplit) * rotationFrontValue);

        float rotationScore = 0;
        // Rotation counts fully only within nearRotation and fades to nothing at farRotation.
        if (distanceMagnitude < nearRotation) {
            rotationScore = combinedRotationalValue;
        } else if (distanceMagnitude < farRotation) {
            rotationScore = Easing.Quadratic.Out(1 - ((distanceMagnitude - nearRotation) / (farRotation - nearRotation))) * combinedRotationalValue;
        }
        Debug.LogWarning("Score compsoed by distanceMagnitude: " + distanceMagnitude
            + ", posScore: " + distanceScore
            + ", spinScore: " + rotationFrontValue
            + ", tiltScore: " + rotationSideValue
            + ", combinedRotationalValue: " + combinedRotationalValue
            + ", rotScore: " + rotationScore);
        // With distanceRotationSplit 0.5, distanceScore 0.9 and rotationScore 0.6, the result is
        // 45 + 30 = 75.
        float score = (distanceRotationSplit * (100 * distanceScore)) + ((1 - distanceRotationSplit) * (100 * rotationScore));
        return score;
    }
}
