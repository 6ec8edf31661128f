// Not a library type: the hidden engine object on which the replacements run their coroutines
// (Svelto.Tasks' coroutine scheduler and the speech service's answers). It survives scene loads and
// is made again when the host destroyed it.
using System.Collections;
using UnityEngine;

namespace ThirdParty
{
    internal static class CoroutineHost
    {
        private static Runner _runner;

        internal static Coroutine Run(IEnumerator routine)
        {
            if (_runner == null)
            {
                var host = new GameObject("ThirdPartyCoroutineHost");
                Object.DontDestroyOnLoad(host);
                _runner = host.AddComponent<Runner>();
            }
            return _runner.StartCoroutine(routine);
        }

        internal static void Stop(Coroutine routine)
        {
            if (_runner != null)
            {
                _runner.StopCoroutine(routine);
            }
        }

        internal sealed class Runner : MonoBehaviour
        {
        }
    }
}
