/*
 * Copies log events from a PostgreSQL source in batches on each scheduled Run. A new
 * PostgreSQLHelper is built on every run and its Sync is called repeatedly with one job Guid,
 * summing the rows each call reports. Errors are logged with the connection string passed through
 * a password-hiding helper and the count moved before the failure. In interactive mode the finally
 * block prints the run's total.
 */
using Gallerel.LogAgent.PickupService.Helpers;

using System;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// PostgreSQLPickupWorkItem
    /// </summary>
    public class PostgreSQLPickupWorkItem : WorkItem
    {
        private readonly PostgreSQLConfiguration _configuration = null;
        private readonly ExtendedServiceSettings _settings = null;
        private readonly int _index;

        internal PostgreSQLPickupWorkItem(
            double interval,
            string currentUser,
            PostgreSQLConfiguration configuration,
            ref IServiceSettings settings,
            int index)
       : base(interval, currentUser, ref settings)
        {
            _index = index;
            WorkItemName = $"PostgreSQLPickupWorkItem_[{index}]";

            _settings = (ExtendedServiceSettings)settings;
            _configuration = configuration;
        }

        /// <summary>
        /// Writes through the base Log only when EnableDebugOutput is set.
        /// </summary>
        private void LogDebug(string msg)
        {
            if (_settings.EnableDebugOutput)
            {
                Log(msg);
            }
        }

        /// <summary>
        /// Run
        /// </summary>
        protected override void Run()
        {
            // One identifier shared by every Sync call of this run, so all batches of a run carry
            // the same job.
            var job = Guid.NewGuid();
            var totalLogEventsTransferred = 0;

            try
            {
                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(WorkItemName + " - Start Run");

                LogDebug($"Executing Run for WorkItem: [{WorkItemName}]");

                // Created fresh on each run, so nothing from the helper is kept between runs.
                var helper = new PostgreSQLHelper(_settings, _configuration);

                int recordsProcessed;
                // Repeats while a batch comes back full. With a maximum of 1000 rows, batches of
                // 1000, 1000 and 350 mean three calls and a total of 2350; a first batch of 0 ends
                // after one call.
                do
                {
                    helper.Sync(out recordsProcessed, job);
                    totalLogEventsTransferred += recordsProcessed;

                } while (recordsProcessed == _configuration.ActualMaxNumberOfRows());
            }
            catch (Exception ex)
            {
                // The total counts only batches that finished before the exception, and the
                // connection string goes through the password-hiding helper before it is logged.
                var msg = string.Format("{0}] - Error in sync, {1}, Log Events transfered {2}", WorkItemName, Strings.HidePasswordInConnectionString(_configuration.ConnectionString), totalLogEventsTransferred);

                if (_settings.IsUserInteractive)
                {
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg);
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(ex.Message);
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(ex.StackTrace);
                }

                LogError(msg, ex);
            }
            finally
            {
                // Runs after success or failure, so the console total is printed either way.
                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine($"[{WorkItemName}] - Finished run, Log Events transfered {totalLogEventsTransferred}");
            }
        }
    }
}
