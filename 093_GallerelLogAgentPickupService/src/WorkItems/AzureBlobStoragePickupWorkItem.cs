/*
 * Runs one blob container's pickup per interval by passing the settings and the container's
 * configuration to a new BlobStorageHelper. Its Sync gets a fresh job id for each run and returns
 * the number of transferred events through an out parameter. Errors are caught and logged together
 * with that number, and the finish line is written on every run.
 */
using System;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// Picks up the log event blobs of one container each run.
    /// </summary>
    public class AzureBlobStoragePickupWorkItem : WorkItem
    {
        private readonly AzureBlobStorageConfiguration _configuration;
        private readonly ExtendedServiceSettings _settings;

        internal AzureBlobStoragePickupWorkItem(double interval, string currentUser, AzureBlobStorageConfiguration configuration, ref IServiceSettings settings, int index)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"AzureBlobStoragePickupWorkItem_[{index}]";
            _settings = (ExtendedServiceSettings)settings;
            _configuration = configuration;
        }

        protected override void Run()
        {
            // If Sync throws, the error and finish lines show whatever Sync had written to this
            // variable before the exception, or 0 if it had written nothing.
            var totalLogEventsTransferred = 0;

            try
            {
                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(WorkItemName + " - Start Run");

                // A new helper is made for each run, so nothing carries over from one run to the
                // next.
                new BlobStorageHelper(_settings, _configuration).Sync(out totalLogEventsTransferred, Guid.NewGuid());
            }
            catch (Exception ex)
            {
                // ex.Message goes only to the console line; LogError receives the exception
                // itself.
                var msg = $"{WorkItemName} - Error in the pickup from the blob container '{_configuration.ContainerName}', Log Events transfered {totalLogEventsTransferred}";

                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg + ", " + ex.Message);

                LogError(msg, ex);
            }
            finally
            {
                // This finally block also runs after an error, so a failed run still writes a
                // Finished line with its partial count.
                var msg = $"{WorkItemName} - Finished run, Log Events transfered: {totalLogEventsTransferred}";
                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg, ConsoleColor.Green);

                // The finish line goes to the service log only when debug output is enabled.
                if (_settings.EnableDebugOutput)
                    Log(msg);
            }
        }
    }
}
