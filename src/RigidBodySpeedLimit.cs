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
			if (v.sqrMagnitude > (speedLimit * speedLimit))
			{
				myRigidBody.velocity = speedLimit * myRigidBody.velocity.normalized;
			}
		} else {
			Vector3 v = myRigidBody.velocity;
			Vector3 v2 = v;
			v2.y = 0;
			if (v2.sqrMagnitude > (speedLimit * speedLimit))
			{
				v2 = speedLimit * (v2.normalized);
				v2.y = v.y;
				myRigidBody.velocity = v2;
			}
		}
	}
}
