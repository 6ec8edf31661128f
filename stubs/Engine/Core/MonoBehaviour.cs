// Stand-in for the engine's MonoBehaviour (UnityEngine): coroutines and InvokeRepeating by method name; the life cycle is in Host.Frames.cs.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awake;
        [NonSerialized] internal bool _started;
        [NonSerialized] internal bool _onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Host.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Host.StopCoroutine(routine);
        }

        public void StopAllCoroutines()
        {
            Host.StopCoroutines(this);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Host.AddTimer(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName)
        {
            Host.CancelTimers(this, methodName);
        }
    }
}
