/*
 * Copies log events from an SQL source in batches on each scheduled Run. Every run builds a new
 * SQLHelper and calls its Sync repeatedly with one job Guid, adding up the rows each call reports.
 * A failure is logged together with the connection string passed through a password-hiding helper
 * and the count moved so far. The finally block reports the total to the console in interactive
 * mode and to the debug log.
 */
using System;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Gallerel;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// SQLPickupWorkItem
    /// </summary>
    public class SQLPickupWorkItem : WorkItem
    {
        private readonly SQLConfiguration _sqlConfiguration = null;
        private readonly ExtendedServiceSettings _settings = null;
        private readonly int _index;

        internal SQLPickupWorkItem(
            double interval,
            string currentUser,
            SQLConfiguration configuration,
            ref IServiceSettings settings,
            int index)
       : base(interval, currentUser, ref settings)
        {
            _index = index;
            WorkItemName = $"SQLPickupWorkItem_[{index}]";

            _settings = (ExtendedServiceSettings)settings;
            _sqlConfiguration = configuration;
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

                LogDebug("[" + WorkItemName + "] - Start Run");

                // Created fresh on each run; no helper state survives from one run to the next.
                var helper = new SQLHelper(_settings, _sqlConfiguration);

                int recordsProcessed;
                // Keeps syncing while a batch is full. With a maximum of 500 rows, batches of 500
                // and 120 make two calls and a total of 620; a batch shorter than the maximum,
                // including 0, ends the loop.
                do
                {
                    helper.Sync(out recordsProcessed, job);
                    totalLogEventsTransferred += recordsProcessed;

                } while (recordsProcessed == _sqlConfiguration.ActualMaxNumberOfRows());
            }
            catch (Exception ex)
            {
                // The count reflects only batches completed before the exception, and the
                // connection string is passed through the password-hiding helper before it is
                // logged.
                var msg = string.Format("{0} - Error in sync, {1}, Log Events transfered {2}", WorkItemName, Strings.HidePasswordInConnectionString(_sqlConfiguration.ConnectionString), totalLogEventsTransferred);
                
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
                // Built after success or failure, so the total is reported in either case, in
                // green on the console and through the debug log.
                var msg = $"{WorkItemName} - Finished run, Log Events transfered: {totalLogEventsTransferred}";
                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg, ConsoleColor.Green);

                LogDebug(msg);
            }
        }
    }
}
