// Stand-in for Svelto.Tasks' TaskRunner and ITaskRoutine (a third-party task library): a routine
// holds an enumerator and a scheduler and starts the enumerator on it.
using System.Collections;
using UnityEngine;

namespace Svelto.Tasks
{
    public class TaskRunner
    {
        private static readonly TaskRunner _instance = new TaskRunner();

        public static TaskRunner Instance
        {
            get { return _instance; }
        }

        /// <summary>A routine that can be given enumerators and started again and again.</summary>
        public ITaskRoutine AllocateNewTaskRoutine()
        {
            return new TaskRoutine();
        }

        private sealed class TaskRoutine : ITaskRoutine
        {
            private CoroutineMonoRunner _scheduler = StandardSchedulers.coroutineScheduler;
            private IEnumerator _enumerator;
            private Coroutine _running;

            public ITaskRoutine SetScheduler(CoroutineMonoRunner scheduler)
            {
                _scheduler = scheduler;
                return this;
            }

            public ITaskRoutine SetEnumerator(IEnumerator enumerator)
            {
                _enumerator = enumerator;
                return this;
            }

            /// <summary>Runs the enumerator set last; the run this routine started before stops.</summary>
            public void Start()
            {
                if (_running != null)
                {
                    _scheduler.StopCoroutine(_running);
                }
                _running = _scheduler.StartCoroutine(_enumerator);
            }
        }
    }

    public interface ITaskRoutine
    {
        ITaskRoutine SetScheduler(CoroutineMonoRunner scheduler);

        ITaskRoutine SetEnumerator(IEnumerator enumerator);

        void Start();
    }
}
