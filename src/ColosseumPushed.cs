/*
 * Extends Pushed with one public Transform field and no behavior of its own.
 */
using UnityEngine;

public class ColosseumPushed : Pushed
{
    public Transform pushedTargetComparer;
}
