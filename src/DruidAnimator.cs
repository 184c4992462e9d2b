/*
 * Turns a druid model to face its horizontal movement. The lean variant also tilts it forward by
 * up to 45 degrees. The tilt builds up over one second of movement and fades over one second of
 * standing still.
 */
using UnityEngine;

public class DruidAnimator : MonoBehaviour {

	public GameObject regularHead;
	public GameObject leaderHead;

	public GameObject foldedArms;
	public GameObject pushingArms;

	public GameObject neckJoint;
	public GameObject armJoint;

	public void UpdateFacingVector(Vector3 movement) {
		movement.y = 0;
		transform.rotation = Quaternion.LookRotation(movement, Vector2.up);
	}


	private float leanAmount = 0;
	public void LeanIntoFacingVector(Vector3 movement) {
		if (movement.sqrMagnitude > 0) {
			leanAmount += Time.deltaTime;
		} else {
			leanAmount -= Time.deltaTime;
		}
		// A leanAmount of 0.5 gives a 22.5 degree tilt about the local right axis. The tilt is
		// applied after the facing rotation.
		leanAmount = Mathf.Max(0, Mathf.Min(leanAmount, 1));

		movement.y = 0;
		if (movement.sqrMagnitude > 0) {
			transform.rotation = Quaternion.LookRotation(movement, Vector3.up);
		} else {
			Vector3 flattened = new Vector3(transform.forward.x, 0, transform.forward.z);
			transform.rotation = Quaternion.LookRotation(flattened, Vector3.up);
		}
   		
		transform.rotation = transform.rotation * Quaternion.AngleAxis(leanAmount * 45f, Vector3.right);
	}

}
