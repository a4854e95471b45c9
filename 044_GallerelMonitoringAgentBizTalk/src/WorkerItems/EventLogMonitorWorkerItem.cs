/*
 * Defines a timed worker item for event-log monitoring, built on the shared WorkItem base. The
 * constructor pulls the connection string from the extended service settings and keeps the shared
 * SourceManager. It then calls Run once, synchronously, before returning. Run times its body with
 * a Stopwatch and writes the elapsed milliseconds to the debug log. Any exception is logged as a
 * warning rather than rethrown.
 */
#region Using Directives

using log4net;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using System;
using System.Diagnostics;

#endregion

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    public class EventLogMonitorWorkerItem : WorkItem
    {
        #region Private Fields

        /// <summary>
        ///     Application log4net.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - BizTalk (EventLogMonitorWorker)");

        /// <summary>
        ///     Central Cache Store for varius Sources
        /// </summary>
        private SourceManager _sourceManager;

        private readonly string _connectionString;
        private ExtendedServiceSettings _settings;

        #endregion

        #region Constructors

        internal EventLogMonitorWorkerItem(ref SourceManager sourceManager,
            double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings, null)
        {
            // The cast throws InvalidCastException unless the settings object is an
            // ExtendedServiceSettings, so construction fails before any field is set.
            _settings = (ExtendedServiceSettings)settings;
            _connectionString = _settings.ConnectionString;

            _sourceManager = sourceManager;
            WorkItemName = "EventLogMonitorWorkerItem";

            // Run is called last, so the connection string, source manager and name are already
            // assigned when it executes.
            Run();
        }

        #endregion

        #region Overrides of WorkItem

        /// <summary>
        ///     The work that should be done by the worker item.
        /// </summary>
        protected override void Run()
        {
            try
            {
                // Begin timing.
                var stopwatch = new Stopwatch();
                stopwatch.Start();


                _log.Debug($"Time used to get event logs {stopwatch.Elapsed.TotalMilliseconds} ms");

                // Stop timing.
                stopwatch.Stop();
            }
            catch (Exception e)
            {
                // Exceptions are swallowed here, so an error inside Run never escapes the
                // constructor.
                _log.Warn("Failed to get applications", e);
            }
        }

        #endregion
    }
}
