// Stand-in for the Unity engine (not the engine itself): the host's frame loop, time, input,
// scenes, preferences and the other static services that the game's scripts read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>The host's part: what the example and the tests call to build scenes and run frames.</summary>
    public static class Engine
    {
        private static List<GameObject> objects = new List<GameObject>();
        private static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        private static List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        private static Dictionary<string, int> layers;
        private static bool building;
        private static int pendingLevel = -1;
        internal static int frame;
        /// <summary>Seconds of game time in one frame at timeScale 1.</summary>
        public static float FrameTime = 0.02f;
        /// <summary>The name of every clip an AudioSource started, in order.</summary>
        public static List<string> Played = new List<string>();

        /// <summary>Empties the scene and every engine service; preferences are read back from prefsFile.</summary>
        public static void Reset(string prefsFile = null)
        {
            foreach (GameObject go in objects.ToList()) go.destroyed = true;
            objects.Clear(); scenes.Clear(); doomed.Clear(); Played.Clear();
            pendingLevel = -1; frame = 0; building = false;
            Time.Reset(); Input.Reset(); GUI.Reset(); Physics.Reset(); PlayerPrefs.Load(prefsFile);
            Application.isPlaying = true; Application.isEditor = false; Application.streamProgress = 1;
            Application.loadedLevel = -1; Application.loadedLevelName = "";
            Screen.width = 1280; Screen.height = 720; Screen.showCursor = true; Screen.lockCursor = false; Screen.fullScreen = false;
            RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f);
        }

        /// <summary>Builds a scene: Awake and OnEnable run after the builder returns, as for scene data.</summary>
        public static void Build(Action builder)
        {
            building = true;
            try { builder(); }
            finally { building = false; }
            foreach (GameObject go in SceneObjects().ToList())
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) Awaken(mb);
        }

        /// <summary>Registers a scene in build order.</summary>
        public static void AddScene(string name, Action builder) { scenes.Add(new KeyValuePair<string, Action>(name, builder)); }
        /// <summary>Loads a registered scene now, as Application.LoadLevel does at the end of a frame.</summary>
        public static void LoadLevel(string name) { Load(SceneIndex(name)); }

        /// <summary>A prefab: an object kept outside the scene that Instantiate copies.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            go.asset = true;
            return go;
        }

        /// <summary>A mouse click at a GUI point (origin top left), seen by the next frame's OnGUI.</summary>
        public static void Click(float x, float y)
        {
            GUI.click = new Vector2(x, y);
            Event.current.mousePosition = new Vector2(x, y);
        }
        /// <summary>What OnGUI drew in the last frame.</summary>
        public static IList<GUI.Item> Drawn { get { return GUI.drawn; } }

        public static void Step(int frames = 1)
        {
            for (int n = 0; n < frames; n++) Frame();
        }

        private static void Frame()
        {
            frame++;
            // Each frame lasts exactly FrameTime times timeScale, while Unity's deltaTime follows
            // the real time that passed between frames.
            float dt = FrameTime * Time.timeScale;
            Time.deltaTime = dt;
            Time.time += dt;
            Time.timeSinceLevelLoad += dt;
            foreach (MonoBehaviour mb in Behaviours().Where(b => b.awoken && !b.started))
            {
                if (!mb.enabled || !mb.go.activeInHierarchy || mb.destroyed) continue;
                mb.started = true;
                Call(mb, "Start");
            }
            if (dt > 0)
            {
                // FixedUpdate runs once per frame here, and Time.deltaTime inside it stays the
                // frame's dt. Unity runs it as many times as fixedDeltaTime fits into the elapsed
                // time, which can be zero or several times per frame, and gives fixedDeltaTime as
                // deltaTime there.
                CallAll("FixedUpdate");
                Physics.Step(dt);
            }
            CallAll("Update");
            foreach (Component c in Components().ToList())
            {
                if (c.destroyed || !c.go.activeInHierarchy) continue;
                if (c is NavMeshAgent) ((NavMeshAgent)c).Tick(dt);
                if (c is Animation) ((Animation)c).Tick(dt);
                if (c is AudioSource) ((AudioSource)c).Tick(FrameTime);
            }
            foreach (MonoBehaviour mb in Behaviours().Where(b => b.go.activeInHierarchy))
                foreach (Coroutine c in mb.coroutines.ToList())
                    if (!c.done && !mb.destroyed && frame >= c.resumeFrame && Time.time >= c.waitUntil && (c.waitFor == null || c.waitFor.done))
                        Advance(c);
            CallAll("LateUpdate");
            GUI.drawn.Clear();
            // OnGUI is called once per frame here. Unity calls it at least twice per frame, once
            // for a layout event and once for a repaint event, and again for each input event.
            CallAll("OnGUI");
            GUI.click = null;
            CallAll("OnRenderObject");
            foreach (KeyValuePair<Object, float> d in doomed.ToList())
            {
                if (d.Value > Time.time) continue;
                doomed.Remove(d);
                DestroyNow(d.Key);
            }
            if (pendingLevel >= 0)
            {
                int level = pendingLevel;
                pendingLevel = -1;
                Load(level);
            }
            Input.EndFrame();
        }

        private static void Load(int index)
        {
            foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g.keep).ToList()) DestroyNow(go);
            Application.loadedLevel = index;
            Application.loadedLevelName = scenes[index].Key;
            Time.timeSinceLevelLoad = 0;
            Build(scenes[index].Value);
            foreach (GameObject go in SceneObjects().Where(g => g.activeInHierarchy).ToList())
                Send(go, "OnLevelWasLoaded", index, true, SendMessageOptions.DontRequireReceiver);
        }

        internal static int SceneIndex(string name)
        {
            int i = scenes.FindIndex(s => s.Key == name);
            // An unknown scene name throws here, while Unity's LoadLevel only logs an error and
            // keeps the current scene.
            if (i < 0) throw new InvalidOperationException("Level '" + name + "' is not in the build settings");
            return i;
        }
        internal static void RequestLevel(int index)
        {
            // An index outside the registered scenes throws here, where Unity only logs an error
            // and stays in the current scene.
            if (index < 0 || index >= scenes.Count) throw new InvalidOperationException("Level " + index + " is not in the build settings");
            pendingLevel = index;
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed && !g.isAsset).ToList(); }
        internal static IEnumerable<Component> Components() { return SceneObjects().SelectMany(g => g.components).Where(c => !c.destroyed); }
        private static IEnumerable<MonoBehaviour> Behaviours() { return Components().OfType<MonoBehaviour>().ToList(); }

        internal static Dictionary<string, int> Layers
        {
            get
            {
                if (layers != null) return layers;
                layers = new Dictionary<string, int>();
                // Names come from the first ProjectSettings/TagManager.asset found by walking up
                // from the working or base directory. If none is found the map stays empty, so
                // even the built-in layer names that Unity always has, such as Default, are absent
                // from it.
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null && layers.Count == 0; d = d.Parent)
                    {
                        string file = Path.Combine(d.FullName, "ProjectSettings", "TagManager.asset");
                        if (!File.Exists(file)) continue;
                        foreach (Match m in Regex.Matches(File.ReadAllText(file), @"Layer (\d+): *(\S[^\r\n]*)"))
                            layers[m.Groups[2].Value.Trim()] = int.Parse(m.Groups[1].Value);
                    }
                return layers;
            }
        }

        private static bool RunsNow(MonoBehaviour mb)
        {
            return Application.isPlaying || mb.GetType().GetCustomAttributes(typeof(ExecuteInEditMode), true).Length > 0;
        }

        internal static void Added(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            if (!Application.isPlaying) Call(mb, "Reset");
            Awaken(mb);
        }

        private static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || building || mb.destroyed || !mb.go.activeInHierarchy || mb.go.isAsset || !RunsNow(mb)) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed) Call(mb, "OnEnable");
        }

        internal static void ChangeActive(GameObject root, Action change)
        {
            List<GameObject> all = root.transform.Descendants().Select(t => t.gameObject).ToList();
            List<bool> before = all.Select(g => g.activeInHierarchy).ToList();
            change();
            for (int i = 0; i < all.Count; i++)
            {
                bool now = all[i].activeInHierarchy;
                if (now == before[i]) continue;
                foreach (Behaviour b in all[i].components.OfType<Behaviour>().ToList())
                {
                    MonoBehaviour mb = b as MonoBehaviour;
                    if (mb != null && !mb.awoken) { Awaken(mb); continue; }
                    if (mb != null && !now) mb.StopAllCoroutines();
                    if (b.enabled) b.OnEnabledChanged(now);
                }
            }
        }

        private static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && mb.enabled && !mb.destroyed && mb.go.activeInHierarchy && RunsNow(mb)) Call(mb, method);
        }

        internal static void Call(MonoBehaviour mb, string method)
        {
            MethodInfo m = FindMethod(mb.GetType(), method);
            if (m != null && m.GetParameters().Length == 0) Invoke(m, mb, null);
        }

        private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        /// <summary>A script's method of that name, private ones and those of its base classes too.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int preferredParameters = 0)
        {
            string key = type.FullName + "." + name + "/" + preferredParameters;
            MethodInfo found;
            if (methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
                found = candidates.FirstOrDefault(m => m.GetParameters().Length == preferredParameters) ?? candidates.FirstOrDefault();
            }
            methods[key] = found;
            return found;
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static void Send(GameObject go, string method, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), method, hasValue ? 1 : 0);
                if (m == null) continue;
                received = true;
                Invoke(m, mb, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        internal static void Advance(Coroutine c)
        {
            if (!c.routine.MoveNext()) { c.done = true; return; }
            c.resumeFrame = frame + 1;
            c.waitFor = c.routine.Current as Coroutine;
            WaitForSeconds wait = c.routine.Current as WaitForSeconds;
            c.waitUntil = wait == null ? 0 : Time.time + wait.seconds;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj) doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        /// <summary>Assets such as textures are only marked destroyed; scene objects go at once.</summary>
        internal static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject || obj is Component) DestroyNow(obj);
            else if (obj) obj.destroyed = true;
        }

        private static void DestroyNow(Object obj)
        {
            if (!obj) return;
            GameObject go = obj as GameObject;
            List<Component> victims = go == null ? new List<Component> { (Component)obj }
                : go.transform.Descendants().SelectMany(t => t.gameObject.components).ToList();
            foreach (Component c in victims)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                // Only OnDisable is sent before a script is marked destroyed; Unity also calls
                // OnDestroy on each script that had been awoken.
                if (mb != null && mb.awoken && mb.enabled && mb.go.activeInHierarchy) Call(mb, "OnDisable");
                c.destroyed = true;
            }
            if (go == null) { ((Component)obj).go.components.Remove((Component)obj); return; }
            foreach (Transform t in go.transform.Descendants()) t.gameObject.destroyed = true;
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            objects.RemoveAll(g => g.destroyed);
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            List<KeyValuePair<Component, Component>> copies = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CloneTree(source, map, copies);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> c in copies) c.Value.CopyFrom(c.Key, map);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (KeyValuePair<Component, Component> c in copies) if (c.Value is MonoBehaviour) Awaken((MonoBehaviour)c.Value);
            return map[original] as Object;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> copies)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                Component copy = c.NewCopy();
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
                copies.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.children.ToList())
            {
                GameObject c = CloneTree(child.gameObject, map, copies);
                c.transform.parent = go.transform;
                c.transform.localPosition = child.localPosition;
                c.transform.localRotation = child.localRotation;
            }
            return go;
        }

        /// <summary>A field's value in a copy: references to the copied hierarchy point at the copies.</summary>
        internal static object MapReference(object value, Dictionary<object, object> map)
        {
            object mapped;
            if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(MapReference(copy.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(MapReference(item, map));
                return copy;
            }
            return value;
        }
    }

    public static class Time
    {
        public static float time, deltaTime, timeSinceLevelLoad;
        public static float timeScale = 1, fixedDeltaTime = 0.02f;
        internal static void Reset() { time = deltaTime = timeSinceLevelLoad = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
    }

    public static class Application
    {
        /// <summary>The host may clear isPlaying and set isEditor to act as the editor.</summary>
        public static bool isPlaying = true, isEditor;
        public static int loadedLevel = -1;
        public static string loadedLevelName = "";
        public static void LoadLevel(string name) { Engine.RequestLevel(Engine.SceneIndex(name)); }
        public static void LoadLevel(int index) { Engine.RequestLevel(index); }
        /// <summary>Every level is fully streamed unless the host lowers streamProgress.</summary>
        public static float streamProgress = 1;
        public static float GetStreamProgressForLevel(string levelName) { Engine.SceneIndex(levelName); return streamProgress; }
    }

    /// <summary>The host sets axes, buttons, keys and the mouse; the Down and Up reads are true on the frame of the change.</summary>
    public static class Input
    {
        private static Dictionary<string, float> axes = new Dictionary<string, float>();
        private static HashSet<string> buttons = new HashSet<string>(), lastButtons = new HashSet<string>();
        private static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
        private static bool axesReset;
        public static Vector3 mousePosition;

        internal static void Reset()
        {
            axes.Clear(); buttons.Clear(); lastButtons.Clear(); keys.Clear(); lastKeys.Clear();
            axesReset = false; mousePosition = Vector3.zero;
        }
        internal static void EndFrame()
        {
            lastButtons = new HashSet<string>(buttons);
            lastKeys = new HashSet<KeyCode>(keys);
            axesReset = false;
        }

        public static void SetAxis(string name, float value) { axes[name] = value; }
        public static void SetButton(string name, bool down) { if (down) buttons.Add(name); else buttons.Remove(name); }
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }

        /// <summary>
        /// An axis gives the host's value at once, with none of the gravity or sensitivity easing
        /// that Unity applies to keyboard axes. An axis that was never set reads 0, while Unity
        /// throws an ArgumentException for an axis missing from the input settings.
        /// </summary>
        public static float GetAxis(string name) { float v; return !axesReset && axes.TryGetValue(name, out v) ? v : 0; }
        public static float GetAxisRaw(string name) { return GetAxis(name); }
        /// <summary>
        /// A button that was never set reads false here; Unity throws an ArgumentException for a
        /// button name missing from the input settings.
        /// </summary>
        public static bool GetButton(string name) { return buttons.Contains(name); }
        public static bool GetButtonDown(string name) { return buttons.Contains(name) && !lastButtons.Contains(name); }
        public static bool GetButtonUp(string name) { return !buttons.Contains(name) && lastButtons.Contains(name); }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        /// <summary>
        /// The name must match a KeyCode member, ignoring case. Unity's own key names such as "left
        /// shift" or "[1]" fail to parse and throw here instead of being read.
        /// </summary>
        public static bool GetKey(string name) { return GetKey((KeyCode)Enum.Parse(typeof(KeyCode), name, true)); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
        /// <summary>
        /// Only axes read 0 until the frame ends; buttons and keys keep their state, while Unity's
        /// ResetInputAxes also releases buttons for that frame.
        /// </summary>
        public static void ResetInputAxes() { axesReset = true; }
    }

    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static bool showCursor = true, lockCursor, fullScreen;
    }

    public static class RenderSettings
    {
        public static Color ambientLight;
    }

    /// <summary>Kept in memory, written to the host's file by Save and read back by Engine.Reset.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values = new Dictionary<string, string>();
        private static string file;

        internal static void Load(string path)
        {
            file = path;
            values.Clear();
            if (path == null || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }
        public static void Save()
        {
            // When Engine.Reset got no file, nothing is written, so preferences last only until
            // the next Reset; Unity keeps them between runs.
            if (file != null) File.WriteAllLines(file, values.Select(p => p.Key + "\t" + p.Value));
        }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static string GetString(string key) { string v; return values.TryGetValue(key, out v) ? v : ""; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static float GetFloat(string key)
        {
            float f;
            return float.TryParse(GetString(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : 0;
        }
        public static void SetFloat(string key, float value) { values[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
    }

    public static class Debug
    {
        /// <summary>The host may listen to what the scripts log.</summary>
        public static Action<string> Listener;
        /// <summary>
        /// With no Listener the message is dropped, while Unity writes it to the console and the
        /// player log.
        /// </summary>
        public static void Log(object message) { if (Listener != null) Listener(message + ""); }
        public static void LogWarning(object message) { Log(message); }
        /// <summary>
        /// Errors and warnings reach the Listener as plain lines with no level attached, unlike
        /// Unity, which tags each entry with its log type.
        /// </summary>
        public static void LogError(object message) { Log(message); }
        /// <summary>
        /// Draws nothing, while in Unity the line appears in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
