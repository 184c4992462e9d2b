/*
 * Registers one content-scene builder per level. When the builder runs, it makes an inactive root
 * with a LevelDefinition, a four-slot customization group, one god template, ten rounds and a
 * separate game camera. The root and the camera are activated only after everything is wired. Each
 * round gets the RoundInstance and Pushed kinds for its level, plus its target, its comparer
 * children and a Pusher, and is registered in the definition's list in order. Add<T> replaces null
 * list and array fields with empty ones, which the appends throughout this file rely on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Stand-in for the level scenes that Unity's build would hold and this repo doesn't: a level's content scene with the objects that
// GameController's loading looks for: a LevelDefinition (its customization group, a god for the round scores, ten rounds of the
// level's RoundInstance kind, each with its pushed piece, target and a Pusher) and a GameCamera. Pieces start 8 m from their targets.
// BootScene.Build registers one for every level, so the start and the tests play levels the same way.
public static class LevelScene
{
    public static void Add(LevelNames level)
    {
        // The lambda captures level, so each registered scene rebuilds its own level whenever
        // SceneManager invokes it.
        SceneManager.AddScene(level + "Content", () => Build(level));
    }

    static void Build(LevelNames level)
    {
        GameObject root = new GameObject(level + " Level");
        // Kept inactive until the end of Build, so LevelDefinition and the rounds don't wake
        // before their references are set.
        root.SetActive(false);
        // Add<T> is used instead of AddComponent, so roundInstances, godAnimationPrefabs and
        // customizationGroupAdditionalPositions are empty lists rather than null before the
        // appends below.
        LevelDefinition definition = Add<LevelDefinition>(root);
        definition.centerOfMonumentPosition = Child(root, "Monument Center").transform;
        definition.boundingCube = Child(root, "Bounding Cube");
        definition.levelTracks = new[] { Resources.Load<AudioClip>("Music/" + level) };

        GameObject customization = Child(root, "Customization");
        LevelCustomizationGroup group = Add<LevelCustomizationGroup>(customization);
        definition.customizationGroup = group;
        group.cameraPosition = Child(customization, "Camera Position").transform;
        // This makes four default settings with team colors cast from 1 to 4, all wearing NullHat.
        // Extra positions are made only for i 1 to 3 ("Customization 2" to "Customization 4"), so
        // there are three beside the group's own.
        for (int i = 0; i < 4; i++)
        {
            group.defaultSettings.Add(new DefaultPlayerCustomizationSetting { teamColor = (TeamColor)(i + 1), hatID = HatID.NullHat });
            if (i > 0)
                definition.customizationGroupAdditionalPositions.Add(Child(root, "Customization " + (i + 1)).transform);
        }
        group.currentSetting = group.defaultSettings[0];

        GameObject god = Child(root, "God");
        // The god is stored as a template in godAnimationPrefabs. Activating the root later does
        // not activate it, because its own active flag stays false.
        god.SetActive(false);
        GodAnimationPrefab godAnimation = Add<GodAnimationPrefab>(god);
        godAnimation.animator = god.AddComponent<Animator>();
        godAnimation.scoreText = Child(god, "Score").AddComponent<Text>();
        godAnimation.nameText = Child(god, "Name").AddComponent<Text>();
        definition.godAnimationPrefabs.Add(god);

        for (int i = 0; i < 10; i++)
            definition.roundInstances.Add(BuildRound(level, definition, i));

        // The camera is not a child of the root, so it needs its own activation.
        GameObject cameraObject = new GameObject("Game Camera");
        cameraObject.SetActive(false);
        GameCamera gameCamera = Add<GameCamera>(cameraObject);
        gameCamera.camera = cameraObject.AddComponent<Camera>();
        gameCamera.fogScript = Add<Kino.Fog>(cameraObject);

        root.SetActive(true);
        cameraObject.SetActive(true);
    }

    static RoundInstance BuildRound(LevelNames level, LevelDefinition definition, int index)
    {
        GameObject go = Child(definition.gameObject, "Round " + (index + 1));
        // Rounds are spaced 50 apart along x, so index 2 (round 3) sits at x = 100.
        go.transform.position = new Vector3(50f * index, 0f, 0f);
        // Stonehenge and any level not listed both get RoundInstanceStonehenge. The Pushed choice
        // below differs: only Stonehenge gets LentilScript, and other levels get plain Pushed.
        RoundInstance round = level == LevelNames.Bayon ? Add<RoundInstanceBayon>(go)
            : level == LevelNames.Colosseum ? Add<RoundInstanceColosseum>(go)
            : level == LevelNames.GreatWall ? Add<RoundInstanceGreatWall>(go)
            : (RoundInstance)Add<RoundInstanceStonehenge>(go);
        round.roundNumber = index + 1;
        round.levelDefinition = definition;
        round.targetPosition = Child(go, "Target").transform;
        round.targetGraphicObject = Child(go, "Target Graphic");
        round.cameraInitialPosition = Child(go, "Camera Start").transform;
        // The camera starts 20 up and 30 along z from the round's origin.
        round.cameraInitialPosition.position = go.transform.position + new Vector3(0f, 20f, 30f);

        GameObject piece = Child(go, "Piece");
        piece.tag = "Pushed";
        piece.transform.position = go.transform.position + new Vector3(0f, 0f, 8f);
        Pushed pushed = level == LevelNames.Bayon ? Add<BayonPushed>(piece)
            : level == LevelNames.Colosseum ? Add<ColosseumPushed>(piece)
            : level == LevelNames.GreatWall ? Add<GreatWallPushed>(piece)
            : level == LevelNames.Stonehenge ? Add<LentilScript>(piece) : Add<Pushed>(piece);
        pushed.myRigidBody = piece.AddComponent<Rigidbody>();
        round.activePushedObject = pushed;
        Transform pieceComparer = Child(piece, "Comparer").transform;
        Transform targetComparer = Child(round.targetPosition.gameObject, "Comparer").transform;
        // Each cast matches because the round and piece kinds were chosen by the same level
        // comparison.
        if (round is RoundInstanceBayon bayon)
        {
            ((BayonPushed)pushed).pushedTargetComparer = pieceComparer;
            bayon.targetPushedComparer = targetComparer;
        }
        else if (round is RoundInstanceColosseum colosseum)
        {
            ((ColosseumPushed)pushed).pushedTargetComparer = pieceComparer;
            colosseum.targetPushedComparer = targetComparer;
        }
        else if (round is RoundInstanceGreatWall greatWall)
        {
            ((GreatWallPushed)pushed).pushedTargetComparer = pieceComparer;
            greatWall.targetPushedComparer = targetComparer;
        }

        GameObject pusherObject = Child(go, "Pusher");
        // The pusher stands at z = 10, 2 past the piece on the side away from the target.
        pusherObject.transform.position = go.transform.position + new Vector3(0f, 0f, 10f);
        pusherObject.AddComponent<Rigidbody>();
        // The Rigidbody is added first, so it is already on the object when the Pusher component
        // is added.
        Pusher pusher = Add<Pusher>(pusherObject);
        pusher.myRoundInstance = round;
        // The same pusher goes into the round's input, active-pusher and tracked-transform lists.
        round.inputComponents.Add(pusher);
        round.activePusherObjects.Add(pusher);
        round.otherTrackedObjects.Add(pusherObject.transform);
        return round;
    }

    static GameObject Child(GameObject parent, string name)
    {
        // Unlike BootScene's Child, this makes plain Transforms with no RectTransform, because
        // these are world objects.
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // A component as a scene holds it: Unity's serializer leaves none of its lists or arrays null.
    static T Add<T>(GameObject go) where T : Component
    {
        T component = go.AddComponent<T>();
        // This walks from T up to, but not including, Component. DeclaredOnly means each class's
        // own public fields are visited once. For RoundInstanceBayon that is RoundInstanceBayon,
        // then RoundInstance, and so on up through the base classes.
        for (Type t = typeof(T); t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // Fields already set, such as those with initializers, are left untouched.
                if (f.GetValue(component) != null)
                    continue;
                // Arrays become zero-length and List<> fields become new empty lists. Other null
                // fields stay null.
                if (f.FieldType.IsArray)
                    f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(component, Activator.CreateInstance(f.FieldType));
            }
        }
        return component;
    }
}
