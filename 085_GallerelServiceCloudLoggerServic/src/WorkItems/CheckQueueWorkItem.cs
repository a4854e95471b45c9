/*
 * Consumes one ActiveMQ queue kind, single events or batches as chosen by the event type, with
 * several consumer threads per run. Run clamps the consumer count to 1..10 and starts that many
 * background threads. Each thread builds its own ActiveMqHelper, adds it to the shared list and
 * waits in StartWaitForMessages. Run polls every 50 ms until all threads have ended and logs
 * throughput once a minute. A stop request stops and clears every registered helper under the list
 * lock, and Run finishes and drops the list once all consumer threads return.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Service.WorkItems.Base;

using Gallerel.Service.CloudLoggerService.Models.Settings;
using Gallerel.Service.CloudLoggerService.Helpers;
using Gallerel.Service.CloudLoggerService.Models;

namespace Gallerel.Service.CloudLoggerService.WorkItems
{
    /// <summary>
    /// Pickup queue work item.
    /// </summary>
    class CheckQueueWorkItem : WorkItem
    {
        private ExtendedServiceSettings _settings;

        private Type _eventType;

        /// <summary>
        /// Shared by Run, the consumer threads and the stop handler. It is created at the start of
        /// each run, set to null at its end, and locked whenever items are added or cleared.
        /// </summary>
        private List<ActiveMqHelper> _helpers;

        /// <summary>
        /// Used only in thread names: index 1 with the second thread gives "ActiveMqThread_1_1".
        /// </summary>
        private int _activeMqIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckQueueWorkItem"/> class.
        /// </summary>
        /// <param name="interval">Interval in <c>milliseconds</c>.</param>
        /// <param name="currentUser">Username.</param>
        /// <param name="settings">ServiceApi settings.</param>
        public CheckQueueWorkItem(double interval, string currentUser, ref IServiceSettings settings, Type eventType, int activeMqIndex) : base(interval, currentUser, ref settings)
        {
            base.WorkItemName = $"CheckQueueWorkItem ({eventType.Name})";
            _settings = (ExtendedServiceSettings)settings;
            _eventType = eventType;
            _activeMqIndex = activeMqIndex;

            base.OnStateChangeRequested += ActiveMqPickupWorkItem_OnStateChangeRequested;
        }

        /// <summary>
        /// Copies the field to a local because Run's finally block can set it to null concurrently.
        /// The lock keeps Clear from interleaving with a thread adding its helper.
        /// </summary>
        void ActiveMqPickupWorkItem_OnStateChangeRequested(WorkItemState workItemState)
        {
            if (workItemState == WorkItemState.StopRequested || workItemState == WorkItemState.Stopped)
            {
                // State is going to Stopped, tell ActiveMQ helper to Stop

                var helpers = _helpers;
                if (helpers != null)
                {
                    lock (helpers)
                    {
                        foreach (var helper in helpers)
                        {
                            helper.Stop();
                        }

                        helpers.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Every consumer thread adds its own helper to the shared list, under a lock on the list
        /// since the consumer threads start together.
        /// </summary>
        private void ThreadEntry()
        {
            // Each consumer builds its own option and helper from the same settings, with
            // authentication always on.
            var option = new ActiveMQOption()
            {
                ConnectionString = _settings.ActiveMQ.ConnectionString,
                Username = _settings.ActiveMQ.Username,
                Password = _settings.ActiveMQ.Password,
                UseAuthentication = true,
                Environment = _settings.Environment,
                CustomerTenant = _settings.Customer,
                LogAgentValueId = _settings.LogAgentValueId,
                OriginalMessageTypeName = _settings.OriginalMessageTypeName,
                EndPointTypeId = _settings.EndPointTypeId
            };

            var helper = new ActiveMqHelper(ref _settings, _eventType, option, base.CurrentUser);
            lock (_helpers)
            {
                _helpers.Add(helper);
            }

            // The thread lives as long as this call; once it returns, the thread ends and no
            // longer counts as alive in Run's loop.
            helper.StartWaitForMessages();
        }

        protected override void Run()
        {
            try
            {
                
                // Must exist before any thread starts, because ThreadEntry locks on it.
                _helpers = new List<ActiveMqHelper>();

                if (_settings.IsUserInteractive)
                {
                    Console.WriteLine("Start ActiveMQ run");
                }

                ThreadPool threadPool = new ThreadPool();
                Thread messageThread;


                // Start measure
                Stopwatch sw = new Stopwatch();
                sw.Start();

               

                // Writes the clamped value back into the shared ActiveMQ settings, so both
                // ActiveMQ work items see it: 25 becomes 10 and 0 becomes 1.
                if (_settings.ActiveMQ.ActiveConsumers > 10)
                {
                    // Max
                    _settings.ActiveMQ.ActiveConsumers = 10;
                }

                if (_settings.ActiveMQ.ActiveConsumers < 1)
                {
                    _settings.ActiveMQ.ActiveConsumers = 1;
                }


                var threadNameSuffix = String.Empty;

                // Thread
                for (int i = 0; i < _settings.ActiveMQ.ActiveConsumers; i++)
                {
                    threadNameSuffix = String.Format("ActiveMqThread_{0}_{1}",_activeMqIndex ,i);
                    // Background threads do not keep the process alive when it exits.
                    messageThread = new Thread(ThreadEntry)
                    {
                        IsBackground = true,
                        Name = threadNameSuffix
                    };

                    threadPool.Add(messageThread);
                    messageThread.Start();
                }

                var lastResult = 0L;
                // Ends only when every consumer thread has returned.
                while (threadPool.HaveAlive())
                {
                    // Once a minute the helpers' running totals are summed and compared with the
                    // previous sum. Totals of 1200 and then 1500 log 300 events, with an average
                    // of the elapsed milliseconds divided by 300; Restart then begins the next
                    // period.
                    if (sw.ElapsedMilliseconds > (60 * 1000)) // One minute
                    {
                        var runResult = 0L;
                        foreach (var helper in _helpers)
                        {
                            runResult = runResult + helper.ResultWaitForMessages();
                        }

                        var handledMessages = runResult - lastResult;
                        if (handledMessages > 0)
                        {
                            LogDebug(String.Format("Logged {0} events in {1} ms, average speed: {2} ms", handledMessages, sw.ElapsedMilliseconds, (((double)sw.ElapsedMilliseconds) / handledMessages)));
                        }

                        lastResult = runResult;
                        sw.Restart();
                    }

                    // Sleeping 50 ms keeps the wait loop from spinning a core.
                    Thread.Sleep(50);
                }

            }
            catch (Exception ex)
            {
                // Only exceptions thrown on this thread land here, such as while reading settings
                // or starting threads; exceptions on consumer threads are not caught by this
                // block.
                LogError("Lost connection to ActiveMQ", ex);

                if (_settings.IsUserInteractive)
                {
                    Console.WriteLine("Could not connect / lost connection to ActiveMQ, Error: {0}", ex.Message);
                }
            }
            finally
            {
                // Cleared so a later stop request finds no helpers from a finished run.
                _helpers = null;

                if (_settings.IsUserInteractive)
                {
                    Console.WriteLine("End ActiveMQ run");
                }
            }
        }
    }
}
