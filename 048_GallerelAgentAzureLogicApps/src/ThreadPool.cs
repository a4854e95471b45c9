/*
 * Collects threads, starts them together, reports whether any still runs, and on disposal aborts
 * each and empties the list. Add all threads before calling Start once, since a thread that has
 * started cannot be started again.
 */
using System.Threading;

namespace Gallerel.Agent.AzureLogicApps
{
    using System.Collections.Generic;


    public class ThreadPool : System.IDisposable
    {
        #region Fields

        private IList<Thread> _threads;

        #endregion Fields

        #region Constructors

        public ThreadPool()
        {
            _threads = new System.Collections.Generic.List<System.Threading.Thread>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// An empty pool, or one whose threads have all ended, gives false.
        /// </summary>
        public bool IsAlive()
        {
            foreach (var thread in _threads)
            {
                if (thread.IsAlive)
                    return true;
            }

            return false;
        }

        internal void Add(Thread thread)
        {
            _threads.Add(thread);
        }

        internal void Start()
        {
            // Each thread receives its own Name as the start argument.
            foreach (var thread in _threads)
                thread.Start(thread.Name);
        }

        public void Dispose()
        {
            foreach (var t in _threads)
            {
                // Swallowing Abort failures lets the loop reach every thread and then the Clear.
                try
                {
                    t.Abort();
                }
                catch { }
            }

            _threads.Clear();
        }

        #endregion Methods
    }
}
