/*
 * A HumanoidPusher that parents two boot objects to their attach points and turns a hoverboard
 * toward the movement direction. It also keeps a looping positioned wind sound, destroyed on
 * disable, whose volume rises while moving and falls back when still.
 */
using UnityEngine;
using InControl;

public class JetBootsPusher : HumanoidPusher
{
    public GameObject hoverboard;
    public GameObject leftBoot;
    public GameObject rightBoot;

    public Transform leftBootAttach;
    public Transform rightBootAttach;

    private AudioSource jetSound;

    private void OnDisable()
    {
        if (jetSound != null)
        {
            Destroy(jetSound.gameObject);
        }
    }

    private void Awake()
    {
        // Parenting happens in Awake, before Start, so the boots follow the attach points from the
        // first frame.
        leftBoot.transform.SetParent(leftBootAttach);
        rightBoot.transform.SetParent(rightBootAttach);
    }

    protected override void Start()
    {
        base.Start();
        jetSound = AudioController.instance.PlayMovingPositioned(SoundEnum.WindLoop, transform);
        jetSound.loop = true;
        jetSound.volume = .05f;
        jetSound.pitch = 0.25f;
    }

    protected override void SetCharacterRotation(Vector3 movementVector)
    {
        base.SetCharacterRotation(movementVector);

        if (movementVector.sqrMagnitude > 0)
        {
            // The direction is flipped when invertAnimator is set; the zero-length check above
            // keeps LookRotation from receiving a zero vector.
            hoverboard.transform.rotation = Quaternion.LookRotation((invertAnimator) ? -movementVector : movementVector, Vector2.up);
            if (jetSound != null)
            {
                jetSound.volume = 0.15f;
            }
           
        }else if (jetSound != null)
        {
            jetSound.volume = 0.05f;
        }
    }

}
