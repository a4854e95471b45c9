using System.Text.Json;

namespace Gallerel.Agent.MessageQueue.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// A Service Bus entry of a pre-DevKit settings file (schema 3.1), as ConvertToNewSchema reads it.
/// </summary>
public class ServiceBusOptionVersion31 : QuotaTimeLimitVersion31
{
    public bool Enabled { get; set; } = true;
    public string Name { get; set; }
    public string Description { get; set; }
    public bool EnabledQueueMonitoring { get; set; }
    public bool EnabledTopicMonitoring { get; set; }
    public string TenantId { get; set; }
    public string SubscriptionId { get; set; }
    public string ClientId { get; set; }
    public JsonElement ClientSecret { get; set; }
    public bool UseSASKeys { get; set; }
    public List<SASKeyInfoVersion31> SASKeys { get; set; }
    public List<ResourceGroupSettingsVersion31> ResourceGroups { get; set; }
    public List<ExcludeNameVersion31> ExcludedQueues { get; set; }
    public List<ExcludeNameVersion31> ExcludedTopics { get; set; }
    public List<ExcludeFilterVersion31> QueueExcludeFilter { get; set; }
    public List<ExcludeFilterVersion31> TopicExcludeFilter { get; set; }
    public List<SpecificQueueVersion31> SpecificQueues { get; set; }
    public List<SpecificTopicVersion31> SpecificTopics { get; set; }
    public QuotaTimeLimitVersion31 TopicDefault { get; set; }
    public QuotaTimeLimitVersion31 TopicSubscriptionDefault { get; set; }
}

/// <summary>
/// A secret of a pre-DevKit settings file; Protected is the DPAPI-encrypted value.
/// </summary>
public sealed class ProtectedString
{
    public string Protected { get; set; } = string.Empty;
}
