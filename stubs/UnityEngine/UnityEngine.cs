// Stand-in for the Unity engine: not Unity, only the types and members that the game's code in src/
// calls, each doing the plain work it needs (a scene of live objects, a frame loop, a perspective
// camera, ray casts over box colliders, touch input set by the host, recorded sounds and addresses).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public Vector3 normalized { get { float m = magnitude; return m > 0 ? this * (1 / m) : this; } }
        public override string ToString() { return "(" + x.ToString("f2") + ", " + y.ToString("f2") + ", " + z.ToString("f2") + ")"; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum CursorMode { Auto, ForceSoftware }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { UpArrow, DownArrow, RightArrow, LeftArrow, RightControl, LeftControl, RightAlt, LeftAlt }

    public class Object
    {
        public string name;
        /// <summary>The object leaves the scene at once: Find, Raycast and the frame loop no longer see it.</summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            // Unity removes only the component when given one, and it waits until the end of the
            // frame to do so; here the whole GameObject leaves the scene at once.
            if (go == null && obj is Component) go = ((Component)obj).gameObject;
            if (go != null) GameObject.live.Remove(go);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        public bool isStatic;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            live.Add(this);
        }

        /// <summary>The number of objects in the scene.</summary>
        public static int CountLive { get { return live.Count; } }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in live)
                if (go.name == name) return go;
            return null;
        }

        void Attach(Component c) { c.gameObject = this; c.name = name; components.Add(c); }

        /// <summary>Awake of a MonoBehaviour runs here, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            // A TextMesh comes with the MeshRenderer that draws it.
            if (c is TextMesh && GetComponent<MeshRenderer>() == null) AddComponent<MeshRenderer>();
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) mb.Call("Awake");
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components)
                if (c is T) return (T)c;
            return null;
        }

        internal List<Component> Components { get { return components; } }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 eulerAngles;
        public void Rotate(Vector3 euler)
        {
            // This adds the angles axis by axis. Unity instead composes the rotation about the
            // object's local axes.
            eulerAngles = new Vector3((eulerAngles.x + euler.x) % 360, (eulerAngles.y + euler.y) % 360, (eulerAngles.z + euler.z) % 360);
        }
    }

    public class Behaviour : Component { }

    /// <summary>Awake runs in AddComponent, Start before the first Update, Update once a frame (see Frames).</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal void Call(string method)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // As the engine does, an exception in a message is logged and the frame goes on.
            try { if (m != null) m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.Log(GetType().Name + "." + method + ": " + e.InnerException); }
        }
    }

    /// <summary>The frame loop that the host drives: each Step is one frame.</summary>
    public static class Frames
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double last = -1;

        public static void Step()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = last < 0 ? 0 : (float)(now - last);
            last = now;
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.live.ToArray())
                foreach (Component c in go.Components)
                    if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
            foreach (MonoBehaviour mb in behaviours)
                if (!mb.started) { mb.started = true; mb.Call("Start"); }
            foreach (MonoBehaviour mb in behaviours)
                if (GameObject.live.Contains(mb.gameObject)) mb.Call("Update");
            Input.NextFrame();
        }
    }

    public static class Time
    {
        /// <summary>The real time in seconds since the last frame.</summary>
        public static float deltaTime;
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>Touches are set by the host; mouse and keyboard answer "not pressed".</summary>
    public static class Input
    {
        static Touch touch;
        static bool touching, ending;
        public static Vector3 mousePosition;
        public static int touchCount { get { return touching ? 1 : 0; } }
        /// <summary>
        /// The index is ignored here and the one touch is always returned. In Unity, an index at or
        /// beyond touchCount is an error.
        /// </summary>
        public static Touch GetTouch(int index) { return touch; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }

        /// <summary>A touch begins at the screen point: Began for one frame, then Stationary.</summary>
        public static void BeginTouch(Vector2 position)
        {
            touch = new Touch { phase = TouchPhase.Began, position = position };
            touching = true;
        }

        /// <summary>The touch ends on the next frame: Ended for that one frame, then gone.</summary>
        public static void EndTouch() { ending = true; }

        internal static void NextFrame()
        {
            if (!touching) return;
            if (touch.phase == TouchPhase.Ended) { touching = false; return; }
            if (ending) { touch.phase = TouchPhase.Ended; ending = false; }
            else touch.phase = TouchPhase.Stationary;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, settable fields here. In Unity, Screen.width and Screen.height are
        /// read-only and follow the real window.
        /// </summary>
        public static int width = 800;
        public static int height = 600;
    }

    /// <summary>Perspective, field of view 60, looking along +z from its transform's position.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic;
        public CameraClearFlags clearFlags;
        public Color32 backgroundColor;
        public float fieldOfView = 60;

        public static Camera main
        {
            get
            {
                // The camera is found by its object name here. Unity returns the first enabled
                // camera tagged MainCamera.
                GameObject go = GameObject.Find("Main Camera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        float Scale() { return (Screen.height / 2f) / (float)Math.Tan(fieldOfView * Math.PI / 360); }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Unlike Unity, this ignores the camera's rotation and its orthographic flag. For
            // example, a point 10 ahead and 1 to the right maps to 400 + 0.1 × 519.6, about 452.
            Vector3 d = position - transform.position;
            float s = Scale();
            return new Vector3(Screen.width / 2f + d.x / d.z * s, Screen.height / 2f + d.y / d.z * s, d.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float s = Scale();
            // As in WorldToScreenPoint, the camera's rotation and orthographic flag are ignored,
            // unlike in Unity.
            return new Ray(transform.position, new Vector3((position.x - Screen.width / 2f) / s, (position.y - Screen.height / 2f) / s, 1));
        }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        /// <summary>The nearest live BoxCollider (size times localScale, centred on position) that the ray hits.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            // Unlike Unity, this ignores box rotation and BoxCollider.center. A ray that starts
            // inside a box hits it at distance 0, where Unity reports no hit.
            foreach (GameObject go in GameObject.live)
            {
                BoxCollider box = go.GetComponent<BoxCollider>();
                if (box == null) continue;
                Vector3 p = go.transform.position, s = go.transform.localScale;
                float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
                float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
                float[] c = { p.x, p.y, p.z };
                float[] h = { Math.Abs(box.size.x * s.x) / 2, Math.Abs(box.size.y * s.y) / 2, Math.Abs(box.size.z * s.z) / 2 };
                float tMin = 0, tMax = float.MaxValue;
                bool hit = true;
                for (int i = 0; i < 3 && hit; i++)
                {
                    if (Math.Abs(d[i]) < 1e-9f)
                    {
                        hit = Math.Abs(o[i] - c[i]) <= h[i];
                        continue;
                    }
                    float t1 = (c[i] - h[i] - o[i]) / d[i], t2 = (c[i] + h[i] - o[i]) / d[i];
                    tMin = Math.Max(tMin, Math.Min(t1, t2));
                    tMax = Math.Min(tMax, Math.Max(t1, t2));
                    hit = tMin <= tMax;
                }
                if (hit && tMin < best)
                {
                    best = tMin;
                    hitInfo.collider = box;
                    hitInfo.distance = tMin;
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;
        /// <summary>
        /// This is empty, so no normals are computed. Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Shader : Object
    {
        public Shader() { }
        public Shader(string name) { this.name = name; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public byte[] bytes;
        /// <summary>
        /// The width and height are ignored here.
        /// </summary>
        public Texture2D(int width, int height) { }
        /// <summary>Keeps the bytes; false for null or empty data.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity decodes PNG or JPG data and returns false for anything else. Here, any
            // non-empty bytes are kept without decoding.
            if (data == null || data.Length == 0) return false;
            bytes = data;
            return true;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color32 color = new Color32(255, 255, 255, 255);
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A font carries the material its glyphs are drawn with.</summary>
    public class Font : Object
    {
        public readonly Material material = new Material(new Shader("Font"));
    }

    public class TextMesh : Component
    {
        public string text;
        public Color32 color;
        public int fontSize;
        public FontStyle fontStyle;
        public Font font;
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            // Unity returns the built-in asset at that path. Here it is a new empty object named
            // by the path.
            return new T { name = path };
        }
    }

    public static class Cursor
    {
        /// <summary>
        /// This does nothing, whereas Unity changes the cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public class AudioClip : Object
    {
        public float[] data;
        public int frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples * channels], frequency = frequency };
        }
        public bool SetData(float[] samples, int offsetSamples)
        {
            Array.Copy(samples, 0, data, offsetSamples, Math.Min(samples.Length, data.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>The names of the clips played, in order.</summary>
        public static readonly List<string> played = new List<string>();
        /// <summary>
        /// No sound plays and no object is created. Unity plays the clip through a temporary
        /// GameObject with an AudioSource.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { played.Add(clip.name); }
    }

    public static class Application
    {
        public static string persistentDataPath = ".";
        public static string dataPath = ".";
        /// <summary>Set by Quit; the host's loop ends on it.</summary>
        public static bool quitRequested;
        /// <summary>The addresses opened, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// Unity closes the player and opens the address. Here, Quit only sets the flag and OpenURL
        /// only records the address.
        /// </summary>
        public static void Quit() { quitRequested = true; }
        public static void OpenURL(string url) { openedURLs.Add(url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }
}
