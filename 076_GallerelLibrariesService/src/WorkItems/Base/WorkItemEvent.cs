using System.Threading;

namespace Gallerel.Libraries.Service.WorkItems.Base
{
    /// <summary>
    /// Auto-reset event carrying the kind of the last signal; a new signal sent before the thread
    /// wakes overwrites the earlier kind.
    /// </summary>
    public sealed class WorkItemEvent : EventWaitHandle
    {
        /// <summary>
        /// Current EventType to wait for
        /// </summary>
        public WorkItemEventType EventType;

        /// <summary>
        /// Constructor for WorkItemEvent
        /// </summary>
        /// <param name="runImmiditaly">Run at start</param>
        public WorkItemEvent(bool runImmiditaly)
            : base(runImmiditaly, EventResetMode.AutoReset)
        {
        }

        /// <summary>
        /// Sends a stop-signal
        /// </summary>
        public void Stop()
        {
            EventType = WorkItemEventType.Stop;
            Set();
        }

        /// <summary>
        /// Sends a pause-signal
        /// </summary>
        public void Pause()
        {
            EventType = WorkItemEventType.Pause;
            Set();
        }

        /// <summary>
        /// Sends a run-signal
        /// </summary>
        public void Run()
        {
            EventType = WorkItemEventType.Run;
            Set();
        }

        internal void Resume()
        {
            EventType = WorkItemEventType.Resume;
            Set();
        }

        internal void UpdateInterval()
        {
            EventType = WorkItemEventType.UpdateInterval;
            Set();
        }
    }
}
