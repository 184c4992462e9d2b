/*
 * Builds the objects the game's scripts expect at startup: a 1920×1080 canvas with a loading
 * screen, an event system with its input module, and a "Systems" object holding the game's
 * controllers, models and audio. It wires the cross-references before anything is switched on. It
 * then activates the canvas, the event system and Systems in that order, so each object's Awake
 * runs only after its fields are set. Last, it registers a content scene for every LevelNames
 * value and returns the Systems object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The boot scene as Unity's would hold it: the objects that the game's scripts expect when they start, wired as the scene wires
// them. Each object is built inactive and switched on once wired, as a scene's objects all exist before their Awake.
public static class BootScene
{
    public static GameObject Build()
    {
        GameObject canvasObject = new GameObject("Canvas", typeof(RectTransform));
        // While inactive, the components added below don't get their Awake, so the fields set on
        // them afterwards are already in place when it runs.
        canvasObject.SetActive(false);
        canvasObject.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvasObject.AddComponent<GraphicRaycaster>();
        // The loading screen sits under the canvas but is left inactive itself, so activating the
        // canvas at the end does not switch it on.
        LoadingScreenComponent loadingScreen = BuildLoadingScreen(canvasObject.transform);

        GameObject eventSystemObject = new GameObject("EventSystem");
        eventSystemObject.SetActive(false);
        EventSystem eventSystem = eventSystemObject.AddComponent<EventSystem>();
        InputModule inputModule = eventSystemObject.AddComponent<InputModule>();

        GameObject systems = new GameObject("Systems");
        systems.SetActive(false);
        systems.AddComponent<InstanceController>();
        systems.AddComponent<ControllerInputManager>();
        systems.AddComponent<OptionsModel>();
        systems.AddComponent<LocalizationModel>();
        systems.AddComponent<LevelModel>();
        systems.AddComponent<HatModel>();
        systems.AddComponent<MultiplayerController>();
        systems.AddComponent<SteamModel>();
        systems.AddComponent<SaveModel>();
        systems.AddComponent<GameController>();
        // MenuSystem gets its canvas, event system, input module and loading screen here, before
        // Systems is activated, so all four are set when its Awake runs.
        MenuSystem menuSystem = systems.AddComponent<MenuSystem>();
        menuSystem.mainCanvas = canvas;
        menuSystem.activeEventSystem = eventSystem;
        menuSystem.menuSystemInputModule = inputModule;
        menuSystem.loadingScreenComponenet = loadingScreen;
        // AudioController is added after the other Systems components, and its musicPlayer and
        // audioGroups are filled before activation, so its Awake can route both music sources to
        // the Music mixer group.
        BuildAudio(systems);

        // Activation order matters: the canvas and event system wake before any component on
        // Systems does.
        canvasObject.SetActive(true);
        eventSystemObject.SetActive(true);
        systems.SetActive(true);
        // LevelScene.Add registers a scene named after the level plus "Content" (Bayon →
        // "BayonContent") for every enum value, so any level can be loaded the same way.
        foreach (LevelNames level in System.Enum.GetValues(typeof(LevelNames)))
            LevelScene.Add(level);
        return systems;
    }

    static LoadingScreenComponent BuildLoadingScreen(Transform canvas)
    {
        GameObject screen = new GameObject("LoadingScreen", typeof(RectTransform));
        screen.transform.SetParent(canvas, false);
        // Left inactive, it stays hidden even after its parent canvas is activated.
        screen.SetActive(false);
        LoadingScreenComponent loading = screen.AddComponent<LoadingScreenComponent>();
        loading.topPieceTransform = Child(screen, "Top").GetComponent<RectTransform>();
        loading.bottomPieceTransform = Child(screen, "Bottom").GetComponent<RectTransform>();
        // Child gives each part a RectTransform, so the Image and Text are added to objects that
        // already lay out as UI.
        loading.loadingBarFG = Child(screen, "LoadingBar").AddComponent<Image>();
        loading.tipText = Child(screen, "Tip").AddComponent<Text>();
        return loading;
    }

    static void BuildAudio(GameObject systems)
    {
        AudioMixer mixer = new AudioMixer();
        AudioController audio = systems.AddComponent<AudioController>();
        // Each enum value is matched to a mixer group by its name (Music, SoundEffects, UI), and
        // the first match is taken.
        foreach (AudioGroupEnum group in new[] { AudioGroupEnum.Music, AudioGroupEnum.SoundEffects, AudioGroupEnum.UI })
            audio.audioGroups.Add(new AudioGroupEnumPair { groupEnum = group, mixerGroup = mixer.FindMatchingGroups(group.ToString())[0] });

        // The music player and its two AudioSources are plain children of Systems, so they wake
        // with it.
        GameObject music = Child(systems, "MusicPlayer");
        MusicPlayer musicPlayer = music.AddComponent<MusicPlayer>();
        musicPlayer.menuMusicPlayer = Child(music, "MenuMusic").AddComponent<AudioSource>();
        musicPlayer.levelMusicPlayer = Child(music, "LevelMusic").AddComponent<AudioSource>();
        List<AudioClip> tracks = new List<AudioClip>();
        // This loads MenuTrack1 to MenuTrack3 from Resources/Music. Resources.Load gives null for
        // a clip that isn't there, and that null is still added to the array.
        for (int i = 1; i <= 3; i++)
            tracks.Add(Resources.Load<AudioClip>("Music/MenuTrack" + i));
        musicPlayer.menuTracks = tracks.ToArray();
        audio.musicPlayer = musicPlayer;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        // With worldPositionStays false, the child takes the parent's local space rather than
        // keeping its world placement.
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
