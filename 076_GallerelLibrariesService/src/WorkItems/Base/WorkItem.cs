/*
 * Runs a recurring background job on its own thread, steered through State and a private
 * auto-reset signal. ThreadProcess waits up to Interval milliseconds on that signal and, on
 * timeout or a Run request, calls ExecuteRun. ExecuteRun executes the subclass's Run on a task
 * while the loop blocks. Stop, Pause, Resume, RunNow and UpdateInterval set State where needed,
 * then signal the loop with an event type it reads on waking. The loop reports suspension and exit
 * to the controller's shared PauseEvent and StopEvent countdowns, which the controller waits on.
 */
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Contracts;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Service.WorkItems.Base
{
    public abstract class WorkItem : Log4NetLogger
    {
        #region Variables

        /// <summary>
        /// Time of the first pause request since the last completed run or resume; Pause(TimeSpan?)
        /// measures its cancel timeout from here.
        /// </summary>
        private DateTime? _firstPaused;
        private long _pauseCount;
        #endregion

        public string CurrentUser { get; protected set; }
        public double Interval { get; protected set; }
        public WorkItemState State { get; internal set; }
        protected string WorkItemName { get; set; }

        #region Delegate and Events

        /// <summary>
        /// Raised by Stop, StopService and both Pause overloads with the requested state, before
        /// the loop acts on it.
        /// </summary>
        public event StateChangeRequestListener OnStateChangeRequested;

        /// <summary>
        /// Raised from the work thread when it enters suspension and when it exits.
        /// </summary>
        public event StateChangedListener OnStateChanged;

        private void SetOnStateChangeRequested(WorkItemState workItemState)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null test and the call cannot cause a null reference.
            var handler = OnStateChangeRequested as StateChangeRequestListener;
            handler?.Invoke(workItemState);
        }

        private void SetOnStateChanged(WorkItemState workItemState)
        {
            StateChangedListener ev = OnStateChanged;
            ev?.Invoke(workItemState);
        }

        #endregion

        /// <summary>
        /// Each Set wakes the loop once, but EventType is a single field, so a second request made
        /// before the loop wakes replaces the first: Pause followed quickly by Run is seen only as
        /// Run.
        /// </summary>
        private readonly WorkItemEvent _controller = new WorkItemEvent(false);
        /// <summary>
        /// Keeps Resume's write of Idle and the loop's promotion to Suspended apart, so a late
        /// promotion cannot undo a resume.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Replaced for each run; Pause(TimeSpan?) cancels it once the pause timeout has passed.
        /// </summary>
        private CancellationTokenSource _cancelTokenForRun;

        public readonly WorkItemController workItemController = WorkItemController.Instance;
        /// <summary>
        /// CompletedRun is set after every ExecuteRun call, even one that did not run; HasPaused is
        /// set when the loop first enters suspension.
        /// </summary>
        public EventWaitHandle CompletedRun = new AutoResetEvent(false);
        public EventWaitHandle HasPaused = new AutoResetEvent(false);

        public bool IsStopped => State == WorkItemState.Stopped;

        public bool IsPausing => State == WorkItemState.SuspendRequested;
        /// <summary>
        /// True once this item has counted itself down on PauseEvent for the current suspension. It
        /// prevents a second signal and tells the Resume branch and the exit path whether to give
        /// the count back.
        /// </summary>
        protected bool Signaled;

        #region Constructor(s)

        /// <summary>
        /// Subscribing to the controller's Stopping event lets StopAll reach every constructed
        /// item.
        /// </summary>
        public WorkItem(double interval, string currentUser, ref IServiceSettings settings, string log4NetLoggerName = null) : base(ref settings, log4NetLoggerName)
        {
            CurrentUser = currentUser;
            Interval = interval;
            workItemController.Stopping += StopService;
            State = WorkItemState.Unstarted;
        }

        #endregion

        internal void ThreadProcess()
        {
            // start marks when the current full interval began and end when the last wait
            // returned; their difference lets an interval change or a resume shorten the next
            // wait.
            DateTime start = DateTime.Now, end = DateTime.Now;
            bool intervalUpdate = false;

            try
            {
                while (State != WorkItemState.StopRequested)
                {
                    TimeSpan waitTimeSpan = TimeSpan.FromMilliseconds(Interval);

                    // While suspended or asked to suspend, the wait has no timeout, so only a new
                    // signal wakes the loop.
                    if ((State == WorkItemState.Suspended && !intervalUpdate) ||
                        ((State == WorkItemState.SuspendRequested && !intervalUpdate)))
                    {
                        waitTimeSpan = TimeSpan.FromMilliseconds(-1);

                        // Reporting happens once per suspension; later passes just wait again.
                        if (!Signaled)
                        {
                            HasPaused.Set();
                            SetOnStateChanged(WorkItemState.Suspended);

                            workItemController.PauseEvent.Signal();
                            Signaled = true;

                            lock (_stateLock)
                            {
                                // Only SuspendRequested is promoted; if Resume already set Idle,
                                // that state stays.
                                if (State == WorkItemState.SuspendRequested)
                                {
                                    State = WorkItemState.Suspended;
                                }
                            }
                        }
                    }
                    else if (intervalUpdate)
                    {
                        // Waits only the rest of the current period: Interval 10000 with 3000 ms
                        // elapsed gives 7000 ms.
                        waitTimeSpan = TimeSpan.FromMilliseconds(Interval).Subtract(end.Subtract(start));
                        intervalUpdate = false;

                        // A negative remainder means the period already ran out, for example the
                        // interval was cut to 2000 after 3000 ms, or a resume came after a long
                        // pause. RunNow makes the coming full-interval wait return at once with a
                        // Run request.
                        if (waitTimeSpan < new TimeSpan(0))
                        {
                            waitTimeSpan = TimeSpan.FromMilliseconds(Interval);
                            RunNow();
                        }
                    }

                    // start moves only when a full interval begins, so shortened or unbounded
                    // waits keep measuring from the original period start.
                    if (waitTimeSpan == TimeSpan.FromMilliseconds(Interval))
                    {
                        start = DateTime.Now;
                    }

                    var isWaitActive = _controller.WaitOne(waitTimeSpan);
                    end = DateTime.Now;

                    // Checked right after waking so a stop wins over any pending event type.
                    if (State == WorkItemState.StopRequested)
                    {
                        break;
                    }

                    // Timeout (attempt to perform run)
                    if (!isWaitActive && State == WorkItemState.Idle && _controller.EventType == WorkItemEventType.None)
                    {
                        ExecuteRun();
                    }
                    else
                    {
                        switch (_controller.EventType)
                        {
                            // Run on timer pass or Run manually called
                            case WorkItemEventType.Run:
                                // Each case clears EventType before acting so the next wake sees
                                // no stale request; ExecuteRun ignores the run unless the item is
                                // Idle.
                                _controller.EventType = WorkItemEventType.None;
                                ExecuteRun();
                                break;
                            case WorkItemEventType.Stop:
                                _controller.EventType = WorkItemEventType.None;
                                return;
                            case WorkItemEventType.UpdateInterval:
                                _controller.EventType = WorkItemEventType.None;
                                // Ignored while suspended; a resume triggers the same
                                // recalculation anyway.
                                if (State != WorkItemState.Suspended && State != WorkItemState.SuspendRequested)
                                {
                                    intervalUpdate = true;
                                }
                                break;
                            case WorkItemEventType.Resume:
                                _controller.EventType = WorkItemEventType.None;
                                if (Signaled)
                                {
                                    intervalUpdate = true;
                                    // AddCount throws once the countdown has reached zero, so a
                                    // finished countdown is reset to 1 instead.
                                    if (workItemController.PauseEvent.IsSet)
                                    {
                                        workItemController.PauseEvent.Reset(1);
                                    }
                                    else
                                    {
                                        workItemController.PauseEvent.AddCount();
                                    }
                                }
                                Signaled = false;
                                break;
                            // Pause only needs to wake the loop; State was already set, so the
                            // next pass enters the suspended branch.
                            case WorkItemEventType.Pause:
                                _controller.EventType = WorkItemEventType.None;
                                break;
                            default:
                                break;
                        }
                    }
                }

                return;
            }
            catch (ThreadAbortException e)
            {
                // Thread.Abort from StopAll lands here; the runtime re-raises it after the catch
                // and finally still runs.
                LogInformation(WorkItemName + " has been terminated!", e);

                return;
            }
            finally
            {
                SetOnStateChanged(WorkItemState.Stopped);
                LogInformation(WorkItemName + " has stopped");

                // Counting down here, unless already done, keeps pause waits from blocking on an
                // exited thread.
                if (!Signaled)
                {
                    workItemController.PauseEvent.Signal();
                }
                workItemController.StopEvent.Signal();
                State = WorkItemState.Stopped;
            }
        }

        /// <summary>
        /// Acts only from Idle: marks Running, starts Run on a task with a fresh token and blocks
        /// the loop until the continuation ends or the token is cancelled. Run receives no token,
        /// so cancelling only releases this wait.
        /// </summary>
        private void ExecuteRun()
        {
            string workItem = WorkItemName;

            try
            {
                if (State == WorkItemState.Idle)
                {
                    State = WorkItemState.Running;

                    _cancelTokenForRun = new CancellationTokenSource();
                    CancellationToken token = _cancelTokenForRun.Token;

                    Task.Factory.StartNew(() =>
                    {
                        Run();
                    }, token)
                    .ContinueWith(t =>
                    {
                        string taskName = workItem;
                        string taskStatus = t.IsCanceled.ToString();

                        Debug.WriteLine(taskName + " run task canceled: " + taskStatus);
                        if (t.IsFaulted)
                        {
                            // GetResult rethrows the task's own exception; the outer Wait then
                            // throws it wrapped in an AggregateException, logged by the general
                            // catch.
                            t.GetAwaiter().GetResult();
                        }
                    }).Wait(token);
                }
                return;
            }
            catch (OperationCanceledException e)
            {
                // Wait(token) throws this when Pause(TimeSpan?) cancelled the token, logged as a
                // forced cancel.
                if (_cancelTokenForRun.IsCancellationRequested)
                {
                    LogWarning(WorkItemName + " run was canceled with force");
                }
                else
                {
                    LogWarning(WorkItemName + " run exception occurred", e);
                }
                return;
            }
            catch (ThreadAbortException)
            {
                // Rethrown so ThreadProcess logs the termination instead of it becoming a run
                // warning.
                throw;
            }
            catch (Exception e)
            {
                LogWarning(WorkItemName + " run exception occurred", e);
                return;
            }
            finally 
            {
                // Only a run still marked Running returns to Idle, so a stop or pause requested
                // meanwhile keeps its state; clearing _firstPaused restarts the pause-timeout
                // clock.
                if (State == WorkItemState.Running)
                {
                    _firstPaused = null;
                    State = WorkItemState.Idle;
                }

                CompletedRun.Set();
            }

        }

        /// <summary>
        /// Offers StartUp options for thread
        /// </summary>
        /// <param name="runInstantOnStart">Should the action run instantly after the thread-start?</param>
        public virtual void Start(bool runInstantOnStart = false)
        {
            // The controller starts this item's registered thread if unstarted; First throws if
            // the item was never added with AddWorkItem.
            workItemController.Start(this);
            if (runInstantOnStart)
            {
                _controller.Run();
            }
            _firstPaused = null;

            State = WorkItemState.Idle;
        }

        /// <summary>
        /// Stops the Thread
        /// </summary>
        public virtual void Stop()
        {
            // State is set before signaling so the loop exits at its next check even if another
            // request overwrites the event type.
            State = WorkItemState.StopRequested;
            SetOnStateChangeRequested(WorkItemState.StopRequested);
            _controller.Stop();
        }

        /// <summary>
        /// Resume the Thread
        /// </summary>
        public virtual void Resume()
        {
            _firstPaused = null;

            // Under the lock the loop's promotion cannot overwrite Idle; the Resume signal then
            // ends the unbounded wait.
            lock (_stateLock)
            {
                State = WorkItemState.Idle;
            }
            _controller.Resume();
        }

        /// <summary>
        /// Pauses the Thread
        /// </summary>
        public virtual void Pause(TimeSpan? timeout)
        {
            // The first call in a pause streak stamps the time. Example: timeout 30 s, first call
            // at 0 s; the controller re-sends Pause every 1 or 5 s, and the first call after 30 s
            // cancels the running task's wait.
            if (!_firstPaused.HasValue)
            {
                _pauseCount = 0;

                _firstPaused = DateTime.UtcNow;
            }

            if (timeout.HasValue)
            {
                if (DateTime.UtcNow > _firstPaused.Value.Add(timeout.Value))
                {
                    _cancelTokenForRun?.Cancel();
                }
            }

            State = WorkItemState.SuspendRequested;
            SetOnStateChangeRequested(WorkItemState.SuspendRequested);
            _controller.Pause();
            _pauseCount++;
        }

        /// <summary>
        /// Pauses the Thread
        /// </summary>
        public virtual void Pause()
        {
            // Unlike the timeout overload, never cancels a run and leaves _pauseCount alone.
            if (!_firstPaused.HasValue)
            {
                _firstPaused = DateTime.UtcNow;
            }
            State = WorkItemState.SuspendRequested;
            SetOnStateChangeRequested(WorkItemState.SuspendRequested);
            _controller.Pause();
        }

        /// <summary>
        /// Run the Thread
        /// </summary>
        public virtual void RunNow()
        {
            _controller.Run();
        }

        public virtual void UpdateInterval(double interval)
        {
            // An equal value does nothing; before start or after stop only the property changes,
            // used at the next wait.
            if (this.Interval != interval)
            {
                LogInformation($"{WorkItemName} update timer interval. From Interval={Interval} to Interval={interval}");
                Interval = interval;
                if (State != WorkItemState.Unstarted && State != WorkItemState.Stopped)
                {
                    _controller.UpdateInterval();
                }
            }
        }

        protected abstract void Run();

        /// <summary>
        /// Handler for the controller's Stopping event, with the same effect as Stop plus a log
        /// line.
        /// </summary>
        public void StopService(object sender, EventArgs e)
        {
            LogInformation(WorkItemName + " is stopping");
            State = WorkItemState.StopRequested;
            SetOnStateChangeRequested(WorkItemState.StopRequested);
            _controller.Stop();
        }
    }
}
