/*
 * Plays the first round of Stonehenge with hand-built characters and props and checks how they
 * behave. Each round test boots the game and enters the level, then adds its objects through
 * PlayFirstRound's dress callback while the round is awake but not yet set up, so the round's own
 * setup takes them in with the scene's own objects. It then readies up, drives the round with
 * input and with collision or trigger messages sent directly, and moves game time through the
 * host. The asserts read physics, animator state, debug log lines and the camera's state machine.
 * The last test runs a Great Wall rotation matcher with no level loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Characters, props and the camera in a level's first round, on the objects the level scene holds.
public class CharacterTests
{
    static GameController Game { get { return Singleton<GameController>.instance; } }

    // Enters Stonehenge as level detail's start does; once its content scene is loaded (its rounds awake, not yet set up), the test
    // puts its own objects in the first round as the scene would hold them; then readies up and runs until that round is played.
    static RoundInstance PlayFirstRound(Action<RoundInstance> dress = null)
    {
        Boot.Start();
        Game.EnterLevel(LevelNames.Stonehenge);
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<LevelDefinition>() != null));
        RoundInstance round = Object.FindObjectOfType<LevelDefinition>().roundInstances[0];
        // The dress callback runs after the content scene is loaded but before readying up; the
        // tests later assert that objects it added switched off are active or enabled.
        dress?.Invoke(round);
        Assert.True(Host.RunUntil(() => Singleton<MenuSystem>.instance.GetInGameUIBase() != null
            && Singleton<MenuSystem>.instance.GetInGameUIBase().activeReadyMenus.Count > 0));
        // Half a second lets the ready menu take input before Space is pressed.
        Host.Run(0.5f);
        Boot.Press(KeyCode.Space);
        // The round counts as played only when the game is InRound, the controller's current round
        // is this one and its starting phase is over.
        Assert.True(Host.RunUntil(() => Game.GetPresentState() == GameState.InRound && round.ownerRoundController.currentRound == round && !round.startingRound));
        return round;
    }

    // An object that the round's Awake has already switched off, as it does its pushers, pieces and round objects.
    static GameObject Inactive(string name, RoundInstance round, Vector3 offset, string tag = "Untagged")
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.SetActive(false);
        // It is parented first and then placed in world space, so the offset is measured from the
        // round's target and not from the round's origin.
        go.transform.SetParent(round.transform, false);
        go.transform.position = round.targetPosition.position + offset;
        return go;
    }

    static void Collide(GameObject target, GameObject other)
    {
        // OnCollisionEnter is called directly by SendMessage rather than through simulated
        // physics. The other object gets a BoxCollider if it has none, so the Collision always
        // carries a collider.
        target.SendMessage("OnCollisionEnter", new Collision { collider = other.GetComponent<Collider>() ?? other.AddComponent<BoxCollider>() });
    }

    static T AddPusher<T>(RoundInstance round, GameObject go) where T : Pusher
    {
        // This collider is the one the kill-trigger test later hands to OnTriggerEnter.
        go.AddComponent<BoxCollider>();
        T pusher = go.AddComponent<T>();
        pusher.myRoundInstance = round;
        pusher.collisionSounds = new SoundEnum[0];
        // It is registered in the round's three lists by hand, as a scene pusher would be, so
        // round input, the active pushers and tracking all include it.
        round.inputComponents.Add(pusher);
        round.activePusherObjects.Add(pusher);
        round.otherTrackedObjects.Add(go.transform);
        return pusher;
    }

    static HumanoidPusher AddHumanoid(RoundInstance round)
    {
        GameObject go = Inactive("Humanoid", round, new Vector3(2f, 0f, 3f), "Pusher");
        HumanoidPusher pusher = AddPusher<HumanoidPusher>(round, go);
        pusher.isLeft = true;
        pusher.myRigidBody = go.AddComponent<Rigidbody>();
        GameObject body = new GameObject("Body");
        body.transform.SetParent(go.transform, false);
        // The animator script sits on a Body child beside the Animator, the mesh and a Hat child.
        // The shoulder and hand transforms are new objects at the origin, left unparented.
        pusher.animator = body.AddComponent<PusherCharacterAnimationControllerScript>();
        pusher.animator.animator = body.AddComponent<Animator>();
        pusher.animator.characterMesh = body.AddComponent<SkinnedMeshRenderer>();
        pusher.animator.hat = new GameObject("Hat");
        pusher.animator.hat.transform.SetParent(body.transform, false);
        pusher.animator.characterSounds = new List<SoundEnum>();
        pusher.animator.leftShoulder = new GameObject("Left Shoulder").transform;
        pusher.animator.rightShoulder = new GameObject("Right Shoulder").transform;
        pusher.animator.leftHandTouchPosition = new GameObject("Left Hand").transform;
        pusher.animator.rightHandTouchPosition = new GameObject("Right Hand").transform;
        return pusher;
    }

    [Fact]
    public void APushersInputMovesItAndAKillTriggerSitsItDown()
    {
        HumanoidPusher pusher = null;
        RoundInstance round = PlayFirstRound(r => pusher = AddHumanoid(r));
        Assert.NotNull(pusher.animator.hat.GetComponent<Hat>());
        CharacterMovementTutorial tutorial = pusher.GetComponentInChildren<CharacterMovementTutorial>();
        // The movement tutorial starts with its keyboard group shown; keyboardCotnrolGroup is the
        // game's own field name.
        Assert.True(tutorial.keyboardCotnrolGroup.activeSelf);

        Input.Hold(KeyCode.W);
        Host.Run(0.3f);
        // Forward is the camera's forward flattened onto the ground. Holding W should move the
        // pusher along it at speed 2.
        Vector3 forward = round.playerCamera.transform.forward;
        forward.y = 0f;
        Assert.Equal(2f, pusher.myRigidBody.velocity.magnitude, 3);
        Assert.True(Vector3.Dot(pusher.myRigidBody.velocity.normalized, forward.normalized) > 0.999f);
        Assert.True(pusher.animator.animator.GetFloat("WalkSpeed") > 0f);
        Host.Run(1.2f);
        // After 1.5 s of walking the tutorial is destroyed. A destroyed Unity object compares
        // equal to null, so == is used here instead of Assert.Null.
        Assert.True(tutorial == null);
        Input.Release(KeyCode.W);

        // Touching the piece, its hands reach for it (the animator's IK pass).
        Collide(pusher.gameObject, round.activePushedObject.gameObject);
        Host.Run(0.6f);
        // A weight of 1, to one decimal, means the right hand's IK has reached full weight within
        // 0.6 s.
        Assert.Equal(1f, pusher.animator.animator.GetIKPositionWeight(AvatarIKGoal.RightHand), 1);
        Vector3 hand = pusher.animator.animator.GetIKPosition(AvatarIKGoal.LeftHand);
        Assert.True((hand - round.activePushedObject.transform.position).magnitude < 0.87f);

        GameObject pit = Inactive("Pit", round, Vector3.zero);
        pit.AddComponent<PusherKillerTrigger>().killMode = PusherKillMode.sitOnGround;
        pit.SetActive(true);
        pit.SendMessage("OnTriggerEnter", pusher.GetComponent<Collider>());
        Host.Run(0.2f);
        // Entering the sit-on-ground trigger first makes the pusher fall: Fall state, walk speed
        // zero and downward velocity.
        Assert.Equal("Fall", pusher.animator.animator.currentState);
        Assert.Equal(0f, pusher.animator.animator.GetFloat("WalkSpeed"));
        Assert.True(pusher.myRigidBody.velocity.y < 0f);
        GameObject ground = Inactive("Ground", round, Vector3.down, "Terrain");
        ground.SetActive(true);
        Collide(pusher.gameObject, ground);
        Host.Run(0.1f);
        // Touching a Terrain-tagged object ends the fall in SitOnGround and disables the pusher.
        Assert.Equal("SitOnGround", pusher.animator.animator.currentState);
        Assert.False(pusher.enabled);
    }

    [Fact]
    public void TntTouchedByAPusherCountsDownThenBlowsItsPlanksAndScaffoldsAway()
    {
        TNT tnt = null;
        GameObject scaffold = null, trashcan = null;
        RoundInstance round = PlayFirstRound(r =>
        {
            GameObject box = Inactive("TNT", r, new Vector3(5f, 0f, 0f));
            r.roundObjects.Add(box);
            tnt = box.AddComponent<TNT>();
            // The two planks are built kinematic, without gravity and with their collider and
            // destroy script off. After the blast each should be dynamic again, with both turned
            // on, and moved under the trashcan.
            tnt.planks = new List<Rigidbody>();
            for (int i = 0; i < 2; i++)
            {
                GameObject plank = new GameObject("Plank " + i);
                plank.transform.SetParent(box.transform, false);
                plank.AddComponent<BoxCollider>().enabled = false;
                plank.AddComponent<DestroyWhenCollideGameWorld>().enabled = false;
                Rigidbody body = plank.AddComponent<Rigidbody>();
                body.isKinematic = true;
                body.useGravity = false;
                tnt.planks.Add(body);
            }
            trashcan = new GameObject("Trashcan");
            tnt.trashcan = trashcan;
            tnt.tntPool = new GameObject("TNT Pool").AddComponent<PSPool>();
            tnt.tntPool.psPrefab = new GameObject("Explosion", typeof(ParticleSystem));
            tnt.tntPool.psPrefab.SetActive(false);
            // The scaffold is kinematic, sits two units above the box and has no parent; the blast
            // should make it dynamic and throw it upward.
            scaffold = new GameObject("Scaffold") { tag = "Terrain" };
            scaffold.transform.position = box.transform.position + new Vector3(0f, 2f, 0f);
            scaffold.AddComponent<BoxCollider>();
            scaffold.AddComponent<Rigidbody>().isKinematic = true;
        });
        Assert.True(tnt.gameObject.activeInHierarchy);
        // The log is cleared so the countdown is the only one-character lines the next assert
        // finds.
        Debug.lines.Clear();
        GameObject pusher = round.activePusherObjects[0].gameObject;
        pusher.tag = "Pusher";
        Collide(tnt.gameObject, pusher);
        // A second touch still gives a single countdown: "3", "2", "1" appear once.
        Collide(tnt.gameObject, pusher);
        Host.Run(2.5f);
        Assert.Equal(new[] { "3", "2", "1" }, Debug.lines.FindAll(l => l.Length == 1));
        // After 2.5 s the countdown has finished but the TNT is still there; one more second
        // destroys it, which the == null check sees.
        Assert.True(tnt != null);

        Host.Run(1f);
        Assert.True(tnt == null);
        Rigidbody scaffoldBody = scaffold.GetComponent<Rigidbody>();
        Assert.False(scaffoldBody.isKinematic);
        Assert.True(scaffoldBody.velocity.y > 0f);
        Assert.Equal(2, trashcan.transform.childCount);
        foreach (Transform plank in trashcan.transform)
        {
            Assert.False(plank.GetComponent<Rigidbody>().isKinematic);
            Assert.True(plank.GetComponent<BoxCollider>().enabled && plank.GetComponent<DestroyWhenCollideGameWorld>().enabled);
        }
        // The pool made exactly one explosion under itself, and it is playing. The prefab is not
        // under the pool, so it is not counted.
        Assert.True(Assert.Single(Object.FindObjectOfType<PSPool>().GetComponentsInChildren<ParticleSystem>(true)).isPlaying);
    }

    [Fact]
    public void TheFallingLintelLetsGoOfItsDruidsAndEndsItsRound()
    {
        FallingLintel lintel = null;
        RoundInstance round = PlayFirstRound(r =>
        {
            GameObject piece = Inactive("Lintel", r, new Vector3(0f, 4f, 6f), "Pushed");
            lintel = piece.AddComponent<FallingLintel>();
            lintel.myRigidBody = piece.AddComponent<Rigidbody>();
            lintel.collisionSounds = new SoundEnum[0];
            // The lintel starts frozen by FreezeLentil(true) and becomes the round's pushed piece,
            // so its hitting a post can end this round.
            lintel.FreezeLentil(true);
            r.activePushedObject = lintel;
            lintel.druid1 = AddDruid(r, lintel, -2f);
            lintel.druid2 = AddDruid(r, lintel, 2f);
        });
        Assert.True(lintel.druid1.enabled && lintel.gameObject.activeInHierarchy);

        GameObject post = Inactive("Post", round, Vector3.zero, "Post");
        post.SetActive(true);
        Collide(lintel.gameObject, post);
        // Two frames are enough for both druids to be let go and for the round to be forced to its
        // end.
        Host.Frames(2);
        foreach (Pusher druid in new[] { lintel.druid1, lintel.druid2 })
        {
            Assert.False(druid.enabled);
            Assert.Null(druid.GetComponent<SpringJoint>());
            Assert.False(druid.GetComponent<LineRenderer>().enabled);
            Assert.Equal(RigidbodyConstraints.None, druid.GetComponent<Rigidbody>().constraints);
        }
        Assert.Equal(RoundState.EndRound, round.ownerRoundController.GetCurrentRoundState());
        // The log names the round number and the piece's object name, "Lintel".
        Assert.Contains("End round 1 forced from Lintel", Debug.lines);
        Assert.True(Host.RunUntil(() => Singleton<MenuSystem>.instance.ScoreboardActive()));
    }

    static Pusher AddDruid(RoundInstance round, FallingLintel lintel, float side)
    {
        GameObject go = Inactive("Druid", round, new Vector3(side, 0f, 10f), "Pusher");
        PusherDruid druid = AddPusher<PusherDruid>(round, go);
        druid.myRigidBody = go.AddComponent<Rigidbody>();
        // Each druid has its rotation frozen and a spring joint tying it to the lintel; letting go
        // should clear the constraints, remove the joint and disable the line.
        druid.myRigidBody.constraints = RigidbodyConstraints.FreezeRotation;
        druid.druidAnimator = go.AddComponent<DruidAnimator>();
        go.AddComponent<SpringJoint>().connectedBody = lintel.myRigidBody;
        go.AddComponent<LineRenderer>();
        return druid;
    }

    [Fact]
    public void TheCameraFollowsThePushedPieceAndTurnsNearItsTarget()
    {
        RoundInstance round = PlayFirstRound();
        GameCamera camera = round.playerCamera;
        Assert.Equal(GameCameraMode.InRoundMain, camera.cameraStateMachine.State);
        Host.Run(2f);
        Transform piece = round.activePushedObject.transform;
        Vector3 offset = camera.transform.position - piece.position;

        piece.position += new Vector3(4f, 0f, 6f);
        Host.Run(2f);
        // After the piece moves 4 along x and 6 along z, the camera keeps its earlier offset to
        // within 0.05 in two seconds.
        Assert.True((camera.transform.position - piece.position - offset).magnitude < 0.05f);
        Assert.Equal(GameCameraMode.InRoundMain, camera.cameraStateMachine.State);

        // One unit off the target on x and z is near enough to switch the camera to
        // InRoundNearTarget within 0.2 s and bring up the lock tutorial.
        Boot.Place(round, new Vector3(1f, 0f, 1f));
        Host.Run(0.2f);
        Assert.Equal(GameCameraMode.InRoundNearTarget, camera.cameraStateMachine.State);
        Assert.NotNull(Object.FindObjectOfType<PushedLockTutorial>());
    }

    // A Great Wall target just short of a full turn turns the short way to its wall's heading.
    [Fact]
    public void TheGreatWallsTargetTurnsTheShortWayToItsWallsHeading()
    {
        // Only the host loop is needed here; no level is entered.
        Boot.Start();
        GameObject target = new GameObject("Target");
        // 350° is 10° short of a full turn. The wall's new transform has no rotation, so the short
        // way is +10° to world forward rather than 350° back: within 10° after 0.4 s and within
        // 0.5° after 1 s.
        target.transform.rotation = Quaternion.Euler(0f, 350f, 0f);
        target.AddComponent<GreatWallTargetRotationMatcher>().matchee = new GameObject("Wall").transform;
        Host.Run(0.4f);
        Assert.InRange(Vector3.Angle(target.transform.forward, Vector3.forward), 0f, 10f);
        Host.Run(0.6f);
        Assert.InRange(Vector3.Angle(target.transform.forward, Vector3.forward), 0f, 0.5f);
    }
}
