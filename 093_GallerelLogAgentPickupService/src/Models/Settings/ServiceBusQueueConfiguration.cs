/*
 * Holds settings for one Service Bus queue source: its connection string and queue name, plus the
 * shared base settings.
 */
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    public class ServiceBusQueueConfiguration : BaseConfiguration
    {
        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString ConnectionString { get; set; }
        public string Queue { get; set; }
    }
}
