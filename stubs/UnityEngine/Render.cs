// Stand-in for Unity's rendering, animation and immediate-mode GUI types: value holders that draw
// nothing. Animation keeps named states whose time runs with the frame loop, records what was played
// and raises its clips' animation events on the object's scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    public struct AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public sealed class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
        public readonly List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public class TrackedReference
    {
        public static implicit operator bool(TrackedReference r) { return !ReferenceEquals(r, null); }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation owner;
        public AnimationClip clip;
        public string name;
        public float time;
        public float speed = 1f;
        public bool enabled;
        public float weight;
        public WrapMode wrapMode;
        public float length { get { return clip.length; } }

        public float normalizedTime
        {
            get { return length == 0f ? 0f : time / length; }
            set { time = value * length; }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        internal static readonly List<Animation> playing = new List<Animation>();
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip;
        public WrapMode wrapMode;
        public bool playAutomatically = true;
        /// <summary>Every clip name played, in order, for the Player's screen and tests.</summary>
        public readonly List<string> played = new List<string>();

        /// <summary>Stands in for the clips a prefab's Animation holds: a clip the scripts name that
        /// was not added is made on first use, AutoClipLength long, with the events ClipEvents gives
        /// for its name (the functions an animation calls on the object's scripts).</summary>
        public static bool AutoClips;
        public static float AutoClipLength = 0.5f;
        public static readonly Dictionary<string, List<AnimationEvent>> ClipEvents = new Dictionary<string, List<AnimationEvent>>();

        public AnimationState this[string name]
        {
            get
            {
                var state = states.FirstOrDefault(s => s.name == name);
                if (state == null && AutoClips && !string.IsNullOrEmpty(name))
                {
                    var c = new AnimationClip { length = AutoClipLength };
                    if (ClipEvents.TryGetValue(name, out var events)) c.events.AddRange(events);
                    AddClip(c, name);
                    state = states.Last();
                }
                return state;
            }
        }

        public void AddClip(AnimationClip c, string newName)
        {
            c.name = newName;
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { owner = this, clip = c, name = newName, wrapMode = c.wrapMode });
            if (clip == null) clip = c;
        }

        public int GetClipCount() { return states.Count; }

        public bool isPlaying { get { return states.Any(s => s.enabled); } }

        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

        public bool Play() { return clip != null && Play(clip.name); }

        public bool Play(PlayMode mode) { return Play(); }

        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        public bool Play(string animation, PlayMode mode)
        {
            var state = this[animation];
            played.Add(animation);
            if (state == null) return false;
            // The others stop, and stopping rewinds them.
            foreach (var s in states) if (s != state) { s.enabled = false; s.time = 0f; }
            state.enabled = true;
            state.weight = 1f;
            if (!playing.Contains(this)) playing.Add(this);
            return true;
        }

        /// <summary>
        /// The clip starts at once and the queue mode is ignored, while Unity waits for the others
        /// to finish (CompleteOthers) and returns a new copy of the state.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            Play(animation);
            return this[animation];
        }

        public void Stop()
        {
            foreach (var s in states) { s.enabled = false; s.time = 0f; }
        }

        public void Stop(string name)
        {
            var s = this[name];
            if (s != null) { s.enabled = false; s.time = 0f; }
        }

        /// <summary>
        /// Nothing is applied to the object here, while Unity writes the current state's pose to
        /// it.
        /// </summary>
        public void Sample() { }

        public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }

        internal static void TickAll()
        {
            foreach (var a in playing.ToArray())
            {
                if (a.destroyed) { playing.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                foreach (var s in a.states.ToArray())
                {
                    if (!s.enabled) continue;
                    float before = s.time;
                    s.time += s.speed * Time.deltaTime;
                    foreach (var e in s.clip.events)
                        if (e.time > before && e.time <= s.time || (before == 0f && e.time == 0f))
                            a.gameObject.SendMessage(e.functionName);
                    var mode = s.wrapMode == WrapMode.Default ? a.wrapMode : s.wrapMode;
                    if (s.time >= s.length)
                    {
                        // PingPong wraps like Loop here, starting again from the beginning, while
                        // Unity plays it back and forth.
                        if (mode == WrapMode.Loop || mode == WrapMode.PingPong) s.time %= Math.Max(s.length, 1e-6f);
                        else if (mode == WrapMode.ClampForever) s.time = s.length;
                        else { s.enabled = false; s.time = 0f; }
                    }
                }
            }
        }
    }

    public sealed class Font : Object { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public sealed class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Coordinates outside the texture index the array directly, so they throw or read another
        /// row, while Unity clamps or repeats them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Does nothing: pixels are read straight from the array, while Unity uploads them to the
        /// GPU here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material() { }
        /// <summary>
        /// Only the colour is copied, while Unity copies the shader and every property.
        /// </summary>
        public Material(Material source) { color = source.color; }
        public void SetColor(string name, Color value) { properties[name] = value; if (name == "_Color") color = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture mainTexture { get { return properties.TryGetValue("_MainTex", out var t) ? (Texture)t : null; } set { properties["_MainTex"] = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        /// <summary>
        /// Returns the shared material itself, while Unity's getter makes a copy for this renderer
        /// on first use.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Color32[] colors32 = new Color32[0];
        public int[] triangles = new int[0];
        public int vertexCount { get { return vertices.Length; } }
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
        /// <summary>
        /// The same mesh object as mesh, while Unity's mesh getter duplicates the shared mesh for
        /// this filter.
        /// </summary>
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public float characterSize = 1f;
        public int fontSize;
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public struct EmissionModule
        {
            internal ParticleSystem owner;
            public bool enabled { get { return owner.emitting; } set { owner.emitting = value; } }
        }
        internal bool emitting = true;
        public EmissionModule emission { get { return new EmissionModule { owner = this }; } }
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
    }

    public sealed class Camera : Behaviour
    {
        public Color backgroundColor;
        /// <summary>
        /// Any Camera found is returned, while Unity returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    /// <summary>Immediate-mode debug GUI: draws nothing, returns the values it is given.</summary>
    public static class GUILayout
    {
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static void Box(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// Never reports a click, so code behind a debug button never runs here.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
    }

    public sealed class GUILayoutOption { }
}
