/*
 * Breaks the boulder on contact with a non-kinematic body tagged "Pushed" or "Pusher". It plays
 * crumble sounds and optional impact particles, then destroys itself.
 */
using UnityEngine;

public class BoulderScript : MonoBehaviour  {
    public PSPool psPool;

    private void OnCollisionEnter(Collision collision) {
        // Static and kinematic colliders never break the boulder.
        if (collision.rigidbody == null || collision.rigidbody.isKinematic) {
            return;
        }
        if (collision.gameObject.tag == "Pushed" || collision.gameObject.tag == "Pusher") {
            AudioController.instance.PlayPositionedOneShot(new SoundEnum[] { SoundEnum.ShortCrumble1, SoundEnum.ShortCrumble2, SoundEnum.ShortCrumble3 }, transform.position, null);
            if (psPool != null) {
                psPool.PlayImpactPS(transform.position);
            }
            Destroy(gameObject);
        }
    }
}
