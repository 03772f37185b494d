// Stand-in for the Unity engine: not Unity. It holds only the members that src/ and example/ call,
// and runs them for real in a frame loop that the host drives (Engine.Frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Quaternion
    {
        public static Quaternion identity;
    }

    public struct Rect
    {
        public float width, height;
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        /// <summary>
        /// Gives #RRGGBB hex without alpha, where Unity prints RGBA(r, g, b, a).
        /// </summary>
        public override string ToString() => $"#{r:X2}{g:X2}{b:X2}";
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();

        // Clones the object with its children and components, as a new root of the scene.
        public static GameObject Instantiate(GameObject original, Vector2 position, Quaternion rotation)
        {
            GameObject clone = Clone(original);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            foreach (MonoBehaviour b in clone.GetComponentsInChildren<MonoBehaviour>()) Engine.Send(b, "Awake");
            return clone;
        }

        static GameObject Clone(GameObject original)
        {
            GameObject go = new GameObject(original.name);
            go.SetActive(original.activeSelf);
            go.transform.localScale = original.transform.localScale;
            // Components are shallow copies: a field pointing at another object in the copied
            // hierarchy still points at the original, whereas Unity repoints it to the copy.
            foreach (Component c in original.components.Where(c => !(c is Transform))) go.Add(c.Copy());
            foreach (Transform child in original.transform.children) Clone(child.gameObject).transform.SetParent(go.transform);
            return go;
        }

        /// <summary>
        /// Marks the object and its descendants destroyed at once, where Unity waits until the end
        /// of the frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            foreach (Transform t in obj.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.destroyed = true;
                t.gameObject.components.ForEach(c => c.destroyed = true);
            }
            Engine.roots.Remove(obj);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.roots.Add(this);
        }

        internal void Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Add(c);
            Engine.Send(c, "Awake");
            return c;
        }

        /// <summary>
        /// Only sets the flag; Unity would also send OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        // Depth first, this object first; the children of inactive objects only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            IEnumerable<T> all = components.OfType<T>();
            foreach (Transform child in transform.children)
            {
                if (includeInactive || child.gameObject.activeSelf) all = all.Concat(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return all.ToArray();
        }

        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(go => go.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        public Vector2 position;
        public Vector2 localScale = new Vector2(1, 1);
        internal List<Transform> children = new List<Transform>();

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent)
        {
            Engine.roots.Remove(gameObject);
            parent.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) { Engine.Step(this, routine); }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Sprite : Object
    {
        public Rect rect;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Camera : Component
    {
        public static Camera main;
        public float orthographicSize = 5;

        /// <summary>
        /// The last camera constructed becomes Camera.main, whereas Unity picks the camera tagged
        /// MainCamera.
        /// </summary>
        public Camera() { main = this; }

        // The camera looks at the world origin: the screen centre.
        float PixelsPerUnit => Screen.height / (2f * orthographicSize);

        public Vector2 WorldToScreenPoint(Vector2 p) => new Vector2(p.x * PixelsPerUnit + Screen.width / 2f, p.y * PixelsPerUnit + Screen.height / 2f);

        public Vector2 ScreenToWorldPoint(Vector2 p) => new Vector2((p.x - Screen.width / 2f) / PixelsPerUnit, (p.y - Screen.height / 2f) / PixelsPerUnit);
    }

    public static class Screen
    {
        public static int width, height;
    }

    public static class Application
    {
        public static int targetFrameRate;
    }

    public static class Input
    {
        internal static bool down, up;

        /// <summary>
        /// The button index is ignored; Unity tells left, right and middle apart.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => down;

        public static bool GetMouseButtonUp(int button) => up;
    }

    public static class Random
    {
        static System.Random rnd = new System.Random();

        public static int Range(int min, int max) => rnd.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }

    public static class Resources
    {
        // Text files under the game's Resources folder, copied beside the build.
        public static Object Load(string path)
        {
            // Reads only a .txt file beside the build and always returns a TextAsset; Unity loads
            // any asset type from the packed Resources.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? new TextAsset { text = File.ReadAllText(file) } : null;
        }
    }

    public static class PlayerPrefs
    {
        // The file the prefs are kept in: a setting.
        public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        static Dictionary<string, int> Read() => File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(kv => kv[0], kv => int.Parse(kv[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key) => Read().TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(path, prefs.Select(kv => kv.Key + "=" + kv.Value));
        }
    }

    // The player loop, driven by the host one frame at a time on a clock of 1/60 s a frame.
    public static class Engine
    {
        public const float DELTA = 1f / 60f;
        internal static List<GameObject> roots = new List<GameObject>();
        static List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        internal static List<Action> tweens = new List<Action>();
        static float time;
        static GameObject hover;
        internal static string sceneToLoad;

        // Active objects, roots first, then their active children.
        internal static IEnumerable<GameObject> Active() => Roots().SelectMany(go => go.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);

        public static IEnumerable<GameObject> Roots() => roots.Where(go => go.activeSelf).ToArray();

        // One frame: the pointer moves onto 'point' (null: it stays), and is pressed or released.
        public static void Frame(GameObject point = null, bool press = false, bool release = false)
        {
            Input.down = press;
            Input.up = release;
            List<MonoBehaviour> behaviours = Active().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            if (point != null && point != hover) Receive(hover = point, "OnMouseEnter");
            if (press && hover != null) Receive(hover, "OnMouseDown");
            foreach (MonoBehaviour b in behaviours.Where(b => !b.destroyed)) Send(b, "Update");

            var due = routines.Where(r => r.at <= time + 0.0001f).ToList();
            routines.RemoveAll(due.Contains);
            foreach (var r in due.Where(r => !r.owner.destroyed)) Step(r.owner, r.routine);
            tweens.ToList().ForEach(t => t());
            time += DELTA;

            if (sceneToLoad != null)
            {
                roots.ToList().ForEach(Object.Destroy);
                routines.Clear();
                tweens.Clear();
                hover = null;
                string scene = sceneToLoad;
                sceneToLoad = null;
                SceneManagement.SceneManager.scenes[scene]();
            }
        }

        static void Receive(GameObject go, string message)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) Send(b, message);
        }

        // Calls a script's message method, as Unity does by name; an exception is logged and the frame goes on.
        internal static void Send(Component c, string message)
        {
            MethodInfo m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                // Any yielded value other than WaitForSeconds resumes on the next frame. That
                // includes an IEnumerator, which Unity would first run as a nested coroutine.
                if (routine.MoveNext()) routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
            catch (Exception e) { Debug.Log(e); }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The host registers how each scene is built.
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        // The scene is built again once the current frame ends.
        public static void LoadScene(string sceneName) { Engine.sceneToLoad = sceneName; }
    }
}
