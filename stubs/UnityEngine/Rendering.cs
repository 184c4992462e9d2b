// Stand-in for Unity's rendering and animation (Camera, Canvas, Renderer, Material, Texture, Sprite, Animator, Animation, ParticleSystem, Terrain, TextMesh): plain values, nothing is drawn or animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        // Perspective projection from the transform, fieldOfView, and the screen part that rect covers.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            double tanHalf = System.Math.Tan(fieldOfView * 0.5 * System.Math.PI / 180.0);
            double pixelWidth = Screen.width * rect.width;
            double pixelHeight = Screen.height * rect.height;
            double aspect = pixelHeight > 0 ? pixelWidth / pixelHeight : 1.0;
            double depth = System.Math.Abs(local.z) > 1e-6 ? local.z : 1e-6;
            float x = (float)(0.5 + 0.5 * local.x / (depth * tanHalf * aspect));
            float y = (float)(0.5 + 0.5 * local.y / (depth * tanHalf));
            return new Vector3(x, y, local.z);
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Unity's Texture2D has no parameterless constructor and needs a width and height, while
        /// here both start at 0.
        /// </summary>
        public Texture2D()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        /// <summary>
        /// Unity's Material needs a shader or another material to be built from, while here it can
        /// start empty with no shader. Any colour read from it then gives white.
        /// </summary>
        public Material()
        {
        }

        public Material(Material source)
        {
            if (source == null)
            {
                return;
            }
            name = source.name;
            foreach (KeyValuePair<string, Color> pair in source.colors)
            {
                colors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Texture> pair in source.textures)
            {
                textures[pair.Key] = pair.Value;
            }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            Color value;
            return colors.TryGetValue(propertyName, out value) ? value : new Color(1f, 1f, 1f, 1f);
        }

        public void SetTexture(string propertyName, Texture value)
        {
            textures[propertyName] = value;
        }
    }

    public class Renderer : Component
    {
        private Material[] shared;
        private Material[] instanced;

        public bool enabled { get; set; } = true;

        // A renderer starts with one blank shared material, as one from a prefab would.
        public Material sharedMaterial
        {
            get { return SharedArray().Length > 0 ? shared[0] : null; }
            set
            {
                shared = new Material[] { value };
                instanced = null;
            }
        }

        // As in Unity, the first read gives this renderer its own copies of the shared materials.
        public Material[] materials
        {
            get
            {
                if (instanced == null)
                {
                    Material[] source = SharedArray();
                    instanced = new Material[source.Length];
                    for (int i = 0; i < source.Length; i++)
                    {
                        instanced[i] = new Material(source[i]);
                    }
                }
                return (Material[])instanced.Clone();
            }
            set
            {
                instanced = value != null ? (Material[])value.Clone() : new Material[0];
            }
        }

        public Material material
        {
            get
            {
                Material[] all = materials;
                return all.Length > 0 ? all[0] : null;
            }
            set { instanced = new Material[] { value }; }
        }

        private Material[] SharedArray()
        {
            if (shared == null)
            {
                shared = new Material[] { new Material() };
            }
            return shared;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class Terrain : Behaviour
    {
        public bool drawTreesAndFoliage { get; set; } = true;
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3
    }

    public enum HumanBodyBones
    {
        Spine = 7,
        Chest = 8
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        private readonly Dictionary<AvatarIKGoal, Quaternion> ikRotations = new Dictionary<AvatarIKGoal, Quaternion>();
        private readonly Dictionary<AvatarIKGoal, float> ikPositionWeights = new Dictionary<AvatarIKGoal, float>();
        private readonly Dictionary<AvatarIKGoal, float> ikRotationWeights = new Dictionary<AvatarIKGoal, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }
        // The state that Play or CrossFade last entered (stand-in only: Unity shows it through AnimatorStateInfo).
        public string currentState { get; private set; }

        public void SetFloat(string name, float value)
        {
            // Any name is stored here, while Unity warns when the controller lacks the parameter
            // and keeps nothing.
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void Play(string stateName)
        {
            currentState = stateName;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            // The state is entered at once and the transition duration is ignored, with no blend
            // between states as Unity would make.
            currentState = stateName;
        }

        // No avatar: the bone is the first transform below this one whose name holds the bone's name (e.g. "Chest").
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString();
            foreach (Transform child in GetComponentsInChildren<Transform>(true))
            {
                if (child != transform && child.name.IndexOf(bone, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return child;
                }
            }
            return null;
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
        {
            ikPositions[goal] = goalPosition;
        }

        public Vector3 GetIKPosition(AvatarIKGoal goal)
        {
            Vector3 value;
            return ikPositions.TryGetValue(goal, out value) ? value : Vector3.zero;
        }

        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation)
        {
            ikRotations[goal] = goalRotation;
        }

        public void SetIKPositionWeight(AvatarIKGoal goal, float value)
        {
            ikPositionWeights[goal] = value;
        }

        public float GetIKPositionWeight(AvatarIKGoal goal)
        {
            float value;
            return ikPositionWeights.TryGetValue(goal, out value) ? value : 0f;
        }

        public void SetIKRotationWeight(AvatarIKGoal goal, float value)
        {
            ikRotationWeights[goal] = value;
        }

        public void SetLookAtPosition(Vector3 lookAtPosition)
        {
            this.lookAtPosition = lookAtPosition;
        }

        public void SetLookAtWeight(float weight)
        {
            lookAtWeight = weight;
        }
    }

    public class AnimationState
    {
        public string name { get; set; }
        public float speed { get; set; } = 1f;
    }

    // Legacy animation: clips are made on first use by name; Play marks the one that plays.
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!states.TryGetValue(name, out state))
                {
                    state = new AnimationState { name = name };
                    states[name] = state;
                }
                return state;
            }
        }

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            // This always returns true, since any name makes a clip, while Unity returns false
            // when it has no clip of that name.
            return true;
        }

        /// <summary>
        /// This does nothing here, while Unity stops every playing animation on the component.
        /// </summary>
        public void Stop()
        {
        }
    }

    public class ParticleSystem : Component
    {
        private bool playing;
        private float startTime;
        /// <summary>
        /// Looping and the 5-second duration are fixed here, because this MainModule exposes no
        /// settings, while Unity's main module lets both be changed.
        /// </summary>
        private bool looping = true;
        private float durationSeconds = 5f;

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public float emissionRate { get; set; } = 10f;

        // Playing from Play until Stop, or until the duration has passed when not looping.
        public bool isPlaying
        {
            get { return playing && (looping || Time.time - startTime < durationSeconds); }
        }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
