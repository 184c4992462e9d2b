/*
 * Caches one T per type; while the cache is null, destroyed or not a UnityEngine.Object, the
 * getter refetches it through InstanceController, if one exists.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : class
{
    private static T sharedInstance;

    public static T instance
    {
        get
        {
            if (sharedInstance as Object == null && FindObjectOfType<InstanceController>() != null)
            {
                sharedInstance = InstanceController.GetInstance(typeof(T)) as T;
            }

            return sharedInstance;
        }
    }
}
