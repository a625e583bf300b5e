// Stand-in for the Unity engine (not the engine itself): animation, audio, renderers, textures and
// cameras as plain data that advances with time. Nothing is drawn and no sound is heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The host gives a clip its name and length, and may add events.</summary>
    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
        internal List<AnimationEvent> events = new List<AnimationEvent>();
        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
        public void AddEvent(AnimationEvent evt) { events.Add(evt); }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float time, speed = 1;
        public int layer;
        public bool enabled;
        public WrapMode wrapMode;
        internal List<Transform> mixingTransforms = new List<Transform>();
        public float length { get { return clip.length; } }
        public void AddMixingTransform(Transform mix) { mixingTransforms.Add(mix); }
        internal AnimationState Copy()
        {
            AnimationState s = (AnimationState)MemberwiseClone();
            s.mixingTransforms = new List<Transform>(mixingTransforms);
            return s;
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        private List<AnimationState> states = new List<AnimationState>();

        /// <summary>Null for an unknown name, as in Unity.</summary>
        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { name = newName, clip = clip, wrapMode = clip.wrapMode });
            if (this.clip == null) this.clip = clip;
        }
        public bool isPlaying { get { return states.Any(s => s.enabled); } }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation) { return CrossFade(animation, 0, PlayMode.StopSameLayer); }
        public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
        /// <summary>
        /// fadeLength is ignored: the chosen state takes over at once and the others stop at once,
        /// whereas Unity blends their weights over fadeLength seconds.
        /// </summary>
        public bool CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in states)
                if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) { s.enabled = false; s.time = 0; }
            if (!state.enabled) state.time = state.speed < 0 ? state.length : 0;
            state.enabled = true;
            return true;
        }
        public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } }

        internal override void CopyFrom(Component source, Dictionary<object, object> map)
        {
            base.CopyFrom(source, map);
            states = states.Select(s => s.Copy()).ToList();
        }

        /// <summary>Advances the playing states and fires the events that their clips pass.</summary>
        internal void Tick(float dt)
        {
            foreach (AnimationState s in states.Where(s => s.enabled).ToList())
            {
                float from = s.time, to = s.time + dt * s.speed, length = s.length;
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode != WrapMode.Default ? wrapMode : WrapMode.Once;
                bool loops = mode == WrapMode.Loop || mode == WrapMode.PingPong;
                Fire(s, Math.Min(from, to), Math.Max(from, to));
                if (loops && length > 0)
                {
                    if (to > length) Fire(s, -1, to - length);
                    to = ((to % length) + length) % length;
                }
                else if (to >= length || to < 0)
                {
                    if (mode == WrapMode.ClampForever) to = Mathf.Clamp(to, 0, length);
                    else { s.enabled = false; to = 0; }
                }
                s.time = to;
            }
        }
        private void Fire(AnimationState s, float after, float upTo)
        {
            foreach (AnimationEvent e in s.clip.events.ToList())
                if (e.time > after && e.time <= upTo) gameObject.SendMessage(e.functionName, SendMessageOptions.RequireReceiver);
        }
    }

    public class AudioClip : Object
    {
        public float length;
        public int frequency = 44100;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    /// <summary>Plays for the clip's length after the given delay; nothing is heard.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, time;
        private bool playing;
        private float delay;

        public bool isPlaying { get { return playing && enabled && gameObject.activeInHierarchy; } }
        public void Play() { Play(0); }
        /// <summary>The delay is in samples at 44100 Hz.</summary>
        public void Play(ulong delay)
        {
            if (clip == null) return;
            playing = true;
            time = 0;
            this.delay = delay / 44100f;
            Engine.Played.Add(clip.name);
        }
        public void Stop() { playing = false; time = 0; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { Engine.Played.Add(clip.name); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Destroy(go, clip.length);
        }
        internal override void OnEnabledChanged(bool on) { if (!on) Stop(); }
        internal void Tick(float dt)
        {
            if (!playing) return;
            if (delay > 0) { delay -= dt; return; }
            time += dt * Math.Abs(pitch);
            if (clip == null || time >= clip.length) Stop();
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material mat;
        /// <summary>
        /// With no material set, the getter makes a new one with no shader; Unity's getter instead
        /// gives an instance copied from the shared material.
        /// </summary>
        public Material material { get { return mat ?? (mat = new Material((Shader)null)); } set { mat = value; } }
        internal override void CopyFrom(Component source, Dictionary<object, object> map)
        {
            base.CopyFrom(source, map);
            if (mat != null) mat = new Material(mat);
        }
    }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { public float time; }

    public class Shader : Object
    {
        /// <summary>
        /// Gives a new shader for any name; Unity returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { color = source.color; mainTexture = source.mainTexture; shader = source.shader; name = source.name; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    /// <summary>Keeps its pixels.</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// format and mipmap are ignored and every pixel is held as a Color; Unity stores the
        /// pixels in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says;
        /// Unity clamps or repeats according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Math.Min(Math.Max(y, 0), height - 1) * width + Math.Min(Math.Max(x, 0), width - 1)]; }
        public void Apply() { }
    }

    public class MovieTexture : Texture
    {
        public bool isPlaying;
        public void Play() { isPlaying = true; }
    }

    public class Font : Object { }

    public class Projector : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 2;
        public Material material;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float[] layerCullDistances = new float[32];
        public bool layerCullSpherical;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                return Engine.Components().OfType<Camera>()
                    .FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
            }
        }
        public static Camera mainCamera { get { return main; } }

        /// <summary>A perspective ray through a screen pixel (origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Sin(fieldOfView * Mathf.Deg2Rad / 2) / Mathf.Cos(fieldOfView * Mathf.Deg2Rad / 2);
            float x = (position.x / Screen.width * 2 - 1) * tan * Screen.width / Screen.height;
            float y = (position.y / Screen.height * 2 - 1) * tan;
            // The ray starts at the camera's position here; Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
    }
}
