/*
 * Provides a window onto a range of a byte array that reads, writes, compares, copies and streams
 * that range without copying it first. Sub-views share the same backing array and add their offset
 * to the parent's, so a change through any view shows in every view and in the array itself.
 */
using System;
using System.IO;
using System.Text;
using JetBrains.Annotations;

namespace Garvelin.Common.Helpers
{
    public class ArrayView
    {
        /// <summary>
        /// Shared with every view derived from this one; it is never copied here.
        /// </summary>
        [NotNull] private readonly byte[] _wrappedArray;
        private readonly int _viewStart;
        public readonly int Length;

        public ArrayView([NotNull] byte[] array, int viewStart, int length)
        {
            _wrappedArray = array;
            _viewStart = viewStart;
            Length = length;
        }

        public ArrayView([NotNull] ArrayView view, int start, int length)
        {
            _wrappedArray = view._wrappedArray;
            // Offsets compose: a sub-view at 3 of a view starting at 4 begins at array index 7.
            _viewStart = start + view._viewStart;
            Length = length;
        }

        public ArrayView(byte[] array) : this(array, 0, array.Length)
        {
        }

        public ArrayView([NotNull] ArrayView array, int start) : this(array, start, array.Length - start)
        {
        }

        public byte this[int index]
        {
            get
            {
                // Callers index from the view's start, so this maps the index to the backing
                // array's position.
                index += _viewStart;
                return _wrappedArray[index];
            }
            set
            {
                index += _viewStart;
                _wrappedArray[index] = value;
            }
        }

        public string GetString([NotNull] Encoding encoding)
        {
            return encoding.GetString(_wrappedArray, _viewStart, Length);
        }

        public bool Equals(byte[] bytes)
        {
            // A null array is unequal; otherwise the whole array is wrapped and compared byte by
            // byte.
            return bytes != null && Equals(new ArrayView(bytes));
        }

        public bool Equals(ArrayView bytes)
        {
            if (bytes == null || Length != bytes.Length) return false;
            int index = 0;
            while (index < Length && bytes[index] == this[index]) index++;
            return index == Length;
        }

        public byte[] GetArray()
        {
            // When the view spans the entire array, that same array is returned, so writes to the
            // result change the view.
            if (_viewStart == 0 && Length == _wrappedArray.Length) return _wrappedArray;
            var newArray = new byte[Length];
            Array.Copy(_wrappedArray, _viewStart, newArray, 0, Length);
            return newArray;
        }

        public void CopyToArray(byte[] destination, int destinationIndex, int count)
        {
            // Copies count bytes starting at the view's start; count is not checked against
            // Length.
            Array.Copy(_wrappedArray, _viewStart, destination, destinationIndex, count);
        }

        public static implicit operator ArrayView([NotNull] byte[] x)
        {
            return new ArrayView(x, 0, x.Length);
        }

        public static explicit operator byte[]([NotNull] ArrayView x)
        {
            return x.GetArray();
        }

        public ArrayView SubSet(int start, int length)
        {
            return new ArrayView(this, start, length);
        }

        public ArrayView SubSet(int start)
        {
            return new ArrayView(this, start, Length - start);
        }

        public void WriteToStream(Stream stream, int start, int length)
        {
            // start is relative to this view, as the sub-view adds this view's offset.
            new ArrayView(this, start, length).WriteToStream(stream);
        }

        private void WriteToStream(Stream stream)
        {
            stream.Write(_wrappedArray, _viewStart, Length);
        }

        public void Clear()
        {
            Array.Clear(_wrappedArray, _viewStart, Length);
        }

        public T PerformByteOperation<T>([NotNull] CopyDelegate<T> operation)
        {
            // Passes the backing array with the view's offset and length, so the operation can
            // read the range without a copy.
            return operation(_wrappedArray, _viewStart, Length);
        }

        public delegate T CopyDelegate<T>(byte[] bytes, int offset, int count);
    }
}
