// Stand-in for the Unity 4 engine, not the engine itself: written for this project from what the
// scripts in src/ call, with only those members and the few that the start (host/) needs to drive
// it. PlayerLoop calls the scripts frame by frame; the renderer only records what was drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine {

    public class Object {
        public string name;
        internal bool destroyed;

        public static Object FindObjectOfType (Type type) {
            return PlayerLoop.Components<Component> ().FirstOrDefault (type.IsInstanceOfType);
        }

        public static void DontDestroyOnLoad (Object target) {
            (target as GameObject ?? ((Component)target).gameObject).keep = true;
        }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator == (Object a, Object b) {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals (a, b);
        }

        public static bool operator != (Object a, Object b) => !(a == b);
        public override bool Equals (object o) => ReferenceEquals (this, o);
        public override int GetHashCode () => base.GetHashCode ();
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component> ();
        internal bool keep;

        public GameObject (string name) {
            this.name = name;
            PlayerLoop.objects.Add (this);
            AddComponent<Transform> ();
        }

        public static GameObject Find (string name) => PlayerLoop.objects.FirstOrDefault (g => g.name == name);

        public T AddComponent<T> () where T : Component, new () {
            T c = new T { name = name, gameObject = this };
            components.Add (c);
            PlayerLoop.Call (c, "Awake");
            return c;
        }

        public T GetComponent<T> () where T : Component => components.OfType<T> ().FirstOrDefault ();
        public Transform transform => GetComponent<Transform> ();
        public Renderer renderer => GetComponent<Renderer> ();
        public Collider collider => GetComponent<Collider> ();
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T> () where T : Component => gameObject.GetComponent<T> ();
        public T[] GetComponents<T> () where T : Component => gameObject.components.OfType<T> ().ToArray ();
        public Camera camera => GetComponent<Camera> ();
        public GUIText guiText => GetComponent<GUIText> ();
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;

        public void StartCoroutine (IEnumerator routine) {
            PlayerLoop.StartCoroutine (this, routine);
        }
    }

    public sealed class Transform : Component {
        public Vector3 position;
        private Quaternion rot = new Quaternion (0, 0, 0, 1);

        public Quaternion rotation { get => rot; set => rot = value.normalized; }

        // Turns in local space: the new turn comes before the current rotation.
        public void Rotate (Vector3 eulerAngles) {
            rotation = rotation * Quaternion.Euler (eulerAngles);
        }
    }

    /// <summary>
    /// The engine's player loop, run one frame at a time by the start, which registers a builder
    /// for each scene name.
    /// </summary>
    public static class PlayerLoop {
        internal static readonly List<GameObject> objects = new List<GameObject> ();
        private static readonly List<Routine> routines = new List<Routine> ();
        internal static string levelToLoad;

        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
        /// <summary>What the renderer was asked to draw in the last frame, in order.</summary>
        public static readonly List<(Rect rect, Texture texture)> drawn = new List<(Rect, Texture)> ();
        public static bool quit { get; internal set; }
        public static IReadOnlyList<GameObject> liveObjects => objects;

        private sealed class Routine {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
        }

        /// <summary>Destroys every object, the kept ones too, so that a new game can start.</summary>
        public static void Reset () {
            objects.ToList ().ForEach (Destroy);
            Application.loadedLevelName = null;
            levelToLoad = null;
            quit = false;
        }

        public static void Frame (params Touch[] touches) {
            Time.frameCount++;
            Input.touches = touches;
            if (touches.Length > 0) {
                Input.mousePosition = touches [touches.Length - 1].position;
            }
            drawn.Clear ();
            List<MonoBehaviour> scripts = Components<MonoBehaviour> ().Where (b => b.enabled).ToList ();
            foreach (MonoBehaviour b in scripts.Where (b => !b.started)) {
                b.started = true;
                Call (b, "Start");
            }
            scripts.ForEach (b => Call (b, "Update"));
            // A coroutine started or resumed in this frame waits for the next one.
            foreach (Routine r in routines.Where (r => r.frame < Time.frameCount).ToList ()) {
                Step (r);
            }
            scripts.ForEach (b => Call (b, "OnGUI"));
            scripts.ForEach (b => Call (b, "OnRenderObject"));
            if (levelToLoad != null) {
                Load ();
            }
        }

        internal static IEnumerable<T> Components<T> () where T : Component {
            return objects.SelectMany (g => g.components.OfType<T> ()).ToList ();
        }

        // Callbacks are found by name, whatever their access.
        internal static void Call (Component c, string name) {
            MethodInfo m = c.GetType ().GetMethod (name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            m?.Invoke (c, null);
        }

        internal static void StartCoroutine (MonoBehaviour owner, IEnumerator steps) {
            Routine r = new Routine { owner = owner, steps = steps };
            routines.Add (r);
            Step (r);
        }

        // Every yielded value waits one frame; a WWW is already done when it is yielded.
        private static void Step (Routine r) {
            r.frame = Time.frameCount;
            if (!r.steps.MoveNext ()) {
                routines.Remove (r);
            }
        }

        private static void Load () {
            string name = levelToLoad;
            levelToLoad = null;
            objects.Where (g => !g.keep).ToList ().ForEach (Destroy);
            Application.loadedLevelName = name;
            Time.levelLoadFrame = Time.frameCount;
            scenes [name] ();
        }

        private static void Destroy (GameObject g) {
            g.destroyed = true;
            g.components.ForEach (c => c.destroyed = true);
            objects.Remove (g);
            routines.RemoveAll (r => ReferenceEquals (r.owner.gameObject, g));
        }
    }

    public static class Time {
        internal static int levelLoadFrame;

        public static int frameCount { get; internal set; }
        /// <summary>
        /// Fixed at one sixtieth of a second, unlike in the engine, where it is the real time of
        /// the last frame; Time.time and timeSinceLevelLoad count frames in the same way.
        /// </summary>
        public static float deltaTime => 1 / 60f;
        public static float time => (float)(frameCount / 60.0);
        public static float timeSinceLevelLoad => (float)((frameCount - levelLoadFrame) / 60.0);
    }

    public static class Screen {
        public static int width;
        public static int height;
    }

    public enum TouchPhase { Began }

    public struct Touch {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input {
        public static Touch[] touches { get; internal set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static Vector3 mousePosition { get; internal set; }
    }

    public static class Random {
        /// <summary>
        /// The engine's float Range can also return max itself; NextDouble stops short of 1, so
        /// this stub never returns max.
        /// </summary>
        public static float Range (float min, float max) => min + (float)System.Random.Shared.NextDouble () * (max - min);
    }

    public static class Mathf {
        public const float PI = (float)Math.PI;

        public static float Lerp (float a, float b, float t) => a + (b - a) * Math.Clamp (t, 0f, 1f);
        public static float Sin (float f) => (float)Math.Sin (f);
        public static int Abs (int value) => Math.Abs (value);
        public static int RoundToInt (float f) => (int)Math.Round (f);
        public static int FloorToInt (float f) => (int)Math.Floor (f);
    }

    public static class Debug {
        public static void Log (object message) => Console.WriteLine (message);
        public static void LogError (object message) => Console.WriteLine ("Error: " + message);
    }

    public struct Vector2 {
        public float x, y;

        public Vector2 (float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3 (Vector2 v) => new Vector3 (v.x, v.y, 0);
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3 (float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3 ();

        public override string ToString () => string.Format (CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion (float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        // The engine's order: the turn about Z first, then about X, then about Y, in degrees.
        public static Quaternion Euler (float x, float y, float z) => Turn (0, 1, 0, y) * Turn (1, 0, 0, x) * Turn (0, 0, 1, z);
        public static Quaternion Euler (Vector3 euler) => Euler (euler.x, euler.y, euler.z);

        private static Quaternion Turn (float ax, float ay, float az, float degrees) {
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin (half);
            return new Quaternion (ax * s, ay * s, az * s, (float)Math.Cos (half));
        }

        public static Quaternion operator * (Quaternion a, Quaternion b) {
            return new Quaternion (a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                                   a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                                   a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                                   a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// <summary>The angles that Euler turns back into this rotation, each from 0 to 360.</summary>
        public Vector3 eulerAngles {
            get {
                double sinX = Math.Clamp (2 * (w * x - y * z), -1, 1);
                return new Vector3 (Degrees (Math.Asin (sinX)),
                                    Degrees (Math.Atan2 (2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
                                    Degrees (Math.Atan2 (2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
            }
        }

        private static float Degrees (double radians) {
            float d = (float)((radians * 180 / Math.PI + 360) % 360);
            return d >= 360 ? 0 : d;
        }

        // Takes the shorter way round, as q and -q are the same rotation.
        public static Quaternion Lerp (Quaternion a, Quaternion b, float t) {
            t = Math.Clamp (t, 0f, 1f);
            float s = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            return new Quaternion (a.x + (s * b.x - a.x) * t, a.y + (s * b.y - a.y) * t, a.z + (s * b.z - a.z) * t, a.w + (s * b.w - a.w) * t).normalized;
        }

        internal Quaternion normalized {
            get {
                float n = (float)Math.Sqrt (x * x + y * y + z * z + w * w);
                return new Quaternion (x / n, y / n, z / n, w / n);
            }
        }
    }

    public struct Color {
        public float r, g, b, a;

        public Color (float r, float g, float b) : this (r, g, b, 1) { }

        public Color (float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black => new Color (0, 0, 0);
        public static Color white => new Color (1, 1, 1);

        public static Color Lerp (Color p, Color q, float t) {
            t = Math.Clamp (t, 0f, 1f);
            return new Color (p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);
        }

        public static bool operator == (Color p, Color q) => p.r == q.r && p.g == q.g && p.b == q.b && p.a == q.a;
        public static bool operator != (Color p, Color q) => !(p == q);
        public override bool Equals (object o) => o is Color c && this == c;
        public override int GetHashCode () => (r, g, b, a).GetHashCode ();

        public override string ToString () => string.Format (CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32 {
        public byte r, g, b, a;

        public Color32 (byte r, byte g, byte b, byte a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color (Color32 c) => new Color (c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect (float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains (Vector3 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;

        public override string ToString () => string.Format (CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})", x, y, width, height);
    }

    public sealed class GUITexture : Behaviour {
        public Rect pixelInset;
        public Color color = new Color (0.5f, 0.5f, 0.5f, 0.5f);
        public Texture texture;

        // The inset is moved by the position, which counts in screen sizes.
        public bool HitTest (Vector3 screenPosition) {
            Rect r = pixelInset;
            r.x += transform.position.x * Screen.width;
            r.y += transform.position.y * Screen.height;
            return r.Contains (screenPosition);
        }
    }

    public sealed class GUIText : Behaviour {
        public string text = string.Empty;
        public int fontSize;
    }

    public sealed class Renderer : Component {
        public bool enabled = true;
    }

    /// <summary>A box of the given size around the transform position.</summary>
    public sealed class Collider : Component {
        public bool enabled = true;
        public Vector3 size = new Vector3 (1, 1, 1);

        // The distance along the ray to where it enters the box, or -1 when it misses.
        internal float Entry (Ray ray) {
            Vector3 c = transform.position;
            float[] o = { ray.origin.x - c.x, ray.origin.y - c.y, ray.origin.z - c.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] half = { size.x / 2, size.y / 2, size.z / 2 };
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++) {
                if (d [i] == 0) {
                    if (Math.Abs (o [i]) > half [i]) {
                        return -1;
                    }
                    continue;
                }
                float t1 = (-half [i] - o [i]) / d [i], t2 = (half [i] - o [i]) / d [i];
                near = Math.Max (near, Math.Min (t1, t2));
                far = Math.Min (far, Math.Max (t1, t2));
            }
            return near <= far ? near : -1;
        }
    }

    public sealed class Animation : Behaviour {
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Play sets the flag even though there are no clips here, and it stays set until Stop; in
        /// the engine an animation stops playing by itself when its clip ends.
        /// </summary>
        public void Play () => isPlaying = true;
        public void Stop () => isPlaying = false;
    }

    public sealed class Animator : Behaviour {
        public string stateName { get; private set; }

        public void Play (string stateName) => this.stateName = stateName;
    }

    public sealed class ParticleSystem : Component {
        public float startSize = 1;
        public Color startColor = Color.white;
        public bool isPlaying { get; private set; }

        public void Play () => isPlaying = true;
        public void Stop () => isPlaying = false;
    }

    public sealed class AudioClip : Object {
        public float length;
    }

    /// <summary>Plays nothing aloud: it keeps the time since Play until the clip's length has passed.</summary>
    public sealed class AudioSource : Behaviour {
        public AudioClip clip;
        private float playedAt = -1;

        public void Play () => playedAt = Time.time;
        public bool isPlaying => playedAt >= 0 && clip != null && Time.time - playedAt < clip.length;
        public float time => isPlaying ? Time.time - playedAt : 0;
    }

    public sealed class Camera : Behaviour {
        public float orthographicSize = 5;

        /// <summary>
        /// The engine gives the first enabled camera tagged MainCamera; this stub ignores tags and
        /// gives the first enabled camera of any kind.
        /// </summary>
        public static Camera main => PlayerLoop.Components<Camera> ().FirstOrDefault (c => c.enabled);

        // An orthographic camera: the ray starts at the world point under the screen point and
        // looks along +z.
        public Ray ScreenPointToRay (Vector3 p) {
            float unit = 2 * orthographicSize / Screen.height;
            Vector3 c = transform.position;
            // The camera's rotation is not applied, unlike in the engine: the ray always runs
            // along +z.
            return new Ray (new Vector3 (c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z), new Vector3 (0, 0, 1));
        }
    }

    public struct Ray {
        public Vector3 origin, direction;

        public Ray (Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit {
        public Collider collider;
    }

    public static class Physics {
        public static bool Raycast (Ray ray, out RaycastHit hit, float distance) {
            hit = new RaycastHit ();
            foreach (Collider c in PlayerLoop.Components<Collider> ().Where (c => c.enabled)) {
                float t = c.Entry (ray);
                if (t >= 0 && t <= distance) {
                    distance = t;
                    hit.collider = c;
                }
            }
            return hit.collider != null;
        }
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture {
        private readonly int width;
        private readonly Color[] pixels;

        /// <summary>The encoded image when it came from a WWW.</summary>
        public byte[] bytes { get; internal set; }

        public Texture2D (int width, int height) {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel (int x, int y, Color color) => pixels [y * width + x] = color;
        /// <summary>
        /// The index is not checked, so a pixel outside the texture throws or reads the wrong row;
        /// the engine clamps or repeats such coordinates according to the wrap mode.
        /// </summary>
        public Color GetPixel (int x, int y) => pixels [y * width + x];

        // The engine sends the pixels to the graphics card here; the recording renderer reads them
        // where they are.
        public void Apply () { }
    }

    public enum ScaleMode { StretchToFill }

    public static class GUI {
        public static void DrawTexture (Rect position, Texture image, ScaleMode scaleMode) => PlayerLoop.drawn.Add ((position, image));
    }

    public static class Graphics {
        public static void DrawTexture (Rect screenRect, Texture texture) => PlayerLoop.drawn.Add ((screenRect, texture));
    }

    public sealed class GUIStyle { }

    /// <summary>Fetches the address, through the http_proxy setting, before the caller goes on.</summary>
    public sealed class WWW {
        public string text { get; private set; }
        public Texture2D texture { get; private set; }
        public string error { get; private set; }

        public WWW (string url) {
            try {
                using (HttpClient client = new HttpClient ()) {
                    byte[] data = client.GetByteArrayAsync (url).Result;
                    text = Encoding.UTF8.GetString (data);
                    // The engine decodes PNG or JPEG data into a texture of the image's size; here
                    // the texture stays 1 x 1 and only keeps the raw bytes.
                    texture = new Texture2D (1, 1) { bytes = data };
                }
            } catch (AggregateException e) {
                error = e.InnerException.Message;
            }
        }
    }

    public enum SystemLanguage { English, Japanese, Unknown }

    public static class Application {
        public static string loadedLevelName { get; internal set; }

        public static SystemLanguage systemLanguage {
            get {
                // The engine has a value for each of many languages; this stub knows only Japanese
                // and English and gives Unknown for any other.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) {
                case "ja": return SystemLanguage.Japanese;
                case "en": return SystemLanguage.English;
                default: return SystemLanguage.Unknown;
                }
            }
        }

        public static void LoadLevel (string name) => PlayerLoop.levelToLoad = name;
        /// <summary>
        /// The engine ends the player; here only the flag is set, and the frames stop only because
        /// the start checks quit.
        /// </summary>
        public static void Quit () => PlayerLoop.quit = true;
        // There is no browser here.
        public static void OpenURL (string url) => Console.WriteLine ("OpenURL " + url);
    }

    public static class SystemInfo {
        public static string deviceModel => RuntimeInformation.RuntimeIdentifier;
        public static string deviceName => Environment.MachineName;
        public static string graphicsDeviceName => "recording renderer (engine stand-in)";
        public static string graphicsDeviceVendor => "stubs/";
        /// <summary>
        /// Always 0 here, whereas the engine reports the graphics memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize => 0;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString ();
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo ().TotalAvailableMemoryBytes >> 20);
    }
}
