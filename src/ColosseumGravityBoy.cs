/*
 * While this object sits above its paired object, each physics step pushes the rigidbody along
 * this object's negative up axis, at this object's position.
 */
using UnityEngine;

public class ColosseumGravityBoy : MonoBehaviour {

    public Rigidbody affectedrigidBody;
    public ColosseumGravityBoy bestFriend;

    public float force = 40f;

    private void FixedUpdate()
    {
        Vector3 pos = transform.position;
        if (pos.y > bestFriend.transform.position.y)
        {
            affectedrigidBody.AddForceAtPosition(Time.fixedDeltaTime * force * -transform.up, transform.position, ForceMode.Force);
        }
    }
}
