// Stand-in for the engine's player loop (UnityEngine): the host's frame loop with the life cycle called by method name,
// coroutines, Invoke timers, Destroy at the end of the frame, scene loading and quitting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Game time of one frame.</summary>
        internal const float FrameTime = 1f / 30f;

        /// <summary>All live GameObjects; roots in scene order.</summary>
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Timer> _timers = new List<Timer>();
        private static readonly List<Object> _doomed = new List<Object>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly List<KeyValuePair<string, AsyncOperation>> _loads = new List<KeyValuePair<string, AsyncOperation>>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> _methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static int _frame;
        private static bool _endOfFrame;
        private static bool _quitting;
        private static bool _quitCancelled;

        /// <summary>When set, RunFor sleeps so that game time keeps pace with real time.</summary>
        public static bool RealTime { get; set; }

        /// <summary>Application.Quit was called and not cancelled.</summary>
        public static bool QuitRequested { get; private set; }

        private sealed class Timer
        {
            internal MonoBehaviour Owner;
            internal string Method;
            internal float Due;
            internal float Rate;
        }

        /// <summary>
        /// One frame: scene loads, Start, Update, coroutines, Invoke timers, end-of-frame coroutines, Destroy;
        /// then the clock moves on by FrameTime and the keys of the frame are cleared.
        /// </summary>
        public static void RunFrame()
        {
            RunLoads();
            for (int i = 0; i < Behaviours.Count; i++)
            {
                var b = Behaviours[i];
                if (!b._started && Running(b))
                {
                    b._started = true;
                    Send(b, "Start");
                }
            }
            // Only Start and Update are sent each frame. A Unity player also sends FixedUpdate and
            // LateUpdate, which this loop never calls.
            foreach (var b in Behaviours.ToArray())
            {
                if (b._started && Running(b)) Send(b, "Update");
            }
            RunCoroutines();
            RunTimers();
            _endOfFrame = true;
            RunCoroutines();
            while (_doomed.Count > 0)
            {
                var o = _doomed[0];
                _doomed.RemoveAt(0);
                DestroyNow(o);
            }
            // Every frame moves game time on by the fixed FrameTime, whatever real time passed. In
            // Unity the step follows the measured length of each frame.
            Time.Advance(FrameTime);
            UnityEngine.Input.EndFrame();
            _frame++;
            _endOfFrame = false;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Runs frames for this much game time.</summary>
        public static void RunFor(float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            int frames = (int)Math.Ceiling(seconds / FrameTime - 0.001);
            for (int i = 1; i <= frames; i++)
            {
                RunFrame();
                int ahead = (int)(i * FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (RealTime && ahead > 0) Thread.Sleep(ahead);
            }
        }

        /// <summary>Runs frames, about 5 ms apart, until done() or the timeout; returns done().</summary>
        public static bool RunUntil(Func<bool> done, float realSecondsTimeout)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds >= realSecondsTimeout) return false;
                RunFrame();
                Thread.Sleep(5);
            }
            return true;
        }

        public static void RegisterScene(string name, Action builder)
        {
            _scenes[name] = builder;
        }

        /// <summary>Destroys every object and clears the loop's state, input, Time, PlayerPrefs cache and quit state; registered scenes stay.</summary>
        public static void Reset()
        {
            _loads.Clear();
            _doomed.Clear();
            foreach (var go in Objects.ToArray())
            {
                if (!go._destroyed && go.transform._parent == null) DestroyTree(go);
            }
            Objects.Clear();
            Behaviours.Clear();
            _coroutines.Clear();
            _timers.Clear();
            _frame = 0;
            _endOfFrame = false;
            _quitting = false;
            QuitRequested = false;
            Time.ResetClock();
            PlayerPrefs.ResetCache();
            Application.ResetState();
            UnityEngine.Input.ResetState();
            EventSystems.EventSystem.current = null;
        }

        /// <summary>Application.Quit: OnApplicationQuit to every behaviour, then quits unless CancelQuit was called in it.
        /// A Quit called from inside OnApplicationQuit after CancelQuit lets the quit go on.</summary>
        internal static void Quit()
        {
            _quitCancelled = false;
            if (_quitting) return;
            _quitting = true;
            foreach (var b in Behaviours.ToArray())
            {
                if (!b._destroyed) Send(b, "OnApplicationQuit");
            }
            _quitting = false;
            // Nothing closes here: a request that is not cancelled only sets QuitRequested. A
            // Unity player ends the application at this point.
            if (!_quitCancelled) QuitRequested = true;
        }

        internal static void CancelQuit()
        {
            _quitCancelled = true;
        }

        // ---- life cycle ----

        private static bool Running(MonoBehaviour b)
        {
            return !b._destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        /// <summary>Calls a parameterless method by name (any access, inherited too); exceptions are logged.</summary>
        internal static void Send(MonoBehaviour b, string name)
        {
            var method = Method(b.GetType(), name);
            if (method == null) return;
            try
            {
                var routine = method.Invoke(b, null) as IEnumerator;
                if (routine != null) StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo Method(Type type, string name)
        {
            Dictionary<string, MethodInfo> methods;
            if (!_methods.TryGetValue(type, out methods)) _methods[type] = methods = new Dictionary<string, MethodInfo>();
            MethodInfo method;
            if (methods.TryGetValue(name, out method)) return method;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                method = t.GetMethod(name, flags, null, System.Type.EmptyTypes, null);
            }
            return methods[name] = method;
        }

        /// <summary>Sends a message to the awoken behaviours of an active object.</summary>
        internal static void SendToObject(GameObject go, string name)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go._components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b != null && b._awake && !b._destroyed) Send(b, name);
            }
        }

        /// <summary>Awake once, then OnEnable if enabled (the object is active).</summary>
        internal static void Awaken(MonoBehaviour b)
        {
            if (!b._awake)
            {
                b._awake = true;
                Send(b, "Awake");
            }
            SyncEnabled(b);
        }

        /// <summary>Sends OnEnable or OnDisable when enabled-and-active changed since the last one.</summary>
        internal static void SyncEnabled(MonoBehaviour b)
        {
            bool on = b._awake && Running(b);
            if (on == b._onEnabled) return;
            b._onEnabled = on;
            Send(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy != wasActive) TreeActiveChanged(go);
        }

        private static void TreeActiveChanged(GameObject go)
        {
            bool on = go.activeInHierarchy;
            foreach (var c in go._components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null || b._destroyed) continue;
                if (on)
                {
                    if (go.activeInHierarchy) Awaken(b);
                }
                else
                {
                    SyncEnabled(b);
                    StopCoroutines(b);
                }
            }
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf) TreeActiveChanged(child.gameObject);
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object o)
        {
            if (o != null) _doomed.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            var go = o as GameObject;
            if (go != null)
            {
                DestroyTree(go);
                return;
            }
            var c = o as Component;
            // A Transform given here is removed like any other component. Unity refuses to destroy
            // a Transform and logs an error instead.
            if (c != null) c.gameObject._components.Remove(c);
            var b = o as MonoBehaviour;
            if (b != null) End(b);
            o._destroyed = true;
        }

        private static void DestroyTree(GameObject root)
        {
            var objects = new List<GameObject>();
            Cloner.Collect(root.transform, objects);
            foreach (var go in objects)
            {
                if (go._destroyed) continue;
                foreach (var c in go._components.ToArray())
                {
                    var b = c as MonoBehaviour;
                    if (b != null) End(b);
                    c._destroyed = true;
                }
                go._destroyed = true;
                Objects.Remove(go);
            }
            var parent = root.transform._parent;
            if (parent != null) parent._children.Remove(root.transform);
        }

        /// <summary>OnDisable and OnDestroy as due; its coroutines and timers stop.</summary>
        private static void End(MonoBehaviour b)
        {
            if (b._destroyed) return;
            if (b._onEnabled)
            {
                b._onEnabled = false;
                Send(b, "OnDisable");
            }
            if (b._awake) Send(b, "OnDestroy");
            b._destroyed = true;
            StopCoroutines(b);
            _timers.RemoveAll(t => t.Owner == (object)b);
            Behaviours.Remove(b);
        }

        // ---- scenes ----

        internal static AsyncOperation LoadScene(string name)
        {
            var operation = new AsyncOperation();
            _loads.Add(new KeyValuePair<string, AsyncOperation>(name, operation));
            return operation;
        }

        private static void RunLoads()
        {
            var loads = _loads.ToArray();
            _loads.Clear();
            foreach (var load in loads)
            {
                foreach (var go in Objects.ToArray())
                {
                    if (!go._destroyed && !go._keep && go.transform._parent == null) DestroyTree(go);
                }
                Action builder;
                // A name with no registered builder still destroys the current roots and finishes
                // the operation. Unity reports that the scene can't be loaded and keeps the
                // current scene.
                if (_scenes.TryGetValue(load.Key, out builder)) builder();
                load.Value.progress = 1f;
                load.Value.isDone = true;
            }
        }

        // ---- coroutines ----

        /// <summary>Runs the routine at once up to its first yield; null (and an error) on an inactive object.</summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine not started: the game object '" + owner.name + "' is inactive.");
                return null;
            }
            var c = new Coroutine(owner, routine);
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c != null) Finish(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (c.Owner == (object)owner) Finish(c);
            }
        }

        private static void Finish(Coroutine c)
        {
            c.Done = true;
            _coroutines.Remove(c);
        }

        /// <summary>Frames have two points where coroutines resume: after Update (even) and at the end of the frame (odd).</summary>
        private static int Tick()
        {
            return _frame * 2 + (_endOfFrame ? 1 : 0);
        }

        private static void RunCoroutines()
        {
            foreach (var c in _coroutines.ToArray())
            {
                if (!c.Done && Ready(c)) Step(c);
            }
        }

        private static bool Ready(Coroutine c)
        {
            var wait = c.Wait;
            if (wait is Coroutine) return ((Coroutine)wait).Done;
            if (wait is WaitForEndOfFrame) return _endOfFrame && Tick() > c.Tick;
            if (_endOfFrame || Tick() <= c.Tick) return false;
            if (wait is WaitForSeconds) return Time.time >= c.WaitEnd;
            if (wait is CustomYieldInstruction) return !((CustomYieldInstruction)wait).keepWaiting;
            if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
            return true;
        }

        /// <summary>Moves the coroutine on until it yields something to wait for; nested enumerators run inside it.</summary>
        private static void Step(Coroutine c)
        {
            while (!c.Done)
            {
                if (c.Stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                var top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.Done) return;
                if (!moved)
                {
                    c.Stack.Pop();
                    continue;
                }
                var yielded = top.Current;
                var custom = yielded as CustomYieldInstruction;
                if (custom != null && !custom.keepWaiting) continue;
                if (custom == null && yielded is IEnumerator)
                {
                    c.Stack.Push((IEnumerator)yielded);
                    continue;
                }
                c.Wait = yielded;
                c.Tick = Tick();
                var seconds = yielded as WaitForSeconds;
                if (seconds != null) c.WaitEnd = Time.time + seconds.Seconds;
                return;
            }
        }

        // ---- Invoke ----

        internal static void AddTimer(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            _timers.Add(new Timer { Owner = owner, Method = method, Due = Time.time + time, Rate = repeatRate });
        }

        internal static void CancelTimers(MonoBehaviour owner, string method)
        {
            _timers.RemoveAll(t => t.Owner == (object)owner && t.Method == method);
        }

        /// <summary>Calls each due timer once; it is due again repeatRate later.</summary>
        private static void RunTimers()
        {
            foreach (var t in _timers.ToArray())
            {
                if (Time.time < t.Due || !_timers.Contains(t)) continue;
                t.Due += t.Rate;
                Send(t.Owner, t.Method);
            }
        }
    }
}
