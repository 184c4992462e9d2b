/*
 * Caps this Rigidbody's speed every physics step: with limitY set it scales the whole velocity
 * down to speedLimit, otherwise it scales only the x/z part and keeps the vertical velocity
 * unchanged.
 */
using UnityEngine;

public class RigidBodySpeedLimit : MonoBehaviour
{
	public float speedLimit = 100f;
	private Rigidbody myRigidBody;
	public bool limitY = false;

	void Awake() {
		myRigidBody = GetComponent<Rigidbody>();
	}

	void FixedUpdate()
	{
		if(limitY) {
			Vector3 v = myRigidBody.velocity;
			// Comparing squared lengths avoids a square root.
			if (v.sqrMagnitude > (speedLimit * speedLimit))
			{
				myRigidBody.velocity = speedLimit * myRigidBody.velocity.normalized;
			}
		} else {
			Vector3 v = myRigidBody.velocity;
			Vector3 horizontalVelocity = v;
			horizontalVelocity.y = 0;
			if (horizontalVelocity.sqrMagnitude > (speedLimit * speedLimit))
			{
				horizontalVelocity = speedLimit * (horizontalVelocity.normalized);
				horizontalVelocity.y = v.y;
				myRigidBody.velocity = horizontalVelocity;
			}
		}
	}
}
