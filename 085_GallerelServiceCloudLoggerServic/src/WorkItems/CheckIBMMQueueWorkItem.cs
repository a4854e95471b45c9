/*
 * Polls one IBM MQ connection per run. Each run builds an IBMMQOption from the shared settings and
 * creates a fresh IBMMqHelper. It reads the available messages, logs how many were handled, and in
 * every case stops and drops the helper at the end. A stop request that arrives during a run stops
 * the current helper through the state-change handler. Exceptions inside a run are logged, and
 * also written to the console when interactive, and do not leave Run.
 */
using System;
using System.Diagnostics;

using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;

using Gallerel.Service.CloudLoggerService.Models.Settings;
using Gallerel.Service.CloudLoggerService.Helpers;
using Gallerel.Service.CloudLoggerService.Models;

namespace Gallerel.Service.CloudLoggerService.WorkItems
{
    /// <summary>
    /// Pickup queue work item.
    /// </summary>
    class CheckIBMMQueueWorkItem : WorkItem
    {
        private ExtendedServiceSettings _settings;

        /// <summary>
        /// Set only while Run is executing and null between runs, so a stop request then has
        /// nothing to stop.
        /// </summary>
        private IBMMqHelper _helper;

        private IBMMQ _ibmmq;
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckIBMMQueueWorkItem"/> class.
        /// </summary>
        /// <param name="interval">Interval in <c>milliseconds</c>.</param>
        /// <param name="currentUser">Username.</param>
        /// <param name="settings">ServiceApi settings.</param>
        public CheckIBMMQueueWorkItem(double interval, string currentUser, ref IServiceSettings settings, IBMMQ ibmmq) : base(interval, currentUser, ref settings)
        {
            // Includes the connection name so work items for different IBM MQ connections can be
            // told apart.
            base.WorkItemName = $"CheckIBMMQueueWorkItem ({ibmmq.Name})";
            _settings = (ExtendedServiceSettings)settings;

            _ibmmq = ibmmq;

            base.OnStateChangeRequested += IbmMqPickupWorkItem_OnStateChangeRequested;
        }

        /// <summary>
        /// Reads _helper once into a local, because Run's finally block may set the field to null
        /// at the same moment; the local prevents a null dereference between the check and the
        /// call.
        /// </summary>
        void IbmMqPickupWorkItem_OnStateChangeRequested(WorkItemState workItemState)
        {
            if (workItemState == WorkItemState.StopRequested || workItemState == WorkItemState.Stopped)
            {
                // State is going to Stopped, tell IBM MQ helper to Stop

                var helper = _helper;
                if (helper != null)
                {
                    helper.Stop();
                }
            }
        }

        protected override void Run()
        {
            try
            {
                if (_settings.IsUserInteractive)
                {
                    Console.WriteLine("Start IBMMQ run");
                }

                // Start measure
                Stopwatch sw = new Stopwatch();
                // Timing starts before the helper is built, so the reported average includes setup
                // time.
                sw.Start();

                var option = new IBMMQOption() { IBMMQ = _ibmmq, Environment = _settings.Environment, CustomerTenant = _settings.Customer, LogAgentValueId = _settings.LogAgentValueId, OriginalMessageTypeName = _settings.OriginalMessageTypeName, EndPointTypeId = _settings.EndPointTypeId };
                _helper = new IBMMqHelper(ref _settings, option, base.CurrentUser);
                _helper.GetMessages();

                var handledMessages = _helper.ResultGetMessages();
                // The average is elapsed milliseconds per message, so 200 messages in 500 ms log
                // 2.5 ms; skipping zero avoids dividing by zero.
                if (handledMessages > 0)
                {
                    LogDebug(String.Format("Logged {0} events in {1} ms, average speed: {2} ms", handledMessages, sw.ElapsedMilliseconds, (((double)sw.ElapsedMilliseconds) / handledMessages)));
                }

            }
            catch (Exception ex)
            {
                LogError("Lost connection to IBMMQ", ex);

                if (_settings.IsUserInteractive)
                {
                    Console.WriteLine("Could not connect / lost connection to IBMMQ, Error: {0}", ex.Message);
                }
            }
            finally
            {
                // Runs on success and on failure, so no helper outlives its run.
                if (_helper != null)
                {
                    _helper.Stop();
                }

                _helper = null;

                if (_settings.IsUserInteractive)
                {
                    Console.WriteLine("End IBMMQ run");
                }
            }
        }

    }
}
