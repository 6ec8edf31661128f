// Stand-in for Svelto.Tasks' TaskRunner and ITaskRoutine (a third-party task library): a routine
// holds an enumerator and a scheduler and starts the enumerator on it.
using System.Collections;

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

            /// <summary>Runs the enumerator set last; runs started before go on to their end.</summary>
            public void Start()
            {
                _scheduler.StartCoroutine(_enumerator);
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
