/*
 * Describes the pickup agent's settings: SettingsModel holds one list per source kind, and the
 * entry types shown here derive from LogSourceConfig, which carries the shared Enabled flag,
 * LogAPI, configuration-database options and ReplaceRules. Each subclass adds its own connection
 * details, queue names and limits, and secrets are marked with Protect. LogSourceConfig fixes
 * where its shared properties land in Newtonsoft output through JsonProperty Order.
 * PollMessagesResponse and SettingsHasher use System.Text.Json instead, and SettingsHasher reduces
 * any such object to a Base64 SHA256 digest of its compact JSON.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.PickupService.Core.JsonConverter;

namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// Abstract base for every source configuration class shown here, so each source entry carries the
/// same enable flag, log API, database options and replace rules.
/// </summary>
public abstract class LogSourceConfig
{
    /// <summary>
    /// Has no Order attribute and stays Guid.Empty until something assigns it.
    /// </summary>
    public Guid SourceConfigId { get; set; }

    /// <summary>
    /// Newtonsoft writes properties in ascending Order, so output begins Enabled (-13), LogAPI
    /// (-12), UseConfigurationDatabase (-11), ConfigurationDatabaseConnectionString (-10),
    /// regardless of declaration order. Subclass properties without an Order follow them, and
    /// ReplaceRules (100) comes last.
    /// </summary>
    [JsonProperty(Order = -13)]
    public bool Enabled { get; set; } = false;

    [JsonProperty(Order = -11)]
    public bool UseConfigurationDatabase { get; set; } = false;

    /// <summary>
    /// Starts as a new LogApi instance, so it is not null unless replaced. Newtonsoft reads and
    /// writes it through LogApiConverter rather than its default object handling.
    /// </summary>
    [JsonProperty(Order = -12)]
    [Newtonsoft.Json.JsonConverter(typeof(LogApiConverter))]
    public LogApi LogAPI { get; set; } = new();

    /// <summary>
    /// Databaskoppling för kontroll av filväg och loggning.
    /// </summary>
    [JsonProperty(Order = -10)]
    [Protect]
    public string ConfigurationDatabaseConnectionString { get; set; } = string.Empty;

    /// <summary>
    /// Regler för alternativa mönster avseende Destination och Source att vara giltiga.
    /// </summary>
    [JsonProperty(Order = 100)]
    public List<ReplaceRule> ReplaceRules { get; set; } = [];
}

/// <summary>
/// System.Text.Json maps the lowercase "messages" key onto this list, and Messages stays null when
/// the key is absent, so readers must check for null before iterating.
/// </summary>
public class PollMessagesResponse
{
    [JsonPropertyName("messages")]
    public List<AnypointMqMessage>? Messages { get; set; }
}

public class ReplaceRule
{
    public string Name { get; set; } = string.Empty;
    public string Pattern { get; set; } = string.Empty;
    public string Group1Value { get; set; } = string.Empty;

    public bool ReplaceName { get; set; } = false;
    public bool ReplaceUri { get; set; } = false;
}

/// <summary>
/// Every source list starts empty, so a settings source that omits a section yields an empty list
/// rather than null. MaxBatchSize is 0 unless set.
/// </summary>
[AgentSettings]
public class SettingsModel : SettingsModelBase
{
    public int MaxBatchSize { get; set; }

    public List<AnypointMqSourceConfiguration> AnypointMQs { get; set; } = [];

    public List<ActiveMqSourceConfiguration> ActiveMQs { get; set; } = [];

    public List<AMQPSourceConfiguration> AMQPs { get; set; } = [];

    public List<AzureBlobStorageSourceConfiguration> BlobContainers { get; set; } = [];

    public List<AzureEventHubSourceConfiguration> EventHubs { get; set; } = [];

    public List<FileSourceConfig> Folders { get; set; } = [];

    public List<PostgreSQLSourceConfiguration> PostgreSQLs { get; set; } = [];

    public List<ServiceBusQueueSourceConfiguration> ServiceBusQueues { get; set; } = [];

    public List<SqlServerSourceConfiguration> SqlServers { get; set; } = [];
}


/// <summary>
/// Inherits the connection string, credentials, queue and dead-letter queue from
/// AMQPSourceConfiguration, plus the LogSourceConfig base, and adds only ActiveConsumers.
/// </summary>
public class ActiveMqSourceConfiguration : AMQPSourceConfiguration
{
    public int ActiveConsumers { get; set; }
}

public class AMQPSourceConfiguration : LogSourceConfig
{
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;

    public string Username { get; set; } = string.Empty;

    [Protect]
    public string Password { get; set; } = string.Empty;

    public string Queue { get; set; } = string.Empty;

    public string DeadLetterQueue { get; set; } = string.Empty;
}



/// <summary>
/// Carries both a Username/Password pair and a ClientId/ClientSecret pair; only Password and
/// ClientSecret are marked Protect.
/// </summary>
public class AnypointMqSourceConfiguration : LogSourceConfig
{
    public int ActiveConsumers { get; set; }
    public bool UseConnectedApp { get; set; } = false;
    public bool IsEuPanel { get; set; } = false;

    public string Username { get; set; } = string.Empty;

    [Protect]
    public string Password { get; set; } = string.Empty;
    public string Environment { get; set; } = string.Empty;

    public string EnvironmentId { get; set; } = string.Empty;

    public string OrganizationId { get; set; } = string.Empty;

    /// <summary>
    /// Region ID for Anypoint MQ, e.g. "eu-west-1".
    /// Used to determine the correct Anypoint MQ endpoint for the environment.
    /// </summary>
    public string RegionId { get; set; } = string.Empty;
    public string Queue { get; set; } = string.Empty;
    public string DeadLetterQueue { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;

    [Protect]
    public string ClientSecret { get; set; } = string.Empty;
}


/// <summary>
/// Only EventHubConnectionString, StorageAccountKey and ClientSecret are marked Protect; the
/// remaining strings default to empty and the two flags to false.
/// </summary>
public class AzureEventHubSourceConfiguration : LogSourceConfig
{
    [Protect]
    public string EventHubConnectionString { get; set; } = string.Empty;

    [Protect]
    public string StorageAccountKey { get; set; } = string.Empty;

    [Protect]
    public string ClientSecret { get; set; } = string.Empty;

    public string WebProxy { get; set; } = string.Empty;

    public string EventHubName { get; set; } = string.Empty;

    public string StorageContainerName { get; set; } = string.Empty;

    public string StorageAccountName { get; set; } = string.Empty;

    public string TenantId { get; set; } = string.Empty;

    public string ClientId { get; set; } = string.Empty;

    public string BlobContainerUri { get; set; } = string.Empty;

    public string EventHubFullyQualifiedNamespace { get; set; } = string.Empty;

    public bool EnableAmqpLinkRedirect { get; set; } = false;

    public bool ClientSecretCredential { get; set; } = false;
}



/// <summary>
/// MaxRowsLimit defaults to 0 when not configured.
/// </summary>
public class PostgreSQLSourceConfiguration : LogSourceConfig
{
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;

    public int MaxRowsLimit { get; set; }
}



public class ServiceBusQueueSourceConfiguration : LogSourceConfig
{
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;

    public string Queue { get; set; } = string.Empty;
}



/// <summary>
/// Computes a stable hash for a settings-like object by serializing to JSON (no indentation)
/// and SHA256 hashing the bytes. Useful for quick change detection between config snapshots.
/// </summary>
public static class SettingsHasher
{
    // Serialization options kept internal so callers only receive the hash string.
    private static readonly JsonSerializerOptions _opts = new()
    {
        WriteIndented = false,
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// Returns a Base64-encoded SHA256 hash of the provided object's JSON representation.
    /// </summary>
    public static string ComputeHash<T>(T value)
    {
        // System.Text.Json serializes by the static type T, so hashing a
        // SqlServerSourceConfiguration through a LogSourceConfig variable leaves its
        // ConnectionString and MaxRowsLimit out of the hash. Newtonsoft Order and converter
        // attributes play no part here, and a null value serializes as "null", which still yields
        // a hash.
        var json = System.Text.Json.JsonSerializer.Serialize(value, _opts);
        // The using declaration disposes the hasher when the method returns.
        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(json));
        // A SHA256 digest is 32 bytes, which Base64 encodes as 44 characters ending in one "=".
        return Convert.ToBase64String(bytes);
    }
}


/// <summary>
/// Same shape as PostgreSQLSourceConfiguration; MaxRowsLimit defaults to 0.
/// </summary>
public class SqlServerSourceConfiguration : LogSourceConfig
{
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;

    public int MaxRowsLimit { get; set; }
}
