// Stands in for Unity's engine: the player loop, scenes, time, input, triggers and the host settings.
// EngineHost is the stand-in's own face toward the example host and the tests; no script in src/ calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Every frame moves time on by this fixed step. Unity instead measures the real time that
        /// passed between frames, so Time.deltaTime varies there.
        /// </summary>
        public static float DeltaTime = 1f / 60f;
        public static bool Playing = true;
        public static bool Editor;
        public static string DataPath = ".";
        public static int ScreenWidth = 1024, ScreenHeight = 768;
        public static Vector3 MousePosition;
        public static int FrameCount { get; private set; }
        public static float Now { get; private set; }

        static readonly Dictionary<int, (string name, Action build)> Scenes = new Dictionary<int, (string, Action)>();
        static readonly List<GameObject> Live = new List<GameObject>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly HashSet<(Collider, Collider)> Touching = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static List<GameObject> built;
        static int? pendingLoad;
        static AsyncOperation loading;
        internal static Scene ActiveScene;

        public static void AddScene(int buildIndex, string name, Action build) => Scenes[buildIndex] = (name, build);

        /// <summary>Forgets every scene, object and key, and sets time back to 0.</summary>
        public static void Reset()
        {
            Unload();
            Scenes.Clear(); held.Clear(); down.Clear();
            FrameCount = 0; Now = 0; Playing = true; Editor = false;
            ActiveScene = new Scene(0, "");
        }

        static void Unload()
        {
            foreach (GameObject go in Live.ToList()) DestroyNow(go);
            Live.Clear(); DestroyQueue.Clear(); Touching.Clear();
            pendingLoad = null; loading = null;
        }

        public static IEnumerable<GameObject> Objects => Live.Where(g => !g.destroyed);

        /// <summary>Keeps a built object out of the scene, as a prefab asset, for Instantiate to copy.</summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (GameObject g in Tree(go)) { Live.Remove(g); g.prefab = true; }
            return go;
        }

        /// <summary>Destroys the last scene's objects, builds the scene, then Awake and OnEnable on every script.</summary>
        public static void LoadScene(int buildIndex)
        {
            Unload();
            var scene = Scenes[buildIndex];
            ActiveScene = new Scene(buildIndex, scene.name);
            built = new List<GameObject>();
            try { scene.build(); }
            finally
            {
                var made = built;
                built = null;
                foreach (GameObject g in made) foreach (Component c in g.components) Serializer.FillUnset(c);
                Wake(made.Where(g => !g.prefab && (g.transform.parent == null || !made.Contains(g.transform.parent.gameObject))));
            }
        }

        /// <summary>Holds these keys (none: all released) for one frame and runs it.</summary>
        public static void Frame(params KeyCode[] keys)
        {
            var now = new HashSet<KeyCode>(keys);
            down = new HashSet<KeyCode>(now.Where(k => !held.Contains(k)));
            held = now;
            FrameCount++;
            List<MonoBehaviour> scripts = Running();
            foreach (MonoBehaviour b in scripts)
                if (!b.started && Runs(b)) { b.started = true; Send(b, "Start"); }
            foreach (MonoBehaviour b in scripts) if (b.started && Runs(b)) Send(b, "Update");
            foreach (MonoBehaviour b in scripts)
                foreach (Routine r in b.coroutines.ToList())
                    if (r.Frame < FrameCount && b.coroutines.Contains(r) && Runs(b) && !Step(b, r)) b.coroutines.Remove(r);
            foreach (MonoBehaviour b in scripts) if (b.started && Runs(b)) Send(b, "LateUpdate");
            CheckTriggers();
            foreach (MonoBehaviour b in scripts)
                if (Runs(b) && b.GetComponent<Camera>() != null) Send(b, "OnRenderImage", new RenderTexture(), new RenderTexture());
            foreach (Object o in DestroyQueue.ToList()) DestroyNow(o);
            DestroyQueue.Clear();
            if (loading != null && !loading.isDone)
            {
                // Progress grows by half of each frame's step. With the default 1/60 step, that is
                // 0.5/60 per frame, so 0.9 is reached after 108 frames (1.8 seconds), whatever the
                // scene holds. Unity's progress follows the real loading work.
                loading.progress = Mathf.Min(0.9f, loading.progress + 0.5f * DeltaTime);
                if (loading.progress >= 0.9f && loading.allowSceneActivation)
                {
                    loading.progress = 1; loading.isDone = true;
                    pendingLoad = loading.sceneIndex;
                }
            }
            if (pendingLoad.HasValue) LoadScene(pendingLoad.Value);
            Now += DeltaTime;
        }

        public static void Frames(int count, params KeyCode[] keys)
        {
            for (int i = 0; i < count; i++) Frame(keys);
        }

        /// <summary>Whether the script's Start has run; a scene loaded at the end of a frame starts on the next.</summary>
        public static bool Started(MonoBehaviour b) => b.started;

        static bool Step(MonoBehaviour b, Routine r)
        {
            try { return r.Body.MoveNext(); }
            catch (Exception e) { Log(b, e); return false; }
        }

        static List<MonoBehaviour> Running() =>
            Live.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static bool Runs(Behaviour b) => !b.destroyed && b.isEnabled && b.gameObject.activeInHierarchy;

        static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
                foreach (GameObject g in Tree(child.gameObject)) yield return g;
        }

        internal static bool KeyHeld(KeyCode k) => held.Contains(k);
        internal static bool KeyDown(KeyCode k) => down.Contains(k);

        internal static void Enter(GameObject go)
        {
            foreach (GameObject g in Tree(go))
            {
                Live.Add(g);
                built?.Add(g);
            }
            Wake(go);
        }

        internal static void Added(Component c)
        {
            if (built == null && !c.gameObject.prefab && c is Behaviour b && c.gameObject.activeInHierarchy) Wake(new List<Behaviour> { b });
        }

        internal static void Wake(GameObject go)
        {
            if (built == null && !go.prefab) Wake(new[] { go });
        }

        static void Wake(IEnumerable<GameObject> roots) =>
            Wake(roots.SelectMany(Tree).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).ToList());

        static void Wake(List<Behaviour> scripts)
        {
            foreach (Behaviour b in scripts)
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            foreach (Behaviour b in scripts) if (b.isEnabled && !b.destroyed) Send(b, "OnEnable");
        }

        internal static GameObject Find(string name) => Live.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.name == name);

        internal static void QueueDestroy(Object o) => DestroyQueue.Add(o);

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                foreach (GameObject g in Tree(go).ToList())
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                    Live.Remove(g);
                }
                go.transform.SetParent(null);
            }
            else if (o is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static MethodInfo Method(Type type, string name)
        {
            if (Methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return Methods[(type, name)] = m;
        }

        /// <summary>Calls a message by name, public or private; in edit mode only on [ExecuteInEditMode] scripts.</summary>
        internal static void Send(Behaviour b, string message, params object[] args)
        {
            if (!Playing && !b.GetType().IsDefined(typeof(ExecuteInEditMode), true)) return;
            MethodInfo m = Method(b.GetType(), message);
            if (m == null || m.GetParameters().Length != args.Length) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Log(b, e.InnerException); }
        }

        /// <summary>Like Unity, the loop logs what a script threw and goes on.</summary>
        static void Log(Behaviour b, Exception e)
        {
            Console.Error.WriteLine($"{e.GetType().Name} in {b.GetType().Name} on {b.name}: {e.Message}");
        }

        /// <summary>Each frame, two colliders on active objects, one a trigger, that begin to overlap as boxes.</summary>
        static void CheckTriggers()
        {
            var colliders = Live.Where(g => g.activeInHierarchy && !g.destroyed)
                .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // Each collider's shape and size are ignored here: it counts as a box centred
                    // on its transform's position, sized by its localScale. No Rigidbody is needed
                    // either. Unity uses the collider's own shape and sends trigger messages only
                    // when one of the two objects has a Rigidbody. Example: two unit-scaled
                    // objects touch only when their centres are less than 1 apart on every axis.
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger) || !Overlap(a.transform, b.transform)) continue;
                    now.Add((a, b));
                    if (Touching.Contains((a, b))) continue;
                    // Only OnTriggerEnter is ever sent. Unity also sends OnTriggerStay while the
                    // colliders keep overlapping and OnTriggerExit when they part.
                    foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList()) if (Runs(m)) Send(m, "OnTriggerEnter", b);
                    foreach (MonoBehaviour m in b.gameObject.components.OfType<MonoBehaviour>().ToList()) if (Runs(m)) Send(m, "OnTriggerEnter", a);
                }
            Touching.Clear();
            Touching.UnionWith(now);
        }

        static bool Overlap(Transform a, Transform b) =>
            Mathf.Abs(a.position.x - b.position.x) < (Mathf.Abs(a.localScale.x) + Mathf.Abs(b.localScale.x)) / 2 &&
            Mathf.Abs(a.position.y - b.position.y) < (Mathf.Abs(a.localScale.y) + Mathf.Abs(b.localScale.y)) / 2 &&
            Mathf.Abs(a.position.z - b.position.z) < (Mathf.Abs(a.localScale.z) + Mathf.Abs(b.localScale.z)) / 2;

        internal static void Load(int index) => pendingLoad = index;

        internal static AsyncOperation LoadAsync(int index) => loading = new AsyncOperation { sceneIndex = index };
    }

    public static class Time
    {
        public static float deltaTime => EngineHost.DeltaTime;
        public static float time => EngineHost.Now;
    }

    public static class Application
    {
        public static bool isPlaying => EngineHost.Playing;
        public static bool isEditor => EngineHost.Editor;
        public static string dataPath => EngineHost.DataPath;
    }

    public static class Screen
    {
        public static int width => EngineHost.ScreenWidth;
        public static int height => EngineHost.ScreenHeight;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum KeyCode
    {
        Space, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, R, X, Z, UpArrow, DownArrow, LeftArrow, RightArrow, Mouse0
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => EngineHost.KeyHeld(key);
        public static bool GetKeyDown(KeyCode key) => EngineHost.KeyDown(key);
        /// <summary>
        /// Mouse0 is the last defined key, so button 1 or 2 gives a number past the enum's end. It
        /// reads as pressed only if that number is passed to Frame. Unity reports the right and
        /// middle buttons as ordinary buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => EngineHost.KeyDown(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => EngineHost.MousePosition;
    }

    public class AsyncOperation
    {
        internal int sceneIndex;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => EngineHost.ActiveScene;
        /// <summary>Loads at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => EngineHost.Load(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => EngineHost.LoadAsync(sceneBuildIndex);
    }
}
