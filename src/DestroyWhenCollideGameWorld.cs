using UnityEngine;

// Once enabled (a TNT plank thrown off), destroys its object when it hits the world (the terrain).
public class DestroyWhenCollideGameWorld : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision)
    {
        if (enabled && collision.gameObject != null && collision.gameObject.tag == "Terrain")
        {
            Destroy(gameObject);
        }
    }
}
