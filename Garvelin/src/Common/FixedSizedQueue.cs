using System.Collections.Concurrent;

namespace Garvelin.Common
{
    /// <summary>
    /// Concurrent queue that drops its oldest items after each Enqueue so that no more than Size
    /// remain. Because Enqueue hides the base method rather than overriding it, trimming happens
    /// only when the call is made through a FixedSizedQueue reference.
    /// </summary>
    public class FixedSizedQueue<T> : ConcurrentQueue<T>
    {
        public int Size { get; private set; }

        private readonly object syncObject = new object();

        public FixedSizedQueue(int size)
        {
            this.Size = size;
        }

        public new void Enqueue(T obj)
        {
            base.Enqueue(obj);
            // The lock lets only one writer trim at a time. The item itself is added outside the
            // lock, and the count can briefly exceed Size.
            lock (this.syncObject)
            {
                while (base.Count > Size)
                {
                    T outObj;
                    base.TryDequeue(out outObj);
                }
            }
        }
    }
}
