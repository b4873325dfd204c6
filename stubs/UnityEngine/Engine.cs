// Stand-in for Unity's player loop and scene (engine not available here): the Engine API that the host and tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        private static readonly List<Transform> Roots = new List<Transform>();
        private static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly List<Collider> Colliders = new List<Collider>();
        private static readonly List<Coroutine> Routines = new List<Coroutine>();
        private static readonly List<(Object obj, float due)> DestroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        private static int? _pendingScene;
        private static float _fixedAccum;
        [ThreadStatic] private static int _buildingAssets;

        public static Func<int, bool> SceneBuilder { get; set; }
        public static int ActiveSceneIndex { get; set; }
        public static bool QuitWasRequested { get; private set; }
        public static int ErrorCount { get; private set; }
        public static bool EchoLog { get; set; } = true;

        public static string DataDir
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("NORSAVIO_DATA_DIR");
                var dir = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "norsavio-data") : env;
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static int BuildingAssets
        {
            get => _buildingAssets;
            set => _buildingAssets = value;
        }

        public static void RunFrame(float deltaTime = 1f / 30)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.deltaTime = Math.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            RunStarts();
            _fixedAccum += Time.deltaTime;
            for (var steps = 0; Time.fixedDeltaTime > 0 && _fixedAccum >= Time.fixedDeltaTime && steps < 20; steps++)
            {
                _fixedAccum -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixed = true;
                Broadcast("FixedUpdate");
                Time.inFixed = false;
            }
            Broadcast("Update");
            ResumeCoroutines(false);
            Broadcast("LateUpdate");
            // Trigger enter and exit messages are worked out once per frame here, after
            // LateUpdate, whether or not a fixed step ran in that frame. Unity sends them from the
            // physics step that follows FixedUpdate, before Update.
            CheckTriggers();
            ResumeCoroutines(true);
            ProcessDestroyQueue();
            ProcessSceneLoad();
            Live.RemoveAll(m => m.destroyed);
            Colliders.RemoveAll(c => c.destroyed);
        }

        public static void PressKey(KeyCode key) => Input.queuedDown.Add(key);

        // A key or mouse button goes down now and stays held across frames until released.
        public static void HoldKey(KeyCode key)
        {
            Input.queuedDown.Add(key);
            Input.held.Add(key);
        }

        public static void ReleaseKey(KeyCode key) => Input.held.Remove(key);

        // A wheel turn, read as Input.mouseScrollDelta in the next frame only.
        public static void Scroll(float delta) => Input.queuedScroll = new Vector2(0, delta);
        public static void Tap(Vector2 screenPoint)
        {
            Input.mousePosition = screenPoint;
            MouseDown(0);
        }

        public static void MouseDown(int button) => Input.queuedDown.Add(KeyCode.Mouse0 + button);
        public static void SetAxis(string axisName, float value) => Input.axes[axisName] = value;

        public static IEnumerable<GameObject> SceneRoots() => Roots.Where(t => !t.destroyed && t.go.inScene).Select(t => t.go).ToArray();

        /// <summary>
        /// A name that contains '/' is compared whole against a single object's name here. Unity's
        /// GameObject.Find reads such a name as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var root in SceneRoots())
            {
                var found = FindIn(root, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindIn(GameObject g, string name)
        {
            if (!g.activeInHierarchy || g.destroyed)
            {
                return null;
            }
            if (g.name == name)
            {
                return g;
            }
            foreach (var c in g.tr.children.ToArray())
            {
                var f = FindIn(c.go, name);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        public static void ResetForTests()
        {
            foreach (var root in Roots.ToArray())
            {
                DestroyNow(root.go);
            }
            Roots.Clear();
            Live.Clear();
            Colliders.Clear();
            Routines.Clear();
            DestroyQueue.Clear();
            _touching.Clear();
            _pendingScene = null;
            _fixedAccum = 0f;
            BuildingAssets = 0;
            QuitWasRequested = false;
            ActiveSceneIndex = 0;
            ErrorCount = 0;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            Resources.ClearCache();
            AssetBundle.Loaded.Clear();
            PlayerPrefs.Reload();
        }

        internal static void RequestQuit()
        {
            QuitWasRequested = true;
        }

        internal static void RequestScene(int index) => _pendingScene = index;

        // The program's exit, as Unity ends it: every object of the open scenes is destroyed (OnDisable, OnDestroy).
        public static void EndScenes()
        {
            foreach (var root in SceneRoots())
            {
                DestroyNow(root);
            }
        }

        private static void ProcessSceneLoad()
        {
            if (!(_pendingScene is int index))
            {
                return;
            }
            _pendingScene = null;
            foreach (var root in SceneRoots())
            {
                DestroyNow(root);
            }
            ActiveSceneIndex = index;
            var builder = SceneBuilder;
            if (builder != null && !builder(index))
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded.");
            }
        }

        internal static void Write(int level, object message)
        {
            var text = message is Exception ex ? ex.ToString() : message?.ToString() ?? "Null";
            if (level >= 2)
            {
                ErrorCount++;
            }
            var prefix = level == 1 ? "Warning: " : level == 2 ? "Error: " : level == 3 ? "Exception: " : "";
            if (!EchoLog)
            {
                return;
            }
            if (level == 0)
            {
                Console.WriteLine(text);
            }
            else
            {
                Console.Error.WriteLine(prefix + text);
            }
        }

        private static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null)
            {
                e = t.InnerException;
            }
            Debug.LogException(e);
        }

        internal static void Walk(GameObject g, Action<GameObject> action)
        {
            action(g);
            foreach (var c in g.tr.children.ToArray())
            {
                Walk(c.go, action);
            }
        }

        internal static void AddRoot(GameObject g, bool fresh = false)
        {
            if (fresh || Roots.LastIndexOf(g.tr) < 0)
            {
                Roots.Add(g.tr);
            }
        }

        internal static void RemoveRoot(GameObject g)
        {
            var i = Roots.LastIndexOf(g.tr);
            if (i >= 0)
            {
                Roots.RemoveAt(i);
            }
        }
        internal static List<Transform> RootList(GameObject g) => g.inScene && g.tr.parentTr == null ? Roots : null;

        internal static void ReplaceRootTransform(Transform old, Transform now)
        {
            var i = Roots.IndexOf(old);
            if (i >= 0)
            {
                Roots[i] = now;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount = -1)
        {
            var key = (type, name, argCount);
            lock (Methods)
            {
                if (Methods.TryGetValue(key, out var cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (var t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition && (argCount < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argCount))
                        .OrderBy(m => m.GetParameters().Length)
                        .FirstOrDefault();
                }
                Methods[key] = found;
                return found;
            }
        }

        internal static object Call(Object target, string name) => Call(target, FindMethod(target.GetType(), name, 0), null);

        private static object Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args);
            }
            catch (Exception e)
            {
                Report(e);
                return null;
            }
        }

        private static bool Running(MonoBehaviour mb) => !mb.destroyed && mb.enabledFlag && mb.go.inScene && mb.go.activeInHierarchy;

        private static void RunStarts()
        {
            for (var guard = 0; guard < 100; guard++)
            {
                var pending = Live.Where(mb => !mb.started && Running(mb)).ToArray();
                if (pending.Length == 0)
                {
                    return;
                }
                foreach (var mb in pending)
                {
                    if (mb.started || !Running(mb))
                    {
                        continue;
                    }
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine)
                    {
                        StartCoroutine(mb, routine);
                    }
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var mb in Live.ToArray())
            {
                if (mb.started && Running(mb))
                {
                    var m = FindMethod(mb.GetType(), message, 0);
                    if (m != null)
                    {
                        Call(mb, m, null);
                    }
                }
            }
        }

        internal static void Activate(GameObject g)
        {
            if (g.destroyed || !g.inScene || !g.activeInHierarchy)
            {
                return;
            }
            foreach (var c in g.components.ToArray())
            {
                if (!g.activeInHierarchy)
                {
                    return;
                }
                if (!c.destroyed)
                {
                    ActivateComponent(c);
                }
            }
            foreach (var child in g.tr.children.ToArray())
            {
                if (child.go.activeSelfFlag)
                {
                    Activate(child.go);
                }
            }
        }

        internal static void ActivateComponent(Component c)
        {
            if (c is Collider col && !col.registered)
            {
                col.registered = true;
                Colliders.Add(col);
            }
            if (!(c is MonoBehaviour mb))
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Live.Add(mb);
                Call(mb, "Awake");
                if (mb.destroyed || !mb.go.activeInHierarchy)
                {
                    return;
                }
            }
            if (mb.enabledFlag && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject g)
        {
            foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
            {
                StopAll(mb);
                if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Call(mb, "OnDisable");
                }
            }
            foreach (var child in g.tr.children.ToArray())
            {
                if (child.go.activeSelfFlag)
                {
                    Deactivate(child.go);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.go == null || !mb.go.inScene || !mb.awoken || !mb.go.activeInHierarchy)
            {
                return;
            }
            if (mb.enabledFlag && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.enabledFlag && mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void ParentChanged(GameObject g, bool wasActive)
        {
            var parent = g.tr.parentTr;
            if (!g.inScene)
            {
                if (parent != null && parent.go.inScene)
                {
                    Walk(g, x => x.inScene = true);
                    Activate(g);
                }
                return;
            }
            var now = g.activeInHierarchy;
            if (now && !wasActive)
            {
                Activate(g);
            }
            else if (!now && wasActive)
            {
                Deactivate(g);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!Object.IsNull(obj))
            {
                DestroyQueue.Add((obj, Time.time + delay));
            }
        }

        private static void ProcessDestroyQueue()
        {
            for (var i = 0; i < DestroyQueue.Count;)
            {
                var (obj, due) = DestroyQueue[i];
                if (due <= Time.time + 1e-6f)
                {
                    DestroyQueue.RemoveAt(i);
                    DestroyNow(obj);
                }
                else
                {
                    i++;
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject g:
                    if (g.inScene && g.activeInHierarchy)
                    {
                        Deactivate(g);
                    }
                    Walk(g, x =>
                    {
                        foreach (var mb in x.components.OfType<MonoBehaviour>().ToArray())
                        {
                            StopAll(mb);
                            if (mb.awoken && !mb.destroyed)
                            {
                                Call(mb, "OnDestroy");
                            }
                        }
                    });
                    if (g.tr.parentTr != null)
                    {
                        g.tr.parentTr.children.Remove(g.tr);
                    }
                    else
                    {
                        RemoveRoot(g);
                    }
                    Walk(g, x =>
                    {
                        x.destroyed = true;
                        foreach (var c in x.components)
                        {
                            c.destroyed = true;
                        }
                    });
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        StopAll(m);
                        if (m.onEnableCalled)
                        {
                            m.onEnableCalled = false;
                            Call(m, "OnDisable");
                        }
                        if (m.awoken)
                        {
                            Call(m, "OnDestroy");
                        }
                    }
                    c.go?.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        internal static List<Collider> AllColliders => Colliders;

        internal static List<Collider> ActiveColliders()
        {
            var list = new List<Collider>(Colliders.Count);
            foreach (var c in Colliders)
            {
                if (c.Active)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        private static void CheckTriggers()
        {
            var all = ActiveColliders().ToArray();
            var bounds = all.ToDictionary(c => c, c => c.bounds);
            var now = new HashSet<(Collider, Collider)>();
            foreach (var t in all.Where(c => c.isTrigger))
            {
                foreach (var o in all)
                {
                    if (o == t || o.go == t.go || (o.isTrigger && o.GetInstanceID() < t.GetInstanceID()))
                    {
                        continue;
                    }
                    var rb = t.attachedRigidbody;
                    if (rb != null && rb == o.attachedRigidbody)
                    {
                        continue;
                    }
                    // Overlap here is a test of the two colliders' axis-aligned bounds, and
                    // neither collider needs a Rigidbody. Unity tests the real collider shapes and
                    // sends trigger messages only when at least one of the pair has a Rigidbody.
                    if (bounds[t].Intersects(bounds[o]))
                    {
                        now.Add(t.GetInstanceID() < o.GetInstanceID() ? (t, o) : (o, t));
                    }
                }
            }
            foreach (var pair in now.Where(p => !_touching.Contains(p)).ToArray())
            {
                SendTrigger(pair.Item1, pair.Item2, "OnTriggerEnter");
                SendTrigger(pair.Item2, pair.Item1, "OnTriggerEnter");
            }
            foreach (var pair in _touching.Where(p => !now.Contains(p)).ToArray())
            {
                if (pair.Item1.Active && pair.Item2.Active)
                {
                    SendTrigger(pair.Item1, pair.Item2, "OnTriggerExit");
                    SendTrigger(pair.Item2, pair.Item1, "OnTriggerExit");
                }
            }
            _touching = now;
        }

        private static void SendTrigger(Collider self, Collider other, string message)
        {
            if (!self.Active)
            {
                return;
            }
            var targets = new List<GameObject> { self.go };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.go != self.go)
            {
                targets.Add(rb.go);
            }
            foreach (var g in targets)
            {
                foreach (var mb in g.components.OfType<MonoBehaviour>().Where(m => m.awoken && !m.destroyed).ToArray())
                {
                    var m = FindMethod(mb.GetType(), message, 1) ?? FindMethod(mb.GetType(), message, 0);
                    if (m != null)
                    {
                        Call(mb, m, m.GetParameters().Length == 0 ? null : new object[] { other });
                    }
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (Object.IsNull(mb) || !mb.go.inScene || !mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, root = routine };
            co.stack.Push(routine);
            mb.coroutines.Add(co);
            Routines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour mb, Coroutine co)
        {
            if (co != null)
            {
                Finish(co);
            }
        }

        private static void StopAll(MonoBehaviour mb)
        {
            foreach (var co in mb.coroutines.ToArray())
            {
                Finish(co);
            }
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            co.owner?.coroutines.Remove(co);
        }

        private static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Finish(co);
                    Report(e);
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        foreach (var waiter in Routines.Where(w => !w.done && w.waitOn == co && !Object.IsNull(w.owner) && w.owner.go.activeInHierarchy).ToArray())
                        {
                            Step(waiter);
                        }
                        return;
                    }
                    continue;
                }
                var y = top.Current;
                co.waitOn = y;
                co.endOfFrame = y is WaitForEndOfFrame;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w)
                {
                    co.resumeAt = Time.time + w.seconds;
                }
                if (y is IEnumerator nested)
                {
                    co.waitOn = null;
                    co.stack.Push(nested);
                    continue;
                }
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.waitOn)
            {
                case Coroutine other:
                    return other.done;
                case WaitForSeconds _:
                    return Time.frameCount > co.yieldFrame && Time.time >= co.resumeAt;
                case AsyncOperation op:
                    return Time.frameCount > co.yieldFrame && op.isDone;
                default:
                    // This stub has no resume point at the fixed step. A yielded
                    // WaitForFixedUpdate therefore waits like null, for the Update pass of a later
                    // frame, and not for the next FixedUpdate as in Unity.
                    return Time.frameCount > co.yieldFrame;
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in Routines.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                var mb = co.owner;
                if (Object.IsNull(mb) || !mb.go.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (co.endOfFrame == endOfFrame && (endOfFrame || Ready(co)))
                {
                    Step(co);
                }
            }
            Routines.RemoveAll(c => c.done);
        }
    }
}
