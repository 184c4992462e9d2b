/*
 * Runs one round of this level. StartRound shows the level's objects and hands off to the start
 * coroutine, and ActivateRound unfreezes the pushed piece and the others. ScoreRound grades where
 * the pushed piece came to rest against the target. It combines a distance part and an orientation
 * part, each from 0 to 1, into a value from 0 to 100 weighted by distanceRotationSplit.
 */
using UnityEngine;
using InControl;

public class RoundInstanceStonehenge : RoundInstance {

	/// <summary>
	/// Reference to the posts so they can be toggled when neccessary
	/// </summary>
	public PostScript leftPost;
	public PostScript rightPost;

	public override void StartRound(GameCamera gameCamera) {
		ToggleMonumentObjects(true);
		ToggleRoundObjects(true);
		ToggleTargetGraphicObject(true);
		TogglePushedObject(true);
		TogglePusherObjects(true);
		StartCoroutine(StartRoundHelper(gameCamera));
	}

	public override void ActivateRound() {
		base.ActivateRound();
		activePushedObject.FreezeLentil(false);
		FreezeTheOthers(false);
	}


    public override float ScoreRound() {
        float circleDegrees = 180;
        float midDegreesVertical = 180;


        Pushed pushedLentil = activePushedObject;
        Vector3 positionA = pushedLentil.transform.position;
        Vector3 rotationA = pushedLentil.transform.rotation.eulerAngles;

        Vector3 positionT = targetPosition.transform.position;
        Vector3 rotationT = targetPosition.transform.rotation.eulerAngles;


        Vector3 deltaPosition = positionA - positionT;
        Vector3 deltaRotation = rotationA - rotationT;



        float distMagnitude = deltaPosition.magnitude;
        // Distances within graceDistance count as zero error.
        distMagnitude = Mathf.Max(0, -graceDistance + distMagnitude);

        //Y is horizontal spin, and needs to have 180 degrees added / subtracted from it if above / below 0
        //You can rotate it around indefinitely, giving yourself a legitimate shot.




        float yValue = deltaRotation.y;

        // Lifts a negative yaw difference into the positive range; for example, -200 becomes 160,
        // which the fold below turns into 20 degrees.
        while (yValue < 0) {
            yValue += 360;
        }
        // Yaw is treated as repeating every 180 degrees and is folded to 0..90, so 90 is the
        // largest possible spin error.
        float hor = Mathf.Abs(yValue % circleDegrees);
        if (hor > circleDegrees / 2.0f) {
            hor = circleDegrees - hor;
        }
        hor = Mathf.Max(hor - graceRotation, 0);

        //X and Z degrees denote tilt. We want to take the closest one.


        float xValue = Mathf.Abs(deltaRotation.x % midDegreesVertical);
        if (xValue > midDegreesVertical / 2.0f) {
            xValue = midDegreesVertical - xValue;
        }

        float tiltDelta = xValue;

        float zValue = Mathf.Abs(deltaRotation.z % midDegreesVertical);
        if (zValue > midDegreesVertical / 2.0f) {
            zValue = midDegreesVertical - zValue;
        }

        // The tilt error is the sum of both folded axes, up to 180, though the score below caps it
        // at 90.
        tiltDelta += zValue;

        tiltDelta = Mathf.Max(tiltDelta - graceRotation, 0);

        float finalScore = 0;

        ///Calculate the scores for each and adjust based on easing
        float distanceScore = 0;
        if (distMagnitude < nearDistance) {
            // Inside nearDistance the score runs linearly from 1 at the target down to
            // nearDistanceScoreThreshold. Between near and far it eases from that threshold down
            // to 0, and beyond farDistance it stays 0.
            distanceScore = nearDistanceScoreThreshold + (1 - (distMagnitude / nearDistance)) * (1 - nearDistanceScoreThreshold);
        } else if (distMagnitude < farDistance) {
            distanceScore = Easing.Quadratic.Out(1 - (distMagnitude - nearDistance) / (farDistance - nearDistance)) * nearDistanceScoreThreshold;
        }

        float horizontalRotationScore = 1 - Mathf.Min(circleDegrees / 2.0f, hor) / (circleDegrees / 2.0f);
        float verticalRotationScore = 1 - Mathf.Min(midDegreesVertical / 2.0f, tiltDelta) / (midDegreesVertical / 2.0f);

        float combinedRotationalValue = verticalHorizontalRotationSplit * verticalRotationScore + (1 - verticalHorizontalRotationSplit) * horizontalRotationScore;

        float rotationalScore = 0;
        // Orientation counts fully inside nearRotation and fades to 0 at farRotation, so a far-off
        // piece earns nothing for its angle.
        if (distMagnitude < nearRotation) {
            rotationalScore = combinedRotationalValue;
        } else if (distMagnitude < farRotation) {
            rotationalScore = Easing.Quadratic.Out(1 - (distMagnitude - nearRotation) / (farRotation - nearRotation)) * combinedRotationalValue;
        }

        Debug.LogWarning("Score compsoed by distanceMagnitude: " + distMagnitude + ", posScore: " + distanceScore + ", spinScore: " + horizontalRotationScore + ", tiltScore: " + verticalRotationScore + ", combinedRotationalValue: " + combinedRotationalValue + ", rotScore: " + rotationalScore);

        // For example, a split of 0.5, a distance score of 0.8 and a rotational score of 0.6 give
        // 40 + 30 = 70.
        finalScore = distanceRotationSplit * 100.0f * distanceScore + (1 - distanceRotationSplit) * 100.0f * rotationalScore;

        return finalScore;
    }
}
