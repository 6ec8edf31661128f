/*
 * Enumerates the first size elements of an array in index order, without copying the array.
 * Because it is a struct, each copy keeps its own position. Current holds the last element
 * returned and reverts to default once MoveNext passes the end.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Svelto.DataStructures
{
    public struct FasterListEnumerator<T>:IEnumerator<T>
    {
        public FasterListEnumerator(T[] buffer, int size)
        {
            _size = size;
            _counter = 0;
            _buffer = buffer;
            _current = default(T);
        }

        /// <summary>
        /// Drops only the array reference; the count and position are left unchanged.
        /// </summary>
        public void Dispose()
        { _buffer = null; }

        /// <summary>
        /// Example: a size of 3 yields elements 0, 1 and 2, then returns false and resets Current
        /// to default.
        /// </summary>
        public bool MoveNext()
        {
            if (_counter < _size)
            {
                _current = _buffer[_counter++];
                return true;
            }

            _current = default(T);
            return false;
        }

        public T Current
        { get { return _current; } }

        /// <summary>
        /// Rewinds only the position; Current keeps its last value until the next MoveNext.
        /// </summary>
        public void Reset()
        { _counter = 0; }

        object System.Collections.IEnumerator.Current
        { get { return _current; } }

        T IEnumerator<T>.Current
        { get { return _current; } }

        bool System.Collections.IEnumerator.MoveNext()
        {
            return MoveNext();
        }

        void System.Collections.IEnumerator.Reset()
        {
            Reset();
        }

        T[] _buffer;
        int _counter;
        int _size;

        T _current;
    }
}
