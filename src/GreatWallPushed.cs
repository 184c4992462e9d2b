/*
 * A Pushed piece that also carries a comparer transform.
 */
using UnityEngine;

public class GreatWallPushed : Pushed
{
    public Transform pushedTargetComparer;
}
