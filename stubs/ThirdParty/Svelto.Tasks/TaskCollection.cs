// Stand-in for Svelto.Tasks' task collections (a third-party task library): SerialTaskCollection
// runs its tasks one after another, ParallelTaskCollection runs them interleaved, a step of each per
// frame. A task's nested enumerators run in place; a task yielding Break.It ends the collection.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Svelto.Tasks
{
    public abstract class TaskCollection : IEnumerator
    {
        protected enum StepResult
        {
            Yielded,
            Finished,
            Broken
        }

        protected readonly List<Stack<IEnumerator>> tasks = new List<Stack<IEnumerator>>();

        public object Current { get; protected set; }

        public void Add(IEnumerator task)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(task);
            tasks.Add(stack);
        }

        public abstract bool MoveNext();

        public void Reset()
        {
            throw new NotSupportedException();
        }

        /// <summary>Advances a task until it yields a value that is no enumerator, ends or breaks.</summary>
        protected static StepResult Step(Stack<IEnumerator> task, out object yielded)
        {
            yielded = null;
            while (task.Count > 0)
            {
                IEnumerator top = task.Peek();
                if (!top.MoveNext())
                {
                    task.Pop();
                    continue;
                }
                if (top.Current is Break)
                {
                    return StepResult.Broken;
                }
                var nested = top.Current as IEnumerator;
                if (nested != null)
                {
                    task.Push(nested);
                    continue;
                }
                yielded = top.Current;
                return StepResult.Yielded;
            }
            return StepResult.Finished;
        }
    }

    public class SerialTaskCollection : TaskCollection
    {
        /// <summary>Passes on what the running task yields (null: wait a frame).</summary>
        public override bool MoveNext()
        {
            while (tasks.Count > 0)
            {
                object yielded;
                StepResult result = Step(tasks[0], out yielded);
                if (result == StepResult.Yielded)
                {
                    Current = yielded;
                    return true;
                }
                if (result == StepResult.Broken)
                {
                    tasks.Clear();
                    break;
                }
                tasks.RemoveAt(0);
            }
            Current = null;
            return false;
        }
    }

    public class ParallelTaskCollection : TaskCollection
    {
        /// <summary>Steps every running task once; what they yield is a wait of one frame.</summary>
        public override bool MoveNext()
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                object yielded;
                StepResult result = Step(tasks[i], out yielded);
                if (result == StepResult.Broken)
                {
                    tasks.Clear();
                    break;
                }
                if (result == StepResult.Finished)
                {
                    tasks.RemoveAt(i--);
                }
            }
            Current = null;
            return tasks.Count > 0;
        }
    }
}
