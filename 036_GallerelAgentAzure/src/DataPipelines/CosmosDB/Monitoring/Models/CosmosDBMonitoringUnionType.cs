namespace Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.Models;

/// <summary>
/// One collected batch. When InitialCollectionComplete is set, the processor ignores the lists.
/// </summary>
public class CosmosDBMonitoringUnionType
{
    public List<CosmosDBDatabaseData> Databases { get; set; } = [];
    public List<CosmosDBContainerData> Containers { get; set; } = [];
    public List<CosmosDBScriptData> Scripts { get; set; } = [];
    public bool InitialCollectionComplete { get; set; }
}

/// <summary>
/// A monitored database. SubscriptionDisplayName and ConfigName form its application, which is part
/// of the resource key.
/// </summary>
public class CosmosDBDatabaseData
{
    /// <summary>
    /// Part of the resource key, so changing it between collections leaves the old resource behind.
    /// </summary>
    public string ConfigName { get; set; } = string.Empty;
    public string SubscriptionDisplayName { get; set; } = string.Empty;
    public bool Delete { get; set; }

    public string? AccountName { get; set; }
    public string DatabaseName { get; set; } = string.Empty;
    /// <summary>
    /// Non-empty marks the database Unavailable.
    /// </summary>
    public string? ConnectionError { get; set; }

    /// <summary>
    /// Carried with the data but not used in status evaluation.
    /// </summary>
    public int ContainerCount { get; set; }

    /// <summary>The provisioned (shared) throughput of the database, when not autoscaled. Null when not configured.</summary>
    public int? ProvisionedThroughput { get; set; }

    /// <summary>The autoscale maximum throughput of the database, when autoscale is used. Null when not configured.</summary>
    public int? AutoscaleMaxThroughput { get; set; }
}

/// <summary>
/// A monitored container. Its application also includes the database name, so equal container names
/// in different databases stay separate.
/// </summary>
public class CosmosDBContainerData
{
    public string ConfigName { get; set; } = string.Empty;
    public string SubscriptionDisplayName { get; set; } = string.Empty;
    public bool Delete { get; set; }

    public string? AccountName { get; set; }
    public string DatabaseName { get; set; } = string.Empty;
    public string ContainerName { get; set; } = string.Empty;
    /// <summary>
    /// Non-empty marks the container Unavailable.
    /// </summary>
    public string? CollectionError { get; set; }

    /// <summary>The partition key path, for example /id or /customerId.</summary>
    public string? PartitionKeyPath { get; set; }

    /// <summary>The provisioned (dedicated) throughput of the container, when not autoscaled. Null when not configured.</summary>
    public int? ProvisionedThroughput { get; set; }

    /// <summary>The autoscale maximum throughput of the container, when autoscale is used. Null when not configured.</summary>
    public int? AutoscaleMaxThroughput { get; set; }

    /// <summary>The default time to live, in seconds, for items in the container. Null when not configured.</summary>
    public int? DefaultTtl { get; set; }
}

/// <summary>
/// A monitoring script result. Its application does not include the container, so equal script
/// names on different containers of one database share a key.
/// </summary>
public class CosmosDBScriptData
{
    public string ConfigName { get; set; } = string.Empty;
    public string SubscriptionDisplayName { get; set; } = string.Empty;
    public bool Delete { get; set; }

    public string? AccountName { get; set; }
    public string DatabaseName { get; set; } = string.Empty;
    public string ContainerName { get; set; } = string.Empty;
    public string ScriptName { get; set; } = string.Empty;
    /// <summary>
    /// Checked before ExecutionError and the result fields.
    /// </summary>
    public string? ConnectionError { get; set; }
    public string? ExecutionError { get; set; }

    /// <summary>How the configured monitoring script is evaluated: Thresholds, ReturnCode or Health.</summary>
    public string Evaluation { get; set; } = string.Empty;

    /// <summary>The number of rows returned by the monitoring script. A monitoring script must return exactly one row.</summary>
    public int RowCount { get; set; }

    /// <summary>The type of the monitoring script result column value (number, object, null, ambiguous).</summary>
    public string ValueType { get; set; } = string.Empty;

    /// <summary>The monitoring script value. Numeric value for threshold and return code evaluations.</summary>
    public string? Value { get; set; }

    /// <summary>The health text (OK, Warning or Error) returned by a monitoring script using the Health Evaluation.</summary>
    public string? Health { get; set; }

    /// <summary>
    /// When not blank, it is used as the log text instead of the generated evaluation text.
    /// </summary>
    public string? Message { get; set; }
    /// <summary>
    /// Compared as greater than or equal. Ignored for ReturnCode and Health evaluation.
    /// </summary>
    public int? WarningThreshold { get; set; }
    public int? ErrorThreshold { get; set; }
}
