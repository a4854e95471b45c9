/*
 * Calls the notification cleanup once per night from a self-rescheduling work item. Run checks the
 * local time of day, and outside the 03:00 to 04:00 window it sets its next interval from
 * NextStart instead of working. Inside the window it calls the cleanup with the configured
 * retention days, swallows any exception and waits two hours before running again.
 */
using System;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using log4net;
using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.MonitoringAgent.DataPower.DAL.Data;

namespace Gallerel.MonitoringAgent.DataPower.WorkerItems
{
    public class DatabaseCleanupWorkerItem : WorkItem
    {
        private readonly ExtendedServiceSettings _settings;

        private static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - DataPower (DatabaseCleanupWorker)");

        internal DatabaseCleanupWorkerItem(double interval, string currentUser, ref IServiceSettings settings) : base(
            interval,
            currentUser, ref settings)
        {
            WorkItemName = "DatabaseCleanupWorker";
            // The cast gives access to the connection string and retention days used in Run, and
            // throws if the settings are another type.
            _settings = (ExtendedServiceSettings)settings;
        }

        protected override void Run()
        {
            // The bounds are times of day, compared against the local clock.
            var interval = new Interval(TimeSpan.FromHours(3), TimeSpan.FromHours(4));
            var now = DateTime.Now.TimeOfDay;

            if (!interval.IsWithinInterval(now))
            {
                var nextTimeToStart = interval.NextStart(now);

                UpdateInterval(nextTimeToStart.TotalMilliseconds);
                return;
            }

            // Any exception here is swallowed, so the two-hour interval below is still set.
            try
            {
                var dataAccess = new LogNotificationsDataAccess(_settings.MonitorAgentConnectionString);

                if (!dataAccess.CanConnect)
                    dataAccess = null;

                dataAccess.CleanupAllNotifications(_settings.DaysToKeepNotifications);
            }
            catch
            {
                // Ignored
            }

            // Two hours moves past the window; a run at 03:10 next fires at 05:10, falls outside
            // and reschedules, so cleanup happens once per night.
            UpdateInterval(TimeSpan.FromHours(2).TotalMilliseconds);
        }
    }
}
