namespace Gallerel.Agent.Mule.Models.Hybrid;

/// <summary>
/// The hybrid API wraps every answer in a "data" member.
/// </summary>
public class HybridsResponse<T>
{
    public T? Data { get; set; }
}

/// <summary>
/// An application deployed to a hybrid server, server group or cluster (its Target).
/// </summary>
public class HybridsApplication
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public string? DesiredStatus { get; set; }

    public string? LastReportedStatus { get; set; }

    public bool Started { get; set; }

    public HybridsTarget? Target { get; set; }
}

public class HybridsTarget
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public string? Type { get; set; }
}

/// <summary>
/// A flow of a hybrid application; the times are Unix milliseconds (UTC).
/// </summary>
public class HybridsFlow
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public string? DesiredStatus { get; set; }

    public long TimeCreated { get; set; }

    public long TimeUpdated { get; set; }

    public DateTimeOffset TimeCreatedDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(TimeCreated);

    public DateTimeOffset TimeUpdatedDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(TimeUpdated);

    public string? FormattedLocalTimeCreated { get; set; }

    public string? FormattedUTCTimeCreated { get; set; }

    public string? FormattedLocalTimeUpdated { get; set; }

    public string? FormattedUTCTimeUpdated { get; set; }
}

/// <summary>
/// A Mule runtime registered in Runtime Manager; the times are Unix milliseconds (UTC).
/// </summary>
public class HybridsServer
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public string? Status { get; set; }

    public string? MuleVersion { get; set; }

    public string? AgentVersion { get; set; }

    public long TimeCreated { get; set; }

    public long TimeUpdated { get; set; }

    public DateTimeOffset TimeCreatedDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(TimeCreated);

    public DateTimeOffset TimeUpdatedDateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(TimeUpdated);

    public string? FormattedLocalTimeCreated { get; set; }

    public string? FormattedUTCTimeCreated { get; set; }

    public string? FormattedLocalTimeUpdated { get; set; }

    public string? FormattedUTCTimeUpdated { get; set; }
}

/// <summary>
/// Monitoring query answer for applications: message count, error count and response time of
/// each application asked for.
/// </summary>
public class HybridMonitoringPerformance
{
    public List<HybridApplicationPerformance> Applications { get; set; } = [];
}

public class HybridApplicationPerformance
{
    public int Id { get; set; }

    public HybridPerformanceMetrics? Metrics { get; set; }
}

public class HybridPerformanceMetrics
{
    public HybridPerformanceMetric? MessageCount { get; set; }

    public HybridPerformanceMetric? ErrorCount { get; set; }

    public HybridPerformanceMetric? ResponseTime { get; set; }
}

public class HybridPerformanceMetric
{
    public HybridPerformanceAggregate? Aggregate { get; set; }
}

public class HybridPerformanceAggregate
{
    public long Count { get; set; }

    public double Min { get; set; }

    public double Max { get; set; }

    public double Avg { get; set; }
}
