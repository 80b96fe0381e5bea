// Stand-in for the Unity engine's built-in components and assets: colliders and plain box physics,
// rigidbody fields, renderers, materials, textures (pixels kept, PNG through BigGustave), sprites,
// camera, light, audio (state only, nothing sounds) and the animation components with their events.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// Gives the world axis-aligned box that encloses the rotated box, so a rotated collider
        /// reaches further here than in Unity, which tests the oriented box; all overlaps and
        /// raycasts below use this enclosing box.
        /// </summary>
        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 s = Vector3.Scale(transform.lossyScale, size);
            Quaternion r = transform.rotation;
            Vector3 half = new Vector3(0, 0, 0);
            foreach (Vector3 axis in new[] { new Vector3(s.x, 0, 0), new Vector3(0, s.y, 0), new Vector3(0, 0, s.z) })
            {
                Vector3 w = r * axis;
                half += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z)) * 0.5f;
            }
            min = c - half;
            max = c + half;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1;
        public Vector3 centerOfMass { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        /// <summary>
        /// Does nothing, and velocity is never applied either: a body moves only when its transform
        /// is set, unlike Unity, which simulates the force.
        /// </summary>
        public void AddForceAtPosition(Vector3 f, Vector3 p) { }
    }

    public struct RaycastHit
    {
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    /// <summary>Axis-aligned boxes in world space: triggers each fixed step and raycasts.</summary>
    public static class Physics
    {
        static readonly HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();
        internal static void Reset() { touching.Clear(); }

        static List<BoxCollider> Boxes()
        {
            List<BoxCollider> l = new List<BoxCollider>();
            foreach (GameObject g in PlayerLoop.AllObjects())
                if (g.activeInHierarchy)
                    foreach (Component c in g.components)
                        if (c is BoxCollider && !c.destroyed && ((BoxCollider)c).enabled) l.Add((BoxCollider)c);
            return l;
        }

        static bool Overlap(BoxCollider a, BoxCollider b)
        {
            Vector3 amin, amax, bmin, bmax;
            a.Bounds(out amin, out amax);
            b.Bounds(out bmin, out bmax);
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        internal static void Step()
        {
            List<BoxCollider> boxes = Boxes();
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    // Any pair with one trigger qualifies here, while Unity also needs a Rigidbody
                    // on at least one of the two before it sends trigger messages.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.transform.root == b.transform.root && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (Overlap(a, b)) now.Add((a, b));
                }
            foreach ((BoxCollider, BoxCollider) p in now)
                if (!touching.Contains(p)) { Send(p.Item1, p.Item2, "OnTriggerEnter"); Send(p.Item2, p.Item1, "OnTriggerEnter"); }
            foreach ((BoxCollider, BoxCollider) p in touching)
                if (!now.Contains(p) && !p.Item1.destroyed && !p.Item2.destroyed) { Send(p.Item1, p.Item2, "OnTriggerExit"); Send(p.Item2, p.Item1, "OnTriggerExit"); }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send(Collider self, Collider other, string msg)
        {
            if (self.destroyed || other.destroyed) return;
            List<GameObject> targets = new List<GameObject> { self.gameObject };
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            // Only active and enabled MonoBehaviours get the message here, whereas Unity also
            // sends trigger messages to disabled ones.
            foreach (GameObject g in targets)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour && !c.destroyed && ((MonoBehaviour)c).isActiveAndEnabled) PlayerLoop.Call((MonoBehaviour)c, msg, new object[] { other });
        }

        /// <summary>
        /// With no mask given every layer counts here, whereas Unity's default mask leaves out the
        /// Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, -1); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(origin, direction, out hitInfo, maxDistance, -1); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            Vector3 d = direction.normalized;
            foreach (BoxCollider b in Boxes())
            {
                if ((layerMask & (1 << b.gameObject.layer)) == 0) continue;
                Vector3 min, max;
                b.Bounds(out min, out max);
                // A ray that starts inside a box does not hit it, as in the engine.
                if (origin.x > min.x && origin.x < max.x && origin.y > min.y && origin.y < max.y && origin.z > min.z && origin.z < max.z) continue;
                float t0 = 0, t1 = maxDistance;
                if (!Slab(origin.x, d.x, min.x, max.x, ref t0, ref t1) || !Slab(origin.y, d.y, min.y, max.y, ref t0, ref t1) || !Slab(origin.z, d.z, min.z, max.z, ref t0, ref t1)) continue;
                if (t0 < best) { best = t0; hitInfo = new RaycastHit { distance = t0, collider = b }; }
            }
            return best < float.MaxValue;
        }
        static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float a = (min - o) / d, b = (max - o) / d;
            if (a > b) { float t = a; a = b; b = t; }
            t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            return t0 <= t1;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] mats = new Material[0];
        /// <summary>
        /// The material and sharedMaterial properties return the same object here, so a change made
        /// through material reaches every renderer sharing it; Unity gives each renderer its own
        /// copy on first use of material.
        /// </summary>
        public Material material { get { return mats.Length > 0 ? mats[0] : null; } set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return mats; } set { mats = value; } }
        public Material[] sharedMaterials { get { return mats; } set { mats = value; } }
    }
    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static readonly Dictionary<int, float> GlobalFloats = new Dictionary<int, float>();
        public static int PropertyToID(string name) { int i; if (!ids.TryGetValue(name, out i)) ids[name] = i = ids.Count + 1; return i; }
        public static void SetGlobalFloat(int name, float v) { GlobalFloats[name] = v; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Color GetColor(string n) { Color c; return colors.TryGetValue(n, out c) ? c : Color.white; }
        public void SetColor(string n, Color c) { colors[n] = c; }
        public float GetFloat(string n) { float f; return floats.TryGetValue(n, out f) ? f : 0; }
        public void SetFloat(string n, float v) { floats[n] = v; }
        public Vector2 GetTextureOffset(string n) { Vector2 v; return offsets.TryGetValue(n, out v) ? v : Vector2.zero; }
        public void SetTextureOffset(string n, Vector2 o) { offsets[n] = o; }
        public void SetTexture(string n, Texture t) { textures[n] = t; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }
    public class RenderTexture : Texture { public RenderTexture(int w, int h, int d) { width = w; height = h; } }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int w, int h) { Reinitialize(w, h); }
        public void Reinitialize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color c) { pixels[y * width + x] = c; }
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            BigGustave.PngBuilder b = BigGustave.PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    b.SetPixel(new BigGustave.Pixel(c.r, c.g, c.b, c.a, false), x, y);
                }
            using (MemoryStream ms = new MemoryStream()) { b.Save(ms); return ms.ToArray(); }
        }

        public bool LoadImage(byte[] data)
        {
            BigGustave.Png png;
            // A failed decode leaves a blank 8 by 8 texture here; Unity also returns false but
            // fills it with its red question-mark image.
            try { png = BigGustave.Png.Open(data); }
            catch (Exception) { Reinitialize(8, 8); return false; }
            Reinitialize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    BigGustave.Pixel p = png.GetPixel(x, y);
                    pixels[(height - 1 - y) * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored: the sprite keeps only the whole texture.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) { return new Sprite { texture = t }; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        public static Camera main
        {
            get
            {
                foreach (Camera c in PlayerLoop.FindAll<Camera>()) if (c.tag == "MainCamera" && c.enabled) return c;
                return null;
            }
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1;
    }

    public class AudioClip : Object { }
    public static class AudioListener { public static float volume { get; set; } = 1; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool mute { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        bool paused;
        /// <summary>
        /// Only flags change and nothing sounds: even a null clip counts as playing, and isPlaying
        /// stays true until Stop or Pause, while Unity clears it when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; paused = false; }
        public void Pause() { paused |= isPlaying; isPlaying = false; }
        public void UnPause() { isPlaying |= paused; paused = false; }
        public void Stop() { isPlaying = false; paused = false; }
    }

    /// <summary>A clip: its length and the (time, method) events the host attaches to it.</summary>
    public class AnimationClip : Object
    {
        public float length = 1;
        public readonly List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
        /// <summary>Adds an animation event: at the given time the clip's object receives the message.</summary>
        public AnimationClip Event(float time, string method) { events.Add(new KeyValuePair<float, string>(time, method)); return this; }
    }

    public class AnimationState
    {
        public float normalizedSpeed { get; set; } = 1;
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1;
        internal AnimationClip clip;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        AnimationClip _clip;
        internal AnimationState playing;
        public AnimationClip clip { get { return _clip; } set { _clip = value; if (value != null) this[value.name].clip = value; } }
        /// <summary>Adds a clip under its name (what the scene's Animation component lists).</summary>
        public void AddClip(AnimationClip c) { this[c.name].clip = c; if (_clip == null) _clip = c; }
        /// <summary>
        /// An unknown name makes and stores a new empty state here; Unity's indexer gives null for
        /// it.
        /// </summary>
        public AnimationState this[string name]
        {
            get { AnimationState s; if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState(); return s; }
        }
        public bool isPlaying { get { return playing != null; } }
        public bool playAutomatically = true;
        internal override void Activated() { if (playAutomatically && _clip != null) Play(); }
        public bool Play() { return _clip != null && Play(_clip.name); }
        /// <summary>
        /// Always returns true, since an unknown name gets an eventless clip one second long, where
        /// Unity returns false.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s.clip == null) s.clip = new AnimationClip { name = animation };
            playing = s;
            AnimationEvents.Started(this, s);
            return true;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, float> layers = new Dictionary<int, float>();
        /// <summary>The state clips with their events, by state or parameter name, that the host attaches.</summary>
        public readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        public float speed { get; set; } = 1;
        public bool GetBool(string n) { object v; return parameters.TryGetValue(n, out v) && (bool)v; }
        /// <summary>Objects that a bool's state shows (its clips' active curves), as the host attaches them.</summary>
        public readonly Dictionary<string, GameObject> shows = new Dictionary<string, GameObject>();
        public void SetBool(string n, bool v)
        {
            parameters[n] = v;
            GameObject g;
            if (shows.TryGetValue(n, out g)) g.SetActive(v);
            if (v) Enter(n);
        }
        public void SetInteger(string n, int v) { parameters[n] = v; Enter(n + "=" + v); }
        public void SetTrigger(string n) { parameters[n] = true; Enter(n); }
        public void SetLayerWeight(int layerIndex, float weight) { layers[layerIndex] = weight; }
        /// <summary>
        /// An unset layer gives 0, the base layer included; in Unity the base layer's weight is
        /// always 1.
        /// </summary>
        public float GetLayerWeight(int layerIndex) { float w; return layers.TryGetValue(layerIndex, out w) ? w : 0; }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Enter(stateName); }
        public void Play(string stateName) { Enter(stateName); }
        /// <summary>The state the controller enters when its object is enabled.</summary>
        public string defaultState = "Entry";
        internal override void Activated() { Enter(defaultState); }
        void Enter(string state)
        {
            AnimationClip c;
            if (!clips.TryGetValue(state, out c)) return;
            AnimationEvents.Started(this, new AnimationState { clip = c });
        }
    }

    /// <summary>Sends the events of running clips to their objects as the simulated time passes.</summary>
    internal static class AnimationEvents
    {
        class Run { public Behaviour owner; public AnimationState state; public float t; public int next; }
        static readonly List<Run> runs = new List<Run>();
        internal static void Reset() { runs.Clear(); }

        internal static void Started(Behaviour owner, AnimationState s)
        {
            runs.RemoveAll(r => r.owner == (object)owner);
            Run run = new Run { owner = owner, state = s, t = s.normalizedTime * s.clip.length };
            runs.Add(run);
            Fire(run);
        }

        internal static void Step(float dt)
        {
            foreach (Run r in runs.ToArray())
            {
                if (r.owner.destroyed || !r.owner.isActiveAndEnabled) continue;
                float sp = r.state.speed * (r.owner is Animator ? ((Animator)r.owner).speed : 1) * (r.state.normalizedSpeed < 0 ? -1 : 1);
                r.t += dt * sp;
                Fire(r);
                // A run stops at the clip's end and never wraps, so a looping clip's events fire
                // once per start, unlike Unity, which repeats them each loop.
                if (r.t >= r.state.clip.length || r.t < 0)
                {
                    runs.Remove(r);
                    r.state.normalizedTime = r.t < 0 ? 0 : 1;
                    if (r.owner is Animation && ((Animation)r.owner).playing == r.state) ((Animation)r.owner).playing = null;
                }
            }
        }

        static void Fire(Run r)
        {
            List<KeyValuePair<float, string>> ev = r.state.clip.events;
            while (r.next < ev.Count && ev[r.next].Key <= r.t + 1e-6f)
            {
                string m = ev[r.next++].Value;
                r.owner.gameObject.SendMessage(m);
            }
        }
    }
}
