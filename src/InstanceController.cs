/*
 * Caches one component per runtime type so that other code can fetch scene singletons without
 * searching the scene each time. On first access the getter finds the scene's InstanceController
 * and registers every MonoBehaviour under it by type. GetInstance serves from that cache and falls
 * back to a scene search, and RegisterInstance adds or replaces entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class InstanceController : MonoBehaviour
{
    private static bool applicationIsQuitting = false;

    private static InstanceController instance
    {
        get
        {
            if (sharedInstance == null && !applicationIsQuitting)
            {
                sharedInstance = FindObjectOfType<InstanceController>();
                // Later components of the same type overwrite earlier ones, so one is kept per
                // type.
                var instances = sharedInstance.GetComponentsInChildren(typeof(MonoBehaviour));
                foreach (var inst in instances)
                {
                    sharedInstance.allInstances[inst.GetType()] = inst;
                }
            }

            return sharedInstance;
        }
    }

    private static InstanceController sharedInstance;

    private Dictionary<Type, object> allInstances = new Dictionary<Type, object>();

    public static object GetInstance(Type instanceType)
    {
        object retInstance = null;

        if (instance.allInstances.ContainsKey(instanceType))
        {
            retInstance = instance.allInstances[instanceType];
        }

        // Unity's overloaded equality treats destroyed objects as null, so a destroyed cached
        // component is replaced by a new search, and the result is cached even if it is null.
        if (retInstance as UnityEngine.Object == null)
        {
            retInstance = FindObjectOfType(instanceType);
            instance.allInstances[instanceType] = retInstance;
        }

        return retInstance;
    }

    public static void RegisterInstance(object instance)
    {
        InstanceController.instance.allInstances[instance.GetType()] = instance;
    }

	void Awake()
	{
		applicationIsQuitting = false;
	}

    void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }

    void OnDestroy()
    {
        applicationIsQuitting = true;
    }
}
