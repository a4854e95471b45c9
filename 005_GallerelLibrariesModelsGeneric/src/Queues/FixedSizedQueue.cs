using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Queues
{
    /// <summary>
    /// A thread-safe queue that keeps only the newest Size items; enqueuing past Size drops the
    /// oldest ones.
    /// </summary>
    public class FixedSizedQueue<T> : ConcurrentQueue<T>
    {
        private readonly object _lock = new object();

        public FixedSizedQueue(int size)
        {
            Size = size;
        }

        public int Size { get; }

        public new void Enqueue(T item)
        {
            lock (_lock)
            {
                base.Enqueue(item);
                while (Count > Size && TryDequeue(out _))
                {
                }
            }
        }

        /// <summary>
        /// Enqueues the items in order, so with more than Size items only the last Size stay.
        /// </summary>
        public void Enqueue(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Enqueue(item);
            }
        }

        /// <summary>
        /// A copy of the items, oldest first.
        /// </summary>
        public List<T> GetData() => new List<T>(ToArray());

        public T GetLastOrDefault()
        {
            var data = ToArray();
            return data.Length > 0 ? data[data.Length - 1] : default;
        }
    }
}
