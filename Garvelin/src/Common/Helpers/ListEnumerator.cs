/*
 * Enumerates an IList by position, reading each item live from the list whenever Current is read.
 */
using System.Collections;
using System.Collections.Generic;

namespace Garvelin.Common.Helpers
{
    public class ListEnumerator<T> : IEnumerator<T>
    {
        [NotNull]
        private readonly IList<T> _list;

        private int _currentIndex = -1;

        public ListEnumerator([NotNull] IList<T> list)
        {
            _list = list;
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            // Starts from -1, so the first call lands on index 0; read Current only after this
            // returns true.
            return ++_currentIndex < _list.Count;
        }

        public void Reset()
        {
            _currentIndex = -1;
        }

        public T Current => _list[_currentIndex];

        object IEnumerator.Current => Current;
    }
}
