/*
 * A Pushed piece that also carries a comparer transform.
 */
using UnityEngine;

public class BayonPushed : Pushed
{
    public Transform pushedTargetComparer;
}
