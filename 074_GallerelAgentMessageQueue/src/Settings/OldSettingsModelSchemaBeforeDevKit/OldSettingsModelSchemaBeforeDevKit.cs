/*
 * Classes matching the version 3.1 settings layout, each a plain property bag with no logic.
 * Thresholds stack by inheritance: LimitVersion31 holds fixed limits, TimeLimitVersion31 adds time
 * spans, QuotaTimeLimitVersion31 adds the evaluation type and quotas, and
 * MsmqQuotaTimeLimitVersion31 adds journal thresholds. Secrets on the ActiveMQ and Anypoint MQ
 * options are JsonElement values.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.MessageQueue.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
///     Data model version 3.1
/// </summary>
public class SettingsModelVersion31
{
    public bool Debug { get; set; }
    public string Environment { get; set; }
    public string Version { get; set; }
    public int PollingInterval { get; set; }
    /// <summary>
    /// Only MSMQs starts as an empty list; the other broker lists stay null when they are absent
    /// from the input.
    /// </summary>
    public List<ActiveMQOptionVersion31> ActiveMQs { get; set; }
    public List<AnypointMQConfigurationVersion31> AnypointMQs { get; set; }
    public List<ServiceBusOptionVersion31> ServiceBuses { get; set; }
    public List<MsmqOptionVersion31> MSMQs { get; set; } = new();
}

/// <summary>
/// Base of the threshold chain, holding fixed warning and error counts.
/// </summary>
public class LimitVersion31
{
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
}

public class TimeLimitVersion31 : LimitVersion31
{
    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
}

public class QuotaTimeLimitVersion31 : TimeLimitVersion31
{
    public EvaluationType EvaluationType { get; set; }
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}

public class ExcludeFilterVersion31
{
    public string Filter { get; set; }
}

public class ExcludeNameVersion31
{
    public string Name { get; set; }
}

public class QueueThresholdVersion31
{
    public EvaluationType EvaluationType { get; set; }
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}

/// <summary>
/// Adds journal thresholds on top of the full threshold set and is used by both MSMQ options and
/// specific queues.
/// </summary>
public class MsmqQuotaTimeLimitVersion31 : QuotaTimeLimitVersion31
{
    public QueueThresholdVersion31 Journal { get; set; }
}

/// <summary>
/// This one entry type serves the specific queues of the MSMQ, ActiveMQ and Anypoint MQ options.
/// That is why it carries fields such as ServiceBusName and DeleteMessageOnResubmit alongside
/// Journal.
/// </summary>
public class SpecificQueueVersion31 : MsmqQuotaTimeLimitVersion31
{
    public string Name { get; set; }
    public string QueueName { get; set; }
    public string Description { get; set; }
    public string ServiceBusName { get; set; }
    public bool DeleteMessageOnResubmit { get; set; }
}

public class MsmqOptionVersion31 : MsmqQuotaTimeLimitVersion31
{
    /// <summary>
    /// Options start enabled unless the input sets Enabled to false.
    /// </summary>
    public MsmqOptionVersion31()
    {
        Enabled = true;
    }

    public bool Enabled { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string ConnectionString { get; set; }
    public bool ListPublicQueues { get; set; }
    public bool ListPrivateQueues { get; set; }
    public bool ListSystemQueues { get; set; }
    public List<SpecificQueueVersion31> SpecificQueues { get; set; } = new();
    public List<ExcludeFilterVersion31> ExcludeFilters { get; set; } = new();
    public List<ExcludeNameVersion31> ExcludedQueues { get; set; } = new();
}

/// <summary>
/// Shared base for topic and topic-subscription entries, holding the full thresholds without
/// journal settings.
/// </summary>
public class SpecificEntityVersion31 : QuotaTimeLimitVersion31
{
    public string Description { get; set; }

    public string ServiceBusName { get; set; }
}

public class SpecificTopicSubscriptionVersion31 : SpecificEntityVersion31
{
    public bool DeleteMessageOnResubmit { get; set; }

    public string SubscriptionName { get; set; }
    public string TopicName { get; set; }
}

public class SpecificTopicVersion31 : SpecificEntityVersion31
{
    public string TopicName { get; set; }

    /// <summary>
    /// Thresholds for the topic itself, kept separate from the thresholds this entry inherits.
    /// </summary>
    public QuotaTimeLimitVersion31 TopicSettings { get; set; }

    /// <summary>
    /// Both Newtonsoft and System.Text.Json map this list to the key "SpecificSubscription", so
    /// either serializer reads the same JSON.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("SpecificSubscription")]
    [JsonPropertyName("SpecificSubscription")]
    public List<SpecificTopicSubscriptionVersion31> SpecificTopicSubscriptions { get; set; } = new();
}

/// <summary>
/// Because ConnectionString is a JsonElement, any JSON value, whether string or object, is held
/// without conversion.
/// </summary>
public class SASKeyInfoVersion31
{
    public string NamespaceName { get; set; }
    public JsonElement ConnectionString { get; set; }
}

public class ResourceGroupSettingsVersion31
{
    public ResourceGroupSettingsVersion31()
    {
        Enabled = true;
    }

    public bool Enabled { get; set; }

    public string Name { get; set; }
    public string Description { get; set; }
}

public class ActiveMQOptionVersion31 : QuotaTimeLimitVersion31
{
    public ActiveMQOptionVersion31()
    {
        Enabled = true;
    }

    public bool Enabled { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// ConnectionString and Password hold the raw JSON value whatever its shape, while User stays a
    /// plain string.
    /// </summary>
    public JsonElement ConnectionString { get; set; }
    /// <summary>
    /// These lists have no initializer and stay null when missing from the input, unlike those in
    /// MsmqOptionVersion31.
    /// </summary>
    public List<ExcludeFilterVersion31> ExcludeFilters { get; set; }
    public List<ExcludeNameVersion31> ExcludedQueues { get; set; }
    public List<SpecificQueueVersion31> SpecificQueues { get; set; }
    public bool UseAuthentication { get; set; }
    public string User { get; set; }
    public JsonElement Password { get; set; }
}

public class AnypointMQConfigurationVersion31 : QuotaTimeLimitVersion31
{
    public AnypointMQConfigurationVersion31()
    {
        Enabled = true;
    }

    public bool Enabled { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsEuPanel { get; set; }
    public string Environment { get; set; }
    public string EnvironmentId { get; set; }
    public string OrganizationId { get; set; }

    public string RegionId { get; set; }
    public bool UseConnectedAppsAuth { get; set; }
    public List<ExcludeFilterVersion31> ExcludeFilters { get; set; }
    public List<ExcludeNameVersion31> ExcludedQueues { get; set; }
    public string Username { get; set; }
    /// <summary>
    /// Password is likewise a raw JsonElement, while Username is a plain string.
    /// </summary>
    public JsonElement Password { get; set; }
    public List<SpecificQueueVersion31> SpecificQueues { get; set; }
}
