// Stand-in for the Unity engine: the running scene, its messages and the frame loop. A host program
// registers a builder per scene name, loads one, feeds the input of each frame and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        public const float FRAME_TIME = 0.02f;
        const BindingFlags ALL = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly MethodInfo MEMBERWISE_CLONE = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        class Coroutine {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public object wait;
            public float resume_time;
        }

        static List<GameObject> scene = new List<GameObject>();
        static List<GameObject> prefabs = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> to_destroy = new List<Object>();
        static Dictionary<string, Action> builders = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool live;
        static GameObject pointed, to_point;

        internal static string pending_scene;
        internal static string click;
        internal static Dictionary<int, string> typed = new Dictionary<int, string>();

        public static string scene_name;
        public static bool quit_requested;
        public static int frame_count;
        // Log lines in order, each with its level; the host prints and clears them.
        public static readonly List<string> log = new List<string>();
        // The last frame's GUI, as drawn.
        public static List<GuiItem> gui = new List<GuiItem>();
        // The network stand-in hooks in here: it handles what arrived before the frame and sends after it.
        public static event Action BeforeFrame, AfterFrame;

        public static void Register(string name, Action build) { builders[name] = build; }

        public static bool LoadPending { get { return pending_scene != null; } }

        public static IEnumerable<GameObject> SceneObjects() { return scene.Where(g => !g.destroyed).ToList(); }

        // Keeps a hierarchy out of the scene: no messages, no Find, no physics.
        public static GameObject MakePrefab(GameObject root) {
            foreach (GameObject g in root.SelfAndDescendants()) {
                scene.Remove(g);
                g.in_scene = false;
            }
            prefabs.Add(root);
            return root;
        }

        internal static GameObject FindPrefab(string name) { return prefabs.FirstOrDefault(p => p.name == name); }

        internal static void AddToScene(GameObject g) {
            g.in_scene = true;
            scene.Add(g);
        }

        internal static bool IsLive(GameObject g) { return live && g.in_scene; }

        // Input for the next frame, as the host takes it from its commands.
        public static void Press(string name) { Input.down.Add(name); }
        public static void Hold(string name, bool held) { if (held) Input.held.Add(name); else Input.held.Remove(name); }
        public static void SetAxis(string name, float value) { Input.axes[name] = value; }
        public static void Click(string caption) { click = caption; }
        public static void Type(int control, string value) { typed[control] = value; }
        public static void Point(GameObject target) { to_point = target; }

        public static bool LoadScene(string name) {
            string key = builders.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            if (key == null) {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return false;
            }
            foreach (GameObject g in scene.ToList())
                MarkDestroyed(g);
            scene.Clear();
            coroutines.Clear();
            to_destroy.Clear();
            pointed = to_point = null;
            scene_name = key;
            live = false;
            builders[key]();
            live = true;
            foreach (GameObject g in scene.ToList())
                foreach (Component c in g.components.ToList())
                    Awake(c);
            return true;
        }

        public static void Frame() {
            if (BeforeFrame != null) BeforeFrame();
            RunStarts();
            if (to_point != null) {
                if (pointed != to_point) {
                    if (pointed != null) SendToObject(pointed, "OnMouseExit");
                    SendToObject(to_point, "OnMouseEnter");
                }
                SendToObject(to_point, "OnMouseDown");
                pointed = to_point;
                to_point = null;
            }
            if (Time.timeScale > 0) Physics.Step(FRAME_TIME * Time.timeScale);
            SendToScripts("Update");
            StepCoroutines(false);
            SendToScripts("LateUpdate");
            GUI.Begin();
            SendToScripts("OnGUI");
            gui = GUI.record;
            click = null;
            typed.Clear();
            StepCoroutines(true);
            if (AfterFrame != null) AfterFrame();
            foreach (Object o in to_destroy.ToList()) Remove(o);
            to_destroy.Clear();
            // Game time moves a fixed 0.02 s times the time scale each frame, not the measured
            // frame time as in Unity.
            Time.time += FRAME_TIME * Time.timeScale;
            // Real time also moves a fixed 0.02 s per frame rather than by the clock, so it stands
            // still between commands.
            Time.realtimeSinceStartup += FRAME_TIME;
            Input.down.Clear();
            frame_count++;
            if (pending_scene != null) {
                string next = pending_scene;
                pending_scene = null;
                LoadScene(next);
            }
        }

        static void RunStarts() {
            for (int pass = 0; pass < 10; pass++) {
                var waiting = Scripts().Where(s => s.enabled && s.awoken && !s.started).ToList();
                if (waiting.Count == 0) return;
                foreach (MonoBehaviour s in waiting) {
                    s.started = true;
                    Send(s, "Start");
                }
            }
        }

        static IEnumerable<MonoBehaviour> Scripts() {
            return SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).ToList();
        }

        static void SendToScripts(string message) {
            foreach (MonoBehaviour s in Scripts())
                if (!s.destroyed && s.enabled && s.started && s.gameObject.in_scene)
                    Send(s, message);
        }

        internal static void Awake(Component c) {
            MonoBehaviour s = c as MonoBehaviour;
            if (s == null || s.awoken) return;
            s.awoken = true;
            Send(s, "Awake");
        }

        // Calls the named method, private or not, of one script; an exception is logged and the frame goes on.
        internal static bool Send(Component c, string message, params object[] args) {
            MethodInfo m = FindMethod(c.GetType(), message, args.Length);
            if (m == null) return false;
            try {
                m.Invoke(c, args);
            } catch (TargetInvocationException e) {
                LogException(e.InnerException);
            }
            return true;
        }

        internal static void LogException(Exception e) {
            string where = (e.StackTrace ?? "").Split('\n').FirstOrDefault() ?? "";
            Debug.LogError(e.GetType().Name + ": " + e.Message + " " + where.Trim());
        }

        internal static MethodInfo FindMethod(Type type, string name, int arguments) {
            string key = type.FullName + ":" + name + ":" + arguments;
            MethodInfo found;
            if (!methods.TryGetValue(key, out found)) {
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    found = t.GetMethods(ALL).FirstOrDefault(m => m.Name == name && (arguments < 0 || m.GetParameters().Length == arguments));
                methods[key] = found;
            }
            return found;
        }

        internal static void SendToObject(GameObject g, string message, params object[] args) {
            foreach (MonoBehaviour s in g.components.OfType<MonoBehaviour>().ToList())
                if (!s.destroyed) Send(s, message, args);
        }

        // Sends a message to every script of the scene, as the network callbacks reach them.
        internal static void Broadcast(string message, params object[] args) {
            foreach (MonoBehaviour s in Scripts())
                if (!s.destroyed) Send(s, message, args);
        }

        internal static Type FindComponentType(string name) {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
        }

        internal static void Destroy(Object o) {
            if ((object)o != null) to_destroy.Add(o);
        }

        static void Remove(Object o) {
            GameObject g = o as GameObject;
            Component c = o as Component;
            if (g != null) {
                Transform parent = g.transform.parent_transform;
                if (parent != null) parent.children.Remove(g.transform);
                MarkDestroyed(g);
            } else if (c != null && !(c is Transform)) {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            } else {
                o.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject root) {
            foreach (GameObject g in root.SelfAndDescendants()) {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
                scene.Remove(g);
            }
        }

        // Clones a whole hierarchy as Unity does: new components get the original's public fields (all
        // fields for the engine's own), with references inside the hierarchy pointing to the clones.
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) {
                Object copy = (Object)MEMBERWISE_CLONE.Invoke(original, null);
                copy.name = original.name + "(Clone)";
                copy.destroyed = false;
                return copy;
            }
            GameObject root = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(root, null, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            clone.name = root.name + "(Clone)";
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (live)
                foreach (GameObject g in clone.SelfAndDescendants())
                    foreach (Component c in g.components.ToList())
                        Awake(c);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
            GameObject g = new GameObject(source.name) { tag = source.tag };
            map[source] = g;
            map[source.transform] = g.transform;
            if (parent != null) {
                g.transform.parent_transform = parent;
                parent.children.Add(g.transform);
            }
            foreach (Component c in source.components.Skip(1))
                map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, g.transform, map);
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
            bool engine_type = from.GetType().Namespace == "UnityEngine";
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (FieldInfo f in t.GetFields(ALL)) {
                    // Scripts get only their public fields copied, plus Behaviour's own fields;
                    // unlike Unity, private fields marked SerializeField are not copied.
                    if (!engine_type && !f.IsPublic && t != typeof(Behaviour)) continue;
                    if (f.Name == "parent_transform" || f.Name == "children") continue;
                    object value = f.GetValue(from);
                    Object reference = value as Object;
                    if ((object)reference != null && map.ContainsKey(reference)) {
                        value = map[reference];
                    } else if (value != null && !(value is Object) && !(value is IEnumerable) && value.GetType().IsDefined(typeof(SerializableAttribute), false)) {
                        value = MEMBERWISE_CLONE.Invoke(value, null);
                    }
                    f.SetValue(to, value);
                }
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, string method) {
            MethodInfo m = FindMethod(owner.GetType(), method, 0);
            if (m == null) {
                Debug.LogError("Coroutine '" + method + "' couldn't be started!");
                return;
            }
            var co = new Coroutine { owner = owner, routine = (IEnumerator)m.Invoke(owner, null) };
            coroutines.Add(co);
            Advance(co);
        }

        static void StepCoroutines(bool end_of_frame) {
            foreach (Coroutine co in coroutines.ToList()) {
                if (co.owner.destroyed) {
                    coroutines.Remove(co);
                } else if ((co.wait is WaitForEndOfFrame) == end_of_frame && !(co.wait is WaitForSeconds && Time.time < co.resume_time)) {
                    Advance(co);
                }
            }
        }

        static void Advance(Coroutine co) {
            try {
                if (!co.routine.MoveNext()) {
                    coroutines.Remove(co);
                    return;
                }
                co.wait = co.routine.Current;
                WaitForSeconds seconds = co.wait as WaitForSeconds;
                if (seconds != null) co.resume_time = Time.time + seconds.seconds;
            } catch (Exception e) {
                LogException(e);
                coroutines.Remove(co);
            }
        }
    }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    public static class Time {
        public static float timeScale = 1;
        public static float time { get; internal set; }
        /// <summary>
        /// A fixed 0.02 s scaled by timeScale, where Unity measures each frame.
        /// </summary>
        public static float deltaTime { get { return Engine.FRAME_TIME * timeScale; } }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Input {
        internal static HashSet<string> down = new HashSet<string>(), held = new HashSet<string>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetButtonDown(string name) { return down.Contains(name); }
        public static bool GetButton(string name) { return down.Contains(name) || held.Contains(name); }
        /// <summary>
        /// Keys and buttons share one set of names here, where Unity keeps key names apart from the
        /// input manager's buttons.
        /// </summary>
        public static bool GetKeyDown(string name) { return GetButtonDown(name); }
        public static bool GetKey(string name) { return GetButton(name); }
        /// <summary>
        /// Mouse button N is read as the button named "mouse N".
        /// </summary>
        public static bool GetMouseButton(int button) { return GetButton("mouse " + button); }
        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0; }
    }

    public static class Application {
        /// <summary>
        /// Both report false, as for a standalone build.
        /// </summary>
        public static bool isWebPlayer { get { return false; } }
        public static bool isEditor { get { return false; } }
        // A folder inside the directory the game was started from, as a standalone build's data folder.
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Data"); } }
        public static string loadedLevelName { get { return Engine.scene_name; } }
        public static void LoadLevel(string name) { Engine.pending_scene = name; }
        public static void Quit() { Engine.quit_requested = true; }
    }

    public static class Screen {
        /// <summary>
        /// A fixed 1024 by 768 screen.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
        public static bool lockCursor;
    }

    public static class Debug {
        /// <summary>
        /// Messages go to Engine.log, which the host prints, not to Unity's console.
        /// </summary>
        public static void Log(object message) { Engine.log.Add("Log: " + message); }
        public static void LogWarning(object message) { Engine.log.Add("Warning: " + message); }
        public static void LogError(object message) { Engine.log.Add("Error: " + message); }
    }

    // Reads file:// URLs from disk; done at once.
    public class WWW {
        /// <summary>
        /// Files are read in the constructor, so the request is done at once.
        /// </summary>
        public bool isDone { get { return true; } }
        public string text { get; private set; }

        public WWW(string url) {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (File.Exists(path)) {
                // A missing file gives empty text and a logged error; this stub has no error
                // property as Unity's WWW does.
                text = File.ReadAllText(path);
            } else {
                text = "";
                Debug.LogError("You are trying to load data from a www stream which had the following error when downloading.\nCouldn't open file " + path);
            }
        }
    }
}
