using System.Collections.Generic;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    /// <summary>
    /// Class ServiceBusOption.
    /// Implements the <see cref="QuotaTimeLimit" />
    /// </summary>
    /// <seealso cref="QuotaTimeLimit" />
    public class ServiceBusOption : QuotaTimeLimit
    {
        // Placed here to be able to use lock for an readonly field.

        /// <summary>
        /// The azureAPIConnection lock
        /// </summary>
        [JsonIgnore]
        private readonly object _azureAPIConnectionLock = new();

        /// <summary>
        /// The azureAPIConnection
        /// </summary>
        [JsonIgnore]
        private IAzureApiConnection azureAPIConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBusOption" /> class.
        /// </summary>
        /// <param name="debug">if set to <c>true</c> [debug].</param>
        public ServiceBusOption(bool debug = false)
        {
            // New options start enabled; Debug is fixed at construction and passed to the
            // connection.
            this.Enabled = true;
            this.Debug = debug;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ServiceBusOption" /> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is debug.
        /// </summary>
        /// <value><c>true</c> if debug; otherwise, <c>false</c>.</value>
        private bool Debug { get; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enabled queue monitoring].
        /// </summary>
        /// <value><c>true</c> if [enabled queue monitoring]; otherwise, <c>false</c>.</value>
        public bool EnabledQueueMonitoring { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enabled topic monitoring].
        /// </summary>
        /// <value><c>true</c> if [enabled topic monitoring]; otherwise, <c>false</c>.</value>
        public bool EnabledTopicMonitoring { get; set; }

        /// <summary>
        /// Gets or sets the tenant id.
        /// </summary>
        /// <value>The tenant id.</value>
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the subscription id.
        /// </summary>
        /// <value>The subscription id.</value>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        /// <value>The client id.</value>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use SAS keys].
        /// </summary>
        /// <value><c>true</c> if [use SAS keys]; otherwise, <c>false</c>.</value>
        public bool UseSASKeys { get; set; }

        /// <summary>
        /// Gets or sets the SAS keys.
        /// </summary>
        /// <value>The SAS keys.</value>
        public List<SASKeyInfo> SASKeys { get; set; }

        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        /// <value>The client secret.</value>
        public ProtectedString ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the resource groups.
        /// </summary>
        /// <value>The resource groups.</value>
        public List<ResourceGroupSettings> ResourceGroups { get; set; }

        /// <summary>
        /// Gets or sets excluded queues.
        /// </summary>
        /// <value>The excluded queues.</value>
        public List<ExcludeName> ExcludedQueues { get; set; }

        /// <summary>
        /// Gets or sets the specific queues.
        /// </summary>
        /// <value>The specific queues.</value>
        public List<SpecificQueue> SpecificQueues { get; set; }

        /// <summary>
        /// Gets or sets excluded topics.
        /// </summary>
        /// <value>The excluded topics.</value>
        public List<ExcludeName> ExcludedTopics { get; set; }

        /// <summary>
        /// Gets or sets the specific topics.
        /// </summary>
        /// <value>The specific topics.</value>
        public List<SpecificTopic> SpecificTopics { get; set; }

        /// <summary>
        /// Gets or sets the queue exclude filter.
        /// </summary>
        /// <value>The queue exclude filter.</value>
        public List<ExcludeFilter> QueueExcludeFilter { get; set; }

        /// <summary>
        /// Gets or sets the topic exclude filter.
        /// </summary>
        /// <value>The topic exclude filter.</value>
        public List<ExcludeFilter> TopicExcludeFilter { get; set; }

        /// <summary>
        /// Gets or sets the TopicDefault settings.
        /// </summary>
        /// <value>The setting.</value>
        public QuotaTimeLimit TopicDefault { get; set; }

        /// <summary>
        /// Gets or sets the TopicSubscriptionDefault settings.
        /// </summary>
        /// <value>The setting.</value>
        public QuotaTimeLimit TopicSubscriptionDefault { get; set; }

        /// <summary>
        /// The Azure management API and the sign-in it takes its token from (public Azure unless
        /// the settings name others).
        /// </summary>
        public string ManagementEndpoint { get; set; } = "https://management.azure.com/";

        public string AuthorityHost { get; set; } = "https://login.microsoftonline.com/";

        /// <summary>
        /// Gets the azure api connection.
        /// </summary>
        /// <value>The azure api connection.</value>
        [JsonIgnore]
        public IAzureApiConnection AzureAPIConnection
        {
            get
            {
                {
                    // Double-checked lock: the connection is created once per option and shared
                    // after that.
                    if (this.azureAPIConnection == null)
                    {
                        lock (this._azureAPIConnectionLock)
                        {
                            if (this.azureAPIConnection == null)
                            {
                                // Built from TenantId, ClientId and ClientSecret as they are on
                                // first access; changing them later does not rebuild the
                                // connection.
                                this.azureAPIConnection = new AzureApiConnection(this.TenantId, this.ClientId, (string)this.ClientSecret)
                                                              { Debug = this.Debug, ManagementEndpoint = this.ManagementEndpoint, AuthorityHost = this.AuthorityHost };
                            }
                        }
                    }

                    return this.azureAPIConnection;
                }
            }
        }
    }
}
