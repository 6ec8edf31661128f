// Stand-in for Svelto.Tasks' IEnumerator extensions (a third-party task library): run a task on a
// scheduler and get an enumerator that lasts until that task ends.
using System;
using System.Collections;

namespace Svelto.Tasks
{
    public static class TaskRunnerExtensions
    {
        public static IEnumerator ThreadSafeRunOnSchedule(this IEnumerator task, CoroutineMonoRunner runner)
        {
            var continuation = new Continuation();
            runner.StartCoroutine(RunAndSignal(task, continuation));
            return continuation;
        }

        private static IEnumerator RunAndSignal(IEnumerator task, Continuation continuation)
        {
            yield return task;
            continuation.done = true;
        }

        private sealed class Continuation : IEnumerator
        {
            internal volatile bool done;

            public object Current
            {
                get { return null; }
            }

            public bool MoveNext()
            {
                return !done;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }
        }
    }
}
