/*
 * Drives a humanoid character on a Rigidbody from one side's stick of its input device, turning
 * the stick into a camera-relative horizontal move that either overwrites the body's velocity or
 * is applied as a force, and feeds the resulting speed and facing to the animation controller.
 * Terrain-tagged collisions keep a contact count that the sit-on-ground kill coroutine waits on,
 * while the floaty kill sinks and raises the body in a lerp and then disables the component.
 * LoadHumanoid replaces the visual model by instantiating a prefab and copying public fields and
 * extra components across, and the Swap methods change textures and the hat through Resources
 * lookups.
 */
using InControl;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HumanoidPusher : Pusher
{
    public float movementSpeed = 100f;
    public bool setVelocity = true;

    /// <summary>
    /// Used only when setVelocity is false: a moving character gets this value as the upward part
    /// of its applied force.
    /// </summary>
    public bool slopeHelper = true;
    public float slopeHelpFactor = 0.1f;

    public Rigidbody myRigidBody;

    public PusherCharacterAnimationControllerScript animator;

    /// <summary>
    /// When true, the force-mode facing points the animator opposite to the movement direction.
    /// </summary>
    public bool invertAnimator;

    public ForceMode forceMode = ForceMode.Impulse;
    public Humanoids myHumanoid;
    public SkinTone mySkinTone;
    public TeamColor myTeamColor = TeamColor.White;
    public HatID myHatID;

    public bool inputSetsAnimatorSpeed;
    /// <summary>
    /// Number of Terrain-tagged colliders currently in contact: raised on enter, lowered on exit.
    /// </summary>
    protected int highLevelTouchedTerrainCounts;

    protected bool internalTouchingTerrain()
    {
        return highLevelTouchedTerrainCounts > 0;
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(HeadAnimations());
    }

    protected virtual void FixedUpdate()
    {
        // A killed character takes no input; its kill coroutines move it instead.
        if (isKilled)
        {
            return;
        }
        if (playerCamera == null)
        {
            return;
        }

        // Movement Code

        var device = GetInput();
        // A keyboard device carries its own stick vectors, so the type check picks those fields;
        // other devices use InControl's sticks. Non-left players read the right stick, left
        // players the left.
        var move = (!isLeft) ? (GetInput().GetType() != typeof (KeyboardDeviceInput)) ? device.RightStick.Value : ((device as KeyboardDeviceInput)).rightStick : (GetInput().GetType() != typeof (KeyboardDeviceInput)) ? device.LeftStick.Value : ((device as KeyboardDeviceInput)).leftStick; 

        var camForward = playerCamera.transform.TransformDirection(Vector3.forward);
        camForward.y = 0;
        camForward = camForward.normalized;
        // Rotating the flattened forward by 90 degrees about the vertical gives the camera's
        // right, e.g. forward (0,0,1) gives right (1,0,0).
        Vector3 camRight = new Vector3(camForward.z, 0, -camForward.x);

        if (setVelocity)
        {
            // Normalizing makes any non-zero stick tilt give the full length, e.g. movementSpeed
            // 100 at a 0.02 fixed step gives 2; a zero stick stays zero.
            var targetMove = movementSpeed * Time.fixedDeltaTime * (move.x * camRight + move.y * camForward).normalized;
            var currentVel = myRigidBody.velocity;
            // Only the horizontal parts are replaced, so gravity and jumps keep the body's own
            // vertical velocity.
            currentVel.x = targetMove.x;
            currentVel.z = targetMove.z;
            myRigidBody.velocity = currentVel;
            currentVel.y = 0;
            float horVelSpeed = currentVel.magnitude;

            // Animation Code
            if (inputSetsAnimatorSpeed)
            {
                // Raw stick magnitude lets a partly tilted stick play a slower animation even
                // though the move itself has full length.
                animator.SetSpeed(move.magnitude);
            }
            else
            {
                animator.SetSpeed(horVelSpeed);
            }

            SetCharacterRotation(targetMove);
        }
        else
        {
            var targetMove = movementSpeed * Time.fixedDeltaTime * (move.x * camRight + move.y * camForward).normalized;
            // Lifts a moving character slightly so it can climb slopes; when standing still the
            // vertical part stays zero.
            if (slopeHelper && targetMove.sqrMagnitude > 0)
            {
                targetMove.y = slopeHelpFactor;
            }
            else if (!slopeHelper)
            {
                targetMove.y = 0;
            }
            myRigidBody.AddForce(targetMove, forceMode);

            // Vertical part is dropped so the slope lift does not count toward the animated speed
            // or the facing.
            targetMove.y = 0;
            float horMoveSpeed = targetMove.magnitude;

            // Animation Code
            if (inputSetsAnimatorSpeed)
            {
                animator.SetSpeed(move.magnitude);
            }
            else
            {
                animator.SetSpeed(horMoveSpeed);
            }
            SetCharacterRotation(targetMove);
        }
    }

    /// <summary>
    /// In velocity mode the whole object turns to face the move; in force mode only the animator's
    /// transform turns. A zero vector is skipped in both, leaving the last facing in place.
    /// </summary>
    protected virtual void SetCharacterRotation(Vector3 movementVector)
    {
        if (setVelocity)
        {
            if (movementVector.sqrMagnitude > 0)
            {
                transform.rotation = Quaternion.LookRotation(movementVector, Vector2.up);
            }
        }
        else
        {
            if (movementVector.sqrMagnitude > 0)
            {
                animator.transform.rotation = Quaternion.LookRotation((invertAnimator) ? -movementVector : movementVector, Vector2.up);
            }
        }
    }

    /// <summary>
    /// Two frames pass before the loop starts. Every 1 to 10 seconds the head tracks the pushed
    /// position with a one-in-two chance, or else, on a second independent roll, the target
    /// position, for another 1 to 10 seconds, then stops tracking.
    /// </summary>
    private IEnumerator HeadAnimations()
    {
        yield return null;
        yield return null;
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(1f, 10f));
            if (Random.value < 0.5f && pushedPosition != null)
            {
                animator.SetHeadTrackingTransform(pushedPosition);
                yield return new WaitForSeconds(Random.Range(1f, 10f));
                animator.SetHeadTrackingTransform(null);
            }
            else if (Random.value < 0.5f && targetPosition != null)
            {
                animator.SetHeadTrackingTransform(targetPosition);
                yield return new WaitForSeconds(Random.Range(1f, 10f));
                animator.SetHeadTrackingTransform(null);
            }
        }
    }

    public override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);

        // Compares the tag string, so only objects tagged exactly Terrain count as ground.
        if (collision.gameObject.tag == "Terrain")
        {
            highLevelTouchedTerrainCounts++;
        }

        // Every collision is also passed on to the animation controller, terrain or not.
        animator.OnCollisionEnter(collision);
    }

    public virtual void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.tag == "Terrain")
        {
            highLevelTouchedTerrainCounts--;
        }
        animator.OnCollisionExit(collision);
    }

    public override void Kill(GameObject requesting, PusherKillMode killMode = PusherKillMode.none)
    {
        // Already-killed characters return here, so a second kill starts no second coroutine.
        if (isKilled)
            return;
        base.Kill(requesting, killMode);
        animator.SetSpeed(0);
        if (killMode == PusherKillMode.sitOnGround)
        {
            StartCoroutine(FallAndSit());
        }
        else if (killMode == PusherKillMode.floaty)
        {
            StartCoroutine(EnterFloaty(requesting));
        }
    }

    /// <summary>
    /// Sinks the character one unit below the chosen surface point and raises it back, attaching a
    /// float ring at the chest, then disables this component so FixedUpdate stops.
    /// </summary>
    protected virtual IEnumerator EnterFloaty(GameObject requesting)
    {
        animator.SetToFalling();

        var swimPosition = this.transform.position;

        if (requesting != null)
        {
            var closestCollider = requesting.GetComponent<Collider>();
            if (closestCollider != null)
            {
                // Nearest point on the requesting collider's bounds becomes the float spot;
                // without a collider the current position is used.
                swimPosition = closestCollider.ClosestPointOnBounds(this.transform.position);
            }
        }

        // Kinematic so physics does not fight the per-frame position lerp.
        myRigidBody.isKinematic = true;
        swimPosition += 0.05f * Vector3.up;
        // Lerp down

        var start = transform.position;
        float time = 0.75f;
        {
            float timer = 0;
            while (timer < time)
            {
                // Quadratic ease-out over 0.75 seconds: the fall starts fast and slows near the
                // lowest point.
                transform.position = Vector3.Lerp(start, swimPosition + (1) * Vector3.down, Easing.Quadratic.Out(timer / time));
                timer += Time.deltaTime;
                yield return null;
            }
        }


        GameObject ringo = Instantiate(Resources.Load<GameObject>("Prefab/FloatRing"));
        ringo.transform.parent = this.transform;

        // Ring sits on the chest bone, else on the spine 0.3 below it; a rig with neither gets no
        // ring.
        if (animator.animator.GetBoneTransform(HumanBodyBones.Chest) != null)
        {
            ringo.transform.position = animator.animator.GetBoneTransform(HumanBodyBones.Chest).position;
        }
        else if (animator.animator.GetBoneTransform(HumanBodyBones.Spine) != null)
        {
            ringo.transform.position = animator.animator.GetBoneTransform(HumanBodyBones.Spine).position + 0.3f * Vector3.down;
        }
        else
        {
            Destroy(ringo);
        }

        // Lerp up
        {
            float timer = 0;
            while (timer < time)
            {
                // Ease-in rise: slow at the bottom, fastest on reaching the surface.
                transform.position = Vector3.Lerp(swimPosition + (1) * Vector3.down, swimPosition, Easing.Quadratic.In(timer / time));
                timer += Time.deltaTime;
                yield return null;
            }
        }
        // Loop stops before the timer reaches the full duration, so the final position is set
        // exactly here.
        transform.position = swimPosition;

        // stop animations
        this.enabled = false;
        yield break;
    }

    protected virtual IEnumerator FallAndSit()
    {
        animator.SetToFalling();
        // Keeps pushing down each frame until at least one terrain contact is counted, then sits
        // and disables the component.
        while (!internalTouchingTerrain())
        {
            myRigidBody.AddForce(100 * Time.deltaTime * Vector3.down);
            yield return null;
        }
        animator.SetToSittingOnGround();
        this.enabled = false;
        yield break;
    }

    public void LoadHumanoid(Humanoids humanoid)
    {
        // Prefab path is built from the enum name, e.g. BigMan gives "Humanoids/BigManPrefab".
        var prefabPath = "Humanoids/" + humanoid.ToString() + "Prefab";
        GameObject humanoidPrefab = Resources.Load(prefabPath) as GameObject;
        GameObject humanoidInstance = Instantiate(humanoidPrefab);
        PusherCharacterAnimationControllerScript humanoidAnim = humanoidInstance.GetComponent<PusherCharacterAnimationControllerScript>();
        // New model takes the old model's parent, local rotation and scale so it lines up in the
        // same place.
        humanoidInstance.transform.SetParent(this.animator.gameObject.transform.parent);
        humanoidInstance.transform.localRotation = this.animator.gameObject.transform.localRotation;
        humanoidInstance.transform.localScale = this.animator.gameObject.transform.localScale;

        if (humanoid == Humanoids.BigLady)
        {
            humanoidInstance.transform.localPosition = bigLadyOffset;
        }
        else if (humanoid == Humanoids.BigMan)
        {
            humanoidInstance.transform.localPosition = bigManOffset;
        }
        else if (humanoid == Humanoids.LittleLady)
        {
            humanoidInstance.transform.localPosition = littleLadyOffset;
        }
        else if (humanoid == Humanoids.LittleMan)
        {
            humanoidInstance.transform.localPosition = littleManOffset;
        }
        else
        {
            humanoidInstance.transform.localPosition = Vector3.zero;
        }

        // Assign Animation Controller
        humanoidAnim.animator.runtimeAnimatorController = this.animator.animator.runtimeAnimatorController;
        // Transfer custom.
        if (this.animator.GetType() != typeof(PusherCharacterAnimationControllerScript))
        {
            // A subclassed controller is recreated on the new model: its public fields come first
            // from the old controller, then the new model's base controller fields overwrite the
            // shared ones, so references to the new rig win.
            Component customAnimator = humanoidInstance.AddComponent(this.animator.GetType());
            var fields = this.animator.GetType().GetFields();
            foreach (var field in fields)
            {
                field.SetValue(customAnimator, field.GetValue(this.animator));
            }
            {
                var humanoidAnimFields = humanoidAnim.GetType().GetFields();
                foreach (var field in humanoidAnimFields)
                {
                    field.SetValue(customAnimator, field.GetValue(humanoidAnim));
                }
                // Base controller is removed so only the recreated subclass remains on the new
                // model.
                DestroyImmediate(humanoidAnim);
                humanoidAnim = customAnimator as PusherCharacterAnimationControllerScript;
            }

        }

        // Handle other scripts on the gameobject
        var oldHumanoidComponents = animator.gameObject.GetComponents<Component>();
        foreach (var oldComponent in oldHumanoidComponents)
        {
            // ignore transform
            if (oldComponent.GetType() == typeof(Transform))
            {
                continue;
            }
            // ignore animator
            if (oldComponent.GetType() == typeof(Animator))
            {
                continue;
            }
            // ignore pushercharanimationcontroller
            if (typeof(PusherCharacterAnimationControllerScript).IsAssignableFrom(oldComponent.GetType()))
            {
                continue;
            }
            var newcomponent = humanoidInstance.AddComponent(oldComponent.GetType());
            if (newcomponent == null)
            {
                // AddComponent can return null, in which case that component is skipped.
                continue;
            }
            var fields = oldComponent.GetType().GetFields();
            foreach (var field in fields)
            {
                field.SetValue(newcomponent, field.GetValue(oldComponent));
            }
        }

        // Old model is destroyed only after all copying from it is done.
        DestroyImmediate(this.animator.gameObject);
        this.animator = humanoidAnim;
        // The model's own hat is hidden.
        this.animator.hat.SetActive(false);
        this.collisionSounds = this.animator.characterSounds.ToArray();
        myHumanoid = humanoid;
    }
    public override void SwapSkin(SkinTone skinTone)
    {
        if (Application.isPlaying)
        {
            // In play mode the per-renderer material is changed; in the editor the shared material
            // asset is. Hair texture names end in the tone's integer padded to two digits, e.g.
            // tone value 3 gives "_hair03".
            animator.characterMesh.material.SetTexture("_MainTex", Resources.Load<Texture>("CharacterTexture/" + myHumanoid + "_" + skinTone));
            if (animator.hair != null)
            {
                animator.hair.GetComponent<SkinnedMeshRenderer>().material.SetTexture("_MainTex", Resources.Load<Texture>("CharacterTexture/" + myHumanoid + "_hair" + ((int)skinTone).ToString("00")));
            }
        }
        else
        {
            animator.characterMesh.sharedMaterial.SetTexture("_MainTex", Resources.Load<Texture>("CharacterTexture/" + myHumanoid + "_" + skinTone));
            if (animator.hair != null)
            {
                animator.hair.GetComponent<SkinnedMeshRenderer>().sharedMaterial.SetTexture("_MainTex", Resources.Load<Texture>("CharacterTexture/" + myHumanoid + "_hair" + ((int)skinTone).ToString("00")));
            }
        }
        this.mySkinTone = skinTone;
    }

    public override void SwapTeamColour(TeamColor teamColor)
    {
        if (Application.isPlaying)
        {
            // Team colour goes into the material's detail albedo slot, picked by the enum name.
            animator.characterMesh.material.SetTexture("_DetailAlbedoMap", Resources.Load<Texture>("CharacterClothesTexture/" + teamColor));
        }
        else
        {
            animator.characterMesh.sharedMaterial.SetTexture("_DetailAlbedoMap", Resources.Load<Texture>("CharacterClothesTexture/" + teamColor));
        }
        this.myTeamColor = teamColor;
    }

    public override void SwapHat(HatID hatID)
    {
        var prefix = string.Empty;
        // Each of the four known humanoids has its own hat asset prefix; any other gets an empty
        // one.
        if (this.myHumanoid == Humanoids.BigMan)
        {
            prefix = "MF_character_man01_prop_";
        }
        else if (this.myHumanoid == Humanoids.BigLady)
        {
            prefix = "MF_character_woman02_prop_";
        }
        else if (this.myHumanoid == Humanoids.LittleMan)
        {
            prefix = "MF_character_man02_prop_";
        }
        else if (this.myHumanoid == Humanoids.LittleLady)
        {
            prefix = "MF_character_woman01_prop_";
        }

        var blank = false;
        if (Application.isPlaying && !Singleton<MultiplayerController>.instance.isCooperativeMode && myRoundInstance != null)
        {
            // In non-cooperative play the left player is hatless on even rounds and the right
            // player on odd ones, e.g. round 2 with isLeft true blanks the hat.
            blank = isLeft == (myRoundInstance.roundNumber % 2 == 0);
        }

        if (blank)
        {
            hatID = HatID.NullHat;
        }

        var newHat = Instantiate(Resources.Load("Hat/" + prefix + hatID)) as GameObject;
        var newHatInst = newHat.GetComponent<Hat>();
        newHat.transform.parent = animator.hat.transform.parent;
        newHat.transform.parent = animator.hat.transform.parent;
        // The Hat component stores the local position, scale and Euler rotation for this hat.
        newHat.transform.localPosition = newHatInst.localPosition;
        newHat.transform.localScale = newHatInst.localScale;
        newHat.transform.localRotation = Quaternion.Euler(newHatInst.localRotation);
        if (animator.hair != null)
        {
            // Some hats hide the hair.
            animator.hair.SetActive(newHatInst.enableHair);
        }
        if (newHatInst.hasCustomSkinTone)
        {
            newHatInst.LoadCustomTextureSkinTone(prefix, hatID, this.mySkinTone);
        }
        DestroyImmediate(animator.hat);
        this.animator.hat = newHat;
        this.myHatID = hatID;
    }

    /// <summary>
    /// Local offsets of each model under its parent; only LittleLady is lowered, by 0.05.
    /// </summary>
    public static readonly Vector3 bigManOffset = new Vector3(0, 0, 0);
    public static readonly Vector3 littleManOffset = new Vector3(0, 0, 0);
    public static readonly Vector3 bigLadyOffset = new Vector3(0, 0, 0);
    public static readonly Vector3 littleLadyOffset = new Vector3(0, -0.05f, 0);
}
