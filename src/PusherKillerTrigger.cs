/*
 * Kills an entering object that carries a Pusher component, passing this object and the configured
 * kill mode.
 */
using UnityEngine;

public class PusherKillerTrigger : MonoBehaviour {
    public PusherKillMode killMode;

    private void OnTriggerEnter(Collider collider) {
        var pusher = collider.gameObject.GetComponent<Pusher>();
        if(pusher != null) {
            pusher.Kill(this.gameObject,killMode);
        }
    }
}
