/*
 * When this object hits something tagged Pusher or Pushed, it plays an impact particle effect and
 * the collision sound at the first contact point, at most once per half second.
 */
using UnityEngine;

public class SwingAxeScript : MonoBehaviour {

    public SoundEnum[] collisionSound;

    private float coolDown = 0f;
    public PSPool psPool;

    private void Update()
    {
        // The cooldown keeps falling below zero; any value at or under zero allows the next hit.
        coolDown -= Time.deltaTime;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (coolDown <= 0)
        {
            if (collision.gameObject.tag == "Pusher" || collision.gameObject.tag == "Pushed")
            {
                if (psPool != null)
                {
                    psPool.PlayImpactPS(collision.contacts[0].point);
                }
                AudioController.instance.PlayPositionedOneShot(collisionSound, collision.contacts[0].point);
                coolDown = 0.5f;
            }
        }
    }

}
