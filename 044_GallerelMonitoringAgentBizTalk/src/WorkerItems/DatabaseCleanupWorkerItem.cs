/*
 * Purges old suspended-instance and audit records from the monitoring agent database as a
 * recurring work item. Each Run skips itself if a previous run is still flagged as active. When
 * high availability and the agent database are both enabled, a standby node skips the run.
 * Otherwise work happens only between 03:00 and 04:00 local time; outside that window the wait
 * until it opens is handed to UpdateInterval. After a cleanup attempt, whether it succeeded or
 * not, the next interval is set to two hours, and every log line of a run carries a fresh GUID
 * pushed onto the log4net nested diagnostic context.
 */
using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Base.Time;
using System;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    public class DatabaseCleanupWorkerItem : WorkItem
    {
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Raised at the start of a Run and cleared in the finally block, so a tick that arrives
        /// while a run is still active returns at once.
        /// </summary>
        private bool _isRunning;

        internal DatabaseCleanupWorkerItem(double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            // The cast throws InvalidCastException if the settings object is not an
            // ExtendedServiceSettings.
            _settings = (ExtendedServiceSettings)settings;
            WorkItemName = nameof(DatabaseCleanupWorkerItem);
        }

        protected void LogDebug(string msg)
        {
            // Either the global debug flag or the per-service setting is enough to emit debug
            // output.
            if (DebugFlag.DebugMode || _settings.EnableDebugOutput)
            {
                Log(msg);
            }
        }

        protected override void Run()
        {
            // Prevent overlapping cleanup runs
            if (_isRunning)
            {
                return;
            }
            // The flag is raised before the try, so the finally clears it on every exit, including
            // the standby and outside-window returns.
            _isRunning = true;

            Guid traceKey = Guid.NewGuid();

            using (log4net.NDC.Push(traceKey.ToString()))
            {
                try
                {
                    // In HA active/standby, only the master node performs cleanup
                    if (_settings.HighAvailability && _settings.UseMonitorAgentDatabase)
                    {
                        // IsActiveMasterNode answers true when the HA check itself fails, so an
                        // error never blocks cleanup.
                        if (!IsActiveMasterNode())
                        {
                            LogDebug("This node is in standby mode. Database cleanup skipped.");
                            return;
                        }

                        LogDebug("This node is the active master. Proceeding with database cleanup.");
                    }

                    // The window is compared against the time of day only, so the date plays no
                    // part in the check.
                    var window = new Interval(TimeSpan.FromHours(3), TimeSpan.FromHours(4));
                    var now = DateTime.Now.TimeOfDay;

                    if (!window.IsWithinInterval(now))
                    {
                        // The wait is used twice: it is added to the current time for the logged
                        // next attempt, and converted to milliseconds for the new interval.
                        var wait = window.NextStart(now);
                        var nextRun = DateTime.Now.Add(wait);
                        _log.Info(
                            $"Database cleanup runs between 03:00 and 04:00 local time. " +
                            $"Outside window, delaying execution for {wait.ToReadableString()} " +
                            $"(next attempt at {nextRun:yyyy-MM-dd HH:mm:ss zzz}).");
                        // The return skips the two-hour scheduling below, so the interval stays at
                        // the computed wait.
                        UpdateInterval(wait.TotalMilliseconds);
                        return;
                    }

                    try
                    {
                        // Only use MonitorAgentDatabase when UseMonitorAgentDatabase is true
                        if (_settings.UseMonitorAgentDatabase)
                        {
                            // One stopwatch times both tables; the restart at the audits step
                            // keeps the audit duration separate from the suspended-instance
                            // cleanup.
                            var sw = new System.Diagnostics.Stopwatch();
                            sw.Start();

                            var suspendedInstancesDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);

                            if (suspendedInstancesDataAccess.CanConnect)
                            {
                                LogDebug($"Start cleanup of SuspendedInstances, DaysToKeepSuspendedHistory={_settings.DaysToKeepSuspendedHistory}");
                                suspendedInstancesDataAccess.Cleanup(_settings.DaysToKeepSuspendedHistory);
                                LogDebug($"Ended Cleanup of SuspendedInstances. Duration: {sw.Elapsed.TotalMilliseconds} ms");
                            }
                            else
                            {
                                // A failed connection only logs a warning, and the audit cleanup
                                // below is still attempted.
                                _log.Warn("Cleanup SuspendedInstances failed, could not connect to database");
                            }

                            sw.Restart();

                            var auditsDataAccess = new AuditsDataAccess(_settings.MonitorAgentConnectionString);
                            if (auditsDataAccess.CanConnect)
                            {
                                LogDebug($"Start cleanup of Audits, DaysToKeepAudits: {_settings.DaysToKeepAudits}");
                                var noOfRemovedAudits = auditsDataAccess.Cleanup(_settings.DaysToKeepAudits);
                                LogDebug($"Ended Cleanup of Audits. Number of removed Audits: {noOfRemovedAudits}. Duration: {sw.Elapsed.TotalMilliseconds} ms");
                            }
                            else
                            {
                                _log.Warn("Cleanup Audits failed, could not connect to database");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The inner catch logs and falls through, so a cleanup failure still
                        // reaches the two-hour scheduling.
                        _log.Error($"There is a problem to Cleanup the database. DaysToKeepSuspendedHistory: {_settings.DaysToKeepSuspendedHistory}, DaysToKeepAudits: {_settings.DaysToKeepAudits}", ex);
                    }

                    // A run at 03:30 gets its next tick near 05:30, outside the window, so that
                    // tick computes a fresh wait until 03:00.
                    var nextInterval = TimeSpan.FromHours(2);
                    _log.Info(
                        $"Database cleanup completed, scheduling next run in {nextInterval.ToReadableString()} " +
                        $"(next run at {DateTime.Now.Add(nextInterval):yyyy-MM-dd HH:mm:ss zzz}).");
                    UpdateInterval(nextInterval.TotalMilliseconds);
                }
                catch (Exception ex)
                {
                    // This catch covers the HA check, the window logic and the scheduling; when it
                    // is reached, UpdateInterval has not been called on this path.
                    _log.Error("There is a problem to Cleanup the database", ex);
                }
                finally
                {
                    _isRunning = false;
                }
            }
        }

        private bool IsActiveMasterNode()
        {
            try
            {
                IServiceSettings settings = _settings;
                var haManager = new HighAvailabilityManager(ref settings);
                return haManager.IsActiveMaster();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to determine HA master status, defaulting to active", ex);
                // Returning true here means that, when the HA check fails, this node cleans up as
                // if it were the master.
                return true;
            }
        }

        /// <summary>
        /// The logger is static, so every instance of this work item writes to the same named
        /// logger.
        /// </summary>
        private static ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - BizTalk (DatabaseCleanupWorker)");
    }
}
