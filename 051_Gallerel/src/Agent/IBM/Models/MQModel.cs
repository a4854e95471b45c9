/*
 * Holds the broker-side data shapes the agent works with: a value-type key that groups
 * connections, and plain metadata records for queues, channels, listeners, messages and topics.
 * FromConfig validates a queue manager configuration and builds the key with a resolved channel,
 * and the key's ToString produces a colon-separated text form. SourceInformation describes where
 * events come from and reads the environment name from options on every access.
 */
using System.Collections;

using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

#pragma warning disable CA1819 // Properties should not return arrays
#pragma warning disable CS8632  // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context

namespace Gallerel.Agent.IBM.Models;

/// <summary>
/// Identifies a connection factory for connection pooling.
/// Does not include the queue name.
/// Includes CertLabel and ConnectionScope to prevent the wrong certificate being reused.
/// </summary>
/// <remarks>
/// Record struct provides value semantics and automatic equality/hashing for dictionary lookups, cache keys, and configuration comparisons.
/// </remarks>
public readonly record struct QmConnectionKey(
    string Server,
    int Port,
    string Manager,
    string Channel,
    string? SslPeer = null,
    string? CertLabel = null,
    string? ConnectionScope = null)
{
    /// <summary>
    /// Fields are joined with colons, and null SSL values become empty. For mq1, 1414, QM1 and
    /// APP.SVRCONN with no SSL values, this gives "mq1:1414:QM1:APP.SVRCONN::". A null SslPeer and
    /// an empty one print the same, but they are unequal as keys.
    /// </summary>
    public override string ToString()
    {
        string key = $"{Server}:{Port}:{Manager}:{Channel}:{SslPeer ?? ""}:{CertLabel ?? ""}";
        // The scope is appended only when it is set, so unscoped keys keep the six-part form.
        if (ConnectionScope != null)
        {
            return key + ":" + ConnectionScope;
        }

        return key;
    }

    /// <summary>
    /// Factory method to create a QmConnectionKey from a QueueManager configuration.
    /// Simplifies creating connection keys and avoids duplicating ConnectionScope logic.
    /// </summary>
    public static QmConnectionKey FromConfig(QueueManager config)
    {
        // A null config throws ArgumentNullException, and a blank Server or Manager throws
        // ArgumentException. Port is passed through without checks.
        if (config == null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        if (string.IsNullOrWhiteSpace(config.Server))
        {
            throw new ArgumentException("Server cannot be null or empty", nameof(config));
        }

        if (string.IsNullOrWhiteSpace(config.Manager))
        {
            throw new ArgumentException("Manager cannot be null or empty", nameof(config));
        }

        // A blank or whitespace channel resolves to SYSTEM.DEF.SVRCONN before the key is built.
        // Such a configuration therefore produces the same key as one that names that channel.
        string resolvedChannel = string.IsNullOrWhiteSpace(config.Channel)
            ? "SYSTEM.DEF.SVRCONN"
            : config.Channel;

        // The returned key never carries a scope. Because the struct is readonly, a caller that
        // needs a scope must make a copy with ConnectionScope set.
        return new QmConnectionKey(
            config.Server,
            config.Port,
            config.Manager,
            resolvedChannel,
            config.SSLPeerNameProperty,
            config.SSLCertificateLabel,
            ConnectionScope: null); // ConnectionScope set by caller when needed
    }
}

/// <summary>
/// Metadata for an IBM MQ queue.
/// </summary>
public class QueueInfo
{
    /// <summary>
    /// Required, so every initializer must supply Name. The counts default to zero.
    /// </summary>
    public required string Name { get; init; }
    public int QueueType { get; init; }
    public int CurrentDepth { get; init; }
    public int MaxDepth { get; init; }
    public int OpenInputCount { get; init; }
    public int OpenOutputCount { get; init; }
    public string? Description { get; init; }
    /// <summary>
    /// Settable after construction, unlike the init-only members, so the oldest message time can be
    /// filled in once the object exists.
    /// </summary>
    public DateTime? OldestMessageTime { get; set; }

    // Queue Status
    public bool GetInhibited { get; init; }
    public bool PutInhibited { get; init; }

    // Alias Queue Resolution
    // If this is an alias, BaseQueueName stores the target queue name
    public string? BaseQueueName { get; init; }
    public int? BaseQueueType { get; init; }

    // Cluster Queue Information
    public bool IsClusterQueue { get; init; }
    public string? ClusterName { get; init; }
}

/// <summary>
/// Metadata for an IBM MQ channel.
/// </summary>
public class ChannelInfo
{
    public required string Name { get; init; }
    public int ChannelType { get; init; }
    public string? ConnectionName { get; init; }
    public string? Description { get; init; }
    /// <summary>
    /// Nullable, so a missing status can be told apart from a status value of zero.
    /// </summary>
    public int? ChannelStatus { get; init; }
}

/// <summary>
/// Metadata for an IBM MQ listener.
/// </summary>
public class ListenerInfo
{
    public required string Name { get; init; }
    public int Port { get; init; }
    public string? IPAddress { get; init; }
    public string? Description { get; init; }
    public bool IsRunning { get; init; }
}

/// <summary>
/// Metadata for an IBM MQ message retrieved from a queue.
/// </summary>
public class MessageInfo
{
    public int SequenceNumber { get; init; }
    public required string MessageId { get; init; }
    public required string CorrelationId { get; init; }
    public DateTime PutDateTime { get; init; }
    public string? Format { get; init; }
    public int Priority { get; init; }
    public int Persistence { get; init; }
    public int MessageLength { get; init; }
    public int Expiry { get; init; }
    public string? ReplyToQueueName { get; init; }
    public string? ReplyToQueueManagerName { get; init; }
    public string? ApplicationIdData { get; init; }
    public int PutApplicationType { get; init; }
    public string? PutApplicationName { get; init; }
}

public class MessageProperties
{
    /// <summary>
    /// These Newtonsoft.Json attributes map the properties to camelCase keys. System.Text.Json does
    /// not read them.
    /// </summary>
    [JsonProperty("identifiers")]
    public List<string>? Identifiers { get; set; }

    [JsonProperty("encoding")]
    public string? Encoding { get; set; }

    [JsonProperty("formatterName")]
    public string? FormatterName { get; set; }

    [JsonProperty("tab")]
    public string? Tab { get; set; }
}

/// <summary>
/// Metadata for an IBM MQ topic.
/// </summary>
public class TopicInfo
{
    public required string Name { get; init; }
    public string? TopicString { get; init; }
    public string? Description { get; init; }
    public int SubscriptionCount { get; init; }
    /// <summary>
    /// Defaults to true unless the initializer sets it.
    /// </summary>
    public bool AllowPutMessages { get; init; } = true;
}

/// <summary>
/// Information to identify Source of a monitored or logged event.
/// </summary>
public class SourceInformation : ISourceInformation
{
    public SourceInformation(IOptionsMonitor<Libraries.Agent.Settings.EnvironmentSettingsModel> environmentOptions)
    {
        _environmentOptions = environmentOptions;
    }

    /// <summary>
    /// Holding the monitor rather than a snapshot makes Environment read CurrentValue on each
    /// access, so reloaded settings show up without rebuilding this object.
    /// </summary>
    private readonly IOptionsMonitor<Libraries.Agent.Settings.EnvironmentSettingsModel> _environmentOptions;

    /// <summary>
    /// Remote Config environment.
    /// </summary>
    public string? Environment => _environmentOptions.CurrentValue.Environment;

    /// <summary>
    /// Type of Agent.
    /// </summary>
    public string AgentType => "IBMMQ";

    /// <summary>
    /// Extensions to the source information.
    /// </summary>
    public SourceDtoExtensions Extensions => default;
}
#pragma warning restore CA1819 // Properties should not return arrays

#pragma warning restore CS8632  // The annotation for nullable reference types should only be used in code within a '#nullable' annotations context
