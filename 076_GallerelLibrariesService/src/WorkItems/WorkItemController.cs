/*
 * Process-wide singleton that registers work items, gives each a thread on its ThreadProcess and
 * coordinates them as a group. AddWorkItem creates the thread and raises the shared PauseEvent and
 * StopEvent countdowns. StartAll starts unstarted threads and then sends queued instant runs.
 * Pause methods ask items to suspend, then block on PauseEvent while re-sending requests; each
 * item's loop counts it down as it suspends or exits. StopAll raises Stopping, which each WorkItem
 * subscribes to, then joins and if needed aborts the threads.
 */
using Gallerel.Libraries.Service.WorkItems.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Gallerel.Libraries.Service.WorkItems
{
    /// <summary>
    /// Controller class for work items
    /// </summary>
    public sealed class WorkItemController
    {
        #region Delegate(s) and Event(s)
        public delegate void StoppingEventHandler(object sender, EventArgs e);

        public event StoppingEventHandler Stopping;

        private void OnStopping(EventArgs e)
        {
            StoppingEventHandler stopping = Stopping;
            stopping?.Invoke(this, e);
        }
        #endregion
        /// <summary>
        /// Counted down by each item's loop when it suspends or exits; the pause methods wait for
        /// zero.
        /// </summary>
        public CountdownEvent PauseEvent;
        /// <summary>
        /// Counted down by each item's loop when it exits.
        /// </summary>
        public CountdownEvent StopEvent;

        private static readonly WorkItemController instance = new WorkItemController();

        private readonly IList<WorkThread> workThreadItems = new List<WorkThread>();
        /// <summary>
        /// Items added with runInstantOnStart, given a RunNow by StartAll after the threads are
        /// started.
        /// </summary>
        private readonly Queue<WorkThread> startupWorkItems = new Queue<WorkThread>();
        private WorkItemController() { }

        /// <summary>
        /// All returns true for an empty list, so a controller with no items reports stopped.
        /// </summary>
        public bool IsStopped => workThreadItems.All(wi => wi.WorkItem.IsStopped);

        /// <summary>
        /// Gets the instance of this singleton
        /// </summary>
        public static WorkItemController Instance => instance;

        /// <summary>
        /// Stops all running work items
        /// </summary>
        public void StopAll()
        {
            Trace.WriteLine("Firing stop service.");
            OnStopping(EventArgs.Empty);

            // Joins each started thread for up to 60 s; All stops at the first timeout, and then
            // every thread not yet Stopped is aborted.
            if (!workThreadItems.Where(wti => wti.Thread.ThreadState != System.Threading.ThreadState.Unstarted).All(wti => wti.Thread.Join(TimeSpan.FromSeconds(60))))
            {
                workThreadItems.Where(wti => wti.Thread.ThreadState != System.Threading.ThreadState.Stopped).ToList().ForEach(wti => wti.Thread.Abort());
            }

            workThreadItems.Clear();
        }

        public void PauseAllExcept(List<WorkItem> workItems)
        {
            PauseAllExcept(workItems, default);
        }
        public void PauseAllExcept(List<WorkItem> workItems, TimeSpan? cancelTimeout)
        {
            // Excepted items are matched by reference.
            foreach (var workItem in workThreadItems.Where(wti => !workItems.Any(wi => wi == wti.WorkItem)))
            {
                workItem.WorkItem.Pause(cancelTimeout);
            }

            // The controller is a singleton, so this signals the shared PauseEvent once per
            // excepted item while count remains, standing in for suspensions those items will not
            // report.
            foreach (var wi in workItems.Where(wi => wi.workItemController.PauseEvent.CurrentCount > 0))
            {
                wi.workItemController.PauseEvent.Signal();
            }

            bool check;
            do
            {
                // Polls once a second; each timeout re-sends Pause to unsuspended items, which
                // also lets WorkItem.Pause's cancel timeout fire.
                check = PauseEvent.Wait(1000);
                if (!check)
                {
                    foreach (var workItem in workThreadItems.Where(wti => wti.WorkItem.State != WorkItemState.Suspended && !workItems.Any(wi => wi == wti.WorkItem)))
                    {
                        workItem.WorkItem.Pause(cancelTimeout);
                    }
                }
            } while (!check);

            // Returns the count to its initial value so a later pause can wait again.
            PauseEvent.Reset();
        }
        public void PauseAllExcept(WorkItem workItem, TimeSpan? cancelTimeout)
        {
            PauseAllExcept(new List<WorkItem> { workItem }, cancelTimeout);
        }
        public void PauseAllExcept(WorkItem workItem)
        {
            PauseAllExcept(new List<WorkItem> { workItem });
        }
        public void PauseAll(TimeSpan? cancelTimeout)
        {
            foreach (var wt in workThreadItems)
            {
                if (wt.WorkItem.State != WorkItemState.Suspended)
                {
                    wt.WorkItem.Pause(cancelTimeout);
                }
            }

            // Waiting is skipped when every item is already suspended.
            if (workThreadItems.Where(w => w.WorkItem.State != WorkItemState.Suspended).Count() > 0)
            {
                bool check;
                do
                {
                    // Polls every 5 s and ends when the countdown reaches zero or a state check
                    // finds all items suspended; laggards get Pause re-sent.
                    check = PauseEvent.Wait(5000);
                    if (!check)
                    {
                        if (workThreadItems.Where(w => w.WorkItem.State != WorkItemState.Suspended).Count() == 0)
                        {
                            check = true;
                        }

                        foreach (var workItem in workThreadItems.Where(w => w.WorkItem.State != WorkItemState.Suspended))
                        {
                            workItem.WorkItem.Pause(cancelTimeout);
                        }
                    }
                } while (!check);
            }

            PauseEvent.Reset();
        }
        public void PauseAll()
        {
            PauseAll(default);
        }

        /// <summary>
        /// Starts the thread of a work item that hasn't been started yet
        /// </summary>
        /// <param name="workItem">The specific work item to start the thread for</param>
        internal void Start(WorkItem workItem)
        {
            // First throws if the item was never added.
            var workThread = workThreadItems.Where(wti => wti.WorkItem == workItem).First();

            if (workThread.Thread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                workThread.Thread.Start();
            }
        }

        public void ResumeAllExcept(List<WorkItem> workItems)
        {
            // Unlike ResumeAll there is no state filter: every non-excepted item is set Idle and
            // signaled.
            foreach (var workItem in workThreadItems.Where(wti => !workItems.Any(wi => wi == wti.WorkItem)))
            {
                workItem.WorkItem.Resume();
            }
        }

        public void ResumeAllExcept(WorkItem workItem)
        {
            ResumeAllExcept(new List<WorkItem> { workItem });
        }

        /// <summary>
        /// Resumes all paused work items
        /// </summary>
        public void ResumeAll()
        {
            foreach (var wt in workThreadItems.Where(w => w.WorkItem.State == WorkItemState.Suspended || w.WorkItem.State == WorkItemState.SuspendRequested))
            {
                wt.WorkItem.Resume();
            }
        }

        /// <summary>
        /// Returns the amount of work items currently managed
        /// </summary>
        /// <returns>Amount of work items</returns>
        public int CountWorkItems()
        {
            return workThreadItems.Count();
        }

        /// <summary>
        /// Adds a work item to the queue
        /// </summary>
        /// <param name="workItem">Work item to add</param>
        public void AddWorkItem(WorkItem workItem, bool runInstantOnStart = false)
        {
            // The thread is only created here; StartAll or the item's Start starts it.
            SetUpCounterEvents();
            Thread thread = new Thread(workItem.ThreadProcess);
            WorkThread wt = new WorkThread(workItem, thread);
            workThreadItems.Add(wt);

            if (runInstantOnStart)
            {
                startupWorkItems.Enqueue(wt);
            }
        }

        public void RemoveWorkItem(WorkItem workItem)
        {
            // Throws if absent; the stop is requested but not joined, and the thread's exit still
            // counts down the shared events.
            var wi = workThreadItems.Where(wti => wti.WorkItem == workItem).First();
            wi.WorkItem.Stop();

            workThreadItems.Remove(wi);
        }

        public void RemoveAll()
        {
            foreach (var wt in workThreadItems)
            {
                wt.WorkItem.Stop();
            }

            workThreadItems.Clear();
        }

        public List<WorkItem> GetWorkItems()
        {
            // Returns a new list, so changing it leaves the managed items unchanged.
            return workThreadItems.Select(wti => wti.WorkItem).ToList();
        }

        public void StartAll()
        {
            foreach (var workThread in workThreadItems)
            {
                if (workThread.Thread.ThreadState == System.Threading.ThreadState.Unstarted)
                {
                    // The thread starts before WorkItem.Start sets Idle; the item's own call back
                    // into the controller then finds it started and does nothing.
                    workThread.Thread.Start();
                    workThread.WorkItem.Start(false);
                }
            }

            // Drained after all threads start, including items whose threads were started earlier.
            while (startupWorkItems.Count > 0)
            {
                startupWorkItems.Dequeue().WorkItem.RunNow();
            }
        }

        /// <summary>
        /// Creates each countdown at 1 on the first add and adds one per later add. AddCount throws
        /// at zero, so a finished countdown is reset to 1: three adds give 3, all three suspending
        /// gives 0, and a fourth add resets to 1.
        /// </summary>
        private void SetUpCounterEvents()
        {
            if (PauseEvent == null)
            {
                PauseEvent = new CountdownEvent(1);
            }
            else
            {
                if (PauseEvent.IsSet)
                {
                    PauseEvent.Reset();
                }
                else
                {
                    PauseEvent.AddCount();
                }
            }

            if (StopEvent == null)
            {
                StopEvent = new CountdownEvent(1);
            }
            else
            {
                if (StopEvent.IsSet)
                {
                    StopEvent.Reset();
                }
                else
                {
                    StopEvent.AddCount();
                }
            }
        }
    }
}
