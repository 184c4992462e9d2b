using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays the game's sounds by SoundEnum, each on an AudioSource of its own new GameObject, routed to the mixer
/// group of its AudioGroupEnum; sets the master and group volumes, the duck of music and effects behind the
/// scores, and the effects' level when several players play at once. Holds the MusicPlayer.
/// </summary>
public class AudioController : MonoBehaviour
{
    public static AudioController instance;

    public MusicPlayer musicPlayer;
    public List<AudioGroupEnumPair> audioGroups = new List<AudioGroupEnumPair>();

    private const string SOUND_PATH = "Sounds/";
    private const float MIN_DECIBELS = -80f;
    private const float DUCK_DECIBELS = -12f;

    private readonly Dictionary<SoundEnum, AudioClip> loadedClips = new Dictionary<SoundEnum, AudioClip>();
    // Sources made for a one-off play: destroyed once they stop (unless their caller made them loop).
    private readonly List<AudioSource> transientSources = new List<AudioSource>();
    private readonly Dictionary<AudioGroupEnum, float> groupVolumes = new Dictionary<AudioGroupEnum, float>();
    private List<GameCamera> cameras = new List<GameCamera>();
    private bool ducked = false;
    private int simultaneousPlayers = 1;

    void Awake()
    {
        instance = this;
        if (musicPlayer == null)
        {
            musicPlayer = GetComponentInChildren<MusicPlayer>();
        }
        if (musicPlayer != null)
        {
            AudioMixerGroup musicGroup = GetMixerGroup(AudioGroupEnum.Music);
            if (musicPlayer.menuMusicPlayer != null)
            {
                musicPlayer.menuMusicPlayer.outputAudioMixerGroup = musicGroup;
            }
            if (musicPlayer.levelMusicPlayer != null)
            {
                musicPlayer.levelMusicPlayer.outputAudioMixerGroup = musicGroup;
            }
        }
    }

    void Update()
    {
        for (int i = transientSources.Count - 1; i >= 0; i--)
        {
            AudioSource source = transientSources[i];
            if (source == null)
            {
                transientSources.RemoveAt(i);
            }
            else if (!source.isPlaying && !source.loop)
            {
                transientSources.RemoveAt(i);
                Destroy(source.gameObject);
            }
        }
    }

    //*************************
    // Playing
    //*************************

    /// <summary>Plays a sound (not placed in space) on the group; looping ones live until the caller destroys them.</summary>
    public AudioSource PlaySound(SoundEnum sound, Vector3 position, AudioGroupEnum group, float volume = 1f, bool loop = false)
    {
        AudioSource source = CreateSource(sound, position, group, volume, loop, 0f);
        source.Play();
        if (!loop)
        {
            transientSources.Add(source);
        }
        return source;
    }

    /// <summary>Plays one of the sounds, picked at random.</summary>
    public AudioSource PlaySound(SoundEnum[] sounds, Vector3 position, AudioGroupEnum group, float volume = 1f, bool loop = false)
    {
        return PlaySound(PickOne(sounds), position, group, volume, loop);
    }

    /// <summary>
    /// Plays a sound once at a place in the world, as heard from the given player's camera (the listener stands at
    /// the first player's camera; another player's sound is placed the same way around it). Gone once it has played.
    /// </summary>
    public AudioSource PlayPositionedOneShot(SoundEnum sound, Vector3 position, Transform playerCamera = null, float volume = 1f)
    {
        AudioSource source = CreateSource(sound, HeardPosition(position, playerCamera), AudioGroupEnum.SoundEffects, volume, false, 1f);
        source.Play();
        transientSources.Add(source);
        return source;
    }

    public AudioSource PlayPositionedOneShot(SoundEnum[] sounds, Vector3 position, Transform playerCamera = null, float volume = 1f)
    {
        return PlayPositionedOneShot(PickOne(sounds), position, playerCamera, volume);
    }

    /// <summary>Plays a looping sound that follows target (its object is a child of target) until the caller destroys it.</summary>
    public AudioSource PlayMovingPositioned(SoundEnum sound, Transform target, Transform playerCamera = null, float volume = 1f)
    {
        AudioSource source = CreateSource(sound, HeardPosition(target.position, playerCamera), AudioGroupEnum.SoundEffects, volume, true, 1f);
        source.transform.SetParent(target, true);
        source.Play();
        return source;
    }

    /// <summary>Forgets the loaded clips (after a level is left), so that they can be unloaded.</summary>
    public void FlushLoadedSoundEnum()
    {
        loadedClips.Clear();
    }

    private AudioSource CreateSource(SoundEnum sound, Vector3 position, AudioGroupEnum group, float volume, bool loop, float spatialBlend)
    {
        GameObject soundObject = new GameObject("Sound " + sound);
        soundObject.transform.position = position;
        AudioSource source = soundObject.AddComponent<AudioSource>();
        source.clip = GetClip(sound);
        source.volume = volume;
        source.loop = loop;
        source.spatialBlend = spatialBlend;
        source.outputAudioMixerGroup = GetMixerGroup(group);
        return source;
    }

    private AudioClip GetClip(SoundEnum sound)
    {
        AudioClip clip;
        if (!loadedClips.TryGetValue(sound, out clip))
        {
            clip = Resources.Load<AudioClip>(SOUND_PATH + sound);
            loadedClips[sound] = clip;
        }
        return clip;
    }

    private static SoundEnum PickOne(SoundEnum[] sounds)
    {
        if (sounds == null || sounds.Length == 0)
        {
            return SoundEnum.None;
        }
        return sounds[Random.Range(0, sounds.Length)];
    }

    private Vector3 HeardPosition(Vector3 position, Transform playerCamera)
    {
        if (playerCamera == null || cameras.Count == 0 || cameras[0] == null || cameras[0].transform == playerCamera)
        {
            return position;
        }
        Transform listener = cameras[0].transform;
        return listener.position + listener.rotation * (Quaternion.Inverse(playerCamera.rotation) * (position - playerCamera.position));
    }

    //*************************
    // Cameras and volumes
    //*************************

    public void AssignCameras(List<GameCamera> playerCameras)
    {
        cameras = playerCameras == null ? new List<GameCamera>() : new List<GameCamera>(playerCameras);
    }

    /// <summary>With several players each making sounds, the effects are turned down so that together they sound as one.</summary>
    public void AdjsutVolumeForMultiplayer()
    {
        simultaneousPlayers = Mathf.Max(1, cameras.Count);
        ApplyGroupVolume(AudioGroupEnum.SoundEffects);
    }

    /// <summary>Turns the music and the effects down (the UI stays) while true.</summary>
    public void ToggleMusicSFXDuck(bool duck)
    {
        ducked = duck;
        ApplyGroupVolume(AudioGroupEnum.Music);
        ApplyGroupVolume(AudioGroupEnum.SoundEffects);
    }

    public void SetMasterVolume(float volume)
    {
        AudioListener.volume = Mathf.Clamp01(volume);
    }

    /// <summary>Sets the group's volume (0..1) on its mixer's exposed parameter "(group)Volume", in decibels.</summary>
    public void SetMixerGroupVolume(float volume, AudioGroupEnum group)
    {
        groupVolumes[group] = Mathf.Clamp01(volume);
        ApplyGroupVolume(group);
    }

    private void ApplyGroupVolume(AudioGroupEnum group)
    {
        AudioMixerGroup mixerGroup = GetMixerGroup(group);
        if (mixerGroup == null || mixerGroup.audioMixer == null)
        {
            return;
        }
        float volume;
        if (!groupVolumes.TryGetValue(group, out volume))
        {
            volume = 1f;
        }
        float decibels = volume <= 0.0001f ? MIN_DECIBELS : 20f * Mathf.Log10(volume);
        if (ducked && group != AudioGroupEnum.UI)
        {
            decibels += DUCK_DECIBELS;
        }
        if (group == AudioGroupEnum.SoundEffects)
        {
            decibels -= 10f * Mathf.Log10(simultaneousPlayers);
        }
        mixerGroup.audioMixer.SetFloat(group + "Volume", Mathf.Max(MIN_DECIBELS, decibels));
    }

    private AudioMixerGroup GetMixerGroup(AudioGroupEnum group)
    {
        foreach (AudioGroupEnumPair pair in audioGroups)
        {
            if (pair.groupEnum == group)
            {
                return pair.mixerGroup;
            }
        }
        return null;
    }
}
