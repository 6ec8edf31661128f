// Stand-in for the engine's UnityEngine.Events: UnityAction delegates (up to four arguments) and UnityEvent (none, one or four).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> Calls = new List<Delegate>();

        internal void Add(Delegate call)
        {
            Calls.Add(call);
        }

        internal void Remove(Delegate call)
        {
            Calls.RemoveAll(d => d == call);
        }

        /// <summary>A copy, so listeners may add or remove listeners while the event runs.</summary>
        internal Delegate[] Snapshot()
        {
            return Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// This stub gives UnityEvent&lt;T0&gt; and the four-argument event only AddListener. In
        /// Unity every generic UnityEvent also has RemoveListener.
        /// </summary>
        public void AddListener(UnityAction<T0> call) { Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot()) call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { Add(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (UnityAction<T0, T1, T2, T3> call in Snapshot()) call(arg0, arg1, arg2, arg3);
        }
    }
}
