// Stand-in for Svelto.Tasks' StandardSchedulers and its coroutine runner (a third-party task library):
// tasks run as engine coroutines on a hidden object that survives scene loads.
using System.Collections;
using UnityEngine;

namespace Svelto.Tasks
{
    public static class StandardSchedulers
    {
        public static readonly CoroutineMonoRunner coroutineScheduler = new CoroutineMonoRunner();
    }

    public sealed class CoroutineMonoRunner
    {
        internal Coroutine StartCoroutine(IEnumerator task)
        {
            return ThirdParty.CoroutineHost.Run(task);
        }

        internal void StopCoroutine(Coroutine routine)
        {
            ThirdParty.CoroutineHost.Stop(routine);
        }
    }
}
