using System;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.LogAgent.PickupService.Helpers;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

namespace Gallerel.LogAgent.PickupService.WorkItems
{
    /// <summary>
    /// Base of the work items that read a queue or a hub through a client of their own: before each connection
    /// they check that the receiver of the log events can take them.
    /// </summary>
    public abstract class AsyncBasePickupWorkItem : WorkItem
    {
        protected AsyncBasePickupWorkItem(double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            _pickupSettings = (ExtendedServiceSettings)settings;
        }

        private readonly ExtendedServiceSettings _pickupSettings;

        /// <summary>
        /// True when the events go to the log database, or when the Log API answers api/IsAlive.
        /// </summary>
        protected bool CheckIfLogApiAlive(bool useConfigurationDatabase, GallerelLogApi logApi)
        {
            if (useConfigurationDatabase)
                return true;

            if (new LogApiConnectionManager(logApi).IsAlive())
                return true;

            LogWarning($"{WorkItemName} - The Log API at '{logApi?.LogApiBaseUrl}' does not answer, nothing is picked up this time");
            return false;
        }

        /// <summary>
        /// One run of a queue's pickup: when the receiver can take the events, pickup reads the source with the run's
        /// job id and returns how many events it logged; an error ends the run and is logged.
        /// </summary>
        protected void RunPickup(IBaseConfiguration configuration, string source, Func<Guid, int> pickup)
        {
            var isUserInteractive = _pickupSettings.IsUserInteractive;

            try
            {
                if (isUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(WorkItemName + " - Start Run");

                if (CheckIfLogApiAlive(configuration.UseConfigurationDatabase, configuration.LogAPI))
                {
                    var transferred = pickup(Guid.NewGuid());
                    var msg = $"{WorkItemName} - Finished run on {source}, Log Events transfered: {transferred}";

                    if (isUserInteractive)
                        Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg, ConsoleColor.Green);

                    if (_pickupSettings.EnableDebugOutput)
                        Log(msg);
                }
            }
            catch (Exception ex)
            {
                var msg = $"{WorkItemName} - Error in the pickup from {source}: {ex.Message}";

                if (isUserInteractive)
                    Libraries.Common.Gallerel.ConsoleApp.WriteTimeLine(msg);

                LogError(msg, ex);
            }
        }
    }
}
