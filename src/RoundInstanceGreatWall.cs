/*
 * Scores a round from 0 to 100 by how closely the pushed object's comparer transform matches
 * targetPushedComparer. Distance and rotation scores are blended by distanceRotationSplit, and the
 * rotation score fades out with distance.
 */
using UnityEngine;

public class RoundInstanceGreatWall : RoundInstance {
    public Transform targetPushedComparer;
    
    public override float ScoreRound() {
            
        float eulerScaler = 90.0f;
        float rotationScaler = 360.0f;

        // The cast yields null unless the pushed object is a GreatWallPushed, so the next line
        // would throw.
        var pushed = activePushedObject as GreatWallPushed;
        var pushedPos = pushed.pushedTargetComparer.position;
        var pushedEulies = pushed.pushedTargetComparer.rotation.eulerAngles;
        var targetPos = targetPushedComparer.position;
        var targetEulies = targetPushedComparer.rotation.eulerAngles;

        var distanceVector = pushedPos-targetPos;
        var rotationVector = pushedEulies-targetEulies;
        
        float distanceMagnitude = distanceVector.magnitude;
        distanceMagnitude = Mathf.Max(0.0f, -graceDistance + distanceMagnitude);
        
        // negative correction
        var spinDifference = rotationVector.y;
        while (spinDifference < 0)
            spinDifference += 360;
        
        // The yaw difference is folded modulo 90, so quarter turns count as matches. For example,
        // 100 gives 10, and 50 gives 40.
        var verticalRotationY = Mathf.Abs(spinDifference % eulerScaler);
        if (verticalRotationY > eulerScaler/2.0f) verticalRotationY = eulerScaler-verticalRotationY;
        verticalRotationY = Mathf.Max(verticalRotationY-graceRotation, 0.0f);

        // The x and z differences are each folded to 0 to 180 and then summed as the tilt error.
        var horizontalRotationPart = Mathf.Abs(rotationVector.x % rotationScaler);
        if (horizontalRotationPart > rotationScaler/2.0f) horizontalRotationPart = rotationScaler-horizontalRotationPart;
        var horizontalRotation = horizontalRotationPart;

        horizontalRotationPart = Mathf.Abs(rotationVector.z % rotationScaler);
        if (horizontalRotationPart > rotationScaler/2.0f) horizontalRotationPart = rotationScaler-horizontalRotationPart;
        horizontalRotation += horizontalRotationPart;

        horizontalRotation = Mathf.Max(horizontalRotation-graceRotation, 0.0f);


        float distanceScore = 0.0f;
        // Inside nearDistance the score falls linearly from 1 to nearDistanceScoreThreshold;
        // beyond that it eases down to 0 at farDistance.
        if (distanceMagnitude < nearDistance) {
            distanceScore = nearDistanceScoreThreshold + (1.0f - distanceMagnitude/nearDistance)*(1.0f-nearDistanceScoreThreshold);
        }
        else if (distanceMagnitude < farDistance) {
            distanceScore = Easing.Quadratic.Out(1.0f - (distanceMagnitude-nearDistance)/(farDistance-nearDistance))*nearDistanceScoreThreshold;
        }

        var verticalScore = 1.0f - Mathf.Min(eulerScaler/2, verticalRotationY)/(eulerScaler/2);
        var horizontalScore = 1.0f - Mathf.Min(rotationScaler/2, horizontalRotation)/(rotationScaler/2);
        var combinedRotationalValue = verticalHorizontalRotationSplit*horizontalScore + (1-verticalHorizontalRotationSplit)*verticalScore;
        
        float rotScore = 0.0f;
        
        if (distanceMagnitude < nearRotation) {
            rotScore = combinedRotationalValue;
        }
        else if (distanceMagnitude < farRotation) {
            rotScore = Easing.Quadratic.Out(1.0f - (distanceMagnitude-nearRotation)/(farRotation-nearRotation))*combinedRotationalValue;
        }
        
        Debug.LogWarning("Score compsoed by distanceMagnitude: " + distanceMagnitude + ", posScore: " + distanceScore + ", spinScore: " + verticalScore + ", tiltScore: " + horizontalScore + ", combinedRotationalValue: " + combinedRotationalValue + ", rotScore: " + rotScore);

        // Example with distanceRotationSplit 0.5, distanceScore 0.8 and rotScore 0.6: 40 plus 30
        // gives 70.
        var score = distanceRotationSplit*100.0f*distanceScore+(1-distanceRotationSplit)*100.0f*rotScore;
        return score;
    }
}
