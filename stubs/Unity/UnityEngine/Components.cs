// Stand-in for the Unity engine: the built-in components the client reads and sets (renderers, canvas,
// colliders, animator, audio source, particle system). Nothing is drawn, heard or simulated: they hold
// their values; the Animator keeps its parameters and the state last played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Behaviour
    {
        MaterialPropertyBlock block;
        public Material material { get; set; } = new Material((Shader)null);
        /// <summary>
        /// Only one material is kept here: the getter returns a one-element array and the setter
        /// drops all but the first, unlike Unity, which keeps every material slot.
        /// </summary>
        public Material[] materials { get => new[] { material }; set => material = value.Length > 0 ? value[0] : null; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public void GetPropertyBlock(MaterialPropertyBlock properties) => block?.CopyTo(properties);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            properties.CopyTo(block);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds b = sprite.bounds;
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z))));
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class SpriteMask : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
    }

    public static class SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };

        public static int NameToID(string name)
        {
            lock (names)
            {
                int i = names.IndexOf(name);
                if (i < 0) names.Add(name);
                return i < 0 ? names.Count - 1 : i;
            }
        }

        internal static string IDToName(int id)
        {
            lock (names) return id >= 0 && id < names.Count ? names[id] : null;
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which brings every canvas and layout up to date
        /// at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasRenderer : Component { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Collider2D : Behaviour { }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
    }

    public class RuntimeAnimatorController : Object { }

    public sealed class AnimationClip : Object { }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => Animator.StringToHash(name) == fullPathHash;
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string state;
        int stateHash;
        float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }

        // A stable hash of a state or parameter name (FNV-1a).
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateHash = StringToHash(stateName);
            stateTime = normalizedTime;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (stateNameHash != stateHash) state = null;
            stateHash = stateNameHash;
            stateTime = normalizedTime;
        }

        /// <summary>
        /// Always false here, unlike Unity, which reports true while the layer is blending between
        /// states.
        /// </summary>
        public bool IsInTransition(int layer) => false;
        /// <summary>
        /// The normalized time stays at the value last passed to Play, unlike Unity, where it
        /// advances as the state plays.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { fullPathHash = stateHash, normalizedTime = stateTime };

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layer)
            => state == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state } } };

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters.Remove(name);
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; } = Audio.AudioMixerGroup.master;
        /// <summary>
        /// Always false here, even after Play, unlike Unity, which reports true while the clip is
        /// playing.
        /// </summary>
        public bool isPlaying => false;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        /// <summary>
        /// Play and Stop do nothing in this stub, unlike Unity, which starts and stops the clip.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; private set; } = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Gradient gradient;
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient { gradient = gradient };
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }

        public struct MainModule
        {
            internal ParticleSystem system;
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem system;
            public MinMaxGradient color { get => system.lifetimeColor; set => system.lifetimeColor = value; }
        }

        public struct TrailModule
        {
            internal ParticleSystem system;
            public MinMaxGradient colorOverLifetime { get => system.trailColor; set => system.trailColor = value; }
            public MinMaxGradient colorOverTrail { get => system.trailColorOverTrail; set => system.trailColorOverTrail = value; }
        }

        MinMaxGradient startColor, lifetimeColor, trailColor, trailColorOverTrail;

        public MainModule main => new MainModule { system = this };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { system = this };
        public TrailModule trails => new TrailModule { system = this };
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
