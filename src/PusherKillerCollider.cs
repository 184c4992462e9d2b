/*
 * Kills a colliding object that carries a Pusher component, passing this object and the configured
 * kill mode.
 */
using UnityEngine;

public class PusherKillerCollider : MonoBehaviour {
    public PusherKillMode killMode;

    private void OnCollisionEnter(Collision collision) {
        var pusher = collision.gameObject.GetComponent<Pusher>();
        if(pusher != null) {
            pusher.Kill(this.gameObject,killMode);
        }
    }
}
