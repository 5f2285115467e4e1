// Stand-in for the Unity player loop (not a Unity API): runs frames, sends messages, destroys and clones objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// The player: tests and the start program build objects, feed devices and run frames through this class.
    /// The thread that calls RunFrame is the main thread.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Component> engineComponents = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        static readonly List<MonoBehaviour> pendingWakes = new List<MonoBehaviour>();
        static bool loading, inFrame, endOfFrame, quitRequested;

        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due, repeat;
            internal bool cancelled;
        }

        /// <summary>Seconds each frame advances Time by (default 1/60).</summary>
        public static float TimeStep { get; set; } = 1f / 60f;
        /// <summary>Samples (both channels together) passed to OnAudioFilterRead each frame.</summary>
        public static int AudioBufferLength { get; set; } = 2048;
        /// <summary>The buffer filled by the last OnAudioFilterRead call, or null.</summary>
        public static float[] AudioData { get; private set; }
        public static bool HasQuit { get; private set; }
        public static string DataPath { get; set; } = System.IO.Path.Combine(Environment.CurrentDirectory, "Data");
        public static string PersistentDataPath { get; set; } = System.IO.Path.Combine(Environment.CurrentDirectory, "Persistent");
        /// <summary>The loaded XR device name read by XRSettings.loadedDeviceName; empty means no headset.</summary>
        public static string XRDeviceName { get; set; } = "";

        /// <summary>Clears every object (no messages) and all engine and device state but the host's XR device, as a fresh player; the caller becomes the main thread.</summary>
        public static void Reset()
        {
            UnityThreadHelper.SetMainThread();
            foreach (var g in gameObjects)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            gameObjects.Clear();
            behaviours.Clear();
            engineComponents.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            pendingWakes.Clear();
            loading = inFrame = endOfFrame = quitRequested = HasQuit = false;
            AudioData = null;
            UnityThreadHelper.Dispatcher.Clear();
            TimeStep = 1f / 60f;
            AudioBufferLength = 2048;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Application.Reset();
            QualitySettings.Reset();
            RenderSettings.Reset();
            PlayerPrefs.Reset();
            Cursor.visible = true;
            RenderTexture.active = null;
            UnityEngine.EventSystems.EventSystem.current = null;
            HedgehogTeam.EasyTouch.EasyTouch.ResetEvents();
            ETCInput.Reset();
            OVRInput.Reset();
            Valve.VR.SteamVR_Actions.Reset();
        }

        /// <summary>
        /// Until EndLoad, added components and activated objects get no Awake/OnEnable; EndLoad then sends them in the
        /// order the components were added, as Unity does when a scene loads.
        /// </summary>
        public static void BeginLoad()
        {
            UnityThreadHelper.SetMainThread();
            loading = true;
        }

        public static void EndLoad()
        {
            loading = false;
            var list = pendingWakes.ToArray();
            pendingWakes.Clear();
            foreach (var b in list) Wake(b);
            if (!inFrame) ProcessDestroys();
        }

        /// <summary>A prefab asset: active itself but outside the scene, so it and its children get no messages.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        // Devices.
        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);
        public static void SetMouseButton(int button, bool down) => Input.Set(KeyCode.Mouse0 + button, down);
        public static void SetMouse(Vector3 position) => Input.nextMouse = position;
        public static void SetScroll(Vector2 delta) => Input.nextScroll = delta;
        public static void SetAxis(string axisName, float value) => Input.axes[axisName] = value;

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void RunFrame()
        {
            if (HasQuit) return;
            UnityThreadHelper.SetMainThread();
            inFrame = true;
            // Time advances by the fixed TimeStep each frame, not by elapsed real time as in
            // Unity, so runs repeat exactly.
            Time.Advance(TimeStep);
            Input.NextFrame();
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                if (!b.destroyed && b.enabledSent && !b.started)
                {
                    b.started = true;
                    Send(b, Messages.Of(b).Start);
                }
            }
            SendAll(m => m.Update);
            ResumeCoroutines(false);
            RunInvokes();
            SendAll(m => m.LateUpdate);
            SendAll(m => m.OnRenderObject);
            endOfFrame = true;
            ResumeCoroutines(true);
            endOfFrame = false;
            UnityThreadHelper.Dispatcher.ProcessTasks();
            RunAudio();
            ProcessDestroys();
            inFrame = false;
            if (quitRequested) DoQuit();
        }

        /// <summary>Asks to quit: at the end of the current frame, or now when called on the main thread outside a frame.</summary>
        public static void Quit()
        {
            quitRequested = true;
            if (!inFrame && UnityThreadHelper.IsMainThread()) DoQuit();
        }

        /// <summary>Sends OnApplicationPause(paused) as the player does when it loses or regains focus.</summary>
        public static void Pause(bool paused)
        {
            // Only OnApplicationPause is sent, whereas Unity also sends OnApplicationFocus when
            // the player's focus changes.
            foreach (var b in behaviours.ToArray())
            {
                if (!b.destroyed && b.awoken && b.go.activeInHierarchy) Send(b, Messages.Of(b).OnApplicationPause, paused);
            }
        }

        static void DoQuit()
        {
            quitRequested = false;
            if (Application.AskToQuit())
            {
                foreach (var b in behaviours.ToArray())
                {
                    if (!b.destroyed && b.awoken && b.go.activeInHierarchy) Send(b, Messages.Of(b).OnApplicationQuit);
                }
                PlayerPrefs.Save();
                HasQuit = true;
                foreach (var g in gameObjects.ToArray()) if (g.transform.parentT is null) DestroyNow(g);
            }
        }

        static void SendAll(Func<Messages, MethodInfo> pick)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                if (!b.destroyed && b.enabledSent && b.started) Send(b, pick(Messages.Of(b)));
            }
        }

        static void ResumeCoroutines(bool atEndOfFrame)
        {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var c = coroutines[i];
                if (!c.done && c.endOfFrame == atEndOfFrame && Time.frameCount >= c.resumeFrame && Time.time >= c.resumeTime) Step(c);
            }
        }

        /// <summary>Moves a coroutine to its next yield and records when it resumes.</summary>
        internal static void Step(Coroutine c)
        {
            try
            {
                if (c.owner.destroyed || !c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
                return;
            }
            object y = c.routine.Current;
            c.endOfFrame = y is WaitForEndOfFrame;
            c.resumeFrame = Time.frameCount + (c.endOfFrame && !endOfFrame && inFrame ? 0 : 1);
            // Only WaitForEndOfFrame and WaitForSeconds are told apart. Any other yielded value
            // resumes on the next frame, including a nested Coroutine or IEnumerator that Unity
            // would wait to finish.
            c.resumeTime = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        static void RunInvokes()
        {
            int n = invokes.Count;
            for (int i = 0; i < n; i++)
            {
                var inv = invokes[i];
                if (inv.cancelled || Time.time < inv.due) continue;
                if (inv.owner.destroyed)
                {
                    inv.cancelled = true;
                    continue;
                }
                if (inv.repeat > 0) inv.due += inv.repeat;
                else inv.cancelled = true;
                var m = Messages.Find(inv.owner.GetType(), inv.method, 0);
                if (m == null) Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called.");
                else Send(inv.owner, m);
            }
        }

        static void RunAudio()
        {
            foreach (var c in engineComponents) if (c is AudioSource s && !s.destroyed) s.Advance(Time.deltaTime);
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var b = behaviours[i];
                var m = Messages.Of(b).OnAudioFilterRead;
                if (m == null || b.destroyed || !b.enabledSent) continue;
                var source = b.GetComponent<AudioSource>();
                if (source is null || !source.enabled || !source.isPlaying) continue;
                // The buffer is always new and all zeros, laid out as two channels, and the call
                // runs on the main thread late in RunFrame. Unity calls OnAudioFilterRead on its
                // audio thread, with the source's sound already in the buffer.
                var data = new float[AudioBufferLength];
                Send(b, m, data, 2);
                AudioData = data;
            }
        }

        internal static void Send(MonoBehaviour b, MethodInfo m, params object[] args)
        {
            if (m == null) return;
            try
            {
                m.Invoke(b, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // Lifecycle.

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour b) behaviours.Add(b);
            else if (c is Camera || c is Collider || c is AudioSource) engineComponents.Add(c);
        }

        /// <summary>Sends Awake (once) and OnEnable to a behaviour whose object is active in the scene.</summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (loading)
            {
                pendingWakes.Add(b);
                return;
            }
            if (b.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, Messages.Of(b).Awake);
            }
            if (b.enabled && !b.enabledSent && !b.destroyed && b.go.activeInHierarchy)
            {
                b.enabledSent = true;
                Send(b, Messages.Of(b).OnEnable);
            }
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (b.go is null || !b.go.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else Disable(b);
        }

        static void Disable(MonoBehaviour b)
        {
            if (!b.enabledSent) return;
            b.enabledSent = false;
            Send(b, Messages.Of(b).OnDisable);
        }

        /// <summary>Sends the messages due when the object's activeInHierarchy changed from was.</summary>
        internal static void ActiveChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (!was && now) Activate(g);
            else if (was && !now) Deactivate(g);
        }

        static void Activate(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray()) if (c is MonoBehaviour b) Wake(b);
            foreach (var t in g.transform.children.ToArray()) Activate(t.go);
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    foreach (var r in coroutines) if (r.owner == (object)b) r.done = true;
                    Disable(b);
                }
            }
            foreach (var t in g.transform.children.ToArray()) if (t.go.active) Deactivate(t.go);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null) return;
            pendingDestroys.Add((obj, Time.time + t));
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroys.Where(d => d.due <= Time.time).ToArray();
                if (due.Length == 0) break;
                pendingDestroys.RemoveAll(d => d.due <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
            gameObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            engineComponents.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.cancelled);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject g:
                    if (g.activeInHierarchy) Deactivate(g);
                    DestroyTree(g);
                    g.transform.parentT?.children.Remove(g.transform);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b) Disable(b);
                    DestroyComponent(c);
                    c.go.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject g)
        {
            foreach (var t in g.transform.children.ToArray()) DestroyTree(t.go);
            foreach (var c in g.components.ToArray()) DestroyComponent(c);
            g.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                foreach (var r in coroutines) if (r.owner == (object)b) r.done = true;
                if (b.awoken) Send(b, Messages.Of(b).OnDestroy);
            }
            c.destroyed = true;
        }

        // Instantiate.

        /// <summary>
        /// Clones original's object tree: serialized fields are copied (public and [SerializeField] ones of scripts, all
        /// of engine components) and references to objects inside the tree point at their clones.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component oc ? oc.go : original as GameObject;
            if (source is null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneObject(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from) Copy(from, pair.Value, map, 0);
            }
            root.transform.SetParent(parent, false);
            if (setPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            root.outOfScene = false;
            if (root.activeInHierarchy) Activate(root);
            return map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name, true) { layer = source.layer, tag = source.tag, active = source.active };
            map[source] = g;
            Transform st = source.transform, t = g.transform;
            if (st.GetType() != typeof(Transform)) g.AddComponent(st.GetType());
            t = g.transform;
            t.lp = st.lp;
            t.lr = st.lr;
            t.ls = st.ls;
            map[st] = t;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.go = g;
                if (c is Behaviour sb) ((Behaviour)clone).isEnabled = sb.isEnabled;
                g.components.Add(clone);
                Register(clone);
                map[c] = clone;
            }
            foreach (var child in st.children)
            {
                var cg = CloneObject(child.go, map);
                cg.outOfScene = false;
                cg.transform.parentT = t;
                t.children.Add(cg.transform);
            }
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> copyPlans = new Dictionary<Type, FieldInfo[]>();
        static readonly object skip = new object();
        static readonly Assembly engineAssembly = typeof(Host).Assembly;

        static FieldInfo[] CopyPlan(Type type)
        {
            if (copyPlans.TryGetValue(type, out var plan)) return plan;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Transform) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (t.Assembly == engineAssembly || f.IsPublic || f.IsDefined(typeof(SerializeField))) list.Add(f);
                }
            }
            return copyPlans[type] = list.ToArray();
        }

        static void Copy(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in CopyPlan(from.GetType()))
            {
                var v = CopyValue(f.GetValue(from), map, depth);
                if (v != skip) f.SetValue(to, v);
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v is null) return null;
            if (v is Object o) return map.TryGetValue(o, out var clone) ? clone : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            // Event fields get a fresh, empty instance, so listeners set on the original are lost,
            // whereas Unity's Instantiate copies an event's persistent listeners.
            if (v is UnityEngine.Events.UnityEventBase) return Activator.CreateInstance(t, true);
            if (v is Array a && a.Rank == 1)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    var e = CopyValue(a.GetValue(i), map, depth);
                    r.SetValue(e == skip ? null : e, i);
                }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                {
                    var e = CopyValue(item, map, depth);
                    r.Add(e == skip ? null : e);
                }
                return r;
            }
            if (depth < 10 && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
                && t.Namespace?.StartsWith("System") != true)
            {
                var r = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                Copy(v, r, map, depth + 1);
                return r;
            }
            return skip;
        }

        /// <summary>The messages a script type answers, found by name whatever their access, the most derived first.</summary>
        internal sealed class Messages
        {
            static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();
            /// <summary>
            /// Only these messages are looked up and sent, so Unity's FixedUpdate, OnGUI and
            /// collision or trigger messages never reach a script here.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnRenderObject, OnDisable, OnDestroy, OnApplicationQuit;
            public MethodInfo OnApplicationPause, OnAudioFilterRead;

            public static Messages Of(MonoBehaviour b)
            {
                var type = b.GetType();
                if (cache.TryGetValue(type, out var m)) return m;
                m = new Messages();
                foreach (var f in typeof(Messages).GetFields())
                {
                    int argc = f.Name == "OnApplicationPause" ? 1 : f.Name == "OnAudioFilterRead" ? 2 : 0;
                    f.SetValue(m, Find(type, f.Name, argc));
                }
                return cache[type] = m;
            }

            public static MethodInfo Find(Type type, string name, int argc)
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.IsAbstract && m.GetParameters().Length == argc) return m;
                    }
                }
                return null;
            }
        }
    }
}
