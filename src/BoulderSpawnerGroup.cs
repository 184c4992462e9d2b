/*
 * Holds a pivot and spawn start and end points; it has no behaviour.
 */
using UnityEngine;

public class BoulderSpawnerGroup : MonoBehaviour {
    public Transform pivot;
    public Transform spwanStart;
    public Transform spawnEnd;
}
