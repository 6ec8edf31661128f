// Stand-in for Svelto.Tasks' WWWEnumerator (a third-party task library): a task that lasts until
// the engine's WWW request is done.
using System;
using System.Collections;
using UnityEngine;

namespace Svelto.Tasks
{
    public class WWWEnumerator : IEnumerator
    {
        private readonly WWW _www;

        public WWWEnumerator(WWW www)
        {
            _www = www;
        }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return !_www.isDone;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}
