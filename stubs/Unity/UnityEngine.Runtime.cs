// Stand-in for the Unity engine's runtime: the registry of live objects, the messages in the engine's
// order (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, application messages),
// coroutines, Invoke, deferred Destroy, the main thread's SynchronizationContext and the frame loop.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>The engine's main loop. <see cref="Frame"/> runs one frame; the player calls it about 60 times a second.</summary>
    public static class Runtime
    {
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<ScriptableObject> _scriptableObjects = new List<ScriptableObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, float time)> _destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly HashSet<MonoBehaviour> _awoken = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> _enabledSent = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> _started = new HashSet<MonoBehaviour>();

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        static Runtime()
        {
            MainThread = Thread.CurrentThread;
            Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static Thread MainThread { get; private set; }

        public static MainThreadContext Context { get; private set; }

        /// <summary>
        /// Makes the calling thread the main thread (installs the SynchronizationContext on it). A new program start gets a
        /// new context: work a previous program left pending (in the same process) does not run in this one.
        /// </summary>
        public static void Init()
        {
            MainThread = Thread.CurrentThread;
            Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        public static int FrameCount { get; private set; }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            FrameCount++;
            RunInvokes();
            RunStarts();
            foreach (MonoBehaviour b in _behaviours.ToList())
            {
                if (b.isActiveAndEnabled && _started.Contains(b))
                {
                    Call(b, "Update");
                }
            }
            Context.Pump();
            StepCoroutines();
            foreach (MonoBehaviour b in _behaviours.ToList())
            {
                if (b.isActiveAndEnabled && _started.Contains(b))
                {
                    Call(b, "LateUpdate");
                }
            }
            FlushDestroys();
        }

        private static void RunStarts()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                List<MonoBehaviour> pending = _behaviours.Where(b => !_started.Contains(b) && b.isActiveAndEnabled && _enabledSent.Contains(b)).ToList();
                if (pending.Count == 0)
                {
                    return;
                }
                foreach (MonoBehaviour b in pending)
                {
                    if (_started.Add(b) && b.isActiveAndEnabled)
                    {
                        Call(b, "Start");
                    }
                }
            }
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            _gameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> AllGameObjects() => _gameObjects.Where(g => !g._destroyed).ToList();

        public static IEnumerable<GameObject> RootGameObjects() => AllGameObjects().Where(g => g.transform.parent == null);

        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            _scriptableObjects.Add(so);
            CallAwakeOnAsset(so);
        }

        internal static void CallAwakeOnAsset(ScriptableObject so)
        {
            Call(so, "Awake");
            Call(so, "OnEnable");
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return _scriptableObjects.Where(s => !s._destroyed && type.IsInstanceOfType(s)).Cast<Object>().ToList();
            }
            IEnumerable<GameObject> gos = AllGameObjects().Where(g => includeInactive || g.activeInHierarchy);
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return gos.Cast<Object>().ToList();
            }
            return gos.SelectMany(g => g.LiveComponents).Where(type.IsInstanceOfType).Cast<Object>().ToList();
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }
            _methods[(type, name)] = found;
            return found;
        }

        internal static object Call(Object target, string name, object arg = null, bool withArg = false)
        {
            MethodInfo method = FindMethod(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            ParameterInfo[] ps = method.GetParameters();
            if (ps.Length == 1 && !withArg)
            {
                return null;
            }
            try
            {
                object result = method.Invoke(target, ps.Length == 0 ? null : new[] { arg });
                // Any message whose method returns an IEnumerator becomes a coroutine here, Awake
                // and Update included. Unity logs an error for an Awake or Update written as a
                // coroutine, and only some messages, such as Start, may be coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                {
                    StartCoroutine(mb, routine, name);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string methodName, object value)
        {
            foreach (Component c in go.LiveComponents.ToList())
            {
                if (c is MonoBehaviour)
                {
                    Call(c, methodName, value, value != null);
                }
            }
        }

        /// <summary>Sends a message with one argument (OnApplicationFocus, OnApplicationPause) to every active behaviour.</summary>
        public static void Broadcast(string methodName, object value)
        {
            foreach (MonoBehaviour b in _behaviours.ToList())
            {
                if (b.isActiveAndEnabled)
                {
                    Call(b, methodName, value, value != null);
                }
            }
        }

        internal static void ComponentAdded(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                _behaviours.Add(mb);
                SceneFill.OnComponentCreated(component);
                if (mb.gameObject.activeInHierarchy)
                {
                    Wake(mb);
                }
            }
        }

        internal static void ComponentCloned(MonoBehaviour mb)
        {
            _behaviours.Add(mb);
            SceneFill.OnComponentCreated(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (mb._destroyed)
            {
                return;
            }
            if (_awoken.Add(mb))
            {
                Call(mb, "Awake");
            }
            if (mb._enabled && !mb._destroyed && mb.gameObject.activeInHierarchy && _enabledSent.Add(mb))
            {
                Call(mb, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (_enabledSent.Remove(mb))
            {
                Call(mb, "OnDisable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants(false).ToList())
            {
                foreach (MonoBehaviour mb in t.gameObject.LiveComponents.OfType<MonoBehaviour>().ToList())
                {
                    if (t.gameObject.activeInHierarchy)
                    {
                        Wake(mb);
                    }
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants(true).ToList())
            {
                foreach (MonoBehaviour mb in t.gameObject.LiveComponents.OfType<MonoBehaviour>().ToList())
                {
                    _coroutines.Where(c => c.Owner == mb).ToList().ForEach(c => c.Stop());
                    Sleep(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.gameObject == null || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb._enabled)
            {
                Wake(mb);
            }
            else
            {
                Sleep(mb);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj._destroyQueued && t <= 0f)
            {
                return;
            }
            obj._destroyQueued = true;
            _destroyQueue.Add((obj, Time.time + t));
        }

        private static void FlushDestroys()
        {
            List<(Object obj, float time)> due = _destroyQueue.Where(e => e.time <= Time.time).ToList();
            foreach ((Object obj, float time) entry in due)
            {
                _destroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    List<Transform> all = go.transform.SelfAndDescendants(true).ToList();
                    foreach (Transform t in all)
                    {
                        t.gameObject.LiveComponents.OfType<MonoBehaviour>().ToList().ForEach(Sleep);
                    }
                    foreach (Transform t in all)
                    {
                        foreach (Component c in t.gameObject.LiveComponents.ToList())
                        {
                            DestroyComponent(c);
                        }
                    }
                    go.transform.RemoveFromParentNow();
                    foreach (Transform t in all)
                    {
                        t.gameObject._destroyed = true;
                        _gameObjects.Remove(t.gameObject);
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Sleep(mb);
                    }
                    DestroyComponent(c);
                    c.gameObject._components.Remove(c);
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                    so._destroyed = true;
                    _scriptableObjects.Remove(so);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                _coroutines.Where(co => co.Owner == mb).ToList().ForEach(co => co.Stop());
                _invokes.RemoveAll(i => i.Owner == mb);
                if (_awoken.Contains(mb))
                {
                    Call(mb, "OnDestroy");
                }
                _behaviours.Remove(mb);
                _awoken.Remove(mb);
                _started.Remove(mb);
            }
            c._destroyed = true;
        }

        /// <summary>Destroys every object (application quit or test reset).</summary>
        public static void DestroyAll()
        {
            foreach (GameObject go in RootGameObjects().ToList())
            {
                DestroyNow(go);
            }
            _destroyQueue.Clear();
            _coroutines.Clear();
            _invokes.Clear();
        }

        /// <summary>Destroys the objects that were not marked with DontDestroyOnLoad (a scene load).</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in RootGameObjects().Where(g => !g._dontDestroyOnLoad).ToList())
            {
                DestroyNow(go);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            _coroutines.Add(co);
            co.Step();
            if (co.IsDone)
            {
                _coroutines.Remove(co);
            }
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            routine?.Stop();
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _coroutines.Where(c => c.Owner == owner && c.Root == routine).ToList().ForEach(c => c.Stop());
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            _coroutines.Where(c => c.Owner == owner && c.MethodName == methodName).ToList().ForEach(c => c.Stop());
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            _coroutines.Where(c => c.Owner == owner).ToList().ForEach(c => c.Stop());
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine co in _coroutines.ToList())
            {
                if (!co.IsDone && co.Ready())
                {
                    co.Step();
                }
            }
            _coroutines.RemoveAll(c => c.IsDone);
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            _invokes.Any(i => i.Owner == owner && (method == null || i.Method == method));

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in _invokes.Where(i => i.Time <= Time.time).ToList())
            {
                // A repeat of zero or less makes the entry run once, like a plain Invoke. Unity's
                // InvokeRepeating throws for a repeat rate that small.
                if (entry.Repeat > 0f)
                {
                    entry.Time += entry.Repeat;
                }
                else
                {
                    _invokes.Remove(entry);
                }
                if (!entry.Owner._destroyed)
                {
                    Call(entry.Owner, entry.Method);
                }
            }
        }
    }

    /// <summary>The main thread's SynchronizationContext: posted work runs when the frame loop pumps it.</summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            _queue.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Runtime.MainThread)
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _queue.Enqueue((s =>
                {
                    try
                    {
                        d(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public bool HasWork => !_queue.IsEmpty;

        /// <summary>Runs the work posted before this call (work posted while it runs waits for the next pump, as in Unity).</summary>
        public void Pump()
        {
            SynchronizationContext previous = Current;
            SetSynchronizationContext(this);
            try
            {
                int count = _queue.Count;
                for (int i = 0; i < count && _queue.TryDequeue(out (SendOrPostCallback callback, object state) item); i++)
                {
                    try
                    {
                        item.callback(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }
}
