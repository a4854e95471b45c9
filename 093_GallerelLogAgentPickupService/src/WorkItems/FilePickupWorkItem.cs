/*
 * Runs one folder's pickup per interval by passing the settings and the folder's configuration to
 * a new FolderHelper. Its Sync gets a new job id for each run and reports the number of
 * transferred events through an out parameter. Any exception is caught and logged with the count
 * reached so far, and the finish line follows in every case.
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
    /// Picks up the log event files of one folder each run.
    /// </summary>
    public class FilePickupWorkItem : WorkItem
    {
        private readonly FolderConfiguration _configuration;
        private readonly ExtendedServiceSettings _settings;

        internal FilePickupWorkItem(double interval, string currentUser, FolderConfiguration configuration, ref IServiceSettings settings, int index)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = $"FilePickupWorkItem_[{index}]";
            _settings = (ExtendedServiceSettings)settings;
            _configuration = configuration;
        }

        protected override void Run()
        {
            // If Sync throws, the messages below show the value Sync had already written here, or
            // 0 if it had written none.
            var totalLogEventsTransferred = 0;

            try
            {
                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(WorkItemName + " - Start Run");

                // A new FolderHelper is made on each run, so no state is kept between runs.
                new FolderHelper(_settings, _configuration).Sync(out totalLogEventsTransferred, Guid.NewGuid());
            }
            catch (Exception ex)
            {
                // The folder path is named in the error so that the failing configuration can be
                // identified; the exception is passed to LogError on its own.
                var msg = $"{WorkItemName} - Error in the pickup from the folder '{_configuration.Folder}', Log Events transfered {totalLogEventsTransferred}";

                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg + ", " + ex.Message);

                LogError(msg, ex);
            }
            finally
            {
                // This block is reached after both success and failure, so every run ends with one
                // Finished line.
                var msg = $"{WorkItemName} - Finished run, Log Events transfered: {totalLogEventsTransferred}";
                if (_settings.IsUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg, ConsoleColor.Green);

                // Outside a console, this is the only place a finished run is recorded, and only
                // when debug output is enabled.
                if (_settings.EnableDebugOutput)
                    Log(msg);
            }
        }
    }
}
