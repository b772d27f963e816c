// A stand-in of Unity, not Unity itself: only the members that the game's scripts and the example call,
// behaving as the scripts rely on (life cycle, active objects, Find, Instantiate, coroutines, scenes).
// UnityHost at the end is not Unity API: it is what the host program does in the engine's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        public string name;
        internal bool destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals here is plain reference identity, so a destroyed object is not Equal to null,
        /// unlike Unity, whose Equals treats it as null just as == does.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction happens at once here, OnDestroy included, and the object equals null
        /// straight away; Unity delays Destroy until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject g)
            {
                foreach (var c in g.transform.children.ToArray()) Destroy(c.gameObject);
                foreach (var m in g.components.OfType<MonoBehaviour>().ToArray()) Destroy(m);
                g.Detach();
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour m && m.awoken) m.Call("OnDestroy");
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? ((Component)target).gameObject;
            g.Detach();
            g.scene = SceneManager.kept;
            g.scene.roots.Add(g);
        }

        // Copies the object with its children and components; references inside the copy point to the copy.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, parent, map);
            foreach (var n in map.Values.OfType<Component>().Where(n => !(n is Transform)))
                for (var t = n.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(n);
                        if (v is Object o && map.TryGetValue(o, out var to)) f.SetValue(n, to);
                        else if (v is UnityEvent e) f.SetValue(n, e.Copy(map));
                    }
            copy.name += "(Clone)";
            if (copy.activeInHierarchy) copy.Awaken();
            return copy;
        }

        static GameObject Copy(GameObject o, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(o.name) { activeSelf = o.activeSelf };
            g.transform.parent = parent;
            map[o] = g;
            map[o.transform] = g.transform;
            foreach (var c in o.components.Skip(1))
            {
                var n = (Component)c.MemberwiseClone();
                if (n is MonoBehaviour m) m.awoken = m.started = false;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (var c in o.transform.children) Copy(c.gameObject, g.transform, map);
            return g;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene = SceneManager.current;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            // Each new object gets a RectTransform here, unlike Unity, which gives a plain
            // Transform to objects made with this constructor.
            Add(new RectTransform());
            scene.roots.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (!was && activeInHierarchy) Awaken();
        }

        // Awake once and OnEnable on each activation, for this object and its active children.
        internal void Awaken()
        {
            if (SceneManager.building) return;
            foreach (var m in components.OfType<MonoBehaviour>().ToArray()) m.Enable();
            foreach (var c in transform.children.ToArray()) if (c.gameObject.activeSelf) c.gameObject.Awaken();
        }

        internal void Detach()
        {
            if (transform.parent != null) transform.parent.children.Remove(transform);
            else scene.roots.Remove(this);
        }

        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = Add(new T());
            // Unity's serializer leaves no serialized string null.
            foreach (var f in typeof(T).GetFields(All | BindingFlags.DeclaredOnly))
                if (f.FieldType == typeof(string) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) f.SetValue(c, "");
            if (c is MonoBehaviour m && activeInHierarchy && !SceneManager.building) m.Enable();
            return c;
        }

        T Add<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>
        /// Only whole names are matched here; Unity treats a name containing '/' as a path through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => SceneManager.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.Tree().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                gameObject.Detach();
                parentTransform = value;
                // A null parent throws here, unlike Unity, where setting parent to null makes the
                // object a root of its scene.
                value.children.Add(this);
            }
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // A child by name, active or not; a path of names joined by '/' goes deeper.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var n in path.Split('/'))
                if ((t = t.children.Find(c => c.gameObject.name == n)) == null) return null;
            return t;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Rect { public Vector2 size; }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// The rect size always equals sizeDelta here; in Unity it also depends on the anchors and
        /// equals sizeDelta only when they coincide.
        /// </summary>
        public Rect rect => new Rect { size = sizeDelta };
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        public bool enabled = true;//false: no Update; coroutines and events go on, as in Unity

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            Call("OnEnable");
        }

        // Runs a message such as Start; like Unity, an exception is logged and the frame goes on.
        internal void Call(string message)
        {
            try { GetType().GetMethod(message, All, Type.EmptyTypes)?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        public void StartCoroutine(string methodName) => StartCoroutine((IEnumerator)GetType().GetMethod(methodName, All).Invoke(this, null));

        public void StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            if (c.Step()) Coroutine.running.Add(c);
        }
    }

    public class Coroutine
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        float until;

        internal bool Step()
        {
            if (!routine.MoveNext()) return false;
            if (routine.Current is WaitForSeconds w) until = Time.time + w.seconds;
            return true;
        }

        bool Ready() => routine.Current switch
        {
            WaitForSeconds _ => Time.time >= until,
            WaitUntil u => u.predicate(),
            AsyncOperation a => a.isDone,
            _ => true,
        };

        // A coroutine stops with its object.
        internal static void Tick()
        {
            foreach (var c in running.ToArray())
                try
                {
                    if (c.owner == null || !c.owner.gameObject.activeInHierarchy || (c.Ready() && !c.Step())) running.Remove(c);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    running.Remove(c);
                }
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitUntil : YieldInstruction
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress;
        public bool isDone;
        public bool allowSceneActivation = true;
        public event Action<AsyncOperation> completed;
        internal Action activate;

        // Climbs to 0.9 over frames, waits there while activation is held, then activates and completes.
        internal void Tick()
        {
            if (progress < 0.9f)
                progress = Math.Min(0.9f, progress + 0.3f);
            else if (allowSceneActivation)
            {
                SceneManager.operations.Remove(this);
                activate?.Invoke();
                progress = 1;
                isDone = true;
                completed?.Invoke(this);
            }
        }
    }

    public class Sprite : Object { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color green => new Color(0, 1, 0);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public class AudioSource : Component
    {
        public bool mute;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets the flag here and plays no sound.
        /// </summary>
        public void Play() { isPlaying = true; }
    }

    public static class Time
    {
        public static float deltaTime, time;
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Mathf
    {
        /// <summary>
        /// Math.Clamp throws when min exceeds max, unlike Unity's Mathf.Clamp, which never throws.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        public static int Range(int min, int max) => rng.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // Not Unity: the host's part. Registers how a named scene is made, presses a key, runs one frame.
    public static class UnityHost
    {
        public static void AddScene(string name, Action make) => SceneManager.makers[name] = make;

        public static void Press(KeyCode key) => Input.next.Add(key);

        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds;
            Time.time += seconds;
            (Input.down, Input.next) = (Input.next, new HashSet<KeyCode>());
            var live = SceneManager.All().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            bool Live(MonoBehaviour m) => m != null && m.gameObject.activeInHierarchy;
            foreach (var m in live.Where(m => !m.started))
                if (Live(m))
                {
                    m.started = true;
                    m.Call("Start");
                }
            foreach (var m in live) if (Live(m) && m.started && m.enabled) m.Call("Update");
            Coroutine.Tick();
            foreach (var op in SceneManager.operations.ToArray())
                try { op.Tick(); }
                catch (Exception e) { Debug.Log(e); }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }

        // For Instantiate: a listener bound to an object inside the copy follows to the copy's, as a persistent listener does.
        internal UnityEvent Copy(Dictionary<Object, Object> map) => new UnityEvent
        {
            calls = calls.Select(c => c.Target is Object o && map.TryGetValue(o, out var to)
                ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), to, c.Method) : c).ToList()
        };
    }
}

namespace UnityEngine.UI
{
    public class Text : Component { public string text = ""; }

    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Button : Component
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        public string name;
        internal readonly List<GameObject> roots = new List<GameObject>();
        public GameObject[] GetRootGameObjects() => roots.ToArray();
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> makers = new Dictionary<string, Action>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static readonly Scene kept = new Scene { name = "DontDestroyOnLoad" };
        static readonly List<Scene> loaded = new List<Scene>();
        // The active scene, or the one being made: new objects go there.
        internal static Scene current;
        internal static bool building;

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => loaded[index];
        /// <summary>
        /// An unloaded name gives null here because Scene is a class; Unity returns an invalid
        /// Scene struct instead.
        /// </summary>
        public static Scene GetSceneByName(string name) => loaded.Find(s => s.name == name);
        public static void SetActiveScene(Scene scene) => current = scene;

        public static void LoadScene(string name)
        {
            foreach (var s in loaded.ToArray()) Unload(s);
            current = null;
            Make(name);
        }

        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation { activate = () => Make(name) };
            operations.Add(op);
            return op;
        }

        // Destroys the scene's objects now; the operation completes a frame later.
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            Unload(scene);
            var op = new AsyncOperation { progress = 0.9f };
            operations.Add(op);
            return op;
        }

        static void Unload(Scene scene)
        {
            loaded.Remove(scene);
            foreach (var g in scene.roots.ToArray()) Object.Destroy(g);
        }

        // Makes all the scene's objects and fields first, then wakes the active ones, as scene loading does.
        static void Make(string name)
        {
            var s = new Scene { name = name };
            var active = current;
            loaded.Add(s);
            current = s;
            building = true;
            makers[name]();
            building = false;
            current = active ?? s;
            foreach (var g in s.roots.ToArray()) if (g.activeSelf) g.Awaken();
        }

        internal static IEnumerable<GameObject> All() => loaded.Append(kept).SelectMany(s => s.roots.ToArray()).SelectMany(g => g.Tree());
    }
}
