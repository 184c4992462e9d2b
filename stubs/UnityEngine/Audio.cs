// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio's AudioMixer and its groups): plain values and play state by the clock, no sound.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        /// <summary>
        /// channels and stream are ignored in this stub; Unity's clip keeps its channel count.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.frequency = frequency;
            return clip;
        }
    }

    // Plays from Play until Stop, or until the clip's length has passed (real time) when not looping.
    public class AudioSource : Behaviour
    {
        private bool playing;
        private float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private static float Now
        {
            get { return Time.realtimeSinceStartup; }
        }

        private float Elapsed
        {
            get { return Now - startedAt; }
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null)
                {
                    return false;
                }
                // Pitch is ignored here, so a clip plays for samples / frequency seconds at any
                // pitch; in Unity a higher pitch ends it sooner.
                return loop || Elapsed < clip.length;
            }
        }

        public void Play()
        {
            playing = true;
            startedAt = Now;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        internal static void Reset()
        {
            volume = 1f;
            pause = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    // The exposed parameters are a dictionary. The mixer asset isn't here, so a group
    // that is asked for by name is made on first use.
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            // Every name is accepted and true returned, unlike Unity, which returns false for a
            // parameter the mixer doesn't expose.
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            string path = subPath ?? "";
            List<AudioMixerGroup> found = groups.FindAll(g => (g.name ?? "").IndexOf(path, System.StringComparison.OrdinalIgnoreCase) >= 0);
            if (found.Count == 0)
            {
                int slash = path.LastIndexOf('/');
                AudioMixerGroup group = new AudioMixerGroup();
                group.name = slash >= 0 ? path.Substring(slash + 1) : path;
                group.audioMixer = this;
                groups.Add(group);
                found.Add(group);
            }
            return found.ToArray();
        }
    }
}
