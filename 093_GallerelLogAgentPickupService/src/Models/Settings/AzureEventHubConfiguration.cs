/*
 * Holds settings for one Azure Event Hubs source: the shared base settings plus the hub's
 * connection string and name, an optional web proxy, and a storage account and container.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    public class AzureEventHubConfiguration : BaseConfiguration
    {
        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString EventHubConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the proxy to use when communicating using Web Sockets
        /// </summary>
        public string WebProxy { get; set; }
        public bool EnableAmqpLinkRedirect { get; set; }
        public string EventHubName { get; set; }
        /// <summary>
        /// Storage is given as a separate container name, account name and key rather than as one
        /// connection string.
        /// </summary>
        public string StorageContainerName { get; set; }
        public string StorageAccountName { get; set; }
        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString StorageAccountKey { get; set; }
    }
}
