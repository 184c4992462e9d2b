/*
 * Detaches the pushed object's push and lock tutorial markers from its hierarchy. Each frame it
 * moves them to tutorialSpawnPosition from the object, so they follow its position but not its
 * rotation or scale.
 */
using UnityEngine;
using InControl;

public class LentilScript : Pushed {

    public Transform bottomLeftTarget;
    public Transform bottomRightTarget;
    public Transform topLeftTarget;
    public Transform topRightTarget;


    public override void CreateLockTutorial() {
        base.CreateLockTutorial();
        // The base call may leave no tutorial, so the marker is unparented only if one exists.
        if (pushedLockTutorial != null) {
            pushedLockTutorial.transform.parent = null;
        }
    }

    public override void CreatePushTutorial() {
        base.CreatePushTutorial();
        if (pushedPushTutorial != null) {
            pushedPushTutorial.transform.parent = null;
        }
    }

    protected override void Update() {
		base.Update();

		if (pushedPushTutorial != null) {
			pushedPushTutorial.transform.position = transform.position + tutorialSpawnPosition;
		}

		if (pushedLockTutorial != null) {
			pushedLockTutorial.transform.position = transform.position + tutorialSpawnPosition;
		}
    }


}
