/*
 * Pairs a work item with the thread that runs its ThreadProcess, as kept in the controller's list.
 */
using System.Threading;

namespace Gallerel.Libraries.Service.WorkItems.Base
{
    public class WorkThread
    {
        public WorkThread(WorkItem workItem, Thread thread)
        {
            WorkItem = workItem;
            Thread = thread;
        }

        public Thread Thread
        {
            get;
            set;
        }

        public WorkItem WorkItem
        {
            get;
            set;
        }

    }
}
