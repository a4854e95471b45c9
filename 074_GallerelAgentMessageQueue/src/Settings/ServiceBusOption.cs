/*
 * Settings for one Azure Service Bus configuration: service principal credentials, SAS keys,
 * resource groups, queue and topic selection, and default thresholds for topics and subscriptions.
 * It also lazily builds one cached Azure API connection from TenantId, ClientId and ClientSecret.
 */
using System.Text.Json.Serialization;

using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

public class ServiceBusOption : QuotaTimeDeliveryLimit
{
    /// <summary>
    /// Runtime state used to guard and cache the connection.
    /// </summary>
    [JsonIgnore] private readonly object _azureAPIConnectionLock = new();

    [JsonIgnore] private IAzureApiConnection? azureAPIConnection;


    public string Name { get; set; }

    public Guid ConfigurationId { get; set; }
    public bool Enabled { get; set; }

    public bool Debug { get; set; }

    public string Description { get; set; }

    public bool EnabledQueueMonitoring { get; set; }
    public bool EnabledTopicMonitoring { get; set; }
    public string TenantId { get; set; }
    public string SubscriptionId { get; set; }
    public string ClientId { get; set; }

    [Protect]
    public string ClientSecret { get; set; }

    public bool UseSASKeys { get; set; }
    public int? IntervalInSeconds { get; set; }

    [JsonIgnore]
    public IAzureApiConnection AzureAPIConnection
    {
        get
        {
            // Fast path: once the connection is built, it is returned without locking.
            if (azureAPIConnection is not null)
            {
                return azureAPIConnection;
            }

            lock (_azureAPIConnectionLock)
            {
                // The null check is repeated under the lock so that concurrent first calls build
                // only one connection. Credentials and Debug are read at that moment, so later
                // changes to them do not affect the cached connection.
                azureAPIConnection ??= new AzureApiConnection(TenantId, ClientId, ClientSecret) { Debug = Debug };
            }

            return azureAPIConnection;
        }
    }


    public List<SASKeyInfo> SASKeys { get; set; } = new();
    public List<ResourceGroupSettings> ResourceGroups { get; set; } = new();
    public List<ExcludeName> ExcludedQueues { get; set; } = new();
    public List<SpecificQueue> SpecificQueues { get; set; } = new();

    public List<ExcludeName> ExcludedTopics { get; set; } = new();
    public List<SpecificTopic> SpecificTopics { get; set; } = new();

    public List<ExcludeFilter> QueueExcludeFilter { get; set; } = new();
    public List<ExcludeFilter> TopicExcludeFilter { get; set; } = new();

    /// <summary>
    /// Topics default to Percent evaluation, with a warning quota of 75 and an error quota of 90.
    /// </summary>
    public QuotaTimeLimit TopicDefault { get; set; } = new()
    {
        EvaluationType = EvaluationType.Percent,
        ErrorQuota = 90,
        WarningQuota = 75
    };

    /// <summary>
    /// Subscriptions default to Fixed evaluation with limits of 500 and 1,000 and time spans of one
    /// and two days. DeliveryCountEvaluationType is None, with delivery counts preset to 5 and 8.
    /// </summary>
    public QuotaTimeDeliveryLimit TopicSubscriptionDefault { get; set; } = new()
    {
        EvaluationType = EvaluationType.Fixed,
        ErrorQuota = 90,
        WarningQuota = 75,
        ErrorLimit = 1_000,
        WarningLimit = 500,
        ErrorTimeSpan = TimeSpan.FromDays(2),
        WarningTimeSpan = TimeSpan.FromDays(1),
        DeliveryCountEvaluationType = EvaluationType.None,
        WarningDeliveryCount = 5,
        ErrorDeliveryCount = 8
    };
}
