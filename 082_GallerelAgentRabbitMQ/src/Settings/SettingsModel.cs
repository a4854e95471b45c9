/*
 * Describes the typed shape of the agent's Settings section: a Monitoring block with an interval,
 * a list of RabbitMQ broker entries and the pipeline configuration. Each broker holds its
 * connection details, a protected password, and threshold objects for queues, free disk and free
 * memory, plus per-name overrides and exclude filters. The threshold classes build on one another
 * by inheritance, so a specific queue carries an evaluation type, warning and error limits, time
 * spans and quotas all at once.
 */
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.RabbitMQ.Settings;

[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    public Monitoring Monitoring { get; set; } = new();
}

public class Monitoring
{
    public int IntervalInSeconds { get; set; }
    public List<RabbitMqBrokerSettings> Brokers { get; set; } = new();
    public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = new();
}

public class RabbitMqBrokerSettings
{
    /// <summary>
    /// Each new instance gets a fresh identifier unless deserialized data supplies one.
    /// </summary>
    public Guid ConfigurationId { get; set; } = Guid.NewGuid();
    public bool Enabled { get; set; } = true;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; } = null;

    /// <summary>
    /// Read and written as APIUri in JSON, not ApiUri.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("APIUri")]
    public string ApiUri { get; set; } = string.Empty;

    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// Flagged with Protect for the settings protection library, unlike the other broker fields.
    /// </summary>
    [Protect]
    public string? Password { get; set; } = null;
    public int Timeout { get; set; } = 10;
    public int? IntervalInSeconds { get; set; } = 60;

    public QuotaTimeLimit QueueQuota { get; set; } = new QuotaTimeLimit();
    public Limit FreeDisk { get; set; } = new Limit();
    public QuotaLimit FreeMemory { get; set; } = new QuotaLimit();
    public List<SpecificQueue> SpecificQueues { get; set; } = new();
    public List<SpecificFreeDisk> SpecificFreeDisk { get; set; } = new();
    public List<SpecificFreeMemory> SpecificFreeMemory { get; set; } = new();
    public List<ExcludeFilter> ExcludeFilters { get; set; } = new();
}

public class Limit
{
    public EvaluationType EvaluationType { get; set; }
    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }
}

public class TimeLimit : Limit
{
    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
}

public class QuotaLimit : Limit
{
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}

/// <summary>
/// Declares its own WarningQuota and ErrorQuota because it derives from TimeLimit, not from
/// QuotaLimit.
/// </summary>
public class QuotaTimeLimit : TimeLimit
{
    public int WarningQuota { get; set; }
    public int ErrorQuota { get; set; }
}

public class SpecificQueue : QuotaTimeLimit
{
    public string Name { get; set; } = string.Empty;
    private string _virtualHostName = "/";
    public string VirtualHostName
    {
        get => _virtualHostName;
        // Null, empty or whitespace input falls back to the default virtual host "/", so the value
        // is never blank.
        set => _virtualHostName = string.IsNullOrWhiteSpace(value) ? "/" : value;
    }
    public string? Description { get; set; } = null;
    public string? VirtualHostConfigName { get; set; }
}

public class SpecificFreeDisk : Limit
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; } = null;
}

public class SpecificFreeMemory : QuotaLimit
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; } = null;
}

public class ExcludeFilter
{
    public string Filter { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
}
