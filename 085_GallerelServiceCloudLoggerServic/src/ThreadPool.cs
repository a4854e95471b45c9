using System.Collections.Generic;
using System.Threading;

namespace Gallerel.Service.CloudLoggerService
{
    /// <summary>
    /// Background worker thread pool.
    /// </summary>
    public class ThreadPool
    {
        /// <summary>
        /// The thread collection.
        /// </summary>
        private IList<Thread> _threads;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadPool"/> class.
        /// </summary>
        public ThreadPool()
        {
            _threads = new List<Thread>();
        }

        /// <summary>
        /// Search for <c>alive</c> thread in this pool.
        /// </summary>
        /// <returns><c>true</c> if alive thread exists in this pool, <c>false</c> if no alive thread found.</returns>
        public bool HaveAlive()
        {
            foreach (var thread in _threads)
            {
                if (thread.IsAlive)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Add a thread to the pool.
        /// </summary>
        /// <param name="thread">background worker.</param>
        internal void Add(Thread thread)
        {
            // Threads are never removed, so the pool grows only within one run and is discarded
            // afterwards.
            _threads.Add(thread);
        }

    }
}
