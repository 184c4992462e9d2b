/*
 * An explosive crate. First contact with a "Pushed" or "Pusher" object starts a three-second
 * countdown with tick sounds and plank pulses. It then frees and blasts Terrain rigidbodies within
 * 3 units, throws its planks loose, plays a pooled effect and destroys itself. The exploding flag
 * keeps a second collision from starting another countdown.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class TNT : MonoBehaviour
{
    public List<Rigidbody> planks;
    public GameObject trashcan;
    public PSPool tntPool;
    bool exploding;
    
    public void OnCollisionEnter(Collision collision)
    {
        if (!exploding)
        {
            if (collision.gameObject.tag == "Pushed" || collision.gameObject.tag == "Pusher")
            {
                exploding = true;
                StartCoroutine(DoExplode());
            }
        }
    }

    IEnumerator DoExplode()
    {
        exploding = true;
        // The fuse loop follows the crate until it is stopped just before the crate is destroyed.
        AudioSource ass = AudioController.instance.PlayMovingPositioned(SoundEnum.Fuse, transform);
        ass.loop = true;

        Debug.Log("3");
        StartCoroutine(AnimatePlanks());
        
        AudioController.instance.PlayPositionedOneShot(SoundEnum.DoubleTick, this.transform.position);
        yield return new WaitForSeconds(1.0f);

        Debug.Log("2");
        StartCoroutine(AnimatePlanks());

        AudioController.instance.PlayPositionedOneShot(SoundEnum.DoubleTick, this.transform.position);
        yield return new WaitForSeconds(1.0f);

        Debug.Log("1");
        StartCoroutine(AnimatePlanks());

        AudioController.instance.PlayPositionedOneShot(SoundEnum.DoubleTick, this.transform.position);
        yield return new WaitForSeconds(1.0f);

        AudioController.instance.PlayPositionedOneShot(SoundEnum.FireExplosion6, this.transform.position);
        // Only colliders tagged Terrain that have a rigidbody are turned dynamic and pushed, using
        // force 1000, radius 6 and upward modifier 1.
        Collider[] scaffolds = Physics.OverlapSphere(this.transform.position, 3.0f);

        for(int i = 0; i < scaffolds.Length; i++)
        {
            if(scaffolds[i].gameObject.tag == "Terrain" && scaffolds[i].attachedRigidbody != null)
            {
                scaffolds[i].attachedRigidbody.isKinematic = false;
                scaffolds[i].attachedRigidbody.AddExplosionForce(1000, this.transform.position, 6f, 1f, ForceMode.Acceleration);
            }
        }

        // remove planks from tnt
        foreach (Rigidbody rb in planks)
        {
            // Moving each plank under trashcan keeps its world pose and separates it from this
            // object before Destroy below. Every plank must carry a BoxCollider and a
            // DestroyWhenCollideGameWorld, or GetComponent returns null and the next lines throw.
            rb.transform.SetParent(trashcan.transform, true);
            rb.gameObject.GetComponent<BoxCollider>().enabled = true;
            rb.gameObject.GetComponent<DestroyWhenCollideGameWorld>().enabled = true;
            rb.isKinematic = false;
            rb.useGravity = true;

            rb.AddExplosionForce(1000, this.transform.position, 6f, 1f, ForceMode.Acceleration);
        }
        ass.Stop();
        
        
        if(tntPool != null)
        {
            tntPool.PlayImpactPS(this.transform.position);

        }
        Destroy(gameObject);
    }

    IEnumerator AnimatePlanks()
    {

        for (int i = 0; i < planks.Count; i++)
        {

            // Each plank gets its own coroutine. The pulses are one second apart, longer than the
            // 0.25 s animation, so they never overlap.
            StartCoroutine(AnimatePlank(planks[i].gameObject, 0.25f));
        }
        yield return null;
    }

    /// <summary>
    /// The plank jumps to 112% of its scale, then lerps back: at half of 0.25 s it is at 106%. The
    /// final line sets the exact start scale, which the last lerp step may miss.
    /// </summary>
    IEnumerator AnimatePlank(GameObject plank, float time)
    {
        Vector3 startScale = plank.transform.localScale;
        Vector3 endScale = plank.transform.localScale * 1.12f;
        plank.transform.localScale = endScale;
        float timer = 0.0f;
        while (timer < time)
        {

            timer += Time.deltaTime;
            yield return null;
            plank.transform.localScale = Vector3.Lerp(endScale, startScale, timer / time);
        }
        plank.transform.localScale = startScale;
    }
}
