/*
 * After duplication, this HumanoidPusher moves to goToPosition and adds its backup water gun to
 * the owning round's object list.
 */
using UnityEngine;

public class WaterGunPushMan : HumanoidPusher {

    public GameObject waterGunBackup;
    public Transform goToPosition;
    public RoundInstance myOwner;

    public override void FixAfterDuplicate(GameObject original)
    {
        base.FixAfterDuplicate(original);
        transform.position = goToPosition.position;
        myOwner.roundObjects.Add(waterGunBackup);
    }
}
