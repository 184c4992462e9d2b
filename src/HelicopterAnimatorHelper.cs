/*
 * Reparents the backpack and blades to the animated chest bone, keeping their world pose, so they
 * follow the animation.
 */
using UnityEngine;
public class HelicopterAnimatorHelper : MonoBehaviour {
    public GameObject backPack;

    public GameObject blades;

    public Animator animator;

    private void Awake() {
        if (animator == null) {
            animator = GetComponent<Animator>();
        }
        Transform myChest = animator.GetBoneTransform(HumanBodyBones.Chest);
        backPack.transform.SetParent(myChest, true);
        blades.transform.SetParent(myChest, true);

    }
}
